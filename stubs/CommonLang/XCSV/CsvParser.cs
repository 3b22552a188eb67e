// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace CommonLang.XCSV
{
    public static class CsvParser
    {
        /// <summary>
        /// Reads csv text into objects: row headRow names the public fields of T, each later non-blank row
        /// makes one T; columns before startColumn are skipped. A value in double quotes may hold the
        /// separator ("" inside quotes is a quote). Array fields are split by arraySeparator.
        /// </summary>
        public static List<T> LoadCSVObjectList<T>(string text, int headRow, int startColumn, char separator, char arraySeparator) where T : new()
        {
            List<T> list = new List<T>();
            List<List<string>> rows = ReadRows(text, separator);
            if (rows.Count <= headRow)
            {
                return list;
            }
            List<string> head = rows[headRow];
            FieldInfo[] fields = new FieldInfo[head.Count];
            for (int c = startColumn; c < head.Count; c++)
            {
                fields[c] = typeof(T).GetField(head[c].Trim(), BindingFlags.Public | BindingFlags.Instance);
            }
            for (int r = headRow + 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 1 && row[0].Length == 0)
                {
                    continue;
                }
                T item = new T();
                for (int c = startColumn; c < row.Count && c < fields.Length; c++)
                {
                    FieldInfo field = fields[c];
                    if (field != null)
                    {
                        field.SetValue(item, ToValue(row[c], field.FieldType, arraySeparator));
                    }
                }
                list.Add(item);
            }
            return list;
        }

        private static object ToValue(string text, Type type, char arraySeparator)
        {
            if (!type.IsArray || string.IsNullOrEmpty(text))
            {
                return Parser.StringToObject(text, type);
            }
            Type elementType = type.GetElementType();
            string[] items = text.Split(arraySeparator);
            Array array = Array.CreateInstance(elementType, items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                array.SetValue(Parser.StringToObject(items[i], elementType), i);
            }
            return array;
        }

        private static List<List<string>> ReadRows(string text, char separator)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch != '"')
                    {
                        cell.Append(ch);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (ch == '"')
                {
                    quoted = true;
                }
                else if (ch == separator)
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                }
                else if (ch == '\n')
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else if (ch != '\r')
                {
                    cell.Append(ch);
                }
            }
            if (cell.Length > 0 || row.Count > 0)
            {
                row.Add(cell.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
