/*
 * Follows the hunting cycle: patrol toward the players, then a timed halt with a warning and a
 * scan. It covers hearing players and loose objects, rushing, pouncing, pinning and biting, and
 * moving away afterwards. Each test sets scan timings or positions through a config string and
 * places a player and a copy. It then advances time and watches state changes, distances, sounds
 * and log lines, with Host.RunUntil used to wait for a state within a time limit.
 */
using System.Linq;
using Photon.Pun;
using Traqueur;
using UnityEngine;
using Xunit;

public class HuntTests
{

    [Fact]
    public void ItPatrolsAtPatrolSpeedTowardThePlayersAndIsAnimated()
    {
        // Scans every 60 s keep it in patrol for the whole test.
        var me = Host.Level("[Scan]\nIntervalMin = 60\nIntervalMax = 60\n", new Vector3(20f, 0f, 20f));
        var ai = Host.Copy(new Vector3(-20f, 0f, -20f));
        // The first 2.5 s cover the spawn phase. In the next second it moves 2.5 to 2.7 m, around
        // the PatrolSpeed default of 2.6.
        Engine.Run(2.5f);
        Vector3 from = ai.transform.position;
        Engine.Run(1f);
        Assert.InRange(Vector3.Distance(from, ai.transform.position), 2.5f, 2.7f);

        int near = 0;
        // The player starts about 57 m away. Over 40 s the copy must spend more than 25 of them
        // within 25 m of the player.
        for (int i = 0; i < 40; i++)
        {
            Engine.Run(1f);
            if (Vector3.Distance(ai.transform.position, me.transform.position) < 25f) near++;
        }
        Assert.True(near > 25, $"near the player {near} s of 40");

        var model = ai.transform.parent.Find("Visuals").Find("TraqueurModel");
        var leg = model.GetComponentsInChildren<Transform>().Single(t => t.name == "leg_fl_u");
        Assert.NotEqual(Quaternion.identity, leg.localRotation);
        // The pit material's emission is read from its per-material property block and must be
        // lit.
        var pit = model.GetComponentsInChildren<MeshRenderer>().First(r => r.sharedMaterials.Contains(Kit.Materials[PrefabBuilder.M_PIT]));
        var block = new MaterialPropertyBlock();
        pit.GetPropertyBlock(block, System.Array.IndexOf(pit.sharedMaterials, Kit.Materials[PrefabBuilder.M_PIT]));
        Assert.True(block.GetColor("_EmissionColor").r > 0f);
        Assert.True(Host.Played("step") > 0 && Host.Played("click") > 0);
    }

