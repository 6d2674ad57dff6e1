using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's scenes, built in code with only the objects, components and field values the
/// scripts read; art, sound and voices are blank placeholders. Tests reuse these builders:
/// <see cref="Setup"/> (as the runner does), then Engine.LoadScene(Scenes.BootScene), or
/// Scenes.StartupScene to skip the loader.
/// </summary>
public static class Scenes
{
    public const string BootScene = "Boot";
    public const string StartupScene = "AStartup";
    /// <summary>Test play (GameManager.isTestPlay): the startup scene's managers and level 1 in one scene, as when a level is started directly.</summary>
    public const string TestPlayScene = "TestPlay";
    public static readonly string[] LoaderScenes = { "Startup_01", "Startup_02", "Startup_03", "Startup_04", "Startup_05" };

    /// <summary>Layer table (index = layer); the custom layers the scripts name start at 8.</summary>
    public static readonly string[] LayerNames = {
        "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "",
        "Vehicles", "VehicleWalls", "PowerUps", "PlaneTransitions", "MapInvisible"
    };
    public const int LayerDefault = 0, LayerVehicles = 8, LayerVehicleWalls = 9, LayerPowerUps = 10, LayerPlaneTransitions = 11, LayerMapInvisible = 12;

    /// <summary>The arenas the game groups offer: the single-player three (also the practice and multiplayer levels).</summary>
    public static LevelData[] Levels;
    /// <summary>The tutorial's three levels: Newbie, Amateur, Pro.</summary>
    public static LevelData[] TutorialLevels;

    /// <summary>Half the side of the square arena floor (arena goes from -ArenaHalfSize to +ArenaHalfSize on x and z).</summary>
    public const float ArenaHalfSize = 200f;
    /// <summary>Height of a cycle's root above the floor (the floor's top is y = 0).</summary>
    public const float RideHeight = 0.05f;

    static Settings settings;

    /// <summary>
    /// What the runner does before it loads the first scene: resets the engine, seeds Random,
    /// starts the stand-in servers the settings name and registers the scenes. Tests call it, then
    /// Engine.LoadScene(BootScene, StartupScene or TestPlayScene).
    /// </summary>
    public static void Setup(Settings s)
    {
        Engine.Reset();
        UnityEngine.Random.seed = s.Seed;
        Servers.Start(s);
        RegisterAll(s);
    }

    /// <summary>
    /// Sets the layer table, makes the level data and registers every scene with the engine.
    /// </summary>
    public static void RegisterAll(Settings s)
    {
        settings = s ?? new Settings();
        LayerMask.SetLayerNames(LayerNames);

        Levels = new LevelData[] {
            Level(0, "Level 1", "Level 1: The Grid", "Level_01_TheGrid"),
            Level(1, "Level 2", "Level 2: Purple Sunshine", "Level_02_PurpleSunshine"),
            Level(2, "Level 3", "Level 3: The Water Arena", "Level_03_WaterArena")
        };
        TutorialLevels = new LevelData[] {
            Level(10, "Newbie", "Tutorial Part 1: Newbie", "Tutorial_01_Newbie"),
            Level(11, "Amateur", "Tutorial Part 2: Amateur", "Tutorial_02_Amateur"),
            Level(12, "Pro", "Tutorial Part 3: Pro", "Tutorial_03_Pro")
        };

        Engine.RegisterScene(BootScene, BuildBoot);
        foreach (string name in LoaderScenes) {
            Engine.RegisterScene(name, BuildEmpty);
        }
        Engine.RegisterScene(StartupScene, BuildStartup);
        Engine.RegisterScene(TestPlayScene, BuildTestPlay);
        foreach (LevelData level in Levels) {
            LevelData l = level;
            Engine.RegisterScene(l.fileName, delegate { BuildArena(l, false); });
        }
        foreach (LevelData level in TutorialLevels) {
            LevelData l = level;
            Engine.RegisterScene(l.fileName, delegate { BuildArena(l, true); });
        }
    }

    static LevelData Level(int id, string shortName, string fullName, string fileName)
    {
        LevelData l = new LevelData();
        l.levelID = id;
        l.shortName = shortName;
        l.fullName = fullName;
        l.fileName = fileName;
        l.notQualifiedMsg = string.Format("Win the level before {0} to qualify for it.", shortName);
        l.notAvailableMsg = string.Format("{0} is not available, yet...", shortName);
        return l;
    }

    // ------------------------------------------------------------------ boot

    public static void BuildEmpty()
    {
    }

    /// <summary>The boot loader: JCsLevelLoader steps through the five Startup_0N scenes, then loads AStartup.</summary>
    public static void BuildBoot()
    {
        GameObject go = new GameObject("LevelLoader");
        JCsLevelLoader loader = Add<JCsLevelLoader>(go);
        loader.mySkin = Skin();
        loader.levelWhenCompleted = StartupScene;
        loader.showProgress = true;
        loader.myDepth = 0;
        SetBoxAnimation(loader, go.transform);
        loader.fadeInTime = 0.3f;
        loader.fadeOutTime = 0.3f;
    }

    // ------------------------------------------------------------------ startup scene

