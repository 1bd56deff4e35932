// Stand-in for the NGUI UI toolkit: Localization (the current language and its strings) and ByteReader.
// Text format, for Localization.Load(TextAsset) and for what the server serves at /loc/<lang>: one
// `KEY = value` a line (split at the first '=', both sides trimmed); blank lines and lines starting with
// `//` are skipped; the two characters `\n` in a value become a newline.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    private static readonly Dictionary<string, string> sStrings = new Dictionary<string, string>();
    private static string sLanguage = "English";

    /// <summary>The name of the last loaded TextAsset.</summary>
    public static string language { get { return sLanguage; } }

    /// <summary>Replaces the strings with the asset's; the language takes the asset's name.</summary>
    public static void Load(TextAsset asset)
    {
        sLanguage = asset.name;
        sStrings.Clear();
        foreach (KeyValuePair<string, string> pair in new ByteReader(Encoding.UTF8.GetBytes(asset.text)).ReadDictionary()) sStrings[pair.Key] = pair.Value;
    }

    public static void Set(string key, string value) { sStrings[key] = value; }

    /// <summary>The string for a key, or the key itself when there is none.</summary>
    public static string Get(string key)
    {
        string value;
        return key != null && sStrings.TryGetValue(key, out value) ? value : key;
    }
}

public class ByteReader
{
    private readonly string mText;

    public ByteReader(byte[] bytes) { mText = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }

    public Dictionary<string, string> ReadDictionary()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        foreach (string raw in mText.Split('\n'))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.Length == 0 || line.StartsWith("//") || eq <= 0) continue;
            dict[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
        return dict;
    }
}
