/*
 * Exercises the ways a player can fight back. These are a heavy object thrown at the body while it
 * pins someone, any other stun, grabbing its body, and damage up to its death, including where its
 * orb lands. Each test builds a level through Host, often starting from a pin already in place. It
 * then advances simulated time with Engine and reads the state, the sounds played and the log
 * lines.
 */
using System.Linq;
using Traqueur;
using UnityEngine;
using Xunit;

public class CounterplayTests
{
    static Enemy EnemyOf(TraqueurAI ai) => ai.GetComponent<Enemy>();
    static Transform Orb => Object.FindObjectsOfType<Transform>().SingleOrDefault(t => t.name.StartsWith("Enemy Orb"));

    /// <summary>A crate of <paramref name="mass"/> kg thrown from the side at the body at <paramref name="speed"/> m/s.</summary>
    static void Throw(TraqueurAI ai, float mass, float speed, bool tumbleBody = false)
    {
        var crate = Game.Box("Crate", Host.Body(ai) + Vector3.right * 1.2f, Vector3.one * 0.5f).gameObject;
        crate.layer = LayerMask.NameToLayer("PhysGrabObject");
        var rb = crate.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.linearVelocity = -Vector3.right * speed;
        crate.AddComponent<PhysGrabObject>();
        if (tumbleBody) crate.AddComponent<PlayerTumble>();
        Engine.Run(0.3f);
    }

