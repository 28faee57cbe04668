using Photon.Pun;
using UnityEngine;

namespace Traqueur
{
    /// <summary>
    /// The enemy prefab's skeleton, built under Plugin.Holder in the hierarchy the game's enemies use:
    /// root (EnemyParent) > enable object > Controller (the brain) with its siblings Rigidbody (the body) and
    /// Visuals; Particles beside the enable object.
    /// </summary>
    internal class Shell
    {
        internal GameObject Prefab;
        internal EnemyParent Parent;
        internal Enemy Enemy;
        internal EnemyHealth Health;
        internal EnemyRigidbody Erb;
        internal Transform Controller, Rigidbody, Visuals, VisionT;
        private ParticleSystem[] particles;

        internal static Shell Make(string name)
        {
            var s = new Shell();
            s.Prefab = new GameObject(name);
            s.Prefab.transform.SetParent(Plugin.Holder.transform, false);
            s.Parent = s.Prefab.AddComponent<EnemyParent>();
            s.Parent.enemyName = name;
            s.Parent.difficulty = (EnemyParent.Difficulty)(Plugin.CfgDifficulty.Value - 1);

            // The enemy stays inactive until EnemyParent.Spawn turns it on.
            var enable = Child(s.Prefab.transform, "Enable").gameObject;
            enable.SetActive(false);
            s.Parent.EnableObject = enable;

            s.Controller = Child(enable.transform, "Controller");
            var c = s.Controller.gameObject;
            s.Enemy = c.AddComponent<Enemy>();
            s.Enemy.EnemyParent = s.Parent;
            s.Parent.Enemy = s.Enemy;
            c.AddComponent<PhotonView>();
            s.Health = c.AddComponent<EnemyHealth>();
            c.AddComponent<EnemyStateSpawn>();
            c.AddComponent<EnemyStateStunned>();
            c.AddComponent<EnemyNavMeshAgent>();
            c.AddComponent<EnemyGrounded>();
            c.AddComponent<EnemyJump>();

            s.Rigidbody = Child(enable.transform, "Rigidbody");
            var r = s.Rigidbody.gameObject;
            r.layer = LayerMask.NameToLayer("Enemy");
            s.Erb = r.AddComponent<EnemyRigidbody>();
            s.Erb.rb = r.AddComponent<Rigidbody>();
            s.Erb.physGrabObject = r.AddComponent<PhysGrabObject>();
            s.Erb.followTarget = s.Controller;
            r.AddComponent<BoxCollider>();
            s.Enemy.Rigidbody = s.Erb;

            s.Visuals = Child(enable.transform, "Visuals");

            var fx = Child(s.Prefab.transform, "Particles");
            s.particles = new[] { Child(fx, "Blood").gameObject.AddComponent<ParticleSystem>(), Child(fx, "Dust").gameObject.AddComponent<ParticleSystem>() };
            return s;
        }

        private static Transform Child(Transform parent, string name)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }

        /// <summary>The body: a box of the given half-height and length around the rigidbody, lifted by y, and its mass.</summary>
        internal void Body(float radius, float y, float length, float mass)
        {
            var box = Rigidbody.GetComponent<BoxCollider>();
            box.center = new Vector3(0f, y, 0f);
            box.size = new Vector3(radius * 2f, radius * 2f, length);
            Erb.rb.mass = mass;
        }

        /// <summary>The colours of the death burst: the first emitter's, then the second's.</summary>
        internal void ParticleColors(Color a, Color b)
        {
            particles[0].startColor = a;
            particles[1].startColor = b;
        }
    }
}
