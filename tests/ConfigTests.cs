/*
 * Checks the config life cycle and the language setting. A first load must write every section
 * with its default value and its comment. An edited file must be read back with out-of-range
 * values corrected and saved again. An old BalanceVersion must move only the untouched old
 * defaults. The spawned copy's name must follow the game's selected locale, or a Language value
 * when one is forced.
 */
using System.IO;
using System.Linq;
using Traqueur;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void FirstLoadWritesEverySettingAndAnEditedFileIsReadBackWithinItsRules()
    {
        Host.Load();
        string written = File.ReadAllText(Host.Config);
        foreach (var key in new[] { "[Traqueur]", "Health = 300", "PatrolSpeed = 2.6", "[Scan]", "IntervalMin = 11", "RangeThroughWalls = 7",
            "[Attack]", "BiteDamage = 40", "SpareTime = 12", "[Counterplay]", "HeavyMass = 2", "[Spawn]", "BonusChance = 0", "PoolWeight = 100",
            "DifficultyTier = 3", "[Debug]", "EnableSpawnKey = false", "SpawnKey = F5", "[Language]", "Language = Auto", "BalanceVersion = 2" })
            Assert.Contains(key, written);
        Assert.Contains("# Hit points.", written);

        // Health 5 is below the allowed range, so it is expected back as 10, both in memory and in
        // the rewritten file. PatrolSpeed 4 is kept. The unknown language code xx falls back to
        // Auto.
        Host.Load("[Internal]\nBalanceVersion = 2\n[Traqueur]\nHealth = 5\nPatrolSpeed = 4\n[Language]\nLanguage = xx\n");
        Assert.Equal(10, Plugin.CfgHealth.Value);
        Assert.Equal(4f, Plugin.CfgPatrolSpeed.Value);
        Assert.Equal("Auto", Lang.Cfg.Value);
        Assert.Contains("Health = 10", File.ReadAllText(Host.Config));
    }

    [Fact]
    public void BalanceUpdateMovesOnlyTheUneditedOldDefaults()
    {
        // The file is written at BalanceVersion 0. RushSpeed 5.5, IntervalMin 8, IntervalMax 12,
        // Warning 1, Grace 0.3, Range 15, PounceRange 8, PinTime 3 and BiteDamage 60 are expected
        // to become 4.5, 11, 16, 1.5, 0.5, 13, 7, 2.5 and 40. PatrolSpeed 4 and both Counterplay
        // values stay as written, and the file is saved at version 2.
        const string before = "[Internal]\nBalanceVersion = 0\n[Traqueur]\nPatrolSpeed = 4\nRushSpeed = 5.5\n"
            + "[Scan]\nIntervalMin = 8\nIntervalMax = 12\nWarning = 1\nGrace = 0.3\nRange = 15\n"
            + "[Attack]\nPounceRange = 8\nPinTime = 3\nBiteDamage = 60\n[Counterplay]\nHeavyMass = 5\nHeavySpeed = 6\n";
        Host.Load(before);
        Assert.Equal(4f, Plugin.CfgPatrolSpeed.Value);
        Assert.Equal(new[] { 4.5f, 11f, 16f, 1.5f, 0.5f, 13f, 7f, 2.5f },
            new[] { Plugin.CfgRushSpeed, Plugin.CfgScanMin, Plugin.CfgScanMax, Plugin.CfgWarn, Plugin.CfgGrace, Plugin.CfgRange, Plugin.CfgPounce, Plugin.CfgPinTime }
                .Select(e => e.Value));
        Assert.Equal(40, Plugin.CfgBite.Value);
        Assert.Equal((5f, 6f), (HeavyImpact.MinMass, HeavyImpact.MinSpeed));
        string saved = File.ReadAllText(Host.Config);
        Assert.Contains("BalanceVersion = 2", saved);

        // The file is already at version 2, so nothing is moved and PatrolSpeed 3 survives.
        Host.Load("[Internal]\nBalanceVersion = 2\n[Traqueur]\nPatrolSpeed = 3\n");
        Assert.Equal(3f, Plugin.CfgPatrolSpeed.Value);
    }

    [Fact]
    public void SpawnedCopiesAreNamedInTheSelectedLanguage()
    {
        Host.Load();
        Game.AddPlayer("Alex", new Vector3(0f, 0f, -20f), true);
        Game.GenerateLevel();
        var parent = Object.FindObjectsOfType<EnemyParent>().Single();
        // An unknown locale and a null locale both fall back to Stalker. Each switch gets 1.1 s of
        // play before the name is checked.
        foreach (var (locale, name) in new[] { ("fr-CA", "Traqueur"), ("zh_TW", "追獵者"), ("es-MX", "Acechador"), ("pt-BR", "Perseguidor"),
            ("xx", "Stalker"), (null, "Stalker") })
        {
            LocalizationSettings.SelectedLocale = locale == null ? null : Locale.CreateLocale(locale);
            Engine.Run(1.1f);
            Assert.Equal(name, parent.enemyName);
        }

        // A Language value other than Auto wins over the game's locale: de gives Pirscher even
        // though fr is selected.
        Lang.Cfg.Value = "de";
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr");
        Engine.Run(1.1f);
        Assert.Equal("Pirscher", parent.enemyName);
    }
}
