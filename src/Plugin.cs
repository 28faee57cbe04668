using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.AI;

namespace Traqueur
{
    /// <summary>
    /// Traqueur - a REPO monster that hunts by hearing.
    ///
    /// Every so often it warns, then freezes and scans around where it is standing. It hears players who move too
    /// fast, and thrown or falling objects that are fast enough.
    ///
    /// Within the pounce range it pounces on what it heard and pins it for a while with a bite. Further away it
    /// rushes there. When it caught nothing it sniffs around where it landed for a while. After pinning someone it
    /// ignores them for a while.
    ///
    /// Counterplay: a heavy hit while it pins someone stuns it and frees the victim.
    ///
    /// Built in code and registered with REPOLib.
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "zenmelia.repo.traqueur";
        public const string NAME = "Traqueur";
        public const string VERSION = "1.1.1";

        internal const int DefaultTier = 3;

        internal const KeyCode DefaultKey = KeyCode.F5;

        internal static ConfigEntry<int> CfgHealth;
        internal static ConfigEntry<int> CfgBite;
        internal static ConfigEntry<float> CfgPatrolSpeed;
        internal static ConfigEntry<float> CfgRushSpeed;
        internal static ConfigEntry<float> CfgScanMin, CfgScanMax;
        internal static ConfigEntry<float> CfgWarn, CfgScanTime, CfgGrace;
        internal static ConfigEntry<float> CfgThreshold, CfgRange, CfgObjectSpeed;
        internal static ConfigEntry<float> CfgPounce, CfgPinTime, CfgSniff, CfgStunTime;
        internal static ConfigEntry<float> CfgHeavyMass, CfgHeavySpeed;
        internal static ConfigEntry<float> CfgWallRange, CfgSpare;

        // Versioned "factory defaults": an update moves a value you never edited to its new default, and never
        // touches one you did edit.
        private static ConfigEntry<int> balance;
        private const int BalanceVersion = 2;

        internal static Plugin Instance;
        internal static ManualLogSource Log;

        internal static ConfigEntry<int> CfgPoolWeight;                          // 0 = off.
        // Chance (%) per level to get an extra copy, only when the normal draw did not pick it.
        internal static ConfigEntry<int> CfgSpawnChance;
        internal static ConfigEntry<int> CfgDifficulty;                          // size of the orb it drops (1-3)

        // Debug, default off, host only.
        internal static ConfigEntry<bool> CfgDebugSpawn;
        internal static ConfigEntry<KeyCode> CfgDebugSpawnKey;

        // A spawn point must be at least this far from every player.
        internal const float MinPlayerDistance = 15f;

        internal static EnemySetup Setup;          // registered as EnemyContent in Register()
        internal static GameObject Prefab;         // the fully built, inactive prefab

        private Harmony harmony;
        private static GameObject holder;          // holds the prefab instances while they are being built
        private LevelGenerator handledLevel;       // the level whose spawn draw was already acted on
        private float nextSpawnTry;

        // One bonus roll per level.
        private bool rolled;

        private float lastDebugSpawn = -10f;
        private float levelReadyTime = -1f;

