// Stand-in for the Unity engine API (application services): Application, Screen, Debug, PlayerPrefs (kept in a file),
// JsonUtility, ColorUtility, SystemInfo, QualitySettings, Resources (blank placeholders), ScreenCapture, LayerMask,
// TextAsset and the immediate-mode GUI (which draws nothing).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// The version and product name come from the entry assembly, and the company name is
        /// fixed; Unity reads all three from the player settings.
        /// </summary>
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0";
        public static string productName => Assembly.GetEntryAssembly()?.GetName().Name ?? "Norrerel";
        public static string companyName => "Norrerel";
        /// <summary>The player's data folder: "Data" beside the host's binaries (not created).</summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>A folder under the user's local application data (or temp when the user has no home), created with it on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
                var dir = Path.Combine(root, companyName, productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// Only logs the address, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[Application.OpenURL] " + url);
        public static void Quit() => Quit(0);
        /// <summary>
        /// Only sets the loop's quit flag and stores the exit code; the process carries on until
        /// the loop sees that flag.
        /// </summary>
        public static void Quit(int exitCode) { Loop.quit = true; ExitCode = exitCode; }
        internal static int ExitCode;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1600 by 900 with a fixed 96 dpi, where Unity reports the real
        /// display or window. Only code inside the engine assembly can change the size.
        /// </summary>
        public static int width { get; internal set; } = 1600;
        public static int height { get; internal set; } = 900;
        public static float dpi => 96f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public static class Debug
    {
        /// <summary>
        /// Always true here; in Unity it is true only in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        static readonly object gate = new object();
        /// <summary>
        /// The context object is ignored, where Unity links the message to it. Plain logs go to
        /// standard output, and every other kind goes to standard error with a prefix.
        /// </summary>
        static void Write(LogType type, object message, Object context)
        {
            string text = message?.ToString() ?? "Null";
            lock (gate)
            {
                if (type == LogType.Log) Console.Out.WriteLine(text);
                else Console.Error.WriteLine(type switch { LogType.Warning => "Warning: ", LogType.Exception => "Exception: ", _ => "Error: " } + text);
            }
        }
    }

    /// <summary>Kept as JSON in persistentDataPath/PlayerPrefs.json; written on Save and at quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                try { values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs unreadable: " + e.Message); }
                values ??= new Dictionary<string, JsonElement>();
                AppDomain.CurrentDomain.ProcessExit += (_, _) => Save();
                return values;
            }
        }
        static void Set<T>(string key, T value) { lock (Values) Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (Values) return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (Values) return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (Values) return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue; }
        public static bool HasKey(string key) { lock (Values) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (Values) Values.Remove(key); }
        public static void Save()
        {
            lock (Values)
            {
                try { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true })); }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs not saved: " + e.Message); }
            }
        }
    }

    /// <summary>Public fields only (no properties, no [NonSerialized]), as Unity's serializer.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        // Drops every member that is not a public field. Private fields marked
                        // SerializeField, which Unity's serializer writes, are therefore left out
                        // here.
                        for (int i = info.Properties.Count - 1; i >= 0; i--)
                            if (!(info.Properties[i].AttributeProvider is FieldInfo f) || f.IsNotSerialized || f.IsInitOnly) info.Properties.RemoveAt(i);
                    },
                },
            },
        };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? new JsonSerializerOptions(options) { WriteIndented = true } : options);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonSerializer.Deserialize(json, type, options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, Color> named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = Color.red, ["cyan"] = Color.cyan, ["blue"] = Color.blue, ["darkblue"] = new Color(0, 0, 0.627f), ["lightblue"] = new Color(0.678f, 0.847f, 0.902f),
            ["purple"] = new Color(0.502f, 0, 0.502f), ["yellow"] = new Color(1, 1, 0), ["lime"] = Color.green, ["fuchsia"] = Color.magenta, ["white"] = Color.white,
            ["silver"] = new Color(0.753f, 0.753f, 0.753f), ["grey"] = new Color(0.502f, 0.502f, 0.502f), ["gray"] = new Color(0.502f, 0.502f, 0.502f), ["black"] = Color.black,
            ["orange"] = new Color(1, 0.647f, 0), ["brown"] = new Color(0.647f, 0.165f, 0.165f), ["maroon"] = new Color(0.502f, 0, 0), ["green"] = new Color(0, 0.502f, 0),
            ["olive"] = new Color(0.502f, 0.502f, 0), ["navy"] = new Color(0, 0, 0.502f), ["teal"] = new Color(0, 0.502f, 0.502f), ["aqua"] = Color.cyan, ["magenta"] = Color.magenta,
        };
        /// <summary>#RGB, #RGBA, #RRGGBB, #RRGGBBAA or a colour name.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') { if (!named.TryGetValue(htmlString, out var c)) return false; color = c; return true; }
            var hex = htmlString.Substring(1);
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            switch (hex.Length)
            {
                case 3: color = new Color32((byte)((v >> 8 & 15) * 17), (byte)((v >> 4 & 15) * 17), (byte)((v & 15) * 17), 255); return true;
                case 4: color = new Color32((byte)((v >> 12 & 15) * 17), (byte)((v >> 8 & 15) * 17), (byte)((v >> 4 & 15) * 17), (byte)((v & 15) * 17)); return true;
                case 6: color = new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255); return true;
                case 8: color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v); return true;
                default: return false;
            }
        }
        public static string ToHtmlStringRGB(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}"; }
    }

    public static class SystemInfo
    {
        public static int maxTextureSize => 16384;
        /// <summary>
        /// Reports the Null device and says every render texture format is supported, whatever the
        /// machine has; Unity reports the real graphics device.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class QualitySettings
    {
        static int level = 2;
        /// <summary>
        /// There are three fixed levels, starting at High. A request outside them is clamped, and
        /// applyExpensiveChanges is ignored.
        /// </summary>
        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Math.Clamp(index, 0, names.Length - 1);
        public static RenderPipelineAsset renderPipeline { get; set; }
        public static int antiAliasing { get; set; }
    }

    [Serializable]
    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }

    /// <summary>
    /// No imported assets exist here: shaders, textures, materials and meshes load as blank placeholders under their
    /// names; a TextAsset loads from a file Data/Resources/&lt;path&gt;.(txt|json|bytes|xml|csv) when one exists, else null.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((type, path), out var hit) && hit) return hit;
            var name = Path.GetFileName(path);
            Object made;
            if (type == typeof(Shader)) made = Shader.Find(name);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) made = new Texture2D(4, 4) { name = name };
            else if (type == typeof(Material)) made = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
            else if (type == typeof(Mesh)) made = new Mesh { name = name };
            else if (type == typeof(TextAsset))
            {
                made = null;
                foreach (var ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".yaml" })
                {
                    var file = Path.Combine(Application.dataPath, "Resources", path + ext);
                    if (File.Exists(file)) { made = new TextAsset(File.ReadAllBytes(file)) { name = name }; break; }
                }
            }
            else made = null;
            if (made != null) cache[(type, path)] = made;
            return made;
        }
        public static T GetBuiltinResource<T>(string path) where T : Object
            => typeof(T) == typeof(Font) ? (T)(Object)new Font(Path.GetFileNameWithoutExtension(path)) { material = new Material(Shader.Find("GUI/Text Shader")) } : Load<T>(path);
        /// <summary>
        /// Only forgets the cached copy, so the next Load makes a fresh placeholder; nothing is
        /// freed, as Unity would free it.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var kv in new List<KeyValuePair<(Type, string), Object>>(cache)) if (kv.Value == (object)assetToUnload) cache.Remove(kv.Key);
        }
    }

    /// <summary>Nothing is rendered: the screenshot is what the screen shows as text (EngineHost.ScreenText), written to
    /// the given path with ".txt" added.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        /// <summary>
        /// superSize is ignored, and the text is written at the call. Unity writes an image file
        /// once the frame has rendered.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            var text = EngineHost.ScreenText?.Invoke() ?? "";
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(filename + ".txt", text);
            }
            catch (Exception e) { Debug.LogError("ScreenCapture: " + e.Message); }
        }
    }

    // ---- immediate-mode GUI: layout values are kept, nothing is drawn ----
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public class GUIStyleState { public Color textColor { get; set; } = Color.black; public Texture2D background { get; set; } }
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font; wordWrap = other.wordWrap; richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
    }
    public static class GUI
    {
        public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        /// <summary>
        /// Never reports a click, unlike Unity, where it returns true in the frame the button is
        /// clicked. Code behind such buttons therefore never runs here.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
    }
}
