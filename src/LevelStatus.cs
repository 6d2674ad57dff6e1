/*
 * Runs one game level: on Awake the component registers itself in a static map under its
 * LevelData, then fills a game group with teams and players according to the selected game type.
 * It spawns the team prefabs one at a time, brackets the spawn with the SpawnTeamsInit and
 * RPCSpawnTeamsFinish RPCs, and starts the level. After that it polls every half second until the
 * game is over. The expected order is CreateLevelGameGroup, then SpawnTeams, then StartGameLevel
 * (reached from RPCSpawnTeamsFinish), then CheckGameOver; the isSpawning flag and the color and
 * name pointers are state shared across these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JCsUnityCollections;

// Script for handling network calls!
[RequireComponent(typeof(NetworkView))]
public class LevelStatus : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(LevelStatus));
    /// <summary>
    /// One LevelStatus per LevelData key; if a second instance with the same LevelData runs Awake,
    /// it replaces the first in this map.
    /// </summary>
    private static Dictionary<LevelData, LevelStatus> levelByData = 
        new Dictionary<LevelData, LevelStatus>();

    //For Prefabs
    public LevelData levelData;
    /// <summary>
    /// Drives the black, main and map cameras during spawning and supplies the spectator flags that
    /// CheckGameOver reads, so it must be set on any instance that is not a standalone server.
    /// </summary>
    public CameraManager cameraManager;
    /// <summary>
    /// When true, Start returns at once, skipping the network check, network group assignment,
    /// spawn sound and the GUIMainConfiguration fallback.
    /// </summary>
    public bool isInstantPlay;
    public CameraManager CameraManager
    {
        get { return cameraManager; }
    }

    // Level Setup
    public GUIMainConfig GUIMainConfiguration;

    /// <summary>
    /// Indexed by team index in SpawnTeams, so it needs at least as many entries as the game group
    /// has teams.
    /// </summary>
    public Transform[] teamSpawnPoints;
    public Transform teamRoot;
    public Transform wallRoot;
    public PowerUp[] powerUps;
    public NetworkView[] genericNetworkViews;
    /// <summary>
    /// The AudioSource on this transform is played in Start and stopped in StartGameLevel, so it
    /// covers only the spawn phase.
    /// </summary>
    public Transform spawnBackgroundSound;

    // Time Parameters
    public float spawnTimeCycle = 0.6f;
    public float pauseAfterTeamSpawn = 0.8f;
    public float waitSecondsAfterGameOver = 2.0f;

    /// <summary>
    /// Entry 0 is used for the player's own team in Practice and SinglePlayer, entry 1 for every
    /// other team; RPCSpawnTeam takes the index from its caller.
    /// </summary>
    public Transform[] teamPrefabs;

    // for wall coloring
    public Color[] wallColors = new Color[12]
        {
            new Color(1, 0, 0, 1),
            new Color(0, 1, 0, 1),
            new Color(0.3f, 0.3f, 1, 1),
            new Color(1, 1, 0, 1),
            new Color(0, 1, 1, 1),
            new Color(1, 0, 1, 1),
            new Color(0.7f, 0.3f, 0.3f, 1),
            new Color(0.3f, 0.7f, 0.3f, 1),
            new Color(0.6f, 0.6f, 1, 1),
            new Color(0.7f, 0.7f, 0.3f, 1),
            new Color(0.3f, 0.7f, 0.7f, 1),
            new Color(0.7f, 0.3f, 0.7f, 1)
        };
    /// <summary>
    /// Index of the next color PullWallColor hands out; it wraps back to 0 after the last entry.
    /// </summary>
    public int colorPointer = 0;

    // for team coloring and team names
    public string[] teamNames = new string[4]
        {
            "Good guys",
            "Bad Guys",
            "Others",
            "Homes"
        };
    /// <summary>
    /// Index of the next name PullTeamName hands out; it wraps the same way as colorPointer.
    /// </summary>
    public int teamNamePointer = 0;

    public string team1Name = "PlayersTeam";
    public string[] team1Names = new string[]
        {
            "PlayerName",
            "Player 2",
            "Player 3",
            "Player 4",
            "Player 5"
        };
    public Color[] team1Colors = new Color[] 
        {
            new Color(1, 0, 0, 1),
            new Color(0, 1, 0, 1),
            new Color(0.3f, 0.3f, 1, 1),
            new Color(1, 1, 0, 1),
            new Color(0, 1, 1, 1)
        };
    public int[] team1Difficulties = new int[] { 10, 8, 8, 5, 5 };
    public int[] team1Proactivity = new int[] { 1, 3, 3, 5, 5 };

    public string team2Name = "PlayersTeam";
    public string[] team2Names = new string[]
        {
            "Player 1",
            "Player 2",
            "Player 3",
            "Player 4",
            "Player 5"
        };
    public Color[] team2Colors = new Color[] 
        {
            new Color(1, 0, 0, 1),
            new Color(0, 1, 0, 1),
            new Color(0.3f, 0.3f, 1, 1),
            new Color(1, 1, 0, 1),
            new Color(0, 1, 1, 1)
        };
    public int[] team2Difficulties = new int[] { 10, 8, 8, 5, 5 };
    public int[] team2Proactivity = new int[] { 1, 3, 3, 5, 5 };

    public string team3Name = "PlayersTeam";
    public string[] team3Names = new string[]
        {
            "Player 1",
            "Player 2",
            "Player 3",
            "Player 4",
            "Player 5"
        };
    public Color[] team3Colors = new Color[] 
        {
            new Color(1, 0, 0, 1),
            new Color(0, 1, 0, 1),
            new Color(0.3f, 0.3f, 1, 1),
            new Color(1, 1, 0, 1),
            new Color(0, 1, 1, 1)
        };
    public int[] team3Difficulties = new int[] { 10, 8, 8, 5, 5 };
    public int[] team3Proactivity = new int[] { 1, 3, 3, 5, 5 };

    public string team4Name = "PlayersTeam";
    public string[] team4Names = new string[]
        {
            "Player 1",
            "Player 2",
            "Player 3",
            "Player 4",
            "Player 5"
        };
    public Color[] team4Colors = new Color[] 
        {
            new Color(1, 0, 0, 1),
            new Color(0, 1, 0, 1),
            new Color(0.3f, 0.3f, 1, 1),
            new Color(1, 1, 0, 1),
            new Color(0, 1, 1, 1)
        };
    public int[] team4Difficulties = new int[] { 10, 8, 8, 5, 5 };
    public int[] team4Proactivity = new int[] { 1, 3, 3, 5, 5 };

    // dynamic!
    private List<GameGroupData> gameGroups = new List<GameGroupData>();

    /// <summary>
    /// Looks the key up before reading, so an unregistered LevelData gives null instead of a
    /// KeyNotFoundException; a null key still throws, as Dictionary does not accept null keys.
    /// </summary>
    public static LevelStatus GetLevelByData(LevelData levelData)
    {
        if (!levelByData.ContainsKey(levelData))
        {
            return null;
        }
        return levelByData[levelData];
    }

    /// <summary>
    /// Post-increment returns the current entry and then advances, e.g. with 12 colors and
    /// colorPointer 11 it returns color 11, the pointer becomes 12 and is reset to 0, so the 13th
    /// call repeats the first color.
    /// </summary>
    public Color PullWallColor()
    {
        Color wallColor = wallColors[colorPointer++];
        if (colorPointer >= wallColors.Length)
        {
            colorPointer = 0;
        }
        return wallColor;
    }
    /// <summary>
    /// Same round-robin as PullWallColor: with the four default names, the fifth call returns "Good
    /// guys" again.
    /// </summary>
    public string PullTeamName()
    {
        string teamName = teamNames[teamNamePointer++];
        if (teamNamePointer >= teamNames.Length)
        {
            teamNamePointer = 0;
        }
        return teamName;
    }

    public void AddGameGroup(GameGroupData gameGroup)
    {
        gameGroups.Add(gameGroup);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry and does nothing if the group is absent.
    /// </summary>
    public void RemoveGameGroup(GameGroupData gameGroup)
    {
        gameGroups.Remove(gameGroup);
    }

    public bool isTestLevel = false;

    /// <summary>
    /// Starts true, so IsSpawning reports true until SpawningFinished runs, even before any spawn
    /// has begun.
    /// </summary>
    bool isSpawning = true;
    public bool IsSpawning { get { return isSpawning; } }

    void Awake()
    {
        // Registration happens in Awake so GetLevelByData can find this level before any Start
        // runs.
        levelByData[levelData] = this;
    }

    void Start()
    {
        // With instant play GUIMainConfiguration keeps whatever the inspector set, because the
        // singleton fallback below is skipped.
        if (isInstantPlay) return;
        
        // do some error handling
        if (NetworkManager.Instance == null)
        {
            // go back to startup-screen
            Application.LoadLevel("AStartup");
            return;
        }

        // Puts this view in the current level's network group so its RPCs travel with that level.
        networkView.group = NetworkManager.Instance.CurrentLevelGroup;
        SoundManager.Instance.PlayEffect((AudioSource)
                                        spawnBackgroundSound.GetComponent(typeof(AudioSource)));

        // Falls back to the singleton config when none is assigned on the prefab.
        if (GUIMainConfiguration == null)
        {
            GUIMainConfiguration = GUIMainConfig.Instance;
        }
    }

    /// <summary>
    /// Rebuilds the group's teams for the selected game type, then hands off to SpawnTeams. Example
    /// for Practice with TeamSize 3 and TeamCount 4: team 0 gets the local player plus 2 bots at
    /// difficulty 10, teams 1 to 3 get 3 bots each at the global difficulty, so 11 wall colors and
    /// 3 team names are pulled. Game types not listed leave the group without teams.
    /// </summary>
    public IEnumerator CreateLevelGameGroup(GameGroupData gameGroup)
    {
        PlayerData self = GameManager.Instance.PlayerSelfData;

        // Clearing first means GetTeamByIndex(0) below is always the team created next, even if
        // the group was used before.
        gameGroup.ClearTeams();
        switch (GUIMainConfiguration.selectedGameType)
        { 
            case GUIMainConfig.GameType.Tutorial:
                {
                    gameGroup.CreateTeam("Your Team");
                    gameGroup.JoinTeam(gameGroup.GetTeamByIndex(0), self);
                }
                break;
            case GUIMainConfig.GameType.SinglePlayer:
                {
                    SinglePlayerStateManager.Instance.CreateGameGroupTeamsAndPlayers(this, gameGroup);
                }
                break;
            case GUIMainConfig.GameType.Practice:
                {
                    gameGroup.CreateTeam("Your Team");
                    gameGroup.JoinTeam(gameGroup.GetTeamByIndex(0), self);

                    // now all other players
                    PlayerData playerData;
                    // TeamSize - 1 because the local player already fills one slot of team 0.
                    for (int i = 0; i < GameManager.Instance.TeamSize - 1;i++ )
                    {
                    playerData = new PlayerData(UniqueIDManager.Instance.NewUniqueID(),
                                    GUIMainConfig.Instance.PullName(), this.PullWallColor());
                    // The player's teammates get a fixed difficulty of 10, while opposing teams
                    // below use GameManager's DifficultyLevel.
                    playerData.DifficultyLevel = 10;
                    playerData.ProactiveLevel = GameManager.Instance.ProactiveLevel;
                    playerData.IsUserControlled = false;
                    gameGroup.JoinTeam(gameGroup.GetTeamByIndex(0), playerData);
                    }

                    // Starts at 1 because team 0 is the player's team built above.
                    for (int i = 1; i < GameManager.Instance.TeamCount; i++)
                    {
                        gameGroup.CreateTeam(this.PullTeamName());

                        for (int j = 0; j < GameManager.Instance.TeamSize; j++)
                        {
                            playerData = new PlayerData(UniqueIDManager.Instance.NewUniqueID(),
                                            GUIMainConfig.Instance.PullName(), this.PullWallColor());
                            playerData.DifficultyLevel = GameManager.Instance.DifficultyLevel;
                            playerData.ProactiveLevel = GameManager.Instance.ProactiveLevel;
                            playerData.IsUserControlled = false;
                            gameGroup.JoinTeam(gameGroup.GetTeamByIndex(i), playerData);
                        }
                    }
                }
                break;
        }
        yield return new WaitForEndOfFrame();
        // Started as a separate coroutine instead of yielded, so this coroutine ends without
        // waiting for the spawn to complete.
        StartCoroutine(SpawnTeams(gameGroup));
    }

    public IEnumerator SpawnTeams(GameGroupData gameGroup)
    {
        // call team init for everyone!
        log.InfoFormat("SpawnTeams({0}): Sending SpawnTeamsInit on {1}", gameGroup.GameGroupName, 
            networkView.group);
        // Runs the init locally and then on the other participants of the level, since an RPC to
        // others does not run on the sender.
        SpawnTeamsInit();
        gameGroup.NetworkAccess.RPCToAllInLevel(networkView, "SpawnTeamsInit");

        for (int i = 0; i < gameGroup.TeamCount; i++)
        {
            // Team 0 uses prefab 0 only in Practice and SinglePlayer; every other case uses prefab
            // 1.
            int preFabID = 1;
            if (i == 0)
            {
                if (GUIMainConfiguration.selectedGameType == GUIMainConfig.GameType.Practice ||
                    GUIMainConfiguration.selectedGameType == GUIMainConfig.GameType.SinglePlayer)
                {
                    preFabID = 0;
                }
            }

            Transform teamPrefab = (Transform)Instantiate(teamPrefabs[preFabID],
                teamSpawnPoints[i].position, teamSpawnPoints[i].rotation);
            TRaceONTeam teamPrefabScript = (TRaceONTeam)teamPrefab.GetComponent(typeof(TRaceONTeam));
      
            // Passes the group ID and team index so the spawned team can fetch its own team data.
            teamPrefabScript.RPCPullTeamInformation(gameGroup.UniqueID, i);
        
            // prefab prepared, make now the spawn sequence for that team:
            teamPrefabScript.isSpawning = true;
            // The flag is set before the coroutine starts, and the loop below waits for
            // SpawnCyclesNetwork to clear it, so teams spawn strictly one after another; if it is
            // never cleared, the remaining teams and the finish RPC never happen.
            StartCoroutine(teamPrefabScript.SpawnCyclesNetwork(this, i, gameGroup));
            while (teamPrefabScript.isSpawning)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        
        // .. and finish the spawning connection
        RPCSpawnTeamsFinish(gameGroup.UniqueID);
        // Finish runs locally and then remotely, mirroring the init broadcast above.
        gameGroup.NetworkAccess.RPCToAllInLevel(networkView, "RPCSpawnTeamsFinish", gameGroup.UniqueID);

    }

    /// <summary>
    /// Called both directly and by RPC; clients switch to the black camera and map view and flag
    /// the GUI, while a standalone server only sets isSpawning.
    /// </summary>
    [RPC]
    public void SpawnTeamsInit()
    {
        log.DebugFormat("RPC-Call started: SpawnTeamsInit()");
        if (!NetworkManager.Instance.IsStandaloneServer)
        {
            cameraManager.CameraMainActivation(false);
            cameraManager.CameraBlackActivation(true);
            cameraManager.CameraMap.gameObject.active = true;
            GUIPerformance.Instance.IsSpawnSequence = true;
        }
        isSpawning = true;
        log.DebugFormat("RPC-Call finished: SpawnTeamsInit()");
    }

    /// <summary>
    /// Instantiates the prefab locally and assigns the sender's view ID so this copy's NetworkView
    /// matches the sender's.
    /// </summary>
    [RPC]
    public void RPCSpawnTeam(NetworkViewID viewID, int teamPrefabID, Vector3 position, 
                                                                    Quaternion rotation)
    {
        Transform teamPrefab = (Transform)Instantiate(teamPrefabs[teamPrefabID], 
            position, rotation);
        teamPrefab.networkView.viewID = viewID;
    }

    /// <summary>
    /// Takes the group's ID instead of the object because RPC arguments must be plain network
    /// types; the group is looked up again from GameManager.
    /// </summary>
    [RPC]
    public void RPCSpawnTeamsFinish(int gameGroupID)
    {
        log.DebugFormat("RPC-Call started: RPCSpawnTeamsFinish()");
        if (!NetworkManager.Instance.IsStandaloneServer)
        {
            cameraManager.CameraBlackActivation(false);
            // Reverses SpawnTeamsInit: black camera off, main camera on, map hidden and set to its
            // far scale.
            cameraManager.CameraMainActivation(true);
            cameraManager.CameraMap.gameObject.active = false;

            MapCamController mapCam = (MapCamController)cameraManager.CameraMap.GetComponent(typeof(MapCamController));
            mapCam.FarCameraScale();
        }

        SpawningFinished();

        GameGroupData gameGroup = GameManager.Instance.GetGameGroup(gameGroupID);
        gameGroup.StartPlayingInLevel();

        StartGameLevel(gameGroup);
        log.DebugFormat("RPC-Call finished: RPCSpawnTeamsFinish()");
    }

    /// <summary>
    /// Clears isSpawning on every instance but touches the GUI only on clients, as a standalone
    /// server has no spawn display.
    /// </summary>
    public void SpawningFinished()
    {
        isSpawning = false;
        if (!NetworkManager.Instance.IsStandaloneServer)
        {
            GUIPerformance.Instance.IsSpawnSequence = false;
        }
    }

    // now start the game
    public void StartGameLevel(GameGroupData gameGroup)
    {
        log.InfoFormat("StartGameLevel({0}) started", gameGroup.GameGroupName);
        // Any level that reaches StartGameLevel stops counting as a test level.
        isTestLevel = false;

        // The level's own AudioSource, if any, becomes the music, and the spawn background sound
        // is stopped.
        AudioSource bgNoise = (AudioSource)transform.GetComponent(typeof(AudioSource));
        if (bgNoise != null)
        {
            SoundManager.Instance.PlayMusic(bgNoise);
        }

        SoundManager.Instance.Stop((AudioSource)
            spawnBackgroundSound.GetComponent(typeof(AudioSource)));

        // PowerUps aktivieren
        PowerUp powerUp;
        // Activates every PowerUp in the scene, not only those in the powerUps array.
        foreach (Object obj in FindObjectsOfType(typeof(PowerUp)))
        {
            powerUp = (PowerUp)obj;
            powerUp.Activate();
        }
        if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.SinglePlayer)
        {
            SinglePlayerStateManager.Instance.StartLevel();
        }
        else if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.Tutorial)
        {
            TutorialStateManager.Instance.StartLevel();
        }
  
        // Game-over polling begins only once the level has started.
        StartCoroutine(CheckGameOver(gameGroup));
        log.InfoFormat("StartGameLevel({0}) finished", gameGroup.GameGroupName);
    }

    // checks if the game is over - on singleplayer modes if player is dead
    // if game time is over
    // if team is not alive
    public IEnumerator CheckGameOver(GameGroupData gameGroup)
    {
        log.InfoFormat("CheckGameOver({0}) started - checking if game is still playing...",
            gameGroup.GameGroupName);

        // Re-evaluated every 0.5 seconds; the level ends as soon as one check returns false.
        bool gameIsPlaying = true;
        while (gameIsPlaying)
        {
            // check if game is over for current player and loads the startup screen,
            // only on singleplayer-modes due to network fluctuation issues.

            if (!NetworkManager.Instance.IsStandaloneServer && !NetworkManager.Instance.IsNetworkActive)
            {
                // Offline client: the single-player and tutorial managers decide, otherwise the
                // player counts as playing while alive or while the camera keeps a view alive,
                // until spectating finishes.
                if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.SinglePlayer)
                {
                    gameIsPlaying = SinglePlayerStateManager.Instance.CheckStillPlaying(
                        this, gameGroup);
                }
                else if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.Tutorial)
                {
                    gameIsPlaying = TutorialStateManager.Instance.CheckStillPlaying(
                        this, gameGroup);
                }
                else
                {
                    // practice mode: only check if player is alive (or still viewing his explosion
                    // or other riders, until spectating is finished)
                    gameIsPlaying = (GameManager.Instance.PlayerSelfData.IsAlive || cameraManager.KeepAliveForViewing)
                        && !cameraManager.IsSpectatorModeFinished;
                }
            }
            else if (!NetworkManager.Instance.IsStandaloneServer)
            {
                // network mode: check if team is still playing
                gameIsPlaying = gameGroup.IsPlaying;

                // In network mode a finished spectator view ends the loop even if the group is
                // still playing. On a standalone server neither branch runs, so gameIsPlaying
                // stays true and polling continues.
                if (cameraManager.IsSpectatorModeFinished)
                {
                    gameIsPlaying = false;
                }
            }
            log.DebugFormat("CheckGameOver({0}): ... checked - now waiting!", gameGroup.GameGroupName);

            yield return new WaitForSeconds(0.5f);
        }

        // Single player hands the end of the level to its manager; every other mode finishes the
        // group, resets the network level prefix to 0 and loads the startup level.
        if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.SinglePlayer)
        {
            SinglePlayerStateManager.Instance.CompleteLevel(this, gameGroup);
        }
        else
        {
            gameGroup.GameFinished();

            Network.SetLevelPrefix(0);
            Application.LoadLevel(GameManager.Instance.StartupLevel);
            if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.Tutorial)
            {
                // Called right after LoadLevel is requested, so the tutorial is marked finished on
                // the current game group before the new level runs.
                GameManager.Instance.CurrentGameGroup.FinishTutorialLevel();
            }

            log.InfoFormat("CheckGameOver({0}) finished - that means: GAME OVER, loading startup level!",
                                        gameGroup.GameGroupName);
        }
    }

    /// <summary>
    /// Destroys all of the group's projectiles, walls, cycles and team objects at once, adds the
    /// play time to team and player stats, then waits before sending game over.
    /// </summary>
    public IEnumerator SendGameOverToPlayers(GameGroupData gameGroup)
    {
        log.InfoFormat("Immediately deleting all remaining objects {0}", gameGroup.GameGroupName);
        // HACK: do it immediately!
        foreach (TeamData team in gameGroup)
        {
            foreach (PlayerData player in team.TeamMembers)
            {
                foreach (Projectile projectile in player.Projectiles)
                {
                    // Checks both the reference and its gameObject, since entries may already be
                    // destroyed.
                    if (projectile != null && projectile.gameObject != null)
                    {
                        Destroy(projectile.gameObject);
                    }
                }
                if (player.CycleParameters != null)
                {
                    foreach (WallTimer wall in player.CycleParameters.MoveCycleDigitally.ActiveWalls)
                    {
                        if (wall != null && wall.gameObject != null)
                        {
                            Destroy(wall.gameObject);
                        }
                    }
                    if (player.CycleParameters.gameObject != null)
                    {
                        Destroy(player.CycleParameters.gameObject);
                    }
                    // Clearing CycleParameters lets later code see that the player no longer has a
                    // cycle.
                    player.CycleParameters = null;
                }
            }
            // finish level time!
            team.Stats.AddLevelTime(gameGroup.TimePlayingInGame);
            foreach (PlayerData player in team.TeamMembers)
            {
                player.Stats.AddLevelTime(gameGroup.TimePlayingInGame);
            }
            // same procedure here
            GameObject teamGameObject = team.TRaceONTeam.gameObject;
            // The reference is cleared before Destroy so the team data no longer points at the
            // object being removed.
            team.TRaceONTeam = null;
            Destroy(teamGameObject);
        }

        // A 5.5 second delay separates the cleanup from the game-over RPC.
        yield return new WaitForSeconds(5.5f);
        log.InfoFormat("Sending game over for {0}", gameGroup.GameGroupName);

        // the game level group is stopped, so RPC can only be called on base object
        gameGroup.networkView.RPC("RPCIsServerPlaying", RPCMode.All, false);
        // Player stats are sent after the RPC, once the group has been told the server stopped
        // playing.
        NetworkManager.Instance.UpdatePlayerStats(gameGroup);
    }

}
