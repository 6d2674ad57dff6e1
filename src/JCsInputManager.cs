using UnityEngine;

/// <summary>
/// Input shortcuts shared by the menus and the cycle controls.
/// </summary>
public static class JCsInputManager {
    /// <summary>
    /// True while the left or the right ctrl key is held.
    /// </summary>
    public static bool InputCtrlKey {
        get {
            return Input.GetKey("left ctrl") || Input.GetKey("right ctrl");
        }
    }
}
