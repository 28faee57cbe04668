// Stand-in for the game's own classes (global namespace): NOT the game. Each class holds the fields this project
// reads and writes and the plain behaviour its jobs rest on. Game is the host's side: it makes a level, adds
// players and runs the monster draw, as the game would.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

public enum EnemyType { Heavy }

public class Enemy : MonoBehaviour
{
    public EnemyType Type;
    public EnemyParent EnemyParent;
    public Transform CenterTransform, CustomValuableSpawnTransform;
    public EnemyRigidbody Rigidbody;
    public bool HasRigidbody, HasHealth, HasGrounded, HasJump, HasStateStunned;
    public EnemyHealth Health;
    public EnemyGrounded Grounded;
    public EnemyJump Jump;
    public EnemyStateStunned StateStunned;
    public EnemyNavMeshAgent NavMeshAgent;

    private void Awake()
    {
        Health = GetComponent<EnemyHealth>();
        Grounded = GetComponent<EnemyGrounded>();
        Jump = GetComponent<EnemyJump>();
        StateStunned = GetComponent<EnemyStateStunned>();
        NavMeshAgent = GetComponent<EnemyNavMeshAgent>();
        HasRigidbody = Rigidbody;
        HasHealth = Health;
        HasGrounded = Grounded;
        HasJump = Jump;
        HasStateStunned = StateStunned;
    }

    public bool IsStunned() => HasStateStunned && StateStunned.stunTimer > 0f;

    public void EnemyTeleported(Vector3 position)
    {
        NavMeshAgent.Warp(position, false);
        Rigidbody.rb.position = position;
        Rigidbody.rb.linearVelocity = Vector3.zero;
    }
}

public class EnemyParent : MonoBehaviour
{
    public enum Difficulty { Difficulty1, Difficulty2, Difficulty3 }
    public static readonly string[] OrbSizes = { "Small", "Medium", "Big" };

    public string enemyName = "Enemy";
    public Difficulty difficulty;
    public float SpawnedTimeMin, SpawnedTimeMax, DespawnedTimeMin, DespawnedTimeMax;
    public Enemy Enemy;
    public GameObject EnableObject;
    public bool Spawned;

    public void Spawn()
    {
        EnableObject.SetActive(true);
        Spawned = true;
        Enemy.GetComponent<EnemyStateSpawn>()?.OnSpawn.Invoke();
    }

    /// <summary>A dead enemy leaves its orb, sized by its tier, at its valuable spawn transform or its body.</summary>
    public void Despawn()
    {
        if (Enemy.HasHealth && Enemy.Health.dead)
        {
            var orb = new GameObject("Enemy Orb " + OrbSizes[(int)difficulty]);
            orb.transform.position = Enemy.CustomValuableSpawnTransform ? Enemy.CustomValuableSpawnTransform.position
                : Enemy.Rigidbody.transform.position;
        }
        EnableObject.SetActive(false);
        Spawned = false;
    }
}

public class EnemySetup : ScriptableObject
{
    public enum Status { PreSetup }
    public Status status;
    public List<PrefabRef> spawnObjects;
    public bool levelsCompletedCondition;
    public int levelsCompletedMin, levelsCompletedMax;
    public RarityPreset rarityPreset;
}

public class RarityPreset : ScriptableObject
{
    public float chance;
}

public class PrefabRef
{
    public GameObject Prefab;
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100, healthCurrent;
    public bool objectHurtStun = true, dead;
    public Transform meshParent;
    public UnityEvent onHurt = new UnityEvent(), onDeath = new UnityEvent();

    private void OnEnable()
    {
        healthCurrent = health;
        dead = false;
    }

    public void Hurt(int damage, Vector3 hurtDirection)
    {
        if (dead || damage <= 0) return;
        healthCurrent -= damage;
        onHurt.Invoke();
        if (healthCurrent > 0) return;
        dead = true;
        onDeath.Invoke();
    }
}

