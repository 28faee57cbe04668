using System.Collections.Generic;
using HarmonyLib;

namespace Traqueur
{
    /// <summary>
    /// PoolWeight 0 means "never drawn": the game's monster draw is handed its tier's list without the Traqueur's
    /// setup. The rarity preset cannot say it, as Plugin.Register floors its chance at 1.
    /// </summary>
    [HarmonyPatch(typeof(EnemyDirector), nameof(EnemyDirector.PickEnemies))]
    internal static class DrawPatch
    {
        private static void Prefix(ref List<EnemySetup> enemies)
        {
            if (Plugin.CfgPoolWeight.Value > 0 || Plugin.Setup == null || !enemies.Contains(Plugin.Setup)) return;
            enemies = new List<EnemySetup>(enemies);
            enemies.Remove(Plugin.Setup);
        }
    }
}
