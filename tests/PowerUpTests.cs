/*
 * Runs practice rounds through the harness and checks power-up collection, projectiles, bullet
 * time, wall drops, the map, smoke, savior refills, computer riders, speed bounds, jumps and the
 * TimeManager's fades. Most tests first call StartRound, which stores the player's
 * MoveCycleDigitally in me; H, V, Pos, At and PutAhead read through me, so they only work after
 * that call. Game messages are checked by collecting Debug lines in log and searching them with
 * Said. The last test boots without a round and works on TM alone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using T = PowerUp.PowerUpType;

/// <summary>Power-ups, projectiles and bullet time, then their rules.</summary>
public class PowerUpTests
{
    readonly List<string> log = new List<string>();
    /// <summary>
    /// Null until StartRound's wait assigns it inside its predicate.
    /// </summary>
    MoveCycleDigitally me;
    static PlayerData Self { get { return GameManager.Instance.PlayerSelfData; } }
    PowerUpHandler H { get { return me.PowerUpHandler; } }
    static GameGroupData Group { get { return GameManager.Instance.CurrentGameGroup; } }
    static TimeManager TM { get { return Group.TimeManager; } }
    /// <summary>
    /// First throws if no other player is in the group, so this needs a round with at least one
    /// computer rider.
    /// </summary>
    static PlayerData Other { get { return Group.Players.First(p => p != Self); } }

    /// <summary>A practice round; the test-client login made the player computer-controlled: give it the keys.</summary>
    void StartRound()
    {
        Harness.Boot();
        Debug.Logged += (k, text) => log.Add(text);
        // The offline login must end before the Practice toggle and [P]lay can be clicked.
        Until(() => Harness.Screen("Server not found"), 10f);
        Harness.Click("P[r]actice");
        Self.IsUserControlled = true;
        Harness.Click("[P]lay");
        // The predicate assigns me on every poll; the round counts as started once the cycle is
        // moving.
        Until(() => Self.CycleParameters != null && (me = Self.CycleParameters.MoveCycleDigitally).CurrentVelocity > 0, 10f);
    }

    /// <summary>
    /// A substring match, so a message counts wherever it appears after the "Game message: "
    /// prefix.
    /// </summary>
    bool Said(string text) { return log.Any(l => l.Contains("Game message: " + text)); }
    /// <summary>
    /// Fires the trigger handler directly; RequireReceiver makes Unity log an error if no component
    /// on the object handles it.
    /// </summary>
    static void Hit(Component c, Collider other) { c.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.RequireReceiver); }
    /// <summary>
    /// Adds n power-ups one at a time; n of zero or less adds none.
    /// </summary>
    static void Hold(T type, int n = 1) { while (n-- > 0) Self.AddPowerUp(type); }
    /// <summary>
    /// A kinematic icon marks a power-up still resting in the arena, unlike a collected one whose
    /// icon jumps and falls; throws if none of that type is left.
    /// </summary>
    static PowerUp Find(T type) { return Object.FindObjectsOfType(typeof(PowerUp)).Cast<PowerUp>().First(p => p.powerUpType == type && p.icon.rigidbody.isKinematic); }
    float V { get { return me.CurrentVelocity; } set { me.CurrentVelocity = value; } }
    Vector3 Pos { get { return me.transform.position; } }
    void At(float y) { me.transform.position = new Vector3(Pos.x, y, Pos.z); }
    /// <summary>
    /// Uses only forward.z: a cycle heading north gets it 10 units ahead, but one heading along x
    /// gets it at its own position, at height 0.
    /// </summary>
    void PutAhead(PowerUp p) { p.transform.position = new Vector3(Pos.x, 0, Pos.z + 10f * me.transform.forward.z); }
    static void Until(System.Func<bool> c, float s) { Assert.True(Harness.RunUntil(c, s)); }
    /// <summary>
    /// An exploded projectile is recognised by its light's intensity of exactly 8.
    /// </summary>
    static bool Exploded(Projectile p) { return p.lightSource.intensity == 8f; }
    static void Run(float s) { Engine.Run(s); }
    static void Key(string k) { Harness.Key(k); }
    static int N(T t) { return Self.PowerUpCount(t); }
    /// <summary>
    /// Lets a session-time wait be observed from outside: after runs once the wait coroutine has
    /// finished.
    /// </summary>
    static IEnumerator Then(IEnumerator wait, System.Action after) { yield return wait; after(); }

    [Fact]
    public void RideThroughCollects_IconJumpsFallsExplodes_AreaCountsInside()
    {
        StartRound();
        PowerUp jump = Find(T.Jump);
        PutAhead(jump);
        GameObject icon = jump.icon;
        int before = N(T.Jump);
        Until(() => N(T.Jump) > before, 1f);
        Assert.True(Said(Self.PlayerName + " collected Jump!"));
        float y = icon.transform.position.y;
        Run(0.3f);
        // Collecting makes the icon jump: more than 1 unit up within 0.3 s, before it falls below
        // its start and sleeps.
        Assert.True(icon.transform.position.y > y + 1f);
        Until(() => icon.rigidbody.IsSleeping(), 3f);
        Assert.True(icon.transform.position.y < y);
        Until(() => jump == null, 1f);
        Assert.NotNull(GameObject.Find("PowerUpExplosion(Clone)"));

        // the arena's power-up area lies on the player's lane
        PowerUp area = Object.FindObjectsOfType(typeof(PowerUp)).Cast<PowerUp>().Single(p => p.isPowerUpArea);
        int inside = N(area.powerUpType);
        // The count rises by one while the cycle is inside the area and drops back once it has
        // passed through.
        Until(() => N(area.powerUpType) == inside + 1, 6f);
        Until(() => N(area.powerUpType) == inside, 1f);
        Assert.True(area != null && area.icon.rigidbody.isKinematic);

        // power-ups belong to the round
        Assert.True(N(T.Jump) > 0);
        // Crashing into the border ends the round; the counts reset with the return to the startup
        // scene.
        Hit(me, GameObject.Find("Border_East").collider);
        Until(() => Application.loadedLevelName == "AStartup", 6f);
        Assert.Equal(0, N(T.Jump));
    }

    [Fact]
    public void XShoots_SpeedsUpRemovesWallBouncesOffRiderExplodesLater()
    {
        StartRound();
        Hold(T.ShootWall, 2);
        Key("x");
        Projectile shot = Self.Projectiles.Single();
        Assert.Equal(1, N(T.ShootWall));
        float speed = shot.velocity;
        Run(0.5f);
        Assert.True(shot.velocity > speed + 4f);

        // over the other rider's wall
        MoveCycleDigitally other = Other.CycleParameters.MoveCycleDigitally;
        WallTimer wall = other.ActiveWalls[0];
        // A yaw of 90 degrees points the shot along +x, and it starts 3 units west of the wall, so
        // it flies straight into it.
        shot.transform.rotation = Quaternion.Euler(0, 90, 0);
        shot.transform.position = new Vector3(wall.transform.position.x - 3f, shot.transform.position.y, wall.transform.position.z);
        float wallY = wall.transform.position.y;
        Until(() => Said(Self.PlayerName + " has shot one of " + Other.PlayerName + "'s trace walls"), 0.5f);
        Run(0.5f);
        Assert.True(wall.transform.position.y < wallY - 0.5f);
        Assert.True(Exploded(shot));

        // another rider in the second shot's way: the shot flies back until its lifetime is over
        ((Projectile)H.projectile.GetComponent(typeof(Projectile))).lifeTimeSeconds = 1.2f;
        Key("x");
        Projectile second = Self.Projectiles.Last();
        // Shifted sideways so the shot does not start in the own cycle's way.
        second.transform.position -= me.transform.right * 8f;   // off the own cycle's way
        Vector3 at = second.transform.position + second.transform.forward * 8f;
        other.transform.position = new Vector3(at.x, other.transform.position.y, at.z);
        Until(() => second.LastBouncedPlayer == Other, 0.5f);
        // The bounce turns the velocity negative: the shot flies back.
        Assert.True(second.velocity < -60f, "the bounced shot does not fly back");

        // Together these bound the explosion between 0.7 and 1.3 s, around the 1.2 s lifetime.
        Run(0.7f);
        Assert.False(Exploded(second));
        Until(() => Exploded(second), 0.6f);
        Until(() => second == null, 5f);
        // Destroyed Unity objects compare equal to null.
        Assert.True(shot == null && wall == null && Self.Projectiles.Count == 0);
    }

    [Fact]
    public void BRunsBulletTime_ScaleDownWithCountdownAndBack_PitchFollows()
    {
        StartRound();
        // Audio on, so pitch changes can be seen.
        SoundManager.Instance.CurrentAudioMode = SoundManager.AudioMode.AllSound;   // the test client muted it
        Hold(T.SloMo); Hold(T.ShootWall, 2);
        Key("x");
        AudioSource flying = Self.Projectiles[0].soundProjectileFly;
        Key("b");
        Assert.Equal(0, N(T.SloMo));
        Assert.True(Said("Entering Bullet Time!!!"));
        Run(0.1f);
        // Mid-fade the time scale lies between normal and the bullet-time scale, and the flying
        // shot's pitch follows it.
        Assert.InRange(Time.timeScale, 0.3f, 0.95f);
        Assert.InRange(flying.pitch, 0.65f, 0.98f);
        Until(() => Said("Bullet Time established - will last 3 seconds!!!"), 1f);
        Assert.Equal(TM.bulletTimeScale, Time.timeScale);
        Assert.True(Said("5 Seconds of Bullet Time left..."));
        Key("x");   // a sound started in bullet time
        // A sound started during bullet time begins at the lowered pitch of 0.6.
        Assert.Equal(0.6f, Self.Projectiles.Last().soundWallShoot.pitch, 3);
        Until(() => Said("Last Second of Bullet Time!"), 4.1f);
        Until(() => Said("Time/Space Continuum Re-Established!!!"), 1.5f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void CDropsOwnWalls_MShowsMapOnOwnCycle_VSmokes_SaviorRefillsEmptyTypes()
    {
        StartRound();
        foreach (T t in new[] { T.DropWall, T.Map, T.Smoke }) Hold(t);
        Run(0.5f);
        // A copy, so walls sunk by the drop stay checked even if the list changes.
        List<WallTimer> walls = me.ActiveWalls.ToList();
        float y = walls[0].transform.position.y;
        Key("c");
        Run(0.5f);
        Assert.All(walls, w => Assert.True(w.transform.position.y < y - 0.5f));
        Assert.Equal(0, N(T.DropWall));

        Key("m");
        Camera map = CameraManager.Instance.CameraMap;
        Assert.True(map.gameObject.active);
        Assert.Same(Self.CycleParameters.cameraReference, ((MapCamController)map.GetComponent(typeof(MapCamController))).target);

        H.smokeDuration = 1f;
        Key("v");
        Assert.True(H.smokeGenerator.emit);
        Run(0.8f);
        Assert.True(H.smokeGenerator.emit);
        // With smokeDuration at 1 s, the smoke still emits at 0.8 s and stops by 1.2 s.
        Until(() => !H.smokeGenerator.emit, 0.4f);

        H.isSaviorMode = true;
        // Savior mode refills every type except None to exactly one.
        Until(() => System.Enum.GetValues(typeof(T)).Cast<T>().All(t => t == T.None || N(t) == 1), 1.5f);
        H.UsePowerUp(T.Map);
        Run(0.7f);
        // A used type is not refilled within 0.7 s, but is within 1.3 s; Jump, never used, stays
        // at one.
        Assert.Equal(0, N(T.Map));   // too soon after a use
        Until(() => N(T.Map) == 1, 0.6f);
        Assert.Equal(1, N(T.Jump));
    }

    [Fact]
    public void ComputerRidersUseTheirPowerUpsThroughTheHandler()
    {
        StartRound();
        MoveCycleDigitally c = Other.CycleParameters.MoveCycleDigitally;
        T[] types = { T.SpeedUp, T.Smoke, T.SloMo };   // CycleAI uses these unasked
        foreach (T t in types) Other.AddPowerUp(t);
        // A very high proactive level makes the computer rider use its power-ups; any one of the
        // three effects must then show.
        Other.ProactiveLevel = 10000;
        Until(() => types.Sum(t => Other.PowerUpCount(t)) < 3, 3f);
        Assert.True(c.CurrentVelocity > 40f || c.PowerUpHandler.smokeGenerator.emit || TM.IsBulletTime);
    }

    [Fact]
    public void SpeedChangesWithinBounds_OverlappingUnwindWithPitchStack()
    {
        StartRound();
        H.speedUpTime = 1f; H.slowDownTime = 0.5f;
        Hold(T.SpeedUp, 2); Hold(T.SlowDown, 2);
        V = 72.5f;
        // Refused, since a speed-up adds 8 (72 to 80 below): 72.5 + 8 = 80.5 passes the maximum.
        H.ActivatePowerUp(T.SpeedUp);   // would pass maxSpeed 80
        V = 16.9f;
        // Refused, since a slow-down takes 15 (80 to 65 below): 16.9 − 15 = 1.9 is under 2; both
        // counts stay at two.
        H.ActivatePowerUp(T.SlowDown);  // would leave less than 2
        Assert.True(N(T.SpeedUp) == 2 && N(T.SlowDown) == 2);
        float pitch = me.audio.pitch;
        V = 72f;
        H.ActivatePowerUp(T.SpeedUp);
        Assert.Equal(80f, V);
        H.ActivatePowerUp(T.SlowDown);
        Assert.Equal(65f, V);
        // A speed-up adds 0.08 to the pitch and a slow-down takes 0.15: 0.08 − 0.15 = −0.07.
        Assert.Equal(pitch - 0.07f, me.audio.pitch, 4);
        // Each effect unwinds on its own: the 0.5 s slow-down ends first (65 to 80), then the 1 s
        // speed-up (80 to 72), and the pitch returns to the start.
        Until(() => V == 80f, 0.6f);
        Assert.Equal(pitch + 0.08f, me.audio.pitch, 4);
        Until(() => V == 72f, 0.6f);
        Assert.Equal(pitch, me.audio.pitch);
        // 17 − 15 lands exactly on the lowest speed of 2.
        V = 17f;
        Key("down");
        Assert.Equal(2f, V, 3);
    }

    [Fact]
    public void HandleJump_LandsInReach_ManualFlies_TooFastCrashes()
    {
        StartRound();
        Hold(T.Jump, 3);
        Key("space");
        Assert.True(H.IsJumping);
        Run(0.3f);
        Assert.True(Pos.y > 1f);
        // v is the vertical velocity HandleJump reads by reference; −5 is a slow fall.
        float v = -5f;
        // At height 5 the ground is out of reach, so the jump goes on.
        At(5f);
        H.HandleJump(0.02f, ref v);
        Assert.True(H.IsJumping);   // ground out of reach
        // Within reach the cycle lands: height snaps to 0 and speed returns to
        // StandardGameVelocity.
        At(0.15f);
        H.HandleJump(0.02f, ref v);
        Assert.False(H.IsJumping);
        Assert.Equal(H.StandardGameVelocity, V);
        Assert.Equal(0f, Pos.y, 3);

        H.jumpManually = true; H.jumpManuallyTime = 1f;
        Key("space");
        Assert.True(H.IsJumpingManually);
        float flying = Pos.y;
        Run(0.8f);
        // A manual jump holds its height for jumpManuallyTime (1 s here), then falls.
        Assert.Equal(flying, Pos.y, 3);
        Until(() => !H.IsJumpingManually, 0.3f);
        Until(() => !H.IsJumping, 2f);

        H.jumpManually = false;
        Key("space");
        // Landing at −100 is too fast and crashes the player.
        v = -100f;
        H.HandleJump(0.02f, ref v);
        Assert.False(Self.IsAlive);
    }

    [Fact]
    public void Projectile_OwnCycle_OwnWall_Exploded_PowerUp_Obstacle()
    {
        StartRound();
        Hold(T.ShootWall, 2);
        Run(0.3f);
        Key("x");
        Projectile shot = Self.Projectiles[0];
        // The own cycle neither bounces nor explodes the shot.
        Hit(shot, me.collider);
        Assert.True(shot.LastBouncedPlayer == null && !Exploded(shot));
        Hit(shot, me.ActiveWalls[0].collider);
        Assert.True(Said(Self.PlayerName + " has shot one of his own traces walls ;-)"));
        Assert.True(Exploded(shot));
        // An exploded shot no longer bounces off riders.
        Hit(shot, Other.CycleParameters.collider);
        Assert.Null(shot.LastBouncedPlayer);

        Key("x");
        shot = Self.Projectiles.Last();
        PowerUp p = Find(T.Smoke);
        Hit(shot, p.icon.collider);
        // Unity destroys objects at the end of the frame, so a step is needed before the power-up
        // reads as null.
        Engine.Step();
        Assert.True(p == null);
        Assert.False(Exploded(shot));
        Hit(shot, GameObject.Find("Border_North").collider);
        Assert.True(Exploded(shot));
    }

    [Fact]
    public void TimeManager_FadesStopTime_SessionWaitsFollowTheScale()
    {
        // No round: TM belongs to the startup scene's current group.
        Harness.Boot();
        TM.RPCClientStartBulletTime();
        Run(0.1f);
        // Bullet time fades toward 0.2: after 0.1 s the scale lies between 0.6 and 0.8, after 0.4
        // s it is 0.2.
        Assert.InRange(TM.TimeScale, 0.6f, 0.8f);
        Run(0.3f);
        Assert.Equal(0.2f, Time.timeScale);
        TM.RPCClientStartBulletTimeEnd();
        Run(0.1f);
        Assert.InRange(TM.TimeScale, 0.4f, 0.6f);
        Run(0.3f);
        Assert.Equal(1f, TM.TimeScale);
        // StopTime fades to 0 over roughly a second: about 0.6 after 0.46 s.
        TM.StopTime();
        Run(0.46f);
        Assert.InRange(TM.TimeScale, 0.5f, 0.7f);
        Run(0.7f);
        Assert.Equal(0f, Time.timeScale);

        bool done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.1f), () => done = true));
        Run(1f);
        // At scale 0 no session time passes, so even 0.1 s never elapses.
        Assert.False(done);   // time stands still
        TM.StartTime();
        TM.TimeScale = 0.5f;
        Until(() => done, 0.1f);

        done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.5f), () => done = true));
        Run(0.9f);
        // At scale 0.5, 0.5 session seconds take 1 real second.
        Assert.False(done);   // 0.5 s take 1 s at half speed
        Until(() => done, 0.2f);
    }
}
