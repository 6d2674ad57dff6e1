/*
 * Runs the game's main menu and configuration panel as one persistent singleton. Each OnGUI pass
 * paints the title, the right-hand button column, hints and, while the configuration screen is
 * open, a box whose page depends on currentConfigType and selectedGameType. Update keeps the cycle
 * preview models in the startup level shown and tinted to match the local player's vehicle type
 * and wall colour. Player choices are written through GamePreferences by the Store methods, and
 * Start reads them back through LoadPreferences while the static hasLoadedPreferences flag is
 * unset. Page switches wait for the FadeOutIn animation of the AnimEffectBox base class to end
 * before they apply. In multiplayer the class polls the master server host list, connects, and
 * sends player data and vehicle changes to the server by RPC; Start also runs a coroutine that
 * turns the client into a computer test player and requests the host list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The NetworkView is required because Start assigns networkView.group and DrawIndividualization
/// sends RPCChangePlayerDataServer through networkView; without the component both would fail.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class GUIMainConfig : AnimEffectBox {
    /// <summary>
    /// One logger shared by every instance, since the field is static; Awake logs through it before
    /// the singleton check decides which instance survives.
    /// </summary>
    static JCsLogger log = new JCsLogger(typeof(GUIMainConfig));

    /// <summary>
    /// OnGUI logs an error and returns before drawing anything when this is unassigned, so the
    /// whole menu, the hints and the chat window depend on it.
    /// </summary>
    public GUISkin mySkin;
    /// <summary>
    /// Copied into GUI.depth at the start of every OnGUI pass; in Unity this orders this script's
    /// GUI against other OnGUI scripts, with lower depth drawn on top.
    /// </summary>
    public int myDepth;

    // Player customization:
    public ExplosionCamera     cycleSwitchCamEffect; // fancy camera effect
    /// <summary>
    /// Must be assigned on clients: Start reads its name unconditionally whenever the process is
    /// not a standalone server, which would fail on a null reference.
    /// </summary>
    public AudioSource         cycleSpawnSound;      // cycle spawn sound (explosion + up-chirp)
    /// <summary>
    /// Filled in Start only on clients. DrawSelectCycle looks up a game object with this exact name
    /// when cycleSpawnSound has become null and logs a warning when none is found.
    /// </summary>
    string                     cycleSpawnSoundName;  // used to find cycleSpawnSound if it gets lost
    /// <summary>
    /// Used as a per-frame lerp factor scaled by Time.deltaTime in Update. At 60 frames per second
    /// the factor is 0.3 * 0.0167, about 0.005, so each frame the preview colour moves roughly half
    /// a percent of the remaining distance toward the wall colour, giving a slow fade rather than a
    /// jump.
    /// </summary>
    public float               cycleColorDamping = 0.3f; // lerp speed for the cycle color change
    public GameObject          cyclePreviews;        // cycle classes preview objects
    public Transform           cyclePreviewsPrefab;  // cycle classes preview object prefab
    /// <summary>
    /// Position and rotation are copied from the live preview object each Update in the startup
    /// level, and reused when the preview has to be recreated from the prefab.
    /// </summary>
    private Vector3            cyclePreviewsPos;     // cycle classes position backup (used for reacting 
    private Quaternion         cyclePreviewsRot;     // cycle preview rotation after cyclePreviews destroyed)
    /// <summary>
    /// Indexed by the integer value of the player's vehicle type. Read through the PlayerModels
    /// property, which rebuilds this array from scene objects when it is null, shorter than three
    /// entries or its first entry is gone.
    /// </summary>
    public PlayerMaterialColor[] playerModels        = null; // player models
    /// <summary>
    /// Used for vehicle types with negative integer values: Update maps type value -1 to index 0,
    /// -2 to index 1, and so on.
    /// </summary>
    public PlayerMaterialColor[] playerModelsSpecial = null; // special player models (orn to play with)

    // Player prefabs: (just start up with any cycle. this is for testing)
    public Transform[] playerPrefabs;
    public Transform[] playerPrefabsSpecial;

    // Player prefabs accessors (for the GameManager):
    public Transform[] PlayerPrefabs {
        get {
            return playerPrefabs;
        }
    }
    public Transform[] PlayerPrefabsSpecial {
        get {
            return playerPrefabsSpecial;
        }
    }

    /// <summary>
    /// Only OnGUI writes this, and only when running as a standalone server: it becomes true while
    /// the server's configuration screen is open and false otherwise.
    /// </summary>
    public bool disableHUD = false; // enable or disable gui config including HUD
    public bool DisableHUD {
        get {
            return disableHUD;
        }
        set {
            disableHUD = value;
        }
    }
    public bool hasDebugMode; // DEBUGGING MODE! OH LORD, SAVE US!
    public GUIChatManager GUIChatManager;

    /// <summary>
    /// The declaration order matters: LoadPreferences and StoreSelectedGameType persist the value
    /// as an int, and DrawGameConfiguration compares old and new values with &gt;= to choose the
    /// slide direction. LoadPreferences maps back only the first four values.
    /// </summary>
    public enum GameType { Tutorial, Practice, SinglePlayer, Multiplayer, TestPlay };
    public GameType selectedGameType;

    /// <summary>
    /// DebugView draws neither the chooser row nor any page in DrawConfigurationScreen; Game draws
    /// the chooser inside DrawIndividualization.
    /// </summary>
    public enum ConfigurationType { Game, Level, Cycle, System, DebugView };
    ConfigurationType currentConfigType = ConfigurationType.Game;

    /// <summary>
    /// DoBlink keeps blink true for blinkIntervalUp seconds and false for blinkIntervalDown seconds
    /// in an endless loop, so with the defaults each cycle lasts 2.5 seconds, 80 percent of it with
    /// blink on.
    /// </summary>
    public float blinkIntervalUp   = 2.0f; // seconds
    public float blinkIntervalDown = 0.5f; // seconds
    bool blink = false;

    // Download Progress:
    public bool showProgress = false;
    /// <summary>
    /// Treated as a 0..1 stream progress value and multiplied by 10 for a scrollbar whose range is
    /// 0..10. DrawSelectLevel overwrites it with the real streaming progress of each unstreamed
    /// level when showProgress is false.
    /// </summary>
    public float progress    = 5f;

    /// <summary>
    /// The declaration order drives the slide animation in DrawConfigurationMultiPlayer, where
    /// moving to an earlier or equal view slides up and moving to a later one slides down.
    /// </summary>
    private enum MultiplayerView { GameGroups, Teams, TeamStats, PlayerStats }
    private MultiplayerView currentView = MultiplayerView.Teams;
    /// <summary>
    /// OnGUI sets this to true before drawing the configuration screen each pass;
    /// DrawGameConfiguration recomputes it when connected, and a too-dark wall colour or a switch
    /// to Multiplayer clears it. The play button is disabled while it is false.
    /// </summary>
    bool isValid = false;

    /// <summary>
    /// Source for PickRandomDefaultName and the round-robin PullName; both index it directly, so it
    /// must hold at least one entry.
    /// </summary>
    public string[] defaultNames = { "Kevin", "TraceOn", "BadProgram", "TraceOff", "Unity", "Cheetah3d", "Melnoza", "David", "Bash", "Tux", "Notepad", "Dillinger", "Flynn" };
    /// <summary>
    /// -1 means PullName has not chosen its random starting index yet; after the first call the
    /// value lies between 0 and defaultNames.Length - 1.
    /// </summary>
    public int namePointer = -1;
    /// <summary>
    /// Used both as the random fallback wall colour in LoadPreferences and as the row of quick
    /// colour buttons under the name field.
    /// </summary>
    public Color[] defaultColors = { new Color(1, 1, 0, 1), new Color(1, 0, 1, 1), new Color(0, 1, 1, 1), new Color(1, 0, 0, 1), new Color(0.5f, 1, 1, 1) };

    /// <summary>
    /// Each hint in ShowHints disappears for the rest of the session once its key has been used;
    /// these flags are not persisted.
    /// </summary>
    private bool hasUsedCtrlKey = false;
    private bool hasUsedEnterKey = false;

    /// <summary>
    /// True while a registered user edits name and colour after pressing Change. While set,
    /// DrawConfigurationScreen skips every page, the Disconnect button is hidden and the play
    /// button is disabled; UpdatePlayerDataSucceeded clears it.
    /// </summary>
    private bool updatePlayerData = false;
    /// <summary>
    /// Set by UpdatePlayerDataFailed and cleared before each new Store or Cancel request; while
    /// true, the name-in-use error is shown under the buttons.
    /// </summary>
    private bool updatePlayerDataFailed = false;

    /// <summary>
    /// Set after ctrl+x wipes PlayerPrefs. Every Store method checks it and writes nothing
    /// afterwards, so the wiped state is not refilled by later edits in the same session.
    /// </summary>
    bool deletedPreferences = false;

    // Positions and sizes:
    public float sideMargin        = 20f;
    /// <summary>
    /// The right-hand button column, the quick buttons in pages and the Change, Store and Cancel
    /// buttons all use this width.
    /// </summary>
    public float buttonWidth       = 100f; // for minimum resolution of 1048x768 !!!
    public float addTeamButtonWidth= 20f;
    public float buttonHeight      = 20f;
    public float sidePadding       = 20f;
    public float maxTeamNameWidth  = 150f;
    public bool  isConfigurationScreen = false;
    /// <summary>
    /// Recomputed in OnGUI whenever the menu is shown; DrawConfigurationScreen reads xPosButtons to
    /// place the box to the left of the button column on wide screens.
    /// </summary>
    private float xPosButtons, yPosButtons;
    public float smallConfigBoxWidth  = 480f;
    /// <summary>
    /// Together with leftToRightAlignThreshold and mediumToLargeThreshold this picks the box width
    /// and side in DrawConfigurationScreen; the thresholds are compared against Screen.width in
    /// pixels.
    /// </summary>
    public float smallToMediumThreshold = 799f;  // width (in resolution) where box layout is switched from small to medium
    public float mediumConfigBoxWidth = 630f;
    public float leftToRightAlignThreshold = 1030f; // width (in resolution) where box layout is switched to right alignment
    public float mediumToLargeThreshold = 1300f; // width (in resolution) where HUD is no longer being painted
    public float largeConfigBoxWidth  = 800f;
    public float evalBoxHeight        = 100f;
    public float evalBoxHeightChange  = 120f;
    public float evalBoxHeightDisplay = 80f;
    /// <summary>
    /// Rewritten by DrawConfigurationScreen before any page draws, so pages that hide columns when
    /// it is not larger than smallConfigBoxWidth see the width chosen in the same pass.
    /// </summary>
    float configurationBoxWidth       = 480f;
    /// <summary>
    /// One scroll offset shared by the level list, the game group list and both stats tables, so
    /// switching between those pages keeps the same offset.
    /// </summary>
    private Vector2 scrollPositionStats  = Vector2.zero;

    // The random value used for the cycle colors:
    float randomValue = 100f;
    /// <summary>
    /// Starts false and is set by the ctrl+s shortcut on the cycle page; once true, the extra cycle
    /// toggle is drawn for the rest of the session.
    /// </summary>
    bool isScottsCycleAvailable = false;

    /// <summary>
    /// Lazily copies the current skin's label style on first access and caches it; GUI.skin is only
    /// usable during OnGUI in Unity, so the first access has to happen there. Later skin changes
    /// are not picked up by the cached copy.
    /// </summary>
    GUIStyle CenterAlignedLabel { 
        get { 
            if (centerAlignedLabel == null) {  
                centerAlignedLabel = new GUIStyle(GUI.skin.label);
                centerAlignedLabel.alignment = TextAnchor.MiddleCenter;
            }
            return centerAlignedLabel;
        } 
    }
    GUIStyle RightAlignedLabel { 
        get { 
            if (rightAlignedLabel == null) {  
                rightAlignedLabel = new GUIStyle(GUI.skin.label);
                rightAlignedLabel.alignment = TextAnchor.MiddleRight;
            }
            return rightAlignedLabel;
        } 
    }

    private GUIStyle centerAlignedLabel;
    private GUIStyle rightAlignedLabel;
    /// <summary>
    /// Both are computed once, on the first DrawSelectLevel call, from the level names and the box
    /// width at that moment, and are not recomputed when the box width or level list changes later.
    /// </summary>
    private GUILayoutOption textWidth;
    private GUILayoutOption progressWidth;

    // Saved preferences that need to be obtained on start:
    public static GUIMainConfig Instance {
        get {
            return instance;
        }
    }
    /// <summary>
    /// Static so that LoadPreferences runs at most once per process from Start, even if another
    /// GUIMainConfig instance is created later.
    /// </summary>
    static bool hasLoadedPreferences = false;
    static GUIMainConfig instance = null;

    /// <summary>
    /// Keeps a single surviving instance: a later copy destroys its own game object, while the
    /// first one registers itself as Instance and as the AnimEffectBox instance and is kept across
    /// level loads with DontDestroyOnLoad.
    /// </summary>
    void Awake() {
        log.DebugFormat("{0}.Awake()", gameObject.name);
        // The second check lets Awake run safely on the instance that is already registered.
        if (instance != null && instance != this) { 
            Destroy(gameObject);
        } else {      
            instance = this;
            AEBInstance = this;
            DontDestroyOnLoad(gameObject);
        }
        log.DebugFormat("{0}.Awake() finished", gameObject.name); // debug
    }

    /// <summary>
    /// Standalone servers skip the blinking, preference loading and test login; every process joins
    /// the network group of the current lobby so its RPCs use the same group.
    /// </summary>
    void Start() {
        if (!NetworkManager.Instance.IsStandaloneServer) {
            // Remembered here so DrawSelectCycle can find the sound object by name later; this
            // requires cycleSpawnSound to be assigned in the inspector on clients.
            cycleSpawnSoundName = cycleSpawnSound.name;
            // Blinking power button on default screen as reminder for new players:
            StartCoroutine(DoBlink());
        }
        // Network stuff on start:
        networkView.group = NetworkManager.Instance.CurrentLobbyGroup;

        // Preferences:
        if (!NetworkManager.Instance.IsStandaloneServer && !hasLoadedPreferences && GameManager.Instance.UsePreferences) {
            // Loaded before LoginLoadTester starts, so the stored user name and password are
            // already set when StartTestClient passes them to GetHostList after the two one-second
            // waits.
            LoadPreferences();
        }

        // Every non-server client runs LoginLoadTester from Start, so it is switched into
        // test-player mode and tries to log in automatically.
        if (!NetworkManager.Instance.IsStandaloneServer) {
            StartCoroutine(LoginLoadTester());
        }
    }

    /// <summary>
    /// Prepares an automated test client in two timed steps: it selects Multiplayer, opens the
    /// configuration screen and fades it in, waits one second, forces a small window and the
    /// cheapest rendering, fixes the vehicle type, waits another second and then starts the login.
    /// </summary>
    public IEnumerator LoginLoadTester() {
        selectedGameType = GameType.Multiplayer;
        isConfigurationScreen = true;
        AEBInstance.StartAnimation(AnimType.FadeIn);
        yield return new WaitForSeconds(1f);
        // With a 640 pixel wide window, DrawConfigurationScreen chooses the small box width (640 <
        // 799) and keeps the box on the left side (640 <= 1030).
        Screen.SetResolution(640, 480, false);
        QualityManager.Instance.DisableAllImageEffects = true;
        QualityManager.Instance.DisableAutoAdaption = true;
        QualityManager.Instance.DisableExplosionEffects = true;
        QualityManager.Instance.DisableSelfExplosionEffects = true;
        QualitySettings.currentLevel = QualityLevel.Fastest;
        // SetPlayerAI later sets MaxQualifiedVehicleType to the same type, so this selection stays
        // within what DrawSelectCycle accepts.
        GameManager.Instance.PlayerSelfData.CurrentVehicleType = PlayerData.VehicleType.TRaceONCycleV08;
        yield return new WaitForSeconds(1f);
        // Nothing here waits for authentication: StartTestClient only launches the host list
        // coroutine, and failures arrive later through AuthenticationFailed.
        StartTestClient();
    }

    /// <summary>
    /// Sets the local player up as computer player, shows a system message, clears any earlier
    /// error so AuthenticationFailed can report a new one, starts the host list request with the
    /// stored credentials and fades the configuration box out.
    /// </summary>
    public void StartTestClient() {
        // Returns early while a host list request is running, so repeated clicks or calls do not
        // start a second request.
        if (NetworkManager.Instance.IsRequestingHostList) return;
        SetPlayerAI();
        GUISystemMessages.Instance.ShowGameMessage("Trying to login to game server as Test client");
        authenticationErrorMsg = null;
        // The coroutine runs on this component, so it stops if this object is destroyed.
        StartCoroutine(NetworkManager.Instance.GetHostList(userName, password));
        AEBInstance.StartAnimation(AnimType.FadeOut);
    }

    /// <summary>
    /// When the startup level is loaded again and the box is hidden or off, it fades the box back
    /// in; the null checks let the callback run safely while singletons are missing.
    /// </summary>
    public void OnLevelWasLoaded(int level) {
        if (Application.loadedLevelName != null && GameManager.Instance != null && AEBInstance != null
            && Application.loadedLevelName.Equals(GameManager.Instance.StartupLevel) 
            && AEBInstance.IsOffOrInvisible) {
            AEBInstance.StartAnimation(AnimType.FadeIn);
        }
    }

    // Cycle ColorTable and preview updating and loading (simulating player data that should 
    // come from the server for special individualiation that cannot
    // be sent using MaterialPropertyBlock:
    public void Update() {
        // A new value between 10 and 20 is drawn every frame.
        randomValue = UnityEngine.Random.Range(10f, 20f);
        // load or update preview:
        if (Application.loadedLevelName.Equals(GameManager.Instance.StartupLevel)) {
            // A null reference here means the preview object was destroyed, for example by a level
            // change; the copy placed in the level itself, found by name, is removed and a fresh
            // one is created from the prefab at the backed-up pose and given the same name, so the
            // next search finds the managed copy.
            if (cyclePreviews == null) {
                // destroy existing in-level copy:
                Destroy(GameObject.Find("CyclePreviews").gameObject);
                // The instantiated prefab root is a Transform, so the cast and .gameObject give
                // the object whose activation is managed below.
                cyclePreviews = ((Transform)Instantiate(cyclePreviewsPrefab, cyclePreviewsPos, cyclePreviewsRot)).gameObject;
                cyclePreviews.name = "CyclePreviews";
            } else {
                // Backed up on every frame that the preview exists, so a recreated preview appears
                // where the last one stood.
                cyclePreviewsPos = cyclePreviews.transform.position;
                cyclePreviewsRot = cyclePreviews.transform.rotation;
            }
            cyclePreviews.SetActiveRecursively(true);

            PlayerData playerSelfData = GameManager.Instance.PlayerSelfData;
            // Non-negative vehicle type values select a standard model, negative ones a special
            // model. For example, type value 2 shows PlayerModels[2] and hides every other entry,
            // while type value -1 hides every standard model and shows playerModelsSpecial[0].
            int index = (int)playerSelfData.CurrentVehicleType;
            // standard models:
            for (int i = 0; i < PlayerModels.Length; i++) {
                // Null entries are skipped here, so a missing model leaves the other previews
                // working.
                if (PlayerModels[i] != null) {
                    // The index >= 0 test keeps negative vehicle types from showing any standard
                    // model.
                    if (index >= 0 && index == i) {
                        // Lerps from the model's current colour rather than from a fixed start, so
                        // the colour approaches the wall colour gradually over many frames; see
                        // cycleColorDamping for the rate.
                        Color newColor = Color.Lerp(PlayerModels[i].PlayerColor, 
                                                    playerSelfData.WallColor, 
                                                    Time.deltaTime * cycleColorDamping);
                        PlayerModels[i].SetPlayerColor(newColor);
                        PlayerModels[i].gameObject.SetActiveRecursively(true);
                    } else {
                        PlayerModels[i].gameObject.SetActiveRecursively(false);
                    }
                }
            }
            // special models: 
            for (int i = 0; i < playerModelsSpecial.Length; i++) {
                if (playerModelsSpecial[i] != null) {
                    // Worked case: with index -1 and i = 0, -1 - 0 equals -1, so the first special
                    // model is shown; with index -2 only i = 1 matches.
                    if (index < 0 && index == -1 - i) {
                        Color newColor = Color.Lerp(playerModelsSpecial[i].PlayerColor, 
                                                    playerSelfData.WallColor, 
                                                    Time.deltaTime * cycleColorDamping);
                        playerModelsSpecial[i].SetPlayerColor(newColor);
                        playerModelsSpecial[i].gameObject.SetActiveRecursively(true);
                    } else {
                        playerModelsSpecial[i].gameObject.SetActiveRecursively(false);
                    }
                }
            }
        } else if (cyclePreviews != null) {
            // Outside the startup level the whole preview tree is deactivated but kept, so
            // returning to the startup level reactivates it without recreating it.
            cyclePreviews.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Endless loop that lives as long as this component; the interval fields are read on every
    /// iteration, so changing them in the inspector takes effect from the next half-cycle.
    /// </summary>
    public IEnumerator DoBlink() {
        while (true) {
            blink = true;
            yield return new WaitForSeconds(blinkIntervalUp);
            blink = false;
            yield return new WaitForSeconds(blinkIntervalDown);
        }
    }

    /// <summary>
    /// Activates every standard and special model; the PlayerModels getter may rebuild the standard
    /// array from the scene first, and each entry is dereferenced, so no entry may be null here.
    /// </summary>
    public void ActivateCycles() {
        if (this.PlayerModels != null) {
            foreach (PlayerMaterialColor pmc in PlayerModels) {
                pmc.gameObject.active = true;
            }
        }
        if (this.playerModelsSpecial != null) {
            foreach (PlayerMaterialColor pmc in this.playerModelsSpecial) {
                pmc.gameObject.active = true;
            }
        }
    }

    /// <summary>
    /// Rebuilds the model table from scene objects found by name when the cached array is null, has
    /// fewer than three entries, or its first entry or that entry's game object is gone, which
    /// Unity reports as null after destruction.
    /// </summary>
    public PlayerMaterialColor[] PlayerModels {
        get {
            if (this.playerModels == null ||
                this.playerModels.Length < 3 || 
                this.playerModels[0] == null ||
                this.playerModels[0].gameObject == null)
            {
                // GameObject.Find only returns active objects in Unity, so these lookups need the
                // preview models active in the scene.
                GameObject t07Cycle = GameObject.Find("SimpleCycle_02");
                GameObject t08Cycle = GameObject.Find("SimpleCycle_03");
                GameObject t10Cycle = GameObject.Find("SimpleCycle_01");
                GameObject air70Cycle = GameObject.Find("Tracer_04_Airborne");
                GameObject jump35Cycle = GameObject.Find("Tracer_05_Jumpmastarr");
                GameObject air25Cycle = GameObject.Find("Tracer_06_Airmaster");
                GameObject tilt50Cycle = GameObject.Find("Tracer_07_TilTair");
                GameObject missy100Cycle = GameObject.Find("Tracer_08_MissiLair");
                GameObject scottCycle = GameObject.Find("SimpleCycle_Scott");
                // Only the lookup of SimpleCycle_01 is tested; the rebuild proceeds when it
                // exists, and otherwise the old array, possibly null or stale, is returned
                // unchanged.
                if (t10Cycle != null) {
                    PlayerMaterialColor t07PMC = (PlayerMaterialColor)t07Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor t08PMC = (PlayerMaterialColor)t08Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor t10PMC = (PlayerMaterialColor)t10Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor air70PMC = (PlayerMaterialColor)air70Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor jump35PMC = (PlayerMaterialColor)jump35Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor air25PMC = (PlayerMaterialColor)air25Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor tilt50PMC = (PlayerMaterialColor)tilt50Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor missy100PMC = (PlayerMaterialColor)missy100Cycle.GetComponent(typeof(PlayerMaterialColor));
                    PlayerMaterialColor scottPMC = (PlayerMaterialColor)scottCycle.GetComponent(typeof(PlayerMaterialColor));
                    // Twelve entries in vehicle type order; the last five all point at the same
                    // model, so type values 7 through 11 share one preview. Update and
                    // DrawSelectCycle index this array directly with the vehicle type value.
                    playerModels = new PlayerMaterialColor[] { t07PMC, t08PMC, t10PMC, air70PMC, jump35PMC, 
                                                               air25PMC, tilt50PMC, missy100PMC, missy100PMC, missy100PMC, missy100PMC, missy100PMC };
                    // A single special model, reached through vehicle type value -1 in Update.
                    playerModelsSpecial = new PlayerMaterialColor[] { scottPMC };
                }
            }
            // When the rebuild was skipped, callers receive whatever was cached before, so
            // Update's length loop and DrawSelectCycle need a non-null array.
            return playerModels;
        }
    }

    public string PickRandomDefaultName()
    {
        // Unity's integer Random.Range excludes the upper bound, so every name in defaultNames can
        // be picked and the index stays in range.
        return defaultNames[UnityEngine.Random.Range(0, defaultNames.Length)];
    }

    /// <summary>
    /// Hands out names in a fixed cycle from a random starting point, so names repeat only after
    /// every entry has been used once.
    /// </summary>
    public string PullName() 
    {
        // Only the first call picks the start; later calls continue from where the pointer was
        // left.
        if (namePointer < 0) 
        {
            namePointer = UnityEngine.Random.Range(0, defaultNames.Length);
        }

        // Post-increment returns the current entry and then advances the pointer. With 13 names
        // and the pointer at 12, this returns the last name and the pointer becomes 13.
        string name = defaultNames[namePointer++];

        // Wraps the pointer back to 0 so the next call never indexes past the end; in the example
        // above 13 becomes 0.
        if(namePointer >= defaultNames.Length)
        {
            namePointer = 0;
        }
        return name;
    }

    public Color PickRandomDefaultColor()
    {
        // Same exclusive-upper-bound use of Random.Range as for names, so all colours can be
        // chosen.
        return defaultColors[UnityEngine.Random.Range(0, defaultColors.Length)];
    }

    public float XPosButtons
    {
        get { return xPosButtons; }
    }

    public float YPosButtons
    {
        get { return yPosButtons; }
    }

    /// <summary>
    /// Closes the editing mode opened by Change and clears any earlier error, so the pages and
    /// buttons hidden during editing come back.
    /// </summary>
    public void UpdatePlayerDataSucceeded() {
        updatePlayerData = false;
        updatePlayerDataFailed = false;
    }

    /// <summary>
    /// Leaves updatePlayerData true, so the fields stay open for another attempt, and shows the
    /// name-in-use error under the Store and Cancel buttons.
    /// </summary>
    public void UpdatePlayerDataFailed() {
        updatePlayerDataFailed = true;
        AEBInstance.StartAnimation(AnimType.RotateFadeLeft);
    }

    /// <summary>
    /// Filled by LoadPreferences from the stored values and passed to the host list request in
    /// StartTestClient.
    /// </summary>
    String userName = "";
    /// <summary>
    /// Kept in memory in plain form; StoreCredentials encrypts it before writing and
    /// LoadPreferences decrypts it after reading.
    /// </summary>
    String password = "";
    bool storeLoginData = false;
    /// <summary>
    /// Null means no error is shown; StartTestClient resets it before each login attempt and
    /// AuthenticationFailed sets it.
    /// </summary>
    String authenticationErrorMsg = null;
    /// <summary>
    /// Guards one-time notifications in ShowHostList: it is reset while polling continues and set
    /// once the failure or choose-a-server message has been shown.
    /// </summary>
    bool serverNotFoundShown = false;

    /// <summary>
    /// Reads each stored value with a fallback: the wall colour falls back to a random default
    /// colour, name and ID keep the current player data, and user name and password fall back to
    /// empty. It then restores the game type, starts the web session check and marks preferences as
    /// loaded.
    /// </summary>
    public void LoadPreferences() {
        GamePreferences gp = GamePreferences.Instance;
        PlayerData playerSelfData = GameManager.Instance.PlayerSelfData;
        // A first start without stored colour gets one of the defaultColors at random.
        playerSelfData.WallColor = gp.GetColor("WallColor", PickRandomDefaultColor());
        playerSelfData.PlayerName = gp.GetString("PlayerName", playerSelfData.PlayerName);
        userName = gp.GetString("UserName", "");
        playerSelfData.UniqueID = gp.GetInt("PlayerID", playerSelfData.UniqueID);
        // A stored value that cannot be decrypted is not fatal: the exception is logged at debug
        // level and the password becomes empty.
        try
        {
            password = JCsUnityUtils.Decrypt(gp.GetString("UserData", ""));
        }
        catch (Exception e)
        {
            log.Debug("Exception with broken UserData, simply using empty UserData instead", e);
            password = "";
        }
        // Only values 0 to 3 are mapped; any other stored number, including TestPlay, leaves
        // selectedGameType as it was.
        switch (gp.GetInt("SelectedGameType", 0)) {
            case (int)GameType.Tutorial: selectedGameType = GameType.Tutorial; break;
            case (int)GameType.Practice: selectedGameType = GameType.Practice; break;
            // Single-player sets the difficulty to 10 here as well, matching what the play button
            // sets when a single-player game starts.
            case (int)GameType.SinglePlayer: selectedGameType = GameType.SinglePlayer; GameManager.Instance.DifficultyLevel = 10;break;
            case (int)GameType.Multiplayer: selectedGameType = GameType.Multiplayer; break;
        }
        // Runs as a coroutine on this object, so the result of the web session check arrives later
        // through other code.
        StartCoroutine(WebAccess.Instance.CheckWebSession());
        // Set after the coroutine is started, so a second Start in the same process skips the
        // whole method.
        hasLoadedPreferences = true;
        log.Debug("Loaded game preferences");
    }
    /// <summary>
    /// Marks the local player with the Illegal security level; OnGUI then treats the player as
    /// below RegisteredUser when choosing the title and buttons.
    /// </summary>
    public void LockTheGame() {
        GameManager.Instance.PlayerSelfData.SecurityLevel = NetworkManager.SecurityLevel.Illegal;
    }
    public void StorePlayerID() {
        // The same guard appears in every Store method: after ctrl+x wiped the preferences, or on
        // a standalone server, nothing is written.
        if (!this.deletedPreferences && !NetworkManager.Instance.IsStandaloneServer) {
            GamePreferences gp = GamePreferences.Instance;
            gp.SetInt("PlayerID", GameManager.Instance.PlayerSelfData.UniqueID);
            log.Debug("Stored player name");
        }
    }

    void StorePlayerName() {
        if (!this.deletedPreferences && !NetworkManager.Instance.IsStandaloneServer) {
            GamePreferences gp = GamePreferences.Instance;
            gp.SetString("PlayerName", GameManager.Instance.PlayerSelfData.PlayerName);
            log.Debug("Stored player name");
        }
    }

    void StoreWallColor() {
        if (!this.deletedPreferences && !NetworkManager.Instance.IsStandaloneServer) {
            GamePreferences gp = GamePreferences.Instance;
            gp.SetColor("WallColor", GameManager.Instance.PlayerSelfData.WallColor);
            log.Debug("Stored trace-wall color");
        }
    }
    void StoreSelectedGameType() {
        if (!this.deletedPreferences && !NetworkManager.Instance.IsStandaloneServer) {
            GamePreferences gp = GamePreferences.Instance;
            gp.SetInt("SelectedGameType", (int)selectedGameType);
        }
    }
    
    /// <summary>
    /// Writes the user name as is and the password encrypted under the UserData key, which is the
    /// key LoadPreferences decrypts.
    /// </summary>
    private void StoreCredentials() {
        if (!this.deletedPreferences && !NetworkManager.Instance.IsStandaloneServer) {
            GamePreferences gp = GamePreferences.Instance;
            gp.SetString("UserName", userName);
            gp.SetString("UserData", JCsUnityUtils.Encrypt(password));
        }
    }

    /// <summary>
    /// True for a client that has not finished connecting; OnGUI and the draw methods use it to
    /// avoid touching a game group that does not exist yet.
    /// </summary>
    private bool HasNoGameGroup {
        get {
            // On a non-client (offline or server) this is false even without a connection, so
            // offline play still uses GameManager's current game group.
            return Network.isClient && !NetworkManager.Instance.HasConnected;
        }
    }

    /// <summary>
    /// Paints either the main menu with its right-hand button column, when no session is running
    /// for the local player, or nothing but the chat window while the player is in a running game.
    /// </summary>
    void OnGUI() {
        // A connecting client gets null here unless it is a standalone server; later branches test
        // HasNoGameGroup before dereferencing the group.
        GameGroupData currentGameGroup = (HasNoGameGroup && !NetworkManager.Instance.IsStandaloneServer) ? null : GameManager.Instance.CurrentGameGroup;
        // When GameManager also has no group, HasConnected is forced false, which makes
        // HasNoGameGroup true on clients and keeps later code off the null group.
        if (currentGameGroup == null) NetworkManager.Instance.HasConnected = false;
        GUI.depth = myDepth;
        // Without a skin nothing else is drawn this pass, not even the chat window.
        if (mySkin) {   // Apply GUISkin properties:
            GUI.skin = mySkin;
        } else {
            log.Error("StartMenuGUI: GUI Skin object missing!");
            return;
        }

        // The menu shows when there is no group, on a standalone server, when the group is idle,
        // or when the local player is not in a team; a player riding in a running session sees
        // only the chat.
        if (HasNoGameGroup || NetworkManager.Instance.IsStandaloneServer || !currentGameGroup.IsPlaying || !GameManager.Instance.PlayerSelfData.IsInTeam) {
            // The stopwatch is finished inside each branch below before the configuration screen
            // draws, because DrawConfigurationScreen times itself separately.
            var jcsCallStopWatch = JCsProfiler.Instance.StartCallStopWatch("GUIMainConfig", gameObject.name, "OnGUI_noConfig");
            // Later assignments override earlier ones, so the last matching rule wins. For example
            // a RegisteredUser on a desktop build gets the plain title, because the non-web-player
            // rule comes after the registered-user rule; a computer test player always ends with
            // the test title.
            GUIContent titleContent = new GUIContent(string.Format("Traces of Illumination {0}", NetworkManager.Instance.mpGameComment));
            if (GameManager.Instance.PlayerSelfData.SecurityLevel == NetworkManager.SecurityLevel.RegisteredUser)
                titleContent = new GUIContent(string.Format("Traces of Illumination {0} - Evaluation for Registered User", NetworkManager.Instance.mpGameComment));
            if (GameManager.Instance.PlayerSelfData.SecurityLevel < NetworkManager.SecurityLevel.RegisteredUser)
                titleContent = new GUIContent(string.Format("Traces of Illumination {0} - EVALUATION", NetworkManager.Instance.mpGameComment));
            if (Application.platform != RuntimePlatform.WindowsWebPlayer && Application.platform != RuntimePlatform.OSXWebPlayer)
                titleContent = new GUIContent(string.Format("Traces of Illumination {0}", NetworkManager.Instance.mpGameComment));
            if (GameManager.Instance.PlayerSelfData.SecurityLevel >= NetworkManager.SecurityLevel.Developer)
                titleContent = new GUIContent(string.Format("Traces of Illumination {0} - BETA-TESTCLIENT", NetworkManager.Instance.mpGameComment));
            if (GameManager.Instance.PlayerSelfData.IsPlayerAI)
                titleContent = new GUIContent(string.Format("Computer Player - Testing, PlayerName: {0}", GameManager.Instance.PlayerSelfData.PlayerName));
            // FindStyle returns null in Unity when the skin has no such style, and CalcSize below
            // then fails, so the skin must define mainmenutitle.
            GUIStyle titleStyle = GUI.skin.FindStyle("mainmenutitle");

            // Big title for logo on the left side:
            Vector2 titleSize = titleStyle.CalcSize(titleContent);
            // Right-aligns the title: its left edge is the screen width minus the title width and
            // side margin.
            float titleXPos = Screen.width - (titleSize.x + sideMargin);
            float titleYPos = sideMargin;
            // Buttons start below the title, including the style's top and bottom margins.
            float buttonsYOffset = titleYPos + titleSize.y + titleStyle.margin.top + titleStyle.margin.bottom;
            // The button column sits at the right edge, side margin away.
            xPosButtons = Screen.width - (buttonWidth + sideMargin);
            // The column drops lower on taller screens. Worked: a 768 pixel high screen adds 10 +
            // 30 + 30 + 30 = 100 below the title block; a 1200 pixel high one adds 10 + 30 + 30 +
            // 30 + 60 + 60 = 220.
            yPosButtons = buttonsYOffset + 10;
            if (Screen.height > 500) {
                yPosButtons += 30;
            }
            if (Screen.height > 600) {
                yPosButtons += 30;
            }
            if (Screen.height >= 768) {
                yPosButtons += 30;
            }
            if (Screen.height >= 1024) {
                yPosButtons += 60;
            }
            if (Screen.height >= 1200) {
                yPosButtons += 60;
            }

            // The title rectangle uses the measured size, so the whole string fits without
            // clipping.
            Rect titleRect = new Rect(titleXPos, titleYPos, titleSize.x, titleSize.y);
            GUI.Label(titleRect, titleContent, titleStyle);

            // Smaller Name and Contact label for developing:
            GUIStyle developerStyle = new GUIStyle(GUI.skin.label);
            // The small label borrows the font of guititle and the colour of mainmenutitle, so it
            // matches the skin.
            developerStyle.font = GUI.skin.FindStyle("guititle").font;
            developerStyle.normal.textColor = GUI.skin.FindStyle("mainmenutitle").normal.textColor;
            GUIContent developerContent = new GUIContent("Developer contact: contact@studio.example, Skype: studio.contact");
            Vector2 developerSize = developerStyle.CalcSize(developerContent);
            // Placed right-aligned and directly above the title: its bottom edge is the title's
            // top, inside the top margin.
            Rect developerRect = new Rect(Screen.width - (developerSize.x + sideMargin), titleYPos - developerSize.y, developerSize.x, developerSize.y);
            GUI.Label(developerRect, developerContent, developerStyle);
            // If player is close to power off, the button moves up by 3 units, so: 3 * buttonHeight:
            float smallButtonsTop = yPosButtons + buttonHeight + 5;
            // The fullscreen toggle is offered to users above RegisteredUser on every build and to
            // everyone outside the web player.
            if (GameManager.Instance.PlayerSelfData.SecurityLevel > NetworkManager.SecurityLevel.RegisteredUser || (Application.platform != RuntimePlatform.WindowsWebPlayer && Application.platform != RuntimePlatform.OSXWebPlayer)) {
                PaintFullScreenToggleButton(xPosButtons, smallButtonsTop, buttonWidth, buttonHeight);
            }
            // The next button keeps its position whether or not the fullscreen button was drawn.
            smallButtonsTop += 3 * buttonHeight + 15;
            // Power button:
            bool isWebPlayer = Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer;
            // Quit is offered only in desktop builds that are not connected as client;
            // Application.Quit has no effect in the web player.
            if (!isWebPlayer && !Network.isClient) {
                Rect buttonQuitRect = new Rect(xPosButtons, smallButtonsTop, buttonWidth, buttonHeight);
                if (GUI.Button(buttonQuitRect, "Quit")) {
                    Application.Quit();
                }
            } else if (!HasNoGameGroup && Network.isClient && !updatePlayerData) {
                // Connected clients get Disconnect instead, except while they are editing name or
                // colour.
                Rect buttonQuitRect = new Rect(xPosButtons, smallButtonsTop, buttonWidth, buttonHeight);
                if (GUI.Button(buttonQuitRect, "Disconnect")) {
                    // The order matters: the sign-off chat message and leaving the team are sent
                    // while still connected, then the connection is closed and local team data is
                    // cleared so stale teams are not shown until the server sends new data.
                    PlayerData psd = GameManager.Instance.PlayerSelfData;
                    GUIChatManager.Instance.SendNetworkMessage(string.Format("{0} signed off", psd.PlayerName));
                    currentGameGroup.JoinTeam(null, psd);
                    Network.Disconnect();
                    // Clear data of its not returning players, 
                    // and will be updated as soon that the server sends it.
                    currentGameGroup.ClearTeams();
                }
            }

            // The first branch shows the Configure button (and the server's configuration box);
            // the second draws the configuration screen with the play button. A standalone server
            // always takes the first branch.
            if (!isConfigurationScreen || NetworkManager.Instance.IsStandaloneServer) {
                // The Configure button waits until a game group exists and its level is not
                // loading.
                if (!HasNoGameGroup && !currentGameGroup.IsLoading) {
                    // Configuration button:
                    GUIStyle configButtonStyle = GUI.skin.button;
                    // While blink is on the Configure button uses the highlighted play style,
                    // making it flash as a reminder.
                    if (blink) {
                        configButtonStyle = GUI.skin.FindStyle("buttonPlayNow");
                    }

                    // A standalone server draws its configuration box here, behind the toggle
                    // button, and hides its HUD while the box is shown.
                    if (NetworkManager.Instance.IsStandaloneServer) {
                        if (isConfigurationScreen) {
                            DrawConfigurationScreen(yPosButtons, currentGameGroup);
                            disableHUD = true;
                        } else {
                            disableHUD = false;
                        }
                    }

                    // Uses the same position as the play button in the other branch, so Configure
                    // and Play share one slot.
                    Rect configButtonRect = new Rect(xPosButtons, yPosButtons, buttonWidth, buttonHeight);
                    // Input.GetKeyDown stays true for the whole frame while OnGUI runs once per
                    // GUI event, so requiring a KeyDown event makes ctrl+c toggle the screen once
                    // rather than once per event.
                    if (GUI.Button(configButtonRect, "[C]onfigure", configButtonStyle)
                      || (JCsInputManager.InputCtrlKey && Input.GetKeyDown("c") && Event.current.type == EventType.KeyDown)) {
                        // Toggling here also serves as the way back, since the same key and slot
                        // switch the screen off again on a server.
                        isConfigurationScreen = !isConfigurationScreen;
                        AEBInstance.StartAnimation(AnimType.FadeIn);
                    }
                }
                // Finished before the other branch can start its own timing, keeping the two
                // measurements apart.
                jcsCallStopWatch.CallIsFinished();
            } else {
                // Force refreshing of gui validation flags:
                isValid = true;
                // Finished before DrawConfigurationScreen, which measures itself.
                jcsCallStopWatch.CallIsFinished();
                // Drawing the pages first lets them clear isValid before the play button reads it
                // below in the same pass.
                DrawConfigurationScreen(yPosButtons, currentGameGroup);

                // GUI.enabled stays false for every control drawn after this until the reset
                // below, so the play button is disabled without a group, with invalid settings,
                // while editing player data, or while the current level has not finished
                // streaming.
                GUI.enabled = !HasNoGameGroup && isValid && !updatePlayerData && Application.CanStreamedLevelBeLoaded(currentGameGroup.CurrentLevel.fileName); // show power up only when ready;
                // Validate server settings before showing power button:
                bool isReady = GameManager.Instance.PlayerSelfData.IsReadyToPlay;
                // A player who is not ready always sees the button; a ready player sees the
                // Waiting button only while blink is on, so it flashes.
                if (!isReady || blink) {
                    // Button decoration: 
                    GUIStyle powerButtonStyle = GUI.skin.button;
                    // The play style is used only with a group, while blinking, and when the
                    // player is ready or the server is waiting for players.
                    if (!HasNoGameGroup) {
                        if (isReady || currentGameGroup.IsServerWaitingForPlayers) {
                            if (blink) {
                                powerButtonStyle = GUI.skin.FindStyle("buttonPlayNow");
                            }
                        }
                    }

                    // Button title:
                    string buttonLabel = "[P]lay";
                    // Labels are checked in order and the last match wins, so Force-[P]lay
                    // replaces Waiting once the group has waited longer than its limit.
                    if (isReady) {
                        buttonLabel = "Waiting";
                    }
                    if (!HasNoGameGroup && currentGameGroup.TimeWaitingForPlayers > currentGameGroup.maxWaitTimeForPlayers) {
                        buttonLabel = "Force-[P]lay";
                    }

                    // Press me now!
                    GUI.enabled &= selectedGameType != GameType.Multiplayer || NetworkManager.Instance.IsNetworkActive;
                    // Multiplayer also needs an active network before the button enables.
                    Rect powerButtonRect = new Rect(xPosButtons, yPosButtons, buttonWidth, buttonHeight);
                    // The keyboard shortcut bypasses a disabled button, so it is additionally
                    // gated on GUI.enabled, and on the KeyDown event for the same once-per-press
                    // reason as ctrl+c.
                    if (GUI.Button(powerButtonRect, buttonLabel, powerButtonStyle) 
                        || (GUI.enabled && JCsInputManager.InputCtrlKey && Input.GetKeyDown("p") && Event.current.type == EventType.KeyDown)) {
                        // The tutorial launches through the group's tutorial level and starts a
                        // tutorial session; every other game type starts a regular game and
                        // registers a play session with the web service.
                        if (selectedGameType == GameType.Tutorial) {
                            // Launch tutorial
                            currentGameGroup.StartTutorialLevel();
                            // Started after the level starts loading, so the tutorial session
                            // follows the group's launch.
                            TutorialStateManager.Instance.StartSession();
                        } else {
                            // Launch game
                            currentGameGroup.StartGame(true);
                            // Registers the session with the selected game type, so the web
                            // service receives Practice, SinglePlayer or Multiplayer.
                            WebAccess.Instance.RegisterPlaySession(selectedGameType);
                            if (selectedGameType == GameType.SinglePlayer) {
                                // Single-player games run at the fixed difficulty 10 regardless of
                                // the practice slider.
                                GameManager.Instance.DifficultyLevel = 10;
                                SinglePlayerStateManager.Instance.StartSession();
                            }
                        }
                    }
                }

                // Restores GUI.enabled so hints and the progress bar are not drawn greyed out.
                GUI.enabled = true;

                // Hints for game users:
                ShowHints();
            }

            // Download progress bar
            ShowDownloadProgress(currentGameGroup);

            // Deletion:
            if ((JCsInputManager.InputCtrlKey && Input.GetKeyDown("x") && Event.current.type == EventType.KeyDown)) {
                // PlayerPrefs.DeleteAll removes every stored Unity preference for this application
                // at once.
                PlayerPrefs.DeleteAll();
                // From now on the Store methods skip writing, so the wipe lasts until restart.
                deletedPreferences = true;
            }
        }

        // Chat Window in HUD
        if (NetworkManager.Instance.HasConnected && (GUIChatManager != null)) {
            // The chat window is drawn by a custom entry point whenever connected, even while the
            // menu is hidden during a game.
            GUIChatManager.OnGUICustom();
        }
    }

    /// <summary>
    /// The parameters shadow the fields of the same names, so the caller decides where the button
    /// goes. Fullscreen is switched off directly; switching it on uses the desktop resolution in
    /// the web player and the plain flag elsewhere.
    /// </summary>
    private void PaintFullScreenToggleButton(float xPosButtons, float yPos, float buttonWidth, float buttonHeight) {
        const String BEFORE = "[F]ullscreen";
        const String AFTER = "[F]ullscreen off";
        // The label describes the action: it reads "off" while already in fullscreen.
        string fullScreenLabel = Screen.fullScreen ? AFTER : BEFORE;
        GUIContent fullscreenButtonContent = new GUIContent(fullScreenLabel, "Use this button to toggle fullscreen on and off. You may get better framerates when using fullscreen ... besides:\n\nMan, it looks so much better!");
        Rect fullscreenButtonRect = new Rect(xPosButtons, yPos, buttonWidth, buttonHeight);
        // The ctrl+f shortcut works even when the button is not visible to the mouse, but it needs
        // a KeyDown event to fire once.
        if (GUI.Button(fullscreenButtonRect, fullscreenButtonContent)
                  || (JCsInputManager.InputCtrlKey && Input.GetKeyDown("f") && Event.current.type == EventType.KeyDown)) {
            if (Screen.fullScreen) {
                Screen.fullScreen = false;
            } else if (QualityManager.IsWebPlayer) {
                // Uses the desktop resolution so that fullscreen in the web player covers the
                // whole screen.
                Resolution resolution = Screen.currentResolution;
                Screen.SetResolution(resolution.width, Screen.currentResolution.height, true);
            } else {
                // Desktop builds just flip the flag and keep the current resolution.
                Screen.fullScreen = true;
            }
        } // screen toggle fullscreen/windowed
    }

    /// <summary>
    /// Shows one hint line in the bottom-right corner: the keyboard hint while the chat is hidden
    /// until ctrl is pressed once, and the chat hint while the chat is shown until return is
    /// pressed once.
    /// </summary>
    void ShowHints() {
        // The text depends on whether the configuration screen is open, naming the shortcuts valid
        // on that screen.
        if (!hasUsedCtrlKey && !GUIChatManager.ShowChat) {
            GUIContent ctrlHintContent;
            if (!isConfigurationScreen) {
                ctrlHintContent = new GUIContent("Click on [C]onfigure or use ctrl/strg + [c] to start [C]onfiguration with quick keyboard navigation!");
            } else {
                ctrlHintContent = new GUIContent("Click on buttons or use ctrl/strg + [t], [r], [s] or [m] to switch game modes or ctrl/strg + [p] to play!");
            }
            // Measured size places the label flush with the right and bottom margins: x = screen
            // width - (label width + margin), y = screen height - (label height + margin).
            Vector2 ctrlHintSize = GUI.skin.label.CalcSize(ctrlHintContent);
            Rect ctrlHintRect = new Rect(Screen.width - (ctrlHintSize.x + sideMargin), Screen.height - (ctrlHintSize.y + sideMargin), ctrlHintSize.x, ctrlHintSize.y);
            GUI.Label(ctrlHintRect, ctrlHintContent);
            // Any ctrl press, not only a shortcut, retires the hint for the session.
            if (JCsInputManager.InputCtrlKey) {
                hasUsedCtrlKey = true;
            }
        }
        // Both hints use the same corner, but the ShowChat test in each condition keeps only one
        // of them drawn in a single call.
        if (!hasUsedEnterKey && (GUIChatManager.ShowChat)) {
            GUIContent enterHintContent = new GUIContent("Use enter to focus chat now, or to show or hide chat window during game session!");
            Vector2 enterHintSize = GUI.skin.label.CalcSize(enterHintContent);
            Rect enterHintRect = new Rect(Screen.width - (enterHintSize.x + sideMargin), Screen.height - (enterHintSize.y + sideMargin), enterHintSize.x, enterHintSize.y);
            GUI.Label(enterHintRect, enterHintContent);
            // Input.GetKey is polled inside OnGUI, so holding return through any GUI event retires
            // the hint.
            if (Input.GetKey("return")) {
                hasUsedEnterKey = true;
            }
        }
    }

    /// <summary>
    /// Shows a "Downloading" label and a progress bar across the top while the current level is
    /// still streaming or while showProgress forces the bar on.
    /// </summary>
    void ShowDownloadProgress(GameGroupData currentGameGroup) {
        // Nothing is drawn without a group, since the level name comes from the group.
        if (!HasNoGameGroup) {
            LevelData debugLevel = null;
            // CanStreamedLevelBeLoaded turns true once the level's data has arrived, so the bar
            // disappears after the download ends.
            if (showProgress || !Application.CanStreamedLevelBeLoaded(currentGameGroup.CurrentLevel.fileName) || debugLevel != null) {
                LevelData level2view = (debugLevel == null) ? currentGameGroup.CurrentLevel : debugLevel;
                GUIContent loadingLevelLabel = new GUIContent(string.Format("Downloading {0}: ", level2view.shortName));
                Vector2 downloadingLevelLabelSize = GUI.skin.label.CalcSize(loadingLevelLabel);
                float downloadingLevelLabelWidth = downloadingLevelLabelSize.x;
                // The bar starts right after the label and its margins and stretches to the right
                // side margin.
                float progressbarXPos = sideMargin + downloadingLevelLabelWidth + GUI.skin.label.margin.left + GUI.skin.label.margin.right;
                float progressbarWidth = Screen.width - sideMargin - progressbarXPos;
                // Both label and bar are placed 40 pixels below the top margin and share the
                // label's height.
                Rect loadingLabelRect = new Rect(sideMargin, sideMargin + 40, downloadingLevelLabelWidth, downloadingLevelLabelSize.y);
                GUI.Label(loadingLabelRect, loadingLevelLabel);
                if (!showProgress) {
                    // Streaming progress is a 0..1 value; the bar's range is 0..10, so 10 *
                    // progress gives the thumb size. At 0.35 progress the thumb fills 3.5 of 10
                    // units.
                    float progress = Application.GetStreamProgressForLevel(level2view.fileName);
                    Rect progressbarRect = new Rect(progressbarXPos, sideMargin + 40, progressbarWidth, downloadingLevelLabelSize.y);
                    // The start value is 0, so the thumb grows from the left like a progress bar.
                    GUI.HorizontalScrollbar(progressbarRect, 0, 10 * progress, 0, 10);// size determined experimentally
                } else {
                    Rect progressbarRect = new Rect(progressbarXPos, sideMargin + 40, progressbarWidth, downloadingLevelLabelSize.y);
                    GUI.HorizontalScrollbar(progressbarRect, 0, 10 * progress, 0, 10);
                }
            }
        }
    }

    /// <summary>
    /// Turns the local player into a computer-controlled test player: fixed proactive and
    /// difficulty levels, no user control, qualification limits set high enough for the test
    /// vehicle, and all audio muted.
    /// </summary>
    void SetPlayerAI() {
        GameManager.Instance.ProactiveLevel = 2;
        GameManager.Instance.DifficultyLevel = 10;
        GameManager.Instance.PlayerSelfData.IsUserControlled = false;
        GameManager.Instance.PlayerSelfData.IsPlayerAI = true;
        // Qualification level 3 keeps the first levels open to this player.
        GameManager.Instance.PlayerSelfData.MaxQualifiedLevel = 3; // so the level doesn't get closed automagically
        GameManager.Instance.PlayerSelfData.MaxQualifiedVehicleType = PlayerData.VehicleType.TRaceONCycleV08;
        SoundManager.Instance.CurrentAudioMode = SoundManager.AudioMode.Mute;
    }

    /// <summary>
    /// Draws the animated configuration box: it chooses the box width and side from the screen
    /// width, lets the base class animate the box, and inside it draws the chooser row and the
    /// current page.
    /// </summary>
    void DrawConfigurationScreen(float yPos, GameGroupData currentGameGroup) {
        // Its own stopwatch measures only the box, separate from OnGUI's measurement.
        var jcsCallStopWatch = JCsProfiler.Instance.StartCallStopWatch("GUIMainConfig", gameObject.name, "DrawConfigurationScreen");
        // The matrix is saved so that any change made while animating the box is undone at the end
        // and does not affect later GUI drawing.
        Matrix4x4 tempMatrix = GUI.matrix; // Description: see below

        // Draw Configuration Screen on the left side ...
        float xPos = sideMargin;

        // .... or on the right down low:
        if (Screen.width < smallToMediumThreshold) {
            // Worked: a 1280 pixel wide screen is not below 799, so the box gets the medium width
            // 630; it is not above 1300, so it stays 630; it is above 1030, so the box moves right
            // to xPosButtons - (630 + 20), next to the buttons.
            configurationBoxWidth = smallConfigBoxWidth;
        } else {
            configurationBoxWidth = mediumConfigBoxWidth;
        }

        // Wider screens than mediumToLargeThreshold override the medium choice with the large
        // width.
        if (Screen.width > mediumToLargeThreshold) {
            configurationBoxWidth = largeConfigBoxWidth;
        }
        if (Screen.width > leftToRightAlignThreshold) {
            // On wide screens the box ends one side margin to the left of the button column; on
            // narrower ones it stays at the left margin.
            xPos = xPosButtons - (configurationBoxWidth + sideMargin);
        }

        // Main Menu Game Group Configuration:
        Rect screenRect = new Rect(xPos, yPos, configurationBoxWidth, Mathf.Max(290, Screen.height - 2 * yPos));
        // The height is the screen height minus twice the top offset but at least 290 pixels; with
        // a 768 pixel screen and yPos 150 that gives 468. The box is drawn only when
        // AnimateBoxEffects returns true.
        if (AnimateBoxEffects(screenRect)) {
            // Inside the group coordinates are relative to the box, which is why the rectangle is
            // rebased to the origin below.
            GUI.BeginGroup(screenRect);
            {
                // Rebased so the background box and the layout area fill the group exactly.
                screenRect = new Rect(0, 0, screenRect.width, screenRect.height);
                GUI.Box(screenRect, "");
                GUILayout.BeginArea(screenRect);
                GUILayout.BeginHorizontal();
                {
                    GUILayout.Space(sidePadding);
                    GUILayout.BeginVertical();
                    {
                        // A fresh title style is built each pass from the skin's label, guititle
                        // font and margin, and mainmenutitle colour, and handed to every page.
                        GUIStyle guiTitleStyle = new GUIStyle(GUI.skin.label);
                        guiTitleStyle.font = GUI.skin.FindStyle("guititle").font;
                        guiTitleStyle.normal.textColor = GUI.skin.FindStyle("mainmenutitle").normal.textColor;
                        guiTitleStyle.margin.bottom = GUI.skin.FindStyle("guititle").margin.bottom;

                        // Configuration Type Chooser (the Game page begins with the name and
                        // colour, which draw the chooser themselves):
                        if (currentConfigType == ConfigurationType.Game) {
                            // The Game page draws the name and colour section, which places the
                            // chooser itself; other pages except DebugView get the chooser row
                            // here instead.
                            DrawIndividualization(guiTitleStyle, true);
                        } else if (currentConfigType != ConfigurationType.DebugView) {
                            // The row gets 10 pixels of space above it, matching the spacing used
                            // when the chooser is drawn inside DrawIndividualization.
                            GUILayout.Space(10);
                            GUILayout.BeginHorizontal();
                            {
                                DrawConfigurationType();
                            }
                            GUILayout.EndHorizontal();
                        }
                        // While player data is being edited only the name and colour section stays
                        // visible; every page below is skipped.
                        if (!updatePlayerData) {
                            // Drawing concrete Configuration (depends on configuration type):
                            switch (currentConfigType) {
                                case ConfigurationType.Game:
                                    // Game and Level pages need a game group; Cycle and System
                                    // pages work without one.
                                    if (!HasNoGameGroup) {
                                        DrawGameConfiguration(guiTitleStyle, currentGameGroup);
                                    }
                                    break;
                                case ConfigurationType.Level:
                                    if (!HasNoGameGroup) {
                                        DrawSelectLevel(guiTitleStyle, currentGameGroup);
                                    }
                                    break;
                                case ConfigurationType.Cycle:
                                    DrawSelectCycle(guiTitleStyle);
                                    break;
                                case ConfigurationType.System:
                                    DrawSystemSettings(guiTitleStyle);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    GUILayout.EndVertical();
                    GUILayout.Space(20);
                }
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            }
            GUI.EndGroup();
        }
        // Restored after the group ends, whether or not the box was drawn.
        GUI.matrix = tempMatrix;
        jcsCallStopWatch.CallIsFinished();
    }

    // displays the players name and wall color
    void DrawIndividualization(GUIStyle guiTitleStyle, bool drawTitle) {
        // Edits the player's name and wall colour in place on the shared PlayerData; changes are
        // stored in the preferences as they happen.
        PlayerData playerSelfData = GameManager.Instance.PlayerSelfData;

        // Configuration Type Chooser:
        if ((GameManager.Instance.PlayerSelfData.SecurityLevel > NetworkManager.SecurityLevel.RegisteredUser) || !QualityManager.IsWebPlayer) {
            // The chooser appears above the name only when the network is active and nothing is
            // being edited; offline it is placed on the right side at the end of this method.
            if (!updatePlayerData && NetworkManager.Instance.IsNetworkActive) {
                GUILayout.Space(10);
                GUILayout.BeginHorizontal();
                {
                    GUILayout.FlexibleSpace();
                    DrawConfigurationType();
                }
                GUILayout.EndHorizontal();
            }
        }

        // The caller passes true, so the section title is drawn for the Game page.
        if (drawTitle) {
            GUILayout.Label("Individualization", guiTitleStyle);
        }

        // The main row holds the name and colour column, then the colour sliders and buttons, then
        // the offline chooser.
        GUILayout.BeginHorizontal();// Main box
        {
            // Decides whether name and colour are editable in this pass.
            bool modifyPlayer;
            GUILayout.BeginVertical(); //left side: name and color settings
            {
                GUIContent nameLabel = new GUIContent("Your name in the game: ");
                GUIContent colorLabel = new GUIContent("The color of your lightwall: ");
                GUIContent nameField = new GUIContent("Mr. Coolio");
                Vector2 labelSize = GUI.skin.label.CalcSize(colorLabel);
                Vector2 fieldSize = GUI.skin.textField.CalcSize(nameField);
                float configColorSize = fieldSize.x;
                GUILayout.BeginHorizontal(); // Name label and text field
                {
                    // The colour label is the longer one, so its width plus 10 pixels of padding
                    // is used for both labels to align the fields.
                    labelSize = new Vector2(labelSize.x + 10, labelSize.y); // adjust padding
                    GUILayout.Label(nameLabel, GUILayout.Width(labelSize.x));
                    // Add name and color here
                    modifyPlayer = updatePlayerData;
                    // Users at RegisteredUser level or below always edit freely; higher levels
                    // edit only after pressing Change.
                    if (GameManager.Instance.PlayerSelfData.SecurityLevel <= NetworkManager.SecurityLevel.RegisteredUser) {
                        modifyPlayer = true;
                    } else {
                        if (!modifyPlayer) {
                            // While not editing, higher-level users see a half-width colour swatch
                            // next to their name.
                            configColorSize = fieldSize.x / 2;
                        }
                    }
                    if (modifyPlayer) {
                        string oldName = playerSelfData.PlayerName;
                        // GUILayout.TextField caps the input at 10 characters.
                        playerSelfData.PlayerName = GUILayout.TextField(playerSelfData.PlayerName, 10, GUILayout.Width(fieldSize.x));
                        // Cleaning and storing run only when the text changed, so an unchanged
                        // name is not rewritten on every pass.
                        if (!oldName.Equals(playerSelfData.PlayerName)) {
                            // The following replacements strip spaces, quotes, slashes, separators
                            // and percent signs, and swap a few listed words and a tag for fixed
                            // strings, before the name is stored.
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace(" ", ""); // torture invalid player names...
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("'", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("´", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("`", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("^", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("/", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("\\", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("\"", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace(",", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace(";", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace(".", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("%", "");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("[Hero]", "[Wanna-Be]"); // special char replaced to avoid pirating!
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("fuck", "oooo");
                            playerSelfData.PlayerName = playerSelfData.PlayerName.Replace("shit", "nono");
                            // Stored immediately, so every accepted keystroke reaches the
                            // preferences unless they were wiped.
                            StorePlayerName();
                        }
                        // In edit mode the name row is closed and a new row opened for the colour
                        // label; without editing the name label and swatch share one row. The
                        // EndHorizontal after the Change button closes whichever row is open.
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal(); // Color label
                        GUILayout.Label(colorLabel, GUILayout.Width(labelSize.x));
                    } else {
                        // Without editing the name is shown as plain text at the text field's
                        // width.
                        GUILayout.Label(playerSelfData.PlayerName, GUILayout.Width(fieldSize.x));
                    }
                    // Draws the colour swatch as an empty field tinted through the background
                    // colour; the previous background colour is restored right after so later
                    // controls keep their look.
                    Color oldColor = GUI.backgroundColor;
                    GUI.backgroundColor = playerSelfData.WallColor;
                    GUIStyle textStyle = GUI.skin.FindStyle("bgtextfield");
                    // The swatch's text is discarded each pass, so typing into it changes nothing.
                    GUILayout.TextField("", textStyle, GUILayout.Width(configColorSize));
                    GUI.backgroundColor = oldColor;
                    // The Change button appears for RegisteredUser and above while nothing is
                    // being edited; RegisteredUser thus sees both the free editing and the button.
                    if (!updatePlayerData && (GameManager.Instance.PlayerSelfData.SecurityLevel >= NetworkManager.SecurityLevel.RegisteredUser)) {
                        GUILayout.Space(sidePadding);
                        if (GUILayout.Button("Change", GUILayout.Width(buttonWidth))) {
                            // Entering edit mode hides the pages and shows the Store and Cancel
                            // buttons from the next pass on.
                            updatePlayerData = true;
                            AEBInstance.StartAnimation(AnimType.Bump);
                        }
                    }
                }
                GUILayout.EndHorizontal();
                // The quick colour buttons are drawn only in edit mode, one 20 pixel button per
                // default colour.
                if (modifyPlayer) {
                    GUILayout.BeginHorizontal();
                    {
                        // Each button sets and stores its colour when clicked; see
                        // DrawColorButton.
                        foreach (Color c in this.defaultColors) {
                            DrawColorButton(playerSelfData, c, 20, " ");
                        }
                    }
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.EndVertical();

            // Stays true unless the colour check below fails, and then disables the Store button.
            bool validWallColor = true;
            if (modifyPlayer) {

                GUILayout.Space(5);
                // Kept to compare after the sliders, so the colour is stored only when a slider
                // moved.
                Color oldColor = playerSelfData.WallColor;

                // Vertical sliders:
                playerSelfData.WallColor.r =
                    GUILayout.VerticalSlider(playerSelfData.WallColor.r, 1.0f, 0.0f, GUILayout.Height(65)); // wall color r
                // The sliders run from 1 at the top to 0 at the bottom, each 65 pixels high.
                playerSelfData.WallColor.g =
                    GUILayout.VerticalSlider(playerSelfData.WallColor.g, 1.0f, 0.0f, GUILayout.Height(65)); // wall color g
                playerSelfData.WallColor.b =
                    GUILayout.VerticalSlider(playerSelfData.WallColor.b, 1.0f, 0.0f, GUILayout.Height(65)); // wall color b
                // Unity's grayscale weights the channels 0.299, 0.587 and 0.114. Pure blue (0, 0,
                // 1) gives 0.114 and is rejected, pure red gives 0.299 and passes. A rejected
                // colour also clears isValid, which disables the play button, and is not stored.
                if (playerSelfData.WallColor.grayscale < 0.2f) {
                    isValid = false;
                    validWallColor = false;
                    DrawErrorLabel("Trace-Wall color is too dark!");
                } else if (!oldColor.Equals(playerSelfData.WallColor)) {
                    log.Debug("Storing trace-wall color");
                    StoreWallColor();
                }
                // The Store and Cancel column appears only during edit mode.
                if (updatePlayerData) {
                    GUILayout.Space(sidePadding);
                    GUILayout.BeginVertical();
                    {
                        // -1 means neither button was pressed; 1 means Store and 0 means Cancel,
                        // and that number is sent as the last argument of the request.
                        int submit = -1;
                        // Store is disabled while the colour is too dark, so an invalid colour
                        // cannot be submitted; Cancel stays enabled.
                        GUI.enabled = validWallColor;
                        if (GUILayout.Button("Store", GUILayout.Width(buttonWidth))) {
                            AEBInstance.StartAnimation(AnimType.Bump);
                            submit = 1;
                        }
                        GUI.enabled = true;
                        if (GUILayout.Button("Cancel", GUILayout.Width(buttonWidth))) {
                            AEBInstance.StartAnimation(AnimType.Bump);
                            submit = 0;
                        }

                        if (submit >= 0) {
                            // The old error disappears as soon as a new request is sent.
                            updatePlayerDataFailed = false;
                            if (NetworkManager.Instance.IsNetworkActive) {
                                // With an active network the request goes to the server by RPC
                                // with the name, the three colour channels and the submit code;
                                // offline it goes through WebAccess instead. Edit mode stays on
                                // until UpdatePlayerDataSucceeded is called.
                                networkView.RPC("RPCChangePlayerDataServer", RPCMode.Server,
                                    new object[] { playerSelfData.PlayerName, playerSelfData.WallColor.r, playerSelfData.WallColor.g, playerSelfData.WallColor.b, submit });
                            } else {
                                StartCoroutine(WebAccess.Instance.UpdatePlayerData(playerSelfData, playerSelfData.PlayerName, playerSelfData.WallColor, submit));
                            }
                        }

                        string playerAllreadyListedErrorMsg = "Please use another name - this one is in use!";
                        // The message is drawn in the error colour for as long as the failure flag
                        // is set.
                        if (updatePlayerDataFailed) {
                            DrawErrorLabel(playerAllreadyListedErrorMsg);
                        }
                    }
                    GUILayout.EndVertical();
                }
            }
            GUILayout.FlexibleSpace();
        }
        // Offline, the chooser is drawn as a column at the right end of the main row, for the same
        // users who get it at the top when online.
        if ((GameManager.Instance.PlayerSelfData.SecurityLevel > NetworkManager.SecurityLevel.RegisteredUser) || !QualityManager.IsWebPlayer) {
            if (!NetworkManager.Instance.IsNetworkActive && !updatePlayerData) {
                GUILayout.BeginVertical();
                {
                    DrawConfigurationType();
                }
                GUILayout.EndVertical();
            }
        }
        GUILayout.EndHorizontal();
    }

    void DrawConfigurationType() {
        // Works like a radio group: each toggle shows whether it is the pending choice, and a
        // toggle that returns true overwrites the choice. Clicking "Select Level" while on Game
        // leaves Game's toggle true, then Level's toggle returns true and wins.
        ConfigurationType oldConfigType = currentConfigType;
        ConfigurationType newConfigType = currentConfigType;
        // The selected page changes only after the FadeOutIn animation, through SwitchConfigType.
        if (GUILayout.Toggle(newConfigType == ConfigurationType.Game, "Game Configuration")) {
            newConfigType = ConfigurationType.Game;
        }
        if (GUILayout.Toggle(newConfigType == ConfigurationType.Level, "Select Level")) {
            newConfigType = ConfigurationType.Level;
        }
        // The Tracers page can be chosen only in Practice, or in Multiplayer with an active
        // network; GUI.enabled is restored right after so the System toggle stays usable.
        GUI.enabled = (selectedGameType == GameType.Practice) || ((selectedGameType == GameType.Multiplayer) && NetworkManager.Instance.IsNetworkActive);
        if (GUILayout.Toggle(newConfigType == ConfigurationType.Cycle, "Select Tracers")) {
            newConfigType = ConfigurationType.Cycle;
        }
        GUI.enabled = true;
        if (GUILayout.Toggle(newConfigType == ConfigurationType.System, "System Settings")) {
            newConfigType = ConfigurationType.System;
        }
        // A click on the already selected page does nothing; only a change starts the fade and the
        // delayed switch.
        if (newConfigType != oldConfigType) {
            AEBInstance.StartAnimation(AnimType.FadeOutIn);
            // The switch is delayed so the old page stays visible while the box fades out.
            StartCoroutine(SwitchConfigType(newConfigType));
        }
    }

    /// <summary>
    /// Polls at the end of each frame until the base class's currentAnimType is no longer
    /// FadeOutIn, then switches the page.
    /// </summary>
    public IEnumerator SwitchConfigType(ConfigurationType nextConfigType) {
        while (AnimType.FadeOutIn == currentAnimType) {
            yield return new WaitForEndOfFrame();
        }
        // Every coroutine started this way applies its own target, so several clicks during one
        // fade each set the page in turn.
        currentConfigType = nextConfigType;
    }

    /// <summary>
    /// Adds 5 pixels of space and a label using the text colour of the skin's errormsg style.
    /// </summary>
    void DrawErrorLabel(string msg) {
        GUILayout.Space(5);
        GUIStyle textStyle = new GUIStyle(GUI.skin.label);
        textStyle.normal.textColor = GUI.skin.FindStyle("errormsg").normal.textColor;
        GUILayout.Label(msg, textStyle);
    }

    /// <summary>
    /// Draws a small button tinted with the given colour; clicking it sets that colour on the given
    /// player data and, when it actually changed, stores the local player's wall colour and plays a
    /// bump.
    /// </summary>
    void DrawColorButton(PlayerData playerData, Color color, float width, string btnText) {
        // The background colour is saved and restored so only this button is tinted.
        Color oldColor = GUI.backgroundColor;
        GUI.backgroundColor = color;
        GUIStyle textStyle = GUI.skin.FindStyle("bgtextfield");
        Color oldWallColor = playerData.WallColor;
        // The bgtextfield style is used, so the button looks like the colour swatch next to the
        // name.
        if (GUILayout.Button(btnText, textStyle, GUILayout.Width(width))) {
            playerData.WallColor = color;
            // Clicking the colour the player already has does not store or animate.
            if (!oldWallColor.Equals(playerData.WallColor)) {
                log.Debug("Storing trace-wall color");
                StoreWallColor();
                AEBInstance.StartAnimation(AnimType.Bump);
            }
        }
        GUI.backgroundColor = oldColor;
    }

    /// <summary>
    /// Lists every level of the group with a selector, and for each level a download bar, a vote
    /// bar with qualification text, or an unavailability note, inside the shared scroll view.
    /// </summary>
    void DrawSelectLevel(GUIStyle guiTitleStyle, GameGroupData currentGameGroup) {
        GUILayout.Label("Level of Illumination to be Played in Next Round", guiTitleStyle);

        // The scroll position is shared with the other list pages, see scrollPositionStats.
        scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginVertical();
            {
                // present all levels in this game
                if (textWidth == null) {
                    // Runs only on the first call, while the cached option is null: the widest
                    // level name under the toggle style sets the name column width, and the
                    // progress column gets the rest of the box after fixed gaps, the scrollbar
                    // size and the name column.
                    float textWidth = 0;
                    foreach (LevelDataInstance level in currentGameGroup.Levels) {
                        string levelName = level.MetaData.fullName;
                        GUIContent levelContent = new GUIContent(levelName);
                        Vector2 size = mySkin.toggle.CalcSize(levelContent);
                        textWidth = Mathf.Max(textWidth, size.x);
                    }
                    // The local float shadows the field of the same name, so this. is needed to
                    // store the layout option.
                    this.textWidth = GUILayout.Width(textWidth);
                    // Worked: with a 630 box, 20 margin and 200 pixel names, the progress column
                    // is 630 - 80 - 40 - scrollbar width - 10 - (200 + label margins).
                    this.progressWidth = GUILayout.Width(configurationBoxWidth - 80 - 2 * (sideMargin) - (GUI.skin.horizontalScrollbar.CalcSize(new GUIContent("")).x + GUI.skin.horizontalScrollbar.margin.left + GUI.skin.horizontalScrollbar.margin.right) - 10 - (textWidth + mySkin.label.margin.left + mySkin.label.margin.right));
                }
                // Updated per level, telling whether that level's data has finished streaming.
                bool validDownload = false;
                // Stays true until the first level that is not ready; that level gets the
                // highlighted "next level" style and its own message, later unready levels get the
                // disabled style and a generic text.
                bool fullDownloads = true;
                // The player count in teams is taken once and used as denominator for every vote
                // bar.
                int playersInTeams = currentGameGroup.PlayersInTeams.Count;
                foreach (LevelDataInstance ld in currentGameGroup.Levels) {
                    validDownload = Application.CanStreamedLevelBeLoaded(ld.MetaData.fileName);
                    GUILayout.BeginHorizontal();
                    {
                        GUIContent levelName = new GUIContent(ld.MetaData.fullName);
                        GUIStyle toggleStyle;
                        if (ld.IsReady) {
                            toggleStyle = GUI.skin.toggle;
                        } else {
                            toggleStyle = fullDownloads ? GUI.skin.FindStyle("toggleNextLevel") : GUI.skin.FindStyle("toggleDisabled");
                        }
                        // Selecting a level directly works only offline, for a ready and fully
                        // streamed level that is not already current; online the choice goes
                        // through votes.
                        if (GUILayout.Toggle(ld == currentGameGroup.CurrentLevelInstance, levelName, toggleStyle, textWidth) && ld.IsReady) {
                            if (validDownload && ld != currentGameGroup.CurrentLevelInstance && !NetworkManager.Instance.IsNetworkActive) {
                                currentGameGroup.CurrentLevel = ld.MetaData;
                                AEBInstance.StartAnimation(AnimType.Bump);
                            }
                        }
                        // The label style takes the toggle's text colour so each row's notes match
                        // its selector.
                        GUILayout.Space(10);
                        GUIStyle fullLabelStyle = new GUIStyle(GUI.skin.label);
                        fullLabelStyle.normal.textColor = toggleStyle.normal.textColor;
                        fullLabelStyle.wordWrap = true;
                        if (ld.IsReady) {
                            // Unstreamed levels, or all levels when showProgress is set, show a
                            // download bar instead of votes.
                            if (showProgress || !validDownload) { // Download progress bar:
                                // The shared progress field is overwritten with this level's real
                                // progress unless progress display is forced.
                                progress = showProgress ? progress : Application.GetStreamProgressForLevel(ld.MetaData.fileName);
                                // Below 5 percent an empty label with the scrollbar's height keeps
                                // the row height without a bar.
                                if (progress > 0.05f) {
                                    GUILayout.HorizontalScrollbar(0, 10 * progress, 0, 10, progressWidth);// size determined experimentally
                                } else {
                                    GUILayout.Label("", progressWidth, GUILayout.Height(GUI.skin.horizontalScrollbar.CalcHeight(new GUIContent(""), 100)));
                                }
                            } else if (ld.IsReady && (GameManager.Instance.PlayerSelfData.MaxQualifiedLevel > ld.MetaData.levelID)) {
                                // Reached when MaxQualifiedLevel is above the level's ID: the
                                // player is qualified for it and sees the vote bar.
                                GUILayout.BeginVertical();
                                {
                                    DrawVoteBar(currentGameGroup, playersInTeams, ld, fullLabelStyle);
                                    // Compares the next level's ID with the qualification limit.
                                    if (GameManager.Instance.PlayerSelfData.MaxQualifiedLevel + 1 == ld.MetaData.levelID) {
                                        GUILayout.Label("You have qualified to play next level", fullLabelStyle);
                                    }
                                }
                                GUILayout.EndVertical();
                            } else if (ld.IsReady && (GameManager.Instance.PlayerSelfData.MaxQualifiedLevel < ld.MetaData.levelID + 1)) {
                                // For integers, MaxQualifiedLevel < levelID + 1 means
                                // MaxQualifiedLevel <= levelID. With MaxQualifiedLevel 3, level 3
                                // lands here and shows notQualifiedMsg, while level 2 took the
                                // branch above.
                                GUILayout.BeginVertical();
                                {
                                    DrawVoteBar(currentGameGroup, playersInTeams, ld, fullLabelStyle);
                                    GUILayout.Label(ld.MetaData.notQualifiedMsg, fullLabelStyle);
                                }
                                GUILayout.EndVertical();
                            }
                        } else {
                            // Only the first unready level shows its specific message;
                            // fullDownloads then turns false for the rest of the list.
                            if (fullDownloads) {
                                GUILayout.Label(ld.MetaData.notAvailableMsg, fullLabelStyle);
                                fullDownloads = false;
                            } else {
                                GUILayout.Label("Not available, yet...", fullLabelStyle);
                            }
                        }
                    }
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.EndVertical();
        }
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        GUILayout.Space(10);
    }

    /// <summary>
    /// Draws a vote share bar and a Vote button for one level, only while the network is active.
    /// </summary>
    private void DrawVoteBar(GameGroupData currentGameGroup, int playersInTeams, LevelDataInstance ld, GUIStyle labelStyle) {
        if (NetworkManager.Instance.IsNetworkActive) {
            GUILayout.BeginHorizontal();
            // The bar shows votes divided by players in teams, in a 0..1 range: 2 votes among 4
            // team players fill half of it. Without votes a "No votes" label takes the same width.
            if (ld.VoteCount > 0) {
                GUILayout.HorizontalScrollbar(0, (float)ld.VoteCount / playersInTeams, 0, 1, progressWidth);
            } else {
                GUILayout.Label("No votes", labelStyle, progressWidth);
            }
            // No Vote button is drawn for the level the player already voted for.
            if ((GameManager.Instance.PlayerSelfData.VotedLevel != ld) && GUILayout.Button("Vote")) {
                currentGameGroup.RegisterLevelVote(ld.MetaData.levelID);
                AEBInstance.StartAnimation(AnimType.Bump);
            }
            GUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Lists the cycles the player may use, applies a new choice with camera effect, sound and
    /// preview update, and tells the server when the network is active.
    /// </summary>
    void DrawSelectCycle(GUIStyle guiTitleStyle) {
        GUILayout.BeginHorizontal();
        {
            // On screens up to the right-align threshold, flexible space is placed before the
            // column.
            if (Screen.width <= leftToRightAlignThreshold) {
                GUILayout.FlexibleSpace(); // make left aligned
            }
            GUILayout.BeginVertical();
            {
                GUILayout.Label("Your Tracer", guiTitleStyle);
                PlayerData playerSelfData = GameManager.Instance.PlayerSelfData;
                PlayerData.VehicleType oldVehicleType = playerSelfData.CurrentVehicleType;
                PlayerData.VehicleType newVehicleType = oldVehicleType;
                // Each toggle appears when hackAllowAllCycles is set or the player's
                // MaxQualifiedVehicleType is at least that type in enum order.
                if (WebAccess.Instance.hackAllowAllCycles || playerSelfData.MaxQualifiedVehicleType >= PlayerData.VehicleType.TRaceONCycleV10) {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.TRaceONCycleV10, "TOI-Cycle V0.88")) {
                        newVehicleType = PlayerData.VehicleType.TRaceONCycleV10;
                    }
                }
                if (WebAccess.Instance.hackAllowAllCycles || playerSelfData.MaxQualifiedVehicleType >= PlayerData.VehicleType.AirTurnCycle) {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.AirTurnCycle, "The AirTurn Cycle")) {
                        newVehicleType = PlayerData.VehicleType.AirTurnCycle;
                    }
                }
                if (WebAccess.Instance.hackAllowAllCycles || playerSelfData.MaxQualifiedVehicleType >= PlayerData.VehicleType.TRaceONCycleV08) {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.TRaceONCycleV08, "TOI-Cycle V0.1")) {
                        newVehicleType = PlayerData.VehicleType.TRaceONCycleV08;
                    }
                }
                if (WebAccess.Instance.hackAllowAllCycles || playerSelfData.MaxQualifiedVehicleType >= PlayerData.VehicleType.Airborne) {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.Airborne, "Airborne")) {
                        newVehicleType = PlayerData.VehicleType.Airborne;
                    }
                }
                if (WebAccess.Instance.hackAllowAllCycles || playerSelfData.MaxQualifiedVehicleType >= PlayerData.VehicleType.JumpmaStarr) {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.JumpmaStarr, "JumpmaStarr")) {
                        newVehicleType = PlayerData.VehicleType.JumpmaStarr;
                    }
                }
                if (WebAccess.Instance.hackAllowAllCycles || playerSelfData.MaxQualifiedVehicleType >= PlayerData.VehicleType.Airmaster) {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.Airmaster, "Airmaster")) {
                        newVehicleType = PlayerData.VehicleType.Airmaster;
                    }
                }
                if (WebAccess.Instance.hackAllowAllCycles || playerSelfData.MaxQualifiedVehicleType >= PlayerData.VehicleType.TilTair) {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.TilTair, "TilTair")) {
                        newVehicleType = PlayerData.VehicleType.TilTair;
                    }
                }
                // This toggle depends only on the flag set by ctrl+s, not on qualification.
                if (isScottsCycleAvailable)
                {
                    if (GUILayout.Toggle(newVehicleType == PlayerData.VehicleType.TRaceONCycleScott, "Scott's Tron Cycle")) {
                        newVehicleType = PlayerData.VehicleType.TRaceONCycleScott;
                    }
                }
                // The flag is set at the end of the frame through a coroutine, not at once.
                if (JCsInputManager.InputCtrlKey && Input.GetKeyDown("s")) {
                    StartCoroutine(SwitchOnScottsCycle());
                }

                // A change above the qualification limit is rejected unless all cycles are allowed
                // or the special cycle was chosen; the local rejection handler is called and the
                // selection stays as before.
                if (playerSelfData.CurrentVehicleType != newVehicleType) {
                    if (!WebAccess.Instance.hackAllowAllCycles && newVehicleType > playerSelfData.MaxQualifiedVehicleType && newVehicleType != PlayerData.VehicleType.TRaceONCycleScott) {
                        RPCPlayerChangedVehicleFailed();
                    } else {
                        // The new type is stored on the shared player data, which Update reads to
                        // show and tint the right preview.
                        playerSelfData.CurrentVehicleType = newVehicleType;
                        // The camera effect is searched in the scene only when the cached
                        // reference is null.
                        if (cycleSwitchCamEffect == null) { // fancy stuff (includes playing sound)...
                            cycleSwitchCamEffect = (ExplosionCamera)FindObjectOfType(typeof(ExplosionCamera));
                        }
                        // The sound is searched by the name captured in Start when the reference
                        // was lost; when no object has that name a warning is logged to both
                        // Unity's log and the class logger.
                        if (cycleSpawnSound == null) {
                            GameObject go = GameObject.Find(cycleSpawnSoundName);
                            if (go != null) {
                                cycleSpawnSound = (AudioSource)go.GetComponent(typeof(AudioSource));
                            } else {
                                Debug.LogWarning(String.Format("Could not retrieve cycle spawn sound by name: {0}", cycleSpawnSoundName));
                                log.WarnFormat("Could not retrieve cycle spawn sound by name: {0}", cycleSpawnSoundName);
                            }
                        }
                        cycleSwitchCamEffect.ExplodeSelf(false);
                        // The sound reference may still be null here when the search failed.
                        SoundManager.Instance.PlayEffect(cycleSpawnSound);
                        // Shows only the standard preview whose index equals the new type value
                        // and hides the rest; a negative special type hides every standard model.
                        for (int i = 0; i < PlayerModels.Length; i++) {
                            if (playerSelfData.CurrentVehicleType == (PlayerData.VehicleType)i) {
                                PlayerModels[i].gameObject.SetActiveRecursively(true);
                            } else {
                                PlayerModels[i].gameObject.SetActiveRecursively(false);
                            }
                        }

                        if (NetworkManager.Instance.IsNetworkActive) {
                            // The server is told through GameManager's network view, not this
                            // object's, with the type as int.
                            GameManager.Instance.networkView.RPC("RPCPlayerChangedVehicleServer", RPCMode.Server, (int)newVehicleType);
                        }
                    }
                }
            }
            GUILayout.EndVertical();
            GUILayout.Space(20);
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Marked as RPC so it can be invoked over the network; DrawSelectCycle also calls it locally
    /// when a selection is rejected.
    /// </summary>
    [RPC]
    public void RPCPlayerChangedVehicleFailed() {}

    /// <summary>
    /// Setting the flag at the end of the frame keeps the control list the same between the Layout
    /// and Repaint events of the current GUI pass; Unity's GUILayout errors when controls appear
    /// between those events.
    /// </summary>
    private IEnumerator SwitchOnScottsCycle() {
        yield return new WaitForEndOfFrame();
        isScottsCycleAvailable = true;
    }


    /// <summary>
    /// Draws two half-width columns: screen resolution and screen type on the left, quality,
    /// effects and audio on the right. Any applied change triggers one bump animation at the end.
    /// </summary>
    void DrawSystemSettings(GUIStyle guiTitleStyle) {
        // Set by every control that changed something, so several changes in one pass still
        // animate once.
        bool applied = false;

        GUILayout.BeginHorizontal();
        {
            // Each column is limited to half the box width minus the side margin.
            GUILayout.BeginHorizontal(GUILayout.Width(configurationBoxWidth * 0.5f - sideMargin));
            {
                GUILayout.BeginVertical();
                {
                    GUILayout.Label("Screen Resolution", guiTitleStyle);
                    // The loop below keeps every resolution except those whose width and height
                    // match these values.
                    int emptyWidth = 0;
                    int emptyHeight = 0;
                    List<Resolution> resolutions = new List<Resolution>();
                    foreach (Resolution r in Screen.resolutions) {
                        if (r.width != emptyWidth || r.height != emptyHeight) {
                            resolutions.Add(r);
                        }
                    }
                    GUILayout.BeginHorizontal();
                    {
                        // The index runs across both columns, so the numbering in labels continues
                        // from left to right.
                        int i = 0;
                        bool hasFinishedLeftColumn = false;
                        GUILayout.BeginVertical();
                        {
                            // Resolutions are numbered in the list order reported by Unity.
                            for (; i < resolutions.Count; i++) {
                                Resolution r = resolutions[i];
                                // Label format is "index: width x height", for example "3:
                                // 1280x720".
                                string resInfo = string.Format("{2}: {0}x{1}", r.width, r.height, i);
                                // The toggle is checked for the current screen size; clicking
                                // another one applies it at once and keeps the current fullscreen
                                // mode.
                                if (GUILayout.Toggle((r.width == Screen.width && r.height == Screen.height), resInfo)) {
                                    if (r.width != Screen.width || r.height != Screen.height) {
                                        Screen.SetResolution(r.width, r.height, Screen.fullScreen);
                                        applied = true;
                                    }
                                }
                                // Ends the left column after the first index that reaches (count -
                                // 2) / 2. With 8 resolutions the limit is 3, so indices 0 to 3 go
                                // left and 4 to 7 right; with a single resolution the limit is
                                // -0.5 and the right column stays empty.
                                if (!hasFinishedLeftColumn && i >= (resolutions.Count - 2) / 2.0) {
                                    hasFinishedLeftColumn = true;
                                    GUILayout.EndVertical();
                                    GUILayout.BeginVertical();
                                }
                            }
                        }
                        GUILayout.EndVertical();
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.Label("Screen Type", guiTitleStyle);

                    GUILayout.BeginHorizontal();
                    {
                        // Each toggle applies only when it is clicked while the opposite mode is
                        // active, so the pair works as a radio choice.
                        if (GUILayout.Toggle(Screen.fullScreen, "Fullscreen") && !Screen.fullScreen) {
                            Screen.fullScreen = true;
                            applied = true;
                        }
                        if (GUILayout.Toggle(!Screen.fullScreen, "Windowed") && Screen.fullScreen) {
                            Screen.fullScreen = false;
                            applied = true;
                        }
                    }
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(GUILayout.Width(configurationBoxWidth * 0.5f - sideMargin));
            {
                GUILayout.BeginVertical();
                {
                    GUILayout.Label("Quality Settings", guiTitleStyle);
                    GUILayout.BeginHorizontal();
                    {
                        // The fixed 185 pixel label width aligns the Off and On toggles of all
                        // effect rows.
                        GUILayoutOption autoQualityLabelWidth = GUILayout.Width(185);
                        GUILayout.Label("Auto-Adjust Quality Settings", autoQualityLabelWidth);
                        // The stored value is a "disable" flag, so "Off" sets it true and "On"
                        // sets it false.
                        bool newDisableAutoAdaption = QualityManager.Instance.DisableAutoAdaption;
                        // Because the second toggle can override the first, the last clicked
                        // toggle of the pair wins in a single pass.
                        if (GUILayout.Toggle(newDisableAutoAdaption, "Off")) { newDisableAutoAdaption = true; }
                        if (GUILayout.Toggle(!newDisableAutoAdaption, "On")) { newDisableAutoAdaption = false; }
                        if (newDisableAutoAdaption != QualityManager.Instance.DisableAutoAdaption) {
                            QualityManager.Instance.DisableAutoAdaption = newDisableAutoAdaption;
                            applied = true;
                        }
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    {
                        // Each quality toggle overwrites the choice when true, so the clicked
                        // level wins as in a radio group.
                        QualityLevel newQualityLevel = QualitySettings.currentLevel;
                        if (GUILayout.Toggle(newQualityLevel == QualityLevel.Fastest, "Fastest")) { newQualityLevel = QualityLevel.Fastest; }
                        if (GUILayout.Toggle(newQualityLevel == QualityLevel.Fast, "2")) { newQualityLevel = QualityLevel.Fast; }
                        if (GUILayout.Toggle(newQualityLevel == QualityLevel.Simple, "3")) { newQualityLevel = QualityLevel.Simple; }
                        if (GUILayout.Toggle(newQualityLevel == QualityLevel.Good, "4")) { newQualityLevel = QualityLevel.Good; }
                        if (GUILayout.Toggle(newQualityLevel == QualityLevel.Beautiful, "5")) { newQualityLevel = QualityLevel.Beautiful; }
                        if (GUILayout.Toggle(newQualityLevel == QualityLevel.Fantastic, "Best")) { newQualityLevel = QualityLevel.Fantastic; }
                        // Only an actual change is applied, because assigning the quality level
                        // reconfigures rendering.
                        if (newQualityLevel != QualitySettings.currentLevel) {
                            QualitySettings.currentLevel = newQualityLevel;
                            applied = true;
                        }
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.Space(5);
                    GUILayout.BeginHorizontal();
                    {
                        // Resets GUI.enabled in case an earlier control left it off.
                        GUI.enabled = true;
                        GUILayout.Label("Fancy Image Effects", GUILayout.Width(185));
                        bool newDisableImageEffects = QualityManager.Instance.DisableAllImageEffects;
                        if (GUILayout.Toggle(newDisableImageEffects, "Off")) { newDisableImageEffects = true; }
                        if (GUILayout.Toggle(!newDisableImageEffects, "On")) { newDisableImageEffects = false; }
                        if (newDisableImageEffects != QualityManager.Instance.DisableAllImageEffects) {
                            QualityManager.Instance.DisableAllImageEffects = newDisableImageEffects;
                            applied = true;
                        }
                        GUI.enabled = true;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    {
                        // Enabled when image effects are on and either auto-adaption is on or the
                        // current quality reaches the self-explosion blur threshold.
                        GUI.enabled = !QualityManager.Instance.DisableAllImageEffects && (!QualityManager.Instance.DisableAutoAdaption || QualitySettings.currentLevel >= QualityManager.Instance.SelfExplosionMinBlurQuality);
                        GUILayout.Label("Self Explosion Motion Blur", GUILayout.Width(185));
                        bool newDisableSelfExplosionEffects = QualityManager.Instance.DisableSelfExplosionEffects;
                        if (GUILayout.Toggle(newDisableSelfExplosionEffects, "Off")) { newDisableSelfExplosionEffects = true; }
                        if (GUILayout.Toggle(!newDisableSelfExplosionEffects, "On")) { newDisableSelfExplosionEffects = false; }
                        if (newDisableSelfExplosionEffects != QualityManager.Instance.DisableSelfExplosionEffects) {
                            QualityManager.Instance.DisableSelfExplosionEffects = newDisableSelfExplosionEffects;
                            applied = true;
                        }
                        GUI.enabled = true;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    {
                        // Same pattern as the row above, with two alternative quality thresholds
                        // for opponent explosions.
                        GUI.enabled = !QualityManager.Instance.DisableAllImageEffects && (!QualityManager.Instance.DisableAutoAdaption || QualitySettings.currentLevel >= QualityManager.Instance.OpponentExplosionMinQuality || QualitySettings.currentLevel >= QualityManager.Instance.OpponentExplosionMinBlurQuality);
                        GUILayout.Label("Opponent Explosion Motion Blur", GUILayout.Width(185));
                        bool newDisableExplosionEffects = QualityManager.Instance.DisableExplosionEffects;
                        if (GUILayout.Toggle(newDisableExplosionEffects, "Off")) { newDisableExplosionEffects = true; }
                        if (GUILayout.Toggle(!newDisableExplosionEffects, "On")) { newDisableExplosionEffects = false; }
                        if (newDisableExplosionEffects != QualityManager.Instance.DisableExplosionEffects) {
                            QualityManager.Instance.DisableExplosionEffects = newDisableExplosionEffects;
                            applied = true;
                        }
                        GUI.enabled = true;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.Label("Audio", guiTitleStyle);
                    // A three-way radio choice; the last toggle clicked in the pass decides the
                    // new mode.
                    SoundManager.AudioMode newAudioMode = SoundManager.Instance.CurrentAudioMode;
                    if (GUILayout.Toggle(newAudioMode == SoundManager.AudioMode.AllSound, "Music & Effects")) {
                        newAudioMode = SoundManager.AudioMode.AllSound;
                    }
                    if (GUILayout.Toggle(newAudioMode == SoundManager.AudioMode.OnlyEffects, "No Music - but Effects")) {
                        newAudioMode = SoundManager.AudioMode.OnlyEffects;
                    }
                    if (GUILayout.Toggle(newAudioMode == SoundManager.AudioMode.Mute, "Mute (Total Silence)")) {
                        newAudioMode = SoundManager.AudioMode.Mute;
                    }
                    if (newAudioMode != SoundManager.Instance.CurrentAudioMode) {
                        SoundManager.Instance.CurrentAudioMode = newAudioMode;
                        applied = true;
                    }
                    GUIStyle fullLabelStyle = new GUIStyle(GUI.skin.label);
                    fullLabelStyle.wordWrap = true;
                    // Shows one comment line matching the current audio mode, in a word-wrapping
                    // label.
                    switch (SoundManager.Instance.CurrentAudioMode) {
                        case SoundManager.AudioMode.AllSound:
                            GUILayout.Label("JC says: Good choice!!!", fullLabelStyle);
                            break;
                        case SoundManager.AudioMode.OnlyEffects:
                            GUILayout.Label("JC says: Are you sure? The music's cool! You really shouldn't switch it off... It's what made the download that big!", fullLabelStyle);
                            break;
                        case SoundManager.AudioMode.Mute:
                            GUILayout.Label("JC says: WHAT? You can't be serious! DO NOT DO THAT! C'mon, put on a headphone, turn it up real loud and switch to Music & Effects. That's the way it was designed. You won't regret it!", fullLabelStyle);
                            break;
                    }
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndHorizontal();
        // One bump for any number of changes made in this pass.
        if (applied) {
            AEBInstance.StartAnimation(AnimType.Bump);
        }
    }

    // Shows the Game Configuration Box
    void DrawGameConfiguration(GUIStyle guiTitleStyle, GameGroupData currentGameGroup) {
        // Connected clients get a computed validity; without a connection the game type chooser is
        // shown instead, except on a standalone server.
        if (NetworkManager.Instance.HasConnected) {
            // Connected to game server as client.
            isValid = GameManager.Instance.PlayerSelfData.IsInTeam && !currentGameGroup.IsPlaying && (GameManager.Instance.CurrentGameGroup.TeamCount > 1 || NetworkManager.Instance.isServerWithTestMode) && (GameManager.Instance.CurrentGameGroup.TeamsWithPlayersGeneral > 1 || NetworkManager.Instance.isServerWithTestMode);
        } else {
            // Offline the group is marked as not waiting for players, which turns off the play
            // button highlight.
            currentGameGroup.IsServerWaitingForPlayers = false;
            // The chooser is meant for the start screen; the server skips it.
            if (!NetworkManager.Instance.IsStandaloneServer) { // you start screen, not the server
                // No server started: this is the start screen.
                GUILayout.Label("Game Configuration", guiTitleStyle);

                // The chooser column is 300 pixels wide.
                GUILayout.BeginHorizontal(GUILayout.Width(300)); 
                {
                    GUILayout.BeginVertical();
                    {
                        // Kept to detect a change after the four toggles.
                        GameType oldGameType = selectedGameType;
                        // select game type:
                        if (GUILayout.Toggle(selectedGameType == GameType.Tutorial, "[T]utorial") 
                            || (JCsInputManager.InputCtrlKey && Input.GetKeyDown("t")))
                        { selectedGameType = GameType.Tutorial; }
                        // The ctrl shortcuts here do not check the event type, but each assigns a
                        // fixed value, so repeated OnGUI events in one frame reassign the same
                        // type; only the first event sees a change and stores it.
                        if (GUILayout.Toggle(selectedGameType == GameType.Practice, "P[r]actice") 
                            || (JCsInputManager.InputCtrlKey && Input.GetKeyDown("r")))
                        { selectedGameType = GameType.Practice; }
                        if (GUILayout.Toggle(selectedGameType == GameType.SinglePlayer, "[S]ingle-Player") 
                            || (JCsInputManager.InputCtrlKey && Input.GetKeyDown("s")))
                        { selectedGameType = GameType.SinglePlayer; }
                        // Choosing Multiplayer clears isValid for this pass, so the play button is
                        // disabled until the next pass recomputes it.
                        if (GUILayout.Toggle(selectedGameType == GameType.Multiplayer, "[M]ultiplayer") 
                            || (JCsInputManager.InputCtrlKey && Input.GetKeyDown("m")))
                        { selectedGameType = GameType.Multiplayer; isValid = false; }
                        // Stored and animated only on a real change.
                        if (oldGameType != selectedGameType) {
                            StoreSelectedGameType();
                            // Moving to an earlier type slides up, a later one slides down:
                            // Practice (1) to Multiplayer (3) gives 1 >= 3 false, so SlideDown.
                            AEBInstance.StartAnimation((oldGameType >= selectedGameType) ? AnimType.SlideUp : AnimType.SlideDown);
                        }
                    }
                    GUILayout.EndVertical();
                }
                GUILayout.EndHorizontal();
            }
        }

        // Draws the page for the selected type; TestPlay has no page.
        switch (selectedGameType) {
            case GameType.Tutorial:
                DrawConfigurationTutorial(guiTitleStyle);
                break;
            case GameType.Practice:
                DrawConfigurationPractice(guiTitleStyle);
                break;
            case GameType.SinglePlayer:
                DrawConfigurationSinglePlayer(guiTitleStyle);
                break;
            case GameType.Multiplayer:
                DrawConfigurationMultiPlayer(guiTitleStyle, currentGameGroup);
                break;
        }
    }

    // Shows the Tutorial Selection Panel (Tutorial)
    void DrawConfigurationTutorial(GUIStyle guiTitleStyle) {
        // Reads GameManager's current group directly; its tutorialLevels array must have at least
        // three entries.
        GameGroupData currentGameGroup = GameManager.Instance.CurrentGameGroup;

        GUILayout.Label("The Illumination Tutorial", guiTitleStyle);
        // Explanation:
        GUIStyle descriptionStyle = new GUIStyle(GUI.skin.label);
        descriptionStyle.wordWrap = true;
        GUILayout.Label("The tutorials are meant to get you started with Traces of Illumination as quickly as possible. There are three tutorials for different skill levels. While Newbie is for people who have never played a game like this before, Amateur and Pro are for experienced Snake(et al.)-pilots. Select your tutorial and click the Play button or press ctrl + p on your keyboard to start playing.", descriptionStyle);
        // The three toggles work as a radio group over the tutorial level; each is enabled only
        // when that tutorial level has finished streaming.
        TutorialStateManager.TutorialLevel newLevel = TutorialStateManager.Instance.CurrentTutorialLevel;
        // GUI.enabled is reassigned before each toggle and reset after the last one.
        GUI.enabled = Application.CanStreamedLevelBeLoaded(currentGameGroup.tutorialLevels[0].fileName);
        if (GUILayout.Toggle(newLevel == TutorialStateManager.TutorialLevel.Newbie, "Part 1: Newbie (Turning left and right, the impact of walls)")) {
            newLevel = TutorialStateManager.TutorialLevel.Newbie;
        }
        GUI.enabled = Application.CanStreamedLevelBeLoaded(currentGameGroup.tutorialLevels[1].fileName);
        if (GUILayout.Toggle(newLevel == TutorialStateManager.TutorialLevel.Amateur, "Part 2: Amateur (How to use the camera professionally ;-) )")) {
            newLevel = TutorialStateManager.TutorialLevel.Amateur;
        }
        GUI.enabled = Application.CanStreamedLevelBeLoaded(currentGameGroup.tutorialLevels[2].fileName);
        if (GUILayout.Toggle(newLevel == TutorialStateManager.TutorialLevel.Pro, "Part 3: Pro (Power-Ups and how to use them most effectively)")) {
            newLevel = TutorialStateManager.TutorialLevel.Pro;
        }
        GUI.enabled = true;
        // Applied and animated only on a real change.
        if (newLevel != TutorialStateManager.Instance.CurrentTutorialLevel) {
            TutorialStateManager.Instance.CurrentTutorialLevel = newLevel;
            AEBInstance.StartAnimation(AnimType.Bump);
        }
    }

    void DrawConfigurationSinglePlayer(GUIStyle guiTitleStyle) {
        // Shows a fixed description that includes the web service's base URL for the high-score
        // lists.
        GUILayout.Label("Single-Player Game", guiTitleStyle);
        GUIStyle descriptionStyle = new GUIStyle(GUI.skin.label);
        descriptionStyle.wordWrap = true;
        GUILayout.Label(string.Format("Traces of Illumination is mainly designed to be played with other people. However, you can also play the first three levels alone with the single-player mode. To practice for multiplayer - or, much more fun: For a good ranking in the high-score lists that the world can see on {0}. The faster you win, the better your score - be famous, be a hero, be the best TraceOn player in the single-player realm!\n\nThe time for each level is saved, as well as the overall time (if you make it to the end).\n\nA little tip from the pros: You can farm power-ups and then use them in one very intense session (power-ups are kept between sessions).", WebAccess.Instance.LinkBaseURL), descriptionStyle);
    }

    /// <summary>
    /// Edits the practice settings with four integer sliders written straight into GameManager each
    /// pass.
    /// </summary>
    void DrawConfigurationPractice(GUIStyle guiTitleStyle) {
        GUILayout.Label("Configuration for Practice Session", guiTitleStyle);
        // Team configuration:
        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginVertical();
            {
                // The longest label, for proactivity, decides the shared label width plus 10
                // pixels of padding.
                GUIContent teamCountLabel  = new GUIContent("Team Count: ");
                GUIContent teamSizeLabel   = new GUIContent("Team Size: ");
                GUIContent diffLabel       = new GUIContent("Opponents Difficulty: ");
                GUIContent proactiveLabel = new GUIContent("Opponents Proactivity: ");
                Vector2 labelSize = GUI.skin.label.CalcSize(proactiveLabel);
                labelSize = new Vector2(labelSize.x + 10, labelSize.y); // padding
                GUILayoutOption labelConfig   = GUILayout.Width(labelSize.x);
                GUILayoutOption sliderConfig  = GUILayout.Width(120);
                GUILayoutOption numberConfig  = GUILayout.Width(15);
                GUIStyle descriptionStyle     = new GUIStyle(GUI.skin.label);
                descriptionStyle.alignment    = TextAnchor.MiddleRight;
                GUILayout.BeginHorizontal();
                {
                    GUILayout.Label(teamCountLabel, labelConfig);
                    // Rounding the slider value turns it into integer steps: team count 1..4, team
                    // size 1..5, difficulty 1..10 and proactivity 0..40.
                    GameManager.Instance.TeamCount = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameManager.Instance.TeamCount, 1, 4, sliderConfig));
                    GUILayout.Label(GameManager.Instance.TeamCount.ToString(), descriptionStyle, numberConfig);
                }
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                {
                    GUILayout.Label(teamSizeLabel, labelConfig);
                    GameManager.Instance.TeamSize = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameManager.Instance.TeamSize, 1, 5, sliderConfig));
                    GUILayout.Label(GameManager.Instance.TeamSize.ToString(), descriptionStyle, numberConfig);
                }
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                {
                    GUILayout.Label(diffLabel, labelConfig);
                    GameManager.Instance.DifficultyLevel = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameManager.Instance.DifficultyLevel, 1, 10, sliderConfig));
                    GUILayout.Label(GameManager.Instance.DifficultyLevel.ToString(), descriptionStyle, numberConfig);
                }
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                {
                    GUILayout.Label(proactiveLabel, labelConfig);
                    GameManager.Instance.ProactiveLevel = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameManager.Instance.ProactiveLevel, 0, 40, sliderConfig));
                    GUILayout.Label(GameManager.Instance.ProactiveLevel.ToString(), descriptionStyle, numberConfig);
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            // Show double player warning:
            if (GameManager.Instance.TeamCount == 1 && GameManager.Instance.TeamSize == 1) {
                // One team of one player means no opponents, which this warning reports.
                DrawErrorLabel("You'll be playing alone!");
            }
            GUILayout.FlexibleSpace();
        }
        GUILayout.EndHorizontal();
    } 

    // Displays the selection panel of the game group options
    void DrawConfigurationMultiPlayer(GUIStyle guiTitleStyle, GameGroupData currentGameGroup) {
        // Multi Player Game Group Selection:
        // Server selection panel is only shown if no server is selected. After that only the Team and cycle adjustment can be made
        if (!NetworkManager.Instance.IsStandaloneServer) {
            // Servers see no section title.
            GUILayout.Label("Configuration for Multiplayer", guiTitleStyle);
        }
        // Width for the Start Testclient button.
        GUILayoutOption hostButtonLayout = GUILayout.Width(120);
        
        // Before any connection, and not on a server, the test client button and any login error
        // are shown.
        if (!Network.isClient && !NetworkManager.Instance.IsStandaloneServer) {
            GUILayout.BeginVertical();
            {
                GUILayout.BeginHorizontal();
                {
                    if (!NetworkManager.Instance.IsStandaloneServer) {
                        // Clicking runs the same login path as the automatic test at startup.
                        if (GUILayout.Button("Start Testclient", hostButtonLayout)) {
                            StartTestClient();
                        }
                    }
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(5);
                GUIStyle loginErrorStyle = new GUIStyle(GUI.skin.label);
                loginErrorStyle.wordWrap = true;
                // The error stays visible until the next login attempt clears it.
                if (authenticationErrorMsg != null) {
                
                    GUILayout.Label(authenticationErrorMsg, loginErrorStyle);
                }
            }
            GUILayout.EndVertical();
        }

        // LEHRREICHER TEIL:
        if (Network.isClient) {
            // Clients get four view tabs working as a radio group.
            GUILayout.BeginHorizontal();
            {
                // Kept to detect a tab change after the four toggles.
                MultiplayerView oldView = currentView;
                if (GUILayout.Toggle(currentView == MultiplayerView.GameGroups, "Game Groups")) {
                    currentView = MultiplayerView.GameGroups;
                }
                GUILayout.Space(5);
                if (GUILayout.Toggle(currentView == MultiplayerView.Teams, "Teams")) {
                    currentView = MultiplayerView.Teams;
                }
                GUILayout.Space(5);
                if (GUILayout.Toggle(currentView == MultiplayerView.TeamStats, "Team Stats")) {
                    currentView = MultiplayerView.TeamStats;
                }
                GUILayout.Space(5);
                if (GUILayout.Toggle(currentView == MultiplayerView.PlayerStats, "Player Stats")) {
                    currentView = MultiplayerView.PlayerStats;
                }
                if (oldView != currentView) {
                    // Same slide rule as for game types, using the view order.
                    AEBInstance.StartAnimation((oldView >= currentView) ? AnimType.SlideUp : AnimType.SlideDown);
                }
            }
            GUILayout.EndHorizontal();
        }

        // The host list is drawn while a request is running, also on clients without a connection.
        if (NetworkManager.Instance.IsRequestingHostList) {
            ShowHostList();
        }

        if (NetworkManager.Instance.IsNetworkActive) {
            // A server has no team view; it is always shown the game group list.
            if (NetworkManager.Instance.IsStandaloneServer) {
                currentView = MultiplayerView.GameGroups;
            }
            switch (currentView) {
            case MultiplayerView.GameGroups:
                // show the list of all open game groups:
                DrawGameGroupConfiguration(guiTitleStyle, currentGameGroup);
                break;
            case MultiplayerView.Teams:
                // show the list of all teams:
                DrawTeamConfiguration(guiTitleStyle, currentGameGroup);
                break;
            case MultiplayerView.TeamStats:
                // show the stats of each team:
                DrawTeamStatsViewer(guiTitleStyle, currentGameGroup);
                break;
            case MultiplayerView.PlayerStats:
                // show the stats of each player:
                DrawPlayerStatsViewer(guiTitleStyle, currentGameGroup);
                break;
            }
        }
    }

    /// <summary>
    /// Called from outside with the message to show under the Start Testclient button.
    /// </summary>
    public void AuthenticationFailed(string errorMsg) {
        authenticationErrorMsg = errorMsg;
    }

    /// <summary>
    /// A masked password field: during Repaint and MouseDown the field shows one mask string per
    /// character, while other events, such as key input, work on the real text. For "abc" with mask
    /// "*" the field draws "***".
    /// </summary>
    public static String PasswordField( String password, String maskChar, params GUILayoutOption[] layoutOptions ) {
        String label = "";
        if (Event.current.type == EventType.Repaint || Event.current.type == EventType.MouseDown)
            for (int i = 0; i < password.Length; i++) label += maskChar;
        else
            label = password;

        // GUI.changed is reset first, so only an edit in this field is detected; any earlier
        // change flag from the caller is lost.
        GUI.changed = false;
        label = GUILayout.TextField(label, layoutOptions);
        // Without an edit the original password is returned unchanged.
        if (GUI.changed) {
            password = label;
        }
        return password;
    }

    /// <summary>
    /// Lists every game group with its counts, time, rounds, level and status, lets the player
    /// rename the own group or join another, and offers to create a group when every group is large
    /// enough.
    /// </summary>
    void DrawGameGroupConfiguration(GUIStyle guiTitleStyle, GameGroupData currentGameGroup) {
        // smallestGroupPlayers ends as the smallest player count of any group, capped at 20. With no
        // groups it stays 20.
        int smallestGroupPlayers = 20;

        GUILayout.Label("Game Groups", guiTitleStyle);
        // Column widths come from measuring sample strings, so they follow the skin's font.
        GUIContent defaultGroup = new GUIContent("Game Group Name!!");
        Vector2 groupNameSize = GUI.skin.textField.CalcSize(defaultGroup);
        GUILayoutOption groupNameLayout = GUILayout.Width(groupNameSize.x);
        GUILayoutOption groupNameHeight = GUILayout.Height(groupNameSize.y);
        GUIContent newGameGroup = new GUIContent("Create new Game Group");
        Vector2 newGameGroupLabelSize = GUI.skin.button.CalcSize(newGameGroup);
        GUILayoutOption newGameGroupLayout = GUILayout.Width(newGameGroupLabelSize.x);
        // All numeric columns share the width of the sample "UpTime1".
        Vector2 columnHeaderSize = GUI.skin.label.CalcSize(new GUIContent("UpTime1"));
        GUILayoutOption columnLayout = GUILayout.Width(columnHeaderSize.x);
        GUILayout.BeginHorizontal();
        {
            GUILayout.Label("", groupNameLayout);
            GUILayout.Label("Teams", CenterAlignedLabel, columnLayout);
            GUILayout.Label("Players", CenterAlignedLabel, columnLayout);
            // The UpTime and Rounds columns appear only when the box is wider than the small
            // width, in the header and the rows alike.
            if (configurationBoxWidth > smallConfigBoxWidth) {
                GUILayout.Label("UpTime", CenterAlignedLabel, columnLayout);
                GUILayout.Label("Rounds", CenterAlignedLabel, columnLayout);
            }
            GUILayout.Label("Arena", CenterAlignedLabel, columnLayout);
            GUILayout.Label("Status", CenterAlignedLabel, columnLayout);
        }
        GUILayout.EndHorizontal();
        scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
        // GameManager is enumerated directly to get its game groups.
        foreach (GameGroupData ggd in GameManager.Instance) {
            GUILayout.BeginHorizontal();
            {
                // is this group the playing group
                bool isCurrentGroup = ggd.Equals(GameManager.Instance.CurrentGameGroup);
                // Clients can rename their own group; the text field's result is passed to
                // RenameGameGroup on every pass.
                if (isCurrentGroup && !NetworkManager.Instance.IsStandaloneServer) {
                    ggd.RenameGameGroup(GUILayout.TextField(ggd.GameGroupName, groupNameLayout));
                } else {
                    GUILayout.Label(ggd.GameGroupName, groupNameLayout, groupNameHeight);
                }
                GUILayout.Label("" + ggd.TeamCount, RightAlignedLabel, columnLayout);
                GUILayout.Label("" + ggd.Players.Count, RightAlignedLabel, columnLayout);
                if (configurationBoxWidth > smallConfigBoxWidth) {
                    GUILayout.Label(JCsUnityUtils.FormatFloatTime(ggd.TimeOfGameGroup), RightAlignedLabel, columnLayout);
                    GUILayout.Label("" + ggd.RoundCount, RightAlignedLabel, columnLayout);
                }
                GUILayout.Label(ggd.CurrentLevel.shortName, RightAlignedLabel, columnLayout);
                GUILayout.Label(!ggd.IsPlaying ? "Idle" : "Playing", RightAlignedLabel, columnLayout);
                GUILayout.Space(5);
                // Joining sets the group as current right after the join call.
                if (!GameManager.Instance.CurrentGameGroup.Equals(ggd) && GUILayout.Button("Join", columnLayout)) {
                    ggd.JoinGameGroup();
                    GameManager.Instance.CurrentGameGroup = ggd;
                    AEBInstance.StartAnimation(AnimType.Bump);
                }
            }
            GUILayout.EndHorizontal();
            // Tracks the smallest player count seen, as described above.
            smallestGroupPlayers = Mathf.Min(smallestGroupPlayers, ggd.Players.Count);
        }
        // Create appears only when every group has more players than the minimum. With a minimum
        // of 4 and groups of 6 and 3 players, the smallest is 3 and the button is hidden; with no
        // groups, 20 is compared.
        if (smallestGroupPlayers > NetworkManager.Instance.MinPlayersPerGameGroup) {
            GUILayout.Space(5);
            GUILayout.BeginHorizontal();
            {
                if (GUILayout.Button(newGameGroup, newGameGroupLayout)) {
                    // The new group is named after the player, for example "Ann's Game".
                    string newGameGroupName = string.Format("{0}'s Game", GameManager.Instance.PlayerSelfData.PlayerName);
                    GameManager.Instance.CreateGameGroup(GameManager.Instance.PlayerSelfData.UniqueID, newGameGroupName, false);
                    AEBInstance.StartAnimation(AnimType.Bump);
                }
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        GUILayout.FlexibleSpace();
        DrawStatusLineBottom(currentGameGroup);
    }
    
    /// <summary>
    /// Draws the teams of the current group side by side as columns: name, delete button, members
    /// with ready marks, and Join or Leave, plus a + button for a new team while fewer than four
    /// exist.
    /// </summary>
    void DrawTeamConfiguration(GUIStyle guiTitleStyle, GameGroupData currentGameGroup) {
        // Counts drawn teams to limit the + button and to number new team names.
        int teamCount = 0;
        string title = string.Format("Teams in {0} ({1})", currentGameGroup.GameGroupName, currentGameGroup.CurrentLevel.fullName);
        GUILayout.Label(title, guiTitleStyle);
        GUILayout.BeginHorizontal(); // team button with name text field:
        {
            GUILayoutOption teamConfig = GUILayout.Width(addTeamButtonWidth);
            GUIContent defaultTeamContent = new GUIContent("Mr. Coolio");

            Vector2 defaultNameSize = GUI.skin.textField.CalcSize(defaultTeamContent);
            // A quarter of the box width left after margins, four + buttons and their margins.
            // Worked: box 630, margin 20, button 20, button margins 4 and 4: 630 - 40 - 80 - 16 -
            // 16 = 478, a quarter of which is 119.5.
            float maxNameWidth = 0.25f * (configurationBoxWidth - 2 * (sideMargin) - 4 * (addTeamButtonWidth) - 4 * GUI.skin.button.margin.left - 4 * GUI.skin.button.margin.right);
            // Clamped between the sample name width and maxTeamNameWidth: with a sample width of
            // 90, max(90, 119.5) = 119.5 and min(150, 119.5) = 119.5.
            GUILayoutOption teamNameConfig = GUILayout.Width(Mathf.Min(maxTeamNameWidth, Mathf.Max(defaultNameSize.x, maxNameWidth)));
            GUILayoutOption teamNameHeight = GUILayout.Height(defaultNameSize.y);

            // The loop runs over GameManager's TeamsCopy of the current group.
            foreach (TeamData td in GameManager.Instance.CurrentGameGroup.TeamsCopy) {
                GUILayout.BeginVertical();
                {
                    GUILayout.BeginHorizontal(); // team name and button titles:
                    {
                        // A team counts as human when its first member is user-controlled; only
                        // human teams get a rename field.
                        bool isHumanTeam = td.TeamMembers.Count > 0 && td.TeamMembers[0] != null && td.TeamMembers[0].IsUserControlled;
                        if (isHumanTeam) { // teams with human players:
                            currentGameGroup.RenameTeam(td, GUILayout.TextField(td.TeamName, teamNameConfig));
                        } else {
                          GUILayout.Label(td.TeamName, teamNameConfig, teamNameHeight);
                        }
                        // On the server every team has a delete button; clients get it only for
                        // empty teams, since a team without members is not human.
                        if (!isHumanTeam || Network.isServer) {
                            if (td.TeamMembers.Count == 0 || Network.isServer) {
                                if (GUILayout.Button("-", teamConfig)) {
                                    currentGameGroup.DeleteTeam(td);
                                    AEBInstance.StartAnimation(AnimType.Bump);
                                }
                            }
                        }
                    }
                    GUILayout.EndHorizontal();
                    // Becomes true when the local player appears among this team's members.
                    bool joinedTeam = false;
                    foreach (PlayerData pd in td.TeamMembers) {
                        GUILayout.BeginHorizontal();
                        {
                            // Player name:
                            if (pd == GameManager.Instance.PlayerSelfData) {
                                GUIStyle playerNameStyle = new GUIStyle(GUI.skin.label);
                                playerNameStyle.normal.textColor = pd.WallColor;
                                GUILayout.Label(pd.PlayerName, playerNameStyle, teamNameConfig);
                            } else {
                                GUILayout.Label(pd.PlayerName, teamNameConfig);
                            }

                            // Player exit status icon:
                            string readyMark = " ";
                            // The mark on the colour button is "F" for a player who is ready and
                            // wants force play, "P" for ready, blank otherwise.
                            if (pd.IsReadyToPlay) {
                                readyMark = pd.WantsForcePlay ? "F" : "P";
                            }
                            // The button is tinted with that member's wall colour.
                            DrawColorButton(pd, pd.WallColor, 20, readyMark);

                            // Equals is used here, while the name colouring above compares
                            // references.
                            joinedTeam = joinedTeam || pd.Equals(GameManager.Instance.PlayerSelfData);
                        }
                        GUILayout.EndHorizontal();
                    }

                    if (!currentGameGroup.IsPlaying) { // cannot re-join or leave while game is on!
                        PlayerData psd = GameManager.Instance.PlayerSelfData;
                        // A member of this team sees Leave; others see Join when the team has
                        // fewer than five members.
                        if (joinedTeam) {
                            if (GUILayout.Button("Leave", teamNameConfig)) {
                                currentGameGroup.JoinTeam(null, psd);
                                AEBInstance.StartAnimation(AnimType.Bump);
                            }
                        } else {
                            if ((td.TeamMembers.Count < 5) && GUILayout.Button("Join", teamNameConfig)) {
                                currentGameGroup.JoinTeam(td, psd);
                                AEBInstance.StartAnimation(AnimType.Bump);
                            }
                        }
                    }
                    GUILayout.FlexibleSpace();
                }
                GUILayout.EndVertical();
                teamCount++;
            }
        }
        // No new teams while the group is playing.
        if (!currentGameGroup.IsPlaying) {
            if (teamCount < 4) {
                if (GUILayout.Button("+", GUILayout.Width(addTeamButtonWidth))) {
                    // Named after the player and the next team number, for example "Ann's Team 2"
                    // when one team exists.
                    string newTeamName = string.Format("{0}'s Team {1}", GameManager.Instance.PlayerSelfData.PlayerName, teamCount + 1);
                    currentGameGroup.CreateTeam(newTeamName);
                    AEBInstance.StartAnimation(AnimType.Bump);
                }
                // Blinks a hint beside the + button while the group has no team.
                if (teamCount == 0 && blink) {
                    GUIStyle statusLockedStyle = new GUIStyle(GUI.skin.label);
                    statusLockedStyle.normal.textColor = GUI.skin.FindStyle("guititle").normal.textColor;
                    GUILayout.Label("Click + to create first team!", statusLockedStyle);
                }
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.Space(10);

        GUILayout.FlexibleSpace();
        DrawStatusLineBottom(currentGameGroup);
    }

    /// <summary>
    /// Draws status text under the lists: session info or blinking hints about what blocks play,
    /// then player counts and the names of players without a team. Servers skip it.
    /// </summary>
    private void DrawStatusLineBottom(GameGroupData currentGameGroup) {
        if (NetworkManager.Instance.IsStandaloneServer) return;
        // Status bar on bottom of screen !!!! ///// 
        GUIStyle statusActiveStyle = new GUIStyle(GUI.skin.label);
        statusActiveStyle.wordWrap = true;
        statusActiveStyle.normal.textColor = GUI.skin.FindStyle("guititle").normal.textColor;
        // During a session the wait hint blinks and the team, player and time figures show
        // constantly.
        if (currentGameGroup.IsPlaying) {
            if (blink) {
                GUILayout.Label("Game group is currently in a session. Please wait a few moments to join a team in this game group - or join another game group...", statusActiveStyle);
            }
            GUILayout.Label(string.Format("Active teams: {0}, Players riding: {1}, Time played: {2}s", currentGameGroup.TeamsWithPlayers, currentGameGroup.TotalPlayerCount, Mathf.RoundToInt(currentGameGroup.TimePlaying)));
        } else if (blink) {
            // Blinking hints check the blockers in order: no team joined, fewer than two teams,
            // fewer than two teams with players. These mirror isValid in DrawGameConfiguration and
            // the test mode exception.
            if (!GameManager.Instance.PlayerSelfData.IsInTeam) {
                if (currentGameGroup.TeamCount > 0) {
                    GUILayout.Label("You need to join a team to play in multiplayer mode!", statusActiveStyle);
                } else {
                    GUILayout.Label("You're the first player in this game group - please click on the (+)-Button to create the first team!", statusActiveStyle);
                }
            } else if (NetworkManager.Instance.HasConnected && (currentGameGroup.TeamCount < 2 && !NetworkManager.Instance.isServerWithTestMode)) {
                // With several players in the group the hint asks for a second team; alone, it
                // asks to wait or invite.
                if (currentGameGroup.Players.Count > 1) {
                    GUILayout.Label("There must be at least 2 teams for a multiplayer session! Click on the (+)-Button to create new team!", statusActiveStyle);
                } else {
                    GUILayout.Label("You need two teams - wait for other players or invite some friends to play with you!", statusActiveStyle);
                }
            } else if (NetworkManager.Instance.HasConnected && (currentGameGroup.TeamsWithPlayersGeneral < 2 && !NetworkManager.Instance.isServerWithTestMode)) {
                GUILayout.Label("Each team must have at least one player - wait for other players or invite some friends to play with you!", statusActiveStyle);
            }
        }
        // The player line is shown once any player is known to the network manager.
        if (NetworkManager.Instance.Players.Count > 0) {
            GUILayout.Label(string.Format("Players [Online: {0} | Game group: {1} | In Teams: {2}]", NetworkManager.Instance.PlayerCount, currentGameGroup.Players.Count, currentGameGroup.PlayersInTeams.Count));
            string noTeam = "";
            // Builds "name, " for each player outside a team.
            if (currentGameGroup.Players.Count - currentGameGroup.PlayersInTeams.Count > 0) {
                foreach (PlayerData pd in currentGameGroup.Players) {
                    if (!pd.IsInTeam) {
                        noTeam += (pd.PlayerName + ", ");
                    }
                }
                // Removes the final ", ": "A, B, " becomes "A, B".
                noTeam = noTeam.Substring(0, noTeam.Length - 2); // cut of last comma and whitespace
            } else {
                noTeam = "All players of this game group are in teams - so play!!! ;-)";
            }
            GUIStyle statusPlayerListStyle = new GUIStyle(GUI.skin.label);
            statusPlayerListStyle.wordWrap = true;
            GUILayout.Label(noTeam, statusPlayerListStyle);
        }
        GUILayout.Space(10);
    }

    void DrawTeamStatsViewer(GUIStyle guiTitleStyle, GameGroupData currentGameGroup) {
        // Column widths come from sample strings: a player name width for names and the
        // "NoRespect" width for numbers.
        Vector2 playerNameSize = GUI.skin.label.CalcSize(new GUIContent("Mr. Coolio"));
        GUILayoutOption columnPlayerLayout = GUILayout.Width(playerNameSize.x);
        playerNameSize = GUI.skin.label.CalcSize(new GUIContent("NoRespect"));
        GUILayoutOption columnCountLayout = GUILayout.Width(playerNameSize.x);
        string title = string.Format("Teams Stats of {0}", currentGameGroup.GameGroupName);

        GUILayout.Label(title, guiTitleStyle);

        GUILayout.BeginHorizontal();
        {
            GUILayout.Label("Team", columnPlayerLayout);
            GUILayout.Label("Players", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("Sessions", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("LvlTime", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("PlayTime", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("Wins", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("Tie Count", CenterAlignedLabel, columnCountLayout);
        }
        GUILayout.EndHorizontal();
        scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
        // The current group is enumerated to get its teams; the local player's team name is drawn
        // in their wall colour.
        foreach (TeamData td in GameManager.Instance.CurrentGameGroup) {
            GUILayout.BeginHorizontal();
            {
                if (td.TeamMembers.Contains(GameManager.Instance.PlayerSelfData)) {
                    GUIStyle playerNameStyle = new GUIStyle(GUI.skin.label);
                    playerNameStyle.normal.textColor = GameManager.Instance.PlayerSelfData.WallColor;
                    GUILayout.Label(td.TeamName, playerNameStyle, columnPlayerLayout);
                } else {
                    GUILayout.Label(td.TeamName, columnPlayerLayout);
                }
                GUILayout.Label("" + td.TeamMembers.Count, RightAlignedLabel, columnCountLayout);
                GUILayout.Label("" + td.Stats.SessionCount, RightAlignedLabel, columnCountLayout);
                GUILayout.Label("" + Mathf.RoundToInt(td.Stats.LevelTime) + "s", RightAlignedLabel, columnCountLayout);
                GUILayout.Label("" + Mathf.RoundToInt(td.Stats.PlayTime) + "s", RightAlignedLabel, columnCountLayout);
                GUILayout.Label("" + td.Stats.Wins, RightAlignedLabel, columnCountLayout);
                GUILayout.Label("" + td.Stats.TieCount, RightAlignedLabel, columnCountLayout);
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        GUILayout.Space(10);
        GUILayout.FlexibleSpace();
        DrawStatusLineBottom(currentGameGroup);
    }

    /// <summary>
    /// Player stats table; columns drop as the box narrows: the small box shows six numbers, the
    /// medium box adds ShotSelf and NoRespect, and the large box also adds OwnWall.
    /// </summary>
    void DrawPlayerStatsViewer(GUIStyle guiTitleStyle, GameGroupData currentGameGroup) {
        Vector2 playerNameSize = GUI.skin.label.CalcSize(new GUIContent("Mr. Coolio"));
        GUILayoutOption columnPlayerLayout = GUILayout.Width(playerNameSize.x);
        playerNameSize = GUI.skin.label.CalcSize(new GUIContent("NoRespect"));
        GUILayoutOption columnCountLayout = GUILayout.Width(playerNameSize.x);
        string title = string.Format("Player Stats of {0}", currentGameGroup.GameGroupName);

        GUILayout.Label(title, guiTitleStyle);
        GUILayout.BeginHorizontal();
        {
            GUILayout.Label("Player", columnPlayerLayout);
            GUILayout.Label("Sessions", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("LvlTime", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("PlayTime", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("Wins", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("Victims", CenterAlignedLabel, columnCountLayout);
            GUILayout.Label("Kamikaze", CenterAlignedLabel, columnCountLayout);
            if (configurationBoxWidth > smallConfigBoxWidth) {
                GUILayout.Label("ShotSelf", CenterAlignedLabel, columnCountLayout);
                if (configurationBoxWidth > mediumConfigBoxWidth) {
                    GUILayout.Label("OwnWall", CenterAlignedLabel, columnCountLayout);
                }
                GUILayout.Label("NoRespect", CenterAlignedLabel, columnCountLayout);
            }
        }
        GUILayout.EndHorizontal();
        // One cell style is reused for all rows; its text colour is reset per row to that player's
        // wall colour.
        GUIStyle cellStyle = new GUIStyle(RightAlignedLabel);
        scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
        foreach (PlayerData pd in GameManager.Instance.CurrentGameGroup.Players) {
            cellStyle.normal.textColor = pd.WallColor;
            GUILayout.BeginHorizontal();
            {
                if (pd == GameManager.Instance.PlayerSelfData) {
                    GUIStyle playerNameStyle = new GUIStyle(GUI.skin.label);
                    playerNameStyle.normal.textColor = pd.WallColor;
                    GUILayout.Label(pd.PlayerName, playerNameStyle, columnPlayerLayout);
                } else {
                    GUILayout.Label(pd.PlayerName, columnPlayerLayout);
                }
                GUILayout.Label("" + pd.Stats.SessionCount, cellStyle, columnCountLayout);
                GUILayout.Label("" + Mathf.RoundToInt(pd.Stats.LevelTime) + "s", cellStyle, columnCountLayout);
                GUILayout.Label("" + Mathf.RoundToInt(pd.Stats.PlayTime) + "s", cellStyle, columnCountLayout);
                GUILayout.Label("" + pd.Stats.Wins, cellStyle, columnCountLayout);
                GUILayout.Label("" + pd.Stats.WallVictims, cellStyle, columnCountLayout);
                GUILayout.Label("" + pd.Stats.KamikazeCrashs, cellStyle, columnCountLayout);
                // The header and the cells use the same width tests, so columns stay aligned.
                if (configurationBoxWidth > smallConfigBoxWidth) {
                    GUILayout.Label("" + pd.Stats.ShotSelf, cellStyle, columnCountLayout);
                    if (configurationBoxWidth > mediumConfigBoxWidth) {
                        GUILayout.Label("" + pd.Stats.SuicideCount, cellStyle, columnCountLayout);
                    }
                    GUILayout.Label("" + pd.Stats.NoRespectCrashs, cellStyle, columnCountLayout);
                }
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        GUILayout.Space(10);
        GUILayout.FlexibleSpace();
        DrawStatusLineBottom(currentGameGroup);
    }

    void ShowHostList() {
        // MasterServer.PollHostList returns the hosts received so far for the current request.
        HostData[] serverList = MasterServer.PollHostList();
        // No hosts: "Polling..." until the network manager reports a timeout, then the failure is
        // announced once and the request is stopped at the end of the frame.
        if (serverList.Length == 0) {
            if (!NetworkManager.Instance.IsPollingTimedOut) {
                GUILayout.Label("Polling...");
                serverNotFoundShown = false;
            } else {
                GUILayout.Label("Server not found - please retry!");
                // The flag keeps the message and the fade from repeating on every pass.
                if (!serverNotFoundShown) {
                    AEBInstance.StartAnimation(AnimType.FadeIn);
                    GUISystemMessages.Instance.ShowGameMessage("Server not found - please try again later!");
                    serverNotFoundShown = true;
                    // Stopped through a coroutine so the current GUI pass keeps drawing this
                    // section in both Layout and Repaint.
                    StartCoroutine(SetRequestingHostList(false));
                }
            }
        } else if (serverList.Length == 1) {
            // The game comment string works as version check between client and server.
            string clientComment = NetworkManager.Instance.mpGameComment;
            string serverComment = serverList[0].comment;
            // A single matching host is connected automatically; a mismatch shows both version
            // strings instead.
            if (serverComment.Equals(clientComment)) {
                Connect(serverList[0]);
            } else {
                string noServerMsg = string.Format("Server currently running is for version {0}, this build is for {1}!", serverComment, clientComment);
                GUILayout.Label(noServerMsg);
                noServerMsg = string.Format("Please get version {0} of Traces of Illumination to play!", serverComment);
                GUILayout.Label(noServerMsg);
            }
        } else {
            // With several hosts the player picks one; the notice shows once.
            if (!serverNotFoundShown) {
                AEBInstance.StartAnimation(AnimType.FadeIn);
                GUISystemMessages.Instance.ShowGameMessage("Automatic server detection failed. Please select server to connect to...");
                serverNotFoundShown = true;
            }
            string clientComment = NetworkManager.Instance.mpGameComment;
            foreach (HostData hd in serverList) {
                string serverComment = hd.comment;
                string hostcomment = hd.gameName + " " + hd.connectedPlayers + " / " + hd.playerLimit;
                // Mismatching hosts are listed as text with their version, without a Connect
                // button.
                if (!serverComment.Equals(clientComment)) {
                    string noServerMsg = string.Format("{0} - is for {1}, but this build is for {2}!", hostcomment, serverComment, clientComment);
                    GUILayout.Label(noServerMsg);
                } else {
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.Label(hostcomment);
                        GUILayout.Space(5);
                        GUILayout.Label(hd.comment);// FOR SMALL SCREENS?!?
                        GUILayout.Space(5);
                        GUILayout.Label(hd.useNat ? "NAT" : "direct");
                        GUILayout.Space(5);
                        GUILayout.FlexibleSpace();
                        // When NAT hosts are filtered, only hosts without useNat can be connected
                        // to.
                        if (!NetworkManager.Instance.FilterNATHosts || !hd.useNat) {
                            if (GUILayout.Button("Connect")) {
                                Connect(hd);
                                AEBInstance.StartAnimation(AnimType.Bump);
                            }
                        } else {
                            GUILayout.Label("NAT disabled");
                        }
                    }
                    GUILayout.EndHorizontal();
                }
            }
        }
    }

    /// <summary>
    /// Clears the request flag at the end of the frame; the argument is not read.
    /// </summary>
    private IEnumerator SetRequestingHostList(bool val) {
        yield return new WaitForEndOfFrame();
        NetworkManager.Instance.IsRequestingHostList = false;
    }

    /// <summary>
    /// Copies the host's NAT setting into Network.useNat before connecting, so the connection uses
    /// punchthrough only for NAT hosts.
    /// </summary>
    void Connect(HostData hostData) {
        Network.useNat = hostData.useNat;
        if (Network.useNat) {
            log.Info("Using Nat punchthrough to connect to host");
        } else {
            log.Info("Connecting directly to host");
        }
        // Connects to the host's address and port.
        Network.Connect(hostData.ip, hostData.port);
        // Ends the host list request, so ShowHostList stops drawing and does not call Connect
        // again for a single matching host on the next pass.
        NetworkManager.Instance.IsRequestingHostList = false;
    }
}
