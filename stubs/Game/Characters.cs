// Stand-in for the game's characters, items, ascents, GUI and achievements (Steam's stats are kept in
// memory). Each method does the least that the plug-in's patches and their comments rely on.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Zorro.Core;

public class Character : MonoBehaviour
{
    public class CharacterRefs
    {
        public CharacterItems items;
        public CharacterAfflictions afflictions;
    }

    public static Character localCharacter;
    public CharacterRefs refs = new();
    public CharacterData data;
    public bool IsLocal => this == localCharacter;

    private void Awake()
    {
        refs.items = GetComponent<CharacterItems>();
        refs.afflictions = GetComponent<CharacterAfflictions>();
        data = GetComponent<CharacterData>();
    }

    public void RPCA_PassOut() => data.passedOut = true;
    private void DieInstantly() => data.dead = true;
}

public class CharacterData : MonoBehaviour
{
    public bool passedOut, dead;
    public Item currentItem { get; set; }
}

public class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE { Injury, Hunger, Cold, Poison, Crab, Curse, Drowsy, Weight, Hot }

    public Character character;
    public float[] currentStatuses = new float[Enum.GetValues<STATUSTYPE>().Length];

    private void Awake() => character = GetComponent<Character>();
    private void Update() => UpdateNormalStatuses();

    /// <summary>Returns whether the status was applied: nothing is added to the dead or for no amount.</summary>
    public bool AddStatus(STATUSTYPE statusType, float amount, bool fromRPC = false)
    {
        if (amount == 0f || character.data.dead) return false;
        currentStatuses[(int)statusType] += amount;
        return true;
    }

    public float GetCurrentStatus(STATUSTYPE statusType) => currentStatuses[(int)statusType];

    public void UpdateNormalStatuses() => AddStatus(STATUSTYPE.Hunger, 0.0005f * Time.deltaTime);
}

public class CharacterMovement : MonoBehaviour
{
    public float fallSpeed;

    /// <summary>A landing faster than 10 injures the character.</summary>
    public void CheckFallDamage()
    {
        if (fallSpeed > 10f)
            GetComponent<CharacterAfflictions>().AddStatus(CharacterAfflictions.STATUSTYPE.Injury, (fallSpeed - 10f) * 0.02f);
    }
}

public class CharacterGrabbing : MonoBehaviour
{
    public Character grabTarget;

    public void Reach()
    {
        if (grabTarget != null && grabTarget != GetComponent<Character>())
            GUIManager.instance.Grasp();
    }
}

public class CharacterItems : MonoBehaviour
{
    private void DropAllItems(bool includeBackpack) => GetComponent<CharacterData>().currentItem = null;
}

public class ItemUIData
{
    public string itemName;
}

public class Item : MonoBehaviour
{
    public ItemUIData UIData = new();
}

public class ItemCooking : MonoBehaviour
{
    public bool wreckWhenCooked, wrecked;

    public void FinishCookingImpl()
    {
        if (wreckWhenCooked) wrecked = true;
    }
}

public static class Ascents
{
    public static int currentAscent { get; set; }
    public static bool canReviveDead => currentAscent < 7;
}

public class AscentData : SingletonAsset<AscentData>
{
    public class AscentInstanceData
    {
        public string title, description;
        public string localizedTitle => title;
    }

    /// <summary>The game's own eleven entries: ascents -2 to 8.</summary>
    public List<AscentInstanceData> ascents = new();

    public AscentData()
    {
        for (int i = -2; i <= 8; i++)
            ascents.Add(new AscentInstanceData { title = "Level " + i, description = "" });
    }
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;
    public BoardingPass boardingPass;
    public TMP_FontAsset font;
    public int graspsShown;

    /// <summary>The game's UI font is loaded when the GUI starts.</summary>
    private void Awake()
    {
        instance = this;
        font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = "DarumaDropOne-Regular SDF";
        font.material = new Material();
    }

    public void Grasp() => graspsShown++;
}

public class BoardingPass : MonoBehaviour
{
    public int ascentShown;

    private void UpdateAscent()
    {
        if (Singleton<AchievementManager>.Instance.GetSteamStatInt(STEAMSTATTYPE.AscensionsComplete, out var stat)) ascentShown = stat;
    }
}

public enum STEAMSTATTYPE { AscensionsComplete }

public class AchievementManager : Singleton<AchievementManager>
{
    private readonly Dictionary<STEAMSTATTYPE, int> stats = new();
    public readonly HashSet<int> ascentBadges = new();

    public bool GetSteamStatInt(STEAMSTATTYPE stat, out int value)
    {
        stats.TryGetValue(stat, out value);
        return true;
    }
    public bool SetSteamStat(STEAMSTATTYPE stat, int value)
    {
        stats[stat] = value;
        return true;
    }

    /// <summary>One badge for each ascent that the given progress has beaten.</summary>
    private void TestAscentAchievements(int ascent)
    {
        for (int i = 0; i < ascent; i++) ascentBadges.Add(i);
    }
}

public class OrbFogHandler : MonoBehaviour
{
    public int currentSphere;
    public void InitNewSphere() => currentSphere++;
}

public class Lava : MonoBehaviour
{
    public bool heating;
    public void Start() => heating = true;
}

public class Spawner : MonoBehaviour
{
    public int itemsSpawned;

    public void SpawnItems(List<Transform> spawnSpots) => itemsSpawned += spawnSpots.Count;
}

public class Luggage : Spawner
{
    public bool open;
    private void Awake() => open = false;
}

public class RespawnChest : Luggage { }

public class RopeSpool : MonoBehaviour
{
    public float ropeLength;
    public void OnInstanceDataSet() => ropeLength = 10f;
}
