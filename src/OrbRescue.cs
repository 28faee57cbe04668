using UnityEngine;
using UnityEngine.AI;

namespace Traqueur
{
    // Death over a pit drops the collectible on the last floor the body stood on,
    // instead of where the body is.

    /// <summary>One spot per hunter, kept pointing at the last firm floor.</summary>
    internal class OrbRescue : MonoBehaviour
    {
        /// <summary>
        /// The floor is probed ten times a second rather than every frame. Between probes the spot
        /// follows the body, or stays on the saved rescue point.
        /// </summary>
        const float CheckEvery = 0.1f;
        const float SpotHeight = 0.6f;

        Enemy enemy;
        Transform spot;
        Vector3 safeFloor;
        Vector3 rescue;
        bool haveSafe, overVoid, warned;
        float timer;

        internal static void Attach(Enemy e)
        {
            // A second attach does nothing, so one hunter never gets two spots competing for the
            // spawn transform.
            if (!e || e.GetComponent<OrbRescue>()) return;
            e.gameObject.AddComponent<OrbRescue>().enemy = e;
        }

        Transform Body => enemy.CenterTransform ? enemy.CenterTransform
            : enemy.HasRigidbody && enemy.Rigidbody ? enemy.Rigidbody.transform
            : enemy.transform;

        void OnEnable()
        {
            haveSafe = false;
            overVoid = false;
            timer = 0f;
        }

        void OnDisable()
        {
            if (overVoid && enemy && enemy.HasHealth && enemy.Health && enemy.Health.dead
                && SemiFunc.IsMasterClientOrSingleplayer())
                Plugin.Log.LogInfo("[Traqueur] Killed over a pit: its orb appears on the edge, at "
                    + rescue.ToString("F1"));
        }

        void OnDestroy()
        {
            // The field is cleared only while it still points at this spot, so a transform set by
            // something else is kept.
            if (enemy && spot && enemy.CustomValuableSpawnTransform == spot)
                enemy.CustomValuableSpawnTransform = null;
            if (spot) Destroy(spot.gameObject);
        }

        void LateUpdate()
        {
            if (!enemy || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            // Once dead, the spot stops moving, and the orb appears wherever the last update left
            // it.
            if (enemy.HasHealth && enemy.Health && enemy.Health.dead) return;

            if (!spot) spot = new GameObject("Traqueur orb spot").transform;
            if (enemy.CustomValuableSpawnTransform != spot)
            {
                // Another owner of the spawn transform wins. The note is logged once, and every
                // later frame returns here.
                if (enemy.CustomValuableSpawnTransform && !warned)
                {
                    warned = true;
                    Plugin.Log.LogInfo("[Traqueur] Orb spot already set by something else: left alone.");
                }
                if (enemy.CustomValuableSpawnTransform) return;
                enemy.CustomValuableSpawnTransform = spot;
            }

            Vector3 p = Body.position;
            if ((timer -= Time.deltaTime) <= 0f)
            {
                timer = CheckEvery;
                bool was = overVoid;
                if (OverFloor(p, out Vector3 f))
                {
                    safeFloor = f;
                    haveSafe = true;
                    overVoid = false;
                }
                else overVoid = haveSafe && p.y < safeFloor.y + 1.5f;

                // Fixed on the first probe over the void and kept while falling. Example: last
                // floor at y 2 gives a spot at y 2.6, possibly shifted off the edge.
                if (overVoid && !was) rescue = AwayFromEdge(safeFloor) + Vector3.up * SpotHeight;
            }

            spot.position = overVoid ? rescue : p;
        }

        /// <summary>
        /// From the last floor, a step of 1.2 m away from the nearest edge, kept only if
        /// it lands on the mesh at about the same height. With no edge near, nothing moves.
        /// </summary>
        static Vector3 AwayFromEdge(Vector3 f)
        {
            // A floor more than 1.2 m from any edge is used as it is.
            if (!NavMesh.FindClosestEdge(f, out NavMeshHit edge, NavMesh.AllAreas) || edge.distance > 1.2f)
                return f;
            Vector3 into = edge.normal;
            into.y = 0;
            // An almost vertical normal gives no sideways direction to step in.
            if (into.sqrMagnitude < 0.01f) return f;
            into.Normalize();
            // The normal's sign is not trusted, so both directions are tried. A landing counts
            // only on the mesh, within SpotHeight of the floor's height, and more than 0.9 m from
            // the edge.
            foreach (float side in new[] { 1f, -1f })
                if (NavMesh.SamplePosition(edge.position + into * (1.2f * side), out NavMeshHit n, 0.5f, NavMesh.AllAreas)
                    && Mathf.Abs(n.position.y - f.y) < SpotHeight
                    && (n.position - edge.position).magnitude > 0.9f)
                    return n.position;
            return f;
        }

        /// <summary>
        /// Is there a floor a few metres straight down, and is the spot in the
        /// same column?
        /// </summary>
        static bool OverFloor(Vector3 p, out Vector3 floor)
        {
            floor = p;
            if (!NavMesh.SamplePosition(p, out NavMeshHit h, 2.5f, NavMesh.AllAreas)) return false;
            Vector3 d = h.position - p;
            // The sample must lie under the body: at most 0.75 m to the side, and from 0.5 m above
            // to 2.5 m below. Example: a hit 1 m to the side is rejected.
            if (new Vector2(d.x, d.z).magnitude > 0.75f || d.y > 0.5f || d.y < -2.5f) return false;
            floor = h.position;
            return true;
        }
    }
}
