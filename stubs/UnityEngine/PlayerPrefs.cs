// Stand-in for the Unity engine's PlayerPrefs (not the engine itself): int/float/string values kept in the file
// "playerprefs.txt" in Engine.DataFolder (one "kind<TAB>key<TAB>value" a line, escaped). Read when first used or when
// the folder changes; written by Save() and when the application quits (Engine.Quit), as Unity does.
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

        static string FilePath => Path.Combine(Engine.DataFolder, "playerprefs.txt");

        static Dictionary<string, object> Values => values ??= Read();

        internal static void Reload() => values = null;

        static Dictionary<string, object> Read()
        {
            var d = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return d;
            foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                string[] f = line.Split('\t');
                if (f.Length != 3) continue;
                string key = Unescape(f[1]), v = Unescape(f[2]);
                d[key] = f[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                       : f[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : v;
            }
            return d;
        }

        public static void Save()
        {
            // Until a value has been read or set since start or Reload, Save writes nothing and
            // the file stays as it is; Unity's Save writes its whole store every time it is
            // called.
            if (values == null) return;
            var sb = new StringBuilder();
            foreach (var kv in values)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is IFormattable n ? n.ToString(kind == "f" ? "R" : null, CultureInfo.InvariantCulture) : (string)kv.Value;
                sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            Directory.CreateDirectory(Engine.DataFolder);
            File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        // A value stored as another kind reads as the default, as in Unity.
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    }
}
