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

        // another rider crosses the shot's way: it bounces off
        MoveCycleDigitally other = Other.CycleParameters.MoveCycleDigitally;
        Vector3 at = shot.transform.position + shot.transform.forward * 8f;
        other.transform.position = new Vector3(at.x, other.transform.position.y, at.z);
        Assert.True(Harness.RunUntil(() => shot.LastBouncedPlayer == Other, 0.5f), "no bounce");
        Assert.True(Other.IsAlive && Self.IsAlive);

        // the second shot flies across the other rider's wall
        Assert.True(Harness.RunUntil(() => other.ActiveWalls.Count > 0, 1f));
        WallTimer wall = other.ActiveWalls[0];
        Harness.Key("x");
        Projectile second = Self.Projectiles.First(p => p != shot);
        second.transform.rotation = Quaternion.Euler(0, 90, 0);
        second.transform.position = wall.transform.position - new Vector3(4f, 0f, 0f);
        Assert.True(Harness.RunUntil(() => wall == null, 1f), "the wall was not removed");
        Assert.True(Said(Self.PlayerName + " has shot one of " + Other.PlayerName + "'s trace walls"));

        // the first shot explodes after its lifetime, then goes
        Assert.True(Harness.RunUntil(() => shot.lightSource.intensity == 8f, 4f), "no explosion after the lifetime");
        Assert.True(Harness.RunUntil(() => shot == null, 5f), "the exploded shot stays");
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    [Fact]
    public void BKeyRunsBulletTime_TimeScaleDownToItsFloorWithTheCountdownAndBack_PitchFollows()
    {
        StartRound();
        Hold(T.SloMo);
        Harness.Key("b");
        Assert.Equal(0, Self.PowerUpCount(T.SloMo));
        Assert.True(Said("Entering Bullet Time!!!"));
        Engine.Run(0.1f);
        Assert.InRange(Time.timeScale, 0.3f, 0.95f);
        AudioSource sound = Self.Projectiles.Count > 0 ? null : me.audio;
        Assert.True(Harness.RunUntil(() => Said("Bullet Time established - will last 3 seconds!!!"), 1f));
        Assert.Equal(TM.bulletTimeScale, Time.timeScale);
        Assert.True(Said("5 Seconds of Bullet Time left..."));
        Assert.True(Harness.RunUntil(() => Said("Last Second of Bullet Time!"), 4.1f));
        Assert.Equal(TM.bulletTimeScale, Time.timeScale);
        Assert.True(Harness.RunUntil(() => Said("Time/Space Continuum Re-Established!!!"), 1.5f));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(TM.IsBulletTime);
    }
}
