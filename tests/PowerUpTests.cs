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
    static TimeManager TM { get { return GameManager.Instance.CurrentGameGroup.TimeManager; } }
    static PlayerData Other { get { return GameManager.Instance.CurrentGameGroup.Players.First(p => p != Self); } }

    /// <summary>A practice round from the menu; the test-client login made the player computer-controlled, this gives it the keys.</summary>
    void StartRound()
    {
        Harness.Boot();
        Debug.Logged += (kind, text) => log.Add(text);
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found"), 10f), "the test-client login did not end");
        Harness.Click("P[r]actice");
        Self.IsUserControlled = true;
        Harness.Click("[P]lay");
        Assert.True(Harness.RunUntil(() => Self.CycleParameters != null && Self.CycleParameters.MoveCycleDigitally.CurrentVelocity > 0, 10f), "no round");
        me = Self.CycleParameters.MoveCycleDigitally;
    }

    bool Said(string text) { return log.Any(l => l.Contains("Game message: " + text)); }
    static void Hit(Component c, Collider other) { c.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.RequireReceiver); }
    static void Hold(T type, int count = 1) { for (int i = 0; i < count; i++) Self.AddPowerUp(type); }
    static PowerUp PowerUpOf(T type) { return Object.FindObjectsOfType(typeof(PowerUp)).Cast<PowerUp>().First(p => p.powerUpType == type); }
    void PutAhead(PowerUp p) { p.transform.position = new Vector3(me.transform.position.x, 0, me.transform.position.z + 10f * me.transform.forward.z); }
    static IEnumerator Then(IEnumerator wait, System.Action after) { yield return wait; after(); }

    [Fact]
    public void RidingThroughAPowerUpCollectsIt_TheIconJumpsFallsSleepsAndExplodes_AnAreaCountsWhileInside()
    {
        StartRound();
        PowerUp jump = PowerUpOf(T.Jump);
        PutAhead(jump);
        GameObject icon = jump.icon;
        int before = Self.PowerUpCount(T.Jump);
        Assert.True(Harness.RunUntil(() => Self.PowerUpCount(T.Jump) > before, 1f), "not collected");
        Assert.True(Said(Self.PlayerName + " collected Jump!"));
        float y = icon.transform.position.y;
        Engine.Run(0.3f);
        Assert.True(icon.transform.position.y > y + 1f, "the icon does not jump");
        Assert.True(Harness.RunUntil(() => icon.rigidbody.IsSleeping(), 3f), "the icon did not come to rest");
        Assert.True(icon.transform.position.y < y, "the icon did not fall");
        Assert.True(Harness.RunUntil(() => jump == null, 1f), "the power-up did not explode");
        Assert.NotNull(GameObject.Find("PowerUpExplosion(Clone)"));
        Assert.Equal(before + 1, Self.PowerUpCount(T.Jump));

        PowerUp area = PowerUpOf(T.Map);
        area.isPowerUpArea = true;
        PutAhead(area);
        int maps = Self.PowerUpCount(T.Map);
        Assert.True(Harness.RunUntil(() => Self.PowerUpCount(T.Map) == maps + 1, 1f), "the area does not count");
        Assert.True(Harness.RunUntil(() => Self.PowerUpCount(T.Map) == maps, 1f), "the area still counts after leaving");
        Assert.True(area != null && area.icon.rigidbody.isKinematic, "an area went like a collected power-up");
    }

    [Fact]
    public void XShootsAProjectile_ItSpeedsUpRemovesATraceWallBouncesOffARiderAndExplodesAfterItsLifetime()
    {
        StartRound();
        Hold(T.ShootWall, 2);
        Harness.Key("x");
        Projectile shot = Self.Projectiles.Single();
        Assert.Equal(1, Self.PowerUpCount(T.ShootWall));
        float speed = shot.velocity, z = shot.transform.position.z;
        Engine.Run(0.5f);
        Assert.True(shot.velocity > speed + 4f, "the shot does not speed up");
        Assert.InRange(Mathf.Abs(shot.transform.position.z - z), speed * 0.5f, shot.velocity * 0.5f);

        // across the other rider's wall: the wall sinks away
        MoveCycleDigitally other = Other.CycleParameters.MoveCycleDigitally;
        WallTimer wall = other.ActiveWalls[0];
        shot.transform.rotation = Quaternion.Euler(0, 90, 0);
        shot.transform.position = new Vector3(wall.transform.position.x - 3f, shot.transform.position.y, wall.transform.position.z);
        float wallY = wall.transform.position.y;
        Assert.True(Harness.RunUntil(() => Said(Self.PlayerName + " has shot one of " + Other.PlayerName + "'s trace walls"), 0.5f), "no hit");
        Engine.Run(0.5f);
        Assert.True(wall.transform.position.y < wallY - 0.5f, "the shot wall does not sink away");
        Assert.True(shot.lightSource.intensity == 8f, "the shot did not explode on the wall");

        // the second shot: another rider crosses its way
        Harness.Key("x");
        Projectile second = Self.Projectiles.First(p => p != shot);
        second.transform.position -= me.transform.right * 8f;   // off the own lane, or the own cycle rides into it
        Vector3 at = second.transform.position + second.transform.forward * 8f;
        other.transform.position = new Vector3(at.x, other.transform.position.y, at.z);
        Assert.True(Harness.RunUntil(() => second.LastBouncedPlayer == Other, 0.5f), "no bounce");
        Assert.True(Other.IsAlive && Self.IsAlive);

        Engine.Run(3f);
        Assert.NotEqual(8f, second.lightSource.intensity);
        Assert.True(Harness.RunUntil(() => second.lightSource.intensity == 8f, 1.5f), "no explosion after the lifetime");
        Assert.True(Harness.RunUntil(() => second == null, 5f), "the exploded shot stays");
        Assert.True(shot == null && wall == null && Self.Projectiles.Count == 0);
    }

    [Fact]
    public void BKeyRunsBulletTime_TimeScaleDownToItsFloorWithTheCountdownAndBack_PitchFollows()
    {
        StartRound();
        SoundManager.Instance.CurrentAudioMode = SoundManager.AudioMode.AllSound;   // the test-client login muted it
        Hold(T.SloMo);
        Hold(T.ShootWall, 2);
        Harness.Key("x");
        AudioSource flying = Self.Projectiles[0].soundProjectileFly;
        Harness.Key("b");
        Assert.Equal(0, Self.PowerUpCount(T.SloMo));
        Assert.True(Said("Entering Bullet Time!!!"));
        Engine.Run(0.1f);
        Assert.InRange(Time.timeScale, 0.3f, 0.95f);
        Assert.InRange(flying.pitch, 0.65f, 0.98f);   // halfway between the time scale and 1
        Assert.True(Harness.RunUntil(() => Said("Bullet Time established - will last 3 seconds!!!"), 1f));
        Assert.Equal(TM.bulletTimeScale, Time.timeScale);
        Assert.True(Said("5 Seconds of Bullet Time left..."));
        Harness.Key("x");   // a sound started in bullet time
        Assert.Equal(0.6f, Self.Projectiles.Last().soundWallShoot.pitch, 3);
        Assert.True(Harness.RunUntil(() => Said("Last Second of Bullet Time!"), 4.1f));
        Assert.Equal(TM.bulletTimeScale, Time.timeScale);
        Assert.True(Harness.RunUntil(() => Said("Time/Space Continuum Re-Established!!!"), 1.5f));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void CDropsTheOwnWalls_MShowsTheMapOnTheOwnCycle_VSmokesForItsDuration_SaviorModeRefillsEmptyTypes()
    {
        StartRound();
        Hold(T.DropWall); Hold(T.Map); Hold(T.Smoke);
        Engine.Run(0.5f);
        List<WallTimer> walls = me.ActiveWalls.ToList();
        float y = walls[0].transform.position.y;
        Harness.Key("c");
        Engine.Run(0.5f);
        Assert.All(walls, w => Assert.True(w.transform.position.y < y - 0.5f, "an own wall stays"));
        Assert.Equal(0, Self.PowerUpCount(T.DropWall));

        Harness.Key("m");
        Camera map = CameraManager.Instance.CameraMap;
        Assert.True(map.gameObject.active);
        Assert.Same(Self.CycleParameters.cameraReference, ((MapCamController)map.GetComponent(typeof(MapCamController))).target);

        H.smokeDuration = 1f;
        Harness.Key("v");
        Assert.True(H.smokeGenerator.emit);
        Engine.Run(0.8f);
        Assert.True(H.smokeGenerator.emit);
        Assert.True(Harness.RunUntil(() => !H.smokeGenerator.emit, 0.4f), "the smoke does not end");

        H.isSaviorMode = true;
        Assert.True(Harness.RunUntil(() => System.Enum.GetValues(typeof(T)).Cast<T>().All(t => t == T.None || Self.PowerUpCount(t) == 1), 1.5f));
        H.UsePowerUp(T.Map);
        Engine.Run(0.7f);
        Assert.Equal(0, Self.PowerUpCount(T.Map));   // not before saviorModePowerUpTime after a use
        Assert.True(Harness.RunUntil(() => Self.PowerUpCount(T.Map) == 1, 0.6f));
        Assert.Equal(1, Self.PowerUpCount(T.Jump));
    }

    [Fact]
    public void SpeedChangesStayWithinTheirBounds_OverlappingOnesUnwindWithThePitchStack()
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
        Assert.True(Self.PowerUpCount(T.SpeedUp) == 2 && Self.PowerUpCount(T.SlowDown) == 2, "a refused change used a power-up");
        float pitch = me.audio.pitch;
        me.CurrentVelocity = 72f;
        H.ActivatePowerUp(T.SpeedUp);
        Assert.Equal(80f, me.CurrentVelocity);
        Assert.Equal(pitch + 0.08f, me.audio.pitch, 4);
        H.ActivatePowerUp(T.SlowDown);
        Assert.Equal(65f, me.CurrentVelocity);
        Assert.Equal(pitch - 0.07f, me.audio.pitch, 4);
        Assert.True(Harness.RunUntil(() => me.CurrentVelocity == 80f, 0.6f), "the slow-down does not end");
        Assert.Equal(pitch + 0.08f, me.audio.pitch, 4);
        Assert.True(Harness.RunUntil(() => me.CurrentVelocity == 72f, 0.6f), "the speed-up does not end");
        Assert.Equal(pitch, me.audio.pitch);
        me.CurrentVelocity = 17f;
        Harness.Key("down");
        Assert.Equal(2f, me.CurrentVelocity, 3);
    }

    [Fact]
    public void HandleJump_LandsOnlyWithGroundInReach_ManualJumpFliesItsTime_FallingTooFastCrashes()
    {
        StartRound();
        Hold(T.Jump, 3);
        Harness.Key("space");
        Assert.True(H.IsJumping);
        Engine.Run(0.3f);
        Assert.True(me.transform.position.y > 1f, "no arc up");
        float v = -5f;
        me.transform.position = new Vector3(me.transform.position.x, 5f, me.transform.position.z);
        H.HandleJump(0.02f, ref v);
        Assert.True(H.IsJumping);           // the ground is out of this step's reach
        me.transform.position = new Vector3(me.transform.position.x, 0.15f, me.transform.position.z);
        H.HandleJump(0.02f, ref v);
        Assert.False(H.IsJumping);
        Assert.Equal(H.StandardGameVelocity, me.CurrentVelocity);
        Assert.Equal(0f, me.transform.position.y, 3);

        H.jumpManually = true; H.jumpManuallyTime = 1f;
        Harness.Key("space");
        Assert.True(H.IsJumpingManually);
        float flying = me.transform.position.y;
        Engine.Run(0.8f);
        Assert.Equal(flying, me.transform.position.y, 3);
        Assert.True(Harness.RunUntil(() => !H.IsJumpingManually, 0.3f));
        Assert.True(Harness.RunUntil(() => !H.IsJumping, 2f), "no landing after the manual jump");

        H.jumpManually = false;
        Harness.Key("space");
        v = -100f;
        H.HandleJump(0.02f, ref v);
        Assert.False(Self.IsAlive);
    }

    [Fact]
    public void Projectile_OwnCycleIgnored_OwnWallMessage_AfterExplodingNothing_PowerUpExplodes_OthersCycleBounces_ObstacleExplodes()
    {
        StartRound();
        Hold(T.ShootWall, 2);
        Engine.Run(0.3f);
        Harness.Key("x");
        Projectile shot = Self.Projectiles[0];
        Collider otherCycle = Other.CycleParameters.collider;
        Hit(shot, me.collider);
        Assert.Null(shot.LastBouncedPlayer);
        Hit(shot, me.ActiveWalls[0].collider);
        Assert.True(Said(Self.PlayerName + " has shot one of his own traces walls ;-)"));
        Assert.Equal(8f, shot.lightSource.intensity);
        Hit(shot, otherCycle);
        Assert.Null(shot.LastBouncedPlayer);

        Harness.Key("x");
        shot = Self.Projectiles.Last();
        PowerUp p = PowerUpOf(T.Smoke);
        Hit(shot, p.icon.collider);
        Engine.Step();
        Assert.True(p == null, "the shot power-up stays");
        Hit(shot, otherCycle);
        Assert.Same(Other, shot.LastBouncedPlayer);
        Assert.NotEqual(8f, shot.lightSource.intensity);
        Hit(shot, GameObject.Find("Border_North").collider);
        Assert.Equal(8f, shot.lightSource.intensity);
    }

    [Fact]
    public void TimeManager_BulletTimeFadesInAndOutAndStopTimeFreezes_SessionWaitsFollowTheScale()
    {
        Harness.Boot();
        TM.RPCClientStartBulletTime();
        Engine.Run(0.1f);
        Assert.InRange(TM.TimeScale, 0.6f, 0.8f);
        Engine.Run(0.3f);
        Assert.Equal(0.2f, TM.TimeScale);
        Assert.Equal(0.2f, Time.timeScale);
        TM.RPCClientStartBulletTimeEnd();
        Engine.Run(0.1f);
        Assert.InRange(TM.TimeScale, 0.4f, 0.6f);
        Engine.Run(0.3f);
        Assert.Equal(1f, TM.TimeScale);
        TM.StopTime();
        Engine.Run(0.46f);
        Assert.InRange(TM.TimeScale, 0.5f, 0.7f);
        Engine.Run(0.7f);
        Assert.Equal(0f, Time.timeScale);

        bool done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.1f), () => done = true));
        Engine.Run(1f);
        Assert.False(done);                 // time stands still
        TM.StartTime();
        TM.TimeScale = 0.5f;
        Assert.True(Harness.RunUntil(() => done, 0.1f));

        done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.5f), () => done = true));
        Engine.Run(0.9f);
        Assert.False(done);                 // 0.5 s take 1 s at half speed
        Assert.True(Harness.RunUntil(() => done, 0.2f));

        done = false;
        TM.StartCoroutine(Then(TM.WaitForSecondsSessionTime(0.4f), () => done = true));
        Engine.Run(0.2f);
        TM.TimeScale = 0.25f;               // the rest stretches: 1.6 s in all
        Engine.Run(1.3f);
        Assert.False(done);
        Assert.True(Harness.RunUntil(() => done, 0.2f));
    }
}
