using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Boots the game as the example does (its settings, servers and scenes) and drives frames,
/// clicks and keys the way a player does.
/// </summary>
public static class Harness
{
    /// <summary>A fresh engine with its own preferences file, booted to the main menu.</summary>
    public static Settings Boot(bool gameServer = false, bool webService = false, string prefsFile = null)
    {
        Settings settings = Start(gameServer, webService, prefsFile);
        Assert(RunUntil(() => Application.loadedLevelName == "AStartup" && Screen("[F]ullscreen"), 30f), "the main menu did not come up");
        return settings;
    }

    /// <summary>A fresh engine with its own preferences file and the boot-loader scene loaded, no frame run yet.</summary>
    public static Settings Start(bool gameServer = false, bool webService = false, string prefsFile = null)
    {
        if (prefsFile == null) {
            prefsFile = Path.Combine(Path.GetTempPath(), "game-test-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        }
        Environment.SetEnvironmentVariable("GAME_PREFS_FILE", prefsFile);
        Settings settings = new Settings { GameServer = gameServer, WebService = webService, PrefsFile = prefsFile };
        Scenes.Setup(settings);
        Engine.LoadScene(Scenes.BootScene);
        return settings;
    }

    /// <summary>Runs frames until the condition holds or the game time in seconds has passed.</summary>
    public static bool RunUntil(Func<bool> condition, float seconds)
    {
        float end = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < end) {
            if (condition()) {
                return true;
            }
            Engine.Step();
        }
        return condition();
    }

    public static void Click(string text)
    {
        GUIHost.Click(text);
        Engine.Frames(2);
    }

    public static void Key(string key)
    {
        Engine.PressKey(key);
        Engine.Frames(2);
    }

    /// <summary>True when the last frame drew an entry whose line contains the text.</summary>
    public static bool Screen(string text)
    {
        return GUIHost.Screen().Contains(text);
    }

    static void Assert(bool condition, string message)
    {
        if (!condition) {
            throw new Exception(message + "\n" + GUIHost.Screen());
        }
    }
}
