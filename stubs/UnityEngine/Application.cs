// Stands in for the Unity 4 engine's Application (paths, level loading through EngineHost builders, quit)
// and PlayerPrefs (persisted in playerprefs.txt under Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        // GAME_DATA_DIR when set (tests give a fresh folder), else ~/.stockcar-manager.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".stockcar-manager");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// The folder of the running executable, with any trailing slash or backslash removed,
        /// where Unity's player gives its own data folder instead.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        // A stand-in cannot vouch for the build: the genuineness check is not available and not passed.
        public static bool genuineCheckAvailable { get { return false; } }
        public static bool genuine { get { return false; } }
        // The stand-in services live on this machine: reachable over the local network.
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static string loadedLevelName { get { return EngineHost.s_loadedLevelName; } }
        /// <summary>
        /// A fixed string in this stub, where Unity reports the identifier set in the build's
        /// player settings.
        /// </summary>
        public static string bundleIdentifier { get { return "com.melravia.elbetia.manager"; } }

        public static void LoadLevel(string name) { EngineHost.LoadLevelNow(name); }
        public static AsyncOperation LoadLevelAsync(string name) { return EngineHost.LoadLevelLater(name); }
        /// <summary>
        /// Only logs the address, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        // The player stops when it sees QuitRequested; the scripts hear OnApplicationQuit first, as on a device.
        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            EngineHost.SendToAll("OnApplicationQuit", null);
        }
    }

    public static class PlayerPrefs
    {
        // key -> (type i/f/s, value); loaded on first use; a change is written at the end of the frame
        // (EngineHost.Step calls Flush), at Save, and before a reset
        static Dictionary<string, KeyValuePair<char, string>> s_prefs;
        static string s_path;
        static bool s_dirty;
        const string kFile = "playerprefs.txt";

        internal static void Reset() { Flush(); s_prefs = null; s_path = null; }

        /// <summary>
        /// Writes only when something changed since the last write; Unity itself writes preferences
        /// to disk at Save and when the application quits, not at the end of each frame.
        /// </summary>
        internal static void Flush() { if (s_dirty) Write(); }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, kFile); } }

        static Dictionary<string, KeyValuePair<char, string>> Prefs
        {
            get
            {
                if (s_prefs == null)
                {
                    s_prefs = new Dictionary<string, KeyValuePair<char, string>>();
                    string path = s_path = FilePath;
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3 || parts[1].Length != 1) continue;
                            s_prefs[Unescape(parts[0])] = new KeyValuePair<char, string>(parts[1][0], Unescape(parts[2]));
                        }
                    }
                }
                return s_prefs;
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }
        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static void Write()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, KeyValuePair<char, string>> kv in Prefs)
                sb.Append(Escape(kv.Key)).Append('\t').Append(kv.Value.Key).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
            string path = s_path ?? FilePath, tmp = path + ".tmp";
            File.WriteAllText(tmp, sb.ToString(), Encoding.UTF8);
            File.Move(tmp, path, true);
            s_dirty = false;
        }

        static void Set(string key, char type, string value)
        {
            if (key == null) throw new ArgumentNullException("key");
            Prefs[key] = new KeyValuePair<char, string>(type, value);
            s_dirty = true;
        }
        static bool TryGet(string key, char type, out string value)
        {
            KeyValuePair<char, string> kv;
            if (key != null && Prefs.TryGetValue(key, out kv) && kv.Key == type) { value = kv.Value; return true; }
            value = null;
            return false;
        }

        public static bool HasKey(string key) { return key != null && Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { if (key != null && Prefs.Remove(key)) s_dirty = true; }
        public static void Save() { Write(); }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v; int r;
            return TryGet(key, 'i', out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            string v; float r;
            return TryGet(key, 'f', out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return TryGet(key, 's', out v) ? v : defaultValue;
        }
    }
}
