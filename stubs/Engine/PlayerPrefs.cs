// Stand-in for the engine's PlayerPrefs: typed key/value settings kept in a JSON file
// (env STUB_PREFS_FILE, default ~/.gamestub/prefs.json), loaded on first use and saved on every change.
// Beyond the engine's API: Reload() forgets the loaded values, so the next call re-reads the file
// named by STUB_PREFS_FILE at that time (for the host and the tests).
// File shape: {"int": {key: n}, "float": {key: x}, "string": {key: "s"}}; a key lives in one of them only.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Calls from any thread are serialized by this lock, while the engine's PlayerPrefs may
        /// only be used from the main thread.
        /// </summary>
        static readonly object s_Lock = new object();
        static Dictionary<string, int> s_Ints;
        static Dictionary<string, float> s_Floats;
        static Dictionary<string, string> s_Strings;
        static string s_Path;

        static string FilePath()
        {
            string path = Environment.GetEnvironmentVariable("STUB_PREFS_FILE");
            if (!string.IsNullOrEmpty(path))
                return path;
            string home = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(home))
                home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(Path.Combine(home, ".gamestub"), "prefs.json");
        }

        // Stand-in only: drop the loaded values; the next access reads the file again.
        public static void Reload()
        {
            lock (s_Lock)
            {
                s_Ints = null;
                s_Floats = null;
                s_Strings = null;
                s_Path = null;
            }
        }

        static void EnsureLoaded()
        {
            if (s_Ints != null)
                return;
            s_Path = FilePath();
            s_Ints = new Dictionary<string, int>();
            s_Floats = new Dictionary<string, float>();
            s_Strings = new Dictionary<string, string>();
            if (!File.Exists(s_Path))
                return;
            try
            {
                var root = JObject.Parse(File.ReadAllText(s_Path));
                if (root["int"] is JObject ints)
                    foreach (var p in ints.Properties())
                        s_Ints[p.Name] = p.Value.Value<int>();
                if (root["float"] is JObject floats)
                    foreach (var p in floats.Properties())
                        s_Floats[p.Name] = p.Value.Value<float>();
                if (root["string"] is JObject strings)
                    foreach (var p in strings.Properties())
                        s_Strings[p.Name] = p.Value.Value<string>() ?? "";
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("PlayerPrefs: cannot read " + s_Path + ": " + e.Message);
                s_Ints.Clear();
                s_Floats.Clear();
                s_Strings.Clear();
            }
        }

        static void SaveLocked()
        {
            var root = new JObject
            {
                ["int"] = JObject.FromObject(s_Ints),
                ["float"] = JObject.FromObject(s_Floats),
                ["string"] = JObject.FromObject(s_Strings)
            };
            string dir = Path.GetDirectoryName(Path.GetFullPath(s_Path));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            string tmp = s_Path + ".tmp";
            File.WriteAllText(tmp, root.ToString(Formatting.Indented));
            if (File.Exists(s_Path))
                File.Delete(s_Path);
            File.Move(tmp, s_Path);
        }

        static void RemoveLocked(string key)
        {
            s_Ints.Remove(key);
            s_Floats.Remove(key);
            s_Strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                RemoveLocked(key);
                s_Ints[key] = value;
                SaveLocked();
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                RemoveLocked(key);
                s_Floats[key] = value;
                SaveLocked();
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                RemoveLocked(key);
                s_Strings[key] = value ?? "";
                SaveLocked();
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                return s_Ints.TryGetValue(key, out int v) ? v : defaultValue;
            }
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                return s_Floats.TryGetValue(key, out float v) ? v : defaultValue;
            }
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                return s_Strings.TryGetValue(key, out string v) ? v : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                return s_Ints.ContainsKey(key) || s_Floats.ContainsKey(key) || s_Strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                if (!s_Ints.ContainsKey(key) && !s_Floats.ContainsKey(key) && !s_Strings.ContainsKey(key))
                    return;
                RemoveLocked(key);
                SaveLocked();
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                s_Ints.Clear();
                s_Floats.Clear();
                s_Strings.Clear();
                SaveLocked();
            }
        }

        // Every change is already on disk; this writes the file once more.
        public static void Save()
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                SaveLocked();
            }
        }
    }
}
