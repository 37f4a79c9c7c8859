// Stand-in for Unity's renderer-facing API (textures, sprites, materials, shader globals, render
// settings, lights, the URP asset and volumes, the HBAO package) and for AssetBundle. Nothing is
// drawn here: each of these only keeps the state that the code sets on it.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, RGBAHalf }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum LightShadows { None, Hard, Soft }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public bool isReadable { get; protected set; } = true;
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;
        /// <summary>
        /// The size, format and mipChain arguments are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }
        public void SetPixels32(Color32[] colors) => pixels = colors;
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => isReadable = !makeNoLongerReadable;
    }

    /// <summary>The stand-in keeps its pixels after Apply so that they can be read back.</summary>
    public class Texture3D : Texture
    {
        private Color[] pixels;
        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) { }
        public void SetPixels(Color[] colors) => pixels = colors;
        public Color[] GetPixels() => pixels;
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => isReadable = !makeNoLongerReadable;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Vector4 border;
        /// <summary>
        /// Only texture and border are kept; rect, pivot, pixelsPerUnit, extrude and meshType are
        /// ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new() { texture = texture, border = border };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new();
        private readonly HashSet<string> keywords = new();
        public Material() { }
        public Material(Material source)
        {
            properties = new(source.properties);
            keywords = new(source.keywords);
        }
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        /// <summary>
        /// True only for a name that SetFloat or SetColor wrote, whereas Unity answers whether the
        /// shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public static class Shader
    {
        private static readonly Dictionary<string, float> floats = new();
        private static readonly Dictionary<string, Texture> textures = new();
        public static void SetGlobalFloat(string name, float value) => floats[name] = value;
        public static float GetGlobalFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public static void SetGlobalTexture(string name, Texture value) => textures[name] = value;
        public static Texture GetGlobalTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
    }

    public static class RenderSettings
    {
        public static Color ambientLight;
        public static Rendering.AmbientMode ambientMode;
        public static bool fog;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public LightShadows shadows = LightShadows.Soft;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    /// <summary>Here a bundle's bytes are one UXML document; LoadAsset gives the tree it describes.</summary>
    public class AssetBundle : Object
    {
        private string document;
        public static AssetBundle LoadFromMemory(byte[] binary) => new() { document = Encoding.UTF8.GetString(binary) };
        /// <summary>
        /// The name is not looked up: any name gives a new tree, where Unity gives null for an
        /// asset the bundle lacks; any T but VisualTreeAsset gives null.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object =>
            typeof(T) == typeof(UIElements.VisualTreeAsset) ? (T)(Object)new UIElements.VisualTreeAsset(document) { name = name } : null;
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Trilight, Flat, Custom }

    public class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get; set; }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new();
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float shadowDistance = 50f;
    }
}

namespace HorizonBasedAmbientOcclusion.Universal
{
    public class HBAO : UnityEngine.Rendering.VolumeComponent { }
}
