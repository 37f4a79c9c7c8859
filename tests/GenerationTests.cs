/*
 * Builds small scenes that mimic an island, its biomes and prop spawners, then checks how the
 * plug-in's patches reshape generation. The checks cover which biomes and variants survive, how
 * random choices become concrete settings sent to other players, and how spawners meet their
 * counts. Island and Spawner build the scenes and are internal so other tests can use them. Most
 * tests start from World.Reset, set the shared MapSettings, build, and step a frame. They end with
 * another reset, because the Plugin collection shares one plugin instance.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Newtonsoft.Json;
using PEAK_AIO.TerrainGeneration;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace PEAK_AIO.Tests;

[Collection("Plugin")]
public class GenerationTests
{
    /// <summary>
    /// Counts RunStep calls, so a test can tell whether the level's generation steps ran and how
    /// many times.
    /// </summary>
    internal sealed class GenStep : MonoBehaviour, IGenConfigStep
    {
        public int runs;
        public void RunStep() => runs++;
    }

    /// <summary>
    /// Counts OnEnable calls, so a test can see how many times an object was switched back on.
    /// </summary>
    private sealed class EnableCounter : MonoBehaviour
    {
        public int enables;
        private void OnEnable() => enables++;
    }

    /// <summary>Records what each spawn candidate saw, and passes it or not.</summary>
    private sealed class Recorder : PropSpawnerConstraint
    {
        /// <summary>
        /// When false, every candidate is rejected, which drives the spawner into its failure
        /// limits.
        /// </summary>
        public bool pass = true;
        public readonly List<PropSpawner.SpawnData> seen = new();
        public override bool CheckConstraint(PropSpawner.SpawnData spawnData)
        {
            seen.Add(spawnData);
            return pass;
        }
    }

    /// <summary>
    /// Keeps the array of objects the spawner passes after placing, so a test can check how many
    /// props it placed and where.
    /// </summary>
    private sealed class PostSpawn : PropSpawnerMod
    {
        public GameObject[] spawned;
        public override void RunBehavior(GameObject[] spawned) => this.spawned = spawned;
        public override IDeferredStep ConstructDeferred(PropSpawner spawner) => null;
    }

    /// <summary>
    /// The local settings the panel edits, as opposed to roomMapSettings, which holds the copy used
    /// for the room.
    /// </summary>
    private static MapSettings Settings => Plugin.Instance.mapSettings;
    /// <summary>
    /// Replaces the room settings with a fresh object whose only change is that the randomiser is
    /// on, for tests that drive patched components directly.
    /// </summary>
    private static void RandomiserOn() => Plugin.Instance.roomMapSettings = new MapSettings { enableRandomiser = true };

    /// <summary>A prop spawner facing a wall 10 units ahead, with a prop to place.</summary>
    internal static PropSpawner Spawner(Transform parent, Vector3 at, int count = 5)
    {
        var spawner = World.Make<PropSpawner>("Spawner", parent);
        spawner.transform.position = at;
        spawner.nrOfSpawns = count;
        var rock = new GameObject("Rock");
        rock.SetActive(false);
        spawner.props = new[] { rock };
        // The wall is 1 unit thick and centred 10 units ahead, so its near face is at z + 9.5,
        // where the spawn tests expect every placed prop.
        var wall = World.Make<BoxCollider>("Wall", parent);
        wall.transform.position = at + new Vector3(0, 0, 10);
        wall.size = new Vector3(20, 20, 1);
        return spawner;
    }

    /// <summary>An island: four sections, each with every biome the database offers, their variants and a spawner.</summary>
    internal static MapHandler Island()
    {
        // The map root carries a PropGrouper, and LevelGeneration carries a GenStep, so tests can
        // count whether its generation steps ran.
        var map = World.Make("Map", null, typeof(PropGrouper));
        var gen = World.Make("LevelGeneration", map.transform, typeof(LevelGeneration), typeof(GenStep));
        for (int i = 0; i < BiomeDatabase.Sections.Count; i++)
        {
            var selector = World.Make<BiomeSelector>("Section" + i, gen.transform);
            int j = 0;
            foreach (var (type, data) in BiomeDatabase.Sections[i].biomes)
            {
                var biome = World.Make<Biome>(type.ToString(), selector.transform);
                biome.biomeType = type;
                selector.Biomes.Add(new BiomeSelector.BiomeOption { biomeParent = biome });
                // Biomes whose variants are chosen as BiomeVariant get them under a
                // VariationSwapper; the others get one VariantObject per variant, named with a
                // _Props suffix.
                var swapper = data.variantSelectionType == VariantSelectionType.BiomeVariant ? World.Make<VariationSwapper>("Variants", biome.transform) : null;
                foreach (var variant in data.variants)
                {
                    if (swapper == null) World.Make(variant + "_Props", biome.transform, typeof(VariantObject));
                    else swapper.Variations.Add(new VariationSwapper.Variation { parent = World.Make(variant, swapper.transform, typeof(BiomeVariant)) });
                }
                // Each biome's spawner sits 100 units from every other, on x by section and on y
                // by biome, so each one only meets its own wall.
                Spawner(biome.transform, new Vector3(100 * i, 100 * j++, 0));
            }
        }
        World.Make("Peak", map.transform, typeof(PeakHandler)).SetActive(false);
        World.Make("Looker", map.transform, typeof(PhotonView));
        World.Make("Door", map.transform, typeof(PhotonView));
        // MapHandler is added only once the whole hierarchy exists, after the inactive Peak and
        // the Looker and Door views.
        return map.AddComponent<MapHandler>();
    }

    /// <summary>
    /// Lists every spawned prop's position as text, so two runs can be compared for identical
    /// placement.
    /// </summary>
    private static string[] Props(MapHandler map) =>
        map.GetComponentsInChildren<PropSpawner>().SelectMany(s => s.SpawnedProps).Select(p => p.transform.position.ToString()).ToArray();

    [Fact]
    public void HostRandomisesTheIslandWithTheChosenBiomesAndVariants()
    {
        void Choose()
        {
            World.Reset();
            Settings.enableRandomiser = true;
            Settings.sectionSettings[0].selectedVariant = "RedBeach";
            Settings.sectionSettings[1].selectedBiomeType = Biome.BiomeType.Roots;
            // Given in lower case, yet the test expects the Deep Water_Props object, so variant
            // names match regardless of case.
            Settings.sectionSettings[1].selectedVariant = "deep water";
            Settings.sectionSettings[3].selectedBiomeType = Biome.BiomeType.Tsjerk;
        }
        Choose();
        var map = Island();
        World.Frames(1);

        var selectors = map.GetComponentsInChildren<BiomeSelector>(true);
        // Section 2 has no choice set here and still keeps exactly one biome, Alpine, with its
        // Default variant.
        Assert.Equal(new[] { "Shore", "Roots", "Alpine", "Tsjerk" }, selectors.Select(s => s.GetComponentsInChildren<Biome>(true).Single().name));
        Assert.Equal(new[] { Biome.BiomeType.Shore, Biome.BiomeType.Roots, Biome.BiomeType.Alpine, Biome.BiomeType.Tsjerk }, map.biomes);
        Assert.Equal(new[] { "RedBeach" }, selectors[0].GetComponentsInChildren<BiomeVariant>().Select(v => v.name));
        Assert.Equal(new[] { "Deep Water_Props" }, selectors[1].GetComponentsInChildren<VariantObject>().Select(v => v.name));
        Assert.Equal(new[] { "Default" }, selectors[2].GetComponentsInChildren<BiomeVariant>().Select(v => v.name));
        Assert.True(map.GetComponentInChildren<PeakHandler>(true).gameObject.activeSelf);
        Assert.Equal(1, map.GetComponentInChildren<GenStep>().runs);
        Assert.Equal(4 * 5, Props(map).Length);
        var props = Props(map);

        Choose();
        var again = Island();
        World.Frames(1);
        // The same choices produce the same prop positions in a new island, so placement repeats
        // from run to run.
        Assert.Equal(props, Props(again));

        World.Reset();
        var untouched = Island();
        UnityEngine.Random.InitState(5);
        float next = UnityEngine.Random.value;
        UnityEngine.Random.InitState(5);
        World.Frames(1);
        // Reseeding to 5 before the frame and reading the same value after it shows generation
        // drew no Unity random numbers while the randomiser was off.
        Assert.Equal(next, UnityEngine.Random.value);
        // Every biome the island was built with, seven here, is kept, and nothing is spawned or
        // run.
        Assert.Equal(7, untouched.biomes.Count);
        Assert.Empty(Props(untouched));
        Assert.Equal(0, untouched.GetComponentInChildren<GenStep>().runs);
        Assert.False(untouched.GetComponentInChildren<PeakHandler>(true).gameObject.activeSelf);
        World.Reset();
    }

    [Fact]
    public void RandomChoicesBecomeConcreteAndAreSentAsTheHostUsesThem()
    {
        World.Reset();
        Settings.enableRandomiser = true;
        Settings.sectionSettings[1].randomBiome = Settings.sectionSettings[1].randomVariant = true;
        Settings.sectionSettings[1].selectedVariant = "Random";
        var map = Island();
        World.Frames(1);
        var room = Plugin.Instance.roomMapSettings;
        var section = room.sectionSettings[1];
        // The room copy holds a concrete biome and variant, while the local settings keep their
        // random flags for the next use.
        Assert.False(section.randomBiome || section.randomVariant);
        Assert.Contains(section.selectedVariant, BiomeDatabase.Sections[1].biomes[section.selectedBiomeType].variants);
        Assert.Equal(section.selectedBiomeType.ToString(), map.GetComponentsInChildren<BiomeSelector>()[1].GetComponentInChildren<Biome>().name);
        Assert.True(Settings.sectionSettings[1].randomBiome);

        World.Reset();
        Settings.enableRandomiser = Settings.fullyRandom = Settings.autoRandomSeed = true;
        Island();
        World.Frames(1);
        room = Plugin.Instance.roomMapSettings;
        for (int i = 0; i < room.sectionSettings.Count; i++)
        {
            var s = room.sectionSettings[i];
            var variants = BiomeDatabase.Sections[i].biomes[s.selectedBiomeType].variants;
            Assert.True(s.overrideEnabled && !s.randomBiome && !s.randomVariant);
            // For a biome with no variants this asserts the chosen variant is empty; otherwise it
            // asserts the choice is exactly one of that biome's variants.
            Assert.Equal(variants.Count == 0 ? "" : s.selectedVariant, variants.Count == 0 ? s.selectedVariant : variants.Single(v => v == s.selectedVariant));
        }
        var sent = PhotonNetwork.SentToOthers.First(m => m.methodName == "RPC_ReceiveMapSettings");
        // The RPC carries the JSON of the very settings object the host used, so clients get the
        // same concrete choices.
        Assert.Equal(JsonConvert.SerializeObject(room), sent.parameters[0]);
        World.Reset();
    }

    [Fact]
    public void GenerationPatchesChangeTheGamesObjects()
    {
        World.Reset();
        RandomiserOn();
        UnityEngine.Random.InitState(3);

        var group = World.Make("Lookers");
        var lookers = Enumerable.Range(0, 6).Select(i => World.Make("Looker", group.transform, typeof(PhotonView), typeof(Looker)).GetComponent<Looker>()).ToList();
        lookers[0].ToggleLookers();
        int hidden = lookers.Count(l => !l.gameObject.activeSelf);
        // One frame's toggle hides five or six of the six lookers, and each hidden one is
        // announced with its own RPC.
        Assert.InRange(hidden, 5, 6);
        Assert.Equal(hidden, PhotonNetwork.SentToOthers.Count(m => m.methodName == "RPCA_DisableLooker"));

        var items = Enumerable.Range(0, 3).Select(i => World.Make<FakeItem>("Fake")).ToList();
        items[1].gameObject.SetActive(false);
        var manager = World.Make<FakeItemManager>("FakeItems");
        AccessTools.Method(typeof(FakeItemManager), "RefreshList").Invoke(manager, null);
        // The inactive item still gets index 1, so indexes follow creation order across active and
        // inactive items.
        Assert.Equal(new[] { 0, 1, 2 }, items.Select(i => i.index));

        var swapper = World.Make<VariationSwapper>("Swapper");
        swapper.Variations.Add(new VariationSwapper.Variation { parent = World.Make("A", swapper.transform) });
        swapper.Variations.Add(new VariationSwapper.Variation { parent = World.Make("B", swapper.transform) });
        swapper.EnableRandom();
        World.Make<VariantObject>("C", swapper.transform).gameObject.AddComponent<VariantObjectSelector>().SelectVariations();
        // GetComponentsInChildren skips inactive objects; minus the swapper's own transform, 3
        // means A, B and C all stay active.
        Assert.Equal(3, swapper.GetComponentsInChildren<Transform>().Length - 1);

        var river = World.Make("River", null, typeof(LavaRiver), typeof(EnableCounter));
        river.GetComponent<LavaRiver>().Apply();
        // The test expects exactly two OnEnable calls by the time Apply has run.
        Assert.Equal(2, river.GetComponent<EnableCounter>().enables);

        var bridge = World.Make("Bridge");
        World.Make<BoxCollider>("Plank", bridge.transform);
        World.Make<BoxCollider>("Plank", bridge.transform);
        bridge.AddComponent<BreakableBridge>();
        var modifiers = bridge.GetComponentsInChildren<CollisionModifier>();
        Assert.Equal(2, modifiers.Length);
        // BreakableBridge adds one CollisionModifier per plank collider, none of them applying
        // effects, and a collision on any plank counts one hit on the bridge.
        Assert.All(modifiers, m => Assert.False(m.applyEffects));
        modifiers[1].onCollide(null, modifiers[1], null, null);
        Assert.Equal(1, bridge.GetComponent<BreakableBridge>().hits);

        var tower = World.Make<TowerStacker>("Tower");
        tower.parts = new[] { "P0", "P1", "P2" }.Select(n => World.Make(n)).ToList();
        tower.stackHeight = 5;
        UnityEngine.Random.InitState(1);
        tower.ExecuteImmediately();
        var names = tower.stack.Select(p => p.name.Replace("(Clone)", "")).ToList();
        // With seed 1 the first three parts are every part once, not in list order; the stack then
        // repeats that order, so parts four and five match parts one and two.
        Assert.NotEqual(new[] { "P0", "P1", "P2" }, names.Take(3));
        Assert.Equal(new[] { "P0", "P1", "P2" }, names.Take(3).OrderBy(n => n));
        Assert.Equal(names.Take(2), names.Skip(3));
        Assert.Equal(8f, tower.stack[4].transform.position.y);

        var logs = new List<string>();
        void Listen(string condition, string stack, LogType type) => logs.Add(condition);
        Application.logMessageReceived += Listen;
        World.Make<JungleVine>("Vine").PickTreePlatforms();
        World.Make<SpawnConnectingBridge>("Bridge").CheckCondition();
        Application.logMessageReceived -= Listen;
        // Running these on bare objects with none of their usual references must log nothing.
        Assert.Empty(logs);
        World.Reset();
    }

    [Fact]
    public void RandomisedSpawnersBatchOrSpawnStrictlyWithinTheirBudget()
    {
        World.Reset();
        RandomiserOn();
        var spawner = Spawner(null, Vector3.zero);
        var recorder = new Recorder();
        var post = new PostSpawn();
        spawner.constraints.Add(recorder);
        spawner.postSpawnBehaviors.Add(post);

        spawner.ExecuteImmediately();
        Assert.Equal(5, spawner.currentSpawns);
        Assert.Equal(5, post.spawned.Length);
        Assert.All(post.spawned, p => Assert.Equal(9.5f, p.transform.position.z, 3));
        // In the batched path some candidates are offset sideways from the spawner's x of 0.
        Assert.Contains(recorder.seen, d => d.placement.x > 0f);

        // The near cutoff moves where the rays start: from 4 to 16 they reach the wall at 9.5.
        spawner.rayNearCutoff = 4f;
        spawner.rayLength = 12f;
        spawner.ExecuteImmediately();
        Assert.Equal(5, spawner.currentSpawns);

        recorder.seen.Clear();
        // runningEarly selects the strict path, where every candidate is recorded straight ahead
        // at x 0.
        GenerationPatches.PropGrouperPatches.runningEarly = true;
        spawner.ExecuteImmediately();
        GenerationPatches.PropGrouperPatches.runningEarly = false;
        Assert.Equal(5, spawner.currentSpawns);
        Assert.All(recorder.seen, d => Assert.Equal(0f, d.placement.x));

        spawner.randomSpawns = true;
        spawner.minSpawnCount = 2;
        spawner.nrOfSpawns = 4;
        for (int i = 0; i < 10; i++)
        {
            spawner.ExecuteImmediately();
            // With a minimum of 2 and a count of 4 the target is always 2 or 3, so the upper count
            // is never reached.
            Assert.InRange(spawner.currentSpawns, 2, 3);
        }

        // Each batch that places nothing lowers the target by one; the strict path gives up after
        // 1500 failures in a row.
        spawner.randomSpawns = false;
        spawner.nrOfSpawns = 3;
        recorder.pass = false;
        recorder.seen.Clear();
        spawner.ExecuteImmediately();
        // The batched path makes 256 candidates per batch, three batches for a target of 3.
        Assert.Equal(3 * 256, recorder.seen.Count);
        recorder.seen.Clear();
        GenerationPatches.PropGrouperPatches.runningEarly = true;
        spawner.ExecuteImmediately();
        GenerationPatches.PropGrouperPatches.runningEarly = false;
        Assert.Equal(1500, recorder.seen.Count);

        recorder.seen.Clear();
        spawner.chanceToUseSpawner = 0f;
        spawner.ExecuteImmediately();
        // With no chance to use the spawner, it is skipped before any candidate is made.
        Assert.Empty(recorder.seen);
        Assert.Equal(0, spawner.currentSpawns);
        World.Reset();
    }

    [Fact]
    public void ApplyBiomeToSegmentAppliesTheVariantOrSwapsTheBiome()
    {
        World.Reset();
        var map = World.Make<MapHandler>("Map");
        var shore = World.Make("Segment0", World.Make("Section0").transform);
        // The old variant carries a PropGrouper and has props spawned under it, so the test can
        // see both cleared or moved by the swap.
        var oldVariant = World.Make("Default", shore.transform, typeof(BiomeVariant), typeof(PropGrouper));
        var oldProps = Spawner(oldVariant.transform, Vector3.zero);
        oldProps.ExecuteImmediately();
        var red = World.Make("RedBeach", shore.transform, typeof(BiomeVariant));
        red.SetActive(false);
        var tropics = World.Make("Segment1", World.Make("Section1").transform);
        var woods = World.Make<VariantObject>("Deep Woods", tropics.transform);
        // Named with the wanted variant's name as a prefix, yet it must stay off, so a prefix
        // alone does not select a variant.
        var grouped = World.Make<VariantObject>("Deep Woods Group", tropics.transform);
        grouped.group = VariantObject.Group.First;
        var clearcut = World.Make<VariantObject>("Clearcut", tropics.transform);
        var campfire = World.Make("Campfire");
        var campfireProps = Spawner(campfire.transform, new Vector3(0, 100, 0));
        map.segments = new[]
        {
            new MapHandler.MapSegment { biome = Biome.BiomeType.Shore, segmentParent = shore },
            new MapHandler.MapSegment { biome = Biome.BiomeType.Tropics, segmentParent = tropics, segmentCampfire = campfire },
        };
        map.biomes = new List<Biome.BiomeType> { Biome.BiomeType.Shore, Biome.BiomeType.Tropics };

        // Same biome, different variant: the new variant is switched on, the old one off, its
        // props removed, and the segment gets a PropGrouper.
        MapHandlerPatches.ApplyBiomeToSegment(map, 0, new SectionSettings { selectedBiomeType = Biome.BiomeType.Shore, selectedVariant = "RedBeach" });
        Assert.True(red.activeSelf && !oldVariant.activeSelf);
        Assert.Equal(0, oldProps.transform.childCount);
        Assert.NotNull(shore.GetComponent<PropGrouper>());

        // A different biome replaces the segment's entry in map.biomes and reruns the campfire's
        // spawner, which places its five props.
        MapHandlerPatches.ApplyBiomeToSegment(map, 1, new SectionSettings { selectedBiomeType = Biome.BiomeType.Roots, selectedVariant = "deep woods" });
        Assert.Equal(Biome.BiomeType.Roots, map.biomes[1]);
        Assert.Equal(5, campfireProps.currentSpawns);
        Assert.True(woods.gameObject.activeSelf);
        Assert.False(grouped.gameObject.activeSelf || clearcut.gameObject.activeSelf);

        // Applying again to the same segment switches variants, turning the previous one off.
        MapHandlerPatches.ApplyBiomeToSegment(map, 1, new SectionSettings { selectedBiomeType = Biome.BiomeType.Roots, selectedVariant = "clearcut" });
        Assert.True(clearcut.gameObject.activeSelf && !woods.gameObject.activeSelf);
        World.Reset();
    }
}
