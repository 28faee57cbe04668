using UnityEngine;

namespace Traqueur
{
    /// <summary>What a heavy hit on the body is reported to.</summary>
    public interface IHeavyHit
    {
        void HeavyHit(PhysGrabObject by, float speed, Vector3 point);
    }

    /// <summary>
    /// On the body: a grab object of at least MinMass hitting it at MinSpeed or faster is a heavy hit. A player's
    /// tumble body and enemies never count.
    /// </summary>
    internal class HeavyImpact : MonoBehaviour
    {
        internal static float MinMass = 2f, MinSpeed = 4f;
        internal IHeavyHit ai;

        private void OnCollisionEnter(Collision c)
        {
            if (ai == null || !c.collider) return;
            var by = c.collider.GetComponentInParent<PhysGrabObject>();
            if (!by || !by.rb || by.GetComponent<PlayerTumble>() || c.collider.GetComponentInParent<EnemyRigidbody>()) return;
            float speed = c.relativeVelocity.magnitude;
            if (by.rb.mass >= MinMass && speed >= MinSpeed) ai.HeavyHit(by, speed, c.GetContact(0).point);
        }
    }
}
