/*
 * Folds accented and special letters into plain ASCII letters, so typed input can match a
 * translation without its diacritics. ReplaceSpecialCharacters runs one Replace per table entry
 * and leaves characters not in the table untouched.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialCharacterConverter : MonoBehaviour {
    /// <summary>
    /// Upper- and lower-case forms have separate entries. CheckLocalizedInputMatch passes
    /// lowercased text, so the lowercase entries are the ones that apply there.
    /// </summary>
    static Dictionary<string, string> characterConversions = new Dictionary<string, string>
    {
        {"À", "A"},
        {"Á", "A"},
        {"Â", "A"},
        {"Ã", "A"},
        {"Ä", "A"},
        {"Å", "A"},
        {"Æ", "A"},
        {"Ç", "C"},
        {"È", "E"},
        {"É", "E"},
        {"Ê", "E"},
        {"Ë", "E"},
        {"Ì", "I"},
        {"Í", "I"},
        {"Î", "I"},
        {"Ï", "I"},
        {"Ð", "D"},
        {"Ñ", "N"},
        {"Ò", "O"},
        {"Ó", "O"},
        {"Ô", "O"},
        {"Õ", "O"},
        {"Ö", "O"},
        {"Ù", "U"},
        {"Ú", "U"},
        {"Û", "U"},
        {"Ü", "U"},
        {"Ý", "Y"},
        {"Þ", "p"},
        {"ß", "B"},
        {"à", "a"},
        {"á", "a"},
        {"â", "a"},
        {"ã", "a"},
        {"ä", "a"},
        {"å", "a"},
        {"æ", "a"},
        {"ç", "c"},
        {"è", "e"},
        {"é", "e"},
        {"ê", "e"},
        {"ë", "e"},
        {"ğ", "g"},
        {"ì", "i"},
        {"í", "i"},
        {"î", "i"},
        {"ï", "i"},
        {"ı", "i"},
        {"i", "i"},
        {"ð", "o"},
        {"ñ", "n"},
        {"ò", "o"},
        {"ó", "o"},
        {"ô", "o"},
        {"õ", "o"},
        {"ö", "o"},
        {"ş", "s"},
        {"ù", "u"},
        {"ú", "u"},
        {"û", "u"},
        {"ü", "u"},
        {"ý", "y"},
        {"þ", "p"},
        {"ÿ", "y"}
    };

    /// <summary>
    /// Example: "café" becomes "cafe". The string passed in is not modified.
    /// </summary>
    public static string ReplaceSpecialCharacters(string text)
    {
        string replaced = text;
        foreach (var conversion in characterConversions)
        {
            replaced = replaced.Replace(conversion.Key, conversion.Value);
        }

        return replaced;
    }
}
