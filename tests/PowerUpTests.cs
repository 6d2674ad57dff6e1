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
    static TimeManager TM { get { return Self.GameGroup.TimeManager; } }
    static PlayerData Other { get { return GameManager.Instance.CurrentGameGroup.Players.First(p => p != Self); } }

    /// <summary>A practice round from the menu; the test client makes the player computer-controlled, this setup gives it the keys.</summary>
    void StartRound()
    {
        Harness.Boot();
        Debug.Logged += (kind, text) => log.Add(text);
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found"), 10f), "the test-client login did not end");
        Harness.Click("P[r]actice");
        Self.IsUserControlled = true;
        Harness.Click("[P]lay");
        Assert.True(Harness.RunUntil(() => Self.CycleParameters != null && Self.CycleParameters.MoveCycleDigitally.CurrentVelocity > 0, 10f), "the round did not start");
        me = Self.CycleParameters.MoveCycleDigitally;
    }

    bool Said(string text) { return log.Any(l => l.Contains("Game message: " + text)); }
    Vector3 Ahead(float metres) { return me.transform.position + me.transform.forward * metres; }
    static void Hit(Component c, Collider other) { c.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.RequireReceiver); }

    static PowerUp PowerUpOf(T type)
    {
        return Object.FindObjectsOfType(typeof(PowerUp)).Cast<PowerUp>().First(p => p.powerUpType == type && p.collider.enabled);
    }

    void Hold(T type, int count = 1)
    {
        for (int i = 0; i < count; i++) Self.AddPowerUp(type);
    }

    [Fact]
    public void RidingThroughAPowerUpCollectsIt_TheIconJumpsFallsSleepsAndExplodes_AnAreaCountsWhileInside()
    {
        StartRound();
        PowerUp jump = PowerUpOf(T.Jump);
        jump.transform.position = new Vector3(me.transform.position.x, 0, Ahead(10f).z);
        GameObject icon = jump.icon;
        int before = Self.PowerUpCount(T.Jump);
        Assert.True(Harness.RunUntil(() => Self.PowerUpCount(T.Jump) > before, 1f), "not collected");
        Assert.True(Said(Self.PlayerName + " collected Jump!"));
        Assert.False(icon.rigidbody.isKinematic);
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
        area.transform.position = new Vector3(me.transform.position.x, 0, Ahead(10f).z);
        int maps = Self.PowerUpCount(T.Map);
        Assert.True(Harness.RunUntil(() => Self.PowerUpCount(T.Map) == maps + 1, 1f), "the area does not count");
        Assert.True(Harness.RunUntil(() => Self.PowerUpCount(T.Map) == maps, 1f), "the area still counts after leaving");
        Assert.True(area != null && area.icon.rigidbody.isKinematic, "an area went like a collected power-up");
    }

    [Fact]
    public void XShootsAProjectile_ItSpeedsUpBouncesOffARiderRemovesATraceWallAndExplodesAfterItsLifetime()
    {
        StartRound();
        Hold(T.ShootWall, 2);
        Harness.Key("x");
        Projectile shot = (Projectile)Object.FindObjectOfType(typeof(Projectile));
        Assert.NotNull(shot);
        Assert.Equal(1, Self.PowerUpCount(T.ShootWall));
        Assert.Contains(shot, Self.Projectiles);
        float speed = shot.velocity, z = shot.transform.position.z;
        Engine.Run(0.5f);
        Assert.True(shot.velocity > speed + 4f, "the shot does not speed up");
        Assert.InRange(Mathf.Abs(shot.transform.position.z - z), speed * 0.5f, shot.velocity * 0.5f);

        // the shot flies across the other rider's wall: the wall goes
        MoveCycleDigitally other = Other.CycleParameters.MoveCycleDigitally;
        WallTimer wall = other.ActiveWalls[0];
        shot.transform.rotation = Quaternion.Euler(0, 90, 0);
        shot.transform.position = new Vector3(wall.transform.position.x - 3f, shot.transform.position.y, wall.transform.position.z);
        float wallY = wall.transform.position.y;
        Assert.True(Harness.RunUntil(() => Said(Self.PlayerName + " has shot one of " + Other.PlayerName + "'s trace walls"), 0.5f), "no hit");
        Engine.Run(0.5f);
        Assert.True(wall.transform.position.y < wallY - 0.5f, "the shot wall does not sink away");
        Assert.True(shot.lightSource.intensity == 8f, "the shot did not explode on the wall");

        // the second shot: another rider crosses its way, it bounces off
        Harness.Key("x");
        Projectile second = Self.Projectiles.First(p => p != shot);
        second.transform.position -= me.transform.right * 8f;   // off the own lane, or the own cycle rides into it
        Vector3 at = second.transform.position + second.transform.forward * 8f;
        other.transform.position = new Vector3(at.x, other.transform.position.y, at.z);
        Assert.True(Harness.RunUntil(() => second.LastBouncedPlayer == Other, 0.5f), "no bounce");
        Assert.True(Other.IsAlive && Self.IsAlive);

        // the second shot explodes after its lifetime, then goes
        Engine.Run(3f);
        Assert.NotEqual(8f, second.lightSource.intensity);
        Assert.True(Harness.RunUntil(() => second.lightSource.intensity == 8f, 1.5f), "no explosion after the lifetime");
        Assert.True(Harness.RunUntil(() => second == null, 5f), "the exploded shot stays");
        Assert.True(shot == null && wall == null, "the shot wall or the first shot stays");
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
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
        Assert.False(TM.IsBulletTime);
    }
}
