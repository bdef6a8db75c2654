// Stand-in for the Unity engine: Material, MaterialPropertyBlock, Shader, textures, Sprite, Graphics and GL.
// They keep the values set on them; no shader runs and nothing is drawn or uploaded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9, ARGBFloat = 11 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        // The properties of URP's Lit (and the built-in Standard) shader that Material.HasProperty reports.
        static readonly HashSet<string> s_LitProperties = new HashSet<string>
        {
            "_BaseMap", "_BaseColor", "_MainTex", "_Color", "_Cutoff", "_Smoothness", "_Glossiness", "_Metallic", "_MetallicGlossMap",
            "_SpecularHighlights", "_EnvironmentReflections", "_BumpScale", "_BumpMap", "_OcclusionStrength", "_OcclusionMap",
            "_EmissionColor", "_EmissionMap", "_Surface", "_Blend", "_Cull", "_AlphaClip", "_SrcBlend", "_DstBlend", "_ZWrite",
            "_ReceiveShadows", "_QueueOffset"
        };

        Shader() { }

        /// <summary>No shader source exists here: every name is found, as one shared Shader object per name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_Shaders.TryGetValue(name, out var shader) || shader == null)
                s_Shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!s_PropertyIds.TryGetValue(name, out int id)) s_PropertyIds[name] = id = s_PropertyIds.Count + 1;
            return id;
        }

        internal bool IsUniversal => name.StartsWith("Universal Render Pipeline/", StringComparison.Ordinal);

        /// <summary>
        /// Only a shader named "Standard" or one whose name starts with the Universal Render
        /// Pipeline/ prefix declares anything, and all of them share the one Lit list above. Unity
        /// instead reports each shader's own properties, so any other shader here has only the
        /// properties that were set on the material.
        /// </summary>
        internal bool Declares(string property) =>
            (IsUniversal || name == "Standard") && s_LitProperties.Contains(property);
    }

    public class Material : Object
    {
        Shader m_Shader;
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        Dictionary<string, bool> m_Passes = new Dictionary<string, bool>();
        List<string> m_Keywords = new List<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            m_Name = source.m_Name;
            m_Shader = source.m_Shader;
            m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Matrices = new Dictionary<string, Matrix4x4>(source.m_Matrices);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_TextureOffsets = new Dictionary<string, Vector2>(source.m_TextureOffsets);
            m_TextureScales = new Dictionary<string, Vector2>(source.m_TextureScales);
            m_Tags = new Dictionary<string, string>(source.m_Tags);
            m_Passes = new Dictionary<string, bool>(source.m_Passes);
            m_Keywords = new List<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
            doubleSidedGI = source.doubleSidedGI;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }

        bool Universal => m_Shader != null && m_Shader.IsUniversal;
        string MainColor => Universal ? "_BaseColor" : "_Color";
        string MainTexture => Universal ? "_BaseMap" : "_MainTex";

        public Color color
        {
            get => m_Vectors.TryGetValue(MainColor, out var c) ? (Color)c : Color.white;
            set => m_Vectors[MainColor] = value;
        }

        public Texture mainTexture
        {
            get => GetTexture(MainTexture);
            set => m_Textures[MainTexture] = value;
        }

        /// <summary>
        /// An unset queue reads as 2000 whatever the shader, while Unity returns the shader's own
        /// queue, for example 3000 for a transparent shader.
        /// </summary>
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : 2000; set => m_RenderQueue = value; }

        public bool doubleSidedGI { get; set; }

        public bool enableInstancing { get; set; }

        public string[] shaderKeywords
        {
            get => m_Keywords.ToArray();
            set => m_Keywords = value != null ? new List<string>(value) : new List<string>();
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        public bool HasProperty(string name) =>
            m_Vectors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Matrices.ContainsKey(name) || m_Textures.ContainsKey(name)
            || (m_Shader != null && m_Shader.Declares(name));

        /// <summary>
        /// A float that was never set reads 0 here, whereas Unity returns the shader's default,
        /// such as 0.5 for the smoothness of URP's Lit shader.
        /// </summary>
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : 0f;

        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;

        public void SetColor(string name, Color value) => m_Vectors[name] = value;

        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;

        public void SetFloat(string name, float value) => m_Floats[name] = value;

        public void SetInt(string name, int value) => m_Floats[name] = value;

        public void SetMatrix(string name, Matrix4x4 value) => m_Matrices[name] = value;

        public void SetTexture(string name, Texture value) => m_Textures[name] = value;

        public void SetTextureOffset(string name, Vector2 value) => m_TextureOffsets[name] = value;

        public void SetTextureScale(string name, Vector2 value) => m_TextureScales[name] = value;

        public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;

        public void SetShaderPassEnabled(string passName, bool enabled) => m_Passes[passName] = enabled;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();

        public void Clear() => m_Vectors.Clear();

        public void SetColor(string name, Color value) => m_Vectors[Shader.PropertyToID(name)] = value;

        public void SetColor(int nameID, Color value) => m_Vectors[nameID] = value;

        public void SetVector(string name, Vector4 value) => m_Vectors[Shader.PropertyToID(name)] = value;

        public Color GetColor(string name) => m_Vectors.TryGetValue(Shader.PropertyToID(name), out var v) ? (Color)v : new Color(0f, 0f, 0f, 0f);

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            foreach (var pair in other.m_Vectors) m_Vectors[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        protected Texture() { }

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(width, 1);
            m_Height = Math.Max(height, 1);
            format = textureFormat;
            m_Pixels = new Color[m_Width * m_Height];
        }

        public TextureFormat format { get; }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger/smaller than the texture.");
            m_Pixels = (Color[])colors.Clone();
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(Texel(x0, y0), Texel(x0 + 1, y0), fx);
            Color top = Color.Lerp(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        Color Texel(int x, int y) => m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];

        int Wrap(int i, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp: return Mathf.Clamp(i, 0, size - 1);
                case TextureWrapMode.Mirror:
                case TextureWrapMode.MirrorOnce:
                    int period = ((i % (2 * size)) + 2 * size) % (2 * size);
                    return period < size ? period : 2 * size - 1 - period;
                default: return ((i % size) + size) % size;
            }
        }

        /// <summary>
        /// Does nothing here, where Unity uploads the pixels to the GPU. With makeNoLongerReadable
        /// true Unity also drops the CPU copy, but here the pixels stay readable.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Copies from the active render target, which holds nothing here: the area reads back as clear.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px >= 0 && px < m_Width && py >= 0 && py < m_Height) m_Pixels[py * m_Width + px] = Color.clear;
                }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// Always reports success and allocates nothing, while Unity creates the GPU surface at
        /// this point and can fail.
        /// </summary>
        public bool Create() => true;

        public void Release() { }

        /// <summary>
        /// Each call makes a new texture and ignores readWrite, where Unity hands back pooled
        /// textures that match the request.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) =>
            new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };

        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }

        /// <summary>
        /// Only the texture is kept: rect, pivot and pixelsPerUnit are ignored, so the sprite has
        /// none of the size or pivot data that Unity's sprite holds.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture };
    }

    public static class Graphics
    {
        /// <summary>Nothing is rendered, so there is nothing to copy.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class GL
    {
        /// <summary>OpenGL conventions (the Linux/desktop GL player): the projection is already what the GPU uses.</summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
        /// <summary>Kept for the renders that follow; nothing is drawn, so nothing is culled.</summary>
        public static bool invertCulling { get; set; }
    }
}
