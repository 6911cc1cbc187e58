using System.Collections.Generic;
using System.IO;
using Localizables;
using UnityEngine;

/// <summary>
/// The game's strings. Each language reads its strings file (Strings/&lt;code&gt;.txt, KEY=value lines, embedded in
/// the assembly); a key the language lacks falls back to English, and a key English lacks shows as itself.
/// The chosen language is kept in the profile (User.Language).
/// </summary>
public class Localization
{
    static Localization instance;
    static readonly string[] codes = { "en", "fr", "it", "de", "es", "pt", "ru", "ko", "zh-Hans", "zh-Hant", "ja" };

    readonly Dictionary<Language.eLanguage, Dictionary<string, string>> tables = new Dictionary<Language.eLanguage, Dictionary<string, string>>();
    readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

    public static Localization Instance
    {
        get
        {
            if (instance == null)
                instance = new Localization();
            return instance;
        }
    }

    public Language.eLanguage CurrentLanguageId
    {
        get { return User.Language; }
    }

    /// <summary>
    /// Switches to the next language, back to the first after the last.
    /// </summary>
    public void ChangeNextLanguage()
    {
        User.Language = (Language.eLanguage)(((int)User.Language + 1) % (int)Language.eLanguage.MAX);
    }

    public static string Localize(string key)
    {
        string value;
        if (Instance.Table(User.Language).TryGetValue(key, out value) || Instance.Table(Language.eLanguage.English).TryGetValue(key, out value))
            return value;
        return key;
    }

    /// <summary>
    /// The font for the current language's script: the "Fonts/&lt;family&gt;" resource when one is registered.
    /// </summary>
    public static Font GetFont()
    {
        Language.eLanguage lang = User.Language;
        string family = lang < Language.eLanguage.Russian ? "Latin" : lang.ToString();
        Font font;
        if (!Instance.fonts.TryGetValue(family, out font) || font == null)
        {
            font = Resources.Load("Fonts/" + family) as Font;
            if (font == null)
                font = new Font { name = family };
            Instance.fonts[family] = font;
        }
        return font;
    }

    Dictionary<string, string> Table(Language.eLanguage lang)
    {
        Dictionary<string, string> table;
        if (tables.TryGetValue(lang, out table))
            return table;

        table = new Dictionary<string, string>();
        int index = (int)lang;
        Stream stream = index >= 0 && index < codes.Length ? typeof(Localization).Assembly.GetManifestResourceStream("Strings." + codes[index] + ".txt") : null;
        if (stream != null)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.StartsWith("#"))
                        table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                }
            }
        }
        tables[lang] = table;
        return table;
    }
}
