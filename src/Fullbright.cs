using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace PEAK_AIO;

/// <summary>
/// Fullbright overrides the lighting per frame:
///   - swaps the global lightmap for a flat 3D texture tinted by Strength,
///   - raises the brightness globals every renderer reads,
///   - pushes the scene ambient up,
///   - lifts the sun/moon, and optionally clears fog and shadows,
/// then puts the original values back when toggled off.
///
/// Applied in LateUpdate so it lands after the game's own Update pass.
/// </summary>
internal sealed class Fullbright : MonoBehaviour
{
    public static ConfigEntry<float> Strength;
    public static ConfigEntry<bool> NoFog;
    public static ConfigEntry<bool> NoShadows;

    private bool _active;
    private bool _fogCleared;
    private float _flatStrength = -1f;
    private Texture3D _flat;

    // captured originals
    private int _capScene = int.MinValue;
    private Texture _capLightMap;
    private float _capBrightness = 1f, _capAmbStrength = 1f, _capAmbMin = 0.05f;
    private Color _capAmbient;
    private AmbientMode _capAmbientMode;
    private bool _capRenderFog;
    private readonly Dictionary<string, float> _capFog = new();

    private float _savedShadowDistance = -1f;
    private readonly Dictionary<Light, LightShadows> _savedLightShadows = new();

    private static readonly string[] FogFloats =
    { "EXTRAFOG", "HeightFogAmount", "BandFogAmount", "_GlobalHazeAmount", "WindFogDensity", "WindFogTextureDensity" };

    public static void Init(ConfigFile cfg)
    {
        Strength = cfg.Bind("Fullbright", "Strength", 0.85f,
            new ConfigDescription("How bright fullbright makes everything.", new AcceptableValueRange<float>(0.3f, 2f)));
        NoFog = cfg.Bind("Fullbright", "RemoveFog", true,
            "Also clear fog, haze and gloom visuals while fullbright is on.");
        NoShadows = cfg.Bind("Fullbright", "RemoveShadows", true,
            "Also turn off all real-time shadows and ambient occlusion while fullbright is on.");
    }

    /// <summary>
    /// A missing config entry counts as off.
    /// </summary>
    public static bool On => ConfigManager.Fullbright is { Value: true };

    /// <summary>
    /// Order matters: while on, Activate runs once before the first Apply. Apply then re-asserts
    /// every frame, and Capture runs only while fully off. One frame's exception is logged at debug
    /// level and the next frame tries again.
    /// </summary>
    private void LateUpdate()
    {
        try
        {
            if (On)
            {
                if (!_active) Activate();
                Apply();
            }
            else if (_active)
            {
                Deactivate();
            }
            else
            {
                Capture();
            }
        }
        catch (Exception e)
        {
            Plugin.Logger?.LogDebug("[Fullbright] " + e.Message);
        }
    }

    /// <summary>Keep the "original" snapshot current while we're off, so loading a
    /// save or crossing a level boundary doesn't leave us restoring stale values.</summary>
    private void Capture()
    {
        // The snapshot is tagged with its scene handle. Activate, Apply and Deactivate use only
        // values taken in the current scene.
        _capScene = (int)SceneManager.GetActiveScene().handle;
        _capLightMap = Shader.GetGlobalTexture("_LightMap");
        _capBrightness = Shader.GetGlobalFloat("_Brightness");
        _capAmbStrength = Shader.GetGlobalFloat("_AmbienceStrength");
        _capAmbMin = Shader.GetGlobalFloat("_AmbienceMin");
        foreach (var f in FogFloats) _capFog[f] = Shader.GetGlobalFloat(f);
        foreach (var f in new[] { "FogEnabled", "_FogSphereSize", "FogHeight" }) _capFog[f] = Shader.GetGlobalFloat(f);
        _capAmbient = RenderSettings.ambientLight;
        _capAmbientMode = RenderSettings.ambientMode;
        _capRenderFog = RenderSettings.fog;
    }

    private void Activate()
    {
        _active = true;
        // Only trust the snapshot from THIS scene.
        if (_capScene != (int)SceneManager.GetActiveScene().handle) Capture();
        Plugin.Logger?.LogInfo("[Fullbright] on");
    }

