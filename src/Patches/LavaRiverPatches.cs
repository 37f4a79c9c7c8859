
/*
 * Before a Lava component's Start runs, passes it to each active gimmick, so a gimmick can act on
 * every lava object as it comes into play, ahead of its own setup.
 */
namespace PEAK_AIO.Patches
{
    public class LavaRiverPatches
    {

        [HarmonyLib.HarmonyPatch(typeof(Lava), nameof(Lava.Start))]
        public static class Start
        {
            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(Lava __instance)
            {
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.OnLavaExisted(__instance);
                    }
                }
            }
        }

    }
}
