using System.Collections.Generic;
using UnityEngine;

namespace PEAK_AIO;

/// <summary>
/// A custom ascent. The patches call the hooks of every active gimmick; each hook does nothing
/// unless a gimmick overrides it.
/// </summary>
public abstract class AscentGimmick
{
    public bool active;

    public abstract string GetTitle();
    public abstract string GetDescription();

    public virtual void CharacterPassedOut(Character character) { }
    public virtual void OnUpdateNormalStatuses(Character character) { }
    /// <summary>Added to the multiplier of 1 that AddStatus applies, so 0 leaves the amount as it is.</summary>
    public virtual float AfflictionMultiplier(CharacterAfflictions afflictions, CharacterAfflictions.STATUSTYPE statusType, float amount) => 0f;
    public virtual void OnCharacterFall(Character character) { }
    public virtual void OnGrabbedCharacter(Character character) { }
    public virtual void OnFinishCooking(ItemCooking itemCooking) { }
    public virtual void OnFogInitNewSphere(OrbFogHandler fogHandler) { }
    public virtual void OnLavaExisted(Lava lava) { }
    public virtual void SpawnerSpawnItems(Spawner spawner, ref List<Transform> spawnSpots) { }
    public virtual void RespawnChestExisted(Spawner chest) { }
}

/// <summary>
/// Holds the custom ascents. Each one has an entry appended to the game's AscentData, and it is
/// active while the chosen ascent's entry index reaches its entry, as each of the game's ascents
/// includes the ones below it.
/// </summary>
public static class AscentGimmickHandler
{
    public static readonly List<AscentGimmick> gimmicks = new();
    private static int firstIndex;

    /// <summary>Appends the gimmicks' entries after the game's own ascents.</summary>
    public static void Register(params AscentGimmick[] customAscents)
    {
        var ascents = Zorro.Core.SingletonAsset<AscentData>.Instance.ascents;
        firstIndex = ascents.Count;
        foreach (var gimmick in customAscents)
        {
            gimmicks.Add(gimmick);
            ascents.Add(new AscentData.AscentInstanceData { title = gimmick.GetTitle(), description = gimmick.GetDescription() });
        }
    }

    public static void DisableGimmicks()
    {
        foreach (var gimmick in gimmicks) gimmick.active = false;
    }

    public static void MarkGimmicksAsActive(int index)
    {
        for (int i = 0; i < gimmicks.Count; i++)
            gimmicks[i].active = firstIndex + i <= index;
    }
}
