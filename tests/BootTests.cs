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
}
