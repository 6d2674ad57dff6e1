using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A game group: its teams and players, the levels it offers, the votes, and its rounds. Sits on
/// GameManager.gameGroupPrefab with a NetworkView; its JCsNetwork (networkAccess) and its
/// TimeManager are on child objects. Offline every change is local; online the lobby changes
/// run locally and go to the other machines through the RPC... methods of this group's view.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class GameGroupData : MonoBehaviour, IEnumerable<TeamData> {
    private static readonly JCsLogger log = new JCsLogger(typeof(GameGroupData));

    /// <summary>The levels this group offers; the first is the current one at start.</summary>
    public LevelData[] levels;
    /// <summary>The levels of the tutorial parts, by TutorialStateManager.TutorialLevel.</summary>
    public LevelData[] tutorialLevels;
    /// <summary>Seconds after which a ready player may force the round to start.</summary>
    public float maxWaitTimeForPlayers = 60.0f;

    // each on its own child object with its own NetworkView (RPCCreateGameGroup gives all three views their IDs)
    public JCsNetwork networkAccess;
    public TimeManager timeManager;

    private int uniqueID;
    private string gameGroupName = "";

    private List<TeamData> teams = new List<TeamData>();
    // players that joined the group (online); team members count as players too
    private List<PlayerData> members = new List<PlayerData>();

    private List<LevelDataInstance> levelInstances = new List<LevelDataInstance>();
    private LevelData currentLevel;
    private LevelData levelBeforeTutorial;

    private bool isLoading = false;
    private bool isPlaying = false;
    private bool isSpawningFinished = false;
    private bool isServerWaitingForPlayers = false;

    private float timeCreated;
    private float timeStartedPlaying;
    private float timeStartedInGame;
    private float timeStartedWaiting;
    private int roundCount = 0;

    // each player's play time when the round started, for the team's play time at its end
    private Dictionary<PlayerData, float> playTimeAtStart = new Dictionary<PlayerData, float>();

    #region Properties
    public int UniqueID {
        get { return uniqueID; }
        set { uniqueID = value; }
    }

    public string GameGroupName {
        get { return gameGroupName; }
    }

    public JCsNetwork NetworkAccess {
        get { return networkAccess; }
    }

    public TimeManager TimeManager {
        get { return timeManager; }
    }

    public List<LevelDataInstance> Levels {
        get { return levelInstances; }
    }

    public LevelData CurrentLevel {
        get { return currentLevel; }
        set { currentLevel = value; }
    }

    /// <summary>The offered level that is current, or null when the current one is not offered.</summary>
    public LevelDataInstance CurrentLevelInstance {
        get { return GetLevelInstance(currentLevel); }
    }

    /// <summary>From StartGame until the level is loaded and initialized.</summary>
    public bool IsLoading {
        get { return isLoading; }
    }

    /// <summary>A round runs (or, online, the server says it runs).</summary>
    public bool IsPlaying {
        get { return isPlaying; }
    }

    /// <summary>All cycles of the round are spawned and ride.</summary>
    public bool IsSpawningFinished {
        get { return isSpawningFinished; }
    }

    /// <summary>Some players of the group are ready and wait for the others.</summary>
    public bool IsServerWaitingForPlayers {
        get { return isServerWaitingForPlayers; }
        set {
            if (value && !isServerWaitingForPlayers) {
                timeStartedWaiting = Time.realtimeSinceStartup;
            }
            isServerWaitingForPlayers = value;
        }
    }

    public float TimeWaitingForPlayers {
        get { return isServerWaitingForPlayers ? Time.realtimeSinceStartup - timeStartedWaiting : 0; }
    }

    /// <summary>Real seconds since the group was made.</summary>
    public float TimeOfGameGroup {
        get { return Time.realtimeSinceStartup - timeCreated; }
    }

    /// <summary>Real seconds since the current round started, loading and spawning included.</summary>
    public float TimePlaying {
        get { return isPlaying ? Time.realtimeSinceStartup - timeStartedPlaying : 0; }
    }

    /// <summary>Game seconds since the cycles were released.</summary>
    public float TimePlayingInGame {
        get { return isSpawningFinished ? Time.time - timeStartedInGame : 0; }
    }

    public int RoundCount {
        get { return roundCount; }
    }

    public int TeamCount {
        get { return teams.Count; }
    }

    public List<TeamData> TeamsCopy {
        get { return new List<TeamData>(teams); }
    }

    /// <summary>Teams with at least one member.</summary>
    public int TeamsWithPlayersGeneral {
        get { return teams.FindAll(team => team.TeamMembers.Count > 0).Count; }
    }

    /// <summary>Teams that still have a riding member.</summary>
    public int TeamsWithPlayers {
        get { return teams.FindAll(team => team.HasAlivePlayers).Count; }
    }

    public int TotalPlayerCount {
        get { return PlayersInTeams.Count; }
    }

    public List<PlayerData> PlayersInTeams {
        get {
            List<PlayerData> players = new List<PlayerData>();
            foreach (TeamData team in teams) {
                players.AddRange(team.TeamMembers);
            }
            return players;
        }
    }

    /// <summary>The players that joined the group and the members of its teams.</summary>
    public List<PlayerData> Players {
        get {
            List<PlayerData> players = new List<PlayerData>(members);
            foreach (PlayerData player in PlayersInTeams) {
                if (!players.Contains(player)) {
                    players.Add(player);
                }
            }
            return players;
        }
    }
    #endregion

    /// <summary>
    /// Groups are kept by the GameManager across level loads, so they are not destroyed with a
    /// scene.
    /// </summary>
    private void Awake() {
        DontDestroyOnLoad(gameObject);
        timeCreated = Time.realtimeSinceStartup;
        timeManager.gameGroup = this;
        networkAccess.gameGroup = this;
        if (levels != null) {
            foreach (LevelData level in levels) {
                levelInstances.Add(new LevelDataInstance(level));
            }
        }
        if (levelInstances.Count > 0) {
            currentLevel = levelInstances[0].MetaData;
        }
    }

    public IEnumerator<TeamData> GetEnumerator() {
        return teams.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    #region Teams and players
    /// <summary>Null when the group has no team with that ID.</summary>
    public TeamData GetTeam(int teamID) {
        foreach (TeamData team in teams) {
            if (team.UniqueID == teamID) {
                return team;
            }
        }
        return null;
    }

    public TeamData GetTeamByIndex(int index) {
        return teams[index];
    }

    public void CreateTeam(string teamName) {
        int teamID = UniqueIDManager.Instance.NewUniqueID();
        RPCCreateTeam(teamID, teamName);
        NetworkAccess.RPCToAll(networkView, "RPCCreateTeam", teamID, teamName);
    }

    [RPC]
    public void RPCCreateTeam(int teamID, string teamName) {
        TeamData team = new TeamData(teamName);
        team.UniqueID = teamID;
        teams.Add(team);
        log.DebugFormat("{0}: created team {1}", gameGroupName, team);
    }

    /// <summary>
    /// The player leaves its team, and joins the given one unless it is null.
    /// </summary>
    public void JoinTeam(TeamData team, PlayerData player) {
        ChangeTeam(team, player);
        NetworkAccess.RPCToAll(networkView, "RPCJoinTeam", team == null ? -1 : team.UniqueID, player.UniqueID);
    }

    /// <summary>Team ID -1 means leaving the team.</summary>
    [RPC]
    public void RPCJoinTeam(int teamID, int playerID) {
        PlayerData player = FindPlayer(playerID);
        if (player == null) {
            log.WarnFormat("{0}: unknown player {1} cannot join team {2}", gameGroupName, playerID, teamID);
            return;
        }
        ChangeTeam(teamID < 0 ? null : GetTeam(teamID), player);
    }

    private void ChangeTeam(TeamData team, PlayerData player) {
        if (player.Team != null) {
            player.Team.TeamMembers.Remove(player);
        }
        player.Team = team;
        if (team != null) {
            team.TeamMembers.Add(player);
            player.GameGroup = this;
        }
        log.DebugFormat("{0}: {1} joined team {2}", gameGroupName, player, team);
    }

    /// <summary>The members leave the team, then it is removed.</summary>
    public void DeleteTeam(TeamData team) {
        RPCDeleteTeam(team.UniqueID);
        NetworkAccess.RPCToAll(networkView, "RPCDeleteTeam", team.UniqueID);
    }

    [RPC]
    public void RPCDeleteTeam(int teamID) {
        TeamData team = GetTeam(teamID);
        if (team == null) {
            return;
        }
        foreach (PlayerData player in team.TeamMembers) {
            player.Team = null;
        }
        teams.Remove(team);
    }

    /// <summary>Does nothing when the name is unchanged (the text field calls it every frame).</summary>
    public void RenameTeam(TeamData team, string teamName) {
        if (team.TeamName != teamName) {
            RPCRenameTeam(team.UniqueID, teamName);
            NetworkAccess.RPCToAll(networkView, "RPCRenameTeam", team.UniqueID, teamName);
        }
    }

    [RPC]
    public void RPCRenameTeam(int teamID, string teamName) {
        TeamData team = GetTeam(teamID);
        if (team != null) {
            team.TeamName = teamName;
        }
    }

    /// <summary>Local only: every member leaves its team and the teams are gone.</summary>
    public void ClearTeams() {
        foreach (TeamData team in teams) {
            foreach (PlayerData player in team.TeamMembers) {
                if (player.Team == team) {
                    player.Team = null;
                }
            }
        }
        teams.Clear();
    }

    [RPC]
    public void RPCUpdateTeamStats(int teamID, int sessionCount, float levelTime, float playTime, int wins, int loses, int tieCount) {
        TeamData team = GetTeam(teamID);
        if (team != null) {
            team.Stats = new TeamStats(sessionCount, levelTime, playTime, wins, loses, tieCount);
        }
    }

    /// <summary>The local player moves to this group.</summary>
    public void JoinGameGroup() {
        int playerID = GameManager.Instance.PlayerSelfData.UniqueID;
        RPCJoinGameGroup(playerID);
        NetworkAccess.RPCToAll(networkView, "RPCJoinGameGroup", playerID);
    }

    /// <summary>
    /// The player leaves its team and any other group and joins this one; for the local player
    /// this becomes the current group. The game server sends it for a player it puts in a group.
    /// </summary>
    [RPC]
    public void RPCJoinGameGroup(int playerID) {
        PlayerData player = FindPlayer(playerID);
        if (player == null) {
            log.WarnFormat("{0}: unknown player {1} cannot join", gameGroupName, playerID);
            return;
        }
        foreach (GameGroupData other in GameManager.Instance.CurrentGameGroupsCopy) {
            if (other != this) {
                other.RemovePlayer(player);
            }
        }
        if (!members.Contains(player)) {
            members.Add(player);
        }
        player.GameGroup = this;
        if (player == GameManager.Instance.PlayerSelfData && GameManager.Instance.CurrentGameGroup != this) {
            GameManager.Instance.CurrentGameGroup = this;
        }
        log.InfoFormat("{0} joined game group {1}", player.PlayerName, gameGroupName);
    }

    private void RemovePlayer(PlayerData player) {
        if (player.Team != null && teams.Contains(player.Team)) {
            ChangeTeam(null, player);
        }
        members.Remove(player);
        if (player.VotedLevel != null && levelInstances.Contains(player.VotedLevel)) {
            player.VotedLevel.VoteCount--;
            player.VotedLevel = null;
        }
        player.IsReadyToPlay = false;
        player.WantsForcePlay = false;
    }

    /// <summary>
    /// The local player, a member of this group, or a player known to the NetworkManager.
    /// </summary>
    private PlayerData FindPlayer(int playerID) {
        PlayerData self = GameManager.Instance.PlayerSelfData;
        if (self.UniqueID == playerID) {
            return self;
        }
        foreach (PlayerData player in Players) {
            if (player.UniqueID == playerID) {
                return player;
            }
        }
        return NetworkManager.Instance.GetPlayer(playerID);
    }

    /// <summary>Does nothing when the name is unchanged (the text field calls it every frame).</summary>
    public void RenameGameGroup(string name) {
        if (gameGroupName != name) {
            RPCRenameGameGroup(name);
            NetworkAccess.RPCToAll(networkView, "RPCRenameGameGroup", name);
        }
    }

    [RPC]
    public void RPCRenameGameGroup(string name) {
        gameGroupName = name;
    }
    #endregion

    #region Levels and votes
    private LevelDataInstance GetLevelInstance(LevelData level) {
        foreach (LevelDataInstance instance in levelInstances) {
            if (instance.MetaData == level) {
                return instance;
            }
        }
        return null;
    }

    /// <summary>The local player votes for the level of the next round.</summary>
    public void RegisterLevelVote(int levelID) {
        int playerID = GameManager.Instance.PlayerSelfData.UniqueID;
        RPCRegisterLevelVote(playerID, levelID);
        NetworkAccess.RPCToAll(networkView, "RPCRegisterLevelVote", playerID, levelID);
    }

    /// <summary>A player has one vote: a new vote takes it from the level voted before.</summary>
    [RPC]
    public void RPCRegisterLevelVote(int playerID, int levelID) {
        PlayerData player = FindPlayer(playerID);
        LevelDataInstance level = null;
        foreach (LevelDataInstance instance in levelInstances) {
            if (instance.MetaData.levelID == levelID) {
                level = instance;
            }
        }
        if (player == null || level == null) {
            return;
        }
        if (player.VotedLevel != null) {
            player.VotedLevel.VoteCount--;
        }
        player.VotedLevel = level;
        level.VoteCount++;
    }
    #endregion

    #region Rounds
    /// <summary>
    /// Offline: loads the current level; when it is there the group is set up in it (see
    /// InitializeLevel). From the menu (fadeOutMenu) the menu box fades out. Online the server
    /// starts the round: this only marks the local player ready, and ready again (after waiting
    /// longer than maxWaitTimeForPlayers) as wanting to force the start.
    /// </summary>
    public void StartGame(bool fadeOutMenu) {
        if (NetworkManager.Instance.IsNetworkActive && !NetworkManager.Instance.IsStandaloneServer) {
            PlayerData self = GameManager.Instance.PlayerSelfData;
            bool forcePlay = TimeWaitingForPlayers > maxWaitTimeForPlayers;
            RPCSetPlayerReady(self.UniqueID, true, forcePlay);
            NetworkAccess.RPCToAll(networkView, "RPCSetPlayerReady", self.UniqueID, true, forcePlay);
            return;
        }
        log.InfoFormat("StartGame({0}): loading {1}", gameGroupName, currentLevel.fileName);
        if (fadeOutMenu && GUIMainConfig.Instance != null) {
            GUIMainConfig.Instance.StartAnimation(AnimEffectBox.AnimType.FadeOut);
        }
        SetPlaying(true);
        isLoading = true;
        isSpawningFinished = false;
        foreach (PlayerData player in PlayersInTeams) {
            player.IsAlive = false;
            player.CycleParameters = null;
        }
        Application.LoadLevel(currentLevel.fileName);
        StartCoroutine(InitializeLevelWhenLoaded(currentLevel, IsTestPlay));
    }

    private static bool IsTestPlay {
        get { return GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.TestPlay; }
    }

    /// <summary>
    /// The level is built at the end of the frame; its LevelStatus registers in Awake and has run
    /// Start by the end of the next frame.
    /// </summary>
    private IEnumerator InitializeLevelWhenLoaded(LevelData level, bool isTestPlay) {
        do {
            yield return new WaitForEndOfFrame();
        } while (LevelStatus.GetLevelByData(level) == null);
        InitializeLevel(isTestPlay);
    }

    /// <summary>
    /// Sets the group up in the loaded level: LevelStatus.CreateLevelGameGroup builds the teams and
    /// spawns them. Test play and play sessions set up their own teams and cycles, so for them the
    /// group just starts playing. Test play may start inside a level scene, which then becomes the
    /// current level; with no level there the current one is loaded first.
    /// </summary>
    public void InitializeLevel() {
        InitializeLevel(IsTestPlay);
    }

    /// <summary>isTestPlay: the game type when the level was asked for.</summary>
    private void InitializeLevel(bool isTestPlay) {
        LevelStatus levelStatus = LevelStatus.GetLevelByData(currentLevel);
        if (levelStatus == null) {
            levelStatus = (LevelStatus)FindObjectOfType(typeof(LevelStatus));
            if (levelStatus == null) {
                // no level there yet: load the current one first
                isLoading = true;
                Application.LoadLevel(currentLevel.fileName);
                StartCoroutine(InitializeLevelWhenLoaded(currentLevel, isTestPlay));
                return;
            }
            currentLevel = levelStatus.levelData;
        }
        log.InfoFormat("InitializeLevel({0}): {1}", gameGroupName, currentLevel.fileName);
        isLoading = false;
        levelStatus.AddGameGroup(this);
        if (isTestPlay) {
            StartRoundClock();
        } else {
            levelStatus.StartCoroutine(levelStatus.CreateLevelGameGroup(this));
        }
    }

    /// <summary>
    /// Spawning is over: the round's clock starts and every spawned cycle that still waits is
    /// started (not one that already rides, nor one that crashed: its collisions are off).
    /// </summary>
    public void StartPlayingInLevel() {
        log.InfoFormat("StartPlayingInLevel({0})", gameGroupName);
        StartRoundClock();
        foreach (PlayerData player in PlayersInTeams) {
            playTimeAtStart[player] = player.Stats.PlayTime;
            CycleParameters cycle = player.CycleParameters;
            if (cycle != null && !player.IsAlive && cycle.MoveCycleDigitally.CycleCollisions.enabled) {
                cycle.StartEngine();
            }
        }
    }

    private void StartRoundClock() {
        SetPlaying(true);
        isLoading = false;
        isSpawningFinished = true;
        timeStartedInGame = Time.time;
        playTimeAtStart.Clear();
    }

    /// <summary>
    /// Ends the round: after a round in a level the stats take the level time, the ride of those
    /// still riding, and the result (the only team still riding wins, several riding tie, the
    /// others lose; when nobody rides all tie). Then the group is back to idle.
    /// </summary>
    public void GameFinished() {
        log.InfoFormat("GameFinished({0})", gameGroupName);
        if (isSpawningFinished) {
            AddRoundStats(TimePlayingInGame);
        }
        foreach (PlayerData player in Players) {
            player.CycleParameters = null;
            player.IsReadyToPlay = false;
            player.WantsForcePlay = false;
            player.ClearPowerUps();
            if (player.SpectatorOf != null) {
                player.SpectatorOf.RemoveSpectator(player);
            }
        }
        foreach (TeamData team in teams) {
            team.TRaceONTeam = null;
            team.HasAlivePlayers = false;
        }
        LevelStatus levelStatus = LevelStatus.GetLevelByData(currentLevel);
        if (levelStatus != null) {
            levelStatus.RemoveGameGroup(this);
        }
        SetPlaying(false);
        isLoading = false;
        isSpawningFinished = false;
        IsServerWaitingForPlayers = false;
    }

    private void AddRoundStats(float levelTime) {
        int ridingTeams = teams.FindAll(IsRiding).Count;
        foreach (TeamData team in teams) {
            if (team.TeamMembers.Count == 0) {
                continue;
            }
            bool riding = IsRiding(team);
            bool won = riding && ridingTeams == 1;
            bool lost = !riding && ridingTeams > 0;
            float teamPlayTime = 0;
            team.Stats.AddLevelTime(levelTime);
            foreach (PlayerData player in team.TeamMembers) {
                player.Stats.AddLevelTime(levelTime);
                if (player.IsAlive) {
                    player.Stats.AddPlayTime(levelTime);
                }
                float atStart;
                if (playTimeAtStart.TryGetValue(player, out atStart)) {
                    teamPlayTime = Mathf.Max(teamPlayTime, player.Stats.PlayTime - atStart);
                }
                if (won) {
                    player.Stats.AddWin();
                } else if (lost) {
                    player.Stats.AddLose();
                }
            }
            team.Stats.AddPlayTime(teamPlayTime);
            if (won) {
                team.Stats.AddWin();
            } else if (lost) {
                team.Stats.AddLose();
            } else {
                team.Stats.AddTie();
            }
        }
    }

    private static bool IsRiding(TeamData team) {
        foreach (PlayerData player in team.TeamMembers) {
            if (player.IsAlive) {
                return true;
            }
        }
        return false;
    }

    private void SetPlaying(bool playing) {
        if (playing && !isPlaying) {
            roundCount++;
            timeStartedPlaying = Time.realtimeSinceStartup;
        }
        isPlaying = playing;
    }

    /// <summary>The server tells whether the group's round runs.</summary>
    [RPC]
    public void RPCIsServerPlaying(bool isPlaying) {
        SetPlaying(isPlaying);
    }

    /// <summary>
    /// The group waits for players as long as some of its team members are ready.
    /// </summary>
    [RPC]
    public void RPCSetPlayerReady(int playerID, bool isReady, bool wantsForcePlay) {
        PlayerData player = FindPlayer(playerID);
        if (player == null) {
            return;
        }
        player.IsReadyToPlay = isReady;
        player.WantsForcePlay = wantsForcePlay;
        bool anyReady = false;
        foreach (PlayerData member in PlayersInTeams) {
            anyReady |= member.IsReadyToPlay;
        }
        IsServerWaitingForPlayers = anyReady;
    }

    /// <summary>
    /// Loads the level of the tutorial part chosen in the TutorialStateManager; the level chosen
    /// before comes back with FinishTutorialLevel.
    /// </summary>
    public void StartTutorialLevel() {
        levelBeforeTutorial = currentLevel;
        currentLevel = tutorialLevels[(int)TutorialStateManager.Instance.CurrentTutorialLevel];
        StartGame(true);
    }

    public void FinishTutorialLevel() {
        if (levelBeforeTutorial != null) {
            currentLevel = levelBeforeTutorial;
            levelBeforeTutorial = null;
        }
    }

    /// <summary>
    /// The connection is gone: nobody joined or waits any more.
    /// </summary>
    public void ServerDisconnected() {
        log.InfoFormat("ServerDisconnected({0})", gameGroupName);
        foreach (PlayerData player in new List<PlayerData>(members)) {
            RemovePlayer(player);
        }
        IsServerWaitingForPlayers = false;
    }

    /// <summary>
    /// A cycle of this group collected a power-up (the power-up plays its own effects).
    /// </summary>
    public void PowerUpCollected(int powerUpInstanceID, GameObject powerUp) {
        log.DebugFormat("{0}: power-up {1} ({2}) collected", gameGroupName, powerUp.name, powerUpInstanceID);
    }
    #endregion
}
