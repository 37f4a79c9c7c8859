/*
 * Tests the randomiser panel that the plug-in creates, by reading and changing its UI Toolkit
 * controls and checking both what they show and what they write into the shared MapSettings. Panel
 * resets the world and toggles the panel's object off and on so it is shown again over the default
 * settings. InTab finds a control by name within a section's tab, named biome1Tab to biome4Tab.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace PEAK_AIO.Tests;

[Collection("Plugin")]
public class RandomiserPanelTests
{
    private static MapSettings Settings => Plugin.Instance.mapSettings;

    /// <summary>The panel that the plug-in made, shown anew over the default settings.</summary>
    private static VisualElement Panel()
    {
        World.Reset();
        // Deactivating then activating the plug-in's panel makes it show afresh, so each test sees
        // controls built from the settings just reset.
        var panel = Object.FindFirstObjectByType<RandomiserUIManager>().gameObject;
        panel.SetActive(false);
        panel.SetActive(true);
        return panel.GetComponent<UIDocument>().rootVisualElement;
    }

    private static T InTab<T>(VisualElement root, int section, string name) where T : VisualElement =>
        root.Q<VisualElement>($"biome{section + 1}Tab").Q<T>(name);

    [Fact]
    public void ShowsTheStoredSettings()
    {
        var root = Panel();
        Assert.Equal(new[] { "SHORE", "TROPICS", "ALPINE", "VOLCANO" }, root.Query<Tab>().ToList().Select(t => t.label));
        // Section 0 offers only Shore with no Random entry, while later sections list Random
        // first.
        Assert.Equal(new[] { "Shore" }, InTab<DropdownField>(root, 0, "biomeDropdown").choices);
        Assert.Equal(new[] { "Random", "Tropics", "Roots" }, InTab<DropdownField>(root, 1, "biomeDropdown").choices);
        Assert.Equal(new[] { "Random", "Default", "Lava", "Spiky", "GeyserHell" }, InTab<DropdownField>(root, 2, "variantDropdown").choices);
        Assert.Empty(InTab<DropdownField>(root, 3, "variantDropdown").choices);
        Assert.Equal("Tropics", InTab<DropdownField>(root, 1, "biomeDropdown").value);
        Assert.Equal("Default", InTab<DropdownField>(root, 1, "variantDropdown").value);
        Assert.Equal(42, root.Q<IntegerField>("seedInput").value);
        // The seed picker stays hidden while the randomiser is off.
        Assert.False(root.Q<VisualElement>("SeedPicker").visible);
    }

    [Fact]
    public void ASectionWithNoStoredSettingsGetsADefaultEntry()
    {
        // With the fourth section's entry removed, showing the panel must add a default one back,
        // which the count of 4 confirms.
        Settings.sectionSettings.RemoveAt(3);
        var root = Panel();
        Assert.Equal(4, Settings.sectionSettings.Count);
        Assert.Equal("VOLCANO", root.Query<Tab>().ToList()[3].label);
        InTab<Toggle>(root, 3, "overrideBiomeToggle").value = true;
        Assert.True(Settings.sectionSettings[3].overrideEnabled);
        Assert.True(InTab<DropdownField>(root, 3, "biomeDropdown").enabledSelf);
    }

    [Fact]
    public void EnableToggleAndSeedControlsStoreTheirValues()
    {
        var root = Panel();
        root.Q<Toggle>("enableRandomiserToggle").value = true;
        Assert.True(Settings.enableRandomiser);
        Assert.True(root.Q<VisualElement>("SeedPicker").visible);

        root.Q<IntegerField>("seedInput").value = 1234;
        Assert.Equal(1234, Settings.seed);
        root.Q<Button>("randomSeedButton").Click();
        Assert.NotEqual(1234, Settings.seed);
        // The random seed lands between 0 and 999999998 and is written back into the seed field.
        Assert.InRange(Settings.seed, 0, 999999998);
        Assert.Equal(Settings.seed, root.Q<IntegerField>("seedInput").value);
    }

    [Fact]
    public void FullyRandomForcesAutoSeedAndLocksTheTabs()
    {
        var root = Panel();
        var autoSeed = root.Q<Toggle>("autoSeedToggle");
        root.Q<Toggle>("fullyRandomToggle").value = true;
        Assert.True(Settings.fullyRandom && Settings.autoRandomSeed && autoSeed.value);
        Assert.False(autoSeed.enabledSelf);
        Assert.False(root.Q<TabView>().enabledSelf);
        Assert.False(root.Q<IntegerField>("seedInput").enabledSelf);

        // While fully random is on, clearing auto seed is undone at once and the setting stays
        // true.
        autoSeed.value = false;
        Assert.True(autoSeed.value && Settings.autoRandomSeed);

        root.Q<Toggle>("fullyRandomToggle").value = false;
        Assert.True(autoSeed.enabledSelf && root.Q<TabView>().enabledSelf && Settings.autoRandomSeed);
        autoSeed.value = false;
        Assert.False(Settings.autoRandomSeed);
        // With auto seed off, the random seed button can be used again.
        Assert.True(root.Q<Button>("randomSeedButton").enabledSelf);
    }

    [Fact]
    public void BiomeAndVariantPicksStoreTheChoice()
    {
        var root = Panel();
        var tabView = root.Q<TabView>();
        tabView.activeTab = root.Q<Tab>("biome2Tab");
        var biome = InTab<DropdownField>(root, 1, "biomeDropdown");
        var variant = InTab<DropdownField>(root, 1, "variantDropdown");

        biome.value = "Roots";
        var section = Settings.sectionSettings[1];
        Assert.Equal(Biome.BiomeType.Roots, section.selectedBiomeType);
        // Picking a biome rebuilds the variant list with Random first and selects it, setting
        // randomVariant but not randomBiome.
        Assert.Equal(new[] { "Random", "Default", "Cave Mania", "Deep Water", "Deep Woods", "Clearcut" }, variant.choices);
        Assert.Equal("Random", variant.value);
        Assert.True(section.randomVariant && !section.randomBiome);
        // The active tab's label follows the chosen biome in upper case.
        Assert.Equal("ROOTS", tabView.activeTab.label);

        variant.value = "Deep Water";
        Assert.Equal("Deep Water", section.selectedVariant);
        Assert.False(section.randomVariant);

        biome.value = "Random";
        Assert.True(section.randomBiome && section.randomVariant);
        // A random biome leaves Random as the only variant choice.
        Assert.Equal(new[] { "Random" }, variant.choices);
        Assert.Equal("RANDOM", tabView.activeTab.label);

        InTab<Toggle>(root, 1, "overrideBiomeToggle").value = false;
        Assert.False(section.overrideEnabled);
        // Clearing the override toggle disables both dropdowns.
        Assert.False(biome.enabledSelf || variant.enabledSelf);
    }
}