    /// <summary>
    /// The startup scene: network, game and menu managers (they survive level loads), the menu's
    /// cycle previews, the vehicle prefabs and the play session of the settings.
    /// </summary>
    public static void BuildStartup()
    {
        GUISkin skin = Skin();

        // menu camera: the model viewer turns it around the cycle previews
        GameObject viewer = new GameObject("ModelViewer");
        viewer.transform.position = new Vector3(0, 1, 0);
        GameObject upDown = Child("ViewerUpDown", viewer.transform, Vector3.zero, new Vector3(15, 0, 0));
        Camera mainCam = NewCamera("Main Camera", upDown.transform, new Vector3(0, 0, -12), Vector3.zero);
        Add<ExplosionCamera>(mainCam.gameObject);
        JCsModelViewer modelViewer = Add<JCsModelViewer>(viewer);
        modelViewer.cameraLeftRight = viewer.transform;
        modelViewer.cameraUpDown = upDown.transform;

        // network manager
        GameObject nmGo = new GameObject("NetworkManager");
        View(nmGo);
        NetworkManager networkManager = Add<NetworkManager>(nmGo);
        networkManager.introCamera = mainCam.gameObject;

        // game manager with its network access and the game-group prefab
        GameObject gmGo = new GameObject("GameManager");
        View(gmGo);
        GameManager gameManager = Add<GameManager>(gmGo);
        GameObject gmAccess = Child("GameManager_NetworkAccess", gmGo.transform, Vector3.zero, Vector3.zero);
        View(gmAccess);
        gameManager.networkAccess = Add<JCsNetwork>(gmAccess);
        gameManager.gameGroupPrefab = GameGroupPrefab();
        gameManager.startupLevel = StartupScene;
        gameManager.startPlaySession = settings.PlaySession;
        gameManager.playSessionID = settings.PlaySessionID;
        gameManager.isTestPlay = settings.TestPlay;

        // sound
        GameObject smGo = new GameObject("SoundManager");
        SoundManager soundManager = Add<SoundManager>(smGo);
        soundManager.lobbyLoop = Sound("LobbyLoop", smGo.transform, 60f, true);
        soundManager.lobbyLoopWhilePlaying = Sound("LobbyLoopWhilePlaying", smGo.transform, 60f, true);
        soundManager.userLoggedIn = Sound("UserLoggedIn", smGo.transform, 1f, false);
        soundManager.userLoggedOut = Sound("UserLoggedOut", smGo.transform, 1f, false);
        soundManager.chatPrivateMsgArrived = Sound("ChatPrivateMsg", smGo.transform, 0.5f, false);
        soundManager.chatGlobalMsgArrived = Sound("ChatGlobalMsg", smGo.transform, 0.5f, false);
        soundManager.chatTeamMsgArrived = Sound("ChatTeamMsg", smGo.transform, 0.5f, false);
        soundManager.chatGameGroupMsgArrived = Sound("ChatGameGroupMsg", smGo.transform, 0.5f, false);
        soundManager.chatSystemMsgArrived = Sound("ChatSystemMsg", smGo.transform, 0.5f, false);
        soundManager.audioSources = new AudioSource[] { soundManager.lobbyLoop, soundManager.lobbyLoopWhilePlaying };

        GameObject mmGo = new GameObject("MusicManager");
        MusicManager musicManager = Add<MusicManager>(mmGo);
        musicManager.tracks = new AudioSource[] {
            Sound("Track_01", mmGo.transform, 180f, true),
            Sound("Track_02", mmGo.transform, 200f, true)
        };
        musicManager.beatsPerMinute = 120f;
        musicManager.beatsPerBar = 4;

        Add<QualityManager>(new GameObject("QualityManager"));

        GameObject chatGo = new GameObject("GUIChatManager");
        GUIChatManager chat = Add<GUIChatManager>(chatGo);
        chat.myDepth = 1;
        View(chatGo);

        Add<GUISystemMessages>(new GameObject("GUISystemMessages")).myDepth = 0;
        Add<GUIPerformance>(new GameObject("GUIPerformance"));

        GameObject webGo = new GameObject("WebAccess");
        WebAccess webAccess = Add<WebAccess>(webGo);
        webAccess.baseURL = settings.WebServiceURL;

        // the menu
        GameObject menuGo = new GameObject("GUIMainConfig");
        View(menuGo);
        GUIMainConfig menu = Add<GUIMainConfig>(menuGo);
        menu.mySkin = skin;
        menu.myDepth = 5;
        menu.GUIChatManager = chat;
        menu.cycleSpawnSound = Sound("CycleSpawnSound", menuGo.transform, 1.5f, false);
        SetBoxAnimation(menu, menuGo.transform);
        networkManager.GUIMainConfiguration = menu;

        // vehicle prefabs: one per vehicle type, indexed by the type's value (specials by -1 - value)
        BuildVehiclePrefabs(out menu.playerPrefabs, out menu.playerPrefabsSpecial);

        // cycle previews: the named models PlayerModels finds, and the prefab to rebuild them after a level load
        menu.cyclePreviews = CyclePreviews(false);
        menu.cyclePreviewsPrefab = CyclePreviews(true).transform;

        GameObject spGo = new GameObject("SinglePlayerStateManager");
        SinglePlayerStateManager singlePlayer = Add<SinglePlayerStateManager>(spGo);
        singlePlayer.levels = (LevelData[])Levels.Clone();

        GameObject tutGo = new GameObject("TutorialStateManager");
        TutorialStateManager tutorial = Add<TutorialStateManager>(tutGo);
        SetBoxAnimation(tutorial, tutGo.transform);
        tutorial.powerUpPrefab = PowerUpPrefab();

        GameObject psmGo = new GameObject("PlaySessionManager");
        PlaySessionManager playSessions = Add<PlaySessionManager>(psmGo);
        playSessions.playSessionGameGroups = new PlaySessionGameGroup[] { DemoPlaySession(psmGo.transform) };
    }

    /// <summary>
    /// Test play starts inside a level: the startup scene's objects plus the arena of level 1;
    /// GameManager.StartPlayTest then makes a group in test-play mode and initializes the level.
    /// </summary>
    public static void BuildTestPlay()
    {
        BuildStartup();
        BuildArena(Levels[0], false);
    }

    /// <summary>
    /// Game-group prefab: GameGroupData with its NetworkView; its JCsNetwork and its TimeManager on
    /// child objects, each with its own NetworkView (RPCCreateGameGroup gives the three views their IDs).
    /// </summary>
    public static Transform GameGroupPrefab()
    {
        GameObject root = Engine.CreateAsset("GameGroup");
        View(root);
        GameGroupData group = Add<GameGroupData>(root);

        GameObject access = Child("NetworkAccess", root.transform, Vector3.zero, Vector3.zero);
        View(access);
        JCsNetwork network = Add<JCsNetwork>(access);
        network.gameGroup = group;

        GameObject time = Child("TimeManager", root.transform, Vector3.zero, Vector3.zero);
        View(time);
        TimeManager timeManager = Add<TimeManager>(time);
        timeManager.gameGroup = group;

        group.networkAccess = network;
        group.timeManager = timeManager;
        group.levels = (LevelData[])Levels.Clone();
        group.tutorialLevels = (LevelData[])TutorialLevels.Clone();
        return root.transform;
    }

