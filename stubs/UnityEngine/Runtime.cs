// Stand-in for Unity's Time, Debug, Application, Screen, PlayerPrefs, SystemInfo, GUIUtility and JsonUtility.
// Time advances through EngineLoop.Step, but realtimeSinceStartup is the real time since the loop began, as
// in Unity (the game adds it to the server's clock), also when frames run faster than real time; settings and
// the device id live in the data folder (HOTFIX_DATA_DIR, else <app>/PlayerData); Debug writes to the console;
// an opened URL is only logged and kept in Application.StandInOpenedUrls (stand-in's own).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        private static readonly System.Diagnostics.Stopwatch s_Clock = new System.Diagnostics.Stopwatch();

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            s_Clock.Restart();
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledTime += dt;
            realtimeSinceStartup = (float)s_Clock.Elapsed.TotalSeconds;
            deltaTime = dt;
            time += dt;
        }
    }

    public static class Debug
    {
        private static readonly object s_Lock = new object();

        private static void Write(TextWriter w, string prefix, object message)
        {
            lock (s_Lock)
            {
                w.WriteLine(prefix + (message ?? "Null"));
            }
        }

        public static void Log(object message) => Write(Console.Out, string.Empty, message);
        public static void LogWarning(object message) => Write(Console.Out, "Warning: ", message);
        public static void LogError(object message) => Write(Console.Error, "Error: ", message);
        public static void LogException(Exception exception) => Write(Console.Error, "Exception: ", exception);
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum SystemLanguage
    {
        Arabic = 1,
        Chinese = 6,
        English = 10,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
    }

    // An Android phone as far as the game can tell; its paths are local folders.
    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static string identifier => "com.hotfix.standin";
        public static string version => "1.0.0";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '/');
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // The data folder: HOTFIX_DATA_DIR, else <app>/PlayerData. Created on first use.
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("HOTFIX_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(AppContext.BaseDirectory, "PlayerData");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // Asked by EngineLoop.Quit before quitting: any handler answering false keeps the application running.
        public static event Func<bool> wantsToQuit;

        /// <summary>Stand-in's own: the URLs opened since EngineLoop.Init, oldest first.</summary>
        public static List<string> StandInOpenedUrls { get; } = new List<string>();

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            StandInOpenedUrls.Add(url);
        }

        public static void Quit()
        {
            EngineLoop.Quit();
        }

        internal static bool VoteQuit()
        {
            var votes = wantsToQuit;
            if (votes == null)
            {
                return true;
            }
            foreach (Func<bool> vote in votes.GetInvocationList())
            {
                if (!vote())
                {
                    return false;
                }
            }
            return true;
        }

        internal static void Reset()
        {
            wantsToQuit = null;
            StandInOpenedUrls.Clear();
        }
    }

    // A portrait phone screen; a screen point is a world point in this stand-in (see Camera).
    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    // Kept in memory and written to <data folder>/PlayerPrefs.json by Save (also done by EngineLoop.SetPause(true)
    // and EngineLoop.Quit, as Unity saves on pause and quit); EngineLoop.Init reads the file again.
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_Values;
        private static string s_File;
        private static readonly object s_Lock = new object();

        internal static void Reset()
        {
            lock (s_Lock)
            {
                s_Values = null;
            }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values == null || s_File != file)
                {
                    s_File = file;
                    s_Values = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) ?? new Dictionary<string, JsonElement>()
                        : new Dictionary<string, JsonElement>();
                }
                return s_Values;
            }
        }

        private static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values[key] = JsonSerializer.SerializeToElement(value);
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (s_Lock)
            {
                return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (s_Lock)
            {
                return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                Values.Remove(key);
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values));
            }
        }
    }

    public static class SystemInfo
    {
        // A stable id kept in <data folder>/device_id.txt.
        public static string deviceUniqueIdentifier
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "device_id.txt");
                if (File.Exists(file))
                {
                    var id = File.ReadAllText(file).Trim();
                    if (id.Length > 0)
                    {
                        return id;
                    }
                }
                var created = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, created);
                return created;
            }
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    // Public fields (and [SerializeField] private ones) of an object as JSON, as Unity's serializer picks them.
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            var fields = new Dictionary<string, object>();
            foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                {
                    fields[f.Name] = f.GetValue(obj);
                }
            }
            return JsonSerializer.Serialize(fields, new JsonSerializerOptions { IncludeFields = true });
        }
    }
}
