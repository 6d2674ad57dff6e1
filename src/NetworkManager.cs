/*
 * Keeps one persistent network-manager object that connects a client to a game server found
 * through the master server, runs the login handshake as a chain of RPCs, and keeps a registry of
 * known players keyed by unique ID. Awake enforces a single instance and points the master server
 * at a fixed address, and GetHostList stores credentials and starts a host-list request. On
 * connect, a two-stage timeout starts; the server then drives RPCStartAssigningPlayerID,
 * RPCAssignPlayerUniqueID and RPCRegisterUser, and RPCPlayerFullyRegistered sets hasConnected so
 * the timeout does not disconnect. Disconnection clears the player maps, tears down game groups
 * and reloads the startup level after a short delay.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JCsLogging;


/// <summary>
/// Awake sets this component's group and most methods send RPCs through networkView, so the
/// attribute ensures a NetworkView is on the same object.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares one logger.
    /// </summary>
    private static readonly JCsLogger log = new JCsLogger(typeof(NetworkManager));

    /// <summary>
    /// Sent over the network as plain ints and cast back in RPCAssignPlayerUniqueID and
    /// RPCRegisterUser; the values ascend from Unregistered at 0 to Server at 5, and casting an int
    /// outside -1..5 yields an unnamed enum value rather than an error.
    /// </summary>
    public enum SecurityLevel
    {
        // use negative numbers to avoid rights for user level
        Illegal = -1,
        Unregistered = 0,
        RegisteredUser = 1,
        PayingCustomer = 2,
        BetaTester = 3,
        Developer = 4,
        Server = 5
    }

    /// <summary>
    /// Set by the first instance to run Awake; later duplicates destroy themselves, so Instance
    /// returns the surviving object, or null before any Awake has run.
    /// </summary>
    private static NetworkManager instance = null;

    /// <summary>
    /// Receives authentication and player-data results from the RPC handlers; other calls go
    /// through GUIMainConfig.Instance instead.
    /// </summary>
    public GUIMainConfig GUIMainConfiguration;

    public GameObject introCamera;

    /// <summary>
    /// Forces Application.runInBackground on in Update even when no connection is active.
    /// </summary>
    public bool forceRunInBackground = false;
    public bool isStandaloneServer = false;
    public bool isServerWithCamera = false;            // only used when isStandaloneServer == true
    public bool isServerWithTestMode = false;
    public int minPlayersPerGameGroup = 5;
    public bool isServerSimplified = true;             // only used when isStandaloneServer == true

    // first part of the structured distribution of the players to games:
    // network management communication only occurs in the the first group - connecting, login, etc - will be filtered out in the near future when the gameGroup overhead is smaller 
    public const int  NV_GROUP_MANAGER = 0;

    /// <summary>
    /// Only getters expose these group numbers; the manager's own view stays in NV_GROUP_MANAGER,
    /// set in Awake.
    /// </summary>
    private int        currentLobbyGroup = 1;
    private int        currentChatGroup  = 2;
    private int        currentLevelGroup = 10;

    /// <summary>
    /// Starts at NV_GROUP_MANAGER and nothing here changes it, so CurrentManagementGroup returns 0.
    /// </summary>
    private int        currentManagementGroup = NV_GROUP_MANAGER;

    // players Dictionary uniqueID => PlayerData
    private Dictionary<int, PlayerData> mapIDsPlayers = new Dictionary<int, PlayerData>(20);

    /// <summary>
    /// OnDisconnectedFromServer clears this along with the other maps.
    /// </summary>
    private List<NetworkPlayer> networkPlayers = new List<NetworkPlayer>(20);

    /// <summary>
    /// GetPlayer(NetworkPlayer) reads this map; it is emptied on disconnect together with
    /// mapIDsPlayers.
    /// </summary>
    private Dictionary<NetworkPlayer, PlayerData> networkPlayerData = new Dictionary<NetworkPlayer,PlayerData>(20);

    /// <summary>
    /// Public so the inspector can set it; the property below reads and writes the same field.
    /// </summary>
    public float positionUpdateDelaySeconds = 0.3f;

    public float PositionUpdateDelaySeconds
    {
        get { return positionUpdateDelaySeconds; }
        set { positionUpdateDelaySeconds = value; }
    }

    // damping between the movement intervals
    public float networkDamping = 2.0f;

    public float NetworkDamping
    {
        get { return networkDamping; }
    }

    // Public game server data
    public int    mpMaxPlayerCount = 1000;
    public string mpGameTypeName = "Traces of Illumination";
    public string mpGameName = "TheOnlyGame-JoinIn!!!";
    public string mpGameComment = "V0.88";
    /// <summary>
    /// Only appears here in the message TestNAT builds for the blocked-port case.
    /// </summary>
    public int    serverPort = 25002;                   // 26500 or 25002
    public bool   useEncryption = true;
    /// <summary>
    /// Recomputed every frame in Update and exposed through IsNetworkActive.
    /// </summary>
    private bool  isNetworkActive = false;

    public int    serverStatsLogDurationMinutes = 15;
    public float  serverStatsLogUsersSampleSeconds = 60.0f;  // take a new user's online count sample every one minute
    private int currentServerStatsLogID = 0;

    private int minUserOnline = -1;
    private int maxUsersOnline = 0;
    private int sumUsersOnline = 0;
    private int sampleCountUsersOnline = 0;

    /// <summary>
    /// Filled by GetHostList and sent to the server in RPCStartAssigningPlayerID as part of
    /// RPCRegisterUserServer.
    /// </summary>
    private string userName = "";
    private string password = "";

    /// <summary>
    /// The second assignment determines the result, so this returns "BetaClient".
    /// </summary>
    public string ClientVersion
    {
        get {
            string clientVersion = "NormalClient";
            clientVersion = "BetaClient";
            return clientVersion;
        }
    }

    // dictionary for registering which players are AIs  (therefore need client-to-client communication a bit different)
    // key: uniqueID, value: not significant
    Dictionary<int, bool> idsPlayerAIs = new Dictionary<int, bool>();

    /// <summary>
    /// Becomes true in TestNAT when the status is PrivateIPNoNATPunchthrough; nothing here sets it
    /// back to false.
    /// </summary>
    public bool FilterNATHosts
    {
        get { return filterNATHosts; }
    }

    /// <summary>
    /// Reflects the status seen by the most recent TestNAT call.
    /// </summary>
    public bool CanBeServer
    {
        get { return canBeServer; }
    }

    public bool NetWorkCreator
    {
        get { return netWorkCreator; }
    }

    public bool IsRequestingHostList
    {
        get { return isRequestingHostList; }
        set { isRequestingHostList = value; }
    }

    /// <summary>
    /// Stamped by GetHostList with real time, so IsPollingTimedOut measures from the latest
    /// request.
    /// </summary>
    private float requestingHostListStartTime = 0;

    /// <summary>
    /// Uses realtimeSinceStartup, so Time.timeScale does not affect it. Example: request at 12.0 s,
    /// check at 17.5 s gives 5.5 &gt; 5, so true; before any request the start time is 0, so this
    /// is true once the app has run 5 seconds.
    /// </summary>
    public bool IsPollingTimedOut
    {
        get {
            return Time.realtimeSinceStartup - requestingHostListStartTime > 5.0f;
        }
    }


    private bool filterNATHosts = false;
    private bool canBeServer = false;
    private bool netWorkCreator = false;

    private bool isRequestingHostList = false;

    // game provisioning variables
    private bool hasConnected = false;
    /// <summary>
    /// The setter is ignored on a standalone server; the RPC handlers and callbacks write the field
    /// directly and bypass this check.
    /// </summary>
    public bool HasConnected
    {
        get { return hasConnected; }
        set { 
            if (!IsStandaloneServer)
                hasConnected = value; 
        }
    }

    /// <summary>
    /// Reset by ProbePublicIP; TestNAT uses it to choose between two outcomes for the blocked-port
    /// and punchthrough statuses.
    /// </summary>
    private bool doneProbingPublicIP = false;

    public bool IsStandaloneServer {
        get { return isStandaloneServer;  }
    }

    public int MinPlayersPerGameGroup
    {
        get { return minPlayersPerGameGroup; }
    }


    /// <summary>
    /// Exposes the component's own NetworkView so other classes can send RPCs through the manager's
    /// view.
    /// </summary>
    public NetworkView NetworkView
    {
        get {
            return networkView;
        }
    }


    public static NetworkManager Instance
    {
        get { return instance; }
    }


    public enum ServerCommunicationType
    {
        TCP,
        UDP
    }

    public int CurrentManagementGroup
    {
        get { return currentManagementGroup; }
    }


    public int CurrentLobbyGroup
    {
        get { return currentLobbyGroup; }
    }

    public int CurrentChatGroup
    {
        get { return currentChatGroup; }
    }

    public int CurrentLevelGroup
    {
        get { return currentLevelGroup; }
    }



    /// <summary>
    /// Order matters here: the duplicate check runs first and returns early, so a second copy never
    /// overwrites the singleton, calls DontDestroyOnLoad or retargets the master server.
    /// </summary>
    private void Awake()
    {
        // Detect an existing instance of "this"
        if (instance != null && instance != this)
        {
            DestroyObject(gameObject);    // suicide
            return;

        } else
            instance = this;

        // Keeps the manager and its player registry alive across Application.LoadLevel, which
        // LoadStartupLevelDelayed calls after a disconnect.
        DontDestroyOnLoad(gameObject);

        // set management network group
        networkView.group = NV_GROUP_MANAGER;

        // Set before any RequestHostList in GetHostList, so every host list comes from this master
        // server.
        MasterServer.ipAddress = "203.0.113.11";
        MasterServer.port = 23457;

        log.DebugFormat("{0}.Awake()", this.gameObject.name);

        log.DebugFormat("{0}.Awake() finished", this.gameObject.name);
    }


    /// <summary>
    /// Polled every frame instead of tracked through connect and disconnect callbacks, so the flag
    /// follows Unity's own client and server state.
    /// </summary>
    private void Update()
    {        
        isNetworkActive = Network.isClient || Network.isServer;
        // With runInBackground off, Unity pauses the player when it loses focus; keeping it on
        // while connected, as a standalone server, or when forced keeps network traffic processed.
        Application.runInBackground = isNetworkActive || isStandaloneServer || forceRunInBackground;
    }


    /// <summary>
    /// Uses the dictionary indexer, so an unknown NetworkPlayer throws KeyNotFoundException, unlike
    /// the int overload, which returns null.
    /// </summary>
    public PlayerData GetPlayer(NetworkPlayer networkPlayer) {
        return networkPlayerData[networkPlayer];
    }


    /// <summary>
    /// Returns null for an unknown ID; RPCSetUserIsPlayerAIServer relies on that null check.
    /// </summary>
    public PlayerData GetPlayer(int playerID) {

        if (mapIDsPlayers.ContainsKey(playerID))
            return mapIDsPlayers[playerID];

        else {
            log.DebugFormat("Could not find player {0} - returning null (might be by design!)", playerID);
            return null;
        }
    }


    /// <summary>
    /// Scans a snapshot from Players and returns the first match in dictionary enumeration order;
    /// with ignoreCase both sides go through culture-sensitive ToLower, and a null playerName
    /// throws on that path.
    /// </summary>
    public PlayerData FindPlayerByName(string playerName, bool ignoreCase)
    {
        if (ignoreCase)
        {
            playerName = playerName.ToLower();

            foreach (PlayerData player in Players)
                if (player.PlayerName.ToLower().Equals(playerName))
                    return player;

        } else {
            foreach (PlayerData player in Players)
                if (player.PlayerName.Equals(playerName))
                    return player;
        }

        return null;
    }


    /// <summary>
    /// Copies the values into a new list on each call, which costs an allocation of PlayerCount
    /// entries per access.
    /// </summary>
    public List<PlayerData> Players {
        // get { } necessary to avoid concurrent modification exceptions if outsiders get the List (so they can't remove it off by alterations to the mapIDsPlayers Dictionary)
        get { return new List<PlayerData>(mapIDsPlayers.Values); }
    }


    public int PlayerCount {
        get { return mapIDsPlayers.Count; }
    }

    /// <summary>
    /// After this, the next TestNAT that sees PublicIPPortBlocked or PrivateIPHasNATPunchThrough
    /// reports punchthrough capability and sets canBeServer to true.
    /// </summary>
    public void ProbePublicIP()
    {
        doneProbingPublicIP = false;
    }

    /**
    NAT means network address translation. If you "translate" something you change it with a different expression or concept, providing a destination for it. Network address translation is a very useful technology that has enabled the conservation of IP addresses, but it means that public addresses (those meant to be used in building the Internet) are a scarce and precious commodity.
    */
    public string TestNAT()
    {
        // Network.TestConnection does not block and returns Undetermined while its test is still
        // running, so callers poll TestNAT until a final status appears.
        ConnectionTesterStatus testStatus = Network.TestConnection();
        // Kept only if the status matches none of the cases below.
        string message = "ERROR in TestNAT()!";

        switch (testStatus)
        {
            // Error and Undetermined clear canBeServer but leave Network.useNat unchanged.
            case ConnectionTesterStatus.Error:
                message = "Problem determining NAT capabilities";
                canBeServer = false;
                break;

            case ConnectionTesterStatus.Undetermined:
                message = "Undetermined NAT capabilities";
                canBeServer = false;
                break;

            // Both public-IP cases turn NAT off, since clients can reach this address directly.
            case ConnectionTesterStatus.PublicIPIsConnectable:
                message = "Directly connectable public IP address.";
                Network.useNat = false;
                canBeServer = true;
                break;

            case ConnectionTesterStatus.PublicIPNoServerStarted:
                message = "Public IP address but server not initialized, it must be started to check server accessibility.";
                Network.useNat = false;
                canBeServer = true;
                break;

            // Both statuses share this branch and always enable useNat; doneProbingPublicIP
            // decides the result. Example: right after ProbePublicIP the flag is false, so the
            // message reports punchthrough capability and canBeServer becomes true.
            case ConnectionTesterStatus.PublicIPPortBlocked:
            case ConnectionTesterStatus.PrivateIPHasNATPunchThrough:
                if (doneProbingPublicIP)
                {
                    message = string.Format("Non-connectable public IP address (port {0} blocked), NAT punchthrough can circumvent the firewall.", serverPort);
                    canBeServer = false;
                }
                else
                {
                    message = "NAT punchthrough capable. Enabling NAT punchthrough functionality.";
                    canBeServer = true;
                }
                Network.useNat = true;
                break;

            // The only case that sets filterNATHosts, so clients skip NAT-only hosts they could
            // not reach.
            case ConnectionTesterStatus.PrivateIPNoNATPunchthrough:
                message = "Cannot do NAT punchthrough, filtering NAT enabled hosts for client connections, impossible to run a server.";
                filterNATHosts = true;
                Network.useNat = false;
                canBeServer = false;

                break;
        }

        return message;
    }

    /// <summary>
    /// Web player platforms get placeholder credentials instead of the given ones. Clearing the
    /// cached list first stops stale hosts from showing up, and the flag and start time feed
    /// IsRequestingHostList and IsPollingTimedOut. The coroutine yields one end-of-frame and ends;
    /// the host list itself arrives asynchronously from the master server.
    /// </summary>
    public IEnumerator GetHostList(string userName, string password)
    {
        if (Application.platform != RuntimePlatform.OSXWebPlayer && Application.platform != RuntimePlatform.WindowsWebPlayer)
        {
            this.userName = userName;
            this.password = password;

        } else {
            // in build, no PHP-server is running, so STOP this processing data and requesting host list (logging in, etc. fails anyway)
            this.userName = "***";
            this.password = "***";
        }

        MasterServer.ClearHostList();
        MasterServer.RequestHostList(mpGameTypeName);
        isRequestingHostList = true;

        requestingHostListStartTime = Time.realtimeSinceStartup;

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Unity callback on the client. hasConnected is reset before the timeout starts, so the
    /// timeout judges only this connection's handshake.
    /// </summary>
    private void OnConnectedToServer()
    {
        log.Info("Successfully connected to game server");
        GUISystemMessages.Instance.ShowGameMessage("Successfully connected to game server - now authenticating ...");
        isRequestingHostList = false;
        hasConnected = false;

        StartCoroutine(ServerConnectionTimeout());
    }

    /// <summary>
    /// Sent by the server when login is rejected: the GUI shows the error, then the client
    /// disconnects and recreates its local game group before the GUI fades back in.
    /// </summary>
    [RPC]
    public void RPCAuthenticationFailed(string errorMsg)
    {
        GUIMainConfiguration.AuthenticationFailed(errorMsg);
        GUISystemMessages.Instance.ShowGameMessage(errorMsg);

        Network.Disconnect();
        GameManager.Instance.CreateMyFirstGameGroup();
        GUIMainConfig.Instance.StartAnimation(AnimEffectBox.AnimType.FadeIn);
    }


    /// <summary>
    /// Unity callback when the master server cannot be reached; it only logs and informs the
    /// player.
    /// </summary>
    private void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        log.ErrorFormat("Could not connect to master server: {0}", info);
        GUISystemMessages.Instance.ShowGameMessage("Could not connect to master server - please try again later!");
    }

    /// <summary>
    /// Unity callback when the game server cannot be reached; the fade-in returns the player to the
    /// GUI.
    /// </summary>
    private void OnFailedToConnect(NetworkConnectionError info)
    {
        log.ErrorFormat("Could not connect to server: {0}", info);
        GUISystemMessages.Instance.ShowGameMessage("Could not connect to game server - please try again later!");
        GUIMainConfig.Instance.StartAnimation(AnimEffectBox.AnimType.FadeIn);
    }

    /// <summary>
    /// Two stages: after 5 s only a warning is shown, and after 6 s more (11 s after connect) the
    /// client disconnects if hasConnected is still false. Example: RPCPlayerFullyRegistered
    /// arriving at 7 s shows the warning but prevents the disconnect; Network.isClient skips both
    /// stages if the connection is already gone.
    /// </summary>
    private IEnumerator ServerConnectionTimeout()
    {
        yield return new WaitForSeconds(5f);

        if (!hasConnected && Network.isClient)
            GUISystemMessages.Instance.ShowGameMessage("Connected to game server, but authentication is taking longer than expected ...");

        yield return new WaitForSeconds(6f);
        if (!hasConnected && Network.isClient)
        {
            GUISystemMessages.Instance.ShowGameMessage("... sorry, server is not completing authentification - please try again later!");

            GameManager.Instance.CreateMyFirstGameGroup();
            Network.Disconnect();
            GUIMainConfig.Instance.StartAnimation(AnimEffectBox.AnimType.FadeIn);
        }

    }

    public String GetTestPlayerName(int playerID, NetworkMessageInfo info)
    {
        // the IP Adress will remain the same only for one session after setting up a new Internet connection (no dynamic IPs!)
        string senderAddress = info.sender.ipAddress;

        // remove first position
        senderAddress = senderAddress.Substring(senderAddress.IndexOf('.') + 1);
        senderAddress = senderAddress.Replace(".", "");

        return String.Format("TP{0}{1}", senderAddress, playerID);
    }


    [RPC]
    public void RPCRegisterUserServer(string userName, string password, int playerID, string playerName, float r, float g, float b, bool isNew, int loggingID, NetworkMessageInfo info)
    {
        // moved it over to the PHPServer
    }

    [RPC]
    public void RPCChangePlayerDataServer(string playerName, float r, float g, float b, int operationCode, NetworkMessageInfo info)
    {
        // moved it over to the PHPServer
    }
    
    /// <summary>
    /// 0 means success; any other status is treated as failure.
    /// </summary>
    [RPC]
    public void RPCChangePlayerDataStatus(int status)
    {
        if (status == 0)
            GUIMainConfiguration.UpdatePlayerDataSucceeded();
        else
            GUIMainConfiguration.UpdatePlayerDataFailed();
    }

    /// <summary>
    /// Updates the registered player's name and wall color in place; alpha is always 1.
    /// </summary>
    [RPC]
    public void RPCChangePlayerData(int playerID, string playerName, float r, float g, float b)
    {
        PlayerData playerData = GetPlayer(playerID);
        Color newColor = new Color(r, g, b, 1.0f);

        playerData.PlayerName = playerName;
        playerData.WallColor = newColor;
    }

    /// <summary>
    /// Builds a PlayerData from the server's fields; a repeated ID overwrites the earlier entry.
    /// </summary>
    [RPC]
    public void RPCRegisterUser(int playerID, string playerName, float r, float g, float b, bool isNew, int securityLevelInt, NetworkMessageInfo info)
    {
        // Cast without range checking; see SecurityLevel.
        SecurityLevel securityLevel = (SecurityLevel)securityLevelInt;

        Color color = new Color(r, g, b, 1.0f);
        PlayerData playerData = new PlayerData(playerID, playerName, color);
        playerData.SecurityLevel = securityLevel;
        NetworkPlayer networkPlayer = info.sender;

        
        log.DebugFormat("Trying to register user: {0} {1}:{2}", playerName, networkPlayer.ipAddress, networkPlayer.port);

        // For the own ID the existing self object is stored and the newly built one is discarded,
        // so the registry and GameManager share one PlayerData.
        if (playerID == GameManager.Instance.PlayerSelfData.UniqueID)
        {
            // dummy networking: client doesn't change own representation
            mapIDsPlayers[playerID] = GameManager.Instance.PlayerSelfData;
            log.InfoFormat("Ignoring self-registering ({0} =? {1})", GameManager.Instance.PlayerSelfData, playerData);

        } else
            mapIDsPlayers[playerID] = playerData;

        // only play sound if there is another player
        if (isNew && !playerID.Equals(GameManager.Instance.PlayerSelfData.UniqueID))
            SoundManager.Instance.PlayEffect(SoundManager.Instance.userLoggedIn);

        log.DebugFormat("{0} {1}:{2} registered successfully", playerName, networkPlayer.ipAddress, networkPlayer.port);
    }

    /// <summary>
    /// Last step of the handshake. Setting hasConnected stops ServerConnectionTimeout from
    /// disconnecting, and the confirmed ID is written to self data before the AI flag goes to the
    /// other peers and the vehicle type goes to the server through GameManager's view.
    /// </summary>
    [RPC]
    public void RPCPlayerFullyRegistered(int playerID)
    {
        log.Debug("RPCPlayerFullyRegistered()");
        hasConnected = true;
        PlayerData playerSelfData = GameManager.Instance.PlayerSelfData;
        playerSelfData.UniqueID = playerID;

        networkView.RPC("RPCSetUserIsPlayerAIServer",   RPCMode.Others, playerSelfData.UniqueID, playerSelfData.IsPlayerAI);
        GameManager.Instance.networkView.RPC("RPCPlayerChangedVehicleServer"    , RPCMode.Server, (int)playerSelfData.CurrentVehicleType);

        GUIMainConfig.Instance.StartAnimation(AnimEffectBox.AnimType.FadeIn);
        
        GUIChatManager.Instance.ShowHelpLine();        
    }

    /// <summary>
    /// Team stats go through each group's own network access and view, while player stats go from
    /// this manager's view to all other peers, where RPCUpdatePlayerStats applies them.
    /// </summary>
    public void UpdatePlayerStats(GameGroupData gameGroup)
    {
        log.InfoFormat("UpdatePlayerStats({0})", gameGroup.GameGroupName);

        foreach (TeamData team in gameGroup)
        {
            gameGroup.NetworkAccess.RPCToAll(gameGroup.networkView, "RPCUpdateTeamStats", team.UniqueID, team.Stats.SessionCount, team.Stats.LevelTime, team.Stats.PlayTime, team.Stats.Wins, team.Stats.Loses, team.Stats.TieCount);

            foreach (PlayerData player in team.TeamMembers)
                networkView.RPC("RPCUpdatePlayerStats", RPCMode.Others, player.UniqueID, player.Stats.SessionCount, player.Stats.LevelTime, player.Stats.PlayTime, player.Stats.Wins, player.Stats.Loses,
                                player.Stats.WallVictims, player.Stats.KamikazeCrashs, player.Stats.SuicideCount, player.Stats.ShotSelf, player.Stats.NoRespectCrashs);
        }
    }

    /// <summary>
    /// Replaces the whole Stats object rather than adding to the old values.
    /// </summary>
    [RPC]
    public void RPCUpdatePlayerStats(int playerID, int sessionCount, float levelTime, float playTime, int wins, int loses, int wallVictims, int kamikazeCrashs, int suicide, int shotSelf, int noRespectCrashs)
    {
        PlayerStats playerStats = new PlayerStats(sessionCount, levelTime, playTime, wins, loses, wallVictims, kamikazeCrashs, suicide, shotSelf, noRespectCrashs);
        PlayerData player = GetPlayer(playerID);

        player.Stats = playerStats;
    }


    /// <summary>
    /// First step the server triggers after connecting: hasConnected and the local game groups are
    /// reset. An AI adopts serverID as its ID before registering, so the ID it sends is the
    /// server's; other players send their current UniqueID, always with isNew true.
    /// </summary>
    [RPC]
    public void RPCStartAssigningPlayerID(int serverID)
    {
        hasConnected = false;

        GameManager.Instance.CurrentGameGroup = null;
        GameManager.Instance.ClearGameGroups();

        PlayerData playerSelfData = GameManager.Instance.PlayerSelfData;

        if (playerSelfData.IsPlayerAI)
        {
            log.InfoFormat("Connecting as playerAI with serverID {0}", serverID);
            playerSelfData.UniqueID = serverID;
            networkView.RPC("RPCSetUserIsPlayerAIServer", RPCMode.Others, playerSelfData.UniqueID, playerSelfData.IsPlayerAI);
        }

        networkView.RPC("RPCRegisterUserServer", RPCMode.Server, this.userName, this.password, playerSelfData.UniqueID, playerSelfData.PlayerName, playerSelfData.WallColor.r, playerSelfData.WallColor.g, playerSelfData.WallColor.b, true, WebAccess.Instance.LoggingID);
    }

    /// <summary>
    /// Server's answer to registration: overwrites the self data with the server's values.
    /// StorePlayerID runs after UniqueID is set, so the new ID is the one stored, and self is then
    /// registered under that ID.
    /// </summary>
    [RPC]
    public void RPCAssignPlayerUniqueID(int newPlayerID, string playerName, float r, float g, float b, int maxQualifiedLevel, int maxQualifiedVehicleID, int securityLevelID)
    {
        log.Info("Received RPCAssignPlayerUniqueID");

        PlayerData playerSelfData = GameManager.Instance.PlayerSelfData;

        playerSelfData.SecurityLevel = (SecurityLevel)securityLevelID;

        playerSelfData.PlayerName           = playerName;
        playerSelfData.MaxQualifiedLevel    = maxQualifiedLevel;
        playerSelfData.MaxQualifiedVehicleType = (PlayerData.VehicleType)maxQualifiedVehicleID;

        Color pColor = new Color(r, g, b, 1.0f);
        playerSelfData.WallColor = pColor;

        playerSelfData.UniqueID   = newPlayerID;

        GUIMainConfiguration.StorePlayerID();

        log.InfoFormat("Received Data from server: {0}, {1}, {2}, {3}, {4}, {5} ({6})", newPlayerID, playerName, pColor, maxQualifiedLevel, maxQualifiedVehicleID, playerSelfData.SecurityLevel, securityLevelID);
        mapIDsPlayers[playerSelfData.UniqueID] = playerSelfData;
    }

    /// <summary>
    /// Only a true flag is recorded; false is ignored and clears nothing. The ID goes into
    /// idsPlayerAIs even if that player is not registered yet, and GetPlayer's null result guards
    /// the update.
    /// </summary>
    [RPC]
    public void RPCSetUserIsPlayerAIServer(int playerID, bool isPlayerAI, NetworkMessageInfo info)
    {
        if (isPlayerAI)
        {
            idsPlayerAIs[playerID] = true;

            if (GetPlayer(playerID) != null)
                GetPlayer(playerID).IsPlayerAI = true;
        }
    }



    /// <summary>
    /// The player is fetched before removal so the name can still be logged.
    /// </summary>
    [RPC]
    public void RPCOnPlayerDisconnected(int uniqueID)
    {
        PlayerData playerData = GetPlayer(uniqueID);
        mapIDsPlayers.Remove(uniqueID);

        log.DebugFormat("Player disconnected: {0}", playerData.PlayerName);            
        SoundManager.Instance.PlayEffect(SoundManager.Instance.userLoggedOut);
    }

    // server informations for the NetworkManagement

    public bool IsNetworkActive {
        get { return isNetworkActive; }
    }

    /// <summary>
    /// Runs only for clients: the chat message and the team change for own player data are sent
    /// before Network.Disconnect, while the connection still exists.
    /// </summary>
    private void  OnApplicationQuit () 
    {
        GameGroupData currentGameGroup = GameManager.Instance.CurrentGameGroup;

        log.Info("Closing game");
        
        if (Network.isClient)
        {
            log.Info("Disconnecting from server");
            GUIChatManager.Instance.SendNetworkMessage(string.Format("{0} shut down game", GameManager.Instance.PlayerSelfData.PlayerName));

            if (currentGameGroup != null)
            {
                currentGameGroup.JoinTeam(null, GameManager.Instance.PlayerSelfData);
            }
            Network.Disconnect();
        }
    }

    /// <summary>
    /// Teams are cleared before the player maps are emptied, and GameFinished runs only for a group
    /// still playing. A standalone server gets no new local group. The GUI then switches to the
    /// Game configuration, and the startup level loads through a coroutine.
    /// </summary>
    private void OnDisconnectedFromServer()
    {
        log.Info("OnDisconnectedFromServer() started");
        GameGroupData currentGameGroup = null;

        if (GameManager.Instance != null && GameManager.Instance.CurrentGameGroup != null)
        {
            currentGameGroup = GameManager.Instance.CurrentGameGroup;
            currentGameGroup.ClearTeams();
        }

        mapIDsPlayers.Clear();
        networkPlayerData.Clear();
        networkPlayers.Clear();

        // Preparation: delete all soon-to-be-unused game entities and other "singletons"
        if (null != currentGameGroup)
        {
            if (currentGameGroup.IsPlaying)
                currentGameGroup.GameFinished();

            currentGameGroup.ServerDisconnected();
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.PlayerSelfData.Team = null;
            GameManager.Instance.ClearGameGroups();            
        }

        if ((Instance == null) || (!Instance.IsStandaloneServer))
        {
            if (GameManager.Instance != null)
                GameManager.Instance.CreateMyFirstGameGroup();
        }

        hasConnected = false;
        GUIMainConfig.Instance.StartAnimation(AnimEffectBox.AnimType.FadeOutIn);
        GUIMainConfig.Instance.StartCoroutine(GUIMainConfig.Instance.SwitchConfigType(GUIMainConfig.ConfigurationType.Game));

        StartCoroutine(LoadStartupLevelDelayed());

        log.Debug("OnDisconnectedFromServer() finished");
    }

    /// <summary>
    /// The manager survives this level load through DontDestroyOnLoad in Awake, so the delayed
    /// coroutine's owner is not destroyed.
    /// </summary>
    private IEnumerator LoadStartupLevelDelayed()
    {
        yield return new WaitForSeconds(0.2f);  // allow one frame to be rendered - YOU ARE NO LONGER PART OF THIS GAME!!!
        Application.LoadLevel(GameManager.Instance.StartupLevel);
    }
}
