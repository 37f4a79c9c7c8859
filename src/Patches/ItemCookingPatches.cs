
/*
 * Before an item finishes cooking, passes its ItemCooking component to each gimmick whose active
 * flag is set, in list order, so gimmicks act before the original finishing code runs.
 */
namespace PEAK_AIO.Patches
{
    public class ItemCookingPatches
    {
        [HarmonyLib.HarmonyPatch(typeof(ItemCooking), nameof(ItemCooking.FinishCookingImpl))]
        public static class FinishCookingImpl
        {
            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(ItemCooking __instance)
            {
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.OnFinishCooking(__instance);
                    }
                }
            }
        }
    }
}
