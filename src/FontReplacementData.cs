/*
 * Asset grouping font replacements by language, loaded from Resources on first use. A lookup takes
 * the first group whose languages include the requested one, then the first replacement in that
 * group that lists the given font. It returns null when either step finds nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;

[CreateAssetMenu(fileName = "FontReplacementData", menuName = "Localization/FontReplacementData", order = 1)]
public class FontReplacementData : ScriptableObject {
    [Serializable]
    public class LanguageFontReplacements {
        public string name;
        public List<Language> languages;
        public List<FontReplacement> fontReplacements = new List<FontReplacement>();
    }

    public List<LanguageFontReplacements> languageFontReplacements;

    /// <summary>
    /// The loaded asset, shared by all lookups. Initialize loads it only while it is null.
    /// </summary>
    public static FontReplacementData instance;

    public static void Initialize()
    {
        if (instance == null)
        {
            instance = Resources.Load<FontReplacementData>("Data/Localization/FontReplacementData");
        }
    }

    public static FontReplacement GetReplacementFontForLanguage(TMP_FontAsset fontToReplace, Language language)
    {
        Initialize();
        // Only the first matching group is searched, so a language listed in two groups never
        // reaches the second one.
        LanguageFontReplacements languageFonts = instance.languageFontReplacements.Find(x => x.languages.Contains(language));
        if (languageFonts != null)
        {
            FontReplacement replacementFont = languageFonts.fontReplacements.Find(x => x.baseFontsToReplace.Contains(fontToReplace));
            if (replacementFont != null)
            {
                return replacementFont;
            }
        }
        return null;
    }
}
