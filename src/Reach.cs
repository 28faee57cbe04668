using System;
using UnityEngine;

namespace Traqueur
{
    /// <summary>Line of sight and melee for the relentless hunter.</summary>
    internal static class Reach
    {
        internal const float HeavyMass = 4f; // lighter props never block
        internal const float UnreachableNear = 3f; // close without progress -> uneasy
        internal const float UnreachableTime = 3f;

        static int mask;
        /// <summary>
        /// Computed once and cached. Zero stands for "not yet computed", so if none of the layers
        /// exist it is looked up again on every call.
        /// </summary>
        static int Mask => mask == 0
            ? mask = LayerMask.GetMask("Default", "PhysGrabObject", "PhysGrabObjectCart",
                "PhysGrabObjectHinge", "StaticGrabObject")
            : mask;

        /// <summary>Where the victim's eyes are, whatever they are doing.</summary>
        internal static Vector3 Eye(PlayerAvatar p)
        {
            // While tumbling, the tumble body's position is used, 0.2 m above it.
            if (p.tumble && p.tumble.isTumbling)
                return p.tumble.transform.position + Vector3.up * 0.2f;
            if (p.isLocal)
            {
                Camera c = Camera.main;
                if (c) return c.transform.position;
                if (p.localCamera) return p.localCamera.transform.position;
            }
            else if (p.clientCameraPosition != Vector3.zero)
                return p.clientCameraPosition;
            // Last resort on the host: where the camera sits by height, 1.5 standing.
            return p.transform.position + Vector3.up * (p.isCrouching ? 0.9f : 1.5f);
        }

        /// <summary>
        /// Shared buffer: Points returns this same array on every call. Read it before calling
        /// Points again, and only from one thread.
        /// </summary>
        static readonly Vector3[] pts = new Vector3[3];

        /// <summary>
        /// The player's check points, in the order they count. The same
        /// function lets a target count unreachable and lets it be hit, so the
        /// two can never disagree about where a player is.
        /// </summary>
        internal static Vector3[] Points(PlayerAvatar p)
        {
            Vector3 foot = p.tumble && p.tumble.isTumbling ? p.tumble.transform.position - Vector3.up * 0.2f
                : p.transform.position;
            Vector3 eye = Eye(p);
            // An eye below the feet or far from them is never trusted.
            if (eye.y < foot.y + 0.3f || (eye - foot).magnitude > 3f)
                eye = foot + Vector3.up * 1.5f;
            pts[0] = eye;
            // Feet at y 0 and eye at 1.5 put this point at 0.825 and the low point at 0.25.
            pts[1] = Vector3.Lerp(foot, eye, 0.55f);
            pts[2] = foot + Vector3.up * 0.25f;
            return pts;
        }

        /// <summary>
        /// At most 32 hits are examined; further ones are dropped. Hits are not sorted, so any
        /// blocking hit ends the loop.
        /// </summary>
        static readonly RaycastHit[] hits = new RaycastHit[32];

        /// <summary>
        /// Static world or a heavy prop in the way. Players, every enemy, light
        /// or held props and loose bodies that are no grab object never count.
        /// <paramref name="ignore"/>: props not to count in the way, decided by
        /// the caller.
        /// </summary>
        internal static bool Solid(Vector3 a, Vector3 b, Func<PhysGrabObject, bool> ignore = null)
        {
            Vector3 d = b - a;
            float len = d.magnitude;
            // Points less than 2 cm apart always count as open.
            if (len < 0.02f) return false;
            int n;
            // Level interiors mix front- and backface-only geometry, and
            // unlucky hits on one side's wrong-facing triangles made doors and
            // walls count as open air without this.
            bool old = Physics.queriesHitBackfaces;
            // Restored in finally so an exception cannot leave this global setting changed for
            // other queries.
            Physics.queriesHitBackfaces = true;
            try { n = Physics.RaycastNonAlloc(a, d / len, hits, len, Mask, QueryTriggerInteraction.Ignore); }
            finally { Physics.queriesHitBackfaces = old; }
            for (int i = 0; i < n; i++)
            {
                Collider c = hits[i].collider;
                if (!c || c.GetComponentInParent<EnemyRigidbody>() != null
                    || c.GetComponentInParent<PlayerAvatar>() != null) continue;
                PhysGrabObject po = c.GetComponentInParent<PhysGrabObject>();
                if (po == null && c.attachedRigidbody && !c.attachedRigidbody.isKinematic) continue;
                if (po == null) return true; // static world
                // A prop blocks only if it is not a player's tumble body, weighs at least
                // HeavyMass, is held by nobody and is not excused by the caller. A heavy prop that
                // is being held never blocks.
                if (!po.GetComponent<PlayerTumble>() && po.rb && po.rb.mass >= HeavyMass
                    && po.playerGrabbing.Count <= 0 && (ignore == null || !ignore(po))) return true;
            }
            return false;
        }

        /// <summary>
        /// Line of sight is open to any of the player's check points, so a body
        /// cannot hide by standing behind a prop that covers only the feet.
        /// </summary>
        internal static bool Sees(Vector3 from, PlayerAvatar p, Func<PhysGrabObject, bool> ignore = null)
        {
            Vector3[] pa = Points(p);
            for (int i = 0; i < pa.Length; i++)
                if (!Solid(from, pa[i], ignore)) return true;
            return false;
        }

        /// <summary>
        /// Whether a strike from this spot could land: some point of the player
        /// is within <paramref name="range"/> and open from here.
        /// </summary>
        internal static bool CanStrike(Vector3 from, PlayerAvatar p, float range, Func<PhysGrabObject, bool> ignore = null)
        {
            Vector3[] pa = Points(p);
            for (int i = 0; i < pa.Length; i++)
                if ((pa[i] - from).magnitude <= range && !Solid(from, pa[i], ignore)) return true;
            return false;
        }
    }
}
