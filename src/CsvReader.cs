using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads the rows of a CSV text asset. A field in double quotes may hold commas, line breaks and
/// doubled quotes; Csv.Unescape turns such a field back into its text. Empty lines are skipped.
/// </summary>
public class CsvReader : IDisposable
{
    private const char SEPARATOR = ',';
    private const char QUOTE = '"';

    private readonly TextReader reader;

    public CsvReader(TextAsset textAsset)
    {
        reader = new StringReader(textAsset.text);
    }

    /// <summary>
    /// The rows, each as its fields in order, read as they are asked for.
    /// </summary>
    public IEnumerable<string[]> RowEnumerator
    {
        get
        {
            string[] row = ReadRow();
            while (row != null)
            {
                yield return row;
                row = ReadRow();
            }
        }
    }

    public void Dispose()
    {
        reader.Dispose();
    }

    /// <summary>
    /// The next row that is not an empty line, or null at the end of the text.
    /// </summary>
    private string[] ReadRow()
    {
        List<string> fields = new List<string>();
        StringBuilder field = new StringBuilder();
        bool inQuotes = false;
        bool rowHasText = false;
        int next;
        while ((next = reader.Read()) >= 0)
        {
            char c = (char)next;
            if (inQuotes)
            {
                field.Append(c);
                if (c == QUOTE)
                {
                    // A doubled quote stays inside the field; a single one closes it.
                    if (reader.Peek() == QUOTE)
                    {
                        field.Append((char)reader.Read());
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                continue;
            }
            if (c == '\r' || c == '\n')
            {
                if (c == '\r' && reader.Peek() == '\n')
                {
                    reader.Read();
                }
                if (rowHasText)
                {
                    break;
                }
                continue;
            }
            rowHasText = true;
            if (c == SEPARATOR)
            {
                fields.Add(Csv.Unescape(field.ToString()));
                field.Clear();
            }
            else
            {
                // Only a quote that opens a field starts a quoted part.
                if (c == QUOTE && field.Length == 0)
                {
                    inQuotes = true;
                }
                field.Append(c);
            }
        }
        if (!rowHasText)
        {
            return null;
        }
        fields.Add(Csv.Unescape(field.ToString()));
        return fields.ToArray();
    }
}