    /// <summary>The preview models the menu shows (scene object "CyclePreviews", or its prefab).</summary>
    static GameObject CyclePreviews(bool asAsset)
    {
        GameObject root = asAsset ? Engine.CreateAsset("CyclePreviews") : new GameObject("CyclePreviews");
        string[] names = {
            "SimpleCycle_01", "SimpleCycle_02", "SimpleCycle_03", "Tracer_04_Airborne", "Tracer_05_Jumpmastarr",
            "Tracer_06_Airmaster", "Tracer_07_TilTair", "Tracer_08_MissiLair", "SimpleCycle_Scott"
        };
        foreach (string name in names) {
            GameObject model = Child(name, root.transform, Vector3.zero, new Vector3(0, 30, 0));
            Add<MeshRenderer>(model).material = new Material(Shader.Find("Diffuse"));
            Add<PlayerMaterialColor>(model);
        }
        // the reflective floor under the previews
        GameObject floor = Child("PreviewFloor", root.transform, new Vector3(0, -0.1f, 0), Vector3.zero);
        Add<MeshRenderer>(floor).sharedMaterials = new Material[] { new Material(Shader.Find("Reflective/Diffuse")) };
        ReflectiveCubeMap cube = Add<ReflectiveCubeMap>(floor);
        cube.mirrorObject = floor.transform;
        cube.reflectiveMaterialIndex = 0;
        return root;
    }

    // ------------------------------------------------------------------ prefabs of the cycles

    /// <summary>
    /// One cycle prefab per PlayerData.VehicleType value; non-negative values index the standard
    /// array, negative ones the special array at -1 - value.
    /// </summary>
    public static void BuildVehiclePrefabs(out Transform[] standard, out Transform[] special)
    {
        Transform wall = WallPrefab();
        Transform joint = WallJointPrefab();
        Transform projectile = ProjectilePrefab();
        Transform explosion = ExplosionPrefab("CycleExplosion", 3f);

        int maxIndex = -1, maxSpecial = -1;
        foreach (PlayerData.VehicleType type in Enum.GetValues(typeof(PlayerData.VehicleType))) {
            int v = (int)type;
            if (v >= 0) maxIndex = Math.Max(maxIndex, v); else maxSpecial = Math.Max(maxSpecial, -1 - v);
        }
        standard = new Transform[maxIndex + 1];
        special = new Transform[maxSpecial + 1];
        foreach (PlayerData.VehicleType type in Enum.GetValues(typeof(PlayerData.VehicleType))) {
            int v = (int)type;
            Transform cycle = CyclePrefab(type, wall, joint, projectile, explosion);
            if (v >= 0) standard[v] = cycle; else special[-1 - v] = cycle;
        }
    }

    /// <summary>
    /// A cycle: MoveCycleDigitally (off until the engine starts), CycleParameters, PowerUpHandler,
    /// CycleCollisions, CycleAI, trigger box, kinematic rigidbody, engine sound, reference object
    /// behind it (the wall starts there), camera reference, models, turn indicator.
    /// </summary>
    public static Transform CyclePrefab(PlayerData.VehicleType type, Transform wall, Transform joint, Transform projectile, Transform explosion)
    {
        GameObject root = Engine.CreateAsset("Cycle_" + type);
        root.layer = LayerVehicles;
        View(root);
        BoxCollider box = Add<BoxCollider>(root);
        box.isTrigger = true;
        // shorter than the reference distance and than the turn's jump (width - 0.05) plus half a
        // wall, so neither the growing wall nor the wall before a turn touches the cycle
        box.center = new Vector3(0, 0.6f, 0);
        box.size = new Vector3(1f, 0.8f, 1.6f);
        Rigidbody body = Add<Rigidbody>(root);
        body.isKinematic = true;
        AudioSource engine = Add<AudioSource>(root);
        engine.clip = Clip("Engine", 2f);
        engine.loop = true;
        engine.playOnAwake = false;

        MoveCycleDigitally move = Add<MoveCycleDigitally>(root);
        move.enabled = false;
        CycleParameters parameters = Add<CycleParameters>(root);
        PowerUpHandler handler = Add<PowerUpHandler>(root);
        CycleCollisions collisions = Add<CycleCollisions>(root);
        CycleAI ai = Add<CycleAI>(root);

        GameObject reference = Child("Reference", root.transform, new Vector3(0, 0, -1.5f), Vector3.zero);
        Sound(reference, "TurnSound", 0.3f, false);
        GameObject cameraReference = Child("CameraReference", root.transform, new Vector3(0, 1f, 0), Vector3.zero);
        GameObject modelHi = Model("ModelHi", root.transform, new Vector3(0, 0.4f, 0));
        Add<PlayerMaterialColor>(modelHi);
        GameObject modelLo = Model("ModelLo", root.transform, new Vector3(0, 0.4f, 0));
        Add<PlayerMaterialColor>(modelLo);
        GameObject indicator = Model("TurnIndicator", root.transform, new Vector3(0, 0, 3f));
        GameObject transition = Model("WallTransition", root.transform, new Vector3(0, 0.25f, -1.4f));
        transition.active = false;
        GameObject label = Model("PlayerName", root.transform, new Vector3(0, 2f, 0));
        Add<PlayerNameUpdate>(label).cycleParameters = parameters;

        move.referenceObject = reference.transform;
        move.wallObject = wall;
        move.wallJointObject = joint;
        move.turnIndicator = indicator.transform;
        move.powerUpHandler = handler;
        move.cycleCollisions = collisions;
        move.spawnSound = Sound("SpawnSound", root.transform, 1.5f, false);

        parameters.cameraReference = cameraReference.transform;
        parameters.cycleModelHi = modelHi;
        parameters.cycleModelLo = modelLo;
        parameters.moveCycleDigitally = move;
        parameters.wallTransition = transition.transform;
        parameters.saviorParticles = Particles("SaviorParticles", root.transform);

        handler.moveCycleDigitally = move;
        handler.cycleParameters = parameters;
        handler.projectile = projectile;
        handler.jumpTrail = Particles("JumpTrail", root.transform);
        handler.jumpSound = Sound("JumpSound", root.transform, 1f, false);
        handler.smokeSound = Sound("SmokeSound", root.transform, 2f, true);
        handler.smokeGenerator = Particles("Smoke", root.transform);

        collisions.explosion = explosion;

        ConfigureAI(ai, root.transform);

        // what the vehicle names promise
        switch (type.ToString()) {
            case "AirTurnCycle":
                handler.blockTurnsWhileJumping = false;
                break;
            case "Airborne":
                handler.jumpManually = true;
                break;
            case "JumpmaStarr":
                handler.allowJumpsWhileJumping = true;
                break;
            case "Airmaster":
                handler.jumpManually = true;
                handler.blockTurnsWhileJumping = false;
                break;
            case "TilTair":
                handler.blockTiltTurns = false;
                break;
        }
        return root.transform;
    }

