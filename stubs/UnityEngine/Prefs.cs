// Part of the stand-in for the Unity engine: PlayerPrefs, Application, SystemInfo, Resources, Debug, Time and Random.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    // Kept in a text file (PlayerPrefs.txt) in the data folder the host sets, rewritten on every change;
    // in memory only while no folder is set.
    public static class PlayerPrefs
    {
        internal static string s_folder;
        static Dictionary<string, object> s_values;

        static string FilePath => s_folder == null ? null : Path.Combine(s_folder, "PlayerPrefs.txt");

        internal static void SetFolder(string folder)
        {
            s_folder = folder;
            s_values = null;
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                if (FilePath != null && File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string key = Unescape(parts[1]), text = Unescape(parts[2]);
                        switch (parts[0])
                        {
                            case "i": s_values[key] = int.Parse(text, CultureInfo.InvariantCulture); break;
                            case "f": s_values[key] = float.Parse(text, CultureInfo.InvariantCulture); break;
                            case "s": s_values[key] = text; break;
                        }
                    }
                }
                return s_values;
            }
        }

        public static void Save()
        {
            if (s_folder == null) return;
            Directory.CreateDirectory(s_folder);
            var lines = Values.Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Escape(p.Key) + "\t"
                + Escape(p.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Every set rewrites the file at once. Unity writes prefs only on Save or when the
            // application quits.
            Save();
        }

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

        /// <summary>
        /// Unity also has SetFloat, GetFloat, HasKey, DeleteKey and DeleteAll, but this stub does
        /// not. A float loaded from the file can only be read back as the default, because GetInt
        /// and GetString do not match its type.
        /// </summary>
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static NetworkReachability s_reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// The host's value, which stays at local-area-network unless changed. Unity asks the
        /// device for it.
        /// </summary>
        public static NetworkReachability internetReachability => s_reachability;
        /// <summary>
        /// A fixed value, whereas Unity gives true while running in the editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// A fixed value. Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0";
    }

    public static class SystemInfo
    {
        internal static string s_deviceId = "0123456789abcdef0123456789abcdef";

        /// <summary>
        /// A fixed string that only the host can replace. Unity gives an identifier belonging to
        /// the device.
        /// </summary>
        public static string deviceUniqueIdentifier => s_deviceId;
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = new UTF8Encoding(false).GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }


        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString() => text;
    }

    // Assets the host registered under a path, else text files shipped under a Resources folder beside the game.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, TextAsset> s_texts = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".yml", ".fnt" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_registered.TryGetValue(path, out Object asset) && !Object.IsNull(asset))
            {
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
                // Asking for a component type gives that component of the prefab's root, as in Unity.
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return LoadText(path);
            return null;
        }

        static TextAsset LoadText(string path)
        {
            if (s_texts.TryGetValue(path, out TextAsset cached)) return cached;
            string file = FindFile(path);
            if (file == null) return null;
            var asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            s_texts[path] = asset;
            return asset;
        }

        // Resources/<path>.<text extension>, the path compared without regard to case, as Unity does.
        static string FindFile(string path)
        {
            foreach (string root in Roots())
            {
                string folder = Path.Combine(root, "Resources");
                if (!Directory.Exists(folder)) continue;
                foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    if (!s_textExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())) continue;
                    string relative = file.Substring(folder.Length + 1);
                    relative = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length).Replace('\\', '/');
                    if (string.Equals(relative, path, StringComparison.OrdinalIgnoreCase)) return file;
                }
            }
            return null;
        }

        static IEnumerable<string> Roots()
        {
            var game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp");
            if (game != null && !string.IsNullOrEmpty(game.Location)) yield return Path.GetDirectoryName(game.Location);
            yield return AppDomain.CurrentDomain.BaseDirectory;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    // Written to standard output (unless EngineHost.PrintLog is off) and raised as Debug.Logged.
    public static class Debug
    {
        public static event Action<LogType, string> Logged;

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Logged?.Invoke(type, text);
            if (!EngineHost.PrintLog) return;
            switch (type)
            {
                case LogType.Warning: Console.WriteLine("Warning: " + text); break;
                case LogType.Error: Console.WriteLine("Error: " + text); break;
                case LogType.Exception: Console.WriteLine("Exception: " + text); break;
                default: Console.WriteLine(text); break;
            }
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        /// <summary>
        /// The context argument is ignored here. In Unity it ties the message to that object in the
        /// editor console.
        /// </summary>
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
    }

    // The clock of the player loop: it advances only when the host runs a frame.
    public static class Time
    {
        internal static double s_time;

        public static float time => (float)s_time;
        // The frames' clock since the program started; not reset with the scene.
        public static float realtimeSinceStartup { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float step)
        {
            frameCount++;
            realtimeSinceStartup += step;
            deltaTime = step * timeScale;
            s_time += deltaTime;
        }

        internal static void Reset()
        {
            s_time = 0;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    // Xorshift128, seeded by InitState (at start-up from the clock, as Unity seeds it).
    public static class Random
    {
        static uint s_x, s_y, s_z, s_w;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            unchecked
            {
                s_x = (uint)seed;
                s_y = s_x * 1812433253u + 1u;
                s_z = s_y * 1812433253u + 1u;
                s_w = s_z * 1812433253u + 1u;
            }
        }

        static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y;
            s_y = s_z;
            s_z = s_w;
            return s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
        }

        // Between 0 and 1, both included.
        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // The upper end excluded.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
