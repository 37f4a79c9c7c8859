/*
 * Checks the state right after the plug-in loads: one Plugin component, its config defaults, the
 * default seed of 42, the Fullbright component, and that the ascent disabler changes
 * Ascents.canReviveDead as soon as it is toggled.
 */
using Xunit;

namespace PEAK_AIO.Tests;

[Collection("Plugin")]
public class StartTests
{
    [Fact]
    public void LoadedPluginHasPatchedTheGameAndBoundItsConfig()
    {
        World.Reset();
        Assert.Same(Plugin.Instance, Plugin.Instance.GetComponent<Plugin>());
        Assert.False(ConfigManager.Fullbright.Value);
        Assert.Equal(0.85f, Fullbright.Strength.Value);
        Assert.True(Fullbright.NoFog.Value && Fullbright.NoShadows.Value);
        Assert.Equal(0, Plugin.ascentsUnlocked.Value);
        Assert.False(Plugin.ascent13Disabler.Value);
        Assert.Equal(42, Plugin.Instance.mapSettings.seed);
        Assert.NotNull(Plugin.Instance.GetComponent<Fullbright>());

        // The DisableAscent7 postfix answers for the game once the disabler is on.
        Ascents.currentAscent = 8;
        Assert.False(Ascents.canReviveDead);
        Plugin.ascent13Disabler.Value = true;
        Assert.True(Ascents.canReviveDead);
        Plugin.ascent13Disabler.Value = false;
    }
}