/// <summary>The body: it follows its controller unless following is disabled.</summary>
public class EnemyRigidbody : MonoBehaviour
{
    public Rigidbody rb;
    public PhysGrabObject physGrabObject;
    public Transform followTarget;
    public bool grabStun = true, gravity;
    public float customGravity;
    public float positionSpeedIdle = 1f, positionSpeedChase = 1f, distanceWarpIdle, distanceWarpChase;
    public float rotationSpeedIdle = 1f, rotationSpeedChase = 1f;
    public float warpDisabled;
    private float followDisabled;

    public void DisableFollowPosition(float time, float resetSpeed) => followDisabled = Mathf.Max(followDisabled, time);
    public void WarpDisable(float time) => warpDisabled = time;

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if ((followDisabled -= dt) > 0f || rb.isKinematic) return;
        Vector3 d = followTarget.position - rb.position;
        Vector3 v = new Vector3(d.x, 0f, d.z) * positionSpeedChase;
        rb.linearVelocity = new Vector3(v.x, rb.linearVelocity.y, v.z);
        rb.transform.rotation = Quaternion.Slerp(rb.transform.rotation, followTarget.rotation, rotationSpeedChase * 10f * dt);
    }
}

public class EnemyStateSpawn : MonoBehaviour
{
    public UnityEvent OnSpawn = new UnityEvent();
}

public class EnemyStateStunned : MonoBehaviour
{
    public float stunTimer;
    public void Set(float time) => stunTimer = time;
    private void Update() => stunTimer -= Time.deltaTime;
}

/// <summary>Down when there is floor just under the body.</summary>
public class EnemyGrounded : MonoBehaviour
{
    public bool grounded;

    private void FixedUpdate()
    {
        var rb = GetComponent<Enemy>().Rigidbody.rb;
        grounded = Physics.Raycast(rb.position, Vector3.down, out _, 0.6f, LayerMask.GetMask("Default"));
    }
}

public class EnemyJump : MonoBehaviour
{
    public float stuckDisabled;
    public void StuckDisable(float time) => stuckDisabled = time;
}

/// <summary>Walks its transform straight toward the destination at its speed.</summary>
public class EnemyNavMeshAgent : MonoBehaviour
{
    public float speed = 3.5f;
    public Vector3 AgentVelocity;
    private Vector3? destination;
    private float overrideSpeed, overrideTimer, stopTimer;

    public void SetDestination(Vector3 p) => destination = p;
    public void ResetPath() => destination = null;
    public void Stop(float time) => stopTimer = time;
    public void Warp(Vector3 p, bool keepPath) => transform.position = p;

    public void OverrideAgent(float speed, float acceleration, float time)
    {
        overrideSpeed = speed;
        overrideTimer = time;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        overrideTimer -= dt;
        AgentVelocity = Vector3.zero;
        if ((stopTimer -= dt) > 0f || destination == null) return;
        Vector3 d = destination.Value - transform.position;
        float step = (overrideTimer > 0f ? overrideSpeed : speed) * dt;
        AgentVelocity = d.normalized * (step / dt);
        transform.position = d.magnitude <= step ? destination.Value : transform.position + d.normalized * step;
    }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();
}

public class LevelPoint : MonoBehaviour
{
    public bool Truck;
}

/// <summary>The game's monster draw: a number of picks per tier, each weighed by its rarity preset.</summary>
public class EnemyDirector
{
    public static EnemyDirector instance = new EnemyDirector();
    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>(), enemiesDifficulty2 = new List<EnemySetup>(),
        enemiesDifficulty3 = new List<EnemySetup>();
    public int amount1 = 1, amount2 = 1, amount3 = 1;
    public List<EnemySetup> enemyList = new List<EnemySetup>();

    public void PickEnemies(List<EnemySetup> enemies)
    {
        float total = enemies.Sum(e => e.rarityPreset ? e.rarityPreset.chance : 0f);
        if (total <= 0f) return;
        float roll = Random.Range(0f, total);
        foreach (var e in enemies)
            if ((roll -= e.rarityPreset ? e.rarityPreset.chance : 0f) <= 0f)
            {
                enemyList.Add(e);
                return;
            }
        enemyList.Add(enemies.Last());
    }

    /// <summary>Draws the level's monsters.</summary>
    public void AmountSetup()
    {
        enemyList.Clear();
        for (int i = 0; i < amount1; i++) PickEnemies(enemiesDifficulty1);
        for (int i = 0; i < amount2; i++) PickEnemies(enemiesDifficulty2);
        for (int i = 0; i < amount3; i++) PickEnemies(enemiesDifficulty3);
    }
}

