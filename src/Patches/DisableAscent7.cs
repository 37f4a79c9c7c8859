
/*
 * When the ascent13Disabler config entry is on, makes the Ascents.canReviveDead getter report true
 * after it runs; otherwise its own result stands.
 */
namespace PEAK_AIO.Patches
{
    internal class DisableAscent7
    {
        [HarmonyLib.HarmonyPatch(typeof(Ascents), nameof(Ascents.canReviveDead), HarmonyLib.MethodType.Getter)]
        public static class Patch
        {
            [HarmonyLib.HarmonyPostfix]
            public static void Postfix(ref bool __result)
            {
                if (!Plugin.ascent13Disabler.Value)
                    return;

                __result = true;
            }
        }
    }
}
