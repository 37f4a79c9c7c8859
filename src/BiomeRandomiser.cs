/*
 * Holds a static table of map sections, each mapping biome types to their variant names and a
 * selection mode, and builds default map settings from that table. CreateDefaultMapSettings walks
 * BiomeDatabase.Sections in order. For each section with at least one biome, it adds an enabled
 * override naming the biome the dictionary enumerates first and that biome's first variant. The
 * result carries seed 42 with automatic and fully random seeding off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace PEAK_AIO
{
    [Serializable]
    public class BiomeData
    {
        /// <summary>
        /// None of the database entries set this, so it keeps the enum's default value there; the
        /// dictionary key is what carries the type.
        /// </summary>
        public Biome.BiomeType biomeType;
        /// <summary>
        /// Shore, Tropics and Alpine entries use BiomeVariant, while Roots, Mesa, Volcano and
        /// Tsjerk use VariantObject.
        /// </summary>
        public VariantSelectionType variantSelectionType;
        /// <summary>
        /// Starts as an empty list, so a new instance has no null list. Volcano and Tsjerk are left
        /// with empty lists.
        /// </summary>
        public List<string> variants = new List<string>();
    }

    public static class BiomeDatabase
    {
        /// <summary>
        /// A public mutable list, so any change made to it is seen by later calls to
        /// CreateDefaultMapSettings. Sections are in order Biome_1 to Biome_4.
        /// </summary>
        public static List<SectionData> Sections = new List<SectionData>
        {
            new SectionData
            {
                // This name is copied unchanged into each SectionSettings that the defaults
                // produce.
                sectionName = "Biome_1",
                biomes = new Dictionary<Biome.BiomeType, BiomeData>
                {
                    [Biome.BiomeType.Shore] = new BiomeData
                    {
                        variants = new List<string> { "Default", "SnakeBeach", "RedBeach", "BlueBeach", "JellyHell", "BlackSand" },
                        variantSelectionType = VariantSelectionType.BiomeVariant
                    }
                }
            },
            new SectionData
            {
                sectionName = "Biome_2",
                biomes = new Dictionary<Biome.BiomeType, BiomeData>
                {
                    [Biome.BiomeType.Tropics] = new BiomeData
                    {
                        variants = new List<string> { "Default", "Lava", "Pillars", "Thorny", "Bombs", "Ivy", "SkyJungle" },
                        variantSelectionType = VariantSelectionType.BiomeVariant
                    },
                    [Biome.BiomeType.Roots] = new BiomeData
                    {
                        variants = new List<string> { "Default", "Cave Mania", "Deep Water", "Deep Woods", "Clearcut" },
                        variantSelectionType = VariantSelectionType.VariantObject
                    }
                }
            },
            new SectionData
            {
                sectionName = "Biome_3",
                biomes = new Dictionary<Biome.BiomeType, BiomeData>
                {
                    [Biome.BiomeType.Alpine] = new BiomeData
                    {
                        variants = new List<string> { "Default", "Lava", "Spiky", "GeyserHell" },
                        variantSelectionType = VariantSelectionType.BiomeVariant
                    },
                    [Biome.BiomeType.Mesa] = new BiomeData
                    {
                        variants = new List<string> { "NoVariant", "ScorpionsHell", "CacusHell", "CactusForest", "DynamiteHell", "TumblerHell" },
                        variantSelectionType = VariantSelectionType.VariantObject
                    }
                }
            },
            new SectionData
            {
                sectionName = "Biome_4",
                biomes = new Dictionary<Biome.BiomeType, BiomeData>
                {
                    [Biome.BiomeType.Volcano] = new BiomeData
                    {
                        variants = new List<string>(),
                        variantSelectionType = VariantSelectionType.VariantObject
                    },
                    [Biome.BiomeType.Tsjerk] = new BiomeData
                    {
                        variants = new List<string>(),
                        variantSelectionType = VariantSelectionType.VariantObject
                    }
                }
            }
        };
    }

    [Serializable]
    public class MapSettings
    {
        /// <summary>
        /// Holds one entry per non-empty section in BiomeDatabase order when built by
        /// CreateDefaultMapSettings.
        /// </summary>
        public List<SectionSettings> sectionSettings = new List<SectionSettings>();
        /// <summary>
        /// Not set by CreateDefaultMapSettings, so default settings leave this false.
        /// </summary>
        public bool enableRandomiser;
        public int seed;
        public bool autoRandomSeed;
        public bool fullyRandom;

        public static MapSettings CreateDefaultMapSettings()
        {
            List<SectionSettings> sections = new List<SectionSettings>();

            foreach (var section in BiomeDatabase.Sections)
            {
                // Sections with an empty biome dictionary are skipped, so the list can be shorter
                // than Sections. All four shown sections have biomes, so four entries result.
                if (section.biomes.Count > 0)
                {
                    var firstBiome = section.biomes.FirstOrDefault();
                    var biomeType = firstBiome.Key;
                    // Falls back to an empty string when the list is empty. For example, Biome_4
                    // gives an empty variant if Volcano is enumerated first, while Biome_1 gives
                    // Shore with "Default".
                    string firstVariant = firstBiome.Value.variants.Count > 0 ? firstBiome.Value.variants[0] : "";

                    sections.Add(new SectionSettings
                    {
                        overrideEnabled = true,
                        sectionName = section.sectionName,
                        selectedBiomeType = biomeType,
                        selectedVariant = firstVariant
                    });
                }
            }

            return new MapSettings
            {
                seed = 42,
                autoRandomSeed = false,
                fullyRandom = false,
                sectionSettings = sections
            };
        }
    }
}
