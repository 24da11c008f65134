/*
 * One language's strings, read from CSV text: each record is "key,text". A field may be quoted
 * with double quotes, and then holds commas, line breaks and doubled quotes ("") for one quote.
 * Blank lines are skipped; a key given twice keeps its last text.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XamlTranslate
{
    public class CsvTranslationTable
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public CsvTranslationTable(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                List<string> record;
                while ((record = ReadRecord(reader)) != null)
                {
                    if (record.Count >= 2)
                    {
                        strings[record[0]] = record[1];
                    }
                }
            }
        }

        public bool TryGetString(string key, out string text)
        {
            return strings.TryGetValue(key, out text);
        }

        /// <summary>
        /// Returns the fields of the next non-blank record, or null at the end of the text.
        /// </summary>
        static List<string> ReadRecord(TextReader reader)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool any = false;
            int c;
            while ((c = reader.Read()) != -1)
            {
                any = true;
                char ch = (char)c;
                if (quoted)
                {
                    if (ch != '"')
                        field.Append(ch);
                    else if (reader.Peek() == '"')
                        field.Append((char)reader.Read());
                    else
                        quoted = false;
                }
                else if (ch == '"')
                    quoted = true;
                else if (ch == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && reader.Peek() == '\n')
                        reader.Read();
                    if (fields.Count == 0 && field.Length == 0)
                        continue;
                    break;
                }
                else
                    field.Append(ch);
            }
            if (!any || (fields.Count == 0 && field.Length == 0))
                return null;
            fields.Add(field.ToString());
            return fields;
        }
    }
}
