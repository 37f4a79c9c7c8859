/*
 * When the room's map settings enable the randomiser, a Harmony prefix on MapHandler.InitializeMap
 * seeds Unity's random generator. It then forces each overridden section to its chosen biome and
 * variant and reruns the generation steps, props, light volume, fake-item list and biome
 * detection. Finally it destroys the biome parents left inactive, and the original method still
 * runs. The postfix then gives scene PhotonViews without IDs new IDs on the master, or queues them
 * for later. The prefix resets Plugin.viewIDsToSend and Plugin.viewsRequiringIDs, and
 * HandleUnassignedViews fills them. ApplyBiomeToSegment and its helpers switch one segment in
 * place, either by changing only its variant or by swapping its biome and rerunning props.
 */
using HarmonyLib;
using Newtonsoft.Json;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zorro.Core;

namespace PEAK_AIO.TerrainGeneration
{
    public class MapHandlerPatches
    {
        [HarmonyPatch(typeof(MapHandler), "InitializeMap")]
        private static class MapHandlerInitializeMapPatch
        {
            /// <summary>
            /// Returning true on every path means the original InitializeMap always runs after this
            /// prefix, whether or not the randomiser acted.
            /// </summary>
            static bool Prefix(MapHandler __instance)
            {
                MapSettings settings = Plugin.Instance.roomMapSettings;
                // With no settings, or with the randomiser off, the map is left to the game's own
                // generation.
                if (settings == null || !settings.enableRandomiser)
                    return true;

                // Fresh lists for each generation, so IDs from an earlier map are never sent
                // again; HandleUnassignedViews appends to them in the postfix.
                Plugin.viewIDsToSend = new List<int>();
                Plugin.viewsRequiringIDs = new List<PhotonView>();

                Debug.Log($"[TerrainRandomiser] Starting generation with seed: {settings.seed}");
                Debug.Log(JsonConvert.SerializeObject(settings, Formatting.None));

                // Seeding here makes every later UnityEngine.Random draw in this generation follow
                // from the seed, so peers with the same settings and the same calls get the same
                // sequence.
                UnityEngine.Random.InitState(settings.seed);

                LevelGeneration levelGen = UnityEngine.Object.FindFirstObjectByType<LevelGeneration>();
                BiomeSelector[] biomeSelectors = levelGen.GetComponentsInChildren<BiomeSelector>();

                // Inactive handlers are included, so all of them are switched off during
                // generation and switched back on at the end.
                PeakHandler[] peakHandlers = UnityEngine.Object.FindObjectsByType<PeakHandler>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (var ph in peakHandlers)
                    ph.gameObject.SetActive(false);

                for (int i = 0; i < biomeSelectors.Length; i++)
                {
                    // Selector i is paired with sectionSettings[i] and BiomeDatabase.Sections[i].
                    // Sections past the end of the settings list, or without an override, keep the
                    // game's own choice.
                    if (i < settings.sectionSettings.Count && settings.sectionSettings[i].overrideEnabled)
                    {
                        Biome.BiomeType biome = settings.sectionSettings[i].selectedBiomeType;
                        BiomeData section = BiomeDatabase.Sections[i].biomes[biome];

                        foreach (var option in biomeSelectors[i].Biomes)
                        {
                            bool active = option.biomeParent.biomeType == biome;
                            option.biomeParent.gameObject.SetActive(active);

                            if (active)
                            {
                                // BiomeVariant mode needs an exact, case-sensitive match on the
                                // swapper's variation parent names, while VariantObject mode below
                                // uses a case-insensitive substring match.
                                if (section.variantSelectionType == VariantSelectionType.BiomeVariant)
                                {
                                    VariationSwapper swapper = option.biomeParent.GetComponentInChildren<VariationSwapper>();
                                    foreach (var variant in swapper.Variations)
                                    {
                                        bool isTarget = variant.parent.name == settings.sectionSettings[i].selectedVariant;
                                        variant.parent.SetActive(isTarget);
                                    }
                                }
                                else if (section.variantSelectionType == VariantSelectionType.VariantObject)
                                {
                                    foreach (var vo in option.biomeParent.GetComponentsInChildren<VariantObject>(true))
                                    {
                                        // For example, a selectedVariant of "snow" keeps every
                                        // VariantObject whose lower-cased name contains "snow" and
                                        // switches off the rest.
                                        bool isVariant = vo.name.ToLower().Contains(settings.sectionSettings[i].selectedVariant.ToLower());
                                        vo.gameObject.SetActive(isVariant);
                                    }
                                }
                            }
                        }
                    }
                }

                // The config steps run only after the biome and variant objects are switched, so
                // they work on the chosen layout.
                foreach (var step in levelGen.GetComponentsInChildren<IGenConfigStep>())
                    step.RunStep();

                var propGrouper = Singleton<MapHandler>.Instance.GetComponent<PropGrouper>();
                propGrouper.ClearAll();

                // LightVolume is found by name and SetSize is called through reflection; if the
                // type or a scene instance is missing, this is skipped.
                Type lightVolumeType = AccessTools.TypeByName("LightVolume");

                if (lightVolumeType != null)
                {
                    UnityEngine.Object lightVolume = UnityEngine.Object.FindFirstObjectByType(lightVolumeType);

                    if (lightVolume != null)
                        AccessTools.Method(lightVolumeType, "SetSize")?.Invoke(lightVolume, null);
                }

                // Transform changes are pushed to the physics engine before props are placed, so
                // any physics queries see the newly activated geometry.
                Physics.SyncTransforms();
                propGrouper.RunImmediatelySimple();

                // Instance is tried first as a static field and then as a static property;
                // RefreshList is only called if one of them yields an object.
                var fakeItemManager = AccessTools.Field(typeof(FakeItemManager), "Instance")?.GetValue(null);

                if (fakeItemManager == null)
                    fakeItemManager = AccessTools.Property(typeof(FakeItemManager), "Instance")?.GetValue(null);

                if (fakeItemManager != null)
                    AccessTools.Method(typeof(FakeItemManager), "RefreshList")?.Invoke(fakeItemManager, null);

                AccessTools.Method(typeof(MapHandler), "DetectBiomes")?.Invoke(Singleton<MapHandler>.Instance, null);

                // Inactive biome parents are destroyed only after DetectBiomes has run, leaving
                // just the chosen biome under each selector.
                for (int i = 0; i < biomeSelectors.Length; i++)
                {
                    foreach (var option in biomeSelectors[i].Biomes)
                    {
                        if (!option.biomeParent.gameObject.activeSelf)
                            UnityEngine.Object.DestroyImmediate(option.biomeParent.gameObject);
                    }
                }

                foreach (var ph in peakHandlers)
                {
                    // A handler that sat under a destroyed biome parent compares equal to null in
                    // Unity, so it is skipped here.
                    if (ph != null)
                        ph.gameObject.SetActive(true);
                }

                return true;
            }

