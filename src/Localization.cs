/*
 * Keeps the translation table in memory and translates English strings into the current language.
 * Initialize runs once: on first play it picks the system language, then it parses the CSV
 * resource into one TranslatedText per row. LocalizeText initializes on demand and finds a row by
 * exact English text or by a space- and case-insensitive form. It then puts the translation in
 * place of the English core. CurrentLanguage is stored in GameOptions.options.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System;

public class Localization {
    /// <summary>
    /// One table row: the text of each language column, plus an EnglishFormatted entry added during
    /// parsing for loose matching.
    /// </summary>
    public class TranslatedText
    {
        public Dictionary<Language, string> translation = new Dictionary<Language, string>(); 
    }

    const string LOCALIZATION_DATA_PATH = "Data/Localization/localization";

    /// <summary>
    /// Filled once by ParseLocalizationFile. Being non-empty is what counts as initialized.
    /// </summary>
    static List<TranslatedText> translations = new List<TranslatedText>();

    public static Language CurrentLanguage {
        get
        {
            return GameOptions.options.language;
        }
        set
        {
            GameOptions.options.language = value;
        }
    }

    public static List<TranslatedText> Translations
    {
        get
        {
            return translations;
        }
    }

    /// <summary>
    /// The language choice must come before parsing. If the table ends up empty, the next call runs
    /// both steps again.
    /// </summary>
    public static void Initialize()
    {
        if (!IsInitialized())
        {
            if (GameData.IsFirstPlay())
            {
                TryLoadSystemLanguage();
            }
            ParseLocalizationFile();
        }
    }

    /// <summary>
    /// The lowercased keyword is looked up by exact match, so the row's English text must also be
    /// lowercase. The result is true when the input contains either the translated keyword or its
    /// accent-stripped form. With no match, the English keyword itself is searched for.
    /// </summary>
    public static bool CheckLocalizedInputMatch(string input, string englishKeyword)
    {
        string inputCopy = input.ToLower();
        string englishKeywordCopy = LocalizeText(englishKeyword.ToLower(), true);
        englishKeywordCopy = englishKeywordCopy.ToLower();

        string specialReplacement = SpecialCharacterConverter.ReplaceSpecialCharacters(englishKeywordCopy);

        return inputCopy.Contains(englishKeywordCopy) || inputCopy.Contains(specialReplacement);
    }

    public static string LocalizeText(string englishText, bool exactMatch = false)
    {
        if (!IsInitialized())
        {
            Initialize();
        }

        // The text comes back unchanged when the language is English, the text is empty, or it
        // contains no ASCII letter and no double quote.
        if (InputTextIsValid(englishText))
        {
            // Only the core, without leading and trailing dialogue codes, is looked up. The codes
            // survive because the translation replaces just that core inside the original text.
            string strippedEnglish = DialogueParser.RemoveLeadingAndTrailingDialogueCodes(englishText);
            TranslatedText trans;
            if (exactMatch)
            {
                trans = translations.Find(x => LocalizationExactlyMatchesText(x, strippedEnglish));
            }
            else
            {
                // Loose match: "Hello World\n" and "hello world" both become "helloworld", which
                // is compared with the EnglishFormatted entry.
                string formattedStrippedEnglish = FormatString(strippedEnglish);
                trans = translations.Find(x => LocalizationMatchesText(x, formattedStrippedEnglish));
            }

            // A row whose translation is empty or equal to its English text counts as no match.
            if (trans != null && !TranslationIsEmptyOrTheSame(trans))
            {
                string replacedLocalized = englishText.Replace(strippedEnglish, trans.translation[CurrentLanguage]);
                return CorrectLocalizedString(replacedLocalized, englishText);
            }
        }

        return englishText;
    }

    /// <summary>
    /// With no translation, LocalizeText returns "fight_text" itself, which triggers the fallback
    /// to "FIGHT!". Both fight results are upper-cased; K.O.! is not.
    /// </summary>
    public static string GetLocalizedStringForImage(string imageId)
    {
        switch (imageId)
        {
            case "fight_text":
                string fight = LocalizeText("fight_text");
                if (!string.IsNullOrEmpty(fight) && fight != "fight_text")
                {
                    return fight.ToUpper();
                }
                return LocalizeText("FIGHT!").ToUpper();

            case "KO_text":
                return LocalizeText("K.O.!");

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Sets the current language to the enum value from 0 to 9 that is in the supported list and
    /// whose name matches the name of Application.systemLanguage. Without a match, the stored
    /// language stays as it is.
    /// </summary>
    private static void TryLoadSystemLanguage()
    {
        List<Language> supportedLanguages = new List<Language>()
        {
            Language.English,
            Language.French,
            Language.Italian,
            Language.German,
            Language.Spanish,
            Language.Turkish,
            Language.Russian,
            Language.Polish,
            Language.BrazilianPortuguese
        };

        for (int i = 0; i < 10; ++i)
        {
            if(supportedLanguages.Contains((Language) i))
            {
                if (((Language) i).ToString() == Application.systemLanguage.ToString())
                {
                    CurrentLanguage = (Language) i;
                }
            }
        }
    }

    private static bool IsInitialized()
    {
        return translations.Count > 0;
    }

    private static bool InputTextIsValid(string inputText)
    {
        bool passesRegex = Regex.IsMatch(inputText, @"[a-zA-Z""]");
        return CurrentLanguage != Language.English && !string.IsNullOrEmpty(inputText) && passesRegex;
    }

    private static bool TranslationIsEmptyOrTheSame(TranslatedText text)
    {
        string translation;
        text.translation.TryGetValue(CurrentLanguage, out translation);
        return string.IsNullOrEmpty(translation) || text.translation[Language.English] == translation;
    }

    private static bool LocalizationExactlyMatchesText(TranslatedText translation, string englishText)
    {
        return translation.translation[Language.English] == englishText;
    }

    private static bool LocalizationMatchesText(TranslatedText translation, string englishTextFormatted)
    {
        return translation.translation[Language.EnglishFormatted] == englishTextFormatted;
    }

    /// <summary>
    /// Line breaks in a translation are dropped when the original had none, so single-line slots
    /// stay single-line.
    /// </summary>
    private static string CorrectLocalizedString(string localizedString, string originalString)
    {
        string correctedString = localizedString;
        if (!originalString.Contains("\n"))
        {
            correctedString = localizedString.Replace("\n", string.Empty);
        }

        return correctedString;
    }

    private static string FormatString(string unformattedString)
    {
        string strippedText = unformattedString;
        string formattedString = strippedText.Replace("\n", string.Empty).Replace(" ", string.Empty).ToLower();
        return formattedString;
    }

    /// <summary>
    /// Columns 0 to 9 of each row go to the languages with those enum values. Column 0 is also
    /// formatted and stored as EnglishFormatted. Rows starting with fpp_contract_text are skipped,
    /// and the tavern row stops parsing, so no later row is loaded.
    /// </summary>
    private static void ParseLocalizationFile()
    {
        TextAsset localizationTextAsset = Resources.Load<TextAsset>(LOCALIZATION_DATA_PATH);
        using (CsvReader csvReader = new CsvReader(localizationTextAsset))
        {
            foreach (var row in csvReader.RowEnumerator)
            {
                if (row[0].StartsWith("In a creaky old tavern,"))
                {
                    // Dirty hack to skip rows not yet added to localization data
                    return;
                }

                if (row[0].StartsWith("fpp_contract_text"))
                {
                    continue;
                }
                TranslatedText trans = new TranslatedText();
                for (int i = 0; i < 10; ++i)
                {
                    // A short row logs once for each missing column and stores only the languages
                    // it has.
                    if (i >= row.Length)
                    {
                        Debug.Log("incorrect row: " + row[0]);
                        continue;
                    }

                    trans.translation.Add((Language) i, row[i]);
                }
                trans.translation.Add(Language.EnglishFormatted, FormatString(row[0]));
                translations.Add(trans);
            }
        }
    }
}
