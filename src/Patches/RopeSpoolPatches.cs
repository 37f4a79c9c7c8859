
/*
 * Attaches an empty Harmony prefix to RopeSpool.OnInstanceDataSet, which lets the original method
 * run unchanged.
 */
namespace PEAK_AIO.Patches
{
    public class RopeSpoolPatches
    {
        [HarmonyLib.HarmonyPatch(typeof(RopeSpool), nameof(RopeSpool.OnInstanceDataSet))]
        public static class OnInstanceDataSet
        {
            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(RopeSpool __instance)
            {
            }
        }
    }
}
