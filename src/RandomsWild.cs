/*
 * Binds a UI Toolkit settings panel to the shared MapSettings held by Plugin.Instance. OnEnable
 * looks up the controls by name, with one override toggle, biome dropdown and variant dropdown for
 * each entry in BiomeDatabase.Sections. SetupBindings then copies the stored values into each
 * control, registers change callbacks and runs each handler once so that the enabled states match
 * the stored settings. The handlers write straight back into MapSettings and its per-section
 * SectionSettings, and the fully-random and auto-seed toggles constrain each other. Resource1
 * lazily opens the assembly's embedded resource set, and SectionData and SectionSettings hold
 * per-section data and choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Random = UnityEngine.Random;

namespace PEAK_AIO
{
    public class RandomiserUIManager : MonoBehaviour
    {
        [SerializeField] private UIDocument uiDocument;

        //Biome Settings
        VisualElement biomeTabContainer;
        List<Toggle> biomeOverrideToggles = new List<Toggle>();
        List<DropdownField> biomeDropdowns = new List<DropdownField>();
        List<DropdownField> variantDropdowns = new List<DropdownField>();

        IntegerField seedInput;
        Button randomSeedButton;
        Toggle autoSeedToggle;
        Toggle fullyRandomToggle;
        Toggle enableRandomiserToggle;

        VisualElement randomiserMenu;

        MapSettings mapSettings;

        public void OnEnable()
        {
            // The panel edits this shared MapSettings object directly, so every change is visible
            // to other users of Plugin.Instance at once.
            mapSettings = Plugin.Instance.mapSettings;

            // The lists are cleared so that index i refers to section i again when the component
            // is re-enabled, instead of appending a second set of controls.
            biomeOverrideToggles.Clear();
            biomeDropdowns.Clear();
            variantDropdowns.Clear();

            uiDocument = GetComponent<UIDocument>();
            VisualElement root = uiDocument.rootVisualElement;

            seedInput = root.Q<IntegerField>("seedInput");
            randomSeedButton = root.Q<Button>("randomSeedButton");
            autoSeedToggle = root.Q<Toggle>("autoSeedToggle");
            fullyRandomToggle = root.Q<Toggle>("fullyRandomToggle");
            randomiserMenu = root.Q<VisualElement>("SeedPicker");
            enableRandomiserToggle = root.Q<Toggle>("enableRandomiserToggle");

            biomeTabContainer = root.Q<TabView>();

            for (int  i = 0; i < BiomeDatabase.Sections.Count; i++)
            {
                // Tabs are named from one, so section 0 reads its controls from "biome1Tab",
                // section 1 from "biome2Tab", and so on.
                VisualElement sectionTab = root.Q<VisualElement>($"biome{i + 1}Tab");
                biomeOverrideToggles.Add(sectionTab.Q<Toggle>("overrideBiomeToggle"));
                biomeDropdowns.Add(sectionTab.Q<DropdownField>("biomeDropdown"));
                variantDropdowns.Add(sectionTab.Q<DropdownField>("variantDropdown"));
            }


            SetupBindings();
        }

        /// <summary>
        /// Each control follows the same order: set its value from settings, register the callback,
        /// then call the handler directly, because setting the value before registering does not
        /// reach the handler.
        /// </summary>
        void SetupBindings()
        {
            //Enable Random Toggle
            enableRandomiserToggle.value = Plugin.Instance.mapSettings.enableRandomiser;
            enableRandomiserToggle.RegisterValueChangedCallback(evt => OnEnableRandomiserChanged(evt.newValue));
            OnEnableRandomiserChanged(Plugin.Instance.mapSettings.enableRandomiser);

            //Menu Settings -------------------------------------------------------------------------------
            randomSeedButton.clicked += OnRandomSeedPressed;

            seedInput.value = mapSettings.seed;
            seedInput.RegisterValueChangedCallback(evt => mapSettings.seed = evt.newValue);

            autoSeedToggle.value = mapSettings.autoRandomSeed;
            autoSeedToggle.RegisterValueChangedCallback(evt => OnAutoSeedChanged(evt.newValue));
            OnAutoSeedChanged(mapSettings.autoRandomSeed);

            fullyRandomToggle.value = mapSettings.fullyRandom;
            fullyRandomToggle.RegisterValueChangedCallback(evt => OnFullyRandomChanged(evt.newValue));
            OnFullyRandomChanged(mapSettings.fullyRandom);

            //Biome Settings
            for (int i = 0; i < BiomeDatabase.Sections.Count; i++)
            {
                int index = i;

                SectionData section = BiomeDatabase.Sections[i];

                // A section with no stored entry gets a fresh default SectionSettings, stored at
                // its index. It is named Biome_{i+1} and starts on the section's first biome key,
                // or the enum default when the dictionary is empty.
                SectionSettings biomeSettings = i >= mapSettings.sectionSettings.Count ? new SectionSettings
                {
                    sectionName = $"Biome_{i + 1}",
                    selectedBiomeType = section.biomes.FirstOrDefault().Key,

                } : mapSettings.sectionSettings[i];
                if (i == mapSettings.sectionSettings.Count) mapSettings.sectionSettings.Add(biomeSettings);

                //Biome Override
                biomeOverrideToggles[i].value = biomeSettings.overrideEnabled;
                biomeOverrideToggles[i].RegisterValueChangedCallback(evt => OnOverrideBiomeChanged(index, evt.newValue));
                OnOverrideBiomeChanged(index, biomeSettings.overrideEnabled);

                //Biome Dropdown
                if (BiomeDatabase.Sections[i].biomes.Count > 1)
                    biomeDropdowns[i].choices.Add("Random");
                biomeDropdowns[i].choices.AddRange(section.biomes.Keys.Select(key => key.ToString()));
                // Dropdown values are the enum names, which OnBiomeChanged later parses back into
                // a BiomeType.
                biomeDropdowns[i].value = biomeSettings.randomBiome ? "Random" : biomeSettings.selectedBiomeType.ToString();
                biomeDropdowns[i].RegisterValueChangedCallback(evt => OnBiomeChanged(index, evt.newValue));

                //Variant Dropdown
                List<string> variants = section.biomes[mapSettings.sectionSettings[i].selectedBiomeType].variants;
                if (variants.Count > 1) variantDropdowns[i].choices.Add("Random");
                variantDropdowns[i].choices.AddRange(variants);
                variantDropdowns[i].value = biomeSettings.randomVariant ? "Random" : biomeSettings.selectedVariant;
                variantDropdowns[i].RegisterValueChangedCallback(evt => OnBiomeVariantChanged(index, biomeSettings, evt.newValue));

                //Set Tab Name
                List<Tab> tabs = uiDocument.rootVisualElement.Q<TabView>().Query<Tab>().ToList();
                tabs[i].label = mapSettings.sectionSettings[i].selectedBiomeType.ToString().ToUpper();

            }
        }

        /// <summary>
        /// Choosing "Random" marks both the biome and the variant as random. It also narrows the
        /// variant list to "Random" alone and relabels the active tab, which is the section being
        /// edited, as RANDOM.
        /// </summary>
        void OnBiomeChanged(int index, string value)
        {
            if (value == "Random")
            {
                mapSettings.sectionSettings[index].randomBiome = true;
                mapSettings.sectionSettings[index].randomVariant = true;

                variantDropdowns[index].choices.Clear();
                variantDropdowns[index].choices.Add("Random");

                // Setting the value without notifying avoids the dropdown callback, and the
                // handler is then called directly with the stored SectionSettings for this index.
                variantDropdowns[index].SetValueWithoutNotify("Random");
                OnBiomeVariantChanged(index, mapSettings.sectionSettings[index], "Random");

                TabView tabView = uiDocument.rootVisualElement.Q<TabView>();
                tabView.activeTab.label = "RANDOM";

                return;
            }

            Biome.BiomeType type;
            // The parse result is ignored. If the parse fails, type keeps the enum's default
            // value.
            Enum.TryParse(value, out type);
            mapSettings.sectionSettings[index].randomBiome = false;
            List<string> variants = BiomeDatabase.Sections[index].biomes[type].variants;

            variantDropdowns[index].choices.Clear();

            if (variants.Count > 1)
                variantDropdowns[index].choices.Add("Random");

            variantDropdowns[index].choices.AddRange(variants);
            mapSettings.sectionSettings[index].selectedBiomeType = type;
            TabView view = uiDocument.rootVisualElement.Q<TabView>();
            view.activeTab.label = type.ToString().ToUpper();
            // After every concrete biome pick, the variant is reset to "Random" and stored that
            // way, even though the previous choice may have been a named variant.
            variantDropdowns[index].SetValueWithoutNotify("Random");
            OnBiomeVariantChanged(index, mapSettings.sectionSettings[index], "Random");
        }

        void OnBiomeVariantChanged(int index, SectionSettings biome, string value)
        {
            // The random flag is written to the stored entry while the name goes into the passed
            // object. When called from OnBiomeChanged these are the same instance.
            mapSettings.sectionSettings[index].randomVariant = value == "Random";
            biome.selectedVariant = value;
        }
        /// <summary>
        /// With the override off, both dropdowns for the section are greyed out but keep their
        /// values.
        /// </summary>
        void OnOverrideBiomeChanged(int index, bool value)
        {
            mapSettings.sectionSettings[index].overrideEnabled = value;
            biomeDropdowns[index].SetEnabled(value);
            variantDropdowns[index].SetEnabled(value);
        }

        void OnRandomSeedPressed()
        {
            // Assigning value rather than calling SetValueWithoutNotify fires the seedInput
            // callback, which stores the new seed. The int overload of Range excludes the upper
            // bound, so seeds fall in 0 to 999999998.
            seedInput.value = Random.Range(0, 999999999);
        }

        void OnAutoSeedChanged(bool value)
        {
            // Auto seed cannot be turned off while fully random is on. The toggle is flipped back
            // without notifying, and MapSettings stays unchanged.
            if (fullyRandomToggle.value && !value)
            {
                autoSeedToggle.SetValueWithoutNotify(true);
                return;
            }

            mapSettings.autoRandomSeed = value;
            seedInput.SetEnabled(!value);
            randomSeedButton.SetEnabled(!value);
        }

        void OnEnableRandomiserChanged(bool value)
        {
            randomiserMenu.visible = value;
            mapSettings.enableRandomiser = value;
        }

        /// <summary>
        /// Turning fully random on forces auto seed on through its callback, which disables the
        /// seed input and button. Turning it off leaves auto seed as it was but makes the toggle
        /// editable again.
        /// </summary>
        void OnFullyRandomChanged(bool value)
        {
            //Auto Randomise Seed
            if (value && !autoSeedToggle.value)
                autoSeedToggle.value = true;

            //Section Tabs
            biomeTabContainer.SetEnabled(!value);
            // Locking the auto-seed toggle together with the guard in OnAutoSeedChanged keeps auto
            // seed on for as long as fully random is on.
            autoSeedToggle.SetEnabled(!value);

            mapSettings.fullyRandom = value;
        }
    }




    //TerrainRandomiser
    internal class Resource1
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first use and cached in the static field, so later
                // reads reuse it.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new System.Resources.ResourceManager("PEAK_AIO.TerrainRandomiser.Resource1", typeof(Resource1).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            // A null culture, the initial state, makes resource lookups use the current UI
            // culture.
            get => resourceCulture;
            set => resourceCulture = value;
        }

        /// <summary>
        /// Each access fetches the named object from the resource set and casts it to a byte array.
        /// </summary>
        internal static byte[] terrainrandomiser => (byte[])ResourceManager.GetObject("terrainrandomiser", resourceCulture);

        internal static byte[] visibilitycompute => (byte[])ResourceManager.GetObject("visibilitycompute", resourceCulture);
    }






    [Serializable]
    public class SectionData
    {
        public string sectionName;
        /// <summary>
        /// Keyed by biome type, so each type appears at most once per section. The dictionary order
        /// supplies both the dropdown order and the first-biome default.
        /// </summary>
        public Dictionary<Biome.BiomeType, BiomeData> biomes = new Dictionary<Biome.BiomeType, BiomeData>();
    }

    public class SectionSettings
    {
        public bool overrideEnabled;
        public string sectionName;
        public Biome.BiomeType selectedBiomeType;
        public string selectedVariant;
        /// <summary>
        /// When randomBiome or randomVariant is set, the matching selected field is not used as a
        /// concrete choice. When the variant is random, selectedVariant holds the text "Random".
        /// </summary>
        public bool randomBiome;
        public bool randomVariant;
    }


}
