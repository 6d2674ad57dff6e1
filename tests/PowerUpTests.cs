using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using T = PowerUp.PowerUpType;

/// <summary>Power-ups, projectiles and bullet time in a practice round (issue 18), then the rules they rest on.</summary>
public class PowerUpTests
{
    readonly List<string> log = new List<string>();
    MoveCycleDigitally me;
    static PlayerData Self { get { return GameManager.Instance.PlayerSelfData; } }
    PowerUpHandler H { get { return me.PowerUpHandler; } }
    static GameGroupData Group { get { return GameManager.Instance.CurrentGameGroup; } }
    static TimeManager TM { get { return Group.TimeManager; } }
    static PlayerData Other { get { return Group.Players.First(p => p != Self); } }

    /// <summary>A practice round; the test-client login made the player computer-controlled, this gives it the keys.</summary>
    void StartRound()
    {
        Harness.Boot();
        Debug.Logged += (kind, text) => log.Add(text);
        Assert.True(Until(() => Harness.Screen("Server not found"), 10f));
        Harness.Click("P[r]actice");
        Self.IsUserControlled = true;
        Harness.Click("[P]lay");
        Assert.True(Until(() => Self.CycleParameters != null && Self.CycleParameters.MoveCycleDigitally.CurrentVelocity > 0, 10f));
        me = Self.CycleParameters.MoveCycleDigitally;
    }

