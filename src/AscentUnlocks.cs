using HarmonyLib;
using UnityEngine;
using Zorro.Core;

namespace PEAK_AIO;

/// <summary>
/// Marks ascents as beaten by raising the AscensionsComplete stat and the local
/// mirror, then lets the game run its own ascent achievement check.
/// </summary>
internal static class AscentUnlocks
{
    public const int BaseAscentCount = 8;

    /// <summary>Last reachable ascent number: data count minus 3, never below the base count.</summary>
    public static int MaxAscentNumber =>
        Mathf.Max(BaseAscentCount, DataCount - 3);

    /// <summary>
    /// For example, 14 AscentData entries give MaxAscentNumber 11 and CustomCount 3. Eleven or
    /// fewer entries give 0.
    /// </summary>
    public static int CustomCount => Mathf.Max(0, MaxAscentNumber - BaseAscentCount);

    /// <summary>Entries in the live AscentData (null-safe).</summary>
    public static int DataCount =>
        SingletonAsset<AscentData>.Instance == null || SingletonAsset<AscentData>.Instance.ascents == null
            ? 0
            : SingletonAsset<AscentData>.Instance.ascents.Count;

    /// <summary>Number of ascents the player has beaten.
    /// Uses the higher of the Steam stat and our local mirror.</summary>
    public static int Progress
    {
        get
        {
            int local = Plugin.ascentsUnlocked?.Value ?? 0;
            var mgr = Singleton<AchievementManager>.Instance;
            // If the stat can't be read, only the local mirror counts.
            if (mgr != null && mgr.GetSteamStatInt(STEAMSTATTYPE.AscensionsComplete, out var stat))
                local = Mathf.Max(local, stat);
            return local;
        }
    }

    /// <summary>
    /// Progress counts completed ascents starting from 0, so ascent n needs progress n + 1; the
    /// peak (0) needs 1.
    /// </summary>
    public static bool Beaten(int ascent) => Progress >= ascent + 1;

    /// <summary>Localised title for the given ascent number (0 = peak),
    /// from the live AscentData.</summary>
    public static string Title(int ascent)
    {
        try
        {
            // The i >= 0 test accepts ascent numbers down to -2.
            var i = ascent + 2;   // prepended anchors
            if (SingletonAsset<AscentData>.Instance != null
                && i >= 0 && i < DataCount)
            {
                var s = SingletonAsset<AscentData>.Instance.ascents[i].localizedTitle;
                if (!string.IsNullOrEmpty(s)) return s;
            }
        }
        catch { }
        return ascent == 0 ? "Peak" : "Ascent " + ascent;
    }

    /// <summary>Marks every base ascent up to the given one beaten.</summary>
    public static void CompleteBase(int ascent)
    {
        // The ascent is clamped to 0..8, so the Steam stat target is at most 9.
        ascent = Mathf.Clamp(ascent, 0, BaseAscentCount);
        int target = ascent + 1;
        var mgr = Singleton<AchievementManager>.Instance;
        if (mgr == null)
        {
            Plugin.Logger?.LogWarning("[Ascents] AchievementManager isn't ready yet.");
            return;
        }

        // Both the stat and the mirror are only ever raised, never lowered.
        if (Progress < target)
        {
            mgr.SetSteamStat(STEAMSTATTYPE.AscensionsComplete, target);
            if (Plugin.ascentsUnlocked != null && Plugin.ascentsUnlocked.Value < target)
                Plugin.ascentsUnlocked.Value = target;
        }

        // let the game do its own thing with the stats it now knows (may grant a badge)
        try
        {
            // The method is looked up by name and skipped if it doesn't exist. It receives the
            // higher of target and the current progress.
            AccessTools.Method(typeof(AchievementManager), "TestAscentAchievements")
                ?.Invoke(mgr, new object[] { Mathf.Max(target, Progress) });
        }
        catch (System.Exception e) { Plugin.Logger?.LogWarning("[Ascents] badge check: " + e.Message); }

        RefreshBoardingPass();
        Plugin.Logger?.LogInfo($"[Ascents] Beaten through {Title(ascent)} (progress {Progress}).");
    }

    /// <summary>Beats every base ascent, then raises the local mirror past the last
    /// custom ascent.</summary>
    public static void CompleteMore()
    {
        // This sets the Steam stat to 9. Past that, only the local mirror rises: with 14 data
        // entries the mirror becomes 12.
        CompleteBase(BaseAscentCount);
        int target = MaxAscentNumber + 1;
        if (Plugin.ascentsUnlocked != null && Plugin.ascentsUnlocked.Value < target)
            Plugin.ascentsUnlocked.Value = target;
        RefreshBoardingPass();
        Plugin.Logger?.LogInfo($"[Ascents] MoreAscents completed (progress {Progress}, {CustomCount} custom ascents).");
    }

    private static void RefreshBoardingPass()
    {
        try
        {
            // If there is no GUI or boarding pass, the refresh is skipped.
            var bp = GUIManager.instance != null ? GUIManager.instance.boardingPass : null;
            if (bp != null)
                AccessTools.Method(typeof(BoardingPass), "UpdateAscent")?.Invoke(bp, null);
        }
        catch { }
    }
}
