// Stand-in for the game's lighting: the day/night cycle, the post-processing handler that switches
// HBAO, and the per-scene light volume that owns the lightmap and the brightness globals.
using HorizonBasedAmbientOcclusion.Universal;
using UnityEngine;
using UnityEngine.Rendering;

public class DayNightProfile : ScriptableObject
{
    public Color ambient = new(0.3f, 0.3f, 0.35f);
    public bool fog = true;
}

public class DayNightManager : MonoBehaviour
{
    public static DayNightManager instance;
    public Light sun, moon;
    public DayNightProfile currentProfile;

    private void Awake() => instance = this;

    public void BlendProfiles(DayNightProfile profile)
    {
        RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientLight = profile.ambient;
        RenderSettings.fog = profile.fog;
    }
}

public class PostHandler : MonoBehaviour
{
    public Volume volume;

    private void Awake()
    {
        volume = gameObject.AddComponent<Volume>();
        volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.sharedProfile.components.Add(ScriptableObject.CreateInstance<HBAO>());
    }

    /// <summary>The game's graphics setting keeps ambient occlusion on.</summary>
    private void LateUpdate()
    {
        if (volume.sharedProfile.TryGet(out HBAO hbao)) hbao.active = true;
    }
}

public class LightVolume : MonoBehaviour
{
    public Texture3D lightMap;
    public float brightness = 1f, ambienceStrength = 1f, ambienceMin = 0.05f, size = 100f;

    public void LoadLightMapData() => Shader.SetGlobalTexture("_LightMap", lightMap);

    public void SetShaderVars()
    {
        Shader.SetGlobalFloat("_Brightness", brightness);
        Shader.SetGlobalFloat("_AmbienceStrength", ambienceStrength);
        Shader.SetGlobalFloat("_AmbienceMin", ambienceMin);
    }

    public void SetSize() => Shader.SetGlobalFloat("_LightVolumeSize", size);
}
