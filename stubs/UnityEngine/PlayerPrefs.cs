// Stand-in for the engine's PlayerPrefs (plain): kept in a text file ($GAME_PREFS_FILE, default ~/.game-prefs.txt), saved on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each value with its type in one dictionary, read from the file on first use and
    /// rewritten whole after each change. A getter asking for another type than the one stored gets
    /// its default.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;

        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PREFS_FILE");
                return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-prefs.txt") : path;
            }
        }

        /// <summary>Reads the file again (Engine.Reset calls it). Lines: type, key, value, tab-separated and escaped.</summary>
        internal static void Load()
        {
            prefs = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                string[] f = line.Split('\t');
                if (f.Length != 3) continue;
                string key = Unescape(f[1]), value = Unescape(f[2]);
                if (f[0] == "i") prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
                else if (f[0] == "f") prefs[key] = float.Parse(value, CultureInfo.InvariantCulture);
                else prefs[key] = value;
            }
        }

        static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> p in Prefs)
            {
                string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
                string value = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
        }

        static Dictionary<string, object> Prefs { get { if (prefs == null) Load(); return prefs; } }
        // menus set their values every frame: only a change is written
        static void Set(string key, object value) { if (value.Equals(Get(key))) return; Prefs[key] = value; Save(); }
        static object Get(string key) { object v; return Prefs.TryGetValue(key, out v) ? v : null; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue) { object v = Get(key); return v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { object v = Get(key); return v is float ? (float)v : defaultValue; }
        public static string GetString(string key, string defaultValue) { object v = Get(key); return v is string ? (string)v : defaultValue; }
        public static void DeleteAll() { Prefs.Clear(); Save(); }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
