/*
 * Plays practice rounds end to end through the test harness, from the menu sliders and [P]lay to
 * crashes, walls, stats, chat messages and the return to the AStartup menu. StartPractice boots,
 * subscribes to Debug.Logged so that Said can search the captured lines, and then sets the sliders
 * through SlideAfter. SlideAfter finds a slider by the label text placed before it in the last GUI
 * frame. Hit calls a cycle's OnTriggerEnter directly, so tests can force a crash against any
 * collider without steering there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A practice round from the menu's [P]lay to game over, and the rules it rests on.</summary>
public class PracticeRoundTests
{
    /// <summary>
    /// Holds every Debug line logged after StartPractice subscribes; lines from Harness.Boot itself
    /// come before the subscription and are not here.
    /// </summary>
    readonly List<string> log = new List<string>();

    /// <summary>
    /// Boots, chooses Practice with that many teams of that size and presses [P]lay; returns the
    /// player's cycle once it rides. The test-client login makes the player computer-controlled;
    /// userControlled gives the steering back to the keys.
    /// </summary>
    MoveCycleDigitally StartPractice(int teams, int size, bool userControlled, int difficulty = 10)
    {
        Harness.Boot();
        Debug.Logged += (kind, text) => log.Add(text);
        // the test-client login (no server here) gives up first
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found"), 10f), "the test-client login did not end");
        Harness.Click("P[r]actice");
        SlideAfter("Team Count: ", teams);
        SlideAfter("Team Size: ", size);
        SlideAfter("Opponents Difficulty: ", difficulty);
        // Set only after the test-client login has given up, because that login makes the player
        // computer-controlled.
        Self.IsUserControlled = userControlled;
        Harness.Click("[P]lay");
        // The null check comes first because CycleParameters is only there once the level has
        // loaded; a positive velocity means the cycle is riding.
        Assert.True(Harness.RunUntil(() => Self.CycleParameters != null && Self.CycleParameters.MoveCycleDigitally.CurrentVelocity > 0, 10f), "the round did not start");
        // Every slot is filled, so for example 2 teams of 2 give 4 players and 3 teams of 2 give
        // 6.
        Assert.Equal(teams * size, Group.Players.Count);
        return Self.CycleParameters.MoveCycleDigitally;
    }

    static PlayerData Self { get { return GameManager.Instance.PlayerSelfData; } }
    static GameGroupData Group { get { return GameManager.Instance.CurrentGameGroup; } }

    /// <summary>
    /// The label's index in the last frame is found, and the sliders before it are counted to give
    /// the slider's index. If Team Count is the first label with a slider, no slider comes before
    /// it and index 0 is slid. Two frames then run so the GUI takes the value.
    /// </summary>
    static void SlideAfter(string label, float value)
    {
        IList<GUIHost.Entry> frame = GUIHost.LastFrame;
        // ToList is needed because IList has no FindIndex.
        int at = frame.ToList().FindIndex(e => e.Text == label);
        Assert.True(at >= 0, label + " not on screen");
        GUIHost.Slide(frame.Take(at).Count(e => e.Kind == "slider"), value);
        Engine.Frames(2);
    }

    static void Run(float seconds) { Engine.Run(seconds); }

    /// <summary>
    /// Matches a substring, so a logged message that only starts with text also counts.
    /// </summary>
    bool Said(string text) { return log.Any(l => l.Contains("GUIChatManager: Game message: " + text)); }

    /// <summary>
    /// RequireReceiver makes Unity report an error if no component on the cycle handles
    /// OnTriggerEnter.
    /// </summary>
    static void Hit(MoveCycleDigitally cycle, Collider other) { cycle.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.RequireReceiver); }

    [Fact]
    public void PracticeRoundRunsFromPlayToGameOverAndTheMenuComesBack()
    {
        StartPractice(2, 2, true, 4);
        Assert.Equal("Level_01_TheGrid", Application.loadedLevelName);
        TeamData[] teams = Group.ToArray();
        Assert.Equal(Self, teams[0].TeamMembers[0]);
        // The team mate keeps difficulty 10 while the slider's 4 goes to the opponents only.
        Assert.Equal(10, teams[0].TeamMembers[1].DifficultyLevel);   // the team mate
        Assert.All(teams[1].TeamMembers, o => Assert.Equal(4, o.DifficultyLevel));
        // From the start heading, one left turn leads to the west border, and the crash there ends
        // this round.
        Harness.Key("left");   // towards the west border
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup", 15f), "no game over");
        string crash = "Poor " + Self.PlayerName + " did not respect the arena walls";
        Assert.True(Said(crash));
        Assert.Equal(1, Self.Stats.NoRespectCrashs);
        Assert.False(Self.IsAlive);
        // The round lasted over two seconds, so the level time must exceed that.
        Assert.True(Self.Stats.LevelTime > 2f, "stats took no level time");
        Assert.True(Harness.RunUntil(() => Harness.Screen("[P]lay") && Harness.Screen("P[r]actice"), 5f), "the menu did not come back");
        // The crash message stays on screen after the menu is back.
        Assert.True(Harness.Screen(crash), "the crash message is not on the screen");
    }

    [Fact]
    public void TurnsStartANewWallWhereTheOldOneEndsAndCrossingAWallCrashes()
    {
        MoveCycleDigitally cycle = StartPractice(2, 2, true);
        Assert.True(Harness.RunUntil(() => cycle.CurrentWallTimer != null, 1f), "no wall behind the cycle");
        WallTimer first = cycle.CurrentWallTimer;
        float length = first.transform.localScale.z;
        Run(0.5f);
        // At 40 m/s, half a second adds 20 m of length; the range allows 1 m either way.
        Assert.InRange(first.transform.localScale.z - length, 19f, 21f);   // 40 m/s

        float heading = cycle.transform.eulerAngles.y;
        Harness.Key("left");    // away from the team mates riding on its right
        // Left is 90 degrees anticlockwise, written as +270 modulo 360 to stay in 0–360. A heading
        // of 0 gives 270, and 90 gives 0.
        Assert.Equal((heading + 270f) % 360f, Mathf.Round(cycle.transform.eulerAngles.y));
        Assert.Same(first, cycle.PreviousWallTimer);
        WallTimer second = cycle.CurrentWallTimer;
        Assert.NotSame(first, second);
        // the old wall ends where the cycle turned, the new one starts there
        float end = first.transform.position.z + first.transform.localScale.z / 2f;
        Assert.InRange(second.transform.position.z, end - 0.2f, end + 0.2f);
        Run(0.5f);
        // The range starts lower than the first wall's because the new wall only grows from the
        // moment of the turn.
        Assert.InRange(second.transform.localScale.z, 17f, 21f);
        // Its centre lies over 8 m past the first wall on -x, so it has grown along the new
        // heading.
        Assert.True(second.transform.position.x < first.transform.position.x - 8f, "the new wall does not grow along the new heading");

        Harness.Key("left");   // a U-turn: the cycle rides back beside its first wall
        Run(0.3f);
        Assert.True(Self.IsAlive);
        // The first wall plus one for each of the two turns.
        Assert.Equal(3, cycle.ActiveWalls.Count);
        Harness.Key("left");   // and across it
        Assert.True(Harness.RunUntil(() => !Self.IsAlive, 2f), "the cycle rode through its first wall");
        Assert.True(Said(Self.PlayerName + " crashed into his own trace-wall"));
        // No "Ignoring" line shows that the crash was not passed over as a current or previous
        // wall.
        Assert.DoesNotContain(log, l => l.Contains("Ignoring"));
    }

    [Fact]
    public void OnlyLeftAndRightTurnOnTheGroundAndNoneWhileJumping()
    {
        MoveCycleDigitally cycle = StartPractice(2, 2, true);
        PowerUpHandler handler = cycle.PowerUpHandler;
        // On the ground, up, down and both tilts are refused.
        foreach (MoveCycleDigitally.Direction d in new[] { MoveCycleDigitally.Direction.Up, MoveCycleDigitally.Direction.Down,
                 MoveCycleDigitally.Direction.TiltLeft, MoveCycleDigitally.Direction.TiltRight }) {
            Assert.False(cycle.CheckTurnAllowed(d));
        }
        Assert.True(cycle.CheckTurnAllowed(MoveCycleDigitally.Direction.Left));

        Self.AddPowerUp(PowerUp.PowerUpType.Jump);
        Harness.Key("space");   // its wall ends under the cycle: CycleCollisions ignores that one
        Assert.True(handler.IsJumping);
        Assert.True(Self.IsAlive);
        // The jump used up the one Jump power-up that was added.
        Assert.Equal(0, Self.PowerUpCount(PowerUp.PowerUpType.Jump));
        float heading = cycle.transform.eulerAngles.y;
        Harness.Key("left");
        // The left key did not change the heading while in the air.
        Assert.Equal(heading, cycle.transform.eulerAngles.y);
        Assert.False(cycle.CheckTurnAllowed(MoveCycleDigitally.Direction.Right));

        // Each flag clears one block: clearing the jump block lets Right through but Up stays
        // blocked until blockUpTurns is cleared, and Down stays blocked even then.
        handler.blockTurnsWhileJumping = false;
        Assert.True(cycle.CheckTurnAllowed(MoveCycleDigitally.Direction.Right));
        Assert.False(cycle.CheckTurnAllowed(MoveCycleDigitally.Direction.Up));
        handler.blockUpTurns = false;
        Assert.True(cycle.CheckTurnAllowed(MoveCycleDigitally.Direction.Up));
        Assert.False(cycle.CheckTurnAllowed(MoveCycleDigitally.Direction.Down));
        handler.blockTurnsWhileJumping = true;

        // Turns while jumping are blocked again before landing, so the final left turn is checked
        // on the ground.
        Assert.True(Harness.RunUntil(() => !handler.IsJumping, 5f), "the cycle did not land");
        Assert.True(Self.IsAlive);
        Harness.Key("left");
        Assert.Equal((heading + 270f) % 360f, Mathf.Round(cycle.transform.eulerAngles.y));
    }

    [Fact]
    public void CrashedWallsSinkAwayAfterThreeSecondsTurnedWallsStayLonger()
    {
        StartPractice(2, 2, false);
        Run(1f);
        // The players other than Self; with 2 teams of 2 there are three, and the first two are
        // used.
        List<MoveCycleDigitally> others = Group.Players.Where(p => p != Self).Select(p => p.CycleParameters.MoveCycleDigitally).ToList();
        MoveCycleDigitally turner = others[0], crasher = others[1];
        WallTimer turned = turner.CurrentWallTimer;
        float turnedY = turned.transform.position.y;
        // A queued turn is carried out within 0.1 s and starts a new current wall.
        turner.QueueTurn(MoveCycleDigitally.Direction.Left);
        Run(0.1f);
        Assert.NotSame(turned, turner.CurrentWallTimer);

        List<WallTimer> walls = crasher.ActiveWalls.ToList();
        float y = walls[0].transform.position.y;
        Hit(crasher, GameObject.Find("Border_North").collider);
        // A crash turns the rider's walls white at once.
        Assert.Equal(Color.white, ((RootGODelegator)walls[0].GetComponent(typeof(RootGODelegator))).ColorMaterial.color);
        Run(2.9f);
        // For 2.9 s after the crash no wall moves down.
        Assert.All(walls, w => Assert.Equal(y, w.transform.position.y));
        Run(1f);
        // By 3.9 s the first wall has started to sink.
        Assert.True(walls[0].transform.position.y < y - 0.1f, "the crashed wall does not sink");
        // Unity's == treats a destroyed object as null, so this waits until every crashed wall is
        // gone.
        Assert.True(Harness.RunUntil(() => walls.All(w => w == null), 6f), "the crashed walls were not destroyed");
        Assert.Empty(crasher.ActiveWalls);
        Assert.True(turned != null && turned.transform.position.y == turnedY, "a turned wall went before its 30 seconds");

        // a turn and a jump in one frame: the wall laid by the turn is timed before its first Update
        Transform at = turner.ReferenceObject;
        // Turning at the cycle's own position and rotation lays a new wall at once, in the same
        // frame as the jump below.
        turner.RPCHandleTurn(at.position, at.rotation, true);
        WallTimer fresh = turner.CurrentWallTimer;
        // Shortened to 0.5 s so the sinking shows within the 1.5 s run.
        fresh.waitTimeSeconds = 0.5f;
        // A jump needs a Jump power-up on the turner's own player.
        Group.Players.First(p => p.CycleParameters.MoveCycleDigitally == turner).AddPowerUp(PowerUp.PowerUpType.Jump);
        turner.PowerUpHandler.Jump();
        Run(1.5f);
        Assert.True(fresh.transform.position.y < turnedY - 0.1f, "a wall timed in its first frame does not sink");
    }

    [Fact]
    public void CrashesCountByKindAndThePracticeRoundEndsOnlyWithThePlayer()
    {
        // 3 teams of 2 leave five riders besides the player, p[0] to p[4].
        StartPractice(3, 2, false);
        Run(1f);
        List<PlayerData> p = Group.Players.Where(x => x != Self).ToList();
        List<MoveCycleDigitally> c = p.Select(x => x.CycleParameters.MoveCycleDigitally).ToList();
        Collider border = GameObject.Find("Border_East").collider;

        // own walls: the current and the previous one are ignored, an older one is a crash
        c[0].QueueTurn(MoveCycleDigitally.Direction.Left);
        Run(0.3f);
        c[0].QueueTurn(MoveCycleDigitally.Direction.Left);
        Run(0.1f);
        // These hits on the current and previous walls must both be ignored.
        Hit(c[0], c[0].CurrentWallTimer.collider);
        Hit(c[0], c[0].PreviousWallTimer.collider);
        Assert.True(p[0].IsAlive);
        Assert.True(Said("Ignoring " + p[0].PlayerName + " colliding with current trace-wall"));
        // After two turns c[0] has a third wall, and hitting it counts as a suicide.
        Hit(c[0], c[0].ActiveWalls[0].collider);
        Assert.True(Said(p[0].PlayerName + " crashed into his own trace-wall"));
        Assert.Equal(1, p[0].Stats.SuicideCount);

        // A crash into another rider's wall credits a wall victim to that wall's owner, p[2].
        Hit(c[1], c[2].ActiveWalls[0].collider);
        Assert.True(Said(p[1].PlayerName + " crashed into trace-wall of " + p[2].PlayerName));
        Assert.Equal(1, p[2].Stats.WallVictims);

        Hit(c[2], border);
        Assert.True(Said("Poor " + p[2].PlayerName + " did not respect the arena walls"));
        Assert.Equal(1, p[2].Stats.NoRespectCrashs);

        // Running into another cycle is a kamikaze crash for the rider that hits.
        Hit(c[3], c[4].collider);
        Assert.True(Said(p[3].PlayerName + " crashed right into " + p[4].PlayerName));
        Assert.Equal(1, p[3].Stats.KamikazeCrashs);

        // off the floor (it ends at x = 210): no ground, it falls until it crashes
        c[4].transform.position = new Vector3(260f, c[4].transform.position.y, c[4].transform.position.z);
        Assert.True(Harness.RunUntil(() => !p[4].IsAlive, 10f), "the cycle off the floor did not fall");
        Assert.True(Said(p[4].PlayerName + " fell to Nirvana"));
        Assert.True(c[4].transform.position.y < -50f);
        // Falling off counts as a suicide, the same stat as hitting an own wall.
        Assert.Equal(1, p[4].Stats.SuicideCount);

        // Each crashed rider has its cycle script disabled and has gathered play time.
        for (int i = 0; i < 4; i++) {
            Assert.False(p[i].IsAlive);
            Assert.False(c[i].enabled);
            Assert.True(p[i].Stats.PlayTime > 0f);
        }

        // practice: the round goes on while the player rides, and ends with the player
        Run(1f);
        Assert.Equal("Level_01_TheGrid", Application.loadedLevelName);
        Assert.True(Self.IsAlive);
        Hit(Self.CycleParameters.MoveCycleDigitally, border);
        // The level stays loaded for a second after the player's crash.
        Run(1f);   // the player still views the explosion
        Assert.Equal("Level_01_TheGrid", Application.loadedLevelName);
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup", 4f), "no game over once the explosion was over");
        // Every team's level time exceeds the three-plus seconds the round lasted.
        Assert.All(Group, t => Assert.True(t.Stats.LevelTime > 3f));
    }

    [Fact]
    public void DraggingMovesThePlayerListWindowAndTheNextRoundOpensItThere()
    {
        StartPractice(2, 2, true);
        // The Players window opens at the origin.
        Assert.True(Harness.Screen("window \"Players\" (x:0.00, y:0.00"), GUIHost.Screen());
        // The drag leaves the window at x 100, y 50.
        Program.Execute("drag 20 30 100 50");
        Assert.True(Harness.Screen("window \"Players\" (x:100.00, y:50.00"), GUIHost.Screen());
        Hit(Self.CycleParameters.MoveCycleDigitally, GameObject.Find("Border_East").collider);
        Assert.True(Harness.RunUntil(() => Harness.Screen("[P]lay"), 10f), "the menu did not come back");
        Harness.Click("[P]lay");
        // After the crash and the return to the menu, the next round opens the window where it was
        // dragged.
        Assert.True(Harness.RunUntil(() => Harness.Screen("window \"Players\" (x:100.00, y:50.00"), 10f), GUIHost.Screen());
    }
}
