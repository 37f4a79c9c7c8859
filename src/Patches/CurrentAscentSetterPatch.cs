
/*
 * Before Ascents.currentAscent is set, turns all gimmicks off and marks active those for the new
 * value plus two, e.g. ascent 3 passes 5.
 */
namespace PEAK_AIO.Patches
{
    [HarmonyLib.HarmonyPatch(typeof(Ascents), nameof(Ascents.currentAscent), HarmonyLib.MethodType.Setter)]
    public class CurrentAscentSetterPatch
    {
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(int value)
        {
            AscentGimmickHandler.DisableGimmicks();
            AscentGimmickHandler.MarkGimmicksAsActive(value + 2);
        }
    }
}
