/*
 * Lets active ascent gimmicks take part in item spawning and in respawn chest creation. Before a
 * Spawner spawns items, each active gimmick gets the spawn spot list by reference and may edit or
 * replace it for the next gimmick and for the original. After any Luggage wakes, only objects
 * whose exact runtime type is RespawnChest are passed on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PEAK_AIO.Patches
{
    public class SpawnerPatches
    {
        [HarmonyLib.HarmonyPatch(typeof(Spawner), "SpawnItems")]
        public static class SpawnItems
        {
            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(Spawner __instance, ref List<Transform> spawnSpots)
            {
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.SpawnerSpawnItems(__instance, ref spawnSpots);
                    }
                }
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Luggage), "Awake")]
        public static class Awake
        {

            [HarmonyLib.HarmonyPostfix]
            public static void Postfix(Luggage __instance)
            {
                // The exact type test excludes any subclass of RespawnChest as well as plain
                // luggage.
                if (__instance.GetType() != typeof(RespawnChest))
                    return;

                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.RespawnChestExisted(__instance);
                    }
                }
            }
        }
    }
}
