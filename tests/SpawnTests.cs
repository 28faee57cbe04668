/*
 * Covers the ways copies enter a level: the random bonus copy, the debug spawn key, and a copy the
 * game's draw places too close to a player. Tests load a config, add one player and generate a
 * level. They then advance time and read the copies present and the log.
 */
using System.Linq;
using Photon.Pun;
using Traqueur;
using UnityEngine;
using Xunit;

public class SpawnTests
{
    static EnemyParent[] Copies => Object.FindObjectsOfType<EnemyParent>();
    static Vector3 Body(EnemyParent p) => p.Enemy.Rigidbody.transform.position;

    [Fact]
    public void TheBonusCopySpawnsOncePerLevelAwayFromThePlayers()
    {
        Host.Load("[Spawn]\nBonusChance = 100\n");
        var me = Game.AddPlayer("Alex", new Vector3(0f, 0f, -20f), true);
        Game.GenerateLevel(true, false);
        // No copy exists 3.5 s after generation. One exists by 5 s, at least MinPlayerDistance
        // from the player.
        Engine.Run(3.5f);
        Assert.Empty(Copies);
        Engine.Run(1.5f);
        var copy = Copies.Single();
        Assert.Equal(1, Host.Count("Bonus copy spawned at"));
        Assert.True(Vector3.Distance(Body(copy), me.transform.position) >= Plugin.MinPlayerDistance);

        // Destroying the level and the copy, then generating again, gives a second bonus spawn, so
        // the once-per-level limit resets with each level.
        Object.Destroy(LevelGenerator.Instance.gameObject);
        Object.Destroy(copy.gameObject);
        Engine.Frame();
        Game.GenerateLevel(true, false);
        Engine.Run(5f);
        Assert.Equal(2, Host.Count("Bonus copy spawned at"));
    }

    [Theory]
    [InlineData("BonusChance = 0\n", true, false, false)]
    [InlineData("", false, false, false)]
    [InlineData("", true, true, false)]
    [InlineData("", true, false, true)]
    public void NoBonusCopyWhenOffOrAlreadyThereOrAsClientOrOutsideALevel(string cfg, bool isLevel, bool drawn, bool client)
    {
        // The rows are: bonus off, not a level, a copy already drawn (which must stay the only
        // one), and running as a client in a room.
        Host.Load("[Spawn]\nBonusChance = 100\n" + cfg);
        PhotonNetwork.InRoom = client;
        PhotonNetwork.IsMasterClient = !client;
        Game.AddPlayer("Alex", new Vector3(0f, 0f, -20f), true);
        Game.GenerateLevel(isLevel, drawn);
        Engine.Run(6f);
        Assert.Equal(0, Host.Count("Bonus copy spawned at"));
        Assert.Equal(drawn ? 1 : 0, Copies.Length);
    }

    [Fact]
    public void TheDebugKeySpawnsInFrontOfTheHostAndBringsTheSameCopyBack()
    {
        Host.Load("[Debug]\nEnableSpawnKey = true\n");
        var me = Game.AddPlayer("Alex", new Vector3(0f, 0f, -20f), true);
        Game.GenerateLevel(true, false);
        void Press() { Input.Press(KeyCode.F5); Engine.Frame(); }

        // The first press spawns 4 m ahead of the player, at height 0.1, turned to face them.
        Press();
        var copy = Copies.Single();
        Assert.Equal(new Vector3(0f, 0.1f, -16f), copy.Enemy.transform.position);
        Assert.True(Vector3.Dot(copy.Enemy.transform.forward, -Vector3.forward) > 0.99f);

        Engine.Run(3f);
        me.transform.position = new Vector3(5f, 0f, 0f);
        me.transform.rotation = Quaternion.LookRotation(Vector3.right);
        // After the player turns to +x, two presses in a row move the same copy once, to 4 m ahead
        // at (9, 0.1, 0), and restart its Spawn state.
        Press();
        Press();
        Assert.Equal(1, Host.Count("[Debug] Traqueur brought to"));
        Assert.Same(copy, Copies.Single());
        Assert.True(Vector3.Distance(new Vector3(9f, 0.1f, 0f), copy.Enemy.transform.position) < 0.1f);
        Assert.Equal(TraqueurAI.State.Spawn, copy.GetComponentInChildren<TraqueurAI>().state);

        // The key spawns a despawned copy again rather than replacing it.
        copy.Despawn();
        Engine.Run(1f);
        Press();
        Assert.True(copy.Spawned);

        Engine.Run(1f);
        // Outside a level, and as a non-host in a room, the key only logs why it did nothing. With
        // the key disabled it logs nothing at all.
        Game.InLevel = false;
        Press();
        Assert.Equal(1, Host.Count("[Debug] Spawn key only works inside a level."));
        Engine.Run(1f);
        PhotonNetwork.InRoom = true;
        PhotonNetwork.IsMasterClient = false;
        Press();
        Assert.Equal(1, Host.Count("[Debug] Only the host can spawn the Traqueur."));
        Engine.Run(1f);
        Plugin.CfgDebugSpawn.Value = false;
        string before = Host.Log.ToString();
        Press();
        Assert.Equal(before, Host.Log.ToString());
    }

    [Fact]
    public void ACopyTheDrawPlacedNearAPlayerMovesToAQuietPointThenPatrols()
    {
        Host.Load();
        var me = Game.AddPlayer("Alex", new Vector3(0f, 0f, -20f), true);
        Game.GenerateLevel(true, false);
        // Spawned 4 m from the player, the copy must end up at least MinPlayerDistance away. It
        // must still be in Spawn at 1.9 s and patrolling by 2.1 s.
        var copy = REPOLib.Modules.Enemies.SpawnEnemy(Plugin.Setup, new Vector3(0f, 0f, -16f), Quaternion.identity, false).Single();
        Assert.True(Vector3.Distance(Body(copy), me.transform.position) >= Plugin.MinPlayerDistance);

        var ai = copy.GetComponentInChildren<TraqueurAI>();
        Engine.Run(1.9f);
        Assert.Equal(TraqueurAI.State.Spawn, ai.state);
        Engine.Run(0.2f);
        Assert.Equal(TraqueurAI.State.Patrol, ai.state);
        Assert.Contains("[Traqueur] Spawn -> Patrol", Host.Log.ToString());
    }
}