    static void ConfigureAI(CycleAI ai, Transform cycle)
    {
        // the point in front of the cycle where the AI's shots start
        ai.refPointFront2Medium = Child("RefPointFront2Medium", cycle, new Vector3(0, 0.5f, 2f), Vector3.zero).transform;
    }

    /// <summary>Trace wall: grows along its z scale; the collider is a trigger; the drawn child carries the colour.</summary>
    public static Transform WallPrefab()
    {
        GameObject root = Engine.CreateAsset("LightWall");
        root.layer = LayerVehicleWalls;
        View(root);
        BoxCollider box = Add<BoxCollider>(root);
        box.isTrigger = true;
        box.center = new Vector3(0, 0.75f, 0);
        box.size = new Vector3(0.2f, 1.5f, 1f);
        // no length yet: MoveCycleDigitally grows it along z
        root.transform.localScale = new Vector3(1, 1, 0);
        WallTimer timer = Add<WallTimer>(root);
        RootGODelegator delegator = Add<RootGODelegator>(root);
        GameObject model = Model("WallModel", root.transform, new Vector3(0, 0.75f, 0));
        model.layer = LayerVehicleWalls;
        delegator.colorRenderer = model.renderer;
        GameObject glow = Model("WallGlow", root.transform, new Vector3(0, 1.5f, 0));
        glow.layer = LayerVehicleWalls;
        Add<SyncWallColor>(glow).parentWall = model.transform;
        return root.transform;
    }

    /// <summary>Wall joint at a turn: drawn only, without a collider (it sits where the cycle turns).</summary>
    public static Transform WallJointPrefab()
    {
        GameObject root = Engine.CreateAsset("LightWallJoint");
        root.layer = LayerVehicleWalls;
        View(root);
        Add<WallTimer>(root);
        RootGODelegator delegator = Add<RootGODelegator>(root);
        GameObject model = Model("JointModel", root.transform, new Vector3(0, 0.75f, 0));
        model.layer = LayerVehicleWalls;
        delegator.colorRenderer = model.renderer;
        return root.transform;
    }

    public static Transform ProjectilePrefab()
    {
        GameObject root = Engine.CreateAsset("Projectile");
        View(root);
        SphereCollider sphere = Add<SphereCollider>(root);
        sphere.isTrigger = true;
        sphere.radius = 0.5f;
        Rigidbody body = Add<Rigidbody>(root);
        body.isKinematic = true;
        Projectile p = Add<Projectile>(root);
        p.myParticleEmitter = Particles("ProjectileParticles", root.transform);
        p.lightSource = NewLight("ProjectileLight", root.transform);
        p.soundBounce = Sound("Bounce", root.transform, 0.5f, false);
        p.soundExplosionNormal = Sound("ExplosionNormal", root.transform, 2f, false);
        p.soundExplosionWall = Sound("ExplosionWall", root.transform, 2f, false);
        p.soundProjectileFly = Sound("ProjectileFly", root.transform, 4f, true);
        p.soundWallShoot = Sound("WallShoot", root.transform, 1f, false);
        return root.transform;
    }

    public static Transform ExplosionPrefab(string name, float length)
    {
        GameObject root = Engine.CreateAsset(name);
        AudioSource bang = Add<AudioSource>(root);
        bang.clip = Clip(name, length);
        bang.playOnAwake = true;
        // one burst of sparks; the explosion is gone with them
        ParticleEmitter sparks = Add<ParticleEmitter>(root);
        sparks.minEnergy = sparks.maxEnergy = length;
        Add<ParticleAnimator>(root).autodestruct = true;
        return root.transform;
    }

    // ------------------------------------------------------------------ arenas