            static void Postfix(MapHandler __instance)
            {
                MapSettings settings = Plugin.Instance.roomMapSettings;
                if (settings == null || !settings.enableRandomiser)
                    return;

                // Clients drop the settings after use, so a later map load without new settings
                // generates normally; the master keeps them for the join-room sync.
                if (!PhotonNetwork.IsMasterClient)
                    Plugin.Instance.roomMapSettings = null;

                MapHandlerPatches.HandleUnassignedViews();
            }
        }

        /// <summary>
        /// Scans every PhotonView under MapHandler, including inactive ones, and treats a ViewID of
        /// 0 as unassigned.
        /// </summary>
        public static void HandleUnassignedViews()
        {
            PhotonView[] unassignedViews = Singleton<MapHandler>.Instance.gameObject.GetComponentsInChildren<PhotonView>(true);

            if (Plugin.viewsRequiringIDs == null)
                Plugin.viewsRequiringIDs = new List<PhotonView>();

            for (int i = 0; i < unassignedViews.Length; i++)
            {
                if (unassignedViews[i].ViewID == 0)
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        // An actor number of -1 means there is no room yet, so the view is queued
                        // for the join-room patch instead of getting an ID now.
                        if (PhotonNetwork.MasterClient.ActorNumber == -1)
                            Plugin.viewsRequiringIDs.Add(unassignedViews[i]);
                        else
                        {
                            int id = PhotonNetwork.AllocateViewID(false);
                            // Each ID is written to its view and also recorded for sending, in the
                            // same order the views were found.
                            unassignedViews[i].ViewID = id;
                            Plugin.viewIDsToSend.Add(id);
                        }
                    }
                    else
                        Plugin.viewsRequiringIDs.Add(unassignedViews[i]);
                }
            }

