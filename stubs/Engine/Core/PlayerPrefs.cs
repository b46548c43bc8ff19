// Stand-in for Unity's PlayerPrefs (UnityEngine): typed key/value store kept in one file (prefs.txt) under EngineHost.prefsFolder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        /// <summary>
        /// With no prefsFolder, file is null: values then live only in memory and Save writes
        /// nothing, unlike Unity, which always persists its prefs.
        /// </summary>
        static string file { get { return string.IsNullOrEmpty(EngineHost.prefsFolder) ? null : Path.Combine(EngineHost.prefsFolder, "prefs.txt"); } }

        static Dictionary<string, object> store
        {
            get
            {
                string f = file;
                if (values != null && f == loadedFrom) return values;
                values = new Dictionary<string, object>();
                loadedFrom = f;
                if (f != null && File.Exists(f))
                    foreach (string line in File.ReadAllLines(f))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = unescape(p[1]), v = unescape(p[2]);
                        if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
                        else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
                        else values[key] = v;
                    }
                return values;
            }
        }

        internal static void reload() { values = null; }

        static string escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string unescape(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else b.Append(c);
            }
            return b.ToString();
        }

        public static void Save()
        {
            string f = file;
            if (f == null) return;
            var b = new StringBuilder();
            foreach (var kv in store)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                b.Append(type).Append('\t').Append(escape(kv.Key)).Append('\t').Append(escape(v)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, b.ToString());
        }

        /// <summary>
        /// Every set rewrites the whole file at once, while Unity writes prefs to disk only on Save
        /// or on application quit.
        /// </summary>
        static void set(string key, object value) { store[key ?? ""] = value; Save(); }

        static T get<T>(string key, T defaultValue)
        {
            object v;
            return key != null && store.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static void DeleteAll() { store.Clear(); Save(); }
        public static bool HasKey(string key) { return key != null && store.ContainsKey(key); }

        public static int GetInt(string key) { return get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return get(key, defaultValue); }
        public static float GetFloat(string key) { return get(key, 0f); }
        public static string GetString(string key) { return get(key, ""); }
        public static string GetString(string key, string defaultValue) { return get(key, defaultValue); }

        public static void SetInt(string key, int value) { set(key, value); }
        public static void SetFloat(string key, float value) { set(key, value); }
        public static void SetString(string key, string value) { set(key, value ?? ""); }
    }
}
