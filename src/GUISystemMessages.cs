using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton that survives scene loads and shows short system messages (connection state, control
/// changes) in the top middle of the screen for a few seconds. Each message is also logged at info
/// level.
/// </summary>
public class GUISystemMessages : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(GUISystemMessages));

    private static GUISystemMessages instance = null;

    public int myDepth = 0;
    public float messageShowSeconds = 5.0f; // real time, so bullet time does not stretch it
    public float topMargin = 10.0f;
    public float messageWidth = 600.0f;
    public float lineHeight = 25.0f;

    private class SystemMessage {
        public string text;
        public float shownSince;
    }

    private List<SystemMessage> messages = new List<SystemMessage>();

    public static GUISystemMessages Instance {
        get {
            return instance;
        }
    }

    void Awake() {
        log.DebugFormat("{0}.Awake()", gameObject.name);
        // A second copy arriving with a reloaded scene destroys itself.
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void ShowGameMessage(string message) {
        log.Info(message);
        SystemMessage systemMessage = new SystemMessage();
        systemMessage.text = message;
        systemMessage.shownSince = Time.realtimeSinceStartup;
        messages.Add(systemMessage);
    }

    void OnGUI() {
        GUI.depth = myDepth;
        // Messages older than messageShowSeconds are dropped; the rest are drawn oldest first.
        messages.RemoveAll(m => Time.realtimeSinceStartup - m.shownSince > messageShowSeconds);
        float y = topMargin;
        foreach (SystemMessage message in messages) {
            Rect rect = new Rect(0.5f * (Screen.width - messageWidth), y, messageWidth, lineHeight);
            GUI.Label(rect, new GUIContent(message.text));
            y += lineHeight;
        }
    }
}
