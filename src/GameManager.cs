/*
 * Keeps one persistent game manager across scene loads: it owns the local player's data,
 * preference-backed game settings, and a dictionary of game groups keyed by unique id. Groups are
 * either instantiated locally from a prefab or requested from the server by RPC; a received group
 * is set up in two steps, RPCCreateGameGroup assigning network view ids and RPCPullSessionData
 * naming the group and adding it to the dictionary. Deletion is broadcast to all machines and then
 * done locally, and a default group is created again once none remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JCsLogging.Logging;
using UnityEngine;

[RequireComponent (typeof (NetworkView))]
public class GameManager : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(GameManager));

    public bool usePreferences = true;
    public string startupLevel = "AStartup";

    public bool startPlaySession = false;
    public int playSessionID = 0;

    public Transform gameGroupPrefab;

    public JCsNetwork networkAccess;

    public bool isTestPlay = false;

    private static GameManager instance = null;

    private static int counter = 0;

    private GameGroupData currentGameGroup;
    /// <summary>
    /// Keyed by GameGroupData.UniqueID; PullSessionDataToDictionary is the only place entries are
    /// added.
    /// </summary>
    private Dictionary<int, GameGroupData> gameGroups = new Dictionary<int,GameGroupData>(1);
    private PlayerData playerSelfData;

    public bool UsePreferences {
        get {
            return this.usePreferences;
        }
    }

    public int DifficultyLevel {
        get {
            // Reading also copies the stored preference (10 if unset) into PlayerSelfData, so the
            // player data follows the preference on every read.
            PlayerSelfData.DifficultyLevel = GamePreferences.Instance.GetInt("DifficultyLevel", 10);
            return PlayerSelfData.DifficultyLevel;
        }
        set {
            GamePreferences.Instance.SetInt("DifficultyLevel", value);
            PlayerSelfData.DifficultyLevel = value;
        }
    }

    public int ProactiveLevel {
        get {
            // Same pattern as DifficultyLevel, with 1 as the default.
            PlayerSelfData.ProactiveLevel = GamePreferences.Instance.GetInt("ProactiveLevel", 1);
            return PlayerSelfData.ProactiveLevel;
        }
        set {
            GamePreferences.Instance.SetInt("ProactiveLevel", value);
            PlayerSelfData.ProactiveLevel = value;
        }
    }

    public int TeamCount {
        get {
            // Team settings live only in preferences and are not copied into the player data.
            return GamePreferences.Instance.GetInt("TeamCount", 2);
        }
        set {
            GamePreferences.Instance.SetInt("TeamCount", value);
        }
    }

    public int TeamSize {
        get {
            return GamePreferences.Instance.GetInt("TeamSize", 3);
        }
        set {
            GamePreferences.Instance.SetInt("TeamSize", value);
        }
    }

    public JCsNetwork NetworkAccess {
        get {
            return this.networkAccess;
        }
    }

    public bool IsTestPlay {
        get {
            return this.isTestPlay;
        }
    }

    public string StartupLevel {
        get {
            return this.startupLevel;
        }
    }

    public GameGroupData GetGameGroup(int uniqueID) {
        // The dictionary indexer throws KeyNotFoundException for an id that is not registered.
        return this.gameGroups[uniqueID];
    }

    public TeamData FindTeamByID(int teamID) {
        TeamData retVal = null;
        // foreach over this works through the public GetEnumerator below; the first group that
        // knows the team wins, and dictionary enumeration order is not specified.
        foreach (GameGroupData session in this) {
            retVal = session.GetTeam(teamID);
            if (retVal != null) {
                break;
            }
        }
        return retVal;
    }

    public List<GameGroupData> CurrentGameGroupsCopy {
        get {
            // Returns a snapshot, so callers may add or delete groups while looping over it.
            return new List<GameGroupData>(this.gameGroups.Values);
        }
    }

    public IEnumerator<GameGroupData> GetEnumerator() {
        return this.gameGroups.Values.GetEnumerator();
    }

    public static GameManager Instance {
        get {
            return GameManager.instance;
        }
    }

    private void Awake() {
        log.DebugFormat("{0}.Awake()", this.gameObject.name);
        if (GameManager.instance != null && GameManager.instance != this) {
            // Any later GameManager, for example one loaded again with a scene, destroys itself so
            // the first instance remains the only one.
            Destroy(this.gameObject);
            return;
        }
        GameManager.instance = this;
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    private void Start() {
        // A standalone server does not get a default group of its own at startup.
        if (this.currentGameGroup == null && !NetworkManager.Instance.IsStandaloneServer) {
            CreateMyFirstGameGroup();
        }

        // register with the same management network groups as the network manager.
        this.networkView.group = NetworkManager.Instance.CurrentManagementGroup;

        if (this.isTestPlay) {
            StartCoroutine(StartPlayTest());
        }
        if (startPlaySession) {
            StartCoroutine(StartPlaySession());
        }
    }

    public IEnumerator StartPlayTest() {
        CreateMyFirstGameGroup();
        GUIMainConfig.Instance.selectedGameType = GUIMainConfig.GameType.TestPlay;
        this.CurrentGameGroup.InitializeLevel();
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator StartPlaySession() {
        // Waits a tenth of a second before handing the current group to PlaySessionManager.
        yield return new WaitForSeconds(0.1f);
        PlaySessionManager.Instance.StartPlaySession(this.playSessionID, this.CurrentGameGroup);
    }

    private void Update() {
    }

    public void CreateMyFirstGameGroup() {
        // counter is static and shared by every call: the first call on a client gives
        // "Default_0", on a standalone server "Game Group 0".
        string name = !NetworkManager.Instance.IsStandaloneServer ? String.Format("Default_{0}", counter++) : String.Format("Game Group {0}", counter++);
        int playerID = !NetworkManager.Instance.IsStandaloneServer ? this.PlayerSelfData.UniqueID : 0;
        log.InfoFormat("Creating GameGroup: {0}", name);
        // forceLocal is true, so the group is always built locally and returned immediately.
        this.currentGameGroup = this.CreateGameGroup(playerID, name, true);
        this.PlayerSelfData.GameGroup = this.currentGameGroup;
    }

    public GameGroupData CurrentGameGroup {
        get {
            return this.currentGameGroup;
        }
        set {
            this.currentGameGroup = value;
            // Writes through the field rather than the lazily creating PlayerSelfData property, so
            // PlayerSelfData must have been read before this setter is used.
            this.playerSelfData.GameGroup = this.currentGameGroup;
        }
    }

    public bool HasNoGameGroup {
        get {
            return this.currentGameGroup == null;
        }
    }

    public PlayerData PlayerSelfData {
        get {
            if (this.playerSelfData == null) {
                // Created on first access with a new unique id and a random default name and
                // color, and marked as user controlled.
                this.playerSelfData = new PlayerData(
                    UniqueIDManager.Instance.NewUniqueID(),
                    GUIMainConfig.Instance.PickRandomDefaultName(),
                    GUIMainConfig.Instance.PickRandomDefaultColor());
                playerSelfData.IsUserControlled = true;
            }
            return this.playerSelfData;
        }
    }

    public GameGroupData LoadGameGroup(int gameGroupID) {
        return null;
    }

    public void SaveGameGroup(int gameGroupID) {
    }

    public GameGroupData CreateGameGroup(int playerID, string name, bool forceLocal) {
        GameGroupData newGroup = null;

        // When connected, the group is requested from the server and null is returned; it only
        // appears in the dictionary after RPCPullSessionData arrives.
        if (NetworkManager.Instance.HasConnected && !forceLocal) {
            log.DebugFormat("Creating game session remote on the server {0}", name);
            networkView.RPC("RPCCreateGameGroupOnServer", RPCMode.Server, name);
            // wait until creation of the game group is confirmed (RPC)
        } else {
            log.DebugFormat("Creating game session locally {0}", name);
            Transform newTrans = (Transform)GameObject.Instantiate(this.gameGroupPrefab);
            newGroup = this.PullSessionDataToDictionary(newTrans, UniqueIDManager.Instance.NewUniqueID(forceLocal), name);
        }
        return newGroup;
    }

    [RPC]
    public void RPCCreateGameGroupOnServer(string name, NetworkMessageInfo info) {
        // do nothing, server only
    }

    [RPC] 
    public void RPCCreateGameGroup(NetworkViewID gameGroupViewID, NetworkViewID networkAccessViewID, NetworkViewID timeManagerViewID, string name) {
        log.DebugFormat("Creating game session via RPC {0}", name);

        Transform newTrans = (Transform)GameObject.Instantiate(
                this.gameGroupPrefab, Vector3.zero, Quaternion.identity);
        // Assigning the received view ids lets later RPCs addressed to the group, its network
        // access and its time manager reach these local objects.
        newTrans.networkView.viewID = gameGroupViewID;
        // The temporary name is replaced when PullSessionDataToDictionary renames the group.
        newTrans.name = String.Format("GameGroupTMP_{0}", name);

        GameGroupData gameGroup = (GameGroupData)newTrans.GetComponent(typeof(GameGroupData));
        gameGroup.NetworkAccess.networkView.viewID = networkAccessViewID;
        gameGroup.TimeManager.networkView.viewID = timeManagerViewID;
    }

    [RPC]
    public void RPCPullSessionData(NetworkViewID viewID, int gameGroupID, string name) {
        log.DebugFormat("Pulling session data for {0} (RPC)", name);
        // Finds the object by the view id set in RPCCreateGameGroup, so that RPC must have been
        // handled first for this lookup to find it.
        Transform newTrans = NetworkView.Find(viewID).transform;
        PullSessionDataToDictionary(newTrans, gameGroupID, name);
    }

    private GameGroupData PullSessionDataToDictionary(Transform gameGroupTransform, int gameGroupID, string name) {
        log.DebugFormat("Pulling session data for {0}", name);
        // on all machines we:
        GameGroupData gameGroup = (GameGroupData)gameGroupTransform.GetComponent(typeof(GameGroupData));
        gameGroup.UniqueID = gameGroupID;
        gameGroup.RPCRenameGameGroup(name);
        gameGroup.name = String.Format("GameGroup_{0}", name);
        gameGroup.NetworkAccess.name = String.Format("{0}_NetworkAccess", gameGroup.name);

        // Assigning through the indexer replaces an existing entry with the same id instead of
        // throwing.
        this.gameGroups[gameGroup.UniqueID] = gameGroup;

        return gameGroup;
    }

    public void ClearGameGroups() {
        // Values are copied first because removing entries while enumerating the dictionary itself
        // would throw.
        List<GameGroupData> oldGameGroups = new List<GameGroupData>(this.gameGroups.Values);
        foreach (GameGroupData ggData in oldGameGroups) {
            if (ggData != null && ggData.gameObject != null) {
                log.DebugFormat("Deleting GameGroup: {0}", ggData.name);
                ggData.ClearTeams();
                this.gameGroups.Remove(ggData.UniqueID);
            }
            // destroy the network stuff
            try {
                // Each destroy is wrapped separately so a failure is only logged at debug level
                // and the loop goes on with the next group.
                UnityEngine.Object.Destroy(ggData.NetworkAccess.gameObject);
            } catch (Exception e) {
                log.Debug("Could not delete JCsNetwork of a game session", e);
            }
            // destroy the game group prefab
            try {
                UnityEngine.Object.Destroy(ggData.gameObject);
            } catch (Exception e) {
                log.Debug("Could not delete GameGroup", e);
            }
        }
        // Clears any entries the loop did not remove, such as groups whose object was already
        // gone.
        this.gameGroups.Clear();
    }

    public void DeleteGameGroup(GameGroupData gameGroup) {
        if (gameGroup.NetworkAccess.PlayerCount > 0) {
            // Players must be removed first; a group with any player makes this throw before
            // anything is sent or removed.
            throw new ApplicationException(String.Format("Cannot delete game session with {0} players! Must remove players first!", gameGroup.NetworkAccess.PlayerCount));
        }
        // trigger removal on all clients (including server)
        this.NetworkAccess.RPCToAll(this.networkView, "RPCDeleteGameGroup", gameGroup.UniqueID);
        
        // remove locally
        this.RPCDeleteGameGroup(gameGroup.UniqueID);
        
        // log the end of existence by chat
        string message = String.Format("{0} is over and going back to its source in silence...", gameGroup.GameGroupName);
        GUIChatManager.Instance.SendNetworkMessage(message);
        
        // Keeps the local machine from being left without any game group.
        if (this.gameGroups.Count == 0) {
            CreateMyFirstGameGroup();
        }
    }

    [RPC]
    public void RPCDeleteGameGroup(int gameGroupID) {
        // An unknown id makes the indexer throw before anything is removed.
        GameGroupData removeGG= this.gameGroups[gameGroupID];
        this.gameGroups.Remove(gameGroupID);
        // destroy the game group instance
        UnityEngine.Object.Destroy(removeGG.gameObject);
    }

    [RPC]
    public void RPCPlayerChangedVehicleServer(int vehicleTypeInt, NetworkMessageInfo info) {
        // do nothing, this is server only!
    }

    [RPC]
    public void RPCPlayerChangedVehicle(int playerID, int vehicleTypeInt) {
        PlayerData player = NetworkManager.Instance.GetPlayer(playerID);
        // The int is cast straight to the enum; enum casts do not check the value, so numbers
        // outside the named vehicle types are stored as they are.
        player.CurrentVehicleType = (PlayerData.VehicleType) vehicleTypeInt;
    }
}