            if (PhotonNetwork.IsMasterClient)
            {
                // Without a room the settings and IDs go nowhere; the join-room patch sends them,
                // also when no view was queued.
                if (PhotonNetwork.MasterClient.ActorNumber == -1)
                    Plugin.loadingQuickSave = true;
                Plugin.Instance.SendViewIDsToClients(Plugin.viewIDsToSend);
            }
            else
            {
                // On a client, the flag marks that IDs are expected; if they already arrived
                // before generation finished, they are applied straight away.
                Plugin.awaitingViewIDs = true;

                if (Plugin.receivedViewIDs != null && Plugin.receivedViewIDs.Count > 0)
                    Plugin.Instance.UpdateRequiredViewIDs();
            }
        }

        /// <summary>
        /// If the segment already has the selected biome, only the variant changes; otherwise the
        /// whole biome is swapped, and the variant is applied afterwards.
        /// </summary>
        public static void ApplyBiomeToSegment(MapHandler handler, int index, SectionSettings biomeSettings)
        {
            var seg = handler.segments[index];
            if (seg.biome == biomeSettings.selectedBiomeType)
            {
                ApplyVariant(seg, biomeSettings, index);
                return;
            }
            SwapBiome(seg, handler, biomeSettings, index);
        }

        private static void ApplyVariant(MapHandler.MapSegment seg, SectionSettings biomeSettings, int index)
        {
            // The variant mode is looked up by section index and selected biome, so it matches the
            // table the prefix uses.
            var type = BiomeDatabase.Sections[index].biomes[biomeSettings.selectedBiomeType].variantSelectionType;
            if (type == VariantSelectionType.BiomeVariant)
                ApplyBiomeVariant(seg, biomeSettings);
            else if (type == VariantSelectionType.VariantObject)
                ApplyVariantObject(seg, biomeSettings);
        }

        /// <summary>
        /// This does nothing when no variant has exactly the selected name or when that variant is
        /// already active. Otherwise the outgoing variant's props are cleared before it is hidden.
        /// </summary>
        private static void ApplyBiomeVariant(MapHandler.MapSegment seg, SectionSettings biomeSettings)
        {
            var variants = seg.segmentParent.GetComponentsInChildren<BiomeVariant>(true);
            var active = variants.FirstOrDefault(v => v.gameObject.activeSelf);
            var target = variants.FirstOrDefault(v => v.name == biomeSettings.selectedVariant);
            if (target == null || active == target)
                return;

            if (seg.segmentParent.gameObject.GetComponent<PropGrouper>() == null)
                seg.segmentParent.gameObject.AddComponent<PropGrouper>();

            if (active != null)
            {
                active.GetComponent<PropGrouper>()?.ClearAll();
                active.gameObject.SetActive(false);
            }

            target.gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns early if no object's name contains the selection, so the current state is kept.
        /// Otherwise only ungrouped (Group.None) matches stay on, and grouped matches are switched
        /// off too.
        /// </summary>
        private static void ApplyVariantObject(MapHandler.MapSegment seg, SectionSettings biomeSettings)
        {
            var objects = seg.segmentParent.GetComponentsInChildren<VariantObject>(true);
            var match = objects.FirstOrDefault(v => v.name.ToLower().Contains(biomeSettings.selectedVariant.ToLower()));
            if (match == null)
                return;

            foreach (var obj in objects)
            {
                bool active = obj.group == VariantObject.Group.None && obj.name.ToLower().Contains(biomeSettings.selectedVariant.ToLower());
                obj.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Clears the segment's props and toggles its parent off and on around the biome change. It
        /// replaces the first entry equal to the old biome in handler.biomes.
        /// </summary>
        private static void SwapBiome(MapHandler.MapSegment seg, MapHandler handler, SectionSettings biomeSettings, int index)
        {
            seg.segmentParent.GetComponent<PropGrouper>()?.ClearAll();
            seg.segmentParent.transform.parent.gameObject.SetActive(false);

            int biomeIndex = handler.biomes.FindIndex(x => x == seg.biome);
            handler.biomes[biomeIndex] = biomeSettings.selectedBiomeType;
            seg.biome = biomeSettings.selectedBiomeType;

            seg.segmentParent.transform.parent.gameObject.SetActive(true);

            var go = seg.segmentCampfire;
            var pg = go.GetComponent<PropGrouper>();
            if (pg == null)
                pg = go.AddComponent<PropGrouper>();

            // Props are rerun from the campfire's PropGrouper, which is added if it is missing,
            // before the variant is applied to the new biome.
            pg.RunAll(true, true);

            ApplyVariant(seg, biomeSettings, index);
        }
    }
}
