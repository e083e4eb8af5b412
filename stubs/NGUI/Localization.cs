// Stand-in for NGUI's Localization: reads a plain "key = value" language file; an unknown key comes back as itself.
using System.Collections.Generic;
using System.IO;

public class Localization
{
    static readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

    /// <summary>Loads a language file: one "key = value" a line; "\n" in a value is a line break.</summary>
    public static void Load(string text)
    {
        _texts.Clear();
        foreach (string line in text.Split('\n'))
        {
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.TrimStart().StartsWith("//")) continue;
            _texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
    }

    public static void LoadFile(string path) { Load(File.ReadAllText(path)); }

    public static readonly Localization instance = new Localization();

    public static string Localize(string key) { return instance.Get(key); }

    public string Get(string key)
    {
        string value;
        return key != null && _texts.TryGetValue(key, out value) ? value : key;
    }
}
