// Stand-in for the Unity engine API (rendering assets): textures, render textures, sprites, fonts, shaders, materials
// and property blocks. They keep the data they are given and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, RGBAHalf = 17, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, R8 = 16, RHalf = 15, RFloat = 14, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public virtual bool isReadable => true;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; format = textureFormat; this.mipChain = mipChain;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(1f, 1f, 1f, 1f);
        }
        public TextureFormat format { get; private set; }
        readonly bool mipChain;
        public int mipmapCount => mipChain ? 1 + (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(width, height)))) : 1;
        static Texture2D white;
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "UnityWhite" };
        internal override Object CloneObject() { var t = (Texture2D)base.CloneObject(); t.pixels = (Color[])pixels.Clone(); return t; }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        /// <summary>Raw pixel bytes in the texture's format (Alpha8/R8: one byte; RGBA32: four).</summary>
        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            var bytes = System.Runtime.InteropServices.MemoryMarshal.AsBytes(data.AsSpan()).Slice(sourceDataStartIndex * System.Runtime.InteropServices.Marshal.SizeOf<T>());
            if (mipLevel != 0) return;
            for (int i = 0; i < pixels.Length; i++)
            {
                if (format == TextureFormat.Alpha8 && i < bytes.Length) pixels[i] = new Color(1f, 1f, 1f, bytes[i] / 255f);
                else if (format == TextureFormat.R8 && i < bytes.Length) pixels[i] = new Color(bytes[i] / 255f, 0f, 0f, 1f);
                else if (format == TextureFormat.RGBA32 && i * 4 + 3 < bytes.Length) pixels[i] = new Color32(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]);
            }
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
        /// <summary>Reads the size from a PNG/JPEG header; the picture itself is not decoded (pixels stay blank white).</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored in this stub; in Unity, passing true makes the texture
        /// non-readable after loading.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            int w = 0, h = 0;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    int marker = data[i + 1], len = data[i + 2] << 8 | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) { h = data[i + 5] << 8 | data[i + 6]; w = data[i + 7] << 8 | data[i + 8]; break; }
                    i += 2 + len;
                }
            }
            if (w <= 0 || h <= 0) return false;
            Reinitialize(w, h);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            return true;
        }
        /// <summary>Nothing is rendered: the area read is blank (transparent black).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        { this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; }
        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { useMipMap = desc.useMipMap; }
        /// <summary>
        /// Each call builds a new texture, unlike Unity, which keeps a pool of temporary render
        /// textures and may hand back one that was released earlier.
        /// </summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc);
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        /// <summary>
        /// readWrite is ignored here; in Unity it chooses whether the texture's contents are
        /// treated as linear or sRGB.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        bool created;
        public bool Create() { created = true; return true; }
        public bool IsCreated() => created;
        public void Release() { created = false; }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, format);
        /// <summary>
        /// Only marks the texture as not created; Unity returns it to the temporary pool for reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>
        /// The bounds are centred at the origin whatever the pivot, unlike Unity, where the centre
        /// is offset by the pivot; for a 100x100 rect at 100 pixels per unit with a bottom-left
        /// pivot, Unity gives a centre of (0.5, 0.5) and this stub gives (0, 0).
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    /// <summary>Glyph metrics of a font (pixels at the requested size; uv in the font's atlas).</summary>
    public struct CharacterInfo
    {
        public int index, size;
        public FontStyle style;
        public int advance, minX, maxX, minY, maxY;
        public Vector2 uvBottomLeft, uvBottomRight, uvTopRight, uvTopLeft;
    }

    /// <summary>
    /// No font file is read: glyphs get plain metrics (advance 0.6 of the size, 0.3 for a space; cap height 0.7,
    /// descent 0.2) and a cell in a 16x16 atlas by character code. Glyphs are there once requested, as in Unity.
    /// </summary>
    public sealed class Font : Object
    {
        readonly HashSet<(char, int, FontStyle)> requested = new HashSet<(char, int, FontStyle)>();
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize { get; set; }
        /// <summary>
        /// Never raised in this stub; Unity raises it when a font's atlas texture has to be
        /// rebuilt.
        /// </summary>
        public static event Action<Font> textureRebuilt;
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            foreach (char c in characters) requested.Add((c, size, style));
        }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = default;
            if (!requested.Contains((ch, size, style))) return false;
            int s = size > 0 ? size : 16;
            int adv = (int)Math.Round(s * (ch == ' ' ? 0.3 : 0.6));
            info = new CharacterInfo { index = ch, size = size, style = style, advance = adv, minX = 0, maxX = ch == ' ' ? 0 : adv, minY = (int)Math.Round(-s * 0.2), maxY = (int)Math.Round(s * 0.7) };
            int cell = ch & 255; float u = (cell % 16) / 16f, v = (cell / 16) / 16f, d = 1f / 16f;
            info.uvBottomLeft = new Vector2(u, v); info.uvBottomRight = new Vector2(u + d, v);
            info.uvTopRight = new Vector2(u + d, v + d); info.uvTopLeft = new Vector2(u, v + d);
            return true;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        internal static readonly HashSet<string> globalKeywords = new HashSet<string>();
        Shader() { }
        /// <summary>Any name gives a blank placeholder shader (nothing is compiled here).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Unity returns null when no shader of that name is in the build, so code that checks
            // Find for null never takes that path here.
            if (!shaders.TryGetValue(name, out var s) || s.destroyed) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public bool isSupported => true;
        /// <summary>
        /// Fixed at 2000 for every shader, unlike Unity, which takes the queue from the shader's
        /// Queue tag.
        /// </summary>
        public int renderQueue => 2000;
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { id = ids[name] = idNames.Count + 1; idNames.Add(name); }
            return id;
        }
        internal static string NameOf(int id) => id > 0 && id <= idNames.Count ? idNames[id - 1] : "";
        public static void SetGlobalFloat(string name, float v) => globals[PropertyToID(name)] = v;
        public static void SetGlobalFloat(int id, float v) => globals[id] = v;
        public static void SetGlobalVector(string name, Vector4 v) => globals[PropertyToID(name)] = v;
        public static void SetGlobalVector(int id, Vector4 v) => globals[id] = v;
        public static void SetGlobalTexture(string name, Texture v) => globals[PropertyToID(name)] = v;
        public static void SetGlobalTexture(int id, Texture v) => globals[id] = v;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static float GetGlobalFloat(int id) => globals.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public static Vector4 GetGlobalVector(string name) => GetGlobalVector(PropertyToID(name));
        public static Vector4 GetGlobalVector(int id) => globals.TryGetValue(id, out var v) && v is Vector4 f ? f : Vector4.zero;
        public static Texture GetGlobalTexture(string name) => GetGlobalTexture(PropertyToID(name));
        public static Texture GetGlobalTexture(int id) => globals.TryGetValue(id, out var v) ? v as Texture : null;
        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);
        public static void EnableKeyword(ref readonly GlobalKeyword keyword) => globalKeywords.Add(keyword.name);
        public static void DisableKeyword(ref readonly GlobalKeyword keyword) => globalKeywords.Remove(keyword.name);
        public static bool IsKeywordEnabled(ref readonly GlobalKeyword keyword) => globalKeywords.Contains(keyword.name);
    }

    /// <summary>Named values of a material or property block, by property id.</summary>
    internal class PropertyStore
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal PropertyStore CopyValues() { var p = new PropertyStore(); foreach (var kv in values) p.values[kv.Key] = kv.Value; return p; }
        internal T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
    }

    public class Material : Object
    {
        internal PropertyStore props = new PropertyStore();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; props = source.props.CopyValues();
            keywords = new HashSet<string>(source.keywords); queue = source.queue;
        }
        internal override Object CloneObject() => new Material(this);
        public Shader shader { get; set; }
        int queue = -1;
        public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>A placeholder shader declares no properties: a property "exists" once something set it.</summary>
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int id) => props.values.ContainsKey(id);

        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public void SetFloat(int id, float v) => props.values[id] = v;
        public void SetInt(string name, int v) => SetFloat(name, v);
        public void SetInt(int id, int v) => SetFloat(id, v);
        public void SetColor(string name, Color v) => SetColor(Shader.PropertyToID(name), v);
        public void SetColor(int id, Color v) => props.values[id] = (Vector4)v;
        public void SetVector(string name, Vector4 v) => SetVector(Shader.PropertyToID(name), v);
        public void SetVector(int id, Vector4 v) => props.values[id] = v;
        public void SetTexture(string name, Texture v) => SetTexture(Shader.PropertyToID(name), v);
        public void SetTexture(int id, Texture v) => props.values[id] = v;
        public void SetMatrix(string name, Matrix4x4 v) => props.values[Shader.PropertyToID(name)] = v;
        public void SetMatrix(int id, Matrix4x4 v) => props.values[id] = v;
        public void SetFloatArray(string name, float[] v) => props.values[Shader.PropertyToID(name)] = (float[])v.Clone();
        public void SetFloatArray(int id, float[] v) => props.values[id] = (float[])v.Clone();
        public void SetVectorArray(string name, Vector4[] v) => props.values[Shader.PropertyToID(name)] = (Vector4[])v.Clone();
        public void SetVectorArray(int id, Vector4[] v) => props.values[id] = (Vector4[])v.Clone();
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => props.Get(id, 0f);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int id) => (int)GetFloat(id);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.Get(id, (Vector4)Color.white);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => props.Get(id, Vector4.zero);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => props.Get<Texture>(id, null);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertyStore props = new PropertyStore();
        public void Clear() => props.values.Clear();
        public void SetFloat(string name, float v) => props.values[Shader.PropertyToID(name)] = v;
        public void SetFloat(int id, float v) => props.values[id] = v;
        public void SetInt(string name, int v) => SetFloat(name, v);
        public void SetInt(int id, int v) => SetFloat(id, v);
        public void SetColor(string name, Color v) => props.values[Shader.PropertyToID(name)] = (Vector4)v;
        public void SetColor(int id, Color v) => props.values[id] = (Vector4)v;
        public void SetVector(string name, Vector4 v) => props.values[Shader.PropertyToID(name)] = v;
        public void SetVector(int id, Vector4 v) => props.values[id] = v;
        public void SetTexture(string name, Texture v) => props.values[Shader.PropertyToID(name)] = v;
        public void SetTexture(int id, Texture v) => props.values[id] = v;
        public void SetMatrix(int id, Matrix4x4 v) => props.values[id] = v;
        public void SetFloatArray(int id, float[] v) => props.values[id] = (float[])v.Clone();
        public void SetVectorArray(int id, Vector4[] v) => props.values[id] = (Vector4[])v.Clone();
        public float GetFloat(string name) => props.Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int id) => props.Get(id, 0f);
        public Color GetColor(string name) => props.Get(Shader.PropertyToID(name), (Vector4)Color.white);
        public Color GetColor(int id) => props.Get(id, (Vector4)Color.white);
        public Vector4 GetVector(string name) => props.Get(Shader.PropertyToID(name), Vector4.zero);
        public Vector4 GetVector(int id) => props.Get(id, Vector4.zero);
        public Texture GetTexture(int id) => props.Get<Texture>(id, null);
        public bool HasProperty(int id) => props.values.ContainsKey(id);
    }
}