    /// <summary>
    /// An arena: floor and border colliders, LevelStatus (spawn points, team and wall roots, team
    /// prefabs, power-ups, background sounds), CameraManager with its cameras, GUILevelStatus.
    /// Teams ride along z (two from each end), so every cycle starts at 0 or 180 degrees.
    /// </summary>
    public static void BuildArena(LevelData level, bool isTutorial)
    {
        float h = ArenaHalfSize;

        // floor (top at y = 0) and four borders
        Border("Floor", new Vector3(0, -0.5f, 0), new Vector3(2 * h + 20, 1, 2 * h + 20));
        Border("Border_North", new Vector3(0, 5, h + 1), new Vector3(2 * h + 4, 10, 2));
        Border("Border_South", new Vector3(0, 5, -h - 1), new Vector3(2 * h + 4, 10, 2));
        Border("Border_East", new Vector3(h + 1, 5, 0), new Vector3(2, 10, 2 * h + 4));
        Border("Border_West", new Vector3(-h - 1, 5, 0), new Vector3(2, 10, 2 * h + 4));

        // cameras
        GameObject cmGo = new GameObject("CameraManager");
        View(cmGo);
        CameraManager cameraManager = Add<CameraManager>(cmGo);
        cameraManager.backgroundColor = new Color(0.05f, 0f, 0.1f, 1f);
        Camera main = NewCamera("CameraMain", cmGo.transform, new Vector3(0, 10, -h), new Vector3(20, 0, 0));
        CameraController follow = Add<CameraController>(main.gameObject);
        follow.saviorLight = NewLight("SaviorLight", main.transform);
        follow.saviorLight.enabled = false;
        Add<ExplosionCamera>(main.gameObject);
        Add<HiResScreenShots>(main.gameObject);
        Camera map = NewCamera("CameraMap", cmGo.transform, new Vector3(0, 150, 0), new Vector3(90, 0, 0));
        Add<MapCamController>(map.gameObject);
        Camera cutScene = NewCamera("CameraCutScene", cmGo.transform, new Vector3(0, 30, -h), new Vector3(30, 0, 0));
        Camera black = NewCamera("CameraBlack", cmGo.transform, Vector3.zero, Vector3.zero);
        black.backgroundColor = Color.black;
        Camera jump = NewCamera("CameraJump", cmGo.transform, new Vector3(0, 20, 0), new Vector3(30, 0, 0));
        Add<SmoothJumpCam>(jump.gameObject);
        cameraManager.cameraMain = main;
        cameraManager.cameraMap = map;
        cameraManager.cameraCutScene = cutScene;
        cameraManager.cameraBlack = black;
        cameraManager.cameraJump = jump;
        cameraManager.camerasOverview = new Camera[] {
            NewCamera("CameraOverview_1", cmGo.transform, new Vector3(-h, 80, -h), new Vector3(30, 45, 0)),
            NewCamera("CameraOverview_2", cmGo.transform, new Vector3(h, 80, h), new Vector3(30, 225, 0)),
            NewCamera("CameraOverview_3", cmGo.transform, new Vector3(0, 250, 0), new Vector3(90, 0, 0))
        };

        // level status
        GameObject lsGo = new GameObject("LevelStatus");
        View(lsGo);
        AudioSource music = Add<AudioSource>(lsGo);
        music.clip = Clip(level.shortName + "_Music", 180f);
        music.loop = true;
        music.playOnAwake = false;
        LevelStatus status = Add<LevelStatus>(lsGo);
        status.levelData = level;
        status.cameraManager = cameraManager;
        status.teamRoot = new GameObject("Teams").transform;
        status.wallRoot = new GameObject("Walls").transform;
        status.spawnBackgroundSound = Sound("SpawnBackgroundSound", lsGo.transform, 30f, true).transform;
        status.genericNetworkViews = new NetworkView[0];
        // team 0 and 2 start at the south end heading north, team 1 and 3 at the north end heading south
        float zs = h - 50;
        status.teamSpawnPoints = new Transform[] {
            Child("TeamSpawn_0", lsGo.transform, new Vector3(-60, RideHeight, -zs), Vector3.zero).transform,
            Child("TeamSpawn_1", lsGo.transform, new Vector3(60, RideHeight, zs), new Vector3(0, 180, 0)).transform,
            Child("TeamSpawn_2", lsGo.transform, new Vector3(60, RideHeight, -zs), Vector3.zero).transform,
            Child("TeamSpawn_3", lsGo.transform, new Vector3(-60, RideHeight, zs), new Vector3(0, 180, 0)).transform
        };
        status.teamPrefabs = new Transform[] { TeamPrefab("Team_Players", true), TeamPrefab("Team_Others", false) };
        SinglePlayerTeams(status, level);
        status.powerUps = PowerUps(isTutorial ? 4 : 12);

        // the round's HUD
        GameObject hudGo = new GameObject("GUILevelStatus");
        GUILevelStatus hud = Add<GUILevelStatus>(hudGo);
        hud.mySkin = Skin();
        hud.levelStatus = status;
        hud.myDepth = 3;
        hud.minWidth = 160;
        hud.minHeight = 80;
        hud.minimizedHeight = 22;

        if (level == TutorialLevels[2]) {
            // the voice files the Pro part's shoot-wall step plays
            GameObject voices = new GameObject("VoiceFiles_08");
            AudioFileManager files = Add<AudioFileManager>(voices);
            files.files = new AudioSource[] {
                Sound("Voice_08_0", voices.transform, 8f, false),
                Sound("Voice_08_1", voices.transform, 4f, false)
            };
        }
    }

    static void Border(string name, Vector3 position, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        Add<BoxCollider>(go).size = size;
        Add<MeshRenderer>(go).material = new Material(Shader.Find("Diffuse"));
    }

    /// <summary>The single-player teams of a level: names, colours, difficulties and proactivity by level.</summary>
    static void SinglePlayerTeams(LevelStatus status, LevelData level)
    {
        int n = Array.IndexOf(Levels, level);
        if (n < 0) return;  // tutorial levels keep the defaults
        status.team1Name = "Your Team";
        status.team2Name = "The Red Riders";
        status.team3Name = "The Green Ghosts";
        status.team4Name = "The Blue Bandits";
        status.team2Names = new string[] { "Redline", "Crimson", "Scarlet", "Ruby", "Blaze" };
        status.team3Names = new string[] { "Emerald", "Jade", "Moss", "Olive", "Fern" };
        status.team4Names = new string[] { "Azure", "Cobalt", "Navy", "Sky", "Indigo" };
        status.team2Colors = Shades(new Color(1, 0.2f, 0.2f, 1));
        status.team3Colors = Shades(new Color(0.2f, 1, 0.2f, 1));
        status.team4Colors = Shades(new Color(0.3f, 0.3f, 1, 1));
        status.team1Colors = Shades(new Color(1, 1, 0.2f, 1));
        status.team1Names = new string[] { "PlayerName", "Buddy", "Pal", "Mate", "Chum" };
        // later levels send more and harder opponents
        int[] difficulty = new int[] { 4 + 2 * n, 3 + 2 * n, 3 + 2 * n, 2 + 2 * n, 2 + 2 * n };
        int[] proactivity = new int[] { 1 + n, 2 + n, 2 + n, 3 + n, 3 + n };
        status.team2Difficulties = status.team3Difficulties = status.team4Difficulties = difficulty;
        status.team2Proactivity = status.team3Proactivity = status.team4Proactivity = proactivity;
        int opponents = 2 + n;  // players per opponent team
        status.team2Names = Take(status.team2Names, opponents);
        status.team3Names = Take(status.team3Names, opponents);
        status.team4Names = Take(status.team4Names, opponents);
        status.team1Names = Take(status.team1Names, opponents);
    }

