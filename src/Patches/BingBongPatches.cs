/*
 * Before any character's current item is set, records in one static field whether the new item is
 * the one named bing bong, replacing the earlier record for whichever character set it last.
 */
using System;
using UnityEngine;

namespace PEAK_AIO.Patches
{
    internal class BingBongPatches
    {
        internal static Item heldBingBongItem;

        [HarmonyLib.HarmonyPatch(typeof(CharacterData), nameof(CharacterData.currentItem), HarmonyLib.MethodType.Setter)]
        internal static class Patch
        {
            [HarmonyLib.HarmonyPrefix]
            internal static void Prefix(Item value)
            {
                // The name is lowercased with the invariant culture, so any capitalisation
                // matches; a null item, UI data or name clears the field.
                if (value != null 
                    && value?.UIData?.itemName?.ToLowerInvariant()?.Equals("bing bong") == true)
                {
                    heldBingBongItem = value;
                }
                else
                {
                    heldBingBongItem = null;
                }
            }
        }
    }
}
