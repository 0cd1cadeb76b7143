/*
 * Loads a whole delimited text file into memory and splits it into rows of string fields. Parse
 * reads the file with byte-order-mark detection and takes the given delimiter or asks
 * DetectDelimiter to guess one from the first record. It then hands the text to ParseRecords. Both
 * scanners follow the same quoting rule: a double quote opens a quoted field only at its start,
 * and a doubled quote inside it stands for one quote.
 */
using System.IO;
using System.Text;

namespace Cocktail.Utility
{
    public static class CsvReader
    {
        /// <summary>
        /// Order matters: on a tie the earlier candidate wins, so comma beats semicolon and
        /// semicolon beats tab.
        /// </summary>
        private static readonly char[] candidateDelimiters = { ',', ';', '\t' };

        /// <summary>
        /// Read a CSV file into memory as an array of rows, where each row is an
        /// array of string values. The delimiter (comma, semicolon or tab) is
        /// detected from the file's leading characters if not explicitly supplied.
        /// </summary>
        public static List<string[]> Parse(string path, char? delimiter = null)
        {
            string content;
            using (var reader = new StreamReader(path, detectEncodingFromByteOrderMarks: true))
            {
                content = reader.ReadToEnd();
            }

            char separator = delimiter ?? DetectDelimiter(content);
            return ParseRecords(content, separator);
        }

        /// <summary>
        /// Counts each candidate outside quotes in the first record only, stopping at the first CR
        /// or LF not inside quotes, and returns the most frequent. For a;b;c,d it finds two
        /// semicolons and one comma and returns ';'. If no candidate is found it falls back to
        /// comma.
        /// </summary>
        private static char DetectDelimiter(string content)
        {
            var counts = new int[candidateDelimiters.Length];
            bool inQuotes = false;
            bool atFieldStart = true;

            for (int i = 0; i < content.Length; i++)
            {
                char c = content[i];

                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < content.Length && content[i + 1] == '"')
                        {
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                            atFieldStart = false;
                        }
                    }
                    continue;
                }

                // A quote after other text in the field is plain text, so it does not hide later
                // delimiters.
                if (c == '"' && atFieldStart)
                {
                    inQuotes = true;
                    continue;
                }

                if (c == '\r' || c == '\n')
                {
                    break;
                }

                for (int j = 0; j < candidateDelimiters.Length; j++)
                {
                    if (c == candidateDelimiters[j])
                    {
                        counts[j]++;
                        atFieldStart = true;
                        break;
                    }
                }

                if (!candidateDelimiters.Contains(c))
                {
                    atFieldStart = false;
                }
            }

            int best = 0;
            for (int i = 1; i < candidateDelimiters.Length; i++)
            {
                if (counts[i] > counts[best])
                {
                    best = i;
                }
            }

            return counts[best] > 0 ? candidateDelimiters[best] : ',';
        }

        /// <summary>
        /// Line breaks inside quotes stay in the field; outside them CR, LF and CRLF each end a
        /// record, with CRLF counting once. Rows can differ in field count.
        /// </summary>
        private static List<string[]> ParseRecords(string content, char delimiter)
        {
            var rows = new List<string[]>();
            var fields = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < content.Length; i++)
            {
                char c = content[i];

                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < content.Length && content[i + 1] == '"')
                        {
                            current.Append('"');
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                    }
                    continue;
                }

                // An empty buffer marks the field start here. Text after a closing quote is
                // appended to the same field, so "ab"c gives abc.
                if (c == '"' && current.Length == 0)
                {
                    inQuotes = true;
                }
                else if (c == delimiter)
                {
                    fields.Add(current.ToString());
                    current.Clear();
                }
                else if (c == '\r')
                {
                    FinishRecord(rows, fields, current);
                    if (i + 1 < content.Length && content[i + 1] == '\n')
                    {
                        i++;
                    }
                }
                else if (c == '\n')
                {
                    FinishRecord(rows, fields, current);
                }
                else
                {
                    current.Append(c);
                }
            }

            // Flushes a last record that has no trailing line break.
            if (current.Length > 0 || fields.Count > 0)
            {
                FinishRecord(rows, fields, current);
            }

            return rows;
        }

        private static bool IsBlankRow(string[] row)
        {
            foreach (var value in row)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rows whose fields are all empty or whitespace, such as a line of just ",,", are dropped,
        /// so row indices need not match file lines.
        /// </summary>
        private static void FinishRecord(List<string[]> rows, List<string> fields, StringBuilder current)
        {
            fields.Add(current.ToString());
            current.Clear();

            var row = fields.ToArray();
            fields.Clear();

            if (!IsBlankRow(row))
            {
                rows.Add(row);
            }
        }
    }
}
