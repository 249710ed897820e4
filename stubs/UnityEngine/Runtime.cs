// Plain stand-in of the engine's runtime services: time, application, logging, screen, quality
// and render settings, player preferences, JSON serialization and resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = new Stopwatch();
        static double skew, lastFrame;
        static float scaledDelta, unscaledDelta, scale = 1;
        internal static bool inFixed;
        public static float timeScale { get => scale; set => scale = Mathf.Max(0, value); }
        public static float fixedDeltaTime { get; set; } = .02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3;
        public static float deltaTime => inFixed ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float unscaledTime => (float)lastFrame;
        public static float realtimeSinceStartup => (float)(clock.Elapsed.TotalSeconds + skew);
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds + skew;
        public static int frameCount { get; private set; }
        internal static void Reset() { clock.Restart(); skew = lastFrame = 0; scaledDelta = unscaledDelta = 0; scale = 1; fixedDeltaTime = .02f; frameCount = 0; inFixed = false; }
        internal static void BeginFrame(float delta)
        {
            if (!clock.IsRunning) clock.Start();
            double now = realtimeSinceStartupAsDouble;
            // Unlike Unity, where realtimeSinceStartup follows the wall clock, a frame shorter
            // than the requested delta pushes the skew forward here, so the reported real time can
            // run ahead of the actual clock.
            if (delta >= 0 && now < lastFrame + delta) { skew += lastFrame + delta - now; now = lastFrame + delta; }
            unscaledDelta = (float)(now - lastFrame); lastFrame = now;
            scaledDelta = Mathf.Min(unscaledDelta, maximumDeltaTime) * scale;
            frameCount++;
        }
    }

    public enum RuntimePlatform { LinuxPlayer = 13 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static bool quitRequested;
        internal static int exitCode;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// This stub always reports a non-mobile Linux player and a fixed version string, whereas
        /// Unity reports the platform and engine version it actually runs on.
        /// </summary>
        public static bool isMobilePlatform => false;
        public static bool isFocused { get; internal set; } = true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string unityVersion => "stand-in";
        /// <summary>
        /// Unity ends the player here; this stub only records the request and exit code in fields.
        /// </summary>
        public static void Quit(int code) { quitRequested = true; exitCode = code; }
        internal static void Reset() { quitRequested = false; exitCode = 0; targetFrameRate = -1; runInBackground = false; isFocused = true; logMessageReceived = null; }
        internal static void Log(string message, string stack, LogType type)
        {
            Console.Out.WriteLine(type == LogType.Log ? message : type + ": " + message + (type == LogType.Exception && stack != "" ? "\n" + stack : ""));
            Console.Out.Flush();
            logMessageReceived?.Invoke(message, stack, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Warning);
        public static void LogException(Exception e) => Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height have no setters and report the real window size; here
        /// they are plain settable values.
        /// </summary>
        public static int width { get; set; } = 1600;
        public static int height { get; set; } = 900;
        public static Rect safeArea => new Rect(0, 0, width, height);
        internal static void Reset() { width = 1600; height = 900; }
    }

    public enum ShadowQuality { Disable, All = 2 }
    public enum ShadowResolution { Medium = 1, High }
    /// <summary>
    /// These settings only store values in this stub; in Unity they change rendering and frame
    /// pacing.
    /// </summary>
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float shadowDistance { get; set; } = 40;
        public static int shadowCascades { get; set; }
        public static float lodBias { get; set; } = 1;
        public static int globalTextureMipmapLimit { get; set; }
    }
    /// <summary>
    /// These values only store what is set; unlike Unity, nothing here alters lighting or fog.
    /// </summary>
    public static class RenderSettings
    {
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static bool fog { get; set; }
    }
    /// <summary>
    /// Unity combines the static meshes under root into batches; this body is empty and changes
    /// nothing.
    /// </summary>
    public static class StaticBatchingUtility { public static void Combine(GameObject root) { } }
    /// <summary>
    /// Unity reads and writes the system clipboard through this property; here it is an in-memory
    /// string.
    /// </summary>
    public static class GUIUtility { public static string systemCopyBuffer { get; set; } = ""; }

    /// <summary>
    /// Kept in prefs.json in a folder that SNOWBALL_PREFS_DIR can point elsewhere (tests use a
    /// temporary folder).
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        internal static string Folder => Environment.GetEnvironmentVariable("SNOWBALL_PREFS_DIR") is string dir && dir != ""
            ? dir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SnowballSquad");
        static string FilePath => Path.Combine(Folder, "prefs.json");
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                try { values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null; } catch (Exception) { values = null; }
                return values ??= new Dictionary<string, JsonElement>();
            }
        }
        internal static void Reload() => values = null;
        static void Set(string key, object value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int fallback = 0) => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : fallback;
        public static float GetFloat(string key, float fallback = 0) => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : fallback;
        public static string GetString(string key, string fallback = "") => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : fallback;
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void Save()
        {
            Directory.CreateDirectory(Folder);
            string temp = FilePath + "." + Environment.ProcessId + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(Values));
            File.Move(temp, FilePath, true);
        }
    }

    /// <summary>Public fields of [Serializable] types; missing arrays read as empty, null strings write as "".</summary>
    public static class JsonUtility
    {
        public static string ToJson(object value, bool prettyPrint = false) =>
            value == null ? "" : Write(value, value.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var target = Activator.CreateInstance(type, true);
            Fill(target, JsonNode.Parse(json) as JsonObject ?? throw new ArgumentException("JSON parse error: expected an object"));
            return target;
        }
        static IEnumerable<FieldInfo> Fields(Type type) => type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)));
        static bool Serializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && t != typeof(string) && !t.IsEnum;
        static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static JsonNode Write(object value, Type type)
        {
            if (type == typeof(string)) return JsonValue.Create((string)value ?? "");
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
            if (type == typeof(bool)) return JsonValue.Create((bool)value);
            if (type == typeof(float)) return JsonValue.Create((float)value);
            if (type == typeof(double)) return JsonValue.Create((double)value);
            if (type.IsPrimitive) return JsonValue.Create(Convert.ToInt64(value));
            if (Element(type) is Type element)
            {
                var array = new JsonArray();
                if (value is IEnumerable items) foreach (var item in items) array.Add(Write(item, element));
                return array;
            }
            var node = new JsonObject();
            value ??= Activator.CreateInstance(type, true);
            foreach (var f in Fields(type))
                if (f.FieldType == typeof(string) || f.FieldType.IsPrimitive || f.FieldType.IsEnum || Element(f.FieldType) != null || Serializable(f.FieldType) || f.FieldType.IsValueType && f.FieldType.Namespace == "UnityEngine")
                    node[f.Name] = Write(f.GetValue(value), f.FieldType);
            return node;
        }
        static object Read(JsonNode node, Type type)
        {
            if (type == typeof(string)) return node == null ? "" : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (type == typeof(bool)) return node != null && node.GetValueKind() == JsonValueKind.True;
            if (type.IsEnum) return Enum.ToObject(type, node == null ? 0 : node.GetValue<long>());
            if (type.IsPrimitive) return node == null || node.GetValueKind() != JsonValueKind.Number ? Activator.CreateInstance(type) : Convert.ChangeType(node.GetValue<double>(), type);
            if (Element(type) is Type element)
            {
                var items = (node as JsonArray)?.Select(n => Read(n, element)).ToList() ?? new List<object>();
                if (type.IsArray) { var array = Array.CreateInstance(element, items.Count); for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i); return array; }
                var list = (IList)Activator.CreateInstance(type); foreach (var item in items) list.Add(item); return list;
            }
            var target = Activator.CreateInstance(type, true);
            if (node is JsonObject obj) Fill(target, obj);
            return target;
        }
        static void Fill(object target, JsonObject node)
        {
            foreach (var f in Fields(target.GetType()))
            {
                bool present = node.TryGetPropertyValue(f.Name, out var value);
                if (present || Element(f.FieldType) != null || f.FieldType == typeof(string) && f.GetValue(target) == null)
                    f.SetValue(target, Read(present ? value : null, f.FieldType));
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Font> builtin = new Dictionary<string, Font>();
        /// <summary>Loaders by file extension, tried in turn for files under Resources/ beside the program.</summary>
        internal static readonly Dictionary<string, Func<string, Type, Object>> Loaders = Assets.Loaders();
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out var cached) && cached) return cached;
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (var loader in Loaders)
            {
                string file = Path.Combine(folder, path + loader.Key);
                if (!File.Exists(file)) continue;
                Engine.LoadingAsset = true;
                try { var asset = loader.Value(file, type); if (asset != null && type.IsInstanceOfType(asset)) { asset.name = Path.GetFileName(path); return cache[key] = asset; } }
                finally { Engine.LoadingAsset = false; }
            }
            return null;
        }
        /// <summary>
        /// Unlike Unity, any path gives a new font that is cached by path and carries only a name,
        /// and every other type gives null.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Font)) return null;
            if (!builtin.TryGetValue(path, out var font)) builtin[path] = font = new Font { name = path };
            return font as T;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Unity's Scene carries members such as its name and build index; this struct has none.
    /// </summary>
    public struct Scene { } // the game only names the namespace
}
