// Stand-in for the game's island generation: the map handler and its segments, biome selection and
// variants, level-generation steps, prop spawners and the objects they place, and the network
// connector. Where the game picks at random it draws from UnityEngine.Random.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public class MapHandler : Singleton<MapHandler>
{
    public class MapSegment
    {
        public Biome.BiomeType biome;
        public GameObject segmentParent, segmentCampfire;
    }

    public MapSegment[] segments = new MapSegment[0];
    public List<Biome.BiomeType> biomes = new();

    private void Start() => InitializeMap();
    private void InitializeMap() => DetectBiomes();
    private void DetectBiomes() => biomes = GetComponentsInChildren<Biome>().Select(b => b.biomeType).ToList();
}

public class LevelGeneration : MonoBehaviour { }
public class PeakHandler : MonoBehaviour { }
public class BiomeVariant : MonoBehaviour { }

public class Biome : MonoBehaviour
{
    public enum BiomeType { Shore, Tropics, Roots, Alpine, Mesa, Volcano, Tsjerk }
    public BiomeType biomeType;
}

public class BiomeSelector : MonoBehaviour
{
    public class BiomeOption { public Biome biomeParent; }
    public List<BiomeOption> Biomes = new();
}

public class VariationSwapper : MonoBehaviour
{
    public class Variation { public GameObject parent; }
    public List<Variation> Variations = new();

    public void EnableRandom()
    {
        int pick = Random.Range(0, Variations.Count);
        for (int i = 0; i < Variations.Count; i++) Variations[i].parent.SetActive(i == pick);
    }
}

public class VariantObject : MonoBehaviour
{
    public enum Group { None, First, Second }
    public Group group;
}

public class VariantObjectSelector : MonoBehaviour
{
    public void SelectVariations()
    {
        var objects = GetComponentsInChildren<VariantObject>(true);
        int pick = Random.Range(0, objects.Length);
        for (int i = 0; i < objects.Length; i++) objects[i].gameObject.SetActive(i == pick);
    }
}

public interface IGenConfigStep { void RunStep(); }
public interface IDeferredStep { }
public enum DeferredStepTiming { None, BeforeAutoNavMeshBake, AfterAutoNavMeshBake }

public abstract class LevelGenStep : MonoBehaviour
{
    public abstract void ExecuteImmediately();
    public abstract void Clear();
}

public class PropGrouper : MonoBehaviour
{
    public void ClearAll()
    {
        foreach (var step in GetComponentsInChildren<LevelGenStep>(true)) step.Clear();
    }

    public void RunImmediatelySimple()
    {
        foreach (var step in GetComponentsInChildren<LevelGenStep>()) step.ExecuteImmediately();
    }

    public void RunAll(bool clear, bool immediate)
    {
        if (clear) ClearAll();
        RunImmediatelySimple();
    }
}

public abstract class PropSpawnerConstraint
{
    public abstract bool CheckConstraint(PropSpawner.SpawnData spawnData);
}

public abstract class PropSpawnerMod
{
    public bool mute;
    public DeferredStepTiming DeferredTiming;
    public abstract void RunBehavior(GameObject[] spawned);
    public abstract IDeferredStep ConstructDeferred(PropSpawner spawner);
}

public static class HelperFunctions
{
    public enum LayerType { AllPhysical = -1, Default = 0, Terrain = 6, Map = 7 }
    public static LayerMask GetMask(LayerType layerType) => layerType == LayerType.AllPhysical ? ~0 : 1 << (int)layerType;
}

public class PropSpawner : LevelGenStep
{
    public class SpawnData
    {
        public Vector3 pos, normal, rayDir;
        public RaycastHit hit;
        public Transform spawnerTransform;
        public Vector2 placement;
        public int spawnCount;
    }

    public GameObject[] props = new GameObject[0];
    public int nrOfSpawns = 10, minSpawnCount, currentSpawns;
    public bool randomSpawns, raycastPosition = true, syncTransforms;
    public float chanceToUseSpawner = 1f, rayLength = 20f, rayNearCutoff;
    public Vector2 area = new(10f, 10f);
    public Vector3 rayDirectionOffset;
    public HelperFunctions.LayerType layerType = HelperFunctions.LayerType.AllPhysical;
    public List<PropSpawnerConstraint> constraints = new();
    public List<PropSpawnerMod> postSpawnBehaviors = new();
    private Dictionary<GameObject, SpawnData> AllSpawnData = new();
    private List<IDeferredStep> _deferredSteps = new();

    public GameObject[] SpawnedProps => AllSpawnData.Keys.Where(p => p).ToArray();

    public override void Clear()
    {
        foreach (var child in transform.children.ToList()) DestroyImmediate(child.gameObject);
        AllSpawnData.Clear();
        currentSpawns = 0;
    }