    [Fact]
    public void EveryIntervalItHaltsWarnsAndScansThenPatrolsAgain()
    {
        // About 2 s of spawn plus IntervalMin 3 puts the warning near 5 s. Warning 1.5 starts the
        // scan at 6.5 s, and Duration 2 ends it near 8.5 s; the two InRange checks bracket these
        // times.
        Host.Level("[Scan]\nIntervalMin = 3\nIntervalMax = 3\nWarning = 1.5\nDuration = 2\n", new Vector3(-20f, 0f, -20f));
        var ai = Host.Copy(new Vector3(20f, 0f, 20f));
        var light = ai.transform.parent.GetComponentInChildren<Light>();
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Warn, 5.1f));
        Assert.InRange(Time.time - Host.Started, 4.9f, 5.1f);
        float calm = light.intensity;
        int clicks = Host.Played("click");
        Vector3 halted = ai.transform.position;
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Scan, 1.6f));
        // While scanning, its light is brighter, it clicks more than 15 times, and it stays where
        // it halted.
        Assert.True(light.intensity > calm + 0.2f);
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Patrol, 2.1f));
        Assert.True(Host.Played("click") - clicks > 15);
        Assert.True(Vector3.Distance(halted, ai.transform.position) < 0.1f);
        Assert.InRange(Time.time - Host.Started, 8.4f, 8.6f);
    }

    [Theory]
    [InlineData(0f, 0f, 6f, 1f, false)]
    [InlineData(0f, 0f, 14.5f, 3f, false)]
    [InlineData(0f, 5f, 4f, 3f, false)]
    [InlineData(-8.5f, 0f, 0f, 3f, false)]
    [InlineData(-6f, 0f, 0f, 3f, true)]
    public void ItHearsAPlayerMovingFastWithinRangeHeightAndWalls(float x, float y, float z, float speed, bool heard)
    {
        var offset = new Vector3(x, y, z);
        var me = Host.Level(Host.Quick, new Vector3(13f, 0f, 0f) + offset);
        var ai = Host.Copy(new Vector3(13f, 0f, 0f));
        // The player runs at right angles to the offset, so the distance stays about the same
        // while the speed is tested. The rows: 1 m/s is too slow, 14.5 m is too far, 5 m up is too
        // high, and to the side 8.5 m is not heard while 6 m is.
        Vector3 run = Vector3.Cross(new Vector3(x, 0f, z), Vector3.up).normalized * speed;
        Host.RunUntil(ai, TraqueurAI.State.Patrol, 3f);
        Engine.Run(4.1f, () => Host.Pace(me, run));
        Assert.Equal(heard, Host.Count("Heard Alex moving at") > 0);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ItHearsALooseObjectButNotAHeldOneAndSniffsWhereItLands(bool held)
    {
        var me = Host.Level(Host.Quick, new Vector3(-20f, 0f, -20f));
        var ai = Host.Copy(new Vector3(-13f, 0f, 0f));
        var crate = Game.Box("Crate", new Vector3(-13f, 0.25f, 5f), Vector3.one * 0.5f).gameObject;
        crate.layer = LayerMask.NameToLayer("PhysGrabObject");
        var rb = crate.AddComponent<Rigidbody>();
        var prop = crate.AddComponent<PhysGrabObject>();
        // A held crate is ignored. A loose crate pushed at 4 m/s during the scan is heard once,
        // and the sniff where it lands lasts 3.9 to 4.1 s with one sniff sound.
        if (held) me.physGrabber.Grab(prop);
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Scan, 4.1f));
        rb.linearVelocity = new Vector3(4f, 0f, 0f);
        Assert.Equal(!held, Host.RunUntil(ai, TraqueurAI.State.Sniff, 2.5f));
        Assert.Equal(held ? 0 : 1, Host.Count("Heard an object: Crate"));
        if (held) return;
        Assert.False(Host.RunUntil(ai, TraqueurAI.State.Patrol, 3.9f));
        Assert.Equal(1, Host.Played("sniff"));
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Patrol, 0.2f));
    }

    [Fact]
    public void ItDoesNotHearTheBodyOfAnotherCopyOrItsOwnMovingFast()
    {
        Host.Level(Host.Quick, new Vector3(-20f, 0f, -20f));
        var ai = Host.Copy(new Vector3(-13f, 0f, 0f));
        var other = Host.Copy(new Vector3(-13f, 0f, 5f));
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Scan, 4.1f));
        Engine.Run(0.5f);
        // Another copy's body, and then its own, is pushed at 5 m/s with position following off.
        // Neither may be heard or start a crouch.
        foreach (var copy in new[] { other, ai })
        {
            var body = copy.transform.parent.Find("Rigidbody");
            body.GetComponent<EnemyRigidbody>().DisableFollowPosition(0.4f, 0f);
            body.GetComponent<Rigidbody>().linearVelocity = new Vector3(5f, 0f, 0f);
            Engine.Run(0.4f);
        }
        Assert.Equal((0, 0), (Host.Count("Heard an object"), Host.Count("-> Crouch")));
    }

    [Fact]
    public void ItRushesAtRushSpeedToWhatItHeardBeyondPounceRangeThenListensAgain()
    {
        var me = Host.Level(Host.Quick, new Vector3(-13f, 0f, 11f));
        var ai = Host.Copy(new Vector3(-13f, 0f, 0f));
        // The player is 11 m away, beyond pounce range, and paces at 3 m/s, which brings on a
        // rush. After 0.3 s it covers 4.3 to 4.6 m per second. It then stops within 2 m of the
        // player to scan again.
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Rush, 6f, () => Host.Pace(me, Vector3.right * 3f)));
        Engine.Run(0.3f);
        Vector3 from = ai.transform.position;
        Engine.Run(1f);
        Assert.InRange(Vector3.Distance(from, ai.transform.position), 4.3f, 4.6f);
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Scan, 2f));
        Assert.True(Vector3.Distance(ai.transform.position, me.transform.position) < 2f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void APounceOnItsPreyPinsAndBitesItThenSparesIt(bool multiplayer)
    {
        var (me, ai) = Host.Crouching();
        PhotonNetwork.InRoom = multiplayer;
        Assert.Equal(1, Host.Played("hiss"));
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Leap, 0.3f));
        Assert.Equal(1, Host.Played("screech"));
        float top = 0f;
        // The body's highest point is tracked during the leap and must pass 0.9 before the pin.
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Pin, 2f, () => top = Mathf.Max(top, Host.Body(ai).y)));
        Assert.True(top > 0.9f);
        Assert.Contains("Pinned Alex", Host.Log.ToString());
        Assert.True(me.tumble.isTumbling);
        Assert.Equal(1, Host.Played("land"));

        Engine.Run(0.35f);
        // The bite of 40 takes health to 60 within 0.35 s. The pin then ends between 2.45 and 2.55
        // s after it began.
        Assert.Equal((60, 1, 1), (me.playerHealth.health, Host.Count("Bit Alex (40)."), Host.Played("bite")));
        Assert.True(me.physGrabber.specialGrabPowersDisabled > 0f);
        Assert.False(Host.RunUntil(ai, TraqueurAI.State.Patrol, 2.1f));
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Patrol, 0.1f));

        Engine.Run(0.7f);
        Engine.Run(4f, () => Host.Pace(me, Vector3.right * 3f));
        // After release it scans again, yet the pacing victim is not heard: the only Heard line is
        // the one from before the pounce.
        Assert.Contains("Patrol -> Scan", Host.Log.ToString().Split("Pin -> Patrol")[1]);
        Assert.Equal(1, Host.Count("Heard Alex"));
    }

    [Fact]
    public void ALeapIsCappedAtPounceRangeAndOneThatMissesEndsInASniff()
    {
        var (me, ai) = Host.Crouching();
        Vector3 from = Host.Body(ai);
        // The player is moved 12 m ahead. The leap still covers only 7 to 7.6 m flat, and the miss
        // ends in a sniff.
        me.transform.position = from + new Vector3(0f, -0.34f, 12f);
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Sniff, 2f));
        Assert.InRange(U.Flat(Host.Body(ai) - from).magnitude, 7f, 7.6f);
        Assert.DoesNotContain("Pinned", Host.Log.ToString());
    }

    [Fact]
    public void AfterReleasingItsVictimItPatrolsFarFromThem()
    {
        var (me, ai) = Host.Pinned();
        // Long scan intervals and a patrol speed of 6 let it roam. Within 8 s it must get more
        // than 25.5 m from where the victim was released.
        Plugin.CfgScanMin.Value = Plugin.CfgScanMax.Value = 60f;
        Plugin.CfgPatrolSpeed.Value = 6f;
        Assert.True(Host.RunUntil(ai, TraqueurAI.State.Patrol, 3f));
        Vector3 released = me.transform.position;
        float farthest = 0f;
        Engine.Run(8f, () => farthest = Mathf.Max(farthest, Vector3.Distance(ai.transform.position, released)));
        Assert.True(farthest > 25.5f, $"farthest {farthest}");
    }

    [Fact]
    public void APinWhoseVictimLeftEndsInASniff()
    {
        var (me, ai) = Host.Pinned();
        // A disabled victim must end the pin on the very next frame.
        me.isDisabled = true;
        Engine.Frame();
        Assert.Equal(TraqueurAI.State.Sniff, ai.state);
    }
}
