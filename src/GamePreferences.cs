/*
 * Reads and writes typed settings through one lazily created shared instance, and every getter
 * hands its default straight to PlayerPrefs, so a missing key yields the caller's value. Bools are
 * stored in the int store as 1 or 0, and colours and rectangles are split into four float keys
 * that are read and written one at a time.
 */
using UnityEngine;

/// <summary>
/// Typed preferences kept through PlayerPrefs, so they survive a restart. Colours and rectangles
/// are stored as one float per component under "key.r", "key.x" and so on.
/// </summary>
public class GamePreferences {
    /// <summary>
    /// Null until the first read of Instance creates it; the object holds no state of its own, so
    /// any instance would behave alike.
    /// </summary>
    private static GamePreferences instance = null;

    public static GamePreferences Instance {
        get {
            if (instance == null) {
                instance = new GamePreferences();
            }
            return instance;
        }
    }

    public int GetInt(string key, int defaultValue) {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public void SetInt(string key, int value) {
        PlayerPrefs.SetInt(key, value);
    }

    public string GetString(string key, string defaultValue) {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public void SetString(string key, string value) {
        PlayerPrefs.SetString(key, value);
    }

    public bool GetBool(string key, bool defaultValue) {
        // The default is turned into 1 or 0 before the lookup, and any nonzero stored int reads as
        // true, so a stored 5 gives true.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public void SetBool(string key, bool value) {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public Color GetColor(string key, Color defaultValue) {
        // Each channel falls back on its own, so if only key.r was saved, g, b and a come from
        // defaultValue.
        return new Color(PlayerPrefs.GetFloat(key + ".r", defaultValue.r),
                         PlayerPrefs.GetFloat(key + ".g", defaultValue.g),
                         PlayerPrefs.GetFloat(key + ".b", defaultValue.b),
                         PlayerPrefs.GetFloat(key + ".a", defaultValue.a));
    }

    public void SetColor(string key, Color value) {
        PlayerPrefs.SetFloat(key + ".r", value.r);
        PlayerPrefs.SetFloat(key + ".g", value.g);
        PlayerPrefs.SetFloat(key + ".b", value.b);
        PlayerPrefs.SetFloat(key + ".a", value.a);
    }

    public Rect GetRect(string key, Rect defaultValue) {
        // Uses the same per-component fallback as GetColor, so a partly saved rectangle mixes
        // stored and default values.
        return new Rect(PlayerPrefs.GetFloat(key + ".x", defaultValue.x),
                        PlayerPrefs.GetFloat(key + ".y", defaultValue.y),
                        PlayerPrefs.GetFloat(key + ".width", defaultValue.width),
                        PlayerPrefs.GetFloat(key + ".height", defaultValue.height));
    }

    public void SetRect(string key, Rect value) {
        PlayerPrefs.SetFloat(key + ".x", value.x);
        PlayerPrefs.SetFloat(key + ".y", value.y);
        PlayerPrefs.SetFloat(key + ".width", value.width);
        PlayerPrefs.SetFloat(key + ".height", value.height);
    }
}
