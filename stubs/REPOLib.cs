// Stand-in for the REPOLib modding library (REPOLib.Modules, REPOLib.Objects.Sdk): NOT REPOLib. A plain
// replacement written from this project's callers: it registers an enemy into the game's draw and spawns it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace REPOLib.Objects.Sdk
{
    public class EnemyContent : ScriptableObject
    {
        private EnemySetup _setup;
        private List<GameObject> _spawnObjects;

        public EnemySetup Setup => _setup;
        public IReadOnlyList<GameObject> SpawnObjects => _spawnObjects;
    }
}

namespace REPOLib.Modules
{
    public static class Enemies
    {
        /// <summary>Hands the content's spawn objects to its setup and puts the setup in the draw for its tier.</summary>
        public static void RegisterEnemy(Objects.Sdk.EnemyContent content)
        {
            var setup = content.Setup;
            setup.spawnObjects = content.SpawnObjects.Select(o => new PrefabRef { Prefab = o }).ToList();
            var parent = content.SpawnObjects.Select(o => o.GetComponent<EnemyParent>()).First(p => p);
            var director = EnemyDirector.instance;
            var tier = parent.difficulty == EnemyParent.Difficulty.Difficulty1 ? director.enemiesDifficulty1
                : parent.difficulty == EnemyParent.Difficulty.Difficulty2 ? director.enemiesDifficulty2 : director.enemiesDifficulty3;
            tier.Add(setup);
        }

        /// <summary>Instantiates the setup's objects at the point and spawns them (unless asked to leave them despawned).</summary>
        public static List<EnemyParent> SpawnEnemy(EnemySetup setup, Vector3 position, Quaternion rotation, bool spawnDespawned)
        {
            var spawned = new List<EnemyParent>();
            foreach (var r in setup.spawnObjects)
            {
                var parent = Object.Instantiate(r.Prefab, position, rotation).GetComponent<EnemyParent>();
                if (!parent) continue;
                if (!spawnDespawned) parent.Spawn();
                spawned.Add(parent);
            }
            return spawned;
        }
    }
}
