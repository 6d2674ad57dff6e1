/*
 * xUnit scenarios drive practice and single-player rounds through Harness clicks, key presses and
 * Engine frames, then read the HUD text GUIHost drew and the state of GameManager, CameraManager
 * and the player-list window. StartPractice boots, waits for the test-client login to end with
 * "Server not found", picks Practice and hands over to PlayPractice, which the window test calls
 * again for a second round. Crash fakes a collision by sending OnTriggerEnter with the east
 * border's collider to a player's cycle. The window's rectangle is read by reflection from
 * ResizableWindow's private field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The round's HUD: player list window, spectator and overview cameras.</summary>
public class HudTests
{
    /// <summary>Boots, chooses Practice (2 teams of 2) and presses [P]lay; returns once the player rides.</summary>
    static void StartPractice()
    {
        Harness.Boot();
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found"), 10f), "the test-client login did not end");
        Harness.Click("P[r]actice");
        PlayPractice();
    }

    static void PlayPractice()
    {
        // The flag is set before [P]lay is clicked; the wait that follows counts the round as
        // started only once the player's cycle exists and its digital movement reports a velocity
        // above zero.
        Self.IsUserControlled = true;
        Harness.Click("[P]lay");
        Assert.True(Harness.RunUntil(() => Self.CycleParameters != null && Self.CycleParameters.MoveCycleDigitally.CurrentVelocity > 0, 10f), "the round did not start");
    }

    static PlayerData Self { get { return GameManager.Instance.PlayerSelfData; } }
    /// <summary>
    /// LevelStatus is looked up on each read, so after a level loads this gives that level's camera
    /// manager.
    /// </summary>
    static CameraManager Cams { get { return ((LevelStatus)Object.FindObjectOfType(typeof(LevelStatus))).CameraManager; } }
    /// <summary>
    /// A camera counts as live when its game object is active, not when the Camera component is
    /// enabled.
    /// </summary>
    static bool Live(Camera cam) { return cam.gameObject.active; }
    /// <summary>
    /// Players of the current group still alive, with Self left out by reference.
    /// </summary>
    static PlayerData[] Riders { get { return GameManager.Instance.CurrentGameGroup.Players.Where(p => p != Self && p.IsAlive).ToArray(); } }

    static void Crash(PlayerData player)
    {
        // RequireReceiver turns a missing OnTriggerEnter handler into an error under Unity's
        // SendMessage rules, so the crash cannot silently fail to happen.
        player.CycleParameters.gameObject.SendMessage("OnTriggerEnter", GameObject.Find("Border_East").collider, SendMessageOptions.RequireReceiver);
    }

    [Fact]
    public void CrashedPlayerViewsARiderGoesToOverviewLeavesAndTheRoundEnds()
    {
        StartPractice();
        // One step draws the HUD after the start, so the velocity line and the player's Riding row
        // are on screen.
        Engine.Step();
        Assert.True(Harness.Screen("Velocity: 40.0 m/s") && Harness.Screen(Self.PlayerName + ": Riding"), GUIHost.Screen());
        Assert.False(Harness.Screen("\"View\""));
        Harness.Key("left");   // towards the west border
        Assert.True(Harness.RunUntil(() => !Self.IsAlive, 10f), "the player did not crash");
        Engine.Run(1.5f);   // the round waits while the player views the explosion
        // View picks a rider to follow: SpectatorOf names that rider, the side-follow camera
        // targets the rider's camera reference, and the main camera stays live.
        Harness.Click("View");
        CameraManager cams = Cams;
        PlayerData star = Self.SpectatorOf;
        Assert.True(star != null && cams.IsSpectatorMode, GUIHost.Screen());
        Assert.Same(star.CycleParameters.cameraReference, cams.CameraMainFollowSide.target);
        Assert.True(Live(cams.CameraMain));
        // Two frames let the player list redraw with the rider's row and this player listed as its
        // spectator.
        Engine.Frames(2);
        Assert.True(Harness.Screen(star.PlayerName + ": Riding") && Harness.Screen("Spectator(s): " + Self.PlayerName), GUIHost.Screen());
        Assert.True(Harness.Screen(Self.PlayerName + ": Crashed"));

        Engine.Run(1f);   // spectating keeps the practice round going
        Assert.Equal("Level_01_TheGrid", Application.loadedLevelName);
        // Overview swaps the main camera for overview camera 0; spectator mode stays on but no
        // rider is followed.
        Harness.Click("Overview");
        Assert.False(Live(cams.CameraMain));
        Assert.True(Live(cams.GetOverviewCamera(0)) && cams.IsSpectatorMode && Self.SpectatorOf == null);
        Assert.True(Harness.Screen("Overview mode active"), GUIHost.Screen());
        // ">" moves to overview camera 1 and turns camera 0 off.
        Harness.Click(">");
        Assert.True(Live(cams.GetOverviewCamera(1)) && !Live(cams.GetOverviewCamera(0)));
        // Leaving marks spectator mode finished; with the player crashed the round then ends
        // within a second and AStartup loads.
        Harness.Click("Leave Spectator Mode");
        Assert.True(cams.IsSpectatorModeFinished);
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup", 1f), "the round did not end after spectating");
    }

    [Fact]
    public void OverviewCamerasClampAndWrapOnToTheNextManager()
    {
        StartPractice();
        CameraManager first = Cams;
        Camera[] own = Enumerable.Range(0, 3).Select(first.GetOverviewCamera).ToArray();
        // Index 5 lies past the last of the three cameras and is clamped to 2; -1 below is clamped
        // to 0.
        first.CameraOverviewActivation(true, 5);
        Assert.Equal(new[] { false, false, true }, own.Select(Live));
        first.CameraOverviewActivation(true, -1);
        Assert.Equal(new[] { true, false, false }, own.Select(Live));
        first.CameraOverviewActivation(false);
        Assert.DoesNotContain(true, own.Select(Live));

        // alone, the last camera wraps to its first
        first.CameraOverviewActivation(true, 2);
        first.CameraOverviewActivationNext();
        Assert.Equal(new[] { true, false, false }, own.Select(Live));
        Assert.Same(first, CameraManager.Instance);

        // a manager made later follows: past the last camera control moves on to its first one
        CameraManager second = ((GameObject)Object.Instantiate(first.gameObject)).GetComponent(typeof(CameraManager)) as CameraManager;
        Assert.Same(second, first.nextCameraManager);
        CameraManager.Instance = first;
        // From camera 0 two Next calls reach camera 2; the third leaves this manager with all
        // three off, makes second the Instance and turns on its camera 0.
        first.CameraOverviewActivationNext();
        first.CameraOverviewActivationNext();
        Assert.Equal(new[] { false, false, true }, own.Select(Live));
        first.CameraOverviewActivationNext();
        Assert.DoesNotContain(true, own.Select(Live));
        Assert.Same(second, CameraManager.Instance);
        Assert.True(Live(second.GetOverviewCamera(0)) && !Live(second.GetOverviewCamera(1)));
    }

    [Fact]
    public void SinglePlayerListShowsTheSpawnAndOnlyThenWhetherTheOpponentsAreGone()
    {
        Harness.Boot();
        Assert.True(Harness.RunUntil(() => Harness.Screen("[S]ingle-Player"), 30f), GUIHost.Screen());
        Harness.Click("[S]ingle-Player");
        Harness.Click("[P]lay");
        // The row first reads Spawned in Level, and the win message must not show before any
        // opponent has crashed.
        Assert.True(Harness.RunUntil(() => Harness.Screen(Self.PlayerName + ": Spawned in Level"), 10f), GUIHost.Screen());
        Assert.False(Harness.Screen("You WON!!!"));
        // Waits until the player rides and another player is alive, so there are opponents to
        // crash.
        Assert.True(Harness.RunUntil(() => Self.IsAlive && Riders.Length > 0, 10f), GUIHost.Screen());
        // Every player on another team is crashed at once; within 2 s the HUD must report the win.
        foreach (PlayerData p in GameManager.Instance.CurrentGameGroup.Players.Where(p => p.Team != Self.Team)) {
            Crash(p);
        }
        Assert.True(Harness.RunUntil(() => Harness.Screen("You WON!!!"), 2f), GUIHost.Screen());
    }

    /// <summary>
    /// Reflection reads ResizableWindow's private window rectangle; Window takes it from the
    /// GUILevelStatus found in the scene.
    /// </summary>
    static readonly FieldInfo windowField = typeof(ResizableWindow).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance);
    static Rect Window { get { return (Rect)windowField.GetValue(Object.FindObjectOfType(typeof(GUILevelStatus))); } }

    /// <summary>
    /// Each mouse event is followed by one engine step so the GUI handles it in a frame of its own.
    /// </summary>
    static void Mouse(EventType type, float x, float y, float dx, float dy)
    {
        GUIHost.MouseEvent(type, new Vector2(x, y), new Vector2(dx, dy));
        Engine.Step();
    }

    [Fact]
    public void PlayerListWindowStaysWithinItsMinimumsAndKeepsItsPlace()
    {
        StartPractice();
        GUILevelStatus hud = (GUILevelStatus)Object.FindObjectOfType(typeof(GUILevelStatus));
        Rect start = Window;
        Assert.True(start.width >= hud.minWidth && start.height >= hud.minHeight, start.ToString());

        // drag anywhere but the corner moves it
        Mouse(EventType.MouseDown, 20f, 30f, 0f, 0f);
        // A drag of 100, 50 from near the top left moves the window by exactly that amount, as the
        // checks below expect.
        Mouse(EventType.MouseDrag, 20f, 30f, 100f, 50f);
        Mouse(EventType.MouseUp, 120f, 80f, 0f, 0f);
        Rect moved = Window;
        Assert.Equal(start.x + 100f, moved.x);
        Assert.Equal(start.y + 50f, moved.y);

        // the bottom right corner resizes, not below the minimums
        Mouse(EventType.MouseDown, moved.x + moved.width - 5f, moved.y + moved.height - 5f, 0f, 0f);
        // A -1000 delta on both axes would shrink the window below zero; the size stops at
        // minWidth and minHeight and x stays where it was.
        Mouse(EventType.MouseDrag, moved.x + moved.width - 5f, moved.y + moved.height - 5f, -1000f, -1000f);
        Assert.Equal(hud.minWidth, Window.width);
        Assert.Equal(hud.minHeight, Window.height);
        Assert.Equal(moved.x, Window.x);
        Mouse(EventType.MouseUp, 0f, 0f, 0f, 0f);

        // minimized: the minimized height, no rows, and a press on the corner drags
        Harness.Click("-");
        Assert.Equal(hud.minimizedHeight, Window.height);
        Assert.False(Harness.Screen(Self.PlayerName + ": Riding"));
        // On a minimized window the corner press starts a move: the -1000 drag shifts x by -1000
        // and the height stays at minimizedHeight.
        Mouse(EventType.MouseDown, Window.x + Window.width - 5f, Window.y + Window.height - 5f, 0f, 0f);
        Mouse(EventType.MouseDrag, 0f, 0f, -1000f, 0f);
        Mouse(EventType.MouseUp, 0f, 0f, 0f, 0f);
        Assert.Equal(hud.minimizedHeight, Window.height);
        Assert.Equal(moved.x - 1000f, Window.x);
        Rect kept = Window;

        // the next round's window starts where this one was left, still minimized
        Crash(Self);
        // Crashing the player ends the practice round, and the menu with [P]lay must be back
        // within 5 s.
        Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "AStartup" && Harness.Screen("[P]lay"), 5f), "no game over");
        PlayPractice();
        // GUILevelStatus is looked up afresh for the new round; it must start minimized at the
        // kept x and y.
        Assert.True(((GUILevelStatus)Object.FindObjectOfType(typeof(GUILevelStatus))).Minimized);
        Assert.Equal(kept.x, Window.x);
        Assert.Equal(kept.y, Window.y);
        // Restoring with + gives back at least the minimum height, and the player's row is drawn
        // again.
        Harness.Click("+");
        Assert.True(Window.height >= hud.minHeight && Harness.Screen(Self.PlayerName + ": Riding"), GUIHost.Screen());
    }
}
