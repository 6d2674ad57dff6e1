using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootReachesTheMainMenu()
    {
        Harness.Boot();
        Assert.True(Harness.Screen("Quit"));
        Assert.True(Harness.Screen("[C]onfigure") || Harness.Screen("Game Configuration"));
    }

    [Fact]
    public void TheLoaderWaitsOnItsLastRowWhileTheStartupSceneIsNotStreamed()
    {
        Environment.SetEnvironmentVariable("GAME_PREFS_FILE", Path.Combine(Path.GetTempPath(), "game-test-prefs-" + Guid.NewGuid().ToString("N") + ".txt"));
        Scenes.Setup(new Settings { GameServer = false, WebService = false });
        Engine.LoadScene(Scenes.BootScene);
        JCsLevelLoader loader = (JCsLevelLoader)UnityEngine.Object.FindObjectsOfType(typeof(JCsLevelLoader))[0];
        loader.levelWhenCompleted = "NotStreamedYet";
        Engine.Run(3f);   // the five rows take 1.5 s
        Assert.Empty(Engine.Exceptions);
        loader.levelWhenCompleted = Scenes.StartupScene;
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == Scenes.StartupScene, 10f));
    }

    [Fact]
    public void EachStartOfTheRunnerSeedsAnewUnlessASeedIsSet()
    {
        Assert.NotEqual(Settings.Load(new string[0]).Seed, Settings.Load(new string[0]).Seed);
        Assert.Equal(7, Settings.Load(new[] { "--seed=7" }).Seed);
    }
}