    private void Apply()
    {
        // Before Init binds Strength, a strength of 1 is used.
        float str = Strength?.Value ?? 1f;

        // ---- lightmap: flat colour --------------------------------------------------
        // Recreated when strength changes so the slider actually takes effect.
        if (_flat == null || !Mathf.Approximately(_flatStrength, str))
        {
            // The texture is HideAndDontSave, so each replaced texture is destroyed here rather
            // than left for unloading.
            if (_flat != null) UnityEngine.Object.Destroy(_flat);
            _flat = new Texture3D(2, 2, 2, TextureFormat.RGBAHalf, false)
            {
                name = "PEAKAIO_Fullbright",
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
            var px = new Color[8];
            // All eight texels are identical, so every lookup returns the same colour. For
            // example, Strength 0.85 gives (0.85, 0.85, 0.85, 1). RGBAHalf keeps values above 1,
            // up to the slider's 2.
            for (int i = 0; i < 8; i++) px[i] = new Color(str, str, str, 1f);
            _flat.SetPixels(px);
            // Once the CPU copy is dropped the pixels can't be rewritten, so a new Strength builds
            // a new texture.
            _flat.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            _flatStrength = str;
        }
        Shader.SetGlobalTexture("_LightMap", _flat);

        // ---- brightness globals the materials clamp lighting with -------------------
        Shader.SetGlobalFloat("_Brightness", Mathf.Max(_capBrightness, 1f));
        // Max never lowers a captured value and lifts anything under 1 to 1: a captured 0.6
        // becomes 1, while 1.4 stays 1.4. _Brightness above follows the same rule.
        Shader.SetGlobalFloat("_AmbienceStrength", Mathf.Max(_capAmbStrength, 1f));
        // keep the floor a touch below the ceiling so moving objects still read as 3D
        Shader.SetGlobalFloat("_AmbienceMin", Mathf.Clamp(0.7f * str, 0.2f, 1.6f));

        // ---- scene ambient -----------------------------------------------------------
        RenderSettings.ambientMode = AmbientMode.Flat;
        // The multiply scales alpha too. At Strength 0.85 this gives about (0.68, 0.68, 0.68,
        // 0.8).
        RenderSettings.ambientLight = new Color(str, str, str, 1f) * 0.8f;

        // ---- directional sun/moon ------------------------------------------------------
        DayNightManager day = DayNightManager.instance;
        // Outside a level with no DayNightManager, the sun and moon step is skipped.
        if (day != null)
        {
            BrightenDirectional(day.sun, str);
            BrightenDirectional(day.moon, str);
            // Guarantee something is casting real light.
            if ((day.sun == null || !day.sun.enabled) && (day.moon == null || !day.moon.enabled) && day.moon != null)
                day.moon.enabled = true;
        }

        // ---- shadows + ambient occlusion off -------------------------------------------
        if (NoShadows is null or { Value: true })
        {
            // shadow distance 0 = surfaces draw unshadowed; HBAO is switched off in
            // Fullbright_PostHandler_Patch.
            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            {
                // A value of -1 means nothing is saved yet. Only the first frame records the
                // distance, so later frames never save the 0 written here.
                if (_savedShadowDistance < 0f) _savedShadowDistance = urp.shadowDistance;
                // This guard stops the pipeline asset being written every frame once it is already
                // 0.
                if (urp.shadowDistance != 0f) urp.shadowDistance = 0f;
            }
        }
        else
        {
            // Turning RemoveShadows off while fullbright stays on puts the shadow distance back
            // straight away.
            RestoreShadowDistance();
        }

        // ---- fog / gloom / wind visuals -------------------------------------------------
        if (NoFog is null or { Value: true })
        {
            foreach (var f in FogFloats) Shader.SetGlobalFloat(f, 0f);
            Shader.SetGlobalFloat("FogEnabled", 0f);
            Shader.SetGlobalFloat("_FogSphereSize", 9999999f);
            Shader.SetGlobalFloat("FogHeight", -100000f);
            Shader.SetGlobalFloat("FogSafeZone", 1f);
            RenderSettings.fog = false;   // kills Unity-side distance fog
            // The flag makes the restore branch below run once, when RemoveFog is switched off,
            // instead of every frame.
            _fogCleared = true;
        }
        else if (_fogCleared)
        {
            _fogCleared = false;
            // The captured fog floats are written back only if they belong to the current scene.
            if (_capScene == (int)SceneManager.GetActiveScene().handle)
                foreach (var kv in _capFog) Shader.SetGlobalFloat(kv.Key, kv.Value);
            RenderSettings.fog = _capRenderFog;
            Shader.SetGlobalFloat("FogSafeZone", 0f);
        }
    }

    private void BrightenDirectional(Light l, float s)
    {
        if (l == null) return;
        // Remembered per light and restored on toggle-off.
        if (NoShadows is null or { Value: true })
        {
            // Only the first-seen value is kept, because from the next frame on the light already
            // reads None.
            if (!_savedLightShadows.ContainsKey(l)) _savedLightShadows[l] = l.shadows;
            l.shadows = LightShadows.None;
        }
        if (!l.enabled) return;   // keep the remove-shadows change even when parked
        // Intensity is never lowered, only raised to at least Strength (0.85 by default).
        l.intensity = Mathf.Max(l.intensity, 1f * s);
        // This runs every frame, so the colour keeps closing on white: 60% of the way after one
        // frame, 84% after two.
        l.color = Color.Lerp(l.color, Color.white, 0.6f);
    }

    private void Deactivate()
    {
        _active = false;
        _fogCleared = false;
        // A scene change since the snapshot makes every captured value unusable.
        bool sameScene = _capScene == (int)SceneManager.GetActiveScene().handle;
        bool restored = false;
        try
        {
            // The game's own restore path: re-applies the per-scene light volume.
            var tLV = AccessTools.TypeByName("LightVolume");
            var lv = tLV != null ? UnityEngine.Object.FindFirstObjectByType(tLV) : null;
            // In the same scene the captured lightmap wins. Otherwise the game's LightVolume
            // reloads its own data, found by type name and skipped if absent.
            if (sameScene && _capLightMap != null)
            {
                Shader.SetGlobalTexture("_LightMap", _capLightMap);
                restored = true;
            }
            else if (lv != null)
            {
                AccessTools.Method(tLV, "LoadLightMapData")?.Invoke(lv, null);
                restored = true;
            }
            // If a LightVolume exists it resets the brightness globals itself. The captured floats
            // are only a same-scene fallback.
            if (lv != null)
                AccessTools.Method(tLV, "SetShaderVars")?.Invoke(lv, null);
            else if (sameScene)
            {
                Shader.SetGlobalFloat("_Brightness", _capBrightness);
                Shader.SetGlobalFloat("_AmbienceStrength", _capAmbStrength);
                Shader.SetGlobalFloat("_AmbienceMin", _capAmbMin);
            }
        }
        catch (Exception e)
        {
            Plugin.Logger?.LogWarning("[Fullbright] light volume restore: " + e.Message);
        }

        // put back what we remembered
        if (!restored && sameScene) Shader.SetGlobalTexture("_LightMap", _capLightMap);

        if (sameScene)
        {
            RenderSettings.ambientLight = _capAmbient;
            RenderSettings.ambientMode = _capAmbientMode;
            RenderSettings.fog = _capRenderFog;
            foreach (var kv in _capFog) Shader.SetGlobalFloat(kv.Key, kv.Value);
        }

        // after a scene change, let the day/night cycle re-apply its current profile
        var day = DayNightManager.instance;
        // In the same scene the snapshot already restored ambient and fog. Only after a scene
        // change is the current profile re-blended.
        if (day != null && day.currentProfile != null && !sameScene)
        {
            try { day.BlendProfiles(day.currentProfile); } catch { }
        }
        Shader.SetGlobalFloat("FogSafeZone", 0f);
        // The null check skips lights destroyed since they were saved.
        foreach (var kv in _savedLightShadows)
            if (kv.Key != null) kv.Key.shadows = kv.Value;
        // Clearing lets the next activation record fresh originals.
        _savedLightShadows.Clear();
        RestoreShadowDistance();
        Plugin.Logger?.LogInfo("[Fullbright] off (lighting restored)");
    }

    private void RestoreShadowDistance()
    {
        if (_savedShadowDistance < 0f) return;
        if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            urp.shadowDistance = _savedShadowDistance;
        _savedShadowDistance = -1f;
    }

    private void OnDestroy()
    {
        // Destroying the component while on still restores the lighting.
        if (_active) Deactivate();
    }
}

[HarmonyPatch(typeof(PostHandler), "LateUpdate")]
internal static class Fullbright_PostHandler_Patch
{
    // Hold the HBAO toggle off while fullbright wants shadows gone.
    private static void Postfix(PostHandler __instance)
    {
        // This runs after PostHandler's own LateUpdate each frame, so the game cannot turn HBAO
        // back on. A null NoShadows entry counts as remove.
        if (!Fullbright.On || Fullbright.NoShadows is { Value: false }) return;
        if (__instance.volume != null && __instance.volume.sharedProfile != null &&
            __instance.volume.sharedProfile.TryGet(out HorizonBasedAmbientOcclusion.Universal.HBAO hbao))
        {
            hbao.active = false;
        }
    }
}
