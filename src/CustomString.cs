/*
 * String helpers: spacing out camel case, joining random picks, and building localized phrases.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class CustomString
{
    public static string SpaceCamelCase(string text, bool preserveAcronyms = false)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        StringBuilder newText = new StringBuilder(text.Length * 2);
        newText.Append(text[0]);
        for (int i = 1; i < text.Length; i++)
        {
            // A space goes before an uppercase letter that follows a non-space lowercase
            // character. With preserveAcronyms, a space also goes before the last capital of a run
            // when lowercase follows. For example, "HTMLParser" becomes "HTML Parser" and
            // "myValue" becomes "my Value".
            if (char.IsUpper(text[i]))
                if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
                    (preserveAcronyms && char.IsUpper(text[i - 1]) &&
                     i < text.Length - 1 && !char.IsUpper(text[i + 1])))
                    newText.Append(' ');
            newText.Append(text[i]);
        }
        return newText.ToString();
    }

    public static string RandomCombinationOf(List<string> strings, int length, bool noRepeating = true)
    {
        string res = string.Empty;
        // Lists with one string or none return an empty result, which also keeps the no-repeat
        // reroll below from looping forever.
        if (strings.Count > 1)
        {
            //Choose random characters
            int lastVal = -1;
            for (int i = 0; i < length; ++i)
            {
                int stringVal = UnityEngine.Random.Range(0, strings.Count);
                while (noRepeating && lastVal == stringVal)
                {
                    stringVal = UnityEngine.Random.Range(0, strings.Count);
                }
                res += strings[stringVal];
                lastVal = stringVal;
            }
        }

        return res;
    }

    /// <summary>
    /// Takes one random entry per stage and localizes it. When spacing is on, a trailing space
    /// follows the last stage too.
    /// </summary>
    public static string ConstructRandomizedString(bool spacedBetweenStages, params List<string>[] stringChoiceStages)
    {
        string res = string.Empty;
        foreach(List<string> stage in stringChoiceStages)
        {
            res += Localization.LocalizeText(
                stage[UnityEngine.Random.Range(0, stage.Count)], false);

            if(spacedBetweenStages)
            {
                res += " ";
            }
        }
        return res;
    }
}
