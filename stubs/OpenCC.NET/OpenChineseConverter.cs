// Stand-in for OpenCC.NET: OpenChineseConverter turns Simplified Chinese into Traditional (standard, Hong Kong, Taiwan with phrases), longest match first, with OpenCC's text dictionaries (NAME.txt, lines "key<TAB>value ...") read from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OpenCC.NET
{
    public class OpenChineseConverter
    {
        private sealed class Table
        {
            public readonly Dictionary<string, string> Map = new Dictionary<string, string>();
            public int MaxLength;
        }

        private readonly string folder;
        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();

        /// <summary>A relative folder is taken in the program's folder, the working folder of a game started from its folder.</summary>
        public OpenChineseConverter(string dictionaryFolder)
        {
            folder = Path.Combine(AppContext.BaseDirectory, dictionaryFolder);
        }

        public string ToTraditionalFromSimplified(string text) => Convert(text, "STPhrases", "STCharacters");

        public string ToHongKongFromSimplified(string text) => Convert(ToTraditionalFromSimplified(text), "HKVariants");

        public string ToTaiwanFromSimplifiedWithPhrases(string text) => Convert(Convert(ToTraditionalFromSimplified(text), "TWPhrases"), "TWVariants");

        // One pass over the text with the dictionaries taken together; on a key found in more than one, the first named wins.
        private string Convert(string text, params string[] names)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var table = GetTable(names);
            if (table.MaxLength == 0) return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length;)
            {
                int len = Math.Min(table.MaxLength, text.Length - i);
                for (; len > 0; len--)
                {
                    if (table.Map.TryGetValue(text.Substring(i, len), out var value))
                    {
                        sb.Append(value);
                        break;
                    }
                }
                if (len == 0)
                {
                    sb.Append(text[i]);
                    len = 1;
                }
                i += len;
            }
            return sb.ToString();
        }

        private Table GetTable(string[] names)
        {
            var id = string.Join("+", names);
            if (tables.TryGetValue(id, out var table)) return table;
            table = new Table();
            foreach (var name in names)
            {
                var path = Path.Combine(folder, name + ".txt");
                if (!File.Exists(path)) continue;
                foreach (var line in File.ReadLines(path))
                {
                    var tab = line.IndexOf('\t');
                    if (tab <= 0 || line.StartsWith("#")) continue;
                    var key = line.Substring(0, tab);
                    if (table.Map.ContainsKey(key)) continue;
                    // Of several candidates, the first is taken.
                    var values = line.Substring(tab + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length == 0) continue;
                    table.Map[key] = values[0];
                    table.MaxLength = Math.Max(table.MaxLength, key.Length);
                }
            }
            tables[id] = table;
            return table;
        }
    }
}
