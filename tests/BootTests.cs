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
    public void EachStartOfTheRunnerSeedsAnewUnlessASeedIsSet()
    {
        Assert.NotEqual(Settings.Load(new string[0]).Seed, Settings.Load(new string[0]).Seed);
        Assert.Equal(7, Settings.Load(new[] { "--seed=7" }).Seed);
    }
}
