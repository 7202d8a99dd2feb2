// Stand-in for the translation library's CSV table: key,text records read from a stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XamlTranslate
{
    /// <summary>
    /// A key to text table read from CSV. Each record is "key,text" with RFC 4180 quoting: a field
    /// in double quotes may hold commas, line breaks and doubled quotes (""). The stream is read as
    /// UTF-8 unless it starts with another byte order mark. Records with an empty key and fields
    /// after the second are ignored; a later record for the same key wins. Keys are matched
    /// exactly. A null stream gives an empty table.
    /// </summary>
    public class CsvTranslationTable
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.Ordinal);

        public CsvTranslationTable(Stream csv)
        {
            if (csv == null)
            {
                return;
            }
            string content;
            using (var reader = new StreamReader(csv, Encoding.UTF8, true))
            {
                content = reader.ReadToEnd();
            }
            foreach (var record in ParseRecords(content))
            {
                if (record.Count < 1 || record[0].Trim().Length == 0)
                {
                    continue;
                }
                entries[record[0].Trim()] = record.Count > 1 ? record[1] : string.Empty;
            }
        }

        /// <summary>
        /// The text for key, or null when the table has no such key.
        /// </summary>
        internal string Lookup(string key)
        {
            string text;
            return entries.TryGetValue(key, out text) ? text : null;
        }

        private static List<List<string>> ParseRecords(string content)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var field = new StringBuilder();
            bool inQuotes = false;
            bool fieldStarted = false;
            int i = 0;

            while (i < content.Length)
            {
                char c = content[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < content.Length && content[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }
                        inQuotes = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                    i++;
                    continue;
                }

                if (c == '"' && field.Length == 0)
                {
                    inQuotes = true;
                    fieldStarted = true;
                }
                else if (c == ',')
                {
                    record.Add(field.ToString());
                    field.Clear();
                    fieldStarted = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (fieldStarted || field.Length > 0 || record.Count > 0)
                    {
                        record.Add(field.ToString());
                        records.Add(record);
                    }
                    record = new List<string>();
                    field.Clear();
                    fieldStarted = false;
                    if (c == '\r' && i + 1 < content.Length && content[i + 1] == '\n')
                    {
                        i++;
                    }
                }
                else
                {
                    field.Append(c);
                    fieldStarted = true;
                }
                i++;
            }

            if (fieldStarted || field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }
    }
}
