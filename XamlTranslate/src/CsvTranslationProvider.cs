/*
 * The languages the program offers, each with its CsvTranslationTable. A key missing from a
 * language's table is taken from the first language added.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XamlTranslate
{
    public class CsvTranslationProvider
    {
        private readonly List<KeyValuePair<CultureInfo, CsvTranslationTable>> tables = new List<KeyValuePair<CultureInfo, CsvTranslationTable>>();

        public void AddLanguage(CultureInfo language, CsvTranslationTable table)
        {
            tables.Add(new KeyValuePair<CultureInfo, CsvTranslationTable>(language, table));
        }

        /// <summary>
        /// In the order they were added.
        /// </summary>
        public IEnumerable<CultureInfo> Languages
        {
            get { return tables.Select(x => x.Key).ToList(); }
        }

        /// <summary>
        /// The text for the key in the language, else in the first language added; null when
        /// neither has it.
        /// </summary>
        public string Translate(string key, CultureInfo language)
        {
            string text;
            foreach (var entry in tables.Where(x => x.Key.Equals(language)).Concat(tables.Take(1)))
            {
                if (entry.Value.TryGetString(key, out text))
                {
                    return text;
                }
            }
            return null;
        }
    }
}