    bool Said(string text) { return log.Any(l => l.Contains("Game message: " + text)); }
    static void Hit(Component c, Collider other) { c.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.RequireReceiver); }
    static void Hold(T type, int count = 1) { for (int i = 0; i < count; i++) Self.AddPowerUp(type); }
    static PowerUp PowerUpOf(T type) { return Object.FindObjectsOfType(typeof(PowerUp)).Cast<PowerUp>().First(p => p.powerUpType == type); }
    Vector3 Pos { get { return me.transform.position; } }
    void At(float y) { me.transform.position = new Vector3(Pos.x, y, Pos.z); }
    void PutAhead(PowerUp p) { p.transform.position = new Vector3(Pos.x, 0, Pos.z + 10f * me.transform.forward.z); }
    static bool Until(System.Func<bool> c, float s) { return Harness.RunUntil(c, s); }
    static void Run(float s) { Engine.Run(s); }
    static void Key(string k) { Harness.Key(k); }
    static int N(T t) { return Self.PowerUpCount(t); }
    static IEnumerator Then(IEnumerator wait, System.Action after) { yield return wait; after(); }

    [Fact]
    public void RidingThroughCollects_IconJumpsFallsSleepsExplodes_AreaCountsWhileInside()
    {
        StartRound();
        PowerUp jump = PowerUpOf(T.Jump);
        PutAhead(jump);
        GameObject icon = jump.icon;
        int before = N(T.Jump);
        Assert.True(Until(() => N(T.Jump) > before, 1f));
        Assert.True(Said(Self.PlayerName + " collected Jump!"));
        float y = icon.transform.position.y;
        Run(0.3f);
        Assert.True(icon.transform.position.y > y + 1f);
        Assert.True(Until(() => icon.rigidbody.IsSleeping(), 3f));
        Assert.True(icon.transform.position.y < y);
        Assert.True(Until(() => jump == null, 1f));
        Assert.NotNull(GameObject.Find("PowerUpExplosion(Clone)"));
        Assert.Equal(before + 1, N(T.Jump));

        PowerUp area = PowerUpOf(T.Map);
        area.isPowerUpArea = true;
        PutAhead(area);
        int maps = N(T.Map);
        Assert.True(Until(() => N(T.Map) == maps + 1, 1f));
        Assert.True(Until(() => N(T.Map) == maps, 1f));
        Assert.True(area != null && area.icon.rigidbody.isKinematic);
    }

    [Fact]
    public void XShoots_ShotSpeedsUpRemovesAWallBouncesOffARiderExplodesAfterItsLifetime()
    {
        StartRound();
        Hold(T.ShootWall, 2);
        Key("x");
        Projectile shot = Self.Projectiles.Single();
        Assert.Equal(1, N(T.ShootWall));
        float speed = shot.velocity, z = shot.transform.position.z;
        Run(0.5f);
        Assert.True(shot.velocity > speed + 4f);
        Assert.InRange(Mathf.Abs(shot.transform.position.z - z), speed * 0.5f, shot.velocity * 0.5f);

        // across the other rider's wall: the wall sinks away
        MoveCycleDigitally other = Other.CycleParameters.MoveCycleDigitally;
        WallTimer wall = other.ActiveWalls[0];
        shot.transform.rotation = Quaternion.Euler(0, 90, 0);
        shot.transform.position = new Vector3(wall.transform.position.x - 3f, shot.transform.position.y, wall.transform.position.z);
        float wallY = wall.transform.position.y;
        Assert.True(Until(() => Said(Self.PlayerName + " has shot one of " + Other.PlayerName + "'s trace walls"), 0.5f));
        Run(0.5f);
        Assert.True(wall.transform.position.y < wallY - 0.5f);
        Assert.True(shot.lightSource.intensity == 8f);

        // the second shot: another rider crosses its way
        Key("x");
        Projectile second = Self.Projectiles.First(p => p != shot);
        second.transform.position -= me.transform.right * 8f;   // off the own lane, or the own cycle rides into it
        Vector3 at = second.transform.position + second.transform.forward * 8f;
        other.transform.position = new Vector3(at.x, other.transform.position.y, at.z);
        Assert.True(Until(() => second.LastBouncedPlayer == Other, 0.5f));

        Run(3f);
        Assert.NotEqual(8f, second.lightSource.intensity);
        Assert.True(Until(() => second.lightSource.intensity == 8f, 1.5f));
        Assert.True(Until(() => second == null, 5f));
        Assert.True(shot == null && wall == null && Self.Projectiles.Count == 0);
    }

    [Fact]
    public void BRunsBulletTime_ScaleDownWithCountdownAndBack_PitchFollows()
    {
        StartRound();
        SoundManager.Instance.CurrentAudioMode = SoundManager.AudioMode.AllSound;   // the test-client login muted it
        Hold(T.SloMo);
        Hold(T.ShootWall, 2);
        Key("x");
        AudioSource flying = Self.Projectiles[0].soundProjectileFly;
        Key("b");
        Assert.Equal(0, N(T.SloMo));
        Assert.True(Said("Entering Bullet Time!!!"));
        Run(0.1f);
        Assert.InRange(Time.timeScale, 0.3f, 0.95f);
        Assert.InRange(flying.pitch, 0.65f, 0.98f);   // halfway between the time scale and 1
        Assert.True(Until(() => Said("Bullet Time established - will last 3 seconds!!!"), 1f));
        Assert.Equal(TM.bulletTimeScale, Time.timeScale);
        Assert.True(Said("5 Seconds of Bullet Time left..."));
        Key("x");   // a sound started in bullet time
        Assert.Equal(0.6f, Self.Projectiles.Last().soundWallShoot.pitch, 3);
        Assert.True(Until(() => Said("Last Second of Bullet Time!"), 4.1f));
        Assert.Equal(TM.bulletTimeScale, Time.timeScale);
        Assert.True(Until(() => Said("Time/Space Continuum Re-Established!!!"), 1.5f));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void CDropsOwnWalls_MShowsMapOnOwnCycle_VSmokes_SaviorRefillsEmptyTypes()
    {
        StartRound();
        Hold(T.DropWall); Hold(T.Map); Hold(T.Smoke);
        Run(0.5f);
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
        Assert.True(Until(() => !H.smokeGenerator.emit, 0.4f));

        H.isSaviorMode = true;
        Assert.True(Until(() => System.Enum.GetValues(typeof(T)).Cast<T>().All(t => t == T.None || N(t) == 1), 1.5f));
        H.UsePowerUp(T.Map);
        Run(0.7f);
        Assert.Equal(0, N(T.Map));   // not before saviorModePowerUpTime after a use
        Assert.True(Until(() => N(T.Map) == 1, 0.6f));
        Assert.Equal(1, N(T.Jump));
    }

    [Fact]
    public void SpeedChangesWithinBounds_OverlappingUnwindWithPitchStack()
    {
        StartRound();
        H.speedUpTime = 1f; H.slowDownTime = 0.5f;
        Hold(T.SpeedUp, 2); Hold(T.SlowDown, 2);
        me.CurrentVelocity = 72.5f;
        H.ActivatePowerUp(T.SpeedUp);   // would pass maxSpeed 80
        Assert.Equal(72.5f, me.CurrentVelocity);
        me.CurrentVelocity = 16.9f;
        H.ActivatePowerUp(T.SlowDown);  // would leave less than 2
        Assert.Equal(16.9f, me.CurrentVelocity);
        Assert.True(N(T.SpeedUp) == 2 && N(T.SlowDown) == 2);
        float pitch = me.audio.pitch;
        me.CurrentVelocity = 72f;
        H.ActivatePowerUp(T.SpeedUp);
        Assert.Equal(80f, me.CurrentVelocity);
        Assert.Equal(pitch + 0.08f, me.audio.pitch, 4);
        H.ActivatePowerUp(T.SlowDown);
        Assert.Equal(65f, me.CurrentVelocity);
        Assert.Equal(pitch - 0.07f, me.audio.pitch, 4);
        Assert.True(Until(() => me.CurrentVelocity == 80f, 0.6f));
        Assert.Equal(pitch + 0.08f, me.audio.pitch, 4);
        Assert.True(Until(() => me.CurrentVelocity == 72f, 0.6f));
        Assert.Equal(pitch, me.audio.pitch);
        me.CurrentVelocity = 17f;
        Key("down");
        Assert.Equal(2f, me.CurrentVelocity, 3);
    }

    [Fact]
    public void HandleJump_LandsWithGroundInReach_ManualFliesItsTime_TooFastCrashes()
    {
        StartRound();
        Hold(T.Jump, 3);
        Key("space");
        Assert.True(H.IsJumping);
        Run(0.3f);
        Assert.True(Pos.y > 1f);
        float v = -5f;
        At(5f);
        H.HandleJump(0.02f, ref v);
        Assert.True(H.IsJumping);           // the ground is out of this step's reach
        At(0.15f);
        H.HandleJump(0.02f, ref v);
        Assert.False(H.IsJumping);
        Assert.Equal(H.StandardGameVelocity, me.CurrentVelocity);
        Assert.Equal(0f, Pos.y, 3);

        H.jumpManually = true; H.jumpManuallyTime = 1f;
        Key("space");
        Assert.True(H.IsJumpingManually);
        float flying = Pos.y;
        Run(0.8f);
        Assert.Equal(flying, Pos.y, 3);
        Assert.True(Until(() => !H.IsJumpingManually, 0.3f));
        Assert.True(Until(() => !H.IsJumping, 2f));

        H.jumpManually = false;
        Key("space");
        v = -100f;
        H.HandleJump(0.02f, ref v);
        Assert.False(Self.IsAlive);
    }

    [Fact]
    public void Projectile_OwnCycleIgnored_OwnWall_ExplodedIgnores_PowerUp_Obstacle()
    {
        StartRound();
        Hold(T.ShootWall, 2);
        Run(0.3f);
        Key("x");
        Projectile shot = Self.Projectiles[0];
        Collider otherCycle = Other.CycleParameters.collider;
        Hit(shot, me.collider);
        Assert.Null(shot.LastBouncedPlayer);
        Hit(shot, me.ActiveWalls[0].collider);
        Assert.True(Said(Self.PlayerName + " has shot one of his own traces walls ;-)"));
        Assert.Equal(8f, shot.lightSource.intensity);
        Hit(shot, otherCycle);
        Assert.Null(shot.LastBouncedPlayer);

        Key("x");
        shot = Self.Projectiles.Last();
        PowerUp p = PowerUpOf(T.Smoke);
        Hit(shot, p.icon.collider);
        Engine.Step();
        Assert.True(p == null);
        Hit(shot, otherCycle);
        Assert.Same(Other, shot.LastBouncedPlayer);
        Assert.NotEqual(8f, shot.lightSource.intensity);
        Hit(shot, GameObject.Find("Border_North").collider);
        Assert.Equal(8f, shot.lightSource.intensity);
    }

    [Fact]
    public void TimeManager_FadesStopTime_SessionWaitsFollowTheScale()
    {
        Harness.Boot();
        TM.RPCClientStartBulletTime();
        Run(0.1f);
        Assert.InRange(TM.TimeScale, 0.6f, 0.8f);
        Run(0.3f);
        Assert.Equal(0.2f, TM.TimeScale);
        Assert.Equal(0.2f, Time.timeScale);
        TM.RPCClientStartBulletTimeEnd();
        Run(0.1f);
        Assert.InRange(TM.TimeScale, 0.4f, 0.6f);
        Run(0.3f);
        Assert.Equal(1f, TM.TimeScale);
        TM.StopTime();
        Run(0.46f);
        Assert.InRange(TM.TimeScale, 0.5f, 0.7f);
        Run(0.7f);
        Assert.Equal(0f, Time.timeScale);

        bool done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.1f), () => done = true));
        Run(1f);
        Assert.False(done);                 // time stands still
        TM.StartTime();
        TM.TimeScale = 0.5f;
        Assert.True(Until(() => done, 0.1f));

        done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.5f), () => done = true));
        Run(0.9f);
        Assert.False(done);                 // 0.5 s take 1 s at half speed
        Assert.True(Until(() => done, 0.2f));

        done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.4f), () => done = true));
        Run(0.2f);
        TM.TimeScale = 0.25f;               // the rest stretches: 1.6 s in all
        Run(1.3f);
        Assert.False(done);
        Assert.True(Until(() => done, 0.2f));
    }
}
