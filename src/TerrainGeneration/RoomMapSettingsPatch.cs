using HarmonyLib;
using Newtonsoft.Json;
using Photon.Pun;
using System.Linq;

namespace PEAK_AIO.TerrainGeneration
{
    /// <summary>
    /// On the host, before the randomiser's InitializeMap prefix, the room's settings become a copy
    /// of the panel's with every choice made concrete, and are sent to the clients. Clients use what
    /// they received.
    /// </summary>
    [HarmonyPatch(typeof(MapHandler), "InitializeMap")]
    internal static class RoomMapSettingsPatch
    {
        [HarmonyPriority(Priority.High)]
        static void Prefix()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;

            MapSettings settings = JsonConvert.DeserializeObject<MapSettings>(JsonConvert.SerializeObject(Plugin.Instance.mapSettings));
            // With the randomiser off the game's own random draws are left as they were.
            if (settings.enableRandomiser)
            {
                if (settings.autoRandomSeed)
                    settings.seed = UnityEngine.Random.Range(0, 999999999);

                // Drawn after seeding, so one seed names one map.
                UnityEngine.Random.InitState(settings.seed);
                for (int i = 0; i < settings.sectionSettings.Count; i++)
                {
                    SectionSettings section = settings.sectionSettings[i];
                    var biomes = BiomeDatabase.Sections[i].biomes;
                    if (settings.fullyRandom)
                        section.overrideEnabled = section.randomBiome = section.randomVariant = true;

                    if (section.randomBiome)
                        section.selectedBiomeType = biomes.Keys.ElementAt(UnityEngine.Random.Range(0, biomes.Count));

                    var variants = biomes[section.selectedBiomeType].variants;
                    if (section.randomVariant)
                        section.selectedVariant = variants.Count > 0 ? variants[UnityEngine.Random.Range(0, variants.Count)] : "";

                    section.randomBiome = section.randomVariant = false;
                }
            }

            Plugin.Instance.roomMapSettings = settings;
            Plugin.SyncWithClients(settings);
        }
    }
}