    public override void ExecuteImmediately()
    {
        Clear();
        if (Random.value > chanceToUseSpawner) return;
        int target = randomSpawns ? Random.Range(minSpawnCount, nrOfSpawns) : nrOfSpawns;
        for (int spawned = 0, tries = 0; spawned < target && tries < 5000; tries++)
            if (TryToSpawn(spawned)) spawned++;
        currentSpawns = transform.childCount;
        foreach (var behavior in postSpawnBehaviors.Where(b => !b.mute)) behavior.RunBehavior(SpawnedProps);
    }

    private static bool AllConstraintsPass(List<PropSpawnerConstraint> constraints, SpawnData spawnData) =>
        constraints.All(c => c.CheckConstraint(spawnData));

    private GameObject Spawn(SpawnData spawnData)
    {
        if (props.Length == 0) return null;
        var prop = Instantiate(props[spawnData.spawnCount % props.Length], transform);
        prop.SetActive(true);
        prop.transform.position = spawnData.pos;
        return prop;
    }

    private bool TryToSpawn(int spawnCount)
    {
        var origin = transform.position + transform.right * ((Random.value - 0.5f) * area.x) + transform.up * ((Random.value - 0.5f) * area.y);
        if (!Physics.Raycast(origin, transform.forward, out var hit, rayLength, HelperFunctions.GetMask(layerType))) return false;
        var data = new SpawnData { pos = hit.point, normal = hit.normal, rayDir = transform.forward, hit = hit, spawnerTransform = transform, spawnCount = spawnCount };
        if (!AllConstraintsPass(constraints, data)) return false;
        var prop = Spawn(data);
        if (prop == null) return false;
        AllSpawnData[prop] = data;
        return true;
    }

    private IEnumerable SpawnDecor()
    {
        yield break;
    }
}

public class PropSpawner_Sphere : PropSpawner { }

public class PropSpawner_Line : PropSpawner
{
    public float height = 10f, RayWiggle, castDirectionBias = 1f, coreWidth;
}

public class FakeItem : MonoBehaviour
{
    public int index = -1;
}

public class FakeItemManager : Singleton<FakeItemManager>
{
    private List<FakeItem> allFakeItems = new();

    private void RefreshList()
    {
        allFakeItems = FindObjectsByType<FakeItem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).ToList();
        for (int i = 0; i < allFakeItems.Count; i++) allFakeItems[i].index = i;
    }
}

public class Looker : MonoBehaviour
{
    private PhotonView view;

    /// <summary>The game keeps the first looker of the group and hides the others.</summary>
    public void ToggleLookers()
    {
        foreach (var looker in transform.parent.GetComponentsInChildren<Looker>())
            if (looker.transform.GetSiblingIndex() != 0) looker.gameObject.SetActive(false);
    }

    [PunRPC]
    private void RPCA_DisableLooker() => gameObject.SetActive(false);
}

public class RandomizeAnimatorParameter : MonoBehaviour
{
    public float parameter;
    private void OnEnable() => parameter = Random.value;
}

public class LavaRiver : MonoBehaviour
{
    public bool applied;
    public void Apply() => applied = true;
}

public class Bodypart : MonoBehaviour { }

public class CollisionModifier : MonoBehaviour
{
    public bool applyEffects = true;
    public System.Action<Character, CollisionModifier, Collision, Bodypart> onCollide;
}

public class BreakableBridge : MonoBehaviour
{
    public int hits;

    private void Awake() => AddCollisionModifiers();

    public void AddCollisionModifiers()
    {
        foreach (var col in GetComponentsInChildren<Collider>())
            col.gameObject.AddComponent<CollisionModifier>().onCollide += OnBridgeCollision;
    }

    private void OnBridgeCollision(Character character, CollisionModifier modifier, Collision collision, Bodypart bodypart) => hits++;
}

public class TowerStacker : LevelGenStep
{
    public List<GameObject> parts = new();
    public int stackHeight = 3;
    public Vector3 direction = Vector3.up;
    public float offset = 2f;
    public List<GameObject> stack = new();

    public override void ExecuteImmediately()
    {
        Clear();
        ExecuteRoutine();
    }

    public override void Clear()
    {
        foreach (var part in stack) DestroyImmediate(part);
        stack.Clear();
    }

    /// <summary>The game stacks the parts in their order.</summary>
    public void ExecuteRoutine()
    {
        for (int height = 0; height < stackHeight; height++)
        {
            var part = Instantiate(parts[height % parts.Count], transform);
            part.transform.position = transform.position + direction * offset * height;
            stack.Add(part);
        }
    }
}

public class JungleVine : MonoBehaviour
{
    private void Awake()
    {
        Debug.Log("JungleVine awake: " + name);
        PickTreePlatforms();
    }

    public void PickTreePlatforms() => Debug.LogError("JungleVine found no tree platform near " + name);
}

public class SpawnConnectingBridge : MonoBehaviour
{
    public Transform target;

    public bool CheckCondition()
    {
        Debug.Log("SpawnConnectingBridge checks its target");
        return target != null;
    }
}

public class NetworkConnector : MonoBehaviour
{
    public void OnJoinedRoom() => Debug.Log("Joined room as actor " + PhotonNetwork.MasterClient.ActorNumber);
}
