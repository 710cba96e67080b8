/*
 * Parses CSV text into rows of fields. Newlines inside quoted regions are masked as @, and the
 * text is split into lines. Each line is then split on commas outside quotes, each field is
 * stripped of surrounding quotes, and the masks are turned back into newlines.
 */
using System;
using System.Collections.Generic;

using System.Text.RegularExpressions;

public class CSVReader
{
    /// <summary>
    /// Matches a comma only when an even number of quote characters follows it, that is, a comma
    /// outside any quoted field.
    /// </summary>
    static string SPLIT_RE = @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))";
    static string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";
    static char[] TRIM_CHARS = { '\"' };
    /// <summary>
    /// Reads the csv.
    /// </summary>
    public static string[][] Read(string data)
    {
        bool openquote = false;

        // Split apart quoted new lines
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] == '"')
            {
                openquote = !openquote;
            }
            // Replacing one character with one keeps the length unchanged, so i stays valid; any @
            // already in the data also comes back as a newline.
            if ((System.Text.RegularExpressions.Regex.IsMatch(data[i].ToString(), LINE_SPLIT_RE)) && openquote)
            {
                data = data.Remove(i, 1).Insert(i, "@");
            }
        }


        var lines = System.Text.RegularExpressions.Regex.Split(data, LINE_SPLIT_RE);
        List<string[]> theArray = new List<string[]>();

        for (int i = 0; i < lines.Length; i++) {
            var values = System.Text.RegularExpressions.Regex.Split(lines[i], SPLIT_RE);
            // Lines whose first field is empty are skipped, which also drops blank lines.
            if (values.Length == 0 || values[0] == "") continue;

            for (int j = 0; j < values.Length; j++) {
                // Within fields, <br> becomes a newline and every backslash is removed.
                values[j] = values[j].TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("<br>", "\n").Replace("\\", "");
            }

            theArray.Add(values);
        }

        // Restore the quoted new lines
        for (int j = 0; j < theArray.Count; j++)
        {
            for (int k = 0; k < theArray[j].Length; k++)
            {
                theArray[j][k] = theArray[j][k].Replace("@", "\n");
            }
        }


        // Convert to an array
        return theArray.ToArray();
    }
}