    static Color[] Shades(Color c)
    {
        Color[] shades = new Color[5];
        for (int i = 0; i < shades.Length; i++) {
            float f = 1f - 0.12f * i;
            shades[i] = new Color(c.r * f, c.g * f, c.b * f, 1);
        }
        return shades;
    }

    static string[] Take(string[] a, int n)
    {
        string[] r = new string[Math.Min(n, a.Length)];
        Array.Copy(a, r, r.Length);
        return r;
    }

    /// <summary>Team prefab: five spawn points side by side, two spawn cameras behind them.</summary>
    public static Transform TeamPrefab(string name, bool isPlayersTeam)
    {
        GameObject root = Engine.CreateAsset(name);
        View(root);
        TRaceONTeam team = Add<TRaceONTeam>(root);
        team.isPlayersTeam = isPlayersTeam;
        team.spawnOrder = isPlayersTeam ? 0 : 1;
        team.teamSpawnPoints = new Transform[5];
        for (int i = 0; i < 5; i++) {
            team.teamSpawnPoints[i] = Child("SpawnPoint_" + i, root.transform, new Vector3(-12 + 6 * i, 0, 0), Vector3.zero).transform;
        }
        team.teamSpawnCameras = new Camera[] {
            SpawnCamera("SpawnCamera_0", root.transform, new Vector3(0, 6, -20), new Vector3(15, 0, 0)),
            SpawnCamera("SpawnCamera_1", root.transform, new Vector3(20, 4, 10), new Vector3(10, -120, 0))
        };
        if (GUIMainConfig.Instance != null && GUIMainConfig.Instance.PlayerPrefabs != null && GUIMainConfig.Instance.PlayerPrefabs.Length > 0) {
            team.cyclePrefab = GUIMainConfig.Instance.PlayerPrefabs[0];
        }
        return root.transform;
    }

    static Camera SpawnCamera(string name, Transform parent, Vector3 pos, Vector3 euler)
    {
        Camera cam = NewCamera(name, parent, pos, euler);
        Add<ExplosionCamera>(cam.gameObject);
        return cam;
    }

    /// <summary>Power-ups of every type on the arena's lanes (count of them, types in turn); the eleventh is a power-up area.</summary>
    static PowerUp[] PowerUps(int count)
    {
        Array types = Enum.GetValues(typeof(PowerUp.PowerUpType));
        List<PowerUp.PowerUpType> usable = new List<PowerUp.PowerUpType>();
        foreach (PowerUp.PowerUpType t in types) {
            if (t != PowerUp.PowerUpType.None) usable.Add(t);
        }
        Transform explosion = ExplosionPrefab("PowerUpExplosion", 1.5f);
        PowerUp[] powerUps = new PowerUp[count];
        for (int i = 0; i < count; i++) {
            // on the lanes the teams ride: x = -72 .. 72 in steps of 6 around +-60
            float x = (i % 2 == 0 ? -60 : 60) + 6 * ((i / 2) % 5 - 2);
            float z = -100 + 40 * (i % 6);
            powerUps[i] = PowerUpObject(usable[i % usable.Count], new Vector3(x, 0, z), explosion, i);
            // an area stays in place: its type counts while a rider is inside (here on the first rider's lane)
            powerUps[i].isPowerUpArea = i == 10;
        }
        return powerUps;
    }

    /// <summary>
    /// A power-up: trigger sphere on the PowerUps layer, the icon (kinematic rigidbody, small solid
    /// collider, PowerUpCollision) as a direct child, map icon, particles, light, sounds.
    /// </summary>
    public static PowerUp PowerUpObject(PowerUp.PowerUpType type, Vector3 position, Transform explosion, int index)
    {
        GameObject go = new GameObject(string.Format("PowerUp_{0}_{1}", type, index));
        go.transform.position = position;
        return FillPowerUp(go, type, explosion);
    }

    /// <summary>The power-up prefab the tutorial spawns copies of (it sets their type).</summary>
    public static Transform PowerUpPrefab()
    {
        GameObject go = Engine.CreateAsset("PowerUp");
        FillPowerUp(go, PowerUp.PowerUpType.SpeedUp, ExplosionPrefab("PowerUpExplosion", 1.5f));
        return go.transform;
    }

    static PowerUp FillPowerUp(GameObject go, PowerUp.PowerUpType type, Transform explosion)
    {
        go.layer = LayerPowerUps;
        View(go);
        SphereCollider area = Add<SphereCollider>(go);
        area.isTrigger = true;
        area.center = new Vector3(0, 1f, 0);
        area.radius = 2f;
        PowerUp p = Add<PowerUp>(go);
        p.powerUpType = type;

        GameObject icon = Model("Icon", go.transform, new Vector3(0, 1.5f, 0));
        icon.layer = LayerPowerUps;
        Rigidbody body = Add<Rigidbody>(icon);
        body.isKinematic = true;
        Add<SphereCollider>(icon).radius = 0.5f;
        PowerUpCollision bounce = Add<PowerUpCollision>(icon);
        bounce.powerUpBounce = Sound("IconBounce", icon.transform, 0.3f, false);
        p.icon = icon;

        GameObject mapIcon = Model("MapIcon", go.transform, new Vector3(0, 3f, 0));
        mapIcon.layer = LayerMapInvisible;
        p.mapIcon = mapIcon;
        GameObject particles = Child("Particles", go.transform, new Vector3(0, 1.5f, 0), Vector3.zero);
        Add<ParticleEmitter>(particles);
        Add<ParticleAnimator>(particles);
        p.particles = particles;
        p.myLight = NewLight("Light", go.transform);
        p.powerUpExplosion = explosion;

        p.textureDropWall = Texture("DropWall");
        p.textureJump = Texture("Jump");
        p.textureMap = Texture("Map");
        p.textureShootWall = Texture("ShootWall");
        p.textureSloMo = Texture("SloMo");
        p.textureSlowDown = Texture("SlowDown");
        p.textureSmoke = Texture("Smoke");
        p.textureSpeedUp = Texture("SpeedUp");

        p.powerUpSound = Sound("PowerUpSound", go.transform, 2f, true);
        p.powerUpPickUp = Sound("PowerUpPickUp", go.transform, 1f, false);
        p.powerUpBounce = Sound("PowerUpBounce", go.transform, 0.5f, false);
        p.powerUpFalling = Sound("PowerUpFalling", go.transform, 1f, false);
        p.powerUpStop = Sound("PowerUpStop", go.transform, 0.5f, false);
        return p;
    }

