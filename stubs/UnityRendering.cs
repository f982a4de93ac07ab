// Stand-in for the Unity engine's rendering and sound: nothing is drawn or heard; each component
// keeps what is set on it so the game (and the host) can read it back. AudioSource plays for the
// clip's length of game time. Written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rendering and audio types only store what is set on them; Renderer makes its own material
    /// copies on the first read of materials, and AudioSource counts a clip as playing for its
    /// length of game time.
    /// </summary>
    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Texture : Object
    {
        public FilterMode filterMode;
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture2D : Texture
    {
        readonly int w, h;
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            w = width; h = height;
            pixels = new Color[width * height];
        }
        public override int width { get { return w; } }
        public override int height { get { return h; } }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            pixels = (Color[])colors.Clone();
        }
        /// <summary>
        /// Coordinates index the array directly, so out-of-range ones throw or read another row,
        /// unlike Unity, which clamps or repeats them by wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * w + x]; }
        public void ClearRequestedMipmapLevel() { }
        public void Apply(bool updateMipmaps) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public Texture mainTexture;

        public Material() { SetColor("_Color", Color.white); }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.offsets) offsets[p.Key] = p.Value;
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string property, Color value) { colors[property] = value; }
        public Color GetColor(string property) { return colors.TryGetValue(property, out var c) ? c : Color.clear; }
        public void SetTextureOffset(string property, Vector2 offset) { offsets[property] = offset; }
        public Vector2 GetTextureOffset(string property) { return offsets.TryGetValue(property, out var o) ? o : Vector2.zero; }
    }

    public class Renderer : Component
    {
        bool _enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool[] owned = new bool[0];

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        /// <summary>The renderer's own copies of its materials, made on first read as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                if (owned == null || owned.Length != sharedMaterials.Length) owned = new bool[sharedMaterials.Length];
                for (int i = 0; i < sharedMaterials.Length; i++)
                    if (!owned[i] && sharedMaterials[i] != null)
                    {
                        sharedMaterials[i] = new Material(sharedMaterials[i]) { name = sharedMaterials[i].name + " (Instance)" };
                        owned[i] = true;
                    }
                return sharedMaterials;
            }
            set { sharedMaterials = value; owned = new bool[value.Length]; }
        }
        public Material material
        {
            get { return sharedMaterials.Length > 0 ? materials[0] : null; }
            set { sharedMaterial = value; owned = new bool[sharedMaterials.Length]; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;
    }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float shadowStrength = 1f;
        public LightShadows shadows = LightShadows.None;
        public Rendering.LightShadowResolution shadowResolution = Rendering.LightShadowResolution.FromQualitySettings;
    }

    public static class RenderSettings
    {
        public static Color ambientLight, fogColor;
        public static float fogDensity = 0.01f;
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight, fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public int lodCount { get { return lods.Length; } }
        public void SetLODs(LOD[] value) { lods = (LOD[])value.Clone(); }
        public LOD[] GetLODs() { return (LOD[])lods.Clone(); }
        public void RecalculateBounds() { }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Nothing to combine: nothing is drawn.</summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public float speed = 1f;
        public string currentState = "";
        public float normalizedTime;
        /// <summary>
        /// The state and time are only stored here: normalizedTime never advances and speed is
        /// never read, unlike Unity, which plays the state.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName;
            this.normalizedTime = normalizedTime;
        }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var v) ? v : 0f; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        [NonSerialized] float playingUntil = -1f;
        /// <summary>Every clip played, Play or PlayOneShot, for the host to read.</summary>
        [NonSerialized] public List<AudioClip> played = new List<AudioClip>();

        public bool isPlaying { get { return enabled && gameObject.activeInHierarchy && Time.time < playingUntil; } }
        public void Play()
        {
            if (!enabled || !gameObject.activeInHierarchy || clip == null) return;
            played.Add(clip);
            playingUntil = Time.time + clip.length;
        }
        public void PlayOneShot(AudioClip oneShot)
        {
            if (!enabled || !gameObject.activeInHierarchy || oneShot == null) return;
            played.Add(oneShot);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
}
