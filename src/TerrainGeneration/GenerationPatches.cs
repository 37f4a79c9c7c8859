/*
 * Harmony patches that change level generation: some skip a game method outright, some redo its
 * work another way, and several act only when the room's map settings exist and enable the
 * randomiser. Log calls are stripped from three generation methods by rewriting their IL,
 * PropGrouper's early pass raises a flag that PropSpawnerPatches reads to choose strict spawning,
 * lookers are disabled over the network, and fake items are renumbered. While the randomiser is
 * on, variant selection is skipped, tower stacks are rebuilt from shuffled parts and lava rivers
 * are toggled off and on after Apply.
 */
using HarmonyLib;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PEAK_AIO.TerrainGeneration
{
    public static class GenerationPatches
    {
        // Remove all Debug.Log and Debug.LogError calls
        [HarmonyPatch]
        public static class RemoveDebugLogsPatch
        {
            // Stacked HarmonyPatch attributes on one method merge into a single target, so the
            // three methods are named here.
            static IEnumerable<MethodBase> TargetMethods()
            {
                // Each yielded method is rewritten by the transpiler below.
                yield return AccessTools.Method(typeof(JungleVine), "Awake");
                yield return AccessTools.Method(typeof(JungleVine), "PickTreePlatforms");
                yield return AccessTools.Method(typeof(SpawnConnectingBridge), "CheckCondition");
            }

            [HarmonyTranspiler]
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                // Only the single-object overloads are matched, so log calls that also pass a
                // context object are left in place.
                MethodInfo logMethod = AccessTools.Method(typeof(Debug), nameof(Debug.Log), new[] { typeof(object) });
                MethodInfo logErrorMethod = AccessTools.Method(typeof(Debug), nameof(Debug.LogError), new[] { typeof(object) });
                foreach (var instruction in instructions)
                {
                    // A matched call has consumed exactly one argument, so a single pop keeps the
                    // stack depth the following instructions expect.
                    if (instruction.Calls(logMethod) || instruction.Calls(logErrorMethod))
                    {
                        // Replace the call with a pop of its argument
                        yield return new CodeInstruction(OpCodes.Pop); // Assumes the Debug.Log(...) argument is already on the stack
                    }
                    else
                    {
                        yield return instruction;
                    }
                }
            }
        }

        /// <summary>
        /// runningEarly is raised while RunImmediatelySimple runs, the early pass of the
        /// InitializeMap prefix, so that spawners there take the strict path.
        /// </summary>
        [HarmonyPatch(typeof(PropGrouper), nameof(PropGrouper.RunImmediatelySimple))]
        public static class PropGrouperPatches
        {
            public static bool runningEarly;

            /// <summary>
            /// Set before the early pass and cleared after it, so spawners run outside that pass
            /// see false.
            /// </summary>
            static void Prefix() => runningEarly = true;
            static void Postfix() => runningEarly = false;
        }

        [HarmonyPatch(typeof(Looker), "ToggleLookers")]
        internal static class ToggleLookersPatch
        {
            public static bool Prefix(Looker __instance)
            {
                // All Looker components under this looker's parent, this one included, are handled
                // in one call.
                Looker[] lookers = __instance.transform.parent.GetComponentsInChildren<Looker>();
                int keptIndex = UnityEngine.Random.Range(0, lookers.Length);
                // With 95% chance keptIndex becomes -1 and every looker is disabled; otherwise the
                // looker whose sibling index equals the random pick from 0 to count minus one
                // stays, e.g. 4 lookers pick 0 to 3.
                if (UnityEngine.Random.value < 0.95f)
                {
                    keptIndex = -1;
                }
                foreach (Looker looker in lookers)
                {
                    PhotonView photonView = looker.GetComponent<PhotonView>();
                    // The private view field on each looker is filled with its PhotonView before
                    // any RPC is sent.
                    AccessTools.Field(typeof(Looker), "view")?.SetValue(looker, photonView);
                    if (looker.transform.GetSiblingIndex() != keptIndex && photonView != null)
                    {
                        // AllBuffered sends the disable to every client and keeps it for players
                        // who join later.
                        photonView.RPC("RPCA_DisableLooker", RpcTarget.AllBuffered, Array.Empty<object>());
                    }
                }
                // Returning false skips the original ToggleLookers.
                return false;
            }
        }

        [HarmonyPatch(typeof(FakeItemManager), "RefreshList")]
        internal static class RefreshListPatch
        {
            public static bool Prefix(FakeItemManager __instance)
            {
                // Inactive fake items are included and sorting by instance ID fixes the order, so
                // each item's index is its position in that order.
                var items = UnityEngine.Object.FindObjectsByType<FakeItem>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).ToList();

                // Set internal allFakeItems via reflection
                var field = AccessTools.Field(typeof(FakeItemManager), "allFakeItems");
                field?.SetValue(__instance, items);

                // Assign indices
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].index = i;
                }

                return false; // Skip original
            }
        }

        [HarmonyPatch(typeof(RandomizeAnimatorParameter), "OnEnable")]
        internal static class OnEnablePatch
        {
            public static bool Prefix(RandomizeAnimatorParameter __instance)
            {
                // RandomizeAnimatorParameter's OnEnable is skipped every time, whatever the map
                // settings.
                return false;
            }
        }

        [HarmonyPatch(typeof(LavaRiver), "Apply")]
        private static class LavaRiverApplyPatch
        {
            static void Postfix(LavaRiver __instance)
            {
                // Without map settings or with the randomiser off, Apply's result is left alone.
                if (Plugin.Instance.roomMapSettings == null || !Plugin.Instance.roomMapSettings.enableRandomiser)
                    return;

                // Turning the object off and on again after Apply reruns its OnDisable and
                // OnEnable handlers when it was active.
                __instance.gameObject.SetActive(false);
                __instance.gameObject.SetActive(true);
            }
        }

        [HarmonyPatch(typeof(VariantObjectSelector), "SelectVariations")]
        private static class VariantObjectSelectorPatch
        {
            static bool Prefix(VariantObjectSelector __instance)
            {
                // Returning true lets the original selection run; with the randomiser on, variants
                // are left as they are.
                return Plugin.Instance.roomMapSettings == null || !Plugin.Instance.roomMapSettings.enableRandomiser;
            }
        }

        [HarmonyPatch(typeof(VariationSwapper), "EnableRandom")]
        private static class VariationSwapperPatch
        {
            static bool Prefix(VariationSwapper __instance)
            {
                // Same rule as the variant selector: random swapping runs only when there are no
                // map settings or the randomiser is off.
                return Plugin.Instance.roomMapSettings == null || !Plugin.Instance.roomMapSettings.enableRandomiser;
            }
        }

        [HarmonyPatch(typeof(BreakableBridge), "AddCollisionModifiers")]
        private static class BreakableBridgePatch
        {
            static bool Prefix(BreakableBridge __instance)
            {
                // Look up the private method once
                MethodInfo onCollisionMethod = AccessTools.Method(typeof(BreakableBridge), "OnBridgeCollision");
                // The private OnBridgeCollision method is bound to this bridge; if it is not
                // found, colliders still get modifiers but no handler.
                Action<Character, CollisionModifier, Collision, Bodypart> handler = null;
                if (onCollisionMethod != null)
                {
                    handler = (Action<Character, CollisionModifier, Collision, Bodypart>)
                        Delegate.CreateDelegate(typeof(Action<Character, CollisionModifier, Collision, Bodypart>), __instance, onCollisionMethod);
                }

                // Every collider in the bridge's hierarchy gets a new CollisionModifier with
                // applyEffects off, each subscribed to the bridge's handler; returning false then
                // skips the original.
                foreach (Collider col in __instance.GetComponentsInChildren<Collider>())
                {
                    CollisionModifier cm = col.gameObject.AddComponent<CollisionModifier>();
                    cm.applyEffects = false;

                    if (handler != null)
                    {
                        cm.onCollide += handler;
                    }
                }
                return false; // skip original
            }
        }

        [HarmonyPatch(typeof(TowerStacker), "ExecuteRoutine")]
        internal static class TowerStackerExecuteRoutinePatch
        {
            public static bool Prefix(TowerStacker __instance)
            {
                // Without map settings or with the randomiser off, the original routine runs.
                if (Plugin.Instance.roomMapSettings == null || !Plugin.Instance.roomMapSettings.enableRandomiser)
                    return true;

                // Sorting by a fresh random key per part shuffles a copy; the original parts list
                // is not reordered.
                List<GameObject> parts = __instance.parts.OrderBy(x => UnityEngine.Random.value).ToList();
                for (int height = 0; height < __instance.stackHeight; height++)
                {
                    Vector3 pos = __instance.transform.position + __instance.direction * __instance.offset * height;
                    // Parts are taken in shuffled order and wrap around, each level placed offset
                    // further along direction: 3 parts and stackHeight 5 use shuffled indices 0,
                    // 1, 2, 0, 1. An empty parts list makes the modulo throw
                    // DivideByZeroException.
                    GameObject part = Object.Instantiate(parts[height % parts.Count], __instance.transform);
                    part.transform.position = pos;
                    part.transform.Rotate(Vector3.up, UnityEngine.Random.value * 360f);
                    foreach (LevelGenStep step in part.GetComponentsInChildren<LevelGenStep>())
                    {
                        // Generation steps inside each part run at once, before the next part is
                        // placed.
                        step.ExecuteImmediately();
                    }
                    __instance.stack.Add(part);
                }
                return false;
            }
        }
    }
}
