using System;
using System.IO;
using System.Linq;
using BepInEx;
using Traqueur;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the loader and the game do for a test: a fresh scene, a config folder, the plug-in loaded.</summary>
internal static class Host
{
    internal static readonly StringWriter Log = new StringWriter();
    internal static string Config;
    /// <summary>When the last copy was spawned.</summary>
    internal static float Started;

    /// <summary>Loads the plug-in as the loader does, over a .cfg file holding <paramref name="cfg"/> when given.</summary>
    internal static Plugin Load(string cfg = null)
    {
        Game.Reset();
        UnityEngine.Random.InitState(1);
        Console.SetOut(Log);
        Log.GetStringBuilder().Clear();
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Config = Path.Combine(Paths.ConfigPath, Plugin.GUID + ".cfg");
        if (cfg != null) File.WriteAllText(Config, cfg);
        return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    internal static int Count(string line) => Log.ToString().Split(line).Length - 1;

    /// <summary>How many times a clip whose name starts with <paramref name="clip"/> was played.</summary>
    internal static int Played(string clip) => AudioSource.Played.Count(c => c.name.StartsWith(clip));

    /// <summary>The plug-in over <paramref name="cfg"/>, a plain level, and the local player Alex at <paramref name="at"/>.</summary>
    internal static PlayerAvatar Level(string cfg, Vector3 at)
    {
        Load(cfg);
        var me = Game.AddPlayer("Alex", at, true);
        Game.GenerateLevel(true, false);
        return me;
    }

    /// <summary>A copy that keeps its spawn point, as the bonus copy and the debug key's do.</summary>
    internal static TraqueurAI Copy(Vector3 at)
    {
        TraqueurAI.SkipTeleportUntil = Time.time + 5f;
        Started = Time.time;
        return REPOLib.Modules.Enemies.SpawnEnemy(Plugin.Setup, at, Quaternion.identity, false).Single().GetComponentInChildren<TraqueurAI>();
    }

    /// <summary>Runs frames until the copy is in <paramref name="state"/>, for at most <paramref name="max"/> seconds.</summary>
    internal static bool RunUntil(TraqueurAI ai, TraqueurAI.State state, float max, Action each = null)
    {
        for (float end = Time.time + max; ai.state != state && Time.time < end;)
        {
            each?.Invoke();
            Engine.Frame();
        }
        return ai.state == state;
    }

    /// <summary>Scans every 2 s with no warning; a slow patrol keeps the copy near its spawn point.</summary>
    internal const string Quick = "[Traqueur]\nPatrolSpeed = 0.5\n[Scan]\nIntervalMin = 2\nIntervalMax = 2\nWarning = 0\n";

    /// <summary>Runs back and forth at <paramref name="velocity"/>, a second each way.</summary>
    internal static void Pace(PlayerAvatar p, Vector3 velocity) =>
        p.transform.position += velocity * (Time.time % 2f < 1f ? Time.deltaTime : -Time.deltaTime);

    /// <summary>A copy 5 m from Alex, who runs until it hears him and crouches to pounce; then he stands still.</summary>
    internal static (PlayerAvatar me, TraqueurAI ai) Crouching(string cfg = Quick)
    {
        var me = Level(cfg, new Vector3(-13f, 0f, 5f));
        var ai = Copy(new Vector3(-13f, 0f, 0f));
        Assert.True(RunUntil(ai, TraqueurAI.State.Crouch, 6f, () => Pace(me, Vector3.right * 3f)));
        return (me, ai);
    }

    /// <summary>The crouching copy pounces on Alex and pins him.</summary>
    internal static (PlayerAvatar me, TraqueurAI ai) Pinned(string cfg = Quick)
    {
        var (me, ai) = Crouching(cfg);
        Assert.True(RunUntil(ai, TraqueurAI.State.Pin, 2f));
        return (me, ai);
    }

    internal static Vector3 Body(TraqueurAI ai) => ai.transform.parent.Find("Rigidbody").position;
}