    // ------------------------------------------------------------------ tutorial and play session

    /// <summary>
    /// The play session the settings can start (GameManager.startPlaySession, playSessionID 0):
    /// two scripted riders in level 1 spawn, turn at places, use power-ups, switch cameras and
    /// time scale, take screenshots, crash and end the session. Kept under the PlaySessionManager,
    /// which survives level loads.
    /// </summary>
    public static PlaySessionGameGroup DemoPlaySession(Transform parent)
    {
        GameObject ggGo = Child("PlaySession_Demo", parent, Vector3.zero, Vector3.zero);
        PlaySessionGameGroup group = Add<PlaySessionGameGroup>(ggGo);
        group.sessionName = "Demo";
        group.level = Levels[0];

        GameObject teamGo = Child("Team_Scripted", ggGo.transform, Vector3.zero, Vector3.zero);
        PlaySessionTeam team = Add<PlaySessionTeam>(teamGo);
        team.teamID = 900001;
        team.teamName = "Scripted Riders";

        PlaySession first = Rider(teamGo.transform, "Rider_1", 900011, "Scripty", new Color(1, 0.5f, 0, 1), group);
        PlaySession second = Rider(teamGo.transform, "Rider_2", 900012, "Scriptor", new Color(0, 0.8f, 1, 1), group);
        team.playSessions = new PlaySession[] { first, second };
        group.playSessionTeams = new PlaySessionTeam[] { team };

        // Scripty: north, right at z = -90, left at x = 100, then the effects, a crash and the end
        Transform a = first.transform;
        first.actions = new PlayAction[] {
            Action(a, "Spawn", new Vector3(-20, RideHeight, -150), PlayAction.ReferenceType.OnlyTime, 0f, PlayAction.SpecialAction.SpawnAndStartEngine),
            Action(a, "Focus", Vector3.zero, PlayAction.ReferenceType.OnlyTime, 0.5f, PlayAction.SpecialAction.GetCameraFocus),
            Turn(a, "TurnRight", new Vector3(-20, RideHeight, -90), MoveCycleDigitally.Direction.Right),
            PowerUpAction(a, "SpeedUp", 3f, PowerUp.PowerUpType.SpeedUp),
            CameraScale(a, "CameraFar", 3.5f, CameraController.CameraScale.Far),
            Turn(a, "TurnLeft", new Vector3(100, RideHeight, -90), MoveCycleDigitally.Direction.Left),
            Action(a, "Screenshot", Vector3.zero, PlayAction.ReferenceType.OnlyTime, 5f, PlayAction.SpecialAction.Screenshot),
            Action(a, "HiResShot", Vector3.zero, PlayAction.ReferenceType.OnlyTime, 5.2f, PlayAction.SpecialAction.ScreenShotHiRes),
            Action(a, "Overview", Vector3.zero, PlayAction.ReferenceType.OnlyTime, 5.5f, PlayAction.SpecialAction.ActivateOverviewCam),
            TimeScale(a, "SlowMotion", 6f, 0.5f),
            TimeScale(a, "NormalTime", 6.5f, 1f),
            Action(a, "Crash", Vector3.zero, PlayAction.ReferenceType.OnlyTime, 7f, PlayAction.SpecialAction.Crash),
            Action(a, "End", Vector3.zero, PlayAction.ReferenceType.OnlyTime, 9f, PlayAction.SpecialAction.EndPlaySession)
        };
        // Scriptor: north, right at z = -100, left at x = 150, then a jump
        Transform b = second.transform;
        second.actions = new PlayAction[] {
            Action(b, "Spawn", new Vector3(20, RideHeight, -150), PlayAction.ReferenceType.OnlyTime, 0.2f, PlayAction.SpecialAction.SpawnAndStartEngine),
            Turn(b, "TurnRight", new Vector3(20, RideHeight, -100), MoveCycleDigitally.Direction.Right),
            Turn(b, "TurnLeft", new Vector3(150, RideHeight, -100), MoveCycleDigitally.Direction.Left),
            PowerUpAction(b, "Jump", 6f, PowerUp.PowerUpType.Jump)
        };
        return group;
    }

    static PlaySession Rider(Transform parent, string name, int id, string playerName, Color color, PlaySessionGameGroup group)
    {
        GameObject go = Child(name, parent, Vector3.zero, Vector3.zero);
        PlaySession session = Add<PlaySession>(go);
        session.playerID = id;
        session.playerName = playerName;
        session.wallColor = color;
        session.vehicleType = PlayerData.VehicleType.TRaceONCycleV10;
        session.playSessionGameGroup = group;
        return session;
    }

    static PlayAction Action(Transform parent, string name, Vector3 position, PlayAction.ReferenceType reference, float time, PlayAction.SpecialAction special)
    {
        GameObject go = Child(parent.name + "_" + name, parent, Vector3.zero, Vector3.zero);
        go.transform.position = position;
        PlayAction action = Add<PlayAction>(go);
        action.useReferenceType = reference;
        action.actionLevelTime = time;
        action.specialAction = special;
        action.turnDirection = MoveCycleDigitally.Direction.None;
        return action;
    }

    static PlayAction Turn(Transform parent, string name, Vector3 position, MoveCycleDigitally.Direction direction)
    {
        PlayAction action = Action(parent, name, position, PlayAction.ReferenceType.OnlyLocation, 0f, PlayAction.SpecialAction.Undefined);
        action.turnDirection = direction;
        action.locationTolerance = 0.5f;
        return action;
    }

    static PlayAction PowerUpAction(Transform parent, string name, float time, PowerUp.PowerUpType type)
    {
        PlayAction action = Action(parent, name, Vector3.zero, PlayAction.ReferenceType.OnlyTime, time, PlayAction.SpecialAction.Undefined);
        action.usePowerUp = type;
        return action;
    }

    static PlayAction CameraScale(Transform parent, string name, float time, CameraController.CameraScale scale)
    {
        PlayAction action = Action(parent, name, Vector3.zero, PlayAction.ReferenceType.OnlyTime, time, PlayAction.SpecialAction.Undefined);
        action.switchCameraScale = scale;
        return action;
    }

