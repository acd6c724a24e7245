/// <summary>
/// Escape doubles every double quote and wraps the result in quotes if it holds a comma, a quote or
/// a newline, so He said "hi" becomes "He said ""hi""". Unescape acts only on a string that starts
/// and ends with a quote: it strips those quotes and turns doubled quotes back into single ones.
/// </summary>
public static class Csv
{
    private const string QUOTE = "\"";
    private const string ESCAPED_QUOTE = "\"\"";
    private static char[] CHARACTERS_THAT_MUST_BE_QUOTED = {',', '"', '\n'};

    public static string Escape(string s)
    {
        if (s.Contains(QUOTE))
        {
            s = s.Replace(QUOTE, ESCAPED_QUOTE);
        }

        if (s.IndexOfAny(CHARACTERS_THAT_MUST_BE_QUOTED) > -1)
        {
            s = QUOTE + s + QUOTE;
        }
        return s;
    }

    public static string Unescape(string s)
    {
        if (s.Length >= 2 && s.StartsWith(QUOTE) && s.EndsWith(QUOTE))
        {
            s = s.Substring(1, s.Length - 2);

            if (s.Contains(ESCAPED_QUOTE))
            {
                s = s.Replace(ESCAPED_QUOTE, QUOTE);
            }
        }
        return s;
    }
}