        private static void BindModConfig(ConfigFile c)
        {
            CfgHealth = c.Bind(NAME, "Health", 300, new ConfigDescription("Hit points.", new AcceptableValueRange<int>(10, 3000)));

            CfgPatrolSpeed = c.Bind(NAME, "PatrolSpeed", 2.6f, new ConfigDescription("Patrol speed (m/s).", new AcceptableValueRange<float>(0.5f, 10f)));
            CfgRushSpeed = c.Bind(NAME, "RushSpeed", 4.5f, new ConfigDescription("Speed when it rushes to where it heard something beyond pounce range (m/s).", new AcceptableValueRange<float>(0.5f, 12f)));

            CfgScanMin = c.Bind("Scan", "IntervalMin", 11f, new ConfigDescription("A scan every IntervalMin to IntervalMax seconds...", new AcceptableValueRange<float>(2f, 60f)));
            CfgScanMax = c.Bind("Scan", "IntervalMax", 16f, new ConfigDescription("...", new AcceptableValueRange<float>(2f, 60f)));
            CfgWarn = c.Bind("Scan", "Warning", 1.5f, new ConfigDescription("Warning before a scan: the pits glow, the clicks speed up (s).", new AcceptableValueRange<float>(0f, 5f)));
            CfgScanTime = c.Bind("Scan", "Duration", 2f, new ConfigDescription("Length of a scan (s).", new AcceptableValueRange<float>(0.5f, 10f)));
            CfgGrace = c.Bind("Scan", "Grace", 0.5f, new ConfigDescription("Nothing is detected during the first part of a scan (s).", new AcceptableValueRange<float>(0f, 2f)));
            CfgThreshold = c.Bind("Scan", "MoveThreshold", 1.2f, new ConfigDescription("Detects players moving faster than this (m/s, averaged over 0.3 s).", new AcceptableValueRange<float>(0.1f, 6f)));
            CfgRange = c.Bind("Scan", "Range", 13f, new ConfigDescription("Hearing range of a scan, in the open (m).", new AcceptableValueRange<float>(3f, 50f)));
            CfgObjectSpeed = c.Bind("Scan", "ObjectSpeed", 3f, new ConfigDescription("Thrown or falling objects faster than this attract it (held objects never do) (m/s).", new AcceptableValueRange<float>(0.5f, 20f)));

            CfgPounce = c.Bind("Attack", "PounceRange", 7f, new ConfigDescription("Pounces on what it heard within this range (m), otherwise rushes there.", new AcceptableValueRange<float>(2f, MinPlayerDistance)));
            CfgPinTime = c.Bind("Attack", "PinTime", 2.5f, new ConfigDescription("Pins its victim this long (s).", new AcceptableValueRange<float>(0.5f, MinPlayerDistance)));
            CfgBite = c.Bind("Attack", "BiteDamage", 40, new ConfigDescription("Damage of the bite when it pins someone.", new AcceptableValueRange<int>(0, 200)));
            CfgSniff = c.Bind("Attack", "SniffTime", 4f, new ConfigDescription("Sniffs this long where it landed when it caught nothing (s).", new AcceptableValueRange<float>(0f, 20f)));

            CfgStunTime = c.Bind("Counterplay", "StunTime", 4f, new ConfigDescription("A heavy hit while it pins someone stuns it this long and frees the victim (s).", new AcceptableValueRange<float>(0f, 30f)));
            CfgHeavyMass = c.Bind("Counterplay", "HeavyMass", 2f, new ConfigDescription("A heavy hit = a thrown or swung object of at least this mass (kg)...", new AcceptableValueRange<float>(0.1f, 50f)));
            CfgHeavySpeed = c.Bind("Counterplay", "HeavySpeed", 4f, new ConfigDescription("...hitting it at least this fast (m/s).", new AcceptableValueRange<float>(0.5f, 30f)));

            CfgWallRange = c.Bind("Scan", "RangeThroughWalls", 7f, new ConfigDescription("Hearing range of a scan for players it has no line of sight to (m).", new AcceptableValueRange<float>(0f, 50f)));
            CfgSpare = c.Bind("Attack", "SpareTime", 12f, new ConfigDescription("After pinning someone it ignores them this long and patrols away from them (s).", new AcceptableValueRange<float>(0f, 120f)));

            balance = c.Bind("Internal", "BalanceVersion", 0, new ConfigDescription("Do not edit: lets an update move the values you never changed to its new defaults.", null));
            if (balance.Value < BalanceVersion)
            {
                Rebalance(CfgPatrolSpeed, 3f);
                Rebalance(CfgRushSpeed, 5.5f);
                Rebalance(CfgScanMin, 8f);
                Rebalance(CfgScanMax, 12f);
                Rebalance(CfgWarn, 1f);
                Rebalance(CfgGrace, 0.3f);
                Rebalance(CfgRange, 15f);
                Rebalance(CfgPounce, 8f);
                Rebalance(CfgPinTime, 3f);
                Rebalance(CfgBite, 60);
                balance.Value = BalanceVersion;
            }

            // Read once; the heavy-hit rule lives in HeavyImpact.
            HeavyImpact.MinMass = CfgHeavyMass.Value;
            HeavyImpact.MinSpeed = CfgHeavySpeed.Value;
        }

