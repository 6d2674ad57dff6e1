using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class SinglePlayerTests
{
    readonly ITestOutputHelper output;
    public SinglePlayerTests(ITestOutputHelper output) { this.output = output; }

    static PlayerData Self { get { return GameManager.Instance.PlayerSelfData; } }
    static GameGroupData Group { get { return GameManager.Instance.CurrentGameGroup; } }
    static SinglePlayerStateManager Sp { get { return SinglePlayerStateManager.Instance; } }

    static void StartCampaign(bool registered)
    {
        Harness.Boot(webService: true);
        if (registered) {
            Servers.WebService.RegisterUser(Self.UniqueID);
            Self.SecurityLevel = NetworkManager.SecurityLevel.RegisteredUser;
        }
        Assert.True(Harness.RunUntil(() => Harness.Screen("[S]ingle-Player"), 30f), GUIHost.Screen());
        Harness.Click("[S]ingle-Player");
        Harness.Click("[P]lay");
        AwaitHud();
    }

    static void AwaitHud()
    {
        Assert.True(Harness.RunUntil(() => Harness.Screen("AI-Bots:") && Self.IsAlive, 30f), GUIHost.Screen());
    }

    static void Crash(PlayerData player)
    {
        CycleCollisions cc = (CycleCollisions)player.CycleParameters.GetComponent(typeof(CycleCollisions));
        cc.CycleCrashed(GameObject.Find("Border_North").collider, null);
    }

    static void CrashOpponents()
    {
        foreach (TeamData team in Group) {
            foreach (PlayerData p in team.TeamMembers) {
                if (!p.Equals(Self) && p.IsAlive) {
                    Crash(p);
                }
            }
        }
    }

    [Fact]
    public void Explore()
    {
        StartCampaign(true);
        output.WriteLine(GUIHost.Screen());
        for (int level = 0; level < 3; level++) {
            CrashOpponents();
            bool ok = Harness.RunUntil(() => Harness.Screen("Continue!"), 10f);
            output.WriteLine("level " + level + " dialog " + ok);
            output.WriteLine(GUIHost.Screen());
            Harness.Click("Save Time!");
            Harness.RunUntil(() => Harness.Screen("position"), 10f);
            output.WriteLine(GUIHost.Screen());
            Harness.RunUntil(() => Harness.Screen("Continue!"), 20f);
            Harness.Click("Continue!");
            if (level < 2) {
                AwaitHud();
                output.WriteLine(GUIHost.Screen());
            }
        }
        Harness.RunUntil(() => Application.loadedLevelName == "AStartup", 20f);
        Engine.Frames(5);
        output.WriteLine(Application.loadedLevelName + " " + Group.CurrentLevel.fileName + " " + Sp.CurrentLevelID);
        output.WriteLine(GUIHost.Screen());
    }
}