    static PlayAction TimeScale(Transform parent, string name, float time, float scale)
    {
        PlayAction action = Action(parent, name, Vector3.zero, PlayAction.ReferenceType.OnlyTime, time, PlayAction.SpecialAction.SetTimeScale);
        action.timeScale = scale;
        return action;
    }

    // ------------------------------------------------------------------ skin, art and sound placeholders

    /// <summary>The GUI skin: built-in styles plus every custom style the GUI code looks up by name.</summary>
    public static GUISkin Skin()
    {
        GUISkin skin = new GUISkin();
        skin.name = "TraceSkin";
        skin.customStyles = new GUIStyle[] {
            Style("mainmenutitle", new Color(0.4f, 0.8f, 1f, 1f), 10),
            Style("guititle", new Color(0.6f, 0.9f, 1f, 1f), 8),
            Style("errormsg", new Color(1f, 0.3f, 0.3f, 1f), 4),
            Style("levelmaintitle", new Color(0.4f, 0.8f, 1f, 1f), 6),
            Style("levelsubtitle", new Color(0.8f, 0.9f, 1f, 1f), 4),
            Style("alive", new Color(0.3f, 1f, 0.3f, 1f), 2),
            Style("dead", new Color(0.6f, 0.3f, 0.3f, 1f), 2),
            Style("buttonPlayNow", new Color(1f, 1f, 0.3f, 1f), 4),
            Style("toggleNextLevel", new Color(0.3f, 1f, 0.3f, 1f), 4),
            Style("toggleDisabled", new Color(0.5f, 0.5f, 0.5f, 1f), 4),
            Style("bgtextfield", Color.white, 4)
        };
        skin.label.normal.textColor = Color.white;
        skin.button.normal.textColor = Color.white;
        skin.toggle.normal.textColor = Color.white;
        skin.textField.normal.textColor = Color.white;
        return skin;
    }

    static GUIStyle Style(string name, Color color, int marginBottom)
    {
        GUIStyle s = new GUIStyle();
        s.name = name;
        s.normal.textColor = color;
        s.margin = new RectOffset(4, 4, 4, marginBottom);
        s.font = new Font();
        return s;
    }

    /// <summary>Timings and sounds of a fading, rotating, bumping GUI box.</summary>
    static void SetBoxAnimation(AnimEffectBox box, Transform soundParent)
    {
        box.fadeInTime = 0.5f;
        box.fadeOutTime = 0.5f;
        box.fadeOutInDelay = 0.2f;
        box.rotationTime = 0.5f;
        box.bumpTime = 0.3f;
        box.bumpFrequency = 10f;
        box.bumpAmplitude = 0.04f;
        box.bumpRotationFrequency = 8f;
        box.bumpRotationDegrees = 2f;
        box.soundFadeIn = Sound("SoundFadeIn", soundParent, 0.5f, false);
        box.soundFadeOut = Sound("SoundFadeOut", soundParent, 0.5f, false);
        box.soundRotateLeft = Sound("SoundRotateLeft", soundParent, 0.5f, false);
        box.soundRotateRight = Sound("SoundRotateRight", soundParent, 0.5f, false);
        box.soundBump = Sound("SoundBump", soundParent, 0.3f, false);
    }

    /// <summary>A blank clip of the given length in seconds.</summary>
    public static AudioClip Clip(string name, float length)
    {
        return new AudioClip(name, length);
    }

    /// <summary>A child object with an AudioSource playing a blank clip.</summary>
    public static AudioSource Sound(string name, Transform parent, float length, bool loop)
    {
        GameObject go = Child(name, parent, Vector3.zero, Vector3.zero);
        return Sound(go, name, length, loop);
    }

    static AudioSource Sound(GameObject go, string clipName, float length, bool loop)
    {
        AudioSource source = Add<AudioSource>(go);
        source.clip = Clip(clipName, length);
        source.loop = loop;
        source.playOnAwake = false;
        return source;
    }

    static Texture2D Texture(string name)
    {
        Texture2D t = new Texture2D(64, 64);
        t.name = name;
        return t;
    }

    /// <summary>A child object drawn by a renderer with a blank material.</summary>
    static GameObject Model(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = Child(name, parent, localPosition, Vector3.zero);
        Add<MeshRenderer>(go).material = new Material(Shader.Find("Diffuse"));
        return go;
    }

    static ParticleEmitter Particles(string name, Transform parent)
    {
        GameObject go = Child(name, parent, Vector3.zero, Vector3.zero);
        ParticleEmitter emitter = Add<ParticleEmitter>(go);
        emitter.emit = false;
        Add<ParticleAnimator>(go);
        return emitter;
    }

    static Light NewLight(string name, Transform parent)
    {
        GameObject go = Child(name, parent, Vector3.zero, Vector3.zero);
        return Add<Light>(go);
    }

    /// <summary>A camera with its audio listener (CameraManager switches both).</summary>
    static Camera NewCamera(string name, Transform parent, Vector3 localPosition, Vector3 localEuler)
    {
        GameObject go = parent != null ? Child(name, parent, localPosition, localEuler) : new GameObject(name);
        if (parent == null) {
            go.transform.position = localPosition;
            go.transform.rotation = Quaternion.Euler(localEuler);
        }
        Camera cam = Add<Camera>(go);
        Add<AudioListener>(go);
        return cam;
    }

    static GameObject Child(string name, Transform parent, Vector3 localPosition, Vector3 localEuler)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        go.transform.localRotation = Quaternion.Euler(localEuler);
        return go;
    }

    static NetworkView View(GameObject go)
    {
        return Add<NetworkView>(go);
    }

    /// <summary>
    /// Adds a component; one that is there already (e.g. added through RequireComponent) is
    /// reused, except audio sources, of which an object may carry several.
    /// </summary>
    public static T Add<T>(GameObject go) where T : Component
    {
        if (typeof(T) != typeof(AudioSource)) {
            T existing = (T)go.GetComponent(typeof(T));
            if (existing != null) {
                return existing;
            }
        }
        return (T)go.AddComponent(typeof(T));
    }
}
