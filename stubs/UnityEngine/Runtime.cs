// Stand-in for the Unity engine (not Unity itself): time, application, platform details,
// screen, quality, logging, player prefs and resources, with only the members the scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Real time since the last frame times timeScale.</summary>
        public static float deltaTime;
        /// <summary>Scaled time since the start.</summary>
        public static float time;
        public static float timeScale = 1f;
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, IPhonePlayer, LinuxPlayer }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>The folder beside the program that holds the copied Resources/.</summary>
        public static string dataPath = AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static int targetFrameRate = -1;
        public static string loadedLevelName;

        public static RuntimePlatform platform =
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// A value set here replaces the machine's own state, unlike Unity, where
        /// internetReachability is read-only and reports the device.
        /// </summary>
        private static NetworkReachability? reachability;

        /// <summary>The machine's network state, unless a caller has set one.</summary>
        public static NetworkReachability internetReachability
        {
            get { return reachability ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable); }
            set { reachability = value; }
        }

        /// <summary>There are no scenes: the level's name is recorded.</summary>
        public static void LoadLevel(string name)
        {
            // The name changes at once and no object is destroyed, unlike Unity, which drops every
            // object of the previous scene not marked DontDestroyOnLoad.
            loadedLevelName = name;
            Debug.Log("Loaded level " + name);
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem = RuntimeInformation.OSDescription;
        public static string deviceUniqueIdentifier = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
        // No graphics device: the name Unity gives when it runs without one.
        public static string graphicsDeviceName = "Null Device";
        public static string graphicsDeviceVendor = string.Empty;
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            // fullscreen and preferredRefreshRate are ignored and the new size is reported at
            // once, unlike Unity, which also switches the display mode.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class QualitySettings
    {
        private static int level;
        public static int GetQualityLevel() { return level; }
        /// <summary>
        /// applyExpensiveChanges is ignored and only the index is kept, unlike Unity, which applies
        /// that level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    /// <summary>Kept in a file beside the program, written at every change.</summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static string File { get { return Path.Combine(Application.dataPath, "PlayerPrefs.json"); } }
        private static Store store;
        private static Store Prefs
        {
            get { return store ?? (store = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Store>(System.IO.File.ReadAllText(File)) : new Store()); }
        }

        public static int GetInt(string key, int defaultValue = 0) { int v; return Prefs.ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { string v; return Prefs.strings.TryGetValue(key, out v) ? v : defaultValue; }
        public static bool HasKey(string key) { return Prefs.ints.ContainsKey(key) || Prefs.strings.ContainsKey(key); }
        public static void SetInt(string key, int value) { Prefs.strings.Remove(key); Prefs.ints[key] = value; Save(); }
        public static void SetString(string key, string value) { Prefs.ints.Remove(key); Prefs.strings[key] = value; Save(); }
        public static void DeleteKey(string key) { Prefs.ints.Remove(key); Prefs.strings.Remove(key); Save(); }
        public static void DeleteAll() { store = new Store(); Save(); }
        public static void Save() { System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Prefs)); }
    }

    public static class Resources
    {
        /// <summary>A TextAsset from Resources/&lt;path&gt;.txt; any other asset is not in the project.</summary>
        public static Object Load(string path, Type systemTypeInstance = null)
        {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".txt");
            if (systemTypeInstance != null && systemTypeInstance != typeof(TextAsset)) return null;
            return System.IO.File.Exists(file) ? new TextAsset(System.IO.File.ReadAllText(file)) : null;
        }
    }
}