        /// <summary>
        /// A value still on the old default is moved to the new default; any other value was chosen and is kept.
        /// </summary>
        private static void Rebalance<T>(ConfigEntry<T> e, T oldDefault)
        {
            if (EqualityComparer<T>.Default.Equals(e.Value, oldDefault)) e.Value = (T)e.DefaultValue;
        }

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            CfgSpawnChance = Config.Bind("Spawn", "BonusChance", 0,
                new ConfigDescription("Optional extra copy ON TOP of the level's monsters: chance (%) per level, only if the normal draw did not pick it. 0 = off.", new AcceptableValueRange<int>(0, 100)));
            CfgPoolWeight = Config.Bind("Spawn", "PoolWeight", 100,
                new ConfigDescription("Weight in the game's normal monster draw: it takes the place of a vanilla pick, never adds one. 100 = as likely as a standard vanilla monster, 0 = never drawn. Needs a restart.", new AcceptableValueRange<int>(0, 300)));
            CfgDifficulty = Config.Bind("Spawn", "DifficultyTier", DefaultTier,
                new ConfigDescription("Enemy tier (1-3): size of the orb it drops. Needs a restart.", new AcceptableValueRange<int>(1, 3)));

            CfgDebugSpawn = Config.Bind("Debug", "EnableSpawnKey", false, "Host only: the key brings the Traqueur 4 m in front of you (or spawns it).");
            CfgDebugSpawnKey = Config.Bind("Debug", "SpawnKey", DefaultKey, "Debug spawn key.");

            BindModConfig(Config);
            Lang.Bind(Config);

