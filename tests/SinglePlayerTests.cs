/*
 * Plays the single-player campaign against a local web service: Boot starts the harness with that
 * service and can register the player, and Play clicks into level 1. Levels are won or lost by
 * calling CycleCollisions.CycleCrashed directly on cycles. WaitForWeb polls in wall time because
 * web answers are not tied to frames. AwaitLevel checks both the HUD and the logging id the web
 * side gives each play session: ids go 1, 2, 3 across one boot, even when a lost campaign restarts
 * at level 1. StoreTime posts earlier hi-scores straight to the service so a later save has times
 * to rank against.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// The single-player campaign and its hi-score save through WebAccess.
/// The player is as GUIMainConfig.Start leaves it (computer-controlled, Unregistered) unless a
/// test's own setup registers it; a level is won or lost by crashing cycles through CycleCollisions.
/// </summary>
public class SinglePlayerTests
{
    static PlayerData Self { get { return GameManager.Instance.PlayerSelfData; } }
    static GameGroupData Group { get { return GameManager.Instance.CurrentGameGroup; } }
    static SinglePlayerStateManager Sp { get { return SinglePlayerStateManager.Instance; } }

    /// <summary>Boots and registers the player when asked (the test's own setup).</summary>
    static void Boot(bool registered)
    {
        Harness.Boot(webService: true);
        if (registered) {
            // the web service knows the player as registered; the game's own session check says so
            Servers.WebService.RegisterUser(Self.UniqueID);
            WebAccess.Instance.StartCoroutine(WebAccess.Instance.CheckWebSession());
            Assert.True(WaitForWeb(() => Self.SecurityLevel == NetworkManager.SecurityLevel.RegisteredUser), "not registered");
        }
    }

    /// <summary>Chooses Single-Player and plays, as a player does.</summary>
    static void Play()
    {
        Assert.True(Harness.RunUntil(() => Harness.Screen("[S]ingle-Player"), 30f), GUIHost.Screen());
        Harness.Click("[S]ingle-Player");
        Harness.Click("[P]lay");
        AwaitLevel(1);
    }

    static void StartCampaign(bool registered)
    {
        Boot(registered);
        Play();
    }

    /// <summary>The HUD of that level is up, the player rides and its play session got its logging id.</summary>
    static void AwaitLevel(int loggingID)
    {
        // "AI-Bots:" marks the level HUD, and the player must also be riding.
        Assert.True(Harness.RunUntil(() => Harness.Screen("AI-Bots:") && Self.IsAlive, 30f), GUIHost.Screen());
        // The id counts play sessions since boot, not levels.
        Assert.True(WaitForWeb(() => WebAccess.Instance.LoggingID == loggingID), "no play session " + loggingID);
    }

    /// <summary>Web answers come in real time while frames run faster: waits up to 10 s of wall time.</summary>
    static bool WaitForWeb(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Each try steps one frame and sleeps 5 ms; after 10 s of real time it gives up and
        // returns false.
        while (!condition()) {
            if (watch.Elapsed.TotalSeconds > 10) {
                return false;
            }
            Engine.Step();
            System.Threading.Thread.Sleep(5);
        }
        return true;
    }

    static void Crash(PlayerData player)
    {
        CycleCollisions collisions = (CycleCollisions)player.CycleParameters.GetComponent(typeof(CycleCollisions));
        // Every crash is made against the north border's collider.
        collisions.CycleCrashed(GameObject.Find("Border_North").collider, null);
    }

    /// <summary>
    /// Crashes up to count living opponents, team by team, skipping the player and riders already
    /// down; int.MaxValue crashes them all.
    /// </summary>
    static void CrashOpponents(int count)
    {
        foreach (TeamData team in Group) {
            foreach (PlayerData player in team.TeamMembers) {
                if (count > 0 && !player.Equals(Self) && player.IsAlive) {
                    Crash(player);
                    count--;
                }
            }
        }
    }

    static void WinLevel()
    {
        CrashOpponents(int.MaxValue);
        // "Continue!" appears once the level has been won.
        Assert.True(Harness.RunUntil(() => Harness.Screen("Continue!"), 10f), GUIHost.Screen());
    }

    static void StoreTime(string scoreTypeCode, float seconds)
    {
        WWWForm form = new WWWForm();
        form.AddField("scoreTypeCode", scoreTypeCode);
        form.AddField("levelName", "Level 1: The Grid");
        // The invariant culture keeps '.' as the decimal point whatever the machine's locale.
        form.AddField("time", seconds.ToString(CultureInfo.InvariantCulture));
        form.AddField("playerID", 900);
        form.AddField("playerName", "Earlier");
        form.AddField("loggingID", 0);
        WWW www = new WWW(Servers.WebService.BaseUrl + "hiscore", form);
        // Fails unless the post finishes within 10 s of wall time without an error.
        Assert.True(WaitForWeb(() => www.isDone) && www.error == null, www.error);
    }

    [Fact]
    public void ACampaignLevelRidesWithItsHud()
    {
        StartCampaign(false);
        Assert.Equal(NetworkManager.SecurityLevel.Unregistered, Self.SecurityLevel);
        // Level 1 has four teams, and the HUD counts 7 opponents, all riding at first.
        Assert.Equal(4, Group.TeamCount);
        Assert.True(Harness.Screen("\"Level 1\"") && Harness.Screen("\"7/7\"") && Harness.Screen("Session-Time:"), GUIHost.Screen());
        // the computer rides the player's cycle; the HUD follows the level
        Assert.True(Harness.RunUntil(() => Sp.LevelTime >= 6f, 10f));
        Assert.True(Self.IsAlive, GUIHost.Screen());
        // The HUD shows the level time in the FormatFloatTime format.
        Assert.True(Harness.Screen("\"" + JCsUnityUtils.FormatFloatTime(Sp.LevelTime) + "\""), GUIHost.Screen());
        Assert.True(Harness.Screen(string.Format("\"{0}/7\"", Sp.OpponentsRidingCount)), GUIHost.Screen());
    }

    [Fact]
    public void CheckStillPlayingCountsRidersAndTellsAWinFromALoss()
    {
        StartCampaign(false);
        LevelStatus level = LevelStatus.GetLevelByData(Group.CurrentLevel);
        CrashOpponents(2);
        Assert.True(Sp.CheckStillPlaying(level, Group));
        Assert.Equal(7f, Sp.OpponentsCount);
        // 7 opponents, 2 crashed, leave 5 riding, so the level goes on.
        Assert.Equal(5f, Sp.OpponentsRidingCount);
        // Two frames let the HUD redraw the new count.
        Engine.Frames(2);
        Assert.True(Harness.Screen("5/7"), GUIHost.Screen());

        CrashOpponents(int.MaxValue);
        Assert.False(Sp.CheckStillPlaying(level, Group));
        // With every opponent down and the player alive, the level is over and won.
        Assert.True(Sp.IsWinner);

        Crash(Self);
        Assert.False(Sp.CheckStillPlaying(level, Group));
        // Once the player has also crashed, the result is a loss.
        Assert.False(Sp.IsWinner);
    }

    [Fact]
    public void WinningALevelLeadsToTheNextAndTheLastCompletesTheGame()
    {
        StartCampaign(true);
        WinLevel();
        Assert.True(Harness.Screen("Yay - Level UP!") && Harness.Screen("Save Time!"), GUIHost.Screen());
        // Time freezes on the level-up screen within 3 s.
        Assert.True(Harness.RunUntil(() => Time.timeScale == 0f, 3f), "time is not frozen");
        float firstLevel = Sp.LastLevelTime;
        // After the first level, the running total equals that level's time.
        Assert.True(firstLevel > 0 && Sp.LevelsTime == firstLevel);
        Harness.Click("Continue!");
        AwaitLevel(2);
        Assert.Equal("Level_02_PurpleSunshine", Application.loadedLevelName);
        Assert.True(Harness.Screen("\"Level 2\"") && Harness.Screen("11/11"), GUIHost.Screen());
        // Starting the next level unfreezes time.
        Assert.Equal(1f, Time.timeScale);

        WinLevel();
        Assert.True(Harness.Screen("Gratz! Level UP!"), GUIHost.Screen());
        Harness.Click("Continue!");
        AwaitLevel(3);
        Assert.Equal("Level_03_WaterArena", Application.loadedLevelName);

        WinLevel();
        Assert.True(Sp.IsGameComplete && Harness.Screen("Congratulations! You Won!"), GUIHost.Screen());
        // The total holds at least the first and last level times, with 0.001 s allowed for float
        // rounding.
        Assert.True(Sp.LevelsTime > firstLevel + Sp.LastLevelTime - 0.001f);
        Harness.Click("Continue!");
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup" && Harness.Screen("[P]lay"), 30f), GUIHost.Screen());
        // Back at the menu the campaign is reset to level 0.
        Assert.False(Sp.IsGameComplete);
        Assert.Equal(0, Sp.CurrentLevelID);
        Assert.Equal(Group.Levels[0].MetaData, Group.CurrentLevel);
    }

    [Fact]
    public void LosingAfterALevelUpShowsGameOverAndStartsAgainAtLevelOne()
    {
        StartCampaign(false);
        // unregistered: the next level starts at once, no save is offered
        CrashOpponents(int.MaxValue);
        Assert.True(Harness.RunUntil(() => Harness.Screen("\"Level 2\"") && Self.IsAlive, 30f), GUIHost.Screen());
        Assert.False(Harness.Screen("Save Time!"));
        // Level 2 is the second play session.
        Assert.True(WaitForWeb(() => WebAccess.Instance.LoggingID == 2));

        Crash(Self);
        Assert.True(Harness.RunUntil(() => Harness.Screen("GAME OVER!"), 5f), GUIHost.Screen());
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup" && Harness.Screen("[P]lay"), 30f), GUIHost.Screen());
        Assert.Equal(0, Sp.CurrentLevelID);
        Assert.Equal(Group.Levels[0].MetaData, Group.CurrentLevel);

        Harness.Click("[P]lay");
        // The restart at level 1 still gets the next session id, 3.
        AwaitLevel(3);
        Assert.Equal("Level_01_TheGrid", Application.loadedLevelName);
        Assert.True(Harness.Screen("\"Level 1\""), GUIHost.Screen());
    }

    [Fact]
    public void SaveTimeShowsThePositionAmongEarlierTimesOrWhyItFailed()
    {
        Boot(true);
        // two earlier times are faster than any level here, one slower
        StoreTime("BT_Level_01", 0.01f);
        StoreTime("BT_Level_01", 0.02f);
        StoreTime("BT_Level_01", 900f);
        Play();
        WinLevel();
        Harness.Click("Save Time!");
        // The two faster stored times rank ahead, so this run comes third.
        Assert.True(WaitForWeb(() => Harness.Screen("Congratulations - you're at position 3 for Level 1: The Grid!")), GUIHost.Screen());
        Assert.True(Harness.RunUntil(() => Sp.HasSavedHiScore && Harness.Screen("Continue!"), 10f), GUIHost.Screen());
        // Once the time is saved, the save button is gone.
        Assert.False(Harness.Screen("Save Time!"));
        Harness.Click("Continue!");
        AwaitLevel(2);

        WinLevel();
        // With the web service disposed, the second save fails and the game shows why.
        Servers.WebService.Dispose();
        Harness.Click("Save Time!");
        Assert.True(WaitForWeb(() => Harness.Screen("Problem saving hi-score:")), GUIHost.Screen());
    }
}