    [Theory]
    [InlineData(3f, 6f, true, 4f, false, true)]
    [InlineData(1f, 6f, true, 4f, false, false)]
    [InlineData(3f, 2f, true, 4f, false, false)]
    [InlineData(3f, 6f, false, 4f, false, false)]
    [InlineData(3f, 6f, true, 0f, false, false)]
    [InlineData(3f, 6f, true, 4f, true, false)]
    public void AHeavyHitWhilePinningStunsItAndFreesTheVictim(float mass, float speed, bool pinning, float stunTime, bool tumbleBody, bool stuns)
    {
        // With HeavyMass 2 and HeavySpeed 4, the first row stuns: 3 kg at 6 m/s while pinning,
        // with StunTime 4. Each other row breaks one condition: too light, too slow, not pinning,
        // StunTime 0, or a crate carrying PlayerTumble.
        var (me, ai) = Host.Pinned(Host.Quick + $"[Counterplay]\nStunTime = {stunTime}\nHeavyMass = 2\nHeavySpeed = 4\n");
        Engine.Run(0.5f);
        if (!pinning) Assert.True(Host.RunUntil(ai, TraqueurAI.State.Patrol, 3f));
        Throw(ai, mass, speed, tumbleBody);
        Assert.Equal(stuns, ai.state == TraqueurAI.State.Stunned);
        Assert.Equal(stuns ? 1 : 0, Host.Count("Heavy hit while pinning (Crate, "));
        if (!stuns) return;
        Assert.Equal(1, Host.Played("stun"));
        // The victim is expected to be free 0.7 s later. The stun should last about StunTime: no
        // patrol for another 2.7 s, then patrol within 0.6 s more.
        Engine.Run(0.7f);
        Assert.False(me.tumble.isTumbling);
        Assert.False(Host.RunUntil(ai, TraqueurAI.State.Patrol, 2.7f));
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Patrol, 0.6f));
    }

    [Fact]
    public void AnyOtherStunAlsoDropsTheVictim()
    {
        var (me, ai) = Host.Pinned();
        // A stun set directly on the Enemy, with no thrown object, must still switch the state and
        // release the victim.
        EnemyOf(ai).StateStunned.Set(1f);
        Engine.Frame();
        Assert.Equal(TraqueurAI.State.Stunned, ai.state);
        Engine.Run(0.7f);
        Assert.False(me.tumble.isTumbling);
    }

    [Fact]
    public void AGrabIsBrokenEveryHalfSecondButNotWhileStunned()
    {
        var me = Host.Level(Host.Quick, new Vector3(-20f, 0f, -20f));
        var ai = Host.Copy(new Vector3(10f, 0f, 10f));
        var body = EnemyOf(ai).Rigidbody.physGrabObject;
        me.physGrabber.Grab(body);
        // The grab must survive 0.45 s and be gone by 0.55 s, with a single hiss.
        Engine.Run(0.45f);
        Assert.Single(body.playerGrabbing);
        Engine.Run(0.1f);
        Assert.Empty(body.playerGrabbing);
        Assert.Equal(1, Host.Played("hiss"));

        // During a 2 s stun, a fresh grab must hold for a full second.
        EnemyOf(ai).StateStunned.Set(2f);
        me.physGrabber.Grab(body);
        Engine.Run(1f);
        Assert.Single(body.playerGrabbing);
    }

    [Fact]
    public void HurtThenKilledItDropsItsVictimAndAnOrbOfItsTier()
    {
        var (me, ai) = Host.Pinned(Host.Quick + "[Spawn]\nDifficultyTier = 1\n");
        var health = EnemyOf(ai).Health;
        // 100 damage only hurts it; the 1000 that follows kills it. Every particle system of the
        // copy then plays once, the copy is despawned, and a Small orb, matching tier 1, appears
        // where the body was.
        health.Hurt(100, Vector3.zero);
        Assert.Equal(1, Host.Played("hurt"));
        Vector3 at = Host.Body(ai);
        health.Hurt(1000, Vector3.zero);
        Assert.Equal(1, Host.Played("death"));
        Assert.All(ai.transform.parent.parent.GetComponentsInChildren<ParticleSystem>(true), p => Assert.Equal(1, p.played));
        Assert.False(EnemyOf(ai).EnemyParent.Spawned);
        Assert.Equal("Enemy Orb Small", Orb.name);
        Assert.True(Vector3.Distance(at, Orb.position) < 0.1f);
        Engine.Run(0.7f);
        Assert.False(me.tumble.isTumbling);
    }

    [Theory]
    [InlineData("pit")]
    [InlineData("other")]
    public void KilledOverAPitItsOrbAppearsOnTheEdge(string over)
    {
        Host.Level(Host.Quick, new Vector3(-20f, 0f, -20f));
        var floor = Object.FindObjectsOfType<BoxCollider>().Single(b => b.name == "Floor");
        // The two floors cover x from -30 to 0 and from 3 to 33, leaving a 3 m gap.
        floor.transform.position = new Vector3(-15f, -0.5f, 0f);
        floor.size = new Vector3(30f, 1f, 60f);
        Game.Box("Floor", new Vector3(18f, -0.5f, 0f), new Vector3(30f, 1f, 60f));
        var ai = Host.Copy(new Vector3(-1f, 0f, 0f));
        var enemy = EnemyOf(ai);
        var other = new GameObject("Other spot").transform;
        // A spot already set by other code is kept, and the orb appears there.
        if (over == "other") enemy.CustomValuableSpawnTransform = other;
        Engine.Run(0.5f);
        if (over == "pit")
        {
            enemy.Rigidbody.DisableFollowPosition(5f, 0f);
            // With position following off, the body is held at x = 1.5 over the gap, so the kill
            // happens there. The orb is then expected at (-1.2, 0.6, 0) on the near edge.
            enemy.Rigidbody.rb.position = new Vector3(1.5f, 0.34f, 0f);
            Engine.Run(0.3f);
        }
        enemy.Health.Hurt(1000, Vector3.zero);

        Vector3 expected = over == "pit" ? new Vector3(-1.2f, 0.6f, 0f) : other.position;
        Assert.True(Vector3.Distance(expected, Orb.position) < 0.15f, $"orb at {Orb.position}");
        Assert.Equal(over == "pit" ? 1 : 0, Host.Count("Killed over a pit: its orb appears on the edge, at (-1.2, 0.6, 0.0)"));
        Assert.Equal(over == "other" ? 1 : 0, Host.Count("Orb spot already set by something else: left alone."));
    }
}
