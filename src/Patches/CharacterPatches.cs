/*
 * Hooks character movement, grabbing and affliction methods with Harmony so that each ascent
 * gimmick whose active flag is set hears about pass-outs, status updates, status gains and fall
 * injuries. Two static flags mark when CheckFallDamage or UpdateNormalStatuses is running, and a
 * static field holds the character currently reaching; each is set in a prefix and cleared in the
 * matching postfix. The AddStatus postfix reads the fall-damage flag to tell fall injuries from
 * other injuries, and the grasp patch in GUIManagerPatches reads the reaching character.
 */
using Photon.Pun;
using UnityEngine;

namespace PEAK_AIO.Patches
{
    public class CharacterPatches
    {
        [HarmonyLib.HarmonyPatch(typeof(CharacterMovement), nameof(CharacterMovement.CheckFallDamage))]
        public static class CheckFallDamage
        {
            /// <summary>
            /// True only between CheckFallDamage's prefix and postfix, so any AddStatus call made
            /// from inside it can be taken as fall damage.
            /// </summary>
            public static bool InFallDamage = false;

            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(CharacterMovement __instance)
            {
                InFallDamage = true;
            }
            [HarmonyLib.HarmonyPostfix]
            public static void Postfix(CharacterMovement __instance)
            {
                InFallDamage = false;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(CharacterGrabbing), nameof(CharacterGrabbing.Reach))]
        public static class Reach
        {
            /// <summary>
            /// The grabbing object's Character component while Reach runs, null outside it;
            /// GUIManagerPatches.Grasp reads its IsLocal.
            /// </summary>
            public static Character character = null;

            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(CharacterGrabbing __instance)
            {
                character = __instance.GetComponent<Character>();
            }

            [HarmonyLib.HarmonyPostfix]
            public static void Postfix()
            {
                character = null;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Character), nameof(Character.RPCA_PassOut))]
        public static class RPCA_PassOut
        {
            [HarmonyLib.HarmonyPostfix]
            public static void Postfix(Character __instance)
            {
                // Runs after the pass-out RPC has been applied and gives each active gimmick the
                // character that passed out.
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.CharacterPassedOut(__instance);
                    }
                }
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(CharacterAfflictions), nameof(CharacterAfflictions.UpdateNormalStatuses))]
        public static class UpdateNormalStatuses
        {
            public static bool InUpdateNormalStatuses = false;

            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(CharacterAfflictions __instance)
            {
                // Gimmicks are called before the flag is raised and before the original update
                // body runs.
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.OnUpdateNormalStatuses(__instance.character);
                    }
                }
                InUpdateNormalStatuses = true;
            }
            [HarmonyLib.HarmonyPostfix]
            public static void Postfix()
            {
                InUpdateNormalStatuses = false;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(CharacterAfflictions), nameof(CharacterAfflictions.AddStatus))]
        public static class AddStatus
        {
            [HarmonyLib.HarmonyPrefix]
            public static void Prefix(CharacterAfflictions __instance, ref float amount, CharacterAfflictions.STATUSTYPE statusType)
            {
                float multiplier = 1f;
                // Each active gimmick adds its value to a base of 1, and every gimmick sees the
                // unscaled amount; e.g. gimmicks returning 0.5 and -0.25 give 1.25, so an amount
                // of 0.2 becomes 0.25. With no active gimmick the amount is unchanged.
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        multiplier += ascentGimmick.AfflictionMultiplier(__instance, statusType, amount);
                    }
                }
                amount = amount * multiplier;
            }

            [HarmonyLib.HarmonyPostfix]
            public static void Postfix(CharacterAfflictions __instance, bool __result, float amount, CharacterAfflictions.STATUSTYPE statusType)
            {
                // A false result means the status was not added, so no gimmick is told.
                if (!__result)
                    return;

                // Only injuries added while CheckFallDamage is running count as a fall.
                if (CharacterPatches.CheckFallDamage.InFallDamage)
                {
                    if (statusType == CharacterAfflictions.STATUSTYPE.Injury)
                    {
                        foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                        {
                            if (ascentGimmick.active)
                            {
                                ascentGimmick.OnCharacterFall(__instance.character);
                            }
                        }
                    }
                }
            }
        }
    }
}
