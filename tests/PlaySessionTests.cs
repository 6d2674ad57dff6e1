using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Scripted play sessions, test play, screenshots and the small scene scripts.</summary>
public class PlaySessionTests : IDisposable
{
    readonly List<string> log = new List<string>();
    // screenshots go to <dataPath>/screenshots/: a temp folder, never the repo tree
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-data-" + Guid.NewGuid().ToString("N"));

    public PlaySessionTests() { Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath); }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    /// <summary>Boots without the web service with the example's settings for a play session or test play, as the runner does.</summary>
    void Boot(Settings settings, string scene)
    {
        settings.WebService = false;
        settings.PrefsFile = Path.Combine(Path.GetTempPath(), "game-test-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Environment.SetEnvironmentVariable("GAME_PREFS_FILE", settings.PrefsFile);
        Scenes.Setup(settings);
        Debug.Logged += (kind, text) => log.Add(text);
        Engine.LoadScene(scene);
    }

    static GameGroupData Group { get { return GameManager.Instance.CurrentGameGroup; } }

    [Fact]
    public void APlaySessionRunsItsActionsInOrderAndReloadsTheStartupScene()
    {
        Boot(new Settings { PlaySession = true, GameServer = false }, Scenes.BootScene);
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "Level_01_TheGrid", 30f), "the session's level did not load");
        PlaySessionGameGroup session = PlaySessionManager.Instance.playSessionGameGroups[0];
        PlaySession scripty = session.playSessionTeams[0].playSessions[0];
        PlayAction turnLeft = scripty.actions.First(a => a.name.EndsWith("TurnLeft"));
        Assert.True(Harness.RunUntil(() => scripty.PlayerData != null && scripty.PlayerData.CycleParameters != null, 2f), "Scripty was not spawned");
        // the group holds the session's team only
        Assert.Equal(new[] { "Scriptor", "Scripty" }, Group.Players.Select(p => p.PlayerName).OrderBy(n => n));

        Assert.True(Harness.RunUntil(() => turnLeft.IsDone, 10f), "the turn at x = 100 did not come");
        Assert.True(scripty.actions.TakeWhile(a => a != turnLeft).All(a => a.IsDone), "an action ran before the ones before it");
        Assert.False(scripty.actions.SkipWhile(a => a != turnLeft).Skip(2).Any(a => a.IsDone), "later actions ran early");
        Transform cycle = scripty.PlayerData.CycleParameters.transform;
        Engine.Run(0.5f);
        Assert.InRange(cycle.position.x, 99f, 101f);   // right at z = -90, left at x = 100: north again
        Assert.True(cycle.position.z > -85f, "Scripty did not turn north at x = 100");

        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup", 15f), "the session did not end");
        Assert.False(session.IsStillPlaying);
        Assert.True(scripty.actions.All(a => a.IsDone));
        Assert.Equal(1f, Time.timeScale);   // slow motion, then normal time again
        Assert.Contains(log, l => l.Contains("Scripty crashed"));
        Assert.Contains(log, l => l.Contains("GameFinished"));
        // the startup scene's fresh managers do not start the session again: the menu stays
        Engine.Run(1f);
        Assert.Equal("AStartup", Application.loadedLevelName);
        Assert.True(Harness.RunUntil(() => Harness.Screen("[P]lay"), 3f), "the menu did not come back");

        // a screenshot of the screen and a hi-res one, blank PNGs, under the data path only
        string[] shots = Directory.GetFiles(Path.Combine(dataPath, "screenshots")).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        Assert.Equal(2, shots.Length);
        Assert.StartsWith("screen_2550x3300_", shots[0]);
        Assert.StartsWith("screen_" + Screen.width + "x" + Screen.height + "_", shots[1]);
        byte[] png = File.ReadAllBytes(Path.Combine(dataPath, "screenshots", shots[0]));
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4).ToArray());
    }

    [Fact]
    public void TestPlayStartsTheLevelItIsInWithoutSpawningTeams()
    {
        Boot(new Settings { TestPlay = true }, Scenes.TestPlayScene);
        Assert.True(Harness.RunUntil(() => GameManager.Instance != null && !GameManager.Instance.HasNoGameGroup && Group.IsPlaying && Group.IsSpawningFinished, 5f), "test play did not start");
        Assert.Equal("Level_01_TheGrid", Group.CurrentLevel.fileName);
        Assert.NotNull(LevelStatus.GetLevelByData(Group.CurrentLevel));

        // the test-client login leaves no current group: the HUD draws no player list then
        Assert.True(Harness.RunUntil(() => GameManager.Instance.HasNoGameGroup, 5f), "the test-client login did not run");
        Engine.Run(1f);
        Assert.Equal("TestPlay", Application.loadedLevelName);   // no level load: the scene's level is used
        Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(CycleParameters)));
        Assert.DoesNotContain(log, l => l.Contains("SpawnTeams"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheModelViewerTurnsWithTheKeysAndClampsThePitch()
    {
        Harness.Boot();
        JCsModelViewer viewer = (JCsModelViewer)UnityEngine.Object.FindObjectOfType(typeof(JCsModelViewer));
        Engine.HoldKey("up", true);
        Engine.Run(3f);   // 15 + 150 degrees
        Engine.HoldKey("up", false);
        Assert.Equal(80f, viewer.cameraUpDown.localRotation.eulerAngles.x, 2);
        Engine.HoldKey("down", true);
        Engine.Run(3f);
        Engine.HoldKey("down", false);
        Assert.Equal(1f, viewer.cameraUpDown.localRotation.eulerAngles.x, 2);
        Engine.HoldKey("right", true);
        Engine.Run(1f);   // Horizontal turns the other way round: -50 degrees
        Engine.HoldKey("right", false);
        Assert.Equal(310f, viewer.cameraLeftRight.localRotation.eulerAngles.y, 1);
    }

    [Fact]
    public void TheReflectiveFloorRendersTopEveryFrameOneSideInTurnAndTheBottomEverySixthFrame()
    {
        Harness.Boot();
        ReflectiveCubeMap cube = (ReflectiveCubeMap)UnityEngine.Object.FindObjectOfType(typeof(ReflectiveCubeMap));
        Camera cam = UnityEngine.Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Single(c => c.name == "CubemapCamera");
        int[] sides = { 1, 1 << 4, 1 << 1, 1 << 5 };   // right, front, left, back
        for (int i = 0; i < 12; i++) {
            Engine.Step();
            int expected = 1 << 2 | sides[Time.frameCount % 4] | (Time.frameCount % 6 == 0 ? 1 << 3 : 0);
            Assert.Equal(expected, cam.lastCubemapFaceMask);
        }
        cube.optimizedFaces = false;
        cube.oneFacePerFrame = true;
        Engine.Step();
        Assert.Equal(1 << (Time.frameCount % 6), cam.lastCubemapFaceMask);
    }

    [Fact]
    public void SoundFadesAndLoopsInTheLobbyOnly()
    {
        Harness.Boot();
        // the test-client login mutes the game (the menu's audio toggles: MenuTests)
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found"), 10f), "the test-client login did not end");
        SoundManager sound = SoundManager.Instance;
        sound.CurrentAudioMode = SoundManager.AudioMode.AllSound;
        Assert.True(Harness.RunUntil(() => sound.lobbyLoop.isPlaying, 1f), "no lobby loop in the startup scene");

        // fades go to 15 % of the volume and back
        float volume = sound.lobbyLoop.volume, chime = sound.userLoggedIn.volume;
        sound.fadeLowTime = 1f;
        sound.FadeEffectsToLow();
        Engine.Run(1.1f);
        Assert.Equal(volume * sound.fadeLowLevel, sound.lobbyLoop.volume, 3);
        sound.PlayEffect(sound.userLoggedIn);   // an effect started once the fade is over stays low too
        Assert.Equal(chime * sound.fadeLowLevel, sound.userLoggedIn.volume, 3);
        sound.FadeEffectsBackUp();
        Engine.Run(1.1f);
        Assert.Equal(volume, sound.lobbyLoop.volume, 3);

        // the lobby loop stops when a level is loaded
        Harness.Click("P[r]actice");
        Harness.Click("[P]lay");
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "Level_01_TheGrid", 5f), "the practice level did not load");
        Assert.True(Harness.RunUntil(() => !sound.lobbyLoop.isPlaying && !sound.lobbyLoopWhilePlaying.isPlaying, 1f), "lobby music in a level");
    }
}
