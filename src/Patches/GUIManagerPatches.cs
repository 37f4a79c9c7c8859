/*
 * Before the GUI handles a grasp, tells each active gimmick that the local character grabbed, at
 * most once per cooldown. It reads the reaching character stored by the Reach patch in
 * CharacterPatches, so it relies on Grasp being called while Reach is running.
 */
using UnityEngine;

namespace PEAK_AIO.Patches
{
    public class GUIManagerPatches
    {

        [HarmonyLib.HarmonyPatch(typeof(GUIManager), nameof(GUIManager.Grasp))]
        public static class Grasp
        {
            public static float SinceLastGrab = 0f;

            [HarmonyLib.HarmonyPrefix]
            public static void Prefix()
            {
                // Only fire for the local grabbing character
                if (!CharacterPatches.Reach.character.IsLocal)
                {
                    Plugin.Logger.LogWarning("not local, not firing OnGrabbedCharacter to gimmicks.");
                    return;
                }
                
                // The cooldown needs SinceLastGrab above 1; firing resets it to 0, and nothing in
                // this patch raises it again.
                if (SinceLastGrab <= 1f)
                    return;

                SinceLastGrab = 0f;
                Plugin.Logger.LogInfo("success");
                foreach (AscentGimmick ascentGimmick in AscentGimmickHandler.gimmicks)
                {
                    if (ascentGimmick.active)
                    {
                        ascentGimmick.OnGrabbedCharacter(Character.localCharacter);
                    }
                }
            }

        }

    }
}
