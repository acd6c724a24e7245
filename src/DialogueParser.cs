using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads the codes written inside dialogue lines, such as [t:0.05], [c:R], [camzoom:4.5,2] or [p]:
/// a code runs from "[" to the next "]", and its value follows the first ":".
/// </summary>
public static class DialogueParser
{
    private const string CODE_START = "[";
    private const string CODE_END = "]";
    private const char VALUE_SEPARATOR = ':';
    private const char VECTOR_SEPARATOR = ',';

    /// <summary>
    /// The code that starts at index of message, brackets included, or an empty string when no
    /// code starts there.
    /// </summary>
    public static string GetDialogueCode(string message, int index)
    {
        if (index >= message.Length || string.CompareOrdinal(message, index, CODE_START, 0, CODE_START.Length) != 0)
        {
            return string.Empty;
        }
        int end = message.IndexOf(CODE_END, index + CODE_START.Length, System.StringComparison.Ordinal);
        if (end < 0)
        {
            return string.Empty;
        }
        return message.Substring(index, end + CODE_END.Length - index);
    }

    /// <summary>
    /// The message with every part from open to the next close removed, both included.
    /// </summary>
    public static string GetUnformattedMessage(string message, string open, string close)
    {
        StringBuilder result = new StringBuilder(message.Length);
        int index = 0;
        while (index < message.Length)
        {
            int start = message.IndexOf(open, index, System.StringComparison.Ordinal);
            int end = start < 0 ? -1 : message.IndexOf(close, start + open.Length, System.StringComparison.Ordinal);
            if (end < 0)
            {
                result.Append(message, index, message.Length - index);
                break;
            }
            result.Append(message, index, start - index);
            index = end + close.Length;
        }
        return result.ToString();
    }

    /// <summary>
    /// The text with the codes at its start and at its end removed; codes inside it stay.
    /// </summary>
    public static string RemoveLeadingAndTrailingDialogueCodes(string text)
    {
        string code = GetDialogueCode(text, 0);
        while (code.Length > 0)
        {
            text = text.Substring(code.Length);
            code = GetDialogueCode(text, 0);
        }
        while (text.EndsWith(CODE_END))
        {
            int start = text.LastIndexOf(CODE_START, System.StringComparison.Ordinal);
            if (start < 0 || GetDialogueCode(text, start).Length != text.Length - start)
            {
                break;
            }
            text = text.Substring(0, start);
        }
        return text;
    }

    /// <summary>
    /// The value of a code of that key, such as "R" for [c:R]; empty when it has none.
    /// </summary>
    public static string GetStringValue(string code, string key)
    {
        int start = code.IndexOf(CODE_START + key, System.StringComparison.Ordinal);
        if (start < 0)
        {
            return string.Empty;
        }
        int separator = code.IndexOf(VALUE_SEPARATOR, start + CODE_START.Length + key.Length);
        if (separator < 0)
        {
            return string.Empty;
        }
        int end = code.IndexOf(CODE_END, separator, System.StringComparison.Ordinal);
        if (end < 0)
        {
            end = code.Length;
        }
        return code.Substring(separator + 1, end - separator - 1).Trim();
    }

    /// <summary>
    /// The number value of a code of that key, such as 0.5 for [w:0.5]; 0 when it is not a number.
    /// </summary>
    public static float GetFloatValue(string code, string key)
    {
        return ParseFloat(GetStringValue(code, key));
    }

    /// <summary>
    /// The two numbers of a code of that key, such as (4.5, 2) for [camzoom:4.5,2]; a missing or
    /// unreadable number is 0.
    /// </summary>
    public static Vector2 GetVector2Value(string code, string key)
    {
        string[] parts = GetStringValue(code, key).Split(VECTOR_SEPARATOR);
        return new Vector2(ParseFloat(parts[0]), parts.Length > 1 ? ParseFloat(parts[1]) : 0f);
    }

    private static float ParseFloat(string value)
    {
        float result;
        float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        return result;
    }
}