public static class SemiFunc
{
    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;
    public static bool MasterOnlyRPC(PhotonMessageInfo info) => !PhotonNetwork.InRoom || info.SentByMaster;
    public static bool RunIsLevel() => Game.InLevel && LevelGenerator.Instance;
    public static List<PlayerAvatar> PlayerGetList() => Game.Players.Where(p => p).ToList();
    public static LayerMask LayerMaskGetVisionObstruct() => LayerMask.GetMask("Default", "Player", "PhysGrabObject", "StaticGrabObject", "Enemy");

    /// <summary>The velocity change that brings a body from where it is toward the target, capped.</summary>
    public static Vector3 PhysFollowPosition(Vector3 current, Vector3 target, Vector3 velocity, float maxSpeed) =>
        Vector3.ClampMagnitude((target - current) * 10f, maxSpeed) - velocity;

    /// <summary>The game's own enemy spawn: a level point away from the truck.</summary>
    public static bool EnemySpawn(Enemy enemy)
    {
        var points = LevelGenerator.Instance ? LevelGenerator.Instance.LevelPathPoints.Where(p => p && !p.Truck).ToList() : null;
        if (points == null || points.Count == 0) return false;
        enemy.EnemyTeleported(points[Random.Range(0, points.Count)].transform.position);
        return true;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public string playerName;
    public bool isDisabled, isLocal, isCrouching;
    public Camera localCamera;
    public Vector3 clientCameraPosition;
    public PlayerTumble tumble;
    public PhysGrabber physGrabber;
    public PhotonView photonView;
    public PlayerHealth playerHealth;
    public float fallDamageResetTimer;

    public void FallDamageResetSet(float time) => fallDamageResetTimer = time;

    public void ForceImpulse(Vector3 force)
    {
        if (tumble.isTumbling) tumble.rb.AddForce(force, ForceMode.Impulse);
    }
}

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;

    public void HurtOther(int damage, Vector3 hurtPosition, bool savingGrace)
    {
        health = Mathf.Max(0, health - damage);
        if (health == 0) GetComponent<PlayerAvatar>().isDisabled = true;
    }
}

/// <summary>The player's ragdoll: a body of its own that takes over while the player tumbles.</summary>
public class PlayerTumble : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public Rigidbody rb;
    public PhysGrabObject physGrabObject;
    public bool isTumbling;
    public float tumbleTimer, enemyHurtDisabled;

    public void TumbleRequest(bool tumble, bool playerInput)
    {
        if (tumble == isTumbling) return;
        isTumbling = tumble;
        rb.isKinematic = !tumble;
        tumbleTimer = Mathf.Max(tumbleTimer, 1f);
    }

    public void TumbleOverrideTime(float time) => tumbleTimer = time;
    public void OverrideEnemyHurt(float time) => enemyHurtDisabled = time;

    private void Update()
    {
        if (isTumbling && (tumbleTimer -= Time.deltaTime) <= 0f) TumbleRequest(false, false);
        if (isTumbling) playerAvatar.transform.position = transform.position + Vector3.down * 0.2f;
        else transform.position = playerAvatar.transform.position + Vector3.up * 0.2f;
    }
}

public class PhysGrabObject : MonoBehaviour
{
    public Rigidbody rb;
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
    public Vector3 midPoint => rb ? rb.position : transform.position;

    private void Awake()
    {
        if (!rb) rb = GetComponent<Rigidbody>();
    }

    public void OverrideMass(float mass, float time) => rb.mass = mass;
    // No drag in the stand-in physics: the overrides have nothing to act on.
    public void OverrideDrag(float drag, float time) { }
    public void OverrideAngularDrag(float drag, float time) { }
}

public class PhysGrabber : MonoBehaviour
{
    public PhysGrabObject grabbed;
    public float specialGrabPowersDisabled;

    /// <summary>The player takes hold of the object.</summary>
    public void Grab(PhysGrabObject o)
    {
        grabbed = o;
        o.playerGrabbing.Add(this);
    }

