/*
 * Drives a networked quadruped enemy that hunts by sound. On the master client, MasterLogic runs a
 * state machine each frame: it patrols, stops to listen for players moving faster than a threshold
 * or for loose objects in motion, then rushes to the sound or crouches and launches a ballistic
 * leap that can pin and bite a player. State changes go through SetState, which applies them
 * locally through ApplyState and sends the state, victim id and heard point to other clients.
 * One-shot sound and shake effects go through Event. On the master, FixedUpdate adds an upright
 * torque and drags a pinned victim. On every client, LateUpdate snaps the visuals onto the
 * rigidbody and Animate builds the joint pose, pit glow and clicks from the shared state,
 * stateTime and victim fields.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace Traqueur
{
    // ---------------------------------------------------------------------
    //  Master AI: patrol -> (warn) -> scan / listen -> rush or crouch ->
    //  leap dive -> pin + bite -> release (spare timer) -> patrol.
    //  A missed leap ends in a sniff.
    // ---------------------------------------------------------------------
    public class TraqueurAI : MonoBehaviour, IHeavyHit
    {
        /// <summary>
        /// Registry of live instances: Awake adds each one, OnDestroy removes it, and Existing
        /// first prunes entries Unity reports as destroyed before returning the first one left, or
        /// null.
        /// </summary>
        internal static readonly List<TraqueurAI> All = new List<TraqueurAI>();

        /// <summary>
        /// Time stamp set by DebugBring to 5 s ahead; while Time.time is before it, OnSpawn skips
        /// its own teleport once and resets this to 0.
        /// </summary>
        internal static float SkipTeleportUntil;

        internal static TraqueurAI Existing()
        {
            All.RemoveAll(a => a == null);
            return All.Count > 0 ? All[0] : null;
        }

        /// <summary>
        /// Codes passed through Event to TraqueurEventRPC, whose switch picks the clip and shake
        /// for each one.
        /// </summary>
        const int EV_LAND = 1, EV_BITE = 2, EV_SNIFF = 3;
        const float FootOffset = 0.5f; // transform origin above the feet

        /// <summary>
        /// Spawn is the initial value; Stunned is entered from any other state as soon as the enemy
        /// reports a stun.
        /// </summary>
        public enum State { Spawn, Patrol, Warn, Scan, Rush, Crouch, Leap, Pin, Sniff, Stunned }

        private Enemy enemy;
        private PhotonView photonView;
        private EnemyHealth health;
        private EnemyRigidbody erb;
        private Transform visuals, model, particles;
        /// <summary>
        /// Joints keyed by the names listed in ModelLayout.Parts; Animate rotates only transforms
        /// found here, and ready is false unless every listed part was found.
        /// </summary>
        private readonly Dictionary<string, Transform> joints = new Dictionary<string, Transform>();
        private MaterialPropertyBlock mpb;
        /// <summary>
        /// Renderer and material-slot pairs whose shared material is the pit material; Animate
        /// writes emission into these slots through a property block, so the shared material asset
        /// itself is not edited.
        /// </summary>
        private readonly List<(Renderer r, int slot)> pits = new List<(Renderer, int)>();
        private Light pitLight;
        /// <summary>
        /// Built in Awake and used for every hearing occlusion test, the leap clear-air check and
        /// the ceiling raycast.
        /// </summary>
        private int losMask;
        private bool ready;
        private bool stateImpulse = true; // OnStateEnter fires on the next Master frame

        // Master-side state
        public State state = State.Spawn;
        /// <summary>
        /// stateTimer is a countdown that only Spawn uses; stateTime counts up from 0 after each
        /// ApplyState and is the clock all timed transitions read.
        /// </summary>
        private float stateTimer, stateTime;
        private PlayerAvatar victim;
        private Vector3 heardPoint;
        /// <summary>
        /// Player id mapped to the Time.time until which Listen ignores that player; it is written
        /// when a pin ends.
        /// </summary>
        private readonly Dictionary<int, float> spareUntil = new Dictionary<int, float>();
        /// <summary>
        /// Per-player queue of body samples: x, y, z hold the position and w holds the Time.time of
        /// the sample.
        /// </summary>
        private readonly Dictionary<int, Queue<Vector4>> tracks = new Dictionary<int, Queue<Vector4>>();
        /// <summary>
        /// pinBiteDone acts as a 0/1 flag so each pin bites once; grabTime accumulates how long
        /// players have held the body without a break.
        /// </summary>
        private float nextScan, pathTimer, patrolTimer, leapTimer, pinBiteDone, grabTime;
        private bool leapCaught;
        private bool rushRescan;
        /// <summary>
        /// spareFrom and awayFrom mark where a victim was released, so the next patrol point is
        /// chosen away from that spot.
        /// </summary>
        private Vector3 patrolPoint, leapTarget, spareFrom;
        private bool awayFrom;
        private PlayerAvatar leapPrey;
        /// <summary>
        /// Cache of every PhysGrabObject in the scene; objectsAt starts at -99 so the first
        /// RefreshObjects always fills it.
        /// </summary>
        private PhysGrabObject[] objects;
        private float objectsAt = -99f;

        // Visual/animation state (every client animates from synced vars)
        private float t, walkPhase, bodySpeed, lastStepSin, clickTimer;
        /// <summary>
        /// mand is a bite pulse: EV_BITE sets it to 1 and Animate decays it by 2 per second.
        /// </summary>
        private float glow, headYaw, mand;
        private Vector3 lastVisPos;
        private readonly Dictionary<string, Vector3> pose = new Dictionary<string, Vector3>();

        private static readonly string[] Legs = { "fl", "fr", "bl", "br" };
        /// <summary>
        /// Front-left shares its phase with back-right and front-right with back-left, giving a
        /// diagonal trot.
        /// </summary>
        private static readonly float[] LegPhase = { 0, Mathf.PI, Mathf.PI, 0 };
        /// <summary>
        /// Mirrors the sideways (z) rotation so left and right legs lift outward symmetrically.
        /// </summary>
        private static readonly float[] LegSide = { -1, 1, -1, 1 };

        /// <summary>
        /// Expects the parent object to hold "Rigidbody" and "Visuals" children and the grandparent
        /// to hold "Particles"; everything else is read from those.
        /// </summary>
        private void Awake()
        {
            enemy = GetComponent<Enemy>();
            OrbRescue.Attach(enemy);
            photonView = GetComponent<PhotonView>();
            health = GetComponent<EnemyHealth>();
            var setup = transform.parent;
            erb = setup.Find("Rigidbody").GetComponent<EnemyRigidbody>();
            visuals = setup.Find("Visuals");
            model = visuals ? visuals.Find("TraqueurModel") : null;
            particles = setup.parent.Find("Particles");

            if (model)
            {
                foreach (var tr in model.GetComponentsInChildren<Transform>(true))
                {
                    // Includes inactive children, so joints are found even if parts of the model
                    // start disabled.
                    if (System.Array.IndexOf(ModelLayout.Parts, tr.name) >= 0) joints[tr.name] = tr;
                }
                foreach (var r in model.GetComponentsInChildren<MeshRenderer>(true))
                {
                    var mats = r.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++)
                        if (mats[i] == Kit.Materials[PrefabBuilder.M_PIT]) pits.Add((r, i));
                }
                pitLight = model.GetComponentInChildren<Light>(true);
            }
            mpb = new MaterialPropertyBlock();

            var heavy = erb.GetComponent<HeavyImpact>();
            // Hands this instance to the HeavyImpact component on the body; HeavyHit below is the
            // method it can reach through the IHeavyHit interface.
            if (heavy) heavy.ai = this;

            var spawn = GetComponent<EnemyStateSpawn>();
            if (spawn)
            {
                // Spawn handling is hooked to the spawn state component, so OnSpawn runs each time
                // the enemy is spawned.
                spawn.OnSpawn.AddListener(OnSpawn);
            }

            if (health)
            {
                health.onHurt.AddListener(OnHurt);
                health.onDeath.AddListener(OnDeath);
            }

            // Total vision mask: world geometry minus our parts, players and objects.
            int selfMask = 1 << erb.gameObject.layer;
            // Adds the layer of every collider under the body, so the creature's own parts never
            // block its hearing.
            foreach (var col in erb.GetComponentsInChildren<Collider>(true))
                selfMask |= 1 << col.gameObject.layer;
            // The self layers are removed except Default, so walls on Default still occlude even
            // if a body part uses that layer; Player, PhysGrabObject and Enemy layers are removed
            // outright, so people and props never hide a sound.
            losMask = SemiFunc.LayerMaskGetVisionObstruct() & ~(selfMask & ~LayerMask.GetMask("Default"))
                      & ~LayerMask.GetMask("Player", "PhysGrabObject", "Enemy");

            // Update, LateUpdate and FixedUpdate all return early when this is false.
            ready = model && erb && joints.Count >= ModelLayout.Parts.Length;
            if (!ready) Plugin.Log.LogError("TraqueurAI: hierarchy incomplete, behaviour disabled.");
            // Registered even when not ready, so Existing can return a disabled instance.
            All.Add(this);
        }

        private void OnDestroy() { All.Remove(this); }

        private void OnEnable()
        {
            // Start the model motion sample at the body so the first frame
            // measures no jump.
            if (erb) lastVisPos = erb.transform.position;
        }

        // ---------------- Driver (every client) ----------------
        private void Update()
        {
            if (!ready) return;
            float dt = Time.deltaTime;
            t += dt;
            // Only the master decides; other clients receive state, victim and heard point through
            // TraqueurStateRPC.
            if (U.Master) MasterLogic(dt);
            // The pinned local player loses special grab powers.
            if (victim && victim.isLocal && state == State.Pin && victim.physGrabber)
                victim.physGrabber.OverrideDisableSpecialGrabPowers(1f);
        }

        private void LateUpdate()
        {
            if (!ready) return;
            // The Rigidbody is the authority; visuals sit exactly on it so the
            // legs always rest on the floor the Rigidbody balances on.
            visuals.position = erb.transform.position;
            visuals.rotation = erb.transform.rotation;
            // Runs after the visuals are placed, so the joint rotations apply to a model already
            // aligned with the body.
            Animate(Time.deltaTime);
        }

        // ---------------- Physics (owner only) ----------------
        private void FixedUpdate()
        {
            if (!ready || !U.Master) return;
            var rb = erb.rb;
            // A kinematic or missing body takes no forces, so the leap and the upright torque are
            // skipped.
            if (!rb || rb.isKinematic) return;

            if (state == State.Leap) LeapFixed(rb);

            // Self-upright torque.
            if (!enemy.IsStunned() && erb.physGrabObject.playerGrabbing.Count == 0)
            {
                // Despite its name, fwd is the body's up axis; its cross product with world up has
                // a magnitude equal to the sine of the tilt, so the torque is zero when upright
                // and grows as the body leans.
                Vector3 fwd = rb.transform.up;
                Vector3 axis = Vector3.Cross(fwd, Vector3.up);
                Vector3 av = rb.angularVelocity;
                // The second term damps only pitch and roll spin, leaving yaw free. The whole
                // torque is skipped while stunned or held, so players can tip the body over.
                rb.AddTorque(axis * 60f - new Vector3(av.x, 0f, av.z) * 10f, ForceMode.Acceleration);
            }

            // Keep the pinned victim ragdolled and roughly under our mouth.
            if (state == State.Pin && U.Valid(victim) && victim.tumble)
            {
                // Each override lasts only 0.1 s and is renewed every physics step, so all of them
                // lapse shortly after the pin ends.
                var tb = victim.tumble;
                if (!tb.isTumbling) tb.TumbleRequest(true, false);
                tb.TumbleOverrideTime(1f);
                victim.FallDamageResetSet(0.1f);
                tb.physGrabObject.OverrideMass(1f, 0.1f);
                tb.physGrabObject.OverrideAngularDrag(2f, 0.1f);
                tb.physGrabObject.OverrideDrag(1f, 0.1f);
                tb.OverrideEnemyHurt(0.1f);
                // Anchor point 0.75 m ahead along the flattened facing and 0.35 m below the body
                // origin.
                Vector3 anchor = erb.transform.position + U.Flat(erb.transform.forward).normalized * 0.75f + Vector3.down * 0.35f;
                Vector3 follow = SemiFunc.PhysFollowPosition(tb.transform.position, anchor, tb.rb.linearVelocity, 10f);
                // The follow vector is scaled by the fixed timestep and applied as an impulse,
                // pulling the ragdoll toward the anchor each step.
                tb.rb.AddForce(follow * (10f * Time.fixedDeltaTime), ForceMode.Impulse);
            }
        }

        // ---------------- Master logic ----------------
        private void MasterLogic(float dt)
        {
            // On the master stateTime advances here; clients advance their own copy in Animate.
            stateTime += dt;
            // Runs every frame in every state, so SpeedOf already has fresh samples when a scan
            // starts.
            TrackPlayers();
            GrabTick(dt);

            // Any stun drops the victim.
            if (enemy.IsStunned() && state != State.Stunned)
            {
                ReleaseVictim();
                SetState(State.Stunned);
            }

            switch (state)
            {
                case State.Spawn:
                    // Entry sets a 2 s hold in place before patrolling begins.
                    if (stateImpulse) { stateImpulse = false; stateTimer = 2f; }
                    Halt();
                    // Each return to Patrol draws a new scan time through NextScanIn, so patrols
                    // last a random interval.
                    if ((stateTimer -= dt) <= 0f) { NextScanIn(); SetState(State.Patrol); }
                    break;

                case State.Patrol:
                    if (stateImpulse) { stateImpulse = false; patrolTimer = 0f; }
                    Patrol(dt);
                    // The Warn stage is skipped when its configured length is zero or negative.
                    if (Time.time >= nextScan) SetState(Plugin.CfgWarn.Value > 0f ? State.Warn : State.Scan);
                    break;

                case State.Warn:
                    if (stateImpulse) stateImpulse = false;
                    Halt();
                    // The creature holds still for the warn length while Animate ramps up the glow
                    // and clicks as a tell.
                    if (stateTime >= Plugin.CfgWarn.Value) SetState(State.Scan);
                    break;

                case State.Scan:
                    // The object cache is refreshed on entry, at most once per 5 s.
                    if (stateImpulse) { stateImpulse = false; RefreshObjects(); }
                    Halt();
                    // Listen is not consulted before the grace time. Once it hears something it
                    // has already changed state through React, so the empty branch only skips the
                    // timeout. Example: grace 1, scan time 4 gives three seconds of listening,
                    // then Patrol.
                    if (stateTime >= Plugin.CfgGrace.Value && Listen()) { } // SetState inside
                    else if (stateTime >= Plugin.CfgScanTime.Value) { NextScanIn(); SetState(State.Patrol); }
                    break;

                case State.Rush:
                    if (stateImpulse) stateImpulse = false;
                    GoTo(heardPoint, dt, Plugin.CfgRushSpeed.Value);
                    FaceMove(dt, 10f);
                    // Arrival means within 1.2 m on the flat; after 12 s the rush gives up and the
                    // creature listens again.
                    if (U.Flat(heardPoint - erb.transform.position).magnitude < 1.2f || stateTime > 12f)
                        // Arrived or gave up: listen again.
                        SetState(Plugin.CfgWarn.Value > 0f ? State.Warn : State.Scan);
                    break;

                case State.Crouch:
                    if (stateImpulse) stateImpulse = false;
                    Halt();
                    Face(leapTarget - erb.transform.position, dt, 20f);
                    // The 0.25 s coil matches the squash ramp in Animate before StartLeap fires.
                    if (stateTime >= 0.25f) StartLeap();
                    break;

                case State.Leap:
                {
                    if (stateImpulse) stateImpulse = false;
                    // Catch a victim that passes under the dive.
                    if (!leapCaught && U.Valid(leapPrey)
                        && Vector3.Distance(U.Body(leapPrey), erb.transform.position) < 1.25f
                        && Reach.CanStrike(erb.transform.position, leapPrey, 1.9f, null))
                        leapCaught = true;

                    leapTimer -= dt;
                    // Counts as down when there is no grounded component or it reports grounded.
                    bool down = !enemy.HasGrounded || !enemy.Grounded || enemy.Grounded.grounded;
                    // Lands after 0.25 s when down and no longer rising faster than 0.1 m/s, or
                    // when leapTimer (air time plus 0.5 s) expires.
                    if (leapTimer <= 0f || (stateTime > 0.25f && down && erb.rb.linearVelocity.y <= 0.1f))
                        Land();
                    break;
                }

                case State.Pin:
                    // Resets the one-bite flag on every pin.
                    if (stateImpulse) { stateImpulse = false; pinBiteDone = 0f; }
                    Halt();
                    // If the victim stops being valid, the pin ends in a sniff instead of a timed
                    // release.
                    if (!U.Valid(victim)) { ReleaseVictim(); SetState(State.Sniff); break; }
                    // Exactly one bite per pin, 0.3 s after the pin starts.
                    if (pinBiteDone == 0f && stateTime >= 0.3f)
                    {
                        pinBiteDone = 1f;
                        U.Hurt(victim, Plugin.CfgBite.Value, enemy);
                        Plugin.Log.LogInfo($"[Traqueur] Bit {victim.playerName} ({Plugin.CfgBite.Value}).");
                        Event(EV_BITE);
                    }
                    // At the end of the pin the victim is pushed 3 m/s forward and 2 m/s up,
                    // ignored by Listen for CfgSpare seconds, and the next patrol point is picked
                    // away from where they were released.
                    if (stateTime >= Plugin.CfgPinTime.Value)
                    {
                        var released = victim;
                        ReleaseVictim();
                        if (U.Valid(released))
                        {
                            released.ForceImpulse(U.Flat(erb.transform.forward).normalized * 3f + Vector3.up * 2f);
                            spareUntil[U.Id(released)] = Time.time + Plugin.CfgSpare.Value;
                            spareFrom = released.transform.position;
                            awayFrom = true;
                        }
                        NextScanIn();
                        SetState(State.Patrol);
                    }
                    break;

                case State.Sniff:
                    // The sniff clip plays once, on entry; the state then holds still for CfgSniff
                    // seconds.
                    if (stateImpulse) { stateImpulse = false; Event(EV_SNIFF); }
                    Halt();
                    if (stateTime >= Plugin.CfgSniff.Value) { NextScanIn(); SetState(State.Patrol); }
                    break;

                case State.Stunned:
                    if (stateImpulse) stateImpulse = false;
                    Halt();
                    // The state is left only when the enemy no longer reports a stun, regardless
                    // of stateTime.
                    if (!enemy.IsStunned()) { NextScanIn(); SetState(State.Patrol); }
                    break;
            }
        }

        /// <summary>
        /// Picks a time uniformly in [min, max]; if the configured max is below min, the range
        /// collapses to min. Example: min 8, max 15 gives a scan 8 to 15 s from now.
        /// </summary>
        private void NextScanIn()
        {
            float min = Plugin.CfgScanMin.Value;
            nextScan = Time.time + Random.Range(min, Mathf.Max(min, Plugin.CfgScanMax.Value));
        }

        // ---------------- Detection ----------------
        private void TrackPlayers()
        {
            float now = Time.time;
            foreach (var p in U.Players())
            {
                if (!p) continue;
                int id = U.Id(p);
                if (!tracks.TryGetValue(id, out var q)) tracks[id] = q = new Queue<Vector4>();
                var b = U.Body(p);
                q.Enqueue(new Vector4(b.x, b.y, b.z, now));
                while (q.Count > 2 && now - q.Peek().w > 0.35f) q.Dequeue();
            }
        }

        // Body speed over the last ~0.35 s.
        private float SpeedOf(PlayerAvatar p)
        {
            if (!tracks.TryGetValue(U.Id(p), out var q) || q.Count < 2) return 0f;
            var first = q.Peek();
            Vector4 last = default;
            foreach (var s in q) last = s;
            float dt = last.w - first.w;
            if (dt < 0.2f) return 0f;
            return Vector3.Distance(first, last) / dt;
        }

        private void RefreshObjects()
        {
            // Rescans the scene only when the cache is empty or at least 5 s old.
            if (Time.time - objectsAt < 5f && objects != null) return;
            objectsAt = Time.time;
            objects = UnityEngine.Object.FindObjectsOfType<PhysGrabObject>();
        }

        /// <summary>
        /// Returns true after calling React when it hears something. Players take priority: loose
        /// objects are checked only when no player qualifies.
        /// </summary>
        private bool Listen()
        {
            Vector3 head = erb.transform.position;
            float range = Plugin.CfgRange.Value;
            float thr = Plugin.CfgThreshold.Value;

            PlayerAvatar best = null;
            // bestD starts at the range and shrinks with each hit, so each later player must be
            // closer to replace the current best.
            float bestD = range;
            foreach (var p in U.Players())
            {
                if (!U.Valid(p)) continue;
                Vector3 pos = U.Body(p);
                float d = Vector3.Distance(pos, head);
                if (d > bestD) continue;
                // Players more than 4 m above or below the origin are ignored, which keeps other
                // floors out.
                if (Mathf.Abs(pos.y - head.y) > 4f) continue;
                if (spareUntil.TryGetValue(U.Id(p), out float until) && Time.time < until) continue;
                // Beyond wall range, a wall between us hides the sound.
                if (d > Plugin.CfgWallRange.Value && U.Blocked(head + Vector3.up * 0.3f, pos, losMask)) continue;
                float speed = SpeedOf(p);
                if (speed <= thr) continue;
                bestD = d;
                best = p;
                Plugin.Log.LogInfo($"[Traqueur] Heard {p.playerName} moving at {speed:0.0} m/s ({d:0.0} m).");
            }

            if (best)
            {
                React(U.Body(best), best);
                return true;
            }

            // Loose objects in motion.
            if (objects == null) return false;
            PhysGrabObject clap = null;
            float objD = range;
            foreach (var o in objects)
            {
                // Only free, active, non-kinematic props count; held objects, player ragdoll
                // bodies and enemy parts are excluded, and each must move at least CfgObjectSpeed.
                if (!o || !o.rb || o.rb.isKinematic || !o.gameObject.activeInHierarchy) continue;
                if (o.playerGrabbing.Count > 0) continue;
                if (o.GetComponent<PlayerTumble>()) continue;
                if (o.GetComponentInParent<EnemyRigidbody>()) continue;
                if (o.rb.linearVelocity.magnitude < Plugin.CfgObjectSpeed.Value) continue;
                float d = Vector3.Distance(o.midPoint, head);
                if (d < objD) { objD = d; clap = o; }
            }
            if (clap)
            {
                Plugin.Log.LogInfo($"[Traqueur] Heard an object: {clap.name}.");
                React(clap.midPoint, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Snaps the heard point onto the navmesh within 2.5 m, then chooses between a leap and a
        /// rush. An object sound passes a null prey, so a leap at it can only end in a sniff.
        /// </summary>
        private void React(Vector3 point, PlayerAvatar prey)
        {
            Vector3 dest = point;
            if (NavMesh.SamplePosition(point, out var hit, 2.5f, NavMesh.AllAreas)) dest = hit.position;
            heardPoint = dest;

            Vector3 from = erb.transform.position + Vector3.up * 0.3f;
            float flatDist = U.Flat(dest - erb.transform.position).magnitude;
            // The clear-air test uses the raw point rather than the navmesh-snapped destination.
            bool clearAir = !U.Blocked(from, point, losMask);
            // A leap needs three things: a flat distance within CfgPounce, clear air, and a target
            // floor within 2.5 m of the creature's feet height.
            bool close = flatDist <= Plugin.CfgPounce.Value && clearAir
                   && Mathf.Abs(dest.y - (erb.transform.position.y - FootOffset)) < 2.5f;

            if (close)
            {
                leapTarget = dest;
                leapPrey = prey;
                SetState(State.Crouch);
            }
            else
            {
                SetState(State.Rush);
            }
        }

        /// <summary>
        /// Computes a ballistic launch that reaches the target at its floor height. Example with g
        /// 9.81, dist 4 and rise 0: apex 0.96, vertical speed about 4.34 m/s, airTime 0.44 + 0.44 =
        /// 0.885 s, horizontal speed about 4.5 m/s.
        /// </summary>
        private void StartLeap()
        {
            var rb = erb.rb;
            // Effective gravity is the world gravity plus the body's custom gravity divided by
            // mass, when that custom gravity is active; it is never below 1.
            float gravity = Mathf.Max(1f, -Physics.gravity.y + (erb.gravity && erb.customGravity > 0f && rb.useGravity
                                                    ? erb.customGravity / Mathf.Max(0.1f, rb.mass) : 0f));
            Vector3 from = rb.position;
            Vector3 target = leapTarget;
            if (U.Valid(leapPrey))
            {
                // Aim at where the victim is right now, not where they were heard.
                Vector3 victimBody = U.Body(leapPrey);
                target = new Vector3(victimBody.x, leapTarget.y, victimBody.z);
            }
            Vector3 delta = U.Flat(target - from);
            // The horizontal distance is capped at CfgPounce plus 0.5 m, so a prey that ran far
            // ends in a short leap.
            float dist = Mathf.Min(delta.magnitude, Plugin.CfgPounce.Value + 0.5f);

            // Apex rises a little with distance but stays low.
            float rise = target.y + FootOffset - from.y;
            float apex = Mathf.Clamp(0.6f + dist * 0.09f, 0.6f, 1.6f);
            // The apex stays at least 0.4 m above the target's rise, so the leap can clear a step
            // up.
            apex = Mathf.Max(apex, rise + 0.4f);
            // A ceiling close overhead caps the arc.
            if (U.Raycast(from, Vector3.up, 8f, losMask, out var hit))
                apex = Mathf.Min(apex, Mathf.Max(0.25f, hit.distance - 0.85f));
            float vVel = Mathf.Sqrt(2f * gravity * apex);
            // Rise time to the apex plus fall time from the apex down to the target height.
            float airTime = vVel / gravity + Mathf.Sqrt(2f * Mathf.Max(0.05f, apex - rise) / gravity);

            // Below 0.1 m of flat offset, the leap goes straight along the current facing.
            Vector3 dir = delta.sqrMagnitude > 0.01f ? delta.normalized : U.Flat(erb.transform.forward).normalized;
            // The horizontal speed is clamped between 0.5 and 14 m/s.
            rb.linearVelocity = dir * Mathf.Clamp(dist / airTime, 0.5f, 14f) + Vector3.up * vVel;
            // Free flight: the spring must not fight the vertical launch.
            erb.DisableFollowPosition(airTime + 0.15f, 10f);
            // Warping and jump-stuck handling are disabled a little past the air time, so they
            // cannot cut the flight short.
            erb.WarpDisable(airTime + 0.6f);
            if (enemy.HasJump && enemy.Jump) enemy.Jump.StuckDisable(airTime + 0.6f);
            leapTimer = airTime + 0.5f;
            leapCaught = false;
            // Turns this object's transform to face the launch direction at once, rather than
            // slerping.
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            SetState(State.Leap);
        }

        private void LeapFixed(Rigidbody rb)
        {
            // Renews the follow-position disable at each physics step during the first 0.1 s of
            // the leap.
            if (stateTime < 0.1f) erb.DisableFollowPosition(0.2f, 10f);
        }

        /// <summary>
        /// Warps the navmesh agent to the landing spot and clears its path, so walking resumes from
        /// where the body came down.
        /// </summary>
        private void Land()
        {
            StopAgentHere();
            // A second, looser catch check (1.7 m, 2.2 m reach) on touchdown.
            if (!leapCaught && U.Valid(leapPrey)
                && Vector3.Distance(U.Body(leapPrey), erb.transform.position) < 1.7f
                && Reach.CanStrike(erb.transform.position, leapPrey, 2.2f, null))
                leapCaught = true;

            if (leapCaught && U.Valid(leapPrey))
            {
                victim = leapPrey;
                Plugin.Log.LogInfo($"[Traqueur] Pinned {victim.playerName}");
                if (victim.tumble)
                {
                    victim.tumble.TumbleRequest(true, false);
                    // The tumble lasts 0.5 s longer than the pin, so the victim stays down until
                    // release.
                    victim.tumble.TumbleOverrideTime(Plugin.CfgPinTime.Value + 0.5f);
                }
                Event(EV_LAND);
                SetState(State.Pin);
            }
            else
            {
                Event(EV_LAND);
                SetState(State.Sniff);
            }
            // Cleared after every landing, so the next leap's prey comes only from React.
            leapPrey = null;
        }

        private void ReleaseVictim()
        {
            // A short 0.6 s tumble override lets the victim recover soon after release.
            if (victim && victim.tumble) victim.tumble.TumbleOverrideTime(0.6f);
            victim = null;
            // Syncs even without a state change, because SetState ignores a repeated state and
            // clients would otherwise keep the old victim.
            SyncState();
        }

        // ---------------- Movement ----------------
        private void Patrol(float dt)
        {
            // A new spot every 20 s or on arrival.
            if ((patrolTimer -= dt) <= 0f
                || U.Flat(patrolPoint - erb.transform.position).magnitude < 1.5f)
            {
                // Entering Patrol sets patrolTimer to 0, so the first frame picks a fresh point.
                patrolTimer = 20f;
                patrolPoint = PickPatrolPoint();
            }
            GoTo(patrolPoint, dt, Plugin.CfgPatrolSpeed.Value);
            FaceMove(dt, 6f);
        }

        /// <summary>
        /// Samples 12 random level points, skipping truck points, null entries and any point within
        /// 6 m. The score is +6 when a valid player is within 25 m, minus 0.05 per metre of travel,
        /// plus a random 0 to 6. Example: a point 20 m away near a player scores 5 plus the random
        /// part.
        /// </summary>
        private Vector3 PickPatrolPoint()
        {
            var points = LevelGenerator.Instance ? LevelGenerator.Instance.LevelPathPoints : null;
            if (points == null || points.Count == 0) return erb.transform.position;
            Vector3 best = erb.transform.position;
            float bestScore = float.MinValue;
            var players = U.Players();
            bool fleeing = awayFrom;
            // The flee flag is consumed on this call, so only one patrol point after a release
            // avoids the spot.
            awayFrom = false;
            for (int i = 0; i < 12; i++)
            {
                var lp = points[Random.Range(0, points.Count)];
                if (!lp || lp.Truck) continue;
                Vector3 p = lp.transform.position;
                float dMe = Vector3.Distance(p, erb.transform.position);
                if (dMe < 6f) continue;
                float near = 99f;
                foreach (var pl in players)
                    if (U.Valid(pl)) near = Mathf.Min(near, Vector3.Distance(pl.transform.position, p));
                float score = (near < 25f ? 6f : 0f) - dMe * 0.05f + Random.Range(0f, 6f);
                // When fleeing, the score becomes half the distance from the release spot plus a
                // random 0 to 3, ignoring players.
                if (fleeing) score = Vector3.Distance(p, spareFrom) * 0.5f + Random.Range(0f, 3f);
                if (score > bestScore) { bestScore = score; best = p; }
            }
            // If no sample qualifies, the current position is returned; the 1.5 m arrival check
            // then triggers a new pick on the next frame.
            return best;
        }

        private void GoTo(Vector3 p, float dt, float speed)
        {
            // The destination is re-sent at most every 0.3 s, snapped to the navmesh within 2 m.
            if ((pathTimer -= dt) <= 0f)
            {
                pathTimer = 0.3f;
                if (NavMesh.SamplePosition(p, out var hit, 2f, NavMesh.AllAreas)) p = hit.position;
                enemy.NavMeshAgent.SetDestination(p);
            }
            // The speed override is applied every frame, with acceleration set to four times the
            // speed.
            enemy.NavMeshAgent.OverrideAgent(speed, speed * 4f, 0.4f);
        }

        private void Halt() { enemy.NavMeshAgent.Stop(0.2f); }

        private void StopAgentHere()
        {
            enemy.NavMeshAgent.Warp(erb.transform.position, false);
            enemy.NavMeshAgent.ResetPath();
        }

        private void FaceMove(float dt, float speed)
        {
            Vector3 v = enemy.NavMeshAgent.AgentVelocity;
            // Turning happens only while the agent moves faster than 0.2 m/s (squared speed 0.04).
            if (v.sqrMagnitude > 0.04f) Face(v, dt, speed);
        }

        private void Face(Vector3 dir, float dt, float speed)
        {
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f) return;
            // Frame-rate-independent smoothing. Example: speed 10 at 60 fps moves about 15% of the
            // way toward the target each frame.
            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(dir.normalized, Vector3.up), 1f - Mathf.Exp(-speed * dt));
        }

        /// <summary>
        /// After 0.5 s of continuous player holding, this breaks every grab on the body and hisses;
        /// the count resets when the body is not held, is stunned or is leaping.
        /// </summary>
        private void GrabTick(float dt)
        {
            bool held = erb.physGrabObject.playerGrabbing.Count > 0;
            if (!held || enemy.IsStunned() || state == State.Leap) { grabTime = 0f; return; }
            if ((grabTime += dt) < 0.5f) return;
            grabTime = 0f;
            U.BreakGrabs(erb.physGrabObject);
            Snd.Play(Sounds.Hiss, erb.transform.position, 0.9f, 1f);
        }

        // A heavy prop hit while pinning knocks the Traqueur out and frees the victim.
        public void HeavyHit(PhysGrabObject by, float speed, Vector3 point)
        {
            // Acts only while pinning, when a stun state exists, when the enemy is not already
            // stunned, and when the configured stun time is positive.
            if (state != State.Pin || !enemy.HasStateStunned || enemy.IsStunned() || Plugin.CfgStunTime.Value <= 0f) return;
            Plugin.Log.LogInfo($"[Traqueur] Heavy hit while pinning ({by.name}, {speed:0.0} m/s): stunned, victim freed.");
            ReleaseVictim();
            enemy.StateStunned.Set(Plugin.CfgStunTime.Value);
            SetState(State.Stunned);
        }

        // ---------------- State sync ----------------
        private void SetState(State s)
        {
            // A repeated state is ignored, so entry work never re-runs through here; OnSpawn
            // re-enters Spawn by hand.
            if (s == state) return;
            ApplyState(s);
            SyncState();
        }

        private void SyncState()
        {
            // Sent only to other clients, because the master has already applied the state
            // locally.
            if (U.MP) photonView.RPC("TraqueurStateRPC", RpcTarget.Others, new object[]
                { (int)state, U.Id(victim), heardPoint });
        }

        [PunRPC]
        private void TraqueurStateRPC(int s, int victimId, Vector3 heard, PhotonMessageInfo info = default)
        {
            // Ignored unless MasterOnlyRPC accepts the sender.
            if (!SemiFunc.MasterOnlyRPC(info)) return;
            victim = U.Find(victimId);
            heardPoint = heard;
            // Victim and heard point update on every call, but the state clock resets only when
            // the state actually changes.
            if (s != (int)state) ApplyState((State)s);
        }

        /// <summary>
        /// Resets both timers and raises stateImpulse so the next MasterLogic frame runs the new
        /// state's entry step. Entry sounds play on every client that applies the state.
        /// </summary>
        private void ApplyState(State s)
        {
            var prev = state;
            state = s;
            stateImpulse = true;
            stateTimer = 0f;
            stateTime = 0f;
            if (U.Master) Plugin.Log.LogInfo($"[Traqueur] {prev} -> {s}");
            Vector3 at = erb.transform.position + Vector3.up * 0.4f;
            switch (s)
            {
                case State.Crouch: Snd.Play(Sounds.Hiss, at, 0.9f, 1f); break;
                case State.Leap:   Snd.Play(Sounds.Screech, at, 1.0f, 1f); break;
                case State.Rush:   Snd.Play(Sounds.Screech, at, 0.8f, 0.8f); break;
                case State.Stunned: Snd.Play(Sounds.Stun, at, 1f, 1f); break;
            }
        }

        // ---------------- One-shot events (every client runs the clip) ------
        private void Event(int ev)
        {
            // RpcTarget.All includes the master itself; offline, the handler is called directly
            // with a default info.
            if (U.MP) photonView.RPC("TraqueurEventRPC", RpcTarget.All, ev);
            else TraqueurEventRPC(ev);
        }

        [PunRPC]
        private void TraqueurEventRPC(int ev, PhotonMessageInfo info = default)
        {
            if (!SemiFunc.MasterOnlyRPC(info)) return;
            Vector3 at = erb.transform.position;
            switch (ev)
            {
                case EV_LAND: Snd.Play(Sounds.Land, at, 1f, 1f); U.Shake(at, 4f, 0.3f, 2f, 8f); break;
                // Setting mand to 1 makes Animate snap the mandibles open to 40 degrees, then
                // close.
                case EV_BITE: Snd.Play(Sounds.Bite, at, 1f, 1f); mand = 1f; U.Shake(at, 6f, 0.4f, 0f, 4f); break;
                case EV_SNIFF: Snd.Play(Sounds.Sniff, at, 0.9f, 1f); break;
            }
        }

        // ---------------- Lifecycle ----------------
        private void OnSpawn()
        {
            if (erb) lastVisPos = erb.transform.position;
            if (!U.Master) return;
            // Use a quiet point if one is free, else the vanilla enemy spawn.
            // A debug spawn skips the teleport once.
            bool teleported = Time.time < SkipTeleportUntil;
            if (teleported) SkipTeleportUntil = 0f;
            if (!teleported && Plugin.TryQuietPoint(Vector3.zero, 0f, 999f, out var free))
            {
                enemy.EnemyTeleported(free);
                teleported = true;
            }
            if (!teleported) teleported = SemiFunc.EnemySpawn(enemy);
            if (!teleported) return;
            victim = null;
            leapPrey = null;
            Plugin.Log.LogInfo($"[Traqueur] Spawned at {erb.transform.position}");
            // SetState would ignore Spawn while already in Spawn, so the fields are reset and
            // synced by hand to restart the 2 s hold.
            if (state == State.Spawn) { stateImpulse = true; stateTimer = 0f; stateTime = 0f; SyncState(); }
            else SetState(State.Spawn);
        }

        // Debug: spawn if needed and teleport to the given position.
        internal void DebugBring(Vector3 pos)
        {
            var parent = enemy.EnemyParent;
            // Sets the skip stamp before spawning, so an OnSpawn within 5 s keeps the chosen
            // position instead of teleporting elsewhere.
            if (parent && !parent.Spawned) { SkipTeleportUntil = Time.time + 5f; parent.Spawn(); }
            enemy.EnemyTeleported(pos);
            ReleaseVictim();
            SetState(State.Spawn);
        }

        private void OnHurt()
        {
            Snd.Play(Sounds.Hurt, erb.transform.position, 0.9f, 1f);
        }

        /// <summary>
        /// The sound and particles play wherever the death event fires; only the master releases
        /// the victim and despawns.
        /// </summary>
        private void OnDeath()
        {
            Vector3 at = erb.transform.position;
            Snd.Play(Sounds.Death, at, 1f, 1f);
            if (particles)
            {
                particles.position = at + Vector3.up * 0.3f;
                foreach (var ps in particles.GetComponentsInChildren<ParticleSystem>(true)) ps.Play(true);
            }
            if (!U.Master) return;
            ReleaseVictim();
            enemy.EnemyParent.Despawn();
        }

        // ---------------- Animation (every client, from synced vars) --------
        private void SetPose(string j, float x, float y = 0f, float z = 0f) { pose[j] = new Vector3(x, y, z); }
        /// <summary>
        /// Lerps the current pose, or zero if the joint is unset, toward the target by w; w = 1 is
        /// an overwrite and a smaller w eases the pose in.
        /// </summary>
        private void Blend(string j, float x, float y, float z, float w)
        {
            pose[j] = Vector3.Lerp(pose.TryGetValue(j, out var cur) ? cur : Vector3.zero, new Vector3(x, y, z), w);
        }

        /// <summary>
        /// Runs on every client. The pose is rebuilt from scratch each frame: rest trot first, then
        /// per-state overrides, then squash, then it is applied to the joints.
        /// </summary>
        private void Animate(float dt)
        {
            if (dt <= 0f) return;
            if (!U.Master) stateTime += dt; // clients derive the state clock locally
            // Real ground speed, measured on the physics body; teleports are ignored.
            Vector3 now = erb.transform.position;
            Vector3 motion = U.Flat(now - lastVisPos);
            lastVisPos = now;
            float rawSpeed = motion.magnitude / dt;
            // Jumps over 20 m/s count as teleports. Example: 0.5 m in 1/60 s is 30 m/s, so it is
            // zeroed.
            if (rawSpeed > 20f) { rawSpeed = 0f; motion = Vector3.zero; }
            bodySpeed = U.Damp(bodySpeed, state == State.Leap ? 0f : rawSpeed, 8f, dt);
            // Pace: walk legs match the speed actually made, leap locomotion
            // never paces the air.
            float walkAmt = Mathf.Clamp01(bodySpeed / 2.5f);
            // One full gait cycle per 1.1 m of ground covered, frozen during a leap. Example: 2.2
            // m gives two cycles.
            walkPhase += (motion.magnitude / 1.1f) * Mathf.PI * 2f * (state == State.Leap ? 0f : 1f);
            float step = Mathf.Sin(walkPhase);
            // A footstep sounds on each sign change of the step sine, twice per cycle, once
            // walkAmt passes 0.2.
            if (walkAmt > 0.2f && Mathf.Sign(step) != Mathf.Sign(lastStepSin))
                Snd.Play(Sounds.Step, now - Vector3.up * 0.4f, 0.45f, Random.Range(0.9f, 1.15f));
            lastStepSin = step;
            pose.Clear();

            // Rest pose: quadruped trot scaled by ground speed.
            for (int i = 0; i < 4; i++)
            {
                float ph = walkPhase + LegPhase[i];
                float fwd = -18f * walkAmt * Mathf.Sin(ph);                 // protract / retract
                // Each leg lifts only during the half of its cycle where the cosine is positive.
                float lift = 22f * walkAmt * Mathf.Max(0f, Mathf.Cos(ph));  // swing lift
                SetPose("leg_" + Legs[i] + "_u", fwd, 0f, LegSide[i] * lift);
                SetPose("leg_" + Legs[i] + "_l", 0f, 0f, -LegSide[i] * lift * 0.5f);
            }
            float breath = Mathf.Sin(t * 1.3f);
            SetPose("body", 4f * walkAmt, 0f, 2f * walkAmt * Mathf.Sin(walkPhase)); // pitch + bob
            SetPose("tail0", -6f, 14f * breath, 0f);
            SetPose("tail1", -4f, 18f * Mathf.Sin(t * 1.3f - 0.6f), 0f);
            SetPose("tail2", -2f, 22f * Mathf.Sin(t * 1.3f - 1.2f), 0f);
            mand = Mathf.Max(0f, mand - dt * 2f); // bite strike is brief
            // The idle mandible opening stays between 6 and 9 degrees.
            float mandamt = 6f + 10f * Mathf.Abs(Mathf.Sin(t * 3f)) * 0.3f;
            float headPitch = 10f, headYawT = 18f * Mathf.Sin(t * 0.9f), glowTarget = 0.35f, squash = 0f, clickRate = 1f;

            // Each state overrides the defaults above; a Blend weight below 1 eases a pose in over
            // the first part of the state.
            switch (state)
            {
                case State.Spawn:
                    glowTarget = U.Smooth(0.5f, 2f, stateTime) * 0.6f;
                    clickRate = 0f;
                    break;

                case State.Patrol:
                    break;

                case State.Warn:
                    glowTarget = 0.35f + 1.6f * U.Smooth(0f, Plugin.CfgWarn.Value, stateTime);
                    clickRate = Mathf.Lerp(2f, 12f, Mathf.Clamp01(stateTime / Mathf.Max(0.1f, Plugin.CfgWarn.Value)));
                    headPitch = Mathf.Lerp(10f, -22f, U.Smooth(0f, 0.6f, stateTime));
                    headYawT = 0f;
                    Blend("tail0", 18f, 0f, 0f, U.Smooth(0f, 0.5f, stateTime));
                    Blend("tail1", 14f, 0f, 0f, U.Smooth(0f, 0.5f, stateTime));
                    break;

                case State.Scan:
                    glowTarget = 2.4f + 0.4f * Mathf.Sin(t * 20f);
                    clickRate = 14f;
                    headPitch = -22f;
                    headYawT = 40f * Mathf.Sin(stateTime * 2.2f);
                    mandamt = 18f + 8f * Mathf.Sin(t * 28f);
                    Blend("tail0", 18f, 0f, 0f, 1f);
                    Blend("tail1", 14f, 0f, 0f, 1f);
                    Blend("tail2", 8f, 0f, 0f, 1f);
                    break;

                case State.Rush:
                    glowTarget = 1.6f;
                    clickRate = 6f;
                    headPitch = 18f;
                    headYawT = 0f;
                    Blend("body", 12f, 0f, 0f, 1f);
                    break;

                case State.Crouch:
                    // Coil down before the leap.
                    glowTarget = 2.4f;
                    clickRate = 0f;
                    squash = U.Smooth(0f, 0.25f, stateTime);
                    headPitch = 0f;
                    headYawT = 0f;
                    mandamt = 30f;
                    break;

                case State.Leap:
                {
                    glowTarget = 2.4f;
                    clickRate = 0f;
                    headPitch = -4f;
                    headYawT = 0f;
                    mandamt = 38f;
                    // Front legs reach forward and spread, hind legs trail.
                    Blend("body", -24f, 0f, 0f, 1f);
                    Blend("leg_fl_u", -55f, 0f, 18f, 1f);
                    Blend("leg_fr_u", -55f, 0f, -18f, 1f);
                    Blend("leg_fl_l", -30f, 0f, 0f, 1f);
                    Blend("leg_fr_l", -30f, 0f, 0f, 1f);
                    Blend("leg_bl_u", 20f, 0f, 0f, 1f);
                    Blend("leg_br_u", 20f, 0f, 0f, 1f);
                    Blend("tail0", 18f, 0f, 0f, 1f);
                    Blend("tail1", 14f, 0f, 0f, 1f);
                    Blend("tail2", 10f, 0f, 0f, 1f);
                    break;
                }

                case State.Pin:
                    glowTarget = 1.8f;
                    clickRate = 4f;
                    squash = 0.8f;
                    headYawT = 0f;
                    headPitch = 34f + 10f * Mathf.Sin(t * 9f);
                    mandamt = 10f + 30f * Mathf.Abs(Mathf.Sin(t * 6f));
                    Blend("leg_fl_u", -35f, 0f, 10f, 1f);
                    Blend("leg_fr_u", -35f, 0f, -10f, 1f);
                    break;

                case State.Sniff:
                    glowTarget = 0.9f;
                    clickRate = 2f;
                    squash = 0.4f;
                    headPitch = 38f + 6f * Mathf.Sin(t * 14f);
                    headYawT = 35f * Mathf.Sin(t * 1.6f); // circling / tracking
                    break;

                case State.Stunned:
                    glowTarget = Mathf.PerlinNoise(t * 10f, 0f) > 0.5f ? 0.8f : 0.05f; // twitchy
                    clickRate = 0f;
                    squash = 0.9f;
                    headPitch = 30f + 12f * Mathf.Sin(t * 5f);
                    headYawT = 25f * Mathf.Sin(t * 3f);
                    break;
            }
            // The bite pulse wins over any state value: with mand at 1 the mandibles open 40
            // degrees.
            mandamt = Mathf.Max(mandamt, 40f * mand);
            headYaw = U.Damp(headYaw, headYawT, 5f, dt);
            SetPose("head", headPitch, headYaw, 0f);
            SetPose("mand_l", 0f, -mandamt, 0f);
            SetPose("mand_r", 0f, mandamt, 0f);
            // Upper legs splay out as the body squashes down.
            if (squash > 0f)
                for (int i = 0; i < 4; i++)
                {
                    string j = "leg_" + Legs[i] + "_u";
                    var c = pose[j];
                    pose[j] = new Vector3(c.x, c.y, c.z - LegSide[i] * 20f * squash);
                }
            // Pose entries without a matching joint are skipped.
            foreach (var kv in pose)
                if (joints.TryGetValue(kv.Key, out var tr))
                    tr.localRotation = Quaternion.Euler(kv.Value);
            // Lower the model as the legs flex.
            model.localPosition = new Vector3(0f, -0.62f - 0.22f * squash, 0f);

            // Pit glow: HDR emission on the pit material slots.
            glow = U.Damp(glow, glowTarget, 10f, dt);
            var emission = new Color(1.2f, 0.45f, 0.15f) * glow;
            foreach (var (r, slot) in pits)
                if (r)
                {
                    r.GetPropertyBlock(mpb, slot);
                    mpb.SetColor("_EmissionColor", emission);
                    r.SetPropertyBlock(mpb, slot);
                }
            // The 0.05 floor keeps the light faintly on even when the glow is zero.
            if (pitLight) pitLight.intensity = 0.35f * glow + 0.05f;

            // Mechanical clicks: a beat tied to activity, played from the head.
            if (clickRate > 0f && state != State.Spawn && (clickTimer -= dt) <= 0f)
            {
                float rate = state == State.Patrol ? Random.Range(0.8f, 1.4f) : clickRate;
                clickTimer = state == State.Patrol ? Random.Range(0.6f, 1.3f) : 1f / rate;
                Snd.Play(Sounds.Click, joints["head"].position,
                    state == State.Scan || state == State.Warn ? 0.9f : 0.6f,
                    state == State.Scan ? 1.15f : 1f);
            }
        }
    }
}
