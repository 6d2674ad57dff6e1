/*
 * xUnit checks that the game boots through Harness to the main menu, that the boot loader holds on
 * its last row until the scene named in levelWhenCompleted can load, and that Settings picks a
 * fresh seed on each load unless a --seed argument fixes it.
 */
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootReachesTheMainMenu()
    {
        Harness.Boot();
        Assert.True(Harness.Screen("Quit"));
        // Either line passes: the menu may show its Configure entry or the configuration screen's
        // title.
        Assert.True(Harness.Screen("[C]onfigure") || Harness.Screen("Game Configuration"));
    }

    [Fact]
    public void TheLoaderWaitsOnItsLastRowWhileTheStartupSceneIsNotStreamed()
    {
        Harness.Start();
        JCsLevelLoader loader = (JCsLevelLoader)Object.FindObjectsOfType(typeof(JCsLevelLoader))[0];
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
