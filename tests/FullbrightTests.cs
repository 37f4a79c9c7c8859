/*
 * Drives the Fullbright feature through a built level and checks two things: switching it on
 * overrides the light map, ambient light, fog, shadows and ambient occlusion, and switching it off
 * puts back the level's own values. Each test builds a level with Level, flips the shared config
 * entries, then steps a frame before asserting. Off returns those entries to the defaults that
 * StartTests expects, so later tests in the shared Plugin collection start from the same state.
 */
using System.Linq;
using HorizonBasedAmbientOcclusion.Universal;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

namespace PEAK_AIO.Tests;

[Collection("Plugin")]
public class FullbrightTests
{
    /// <summary>
    /// Holds the objects one test level is made of, so assertions can compare restored values
    /// against the level's own components.
    /// </summary>
    private sealed class Scene
    {
        public LightVolume volume;
        public DayNightManager day;
        public PostHandler post;
        public UniversalRenderPipelineAsset urp = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
        /// <summary>
        /// Single throws unless the post volume's shared profile holds exactly one HBAO component,
        /// so a duplicated or missing effect fails the test instead of reading the wrong one.
        /// </summary>
        public bool Hbao => post.volume.sharedProfile.components.OfType<HBAO>().Single().active;
    }

    /// <summary>A level as the game lights it: its light volume, day cycle and post-processing.</summary>
    private static Scene Level(float brightness)
    {
        var s = new Scene();
        s.volume = World.Make<LightVolume>("LightVolume");
        s.volume.lightMap = new Texture3D(4, 4, 4, TextureFormat.RGBAHalf, false);
        s.volume.brightness = brightness;
        // The light map is loaded and pushed to the shaders before Fullbright is turned on, so the
        // level's own _LightMap and _Brightness are live and can later be checked as restored.
        s.volume.LoadLightMapData();
        s.volume.SetShaderVars();
        s.day = World.Make<DayNightManager>("DayNight");
        s.day.sun = World.Make<Light>("Sun");
        s.day.moon = World.Make<Light>("Moon");
        s.day.currentProfile = ScriptableObject.CreateInstance<DayNightProfile>();
        s.day.BlendProfiles(s.day.currentProfile);
        s.post = World.Make<PostHandler>("Post");
        GraphicsSettings.currentRenderPipeline = s.urp;
        // These fog globals are given non-zero values so that the expected 0 while on and 0.4 and
        // 250 after Off can only pass if the plugin really overwrote and then restored them.
        Shader.SetGlobalFloat("HeightFogAmount", 0.4f);
        Shader.SetGlobalFloat("FogHeight", 250f);
        World.Frames(1);
        return s;
    }

    /// <summary>
    /// Resets every Fullbright entry to its default, not just the on/off switch, because the tests
    /// in this collection share the one plugin and its config.
    /// </summary>
    private static void Off()
    {
        ConfigManager.Fullbright.Value = false;
        Fullbright.Strength.Value = 0.85f;
        Fullbright.NoFog.Value = Fullbright.NoShadows.Value = true;
        World.Frames(1);
    }

