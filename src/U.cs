using System.Collections.Generic;
using UnityEngine;

namespace Traqueur
{
    /// <summary>Small shared helpers over the game's players, physics and math.</summary>
    internal static class U
    {
        internal static bool Master => SemiFunc.IsMasterClientOrSingleplayer();
        internal static bool MP => SemiFunc.IsMultiplayer();

        internal static List<PlayerAvatar> Players() => SemiFunc.PlayerGetList();

        /// <summary>There and not disabled.</summary>
        internal static bool Valid(PlayerAvatar p) => p && !p.isDisabled;

        /// <summary>The player's view id; -1 for nobody.</summary>
        internal static int Id(PlayerAvatar p) => p ? p.photonView.ViewID : -1;

        internal static PlayerAvatar Find(int id)
        {
            foreach (var p in Players())
                if (p && Id(p) == id) return p;
            return null;
        }

        /// <summary>The body centre, the second of the player's check points.</summary>
        internal static Vector3 Body(PlayerAvatar p) => Reach.Points(p)[1];

        internal static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        internal static void Hurt(PlayerAvatar p, int damage, Enemy by) =>
            p.playerHealth.HurtOther(damage, by.transform.position, false);

        /// <summary>Camera shake: full within <paramref name="near"/>, fading out to nothing at <paramref name="far"/>.</summary>
        internal static void Shake(Vector3 at, float strength, float time, float near, float far)
        {
            var cam = Camera.main;
            if (!cam || !CameraShake.Instance) return;
            float k = 1f - Smooth(near, far, Vector3.Distance(cam.transform.position, at));
            if (k > 0f) CameraShake.Instance.Shake(strength * k, time);
        }

        internal static bool Blocked(Vector3 a, Vector3 b, int mask) =>
            Physics.Linecast(a, b, mask, QueryTriggerInteraction.Ignore);

        internal static bool Raycast(Vector3 from, Vector3 dir, float distance, int mask, out RaycastHit hit) =>
            Physics.Raycast(from, dir, out hit, distance, mask, QueryTriggerInteraction.Ignore);

        /// <summary>Every player holding the object lets go.</summary>
        internal static void BreakGrabs(PhysGrabObject o)
        {
            foreach (var g in o.playerGrabbing.ToArray())
                if (g) g.ReleaseObject();
        }

        /// <summary>Exponential approach of <paramref name="target"/> at <paramref name="rate"/> per second.</summary>
        internal static float Damp(float cur, float target, float rate, float dt) =>
            Mathf.Lerp(cur, target, 1f - Mathf.Exp(-rate * dt));

        /// <summary>Smoothstep of x between a and b.</summary>
        internal static float Smooth(float a, float b, float x)
        {
            float t = Mathf.Clamp01((x - a) / (b - a));
            return t * t * (3f - 2f * t);
        }
    }
}
