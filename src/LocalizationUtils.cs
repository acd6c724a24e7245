/*
 * Helpers for fitting a translation into the space its English text used. One shrinks a TextMesh
 * by the ratio of the two lengths. The other inserts a single line break when the translation's
 * longest line is longer than the original's, at the space nearest the middle.
 */
using UnityEngine;

public class LocalizationUtils {
    public static void AdjustCharacterSize(TextMesh textMesh, string originalText, string localizedText, float sizeAdjust)
    {
        // Example: an original of 10 characters, a translation of 20 and an adjust of 0.94 give
        // 10/20*0.94 = 0.47. The size never exceeds 1.
        textMesh.characterSize = Mathf.Min(1, originalText.Length / (float)localizedText.Length * sizeAdjust);
    }

    public static string WrapText(string original, string localized)
    {
        if (GetLongestLineLength(localized) > GetLongestLineLength(original))
        {
            if (localized.Contains(" ") || localized.Contains("\n"))
            {
                // maxLength is smaller than the translation's length here, which the Substring
                // calls need.
                int lineStart = GetLongestLineStart(localized);
                string longestLine = localized.Substring(lineStart, GetLongestLineLength(localized));
                int index = lineStart + GetOverflowBreakIndex(longestLine, GetLongestLineLength(original));
                string wrapped = localized.Insert(index, "\n");
                return wrapped;
            }
        }

        return localized;
    }

    private static int GetLongestLineLength(string text)
    {
        string[] lines = text.Split("\n"[0]);
        int longest = 0;
        for (int l = 0; l < lines.Length; ++l)
        {
            if (lines[l].Length > longest)
            {
                longest = lines[l].Length;
            }
        }

        return longest;
    }

    private static int GetLongestLineStart(string text)
    {
        string[] lines = text.Split("\n"[0]);
        int longest = 0;
        int longestStart = 0;
        int start = 0;
        for (int l = 0; l < lines.Length; ++l)
        {
            if (lines[l].Length > longest)
            {
                longest = lines[l].Length;
                longestStart = start;
            }
            start += lines[l].Length + 1;
        }

        return longestStart;
    }

    /// <summary>
    /// Example: "aaa bbbbb cc" with maxLength 5. "aaa b" does not end in a space, so the candidates
    /// are 9 (the first space after the split) and 3 (the last space before it). Both are 3 from
    /// the middle, 6, and the tie goes to 3. A missing candidate stays int.MaxValue and always
    /// loses.
    /// </summary>
    private static int GetOverflowBreakIndex(string text, int maxLength)
    {
        if (!text.Contains(" "))
        {
            return maxLength;
        }

        string firstHalf = text.Substring(0, maxLength);
        string secondHalf = text.Substring(maxLength);

        if (!string.IsNullOrEmpty(firstHalf) && firstHalf[firstHalf.Length-1] == " "[0])
        {
            return maxLength;
        }

        int afterSplitIndex = int.MaxValue;
        if (secondHalf.Contains(" "))
        {
            int lastSeparationIndex = secondHalf.IndexOf(" ");
            afterSplitIndex = maxLength + lastSeparationIndex;
        }

        int beforeSplitIndex = int.MaxValue;
        if (firstHalf.Contains(" "))
        {
            int lastSeparationIndex = firstHalf.LastIndexOf(" ");
            beforeSplitIndex = lastSeparationIndex;
        }

        int halfLength = text.Length / 2;
        return Mathf.Abs(halfLength - afterSplitIndex) < Mathf.Abs(halfLength - beforeSplitIndex) ? afterSplitIndex : beforeSplitIndex;
    }
}
