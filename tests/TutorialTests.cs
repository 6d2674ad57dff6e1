/*
 * Drives the tutorial end to end through the test harness: each part test boots the game, leaves
 * the server, starts a part with StartPart and plays it by clicks and keys, then returns with
 * ExitToStartup, which also checks that no exception was logged. T and Cycle read their singletons
 * again on every use, so they reach whatever objects exist after each scene load. Cycle is only
 * read after StartPart has waited for it to be non-null. The remaining tests feed small hand-made
 * step lists to ExecuteSteps, or check the crash restart and how far the Pro part's ">" button may
 * go.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The tutorial's three parts as a player runs them, then the rules its steps rest on.</summary>
public class TutorialTests
{
    static TutorialStateManager T { get { return TutorialStateManager.Instance; } }
    /// <summary>
    /// StartPart's wait at its end checks this chain for null, so the tests read it only after
    /// StartPart returns.
    /// </summary>
    static CycleParameters Cycle { get { return GameManager.Instance.PlayerSelfData.CycleParameters; } }

    /// <summary>Boots (the test client logs in), disconnects, picks the part and plays until its first message shows.</summary>
    static void StartPart(string part, int maxAllowedProStep = 0)
    {
        Harness.Boot(gameServer: true);
        // The Disconnect button appears once the test client's login finishes; the 20-second limit
        // bounds that.
        Assert.True(Harness.RunUntil(() => Harness.Screen("Disconnect"), 20f), GUIHost.Screen());
        Harness.Click("Disconnect");
        Engine.Run(0.5f); // the startup scene reloads
        Harness.Click("[T]utorial");
        // Set before the part is picked so the Pro part's ">" gating uses it: the default of 0
        // keeps ">" disabled, and the Pro walkthrough passes 7 so that six clicks can reach step
        // 7.
        T.MaxAllowedProStep = maxAllowedProStep;
        Harness.Click(part);
        Harness.Click("[P]lay");
        // Play counts as started only when all three hold: a first message is shown, the user's
        // cycle exists and its digital movement is enabled.
        Assert.True(Harness.RunUntil(() => T.CurrentMessage != null && Cycle != null && Cycle.moveCycleDigitally.enabled, 20f), GUIHost.Screen());
        Engine.Step(); // the HUD draws the message
    }

    static void ExitToStartup()
    {
        Harness.Click("Exit Tutorial");
        // Both the level name and the Play button must show, so the exit is complete and not just
        // requested.
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup" && Harness.Screen("[P]lay"), 10f), GUIHost.Screen());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NewbiePart_MessagesFollowTheirWaits_LeftKeyTurnsAndPasses_Exit()
    {
        StartPart("Part 1: Newbie (Turning left and right, the impact of walls)");
        Assert.True(Harness.Screen("Tutorial Part 1: Newbie") && Harness.Screen("1/4: Welcome") && Harness.Screen("Welcome to the tutorial"), GUIHost.Screen());
        Assert.True(Harness.RunUntil(() => Harness.Screen("2/4: Turning Left"), 5f));
        // the key step outlasts its wait until the key comes; the user, not the computer, steers
        Engine.Run(7f);
        Assert.True(Harness.Screen("2/4: Turning Left") && Harness.Screen("Press the LEFT cursor key to turn left!"));
        // The cycle starts heading along +z; after the left turn it should head along -x.
        Assert.True(Cycle.transform.forward.z > 0.99f);
        // The message stays the same afterwards, which proves the step ignored the wrong key.
        Harness.Key("a");   // only the cursor keys steer in the default key mode
        Assert.Equal("Press the LEFT cursor key to turn left!", T.CurrentMessage);
        float cornerX = Cycle.transform.position.x;
        Harness.Key("left");
        Assert.True(Harness.RunUntil(() => Cycle.transform.forward.x < -0.99f, 0.5f));
        // the turn laid a new wall that runs west from the corner
        Engine.Run(0.5f);
        List<WallTimer> walls = Cycle.moveCycleDigitally.ActiveWalls;
        Assert.NotEmpty(walls);
        Transform wall = walls[walls.Count - 1].transform;
        Assert.True(wall.forward.x < -0.99f && wall.localScale.z > 10f);
        // The wall's centre lies half its length back along -x from the corner, so centre.x plus
        // half the scale lands on cornerX; for example, a corner at x = 40 and a length of 12 give
        // a centre at 34.
        Assert.True(Mathf.Abs(wall.position.x + wall.localScale.z / 2 - cornerX) < 0.5f);
        Assert.True(Mathf.Abs(wall.position.z - Cycle.transform.position.z) < 0.5f);
        Assert.True(Harness.Screen("Well done"));
        Harness.Click(">");
        Assert.True(Harness.Screen("3/4: Turning Right"));
        ExitToStartup();
    }

    [Fact]
    public void AmateurPart_NextWithoutProBound_CameraKey_Previous_Exit()
    {
        StartPart("Part 2: Amateur (How to use the camera professionally ;-) )");
        Assert.True(Harness.Screen("Tutorial Part 2: Amateur") && Harness.Screen("1/3: The Camera"));
        Harness.Click(">");
        Assert.True(Harness.Screen("2/3: Switching Sides"));
        // the follow camera rides to the cycle's right, and after the key to its left
        CameraController follow = CameraManager.Instance.CameraMainFollowSide;
        // Projects the camera's offset onto the cycle's right axis: positive means the camera sits
        // to the cycle's right, negative to its left, and the ±1 margins ignore small drift.
        System.Func<float> side = () => Vector3.Dot(follow.transform.position - follow.target.position, follow.target.right);
        Assert.True(side() > 1f);
        Harness.Key("y");
        Assert.True(Harness.Screen("Good - always look from the side"));
        Assert.True(Harness.RunUntil(() => side() < -1f, 2f));
        Harness.Click("<");
        Assert.True(Harness.Screen("1/3: The Camera"));
        ExitToStartup();
    }

    [Fact]
    public void ProPart_SpeedUpRiders_ShootWallPowerUps_XShoots_Exit()
    {
        StartPart("Part 3: Pro (Power-Ups and how to use them most effectively)", 7);
        Assert.True(Harness.Screen("Tutorial Part 3: Pro") && Harness.Screen("1/9: Collecting Power-Ups"));
        // Six clicks move from 1/9 to 7/9, which the MaxAllowedProStep of 7 allows.
        for (int i = 0; i < 6; i++) {
            Harness.Click(">");
        }
        Assert.True(Harness.Screen("7/9: Speed-Up Riders"));
        Engine.Run(1f);
        List<string> riders = new List<string>();
        foreach (CycleParameters c in Object.FindObjectsOfType(typeof(CycleParameters))) {
            // Keeps the other cycles that ride faster than the user's; sorting the names makes the
            // comparison independent of search order.
            if (c != Cycle && c.moveCycleDigitally.CurrentVelocity > Cycle.moveCycleDigitally.CurrentVelocity) {
                riders.Add(c.PlayerData.PlayerName);
            }
        }
        riders.Sort();
        Assert.Equal(new[] { "Dr. Evil", "Mr. Mean" }, riders);

        Harness.Click(">");
        Assert.True(Harness.Screen("8/9: Shooting Trace-Walls"));
        // RETURN skips each wait up to the step that waits for X
        Assert.True(Harness.RunUntil(() => {
            if (T.CurrentMessage.Contains("use X to shoot")) return true;
            Harness.Key("return");
            Engine.Run(0.3f);
            return false;
        }, 20f));
        Assert.Equal(8, T.CurrentStepHuman);
        int shootWallPowerUps = 0; // the level has one
        foreach (PowerUp p in Object.FindObjectsOfType(typeof(PowerUp))) {
            if (p.powerUpType == PowerUp.PowerUpType.ShootWall) shootWallPowerUps++;
        }
        // More than two in total means at least two came from the step itself.
        Assert.True(shootWallPowerUps > 2, "the step spawned no shoot-wall power-ups");
        int shots = GameManager.Instance.PlayerSelfData.PowerUpCount(PowerUp.PowerUpType.ShootWall);
        Assert.True(shots > 0, "no shoot-wall power-up collected");
        Harness.Key("x");
        // Checked without running the engine: the X press spends exactly one shot at once.
        Assert.Equal(shots - 1, GameManager.Instance.PlayerSelfData.PowerUpCount(PowerUp.PowerUpType.ShootWall));
        Assert.NotEmpty(Object.FindObjectsOfType(typeof(Projectile)));
        Assert.StartsWith("Good - that's one thing", T.CurrentMessage);
        ExitToStartup();
    }

    [Fact]
    public void ExecuteSteps_KeyStepWaitsForItsKey_CheckStepWhileTrue_ReturnSkipsAWait()
    {
        Harness.Boot(gameServer: false);
        bool busy = true, done = false;
        // The four steps cover a key step waiting for X, a step held while its condition returns
        // true, a long wait and a short ending wait.
        List<TutorialStep> steps = new List<TutorialStep> {
            new TutorialStep(0.5f, KeyCode.X, "press x"),
            new TutorialStep(0.5f, null, () => busy, true, "busy"),
            new TutorialStep(100f, "long"),
            new TutorialStep(0.1f, "end")
        };
        // Saved so the end can show that ExecuteSteps leaves the tutorial's own step index as it
        // was.
        int step = T.CurrentStep;
        T.StartCoroutine(Run(T.ExecuteSteps(steps, 0, false), () => done = true));

        // Two seconds is well past the key step's 0.5 s wait, so the step is still showing only
        // because X has not come.
        Engine.Run(2f);
        Assert.Equal("press x", T.CurrentMessage);
        Harness.Key("return"); // RETURN ends the wait, not the key step
        Engine.Run(1f);
        Assert.Equal("press x", T.CurrentMessage);
        Harness.Key("x");
        Assert.Equal("busy", T.CurrentMessage);
        Engine.Run(2f);
        Assert.Equal("busy", T.CurrentMessage);
        busy = false;
        // Once the condition turns false, the check step should give way within a second.
        Assert.True(Harness.RunUntil(() => T.CurrentMessage == "long", 1f));
        Engine.Run(1f);
        Assert.Equal("long", T.CurrentMessage);
        // RETURN cuts the 100-second wait, so "end" shows without running the engine.
        Harness.Key("return");
        Assert.Equal("end", T.CurrentMessage);
        Assert.True(Harness.RunUntil(() => done, 1f));
        Assert.Equal(step, T.CurrentStep);
    }

    [Fact]
    public void AStepsVoiceFadesTheEffectsLowWhileItPlays()
    {
        Harness.Boot(gameServer: false);
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found"), 10f), "the test-client login did not end");
        SoundManager.Instance.CurrentAudioMode = SoundManager.AudioMode.AllSound;   // the login muted the audio
        AudioSource effect = Scenes.Sound("Engine", T.transform, 60f, true);
        AudioSource voice = Scenes.Sound("Voice", T.transform, 2f, false);
        SoundManager.Instance.PlayEffect(effect);
        T.StartCoroutine(T.ExecuteSteps(new List<TutorialStep> { new TutorialStep(3f, voice, "listen") }, 0, false));
        Engine.Run(1f);
        Assert.True(voice.isPlaying);
        Assert.True(effect.volume < 1f, "the effects did not fade low");
        // The fade only passes if the effect volume comes back to exactly 1 after the voice.
        Assert.True(Harness.RunUntil(() => effect.volume == 1f, 12f), "the effects did not come back up");
    }

    /// <summary>
    /// Yielding the inner routine makes Unity run it to its end before after() is called, which is
    /// how the test learns that ExecuteSteps finished.
    /// </summary>
    static IEnumerator Run(IEnumerator routine, System.Action after)
    {
        yield return routine;
        after();
    }

    [Fact]
    public void CrashOfTheUsersCycle_PutsItBackAndRestartsTheStep()
    {
        StartPart("Part 1: Newbie (Turning left and right, the impact of walls)");
        // Kept to check that the crash puts the cycle back where the step began.
        Vector3 start = Cycle.transform.position;
        for (int i = 0; i < 3; i++) {
            Harness.Click(">");
        }
        // Three clicks reach 4/4, whose first message is checked here.
        Assert.Equal("Your cycle leaves a trace-wall behind it, in your color.", T.CurrentMessage);
        WallTimer before = Cycle.moveCycleDigitally.CurrentWallTimer;
        // rides straight on into the arena border (z = 200), two messages later
        Assert.True(Harness.RunUntil(() => Cycle.transform.position.z > 190f, 15f));
        // By now the step has moved past its first message, so the reset to 1 below is observable.
        Assert.True(T.CurrentSubStepHuman > 1);
        // A fast drop back near the start z shows that the crash put the cycle back.
        Assert.True(Harness.RunUntil(() => Cycle.transform.position.z < start.z + 10f, 2f));
        Assert.Equal("4/4: The Impact of Walls", T.CurrentStepHuman + "/" + T.CurrentStepCount + ": " + T.CurrentStepName);
        Assert.Equal(1, T.CurrentSubStepHuman);
        Assert.Equal("Your cycle leaves a trace-wall behind it, in your color.", T.CurrentMessage);
        // Compared to three decimal places: the x position is restored, not just near.
        Assert.Equal(start.x, Cycle.transform.position.x, 3);
        Assert.True(Cycle.transform.forward.z > 0.99f);
        Engine.Run(1f);
        Assert.True(Cycle.moveCycleDigitally.enabled && Cycle.PlayerData.IsAlive);
        Assert.True(Cycle.transform.position.z > start.z + 20f, "the cycle rides on after the restart");
        // with a new trace-wall from its start
        WallTimer wall = Cycle.moveCycleDigitally.CurrentWallTimer;
        // A different, active WallTimer shows that the restart began a fresh wall instead of
        // reusing the one from before the crash.
        Assert.True(wall != null && wall != before && wall.gameObject.active, "no new trace-wall after the restart");
        // The wall's centre must lie between the restart point and the cycle's present position.
        Assert.InRange(wall.transform.position.z, start.z, Cycle.transform.position.z);
        Assert.True(wall.transform.localScale.z > 20f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ProNext_OnlyUpToMaxAllowedProStep_WhichGrowsAsStepsPass()
    {
        StartPart("Part 3: Pro (Power-Ups and how to use them most effectively)");
        // With MaxAllowedProStep at 0, no step beyond the first is open.
        Assert.True(Harness.Screen("(disabled) button \">\""));
        // Calling NextStep directly is refused the same way as the disabled button.
        T.NextStep();
        Assert.Equal(0, T.CurrentStep);
        // pass step 1 (two messages, RETURN skips each wait)
        Harness.Key("return");
        Assert.StartsWith("You collect power-ups", T.CurrentMessage);
        Harness.Key("return");
        // Passing a step raises MaxAllowedProStep to it and stores the value in PlayerPrefs, so
        // the limit grows as steps pass.
        Assert.Equal(1, T.CurrentStep);
        Assert.Equal(1, T.MaxAllowedProStep);
        Assert.Equal(1, PlayerPrefs.GetInt("MaxAllowedProStep", 0));
        Assert.True(Harness.Screen("(disabled) button \">\""));
        Harness.Click("<");
        Assert.Equal(0, T.CurrentStep);
        // ">" may return to an already allowed step, but NextStep cannot go past the stored limit
        // of 1.
        Harness.Click(">");
        Assert.Equal(1, T.CurrentStep);
        T.NextStep();
        Assert.Equal(1, T.CurrentStep);
    }
}
