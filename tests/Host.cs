using System;
using System.IO;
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

    /// <summary>Loads the plug-in as the loader does, over a .cfg file holding <paramref name="cfg"/> when given.</summary>
    internal static Plugin Load(string cfg = null)
    {
        Game.Reset();
        Console.SetOut(Log);
        Log.GetStringBuilder().Clear();
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Config = Path.Combine(Paths.ConfigPath, Plugin.GUID + ".cfg");
        if (cfg != null) File.WriteAllText(Config, cfg);
        return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }
}