    [Fact]
    public void OnOverridesTheLightingAndOffPutsItBack()
    {
        World.Reset();
        var s = Level(0.9f);
        ConfigManager.Fullbright.Value = true;
        World.Frames(1);

        var flat = Assert.IsType<Texture3D>(Shader.GetGlobalTexture("_LightMap"));
        // With Strength at its default 0.85, every texel of the flat replacement map is expected
        // to carry 0.85 in red.
        Assert.All(flat.GetPixels(), p => Assert.Equal(0.85f, p.r, 4));
        // 0.595 is 0.7 × 0.85; NewStrengthBuildsANewTexture expects 1.05 = 0.7 × 1.5, so the
        // expected minimum scales with Strength.
        Assert.Equal(0.595f, Shader.GetGlobalFloat("_AmbienceMin"), 4);
        Assert.Equal(1f, Shader.GetGlobalFloat("_Brightness"));
        Assert.Equal(AmbientMode.Flat, RenderSettings.ambientMode);
        // 0.68 is 0.8 times the 0.85 strength.
        Assert.Equal(0.68f, RenderSettings.ambientLight.g, 4);
        Assert.Equal(0f, Shader.GetGlobalFloat("HeightFogAmount"));
        Assert.False(RenderSettings.fog);
        Assert.Equal(LightShadows.None, s.day.sun.shadows);
        Assert.Equal(1f, s.day.moon.intensity);
        Assert.Equal(0f, s.urp.shadowDistance);
        Assert.False(s.Hbao);

        Off();
        // Assert.Same requires the level's own texture object to be bound again, not a copy with
        // equal pixels.
        Assert.Same(s.volume.lightMap, Shader.GetGlobalTexture("_LightMap"));
        Assert.Equal(0.9f, Shader.GetGlobalFloat("_Brightness"));
        Assert.Equal(AmbientMode.Trilight, RenderSettings.ambientMode);
        Assert.Equal(s.day.currentProfile.ambient.g, RenderSettings.ambientLight.g);
        Assert.True(RenderSettings.fog);
        Assert.Equal(0.4f, Shader.GetGlobalFloat("HeightFogAmount"));
        Assert.Equal(250f, Shader.GetGlobalFloat("FogHeight"));
        Assert.Equal(LightShadows.Soft, s.day.sun.shadows);
        // The test never sets the URP asset's shadow distance, so 50 is the asset's own value
        // coming back after fullbright had set it to 0.
        Assert.Equal(50f, s.urp.shadowDistance);
        Assert.True(s.Hbao);
    }

    [Fact]
    public void OffAfterASceneChangeRestoresFromTheNewLevel()
    {
        World.Reset();
        Level(0.9f);
        ConfigManager.Fullbright.Value = true;
        World.Frames(1);

        SceneManager.LoadScene("Next");
        // A second level is built after the load with different brightness, so restoring the
        // values captured from the first level would fail the checks below.
        var next = Level(1.3f);
        // The ambient is changed after the level is built but before Off, so the restored 0.2
        // shows the restore reads the current profile at switch-off time.
        next.day.currentProfile.ambient = new Color(0.1f, 0.2f, 0.3f);
        World.Frames(1);
        Off();
        Assert.Same(next.volume.lightMap, Shader.GetGlobalTexture("_LightMap"));
        Assert.Equal(1.3f, Shader.GetGlobalFloat("_Brightness"));
        Assert.Equal(0.2f, RenderSettings.ambientLight.g);
        Assert.True(RenderSettings.fog);
    }

    [Fact]
    public void RemoveFogOrShadowsOffWhileOnPutsThemBackAtOnce()
    {
        World.Reset();
        var s = Level(1f);
        ConfigManager.Fullbright.Value = true;
        World.Frames(1);

        // Clearing NoFog while fullbright stays on must bring the fog values back within one
        // frame, while shadows stay off (distance 0) until NoShadows is cleared too.
        Fullbright.NoFog.Value = false;
        World.Frames(1);
        Assert.Equal(0.4f, Shader.GetGlobalFloat("HeightFogAmount"));
        Assert.Equal(250f, Shader.GetGlobalFloat("FogHeight"));
        Assert.True(RenderSettings.fog);
        Assert.Equal(0f, s.urp.shadowDistance);

        Fullbright.NoShadows.Value = false;
        World.Frames(1);
        Assert.Equal(50f, s.urp.shadowDistance);
        Assert.True(s.Hbao);
        // Off runs last to return the shared config to its defaults for the next test.
        Off();
    }

    [Fact]
    public void NewStrengthBuildsANewTexture()
    {
        World.Reset();
        Level(1f);
        ConfigManager.Fullbright.Value = true;
        World.Frames(1);
        var first = Shader.GetGlobalTexture("_LightMap");

        Fullbright.Strength.Value = 1.5f;
        World.Frames(1);
        var second = (Texture3D)Shader.GetGlobalTexture("_LightMap");
        // Unity's overloaded == reports a destroyed object as null, so this passes only if the old
        // texture was destroyed when the strength changed, not left alive.
        Assert.True(first == null);
        Assert.Equal(1.5f, second.GetPixels()[0].g);
        Assert.Equal(1.05f, Shader.GetGlobalFloat("_AmbienceMin"), 4);
        Off();
    }
}
