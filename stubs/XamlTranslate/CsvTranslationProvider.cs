// Stand-in for the translation library's CSV-backed provider: one CsvTranslationTable per language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XamlTranslate
{
    /// <summary>
    /// Maps each added language to its table. Lookups use an exact culture match first, then the
    /// culture's parent (so "ru-RU" finds the "ru" table).
    /// </summary>
    public class CsvTranslationProvider : ITranslationProvider
    {
        private readonly object sync = new object();
        private readonly List<KeyValuePair<CultureInfo, CsvTranslationTable>> tables =
            new List<KeyValuePair<CultureInfo, CsvTranslationTable>>();

        public CsvTranslationProvider()
        {
        }

        /// <summary>
        /// Adds a language with its table; adding a language again replaces its table and keeps
        /// its place in the order.
        /// </summary>
        public void AddLanguage(CultureInfo culture, CsvTranslationTable table)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            lock (sync)
            {
                var entry = new KeyValuePair<CultureInfo, CsvTranslationTable>(
                    culture, table ?? new CsvTranslationTable(null));
                int index = tables.FindIndex(x => x.Key.Equals(culture));
                if (index >= 0)
                {
                    tables[index] = entry;
                }
                else
                {
                    tables.Add(entry);
                }
            }
        }

        public IEnumerable<CultureInfo> Languages
        {
            get
            {
                lock (sync)
                {
                    return tables.Select(x => x.Key).ToList();
                }
            }
        }

        public string Translate(string key, CultureInfo language)
        {
            if (key == null || language == null)
            {
                return null;
            }
            CsvTranslationTable table = FindTable(language);
            if (table == null && language.Parent != null && !language.Parent.Equals(CultureInfo.InvariantCulture))
            {
                table = FindTable(language.Parent);
            }
            return table == null ? null : table.Lookup(key);
        }

        private CsvTranslationTable FindTable(CultureInfo language)
        {
            lock (sync)
            {
                foreach (var entry in tables)
                {
                    if (entry.Key.Equals(language))
                    {
                        return entry.Value;
                    }
                }
            }
            return null;
        }
    }
}
