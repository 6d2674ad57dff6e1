using UnityEngine;
using System.Collections;
using System.Globalization;

/// <summary>
/// Singleton of the startup scene that survives scene loads and talks to the game's web service:
/// play sessions and their outcome, hi-scores, the web session check and player-data changes.
/// Every request posts a form to baseURL + path and waits, frame by frame, for the answer: the
/// value on success, "ERROR message" when refused.
/// </summary>
public class WebAccess : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(WebAccess));

    private static WebAccess instance = null;

    /// <summary>
    /// Base URL of the web service, with the trailing slash; the scene sets it.
    /// </summary>
    public string baseURL = "http://127.0.0.1:8080/";

    /// <summary>
    /// Unlocks every cycle regardless of qualification; stays false in every build.
    /// </summary>
    public bool hackAllowAllCycles = false;

    private int loggingID = 0;

    public static WebAccess Instance {
        get {
            return instance;
        }
    }

    /// <summary>
    /// The id the web service gave the last registered play session (0 before any).
    /// </summary>
    public int LoggingID {
        get { return loggingID; }
    }

    /// <summary>
    /// Where players find the web pages (hi-score lists) of the web service.
    /// </summary>
    public string LinkBaseURL {
        get { return baseURL; }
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

    /// <summary>
    /// Registers a new play session of that game type; the answer becomes LoggingID.
    /// </summary>
    public void RegisterPlaySession(GUIMainConfig.GameType gameType) {
        StartCoroutine(RegisterPlaySessionWWW(gameType));
    }

    private IEnumerator RegisterPlaySessionWWW(GUIMainConfig.GameType gameType) {
        PlayerData player = GameManager.Instance.PlayerSelfData;
        WWWForm form = new WWWForm();
        form.AddField("gameType", (int)gameType);
        form.AddField("playerID", player.UniqueID);
        form.AddField("playerName", player.PlayerName);
        WWW www = Post("playsession", form);
        while (!www.isDone) {
            yield return null;
        }
        int newLoggingID;
        string error = ErrorOf(www, out newLoggingID);
        if (error != null) {
            log.WarnFormat("Could not register play session: {0}", error);
        } else {
            loggingID = newLoggingID;
            log.InfoFormat("Registered play session ({0}): logging id {1}", gameType, loggingID);
        }
    }

    /// <summary>
    /// Reports the end of the current play session: status -1 lost, +1 won, after that many seconds.
    /// </summary>
    public void RegisterPlaySessionStatus(int status, int seconds) {
        StartCoroutine(RegisterPlaySessionStatusWWW(loggingID, status, seconds));
    }

    private IEnumerator RegisterPlaySessionStatusWWW(int sessionID, int status, int seconds) {
        WWWForm form = new WWWForm();
        form.AddField("loggingID", sessionID);
        form.AddField("status", status);
        form.AddField("seconds", seconds);
        WWW www = Post("playsessionstatus", form);
        while (!www.isDone) {
            yield return null;
        }
        string error = ErrorOf(www);
        if (error != null) {
            log.WarnFormat("Could not register status of play session {0}: {1}", sessionID, error);
        } else {
            log.InfoFormat("Registered status {0} after {1} seconds for play session {2}", status, seconds, sessionID);
        }
    }

    /// <summary>
    /// Saves a level time (seconds) under the score type and tells the caller the position it got,
    /// or why it failed.
    /// </summary>
    public IEnumerator SaveHiScore(SinglePlayerStateManager caller, string scoreTypeCode, string levelName, float time) {
        PlayerData player = GameManager.Instance.PlayerSelfData;
        WWWForm form = new WWWForm();
        form.AddField("scoreTypeCode", scoreTypeCode);
        form.AddField("levelName", levelName);
        form.AddField("time", time.ToString(CultureInfo.InvariantCulture));
        form.AddField("playerID", player.UniqueID);
        form.AddField("playerName", player.PlayerName);
        form.AddField("loggingID", loggingID);
        WWW www = Post("hiscore", form);
        while (!www.isDone) {
            yield return null;
        }
        int position;
        string error = ErrorOf(www, out position);
        if (error != null) {
            log.WarnFormat("Could not save hi-score {0}: {1}", scoreTypeCode, error);
            caller.SavingHiScoreFailed(error);
        } else {
            log.InfoFormat("Saved {0} ({1}): position {2}", levelName, scoreTypeCode, position);
            caller.SetHiScorePosition(levelName, position);
        }
    }

    /// <summary>
    /// Asks the web service what the player may do and sets the player's security level from it.
    /// </summary>
    public IEnumerator CheckWebSession() {
        PlayerData player = GameManager.Instance.PlayerSelfData;
        WWWForm form = new WWWForm();
        form.AddField("userName", GamePreferences.Instance.GetString("UserName", ""));
        form.AddField("playerID", player.UniqueID);
        WWW www = Post("checksession", form);
        while (!www.isDone) {
            yield return null;
        }
        int securityLevel;
        string error = ErrorOf(www, out securityLevel);
        if (error != null) {
            log.WarnFormat("Could not check web session: {0}", error);
        } else {
            player.SecurityLevel = (NetworkManager.SecurityLevel)securityLevel;
            log.InfoFormat("Web session checked: {0}", player.SecurityLevel);
        }
    }

    /// <summary>
    /// Stores (submit 1) or cancels (submit 0) a change of the player's name and wall colour; tells
    /// the main menu whether it went through (a name already taken is refused).
    /// </summary>
    public IEnumerator UpdatePlayerData(PlayerData player, string playerName, Color wallColor, int submit) {
        WWWForm form = new WWWForm();
        form.AddField("playerID", player.UniqueID);
        form.AddField("playerName", playerName);
        form.AddField("r", wallColor.r.ToString(CultureInfo.InvariantCulture));
        form.AddField("g", wallColor.g.ToString(CultureInfo.InvariantCulture));
        form.AddField("b", wallColor.b.ToString(CultureInfo.InvariantCulture));
        form.AddField("submit", submit);
        WWW www = Post("playerdata", form);
        while (!www.isDone) {
            yield return null;
        }
        string error = ErrorOf(www);
        if (error == null) {
            log.InfoFormat("Player data of {0} updated ({1})", playerName, submit == 1 ? "stored" : "cancelled");
            GUIMainConfig.Instance.UpdatePlayerDataSucceeded();
        } else {
            log.WarnFormat("Could not update player data of {0}: {1}", playerName, error);
            GUIMainConfig.Instance.UpdatePlayerDataFailed();
        }
    }

    private WWW Post(string path, WWWForm form) {
        log.DebugFormat("Posting to {0}{1}", baseURL, path);
        return new WWW(baseURL + path, form);
    }

    /// <summary>
    /// The transport error or the service's refusal message; null when the answer is a success.
    /// </summary>
    private static string ErrorOf(WWW www) {
        if (www.error != null) {
            return www.error;
        }
        if (www.text.StartsWith("ERROR")) {
            return www.text.Substring("ERROR".Length).Trim();
        }
        return null;
    }

    /// <summary>ErrorOf, or "unexpected answer" when it is not a whole number (value).</summary>
    private static string ErrorOf(WWW www, out int value) {
        value = 0;
        string error = ErrorOf(www);
        if (error == null && !int.TryParse(www.text.Trim(), out value)) {
            error = "unexpected answer: " + www.text;
        }
        return error;
    }
}