            harmony = new Harmony(GUID);
            harmony.PatchAll(typeof(Plugin).Assembly);
            try
            {
                Kit.Init();
                Prefab = PrefabBuilder.Build();
                Register();

                Log.LogInfo($"{NAME} v{VERSION} loaded: enemy prefab built and registered with REPOLib.");
            }
            catch (System.Exception e)
            {
                Log.LogError($"Failed to build/register the {NAME}: {e}");
            }
        }

        /// <summary>
        /// Registers the enemy with REPOLib through an EnemyContent that carries its EnemySetup, whose rarity preset
        /// is its weight in the level's monster draw.
        /// </summary>
        private static void Register()
        {
            Setup = ScriptableObject.CreateInstance<EnemySetup>();
            Setup.name = "Enemy - " + NAME;
            Setup.hideFlags = HideFlags.DontUnloadUnusedAsset;
            Setup.status = EnemySetup.Status.PreSetup;
            Setup.spawnObjects = new List<PrefabRef>();
            Setup.levelsCompletedCondition = false;
            Setup.levelsCompletedMin = 0;
            Setup.levelsCompletedMax = 10;

            var preset = ScriptableObject.CreateInstance<RarityPreset>();
            preset.name = "Traqueur Rarity";
            // At least 1 here: a weight of 0 is kept out of the draw by DrawPatch.
            preset.chance = Mathf.Max(1f, CfgPoolWeight.Value);
            preset.hideFlags = HideFlags.DontUnloadUnusedAsset;
            Setup.rarityPreset = preset;

            var content = ScriptableObject.CreateInstance<REPOLib.Objects.Sdk.EnemyContent>();
            content.name = NAME;
            content.hideFlags = HideFlags.DontUnloadUnusedAsset;
            AccessTools.Field(typeof(REPOLib.Objects.Sdk.EnemyContent), "_setup").SetValue(content, Setup);
            AccessTools.Field(typeof(REPOLib.Objects.Sdk.EnemyContent), "_spawnObjects").SetValue(content, new List<GameObject> { Prefab });

            Enemies.RegisterEnemy(content);
        }

        /// <summary>
        /// Prefab instances are built under a dedicated inactive holder that survives scene loads: nothing here is
        /// visible while it is being set up.
        /// </summary>
        internal static GameObject Holder
        {
            get
            {
                if (holder == null)
                {
                    holder = new GameObject("TraqueurPrefabHolder");
                    holder.SetActive(false);
                    holder.hideFlags = HideFlags.HideAndDontSave | HideFlags.DontSave;
                    Object.DontDestroyOnLoad(holder);
                }
                return holder;
            }
        }

        private void Update()
        {
            BonusSpawnTick();
            DebugKeyTick();
            Lang.Tick();
        }

        /// <summary>
        /// Host only: a few seconds after a level is generated, rolls once for the optional bonus copy and spawns it
        /// on a level point away from the players. Nothing happens when a copy is already there.
        /// </summary>
        private void BonusSpawnTick()
        {
            if (Setup == null) return;
            var level = LevelGenerator.Instance;
            if (level == null || !level.Generated)
            {
                levelReadyTime = -1f;
                return;
            }
            if (level == handledLevel) return;
            try
            {
                if (!SemiFunc.IsMasterClientOrSingleplayer() || !SemiFunc.RunIsLevel())
                {
                    handledLevel = level;
                    return;
                }
                if (levelReadyTime < 0f)
                {
                    levelReadyTime = Time.time;
                    rolled = false;
                    nextSpawnTry = 0f;
                    return;
                }
                float since = Time.time - levelReadyTime;
                if (since < 4f || Time.time < nextSpawnTry) return;
                nextSpawnTry = Time.time + 1f;

                if (TraqueurAI.Existing() != null)
                {
                    handledLevel = level;
                    return;
                }
                if (!rolled)
                {
                    rolled = true;
                    if (Random.Range(0, 100) >= CfgSpawnChance.Value)
                    {
                        handledLevel = level;
                        return;
                    }
                }

                Vector3 pos;
                if (!TryQuietPoint(Vector3.zero, 0f, 999f, out pos))
                {
                    if (since < 29f) return;
                    handledLevel = level;
                    return;
                }
                handledLevel = level;
                TraqueurAI.SkipTeleportUntil = Time.time + 5f;
                Enemies.SpawnEnemy(Setup, pos, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), false);
                Log.LogInfo($"[{NAME}] Bonus copy spawned at {pos}.");
            }
            catch (System.Exception e)
            {
                handledLevel = level;
                Log.LogError($"[{NAME}] Level spawn failed: {e}");
            }
        }

        /// <summary>
        /// A random level point outside the truck, within minD..maxD of <paramref name="from"/> (any distance when
        /// it is zero) and away from every player; after enough tries, one near a player is accepted.
        /// </summary>
        internal static bool TryQuietPoint(Vector3 from, float minD, float maxD, out Vector3 pos)
        {
            pos = Vector3.zero;
            var points = LevelGenerator.Instance ? LevelGenerator.Instance.LevelPathPoints : null;
            if (points == null || points.Count == 0) return false;

            var players = SemiFunc.PlayerGetList();
            for (int i = 0; i < 60; i++)
            {
                var point = points[Random.Range(0, points.Count)];
                if (!point || point.Truck) continue;
                Vector3 p = point.transform.position;
                if (from != Vector3.zero)
                {
                    float d = Vector3.Distance(from, p);
                    if (d < minD || d > maxD) continue;
                }

                bool clear = true;
                if (players != null)
                {
                    foreach (var player in players)
                    {
                        if (player && !player.isDisabled && Vector3.Distance(player.transform.position, p) < MinPlayerDistance)
                        {
                            clear = false;
                            break;
                        }
                    }
                }
                if (clear || i >= 45)
                {
                    pos = p + Vector3.up * 0.1f;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Host only, inside a level: the debug key brings the existing copy 4 m in front of the local player, or
        /// spawns one there.
        /// </summary>
        private void DebugKeyTick()
        {
            if (!CfgDebugSpawn.Value || Setup == null) return;
            if (!Input.GetKeyDown(CfgDebugSpawnKey.Value)) return;
            if (Time.unscaledTime - lastDebugSpawn < 0.75f) return;
            lastDebugSpawn = Time.unscaledTime;
            try
            {
                if (!SemiFunc.IsMasterClientOrSingleplayer())
                {
                    Log.LogInfo($"[Debug] Only the host can spawn the {NAME}.");
                    return;
                }
                if (!SemiFunc.RunIsLevel() || PlayerAvatar.instance == null)
                {
                    Log.LogInfo("[Debug] Spawn key only works inside a level.");
                    return;
                }

                Transform me = PlayerAvatar.instance.transform;
                Vector3 forward = Vector3.ProjectOnPlane(me.forward, Vector3.up).normalized;
                Vector3 pos = me.position + forward * 4f + Vector3.up * 0.2f;
                NavMeshHit hit;
                if (NavMesh.SamplePosition(pos, out hit, 3f, NavMesh.AllAreas))
                    pos = hit.position + Vector3.up * 0.1f;

                var existing = TraqueurAI.Existing();
                if (existing != null)
                {
                    existing.DebugBring(pos);
                    Log.LogInfo($"[Debug] {NAME} brought to {pos}.");
                    return;
                }

                TraqueurAI.SkipTeleportUntil = Time.time + 5f;
                Enemies.SpawnEnemy(Setup, pos, Quaternion.LookRotation(-forward), false);
                handledLevel = LevelGenerator.Instance;
                Log.LogInfo($"[Debug] {NAME} spawned at {pos}.");
            }
            catch (System.Exception e)
            {
                Log.LogError($"[Debug] Spawn failed: {e}");
            }
        }
    }
}
