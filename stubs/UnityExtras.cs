// Stand-in for Unity's extra modules (UnityEngine.AI, UnityEngine.Events, UnityEngine.Localization): NOT Unity.
// Plain replacements written from this project's callers. The navmesh is the top faces of the static boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position, normal;
        public float distance;
        public bool hit;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The walkable faces: the tops of the boxes that no body carries.</summary>
        private static IEnumerable<(Vector3 min, Vector3 max)> Faces =>
            Physics.Colliders.Where(c => !c.attachedRigidbody).Select(c => c.Box);

        private static Vector3 Nearest((Vector3 min, Vector3 max) f, Vector3 p) =>
            new Vector3(Mathf.Clamp(p.x, f.min.x, f.max.x), f.max.y, Mathf.Clamp(p.z, f.min.z, f.max.z));

        /// <summary>The nearest point of the walkable surface within <paramref name="maxDistance"/>.</summary>
        public static bool SamplePosition(Vector3 source, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = maxDistance;
            foreach (var f in Faces)
            {
                Vector3 p = Nearest(f, source);
                float d = Vector3.Distance(p, source);
                if (d > best) continue;
                best = d;
                hit = new NavMeshHit { position = p, distance = d, normal = Vector3.up, hit = true };
            }
            return hit.hit;
        }

        /// <summary>The nearest border point of the face under <paramref name="source"/>, its normal pointing into the face.</summary>
        public static bool FindClosestEdge(Vector3 source, out NavMeshHit hit, int areaMask)
        {
            hit = default;
            var under = Faces.Where(f => source.x >= f.min.x && source.x <= f.max.x && source.z >= f.min.z && source.z <= f.max.z)
                .OrderBy(f => Mathf.Abs(source.y - f.max.y)).ToList();
            if (under.Count == 0) return false;
            var (min, max) = under[0];
            var sides = new[]
            {
                (source.x - min.x, new Vector3(min.x, max.y, source.z), Vector3.right),
                (max.x - source.x, new Vector3(max.x, max.y, source.z), -Vector3.right),
                (source.z - min.z, new Vector3(source.x, max.y, min.z), Vector3.forward),
                (max.z - source.z, new Vector3(source.x, max.y, max.z), -Vector3.forward),
            };
            var edge = sides.OrderBy(s => s.Item1).First();
            hit = new NavMeshHit { position = edge.Item2, distance = edge.Item1, normal = edge.Item3, hit = true };
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action a) => listeners.Add(a);
        public void Invoke()
        {
            foreach (var a in listeners.ToList()) a();
        }
    }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public static Locale CreateLocale(string code) => new Locale { Identifier = new LocaleIdentifier(code), name = code };
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        /// <summary>The game's selected language; the host sets it.</summary>
        public static Locale SelectedLocale { get; set; }
    }
}
