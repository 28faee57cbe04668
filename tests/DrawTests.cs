/*
 * Checks how the copy takes part in the game's enemy draw. It must go only into the list of its
 * configured tier. At PoolWeight 0 it must never be drawn, while the bonus spawn still works on
 * its own.
 */
using System.Linq;
using Traqueur;
using UnityEngine;
using Xunit;

public class DrawTests
{
    /// <summary>The share of draws, out of 4000, that pick the Traqueur beside three vanilla monsters of chance 100.</summary>
    static float Share()
    {
        var director = EnemyDirector.instance;
        for (int i = 0; i < 3; i++)
        {
            var vanilla = ScriptableObject.CreateInstance<EnemySetup>();
            vanilla.rarityPreset = ScriptableObject.CreateInstance<RarityPreset>();
            vanilla.rarityPreset.chance = 100f;
            director.enemiesDifficulty3.Add(vanilla);
        }
        int picked = 0;
        for (int i = 0; i < 4000; i++)
        {
            director.AmountSetup();
            // Every draw must fill exactly amount3 entries, so the share is counted over a fixed
            // number of slots.
            Assert.Equal(director.amount3, director.enemyList.Count);
            picked += director.enemyList.Count(s => s == Plugin.Setup);
        }
        return picked / 4000f;
    }

    [Fact]
    public void ItIsRegisteredInTheDrawOfItsTier()
    {
        Host.Load("[Spawn]\nDifficultyTier = 2\n");
        var director = EnemyDirector.instance;
        Assert.Equal((0, 1, 0), (director.enemiesDifficulty1.Count, director.enemiesDifficulty2.Count(s => s == Plugin.Setup), director.enemiesDifficulty3.Count));
    }

    [Fact]
    public void AtWeight0ItIsNeverDrawnButTheBonusCopyStillComes()
    {
        Host.Load("[Spawn]\nPoolWeight = 0\nBonusChance = 100\n");
        // Weight 0 with BonusChance 100 must give a share of exactly 0 and still one bonus copy
        // after 5 s.
        Assert.Equal(0f, Share());
        Game.AddPlayer("Alex", new Vector3(0f, 0f, -20f), true);
        Game.GenerateLevel(true, false);
        Engine.Run(5f);
        Assert.Equal(1, Host.Count("Bonus copy spawned at"));
    }
}