    public void ReleaseObject()
    {
        if (grabbed) grabbed.playerGrabbing.Remove(this);
        grabbed = null;
    }

    public void OverrideDisableSpecialGrabPowers(float time) => specialGrabPowersDisabled = time;
    private void Update() => specialGrabPowersDisabled -= Time.deltaTime;
}

public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance;
    public float strength, time;

    public void Shake(float strength, float time)
    {
        this.strength = Mathf.Max(this.strength, strength);
        this.time = Mathf.Max(this.time, time);
    }
}

/// <summary>The host's side of the game: a plain level, its players and the monster draw.</summary>
public static class Game
{
    public static readonly List<PlayerAvatar> Players = new List<PlayerAvatar>();
    public static bool InLevel;

    /// <summary>A new scene: every object gone, no level, no player, an empty draw.</summary>
    public static void Reset()
    {
        Engine.Reset();
        Players.Clear();
        PlayerAvatar.instance = null;
        LevelGenerator.Instance = null;
        InLevel = false;
        EnemyDirector.instance = new EnemyDirector();
        PhotonNetwork.InRoom = false;
        PhotonNetwork.IsMasterClient = true;
    }

    public static BoxCollider Box(string name, Vector3 center, Vector3 size)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.transform.position = center;
        box.size = size;
        return box;
    }

    /// <summary>
    /// A plain level: a 60 x 60 m floor with its top at y 0, a wall, a grid of path points with the truck point at
    /// the south end; then, when <paramref name="enemies"/>, the draw picks the level's monsters and they spawn.
    /// </summary>
    public static LevelGenerator GenerateLevel(bool isLevel = true, bool enemies = true)
    {
        var level = new GameObject("Level Generator").AddComponent<LevelGenerator>();
        LevelGenerator.Instance = level;
        InLevel = isLevel;
        Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f));
        Box("Wall", new Vector3(10f, 1.5f, 0f), new Vector3(0.5f, 3f, 20f));
        for (int x = -24; x <= 24; x += 8)
            for (int z = -24; z <= 24; z += 8)
            {
                var point = new GameObject("Level Point").AddComponent<LevelPoint>();
                point.transform.position = new Vector3(x, 0f, z);
                point.Truck = x == 0 && z == -24;
                level.LevelPathPoints.Add(point);
            }
        level.Generated = true;
        if (!enemies) return level;
        EnemyDirector.instance.AmountSetup();
        foreach (var setup in EnemyDirector.instance.enemyList)
            REPOLib.Modules.Enemies.SpawnEnemy(setup, level.LevelPathPoints[Random.Range(0, level.LevelPathPoints.Count)].transform.position,
                Quaternion.identity, false);
        return level;
    }

    /// <summary>A player standing at <paramref name="at"/>; the local one has the camera, 1.5 m up.</summary>
    public static PlayerAvatar AddPlayer(string name, Vector3 at, bool local)
    {
        var go = new GameObject("Player " + name);
        go.layer = LayerMask.NameToLayer("Player");
        go.transform.position = at;
        var p = go.AddComponent<PlayerAvatar>();
        p.playerName = name;
        p.isLocal = local;
        p.photonView = go.AddComponent<PhotonView>();
        p.playerHealth = go.AddComponent<PlayerHealth>();
        p.physGrabber = go.AddComponent<PhysGrabber>();
        if (local)
        {
            PlayerAvatar.instance = p;
            var cam = new GameObject("Camera");
            cam.transform.SetParent(go.transform, false);
            cam.transform.localPosition = Vector3.up * 1.5f;
            p.localCamera = cam.AddComponent<Camera>();
            CameraShake.Instance = cam.AddComponent<CameraShake>();
        }
        var body = new GameObject("Tumble " + name);
        body.layer = go.layer;
        body.AddComponent<BoxCollider>().size = Vector3.one * 0.4f;
        var rb = body.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        p.tumble = body.AddComponent<PlayerTumble>();
        p.tumble.playerAvatar = p;
        p.tumble.rb = rb;
        p.tumble.physGrabObject = body.AddComponent<PhysGrabObject>();
        body.transform.position = at + Vector3.up * 0.2f;
        Players.Add(p);
        return p;
    }
}
