// Stand-in for the Unity engine's graphics classes: meshes (with normals and bounds computed from
// their data), materials and shaders (property names only), textures holding pixels, sprites,
// renderers, lights and particle systems. Nothing is drawn or simulated: they hold what is set.
// ImageConversion.LoadImage decodes PNG and JPG with the StbImageSharp package.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1;
        public float weight0, weight1;
    }

    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];
        BoneWeight[] _boneWeights = new BoneWeight[0];
        Matrix4x4[] _bindposes = new Matrix4x4[0];
        public IndexFormat indexFormat;
        public Bounds bounds;

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        /// <summary>
        /// Write-only in this stub; Unity's Mesh.uv also has a getter.
        /// </summary>
        public Vector2[] uv { set { _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])_boneWeights.Clone(); } set { _boneWeights = (BoneWeight[])value.Clone(); } }
        public Matrix4x4[] bindposes { get { return (Matrix4x4[])_bindposes.Clone(); } set { _bindposes = (Matrix4x4[])value.Clone(); } }
        public int vertexCount => _vertices.Length;

        /// <summary>
        /// This stub has no getter, unlike Unity's Mesh.triangles, which can also be read back.
        /// </summary>
        public int[] triangles
        {
            set
            {
                if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= _vertices.Length))
                    throw new ArgumentException("Mesh.triangles: the index count is not a multiple of 3 or an index is out of bounds");
                if (indexFormat == IndexFormat.UInt16 && _vertices.Length > 65535)
                    throw new ArgumentException("Mesh.triangles: more than 65535 vertices need the 32-bit index format");
                _triangles = (int[])value.Clone();
            }
        }

        public void Clear()
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0];
            _triangles = new int[0]; _boneWeights = new BoneWeight[0];
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 f = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        /// <summary>
        /// An empty body in this stub: Unity computes tangents from the mesh's normals and UVs,
        /// while here nothing changes.
        /// </summary>
        public void RecalculateTangents() { }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = _vertices[0], hi = _vertices[0];
            foreach (Vector3 v in _vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public class Shader : Object
    {
        internal readonly HashSet<string> Properties;
        Shader(string name, params string[] properties) { this.name = name; Properties = new HashSet<string>(properties); }

        // The shaders this stand-in knows, with the property names each one has.
        static readonly Shader[] Known =
        {
            new Shader("Standard", "_MainTex", "_Color", "_BumpMap", "_MetallicGlossMap", "_Metallic", "_Glossiness", "_EmissionMap", "_EmissionColor"),
            new Shader("Legacy Shaders/Particles/Additive", "_MainTex", "_TintColor"),
            new Shader("Sprites/Default", "_MainTex", "_Color"),
        };

        /// <summary>
        /// Finds only the three names listed above and gives null for any other, unlike Unity,
        /// which finds any shader included in the build.
        /// </summary>
        public static Shader Find(string name) => Known.FirstOrDefault(s => s.name == name);
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _textures = new Dictionary<string, Texture>(source._textures);
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _keywords = new HashSet<string>(source._keywords);
        }

        public bool HasProperty(string property) => shader != null && shader.Properties.Contains(property);
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetTexture(string property, Texture value) { _textures[property] = value; }
        public Texture GetTexture(string property) => _textures.TryGetValue(property, out Texture t) ? t : null;
        public void SetFloat(string property, float value) { _floats[property] = value; }
        public void SetColor(string property, Color value) { _colors[property] = value; }
        public Color GetColor(string property) => _colors.TryGetValue(property, out Color c) ? c : Color.clear;
        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
    }

    public sealed class Texture2D : Texture
    {
        Color[] _pixels;
        readonly bool _mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _mipChain = mipChain;
            Reinitialize(width, height);
        }

        internal void Reinitialize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; }

        // Accepts exactly the byte count of the base level, or of the whole mip chain when it has one.
        public void LoadRawTextureData(byte[] data)
        {
            const int bpp = 4;
            int size = width * height * bpp, chain = size;
            for (int w = width, h = height; _mipChain && (w > 1 || h > 1);)
            {
                w = Math.Max(1, w / 2); h = Math.Max(1, h / 2);
                chain += w * h * bpp;
            }
            if (data.Length != size && data.Length != chain)
                throw new UnityException("LoadRawTextureData: " + data.Length + " bytes fit neither the texture's base level nor its mip chain");
            // Only the base level is read: the bytes of the smaller levels pass the size check but
            // are ignored, where Unity loads them into the texture's mipmaps.
            for (int i = 0; i < width * height; i++)
            {
                int o = i * bpp;
                _pixels[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f);
            }
        }

        public void SetPixel(int x, int y, Color c) { _pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels: the array size does not match the texture");
            _pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// An empty body in this stub, so both arguments are ignored: Unity uploads the pixels to
        /// the GPU, rebuilds the mipmaps when asked and, with makeNoLongerReadable, drops the CPU
        /// copy of the pixels.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// An empty body here: Unity compresses the texture and changes its format.
        /// </summary>
        public void Compress(bool highQuality) { }
    }

    public static class ImageConversion
    {
        // Decodes a PNG or JPG into the texture, which takes the image's size; false for other bytes.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            StbImageSharp.ImageResult img;
            // StbImageSharp also decodes formats such as BMP, TGA and GIF, which this stub
            // accepts, unlike Unity, which loads only PNG and JPG. Unity's LoadImage is also an
            // extension method on Texture2D, where this one is a plain static method.
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            tex.Reinitialize(img.Width, img.Height);
            // The image's first row is its top; the texture's first row is its bottom.
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int o = ((img.Height - 1 - y) * img.Width + x) * 4;
                    tex.SetPixel(x, y, new Color(img.Data[o] / 255f, img.Data[o + 1] / 255f, img.Data[o + 2] / 255f, img.Data[o + 3] / 255f));
                }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// All three arguments are ignored, so the sprite returned holds no texture, rect or pivot,
        /// unlike Unity's, which does.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])value.Clone(); } }
        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
    }

    public enum LightType { Point }
    public enum LightShadows { None }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f;
        public float intensity = 1f;
        public LightShadows shadows;
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>Linear between the keys, held flat past either end.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            // Unity interpolates each span as a cubic curve shaped by the keys' tangents, so
            // between keys its values can differ from the straight line used here.
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { World }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemShapeType { Sphere }
    public enum ParticleSystemRenderMode { Stretch }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0f; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // The modules are references into the system, so a change through a copy stays on it.
        public sealed class MainModule
        {
            public float duration = 5f, gravityModifier;
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
            public Color startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
        }

        public sealed class EmissionModule { public MinMaxCurve rateOverTime = 10f; }
        public sealed class ShapeModule { public bool enabled = true; public ParticleSystemShapeType shapeType; public float radius = 1f; }
        public sealed class ColorOverLifetimeModule { public bool enabled; public Gradient color; }
        public sealed class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size = 1f; }

        public MainModule main { get; private set; } = new MainModule();
        public EmissionModule emission { get; private set; } = new EmissionModule();
        public ShapeModule shape { get; private set; } = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; private set; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; private set; } = new SizeOverLifetimeModule();
        internal override void Added()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
        }

        /// <summary>
        /// Play and Stop have empty bodies in this stub, unlike Unity, where they start and stop
        /// emitting and simulating particles.
        /// </summary>
        public void Play() { }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public float velocityScale, lengthScale = 2f;
    }
}
