/*
 * Builds the hunter's prefab by filling in a shell from Shell.Make: spawn and despawn timings,
 * health, stun flags, rigidbody follow speeds, body size and particle colours. It then loads the
 * embedded mesh parts, builds the model under the shell's visuals, and hangs the eye point and a
 * maw light on the resulting joints. Last, it adds the AI and impact components and returns the
 * prefab. CollectSounds runs near the start so the Sounds fields are assigned before those
 * components are added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Traqueur
{
    /// <summary>The hunter's mesh, spring joints and ready-made emitters.</summary>
    internal static class PrefabBuilder
    {
        /// <summary>
        /// These indexes follow the order of the Kit.Materials array below (0 Chitin through 4
        /// Dark), so reordering either one means changing the other too.
        /// </summary>
        internal const int M_CHITIN = 0, M_FLESH = 1, M_PIT = 2, M_BONE = 3, M_DARK = 4;

        public static GameObject Build()
        {
            Shell s = Shell.Make("Traqueur");
            CollectSounds();

            s.Parent.SpawnedTimeMin = 240;
            s.Parent.SpawnedTimeMax = 360;
            s.Parent.DespawnedTimeMin = 60;
            s.Parent.DespawnedTimeMax = 120;

            s.Enemy.Type = EnemyType.Heavy;
            // The config value is read once, when Build runs.
            s.Health.health = Plugin.CfgHealth.Value;
            s.Health.objectHurtStun = false;
            s.Erb.grabStun = false;
            s.Erb.positionSpeedIdle = 8f;
            s.Erb.positionSpeedChase = 8f;
            s.Erb.distanceWarpIdle = 2.0f;
            s.Erb.distanceWarpChase = 2.0f;
            s.Erb.rotationSpeedIdle = 0.8f;
            s.Erb.rotationSpeedChase = 0.8f;
            s.Body(0.34f, 0f, 1.2f, 0.7f);
            s.ParticleColors(new Color(0.55f, 0.08f, 0.06f), new Color(0.2f, 0.18f, 0.16f));

            // The mesh: one part per joint so each can spring on its own
            Dictionary<string, Part> meshes = Kit.LoadMeshes(Resource.Embedded("Traqueur.traqueur.mesh"));
            // The five entries are assigned in the same order as the M_ constants above.
            Kit.Materials = new[]
            {
                Kit.Mat("Chitin", 0.82f, 0.20f, Color.black, 1f),
                Kit.Mat("Flesh", 0.45f, 0f, Color.black, 1f),
                Kit.Mat("Pit", 0.7f, 0f, new Color(1.2f, 0.45f, 0.15f), 1f),
                Kit.Mat("Bone", 0.6f, 0f, Color.black, 1f),
                Kit.Mat("Dark", 0.4f, 0f, Color.black, 1f),
            };
            Transform model = new GameObject("TraqueurModel").transform;
            model.SetParent(s.Visuals, false);
            // Shifts the whole mesh half a metre down inside the visuals.
            model.localPosition = new Vector3(0f, -0.5f, 0f);
            Dictionary<string, Transform> j = Kit.Build(model, meshes, null);
            s.Health.meshParent = model;
            // If the shell has no vision transform, this step is skipped and the eye position
            // stays wherever the shell put it.
            if (s.VisionT)
            {
                // Vision is checked from this transform, so it has to sit where the eyes are.
                s.VisionT.localPosition = new Vector3(0f, 0.42f, 0.8f);
                s.VisionT.localRotation = Quaternion.identity;
            }

            // A point of light at the maw.
            GameObject l = new GameObject("PitLight");
            // Parented to the "head" joint so the light follows it. If the mesh has no part by
            // that name, the dictionary lookup throws and Build fails here.
            l.transform.SetParent(j["head"], false);
            l.transform.localPosition = new Vector3(0f, 0.12f, 0.25f);
            Light light = l.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.45f, 0.15f);
            light.range = 3f;
            light.intensity = 0.4f;
            light.shadows = LightShadows.None;

            s.Controller.gameObject.AddComponent<TraqueurAI>();
            s.Rigidbody.gameObject.AddComponent<HeavyImpact>();
            return s.Prefab;
        }

        static void CollectSounds()
        {
            // If any call fails, a warning is logged and the build still goes on. Sounds already
            // assigned keep their clips, while every later Sounds field is left unset.
            try
            {
                Sounds.Click = Snd.Make("Click", 0.55f, 1f, 0.12f, new[] { "click_1", "click_2", "click_3" });
                Sounds.Screech = Snd.Make("Screech", 1f, 1f, 0.06f, new[] { "screech" });
                Sounds.Bite = Snd.Make("Bite", 1f, 1f, 0.06f, new[] { "bite" });
                Sounds.Sniff = Snd.Make("Sniff", 0.7f, 1f, 0.1f, new[] { "sniff" });
                Sounds.Step = Snd.Make("Step", 0.4f, 1f, 0.2f, new[] { "step_1", "step_2" });
                Sounds.Land = Snd.Make("Land", 0.9f, 1f, 0.06f, new[] { "land" });
                Sounds.Hiss = Snd.Make("Hiss", 0.7f, 1f, 0.08f, new[] { "hiss" });
                Sounds.Hurt = Snd.Make("Hurt", 0.9f, 1f, 0.1f, new[] { "hurt" });
                Sounds.Death = Snd.Make("Death", 1f, 1f, 0f, new[] { "death" });
                Sounds.Stun = Snd.Make("Stun", 0.9f, 1f, 0.05f, new[] { "stun" });
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not prepare sounds: " + e.Message);
            }
        }
    }
}
