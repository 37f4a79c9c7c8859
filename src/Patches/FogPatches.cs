/*
 * Before OrbFogHandler starts a new fog sphere, hands the handler to each gimmick whose active
 * flag is set, in list order, so gimmicks act ahead of the original sphere setup.
 */
using Photon.Pun;
using UnityEngine;

namespace PEAK_AIO.Patches
{
    public class FogPatches
    {

        [HarmonyLib.HarmonyPatch(typeof(OrbFogHandler), nameof(OrbFogHandler.InitNewSphere))]
        public static class InitNewSphere
        {
            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(OrbFogHandler __instance)
            {
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.OnFogInitNewSphere(__instance);
                    }
                }
            }
        }
    }
}
