using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton that survives scene loads and collects the game messages (crashes, power-ups, bullet
/// time), network messages (players and game sessions coming and going) and chat messages. With
/// ShowChat the chat window lists the last messages and takes typed chat; otherwise new messages
/// show for a few seconds in the lower left. Enter shows or hides the window, or sends the typed
/// text. Each message plays its arrival sound and is logged at info level.
/// While connected, GUIMainConfig draws the chat in its HUD through OnGUICustom; otherwise this
/// object's own OnGUI does.
/// </summary>
public class GUIChatManager : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(GUIChatManager));

    private static GUIChatManager instance = null;

    public int myDepth = 0;
    public int maxMessages = 50;
    public int chatWindowLines = 10;
    public int recentLines = 5;
    public float recentShowSeconds = 10.0f; // real time, so bullet time does not stretch it
    public float sideMargin = 10.0f;
    public float chatWidth = 450.0f;
    public float chatHeight = 300.0f;
    public float lineHeight = 22.0f;

    private enum MessageType { Game, Network, Chat }

    private class ChatLine {
        public string text;
        public float arrivedAt;
    }

    private List<ChatLine> messages = new List<ChatLine>();
    private bool showChat = false;
    private string chatInput = "";

    public static GUIChatManager Instance {
        get {
            return instance;
        }
    }

    /// <summary>
    /// Whether the chat window of the live chat manager is open.
    /// </summary>
    public static bool ShowChat {
        get { return instance != null && instance.showChat; }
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

    void Start() {
        if (networkView != null && NetworkManager.Instance != null) {
            networkView.group = NetworkManager.Instance.CurrentChatGroup;
        }
    }

    /// <summary>
    /// A message about the game of that group; sent by the server (or offline) and shown to all.
    /// </summary>
    public void SendGameMessage(GameGroupData gameGroup, string message) {
        RPCReceiveGameMessage(message);
        RPCToOthers("RPCReceiveGameMessage", message);
    }

    /// <summary>
    /// A message about players and game sessions, shown to everyone connected.
    /// </summary>
    public void SendNetworkMessage(string message) {
        RPCReceiveNetworkMessage(message);
        RPCToOthers("RPCReceiveNetworkMessage", message);
    }

    /// <summary>
    /// Shows how to use the chat, and opens the chat window.
    /// </summary>
    public void ShowHelpLine() {
        AddMessage(MessageType.Network, "Press enter to show or hide the chat window; type a message and press enter to send it.");
        showChat = true;
    }

    [RPC]
    public void RPCReceiveGameMessage(string message) {
        AddMessage(MessageType.Game, message);
    }

    [RPC]
    public void RPCReceiveNetworkMessage(string message) {
        AddMessage(MessageType.Network, message);
    }

    [RPC]
    public void RPCReceiveChatMessage(string playerName, string message) {
        AddMessage(MessageType.Chat, string.Format("{0}: {1}", playerName, message));
    }

    void OnGUI() {
        if (NetworkManager.Instance != null && NetworkManager.Instance.HasConnected) {
            return; // GUIMainConfig calls OnGUICustom
        }
        GUI.depth = myDepth;
        OnGUICustom();
    }

    public void OnGUICustom() {
        if (Event.current.type == EventType.KeyDown && Input.GetKeyDown("return")) {
            if (showChat && chatInput.Length > 0) {
                SendChatMessage();
            } else {
                showChat = !showChat;
            }
        }

        if (showChat) {
            DrawChatWindow();
        } else {
            DrawRecentMessages();
        }
    }

    private void RPCToOthers(string methodName, params object[] args) {
        if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive && networkView != null) {
            networkView.RPC(methodName, RPCMode.Others, args);
        }
    }

    private void SendChatMessage() {
        string playerName = GameManager.Instance.PlayerSelfData.PlayerName;
        RPCReceiveChatMessage(playerName, chatInput);
        RPCToOthers("RPCReceiveChatMessage", playerName, chatInput);
        chatInput = "";
    }

    private void AddMessage(MessageType type, string text) {
        log.InfoFormat("{0} message: {1}", type, text);
        ChatLine line = new ChatLine();
        line.text = text;
        line.arrivedAt = Time.realtimeSinceStartup;
        messages.Add(line);
        if (messages.Count > maxMessages) {
            messages.RemoveAt(0);
        }

        SoundManager soundManager = SoundManager.Instance;
        if (soundManager != null) {
            AudioSource sound = null;
            switch (type) {
                case MessageType.Game: sound = soundManager.chatGameGroupMsgArrived; break;
                case MessageType.Network: sound = soundManager.chatSystemMsgArrived; break;
                case MessageType.Chat: sound = soundManager.chatGlobalMsgArrived; break;
            }
            if (sound != null) {
                soundManager.PlayEffect(sound);
            }
        }
    }

    private void DrawChatWindow() {
        Rect rect = new Rect(sideMargin, Screen.height - chatHeight - sideMargin, chatWidth, chatHeight);
        GUI.Box(rect, "");
        GUILayout.BeginArea(rect);
        for (int i = Mathf.Max(0, messages.Count - chatWindowLines); i < messages.Count; i++) {
            GUILayout.Label(messages[i].text);
        }
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        chatInput = GUILayout.TextField(chatInput, GUILayout.Width(chatWidth - 100));
        if (GUILayout.Button("Send") && chatInput.Length > 0) {
            SendChatMessage();
        }
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    private void DrawRecentMessages() {
        List<ChatLine> recent = new List<ChatLine>();
        for (int i = messages.Count - 1; i >= 0 && recent.Count < recentLines; i--) {
            if (Time.realtimeSinceStartup - messages[i].arrivedAt > recentShowSeconds) {
                break;
            }
            recent.Insert(0, messages[i]);
        }
        float y = Screen.height - sideMargin - recent.Count * lineHeight;
        foreach (ChatLine line in recent) {
            GUI.Label(new Rect(sideMargin, y, chatWidth, lineHeight), new GUIContent(line.text));
            y += lineHeight;
        }
    }
}
