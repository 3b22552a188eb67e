// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Globalization;

namespace CommonLang
{
    /// <summary>
    /// Converts text to a value of a given type.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// Numbers and bools from their text, enums by name or number, arrays from comma-separated items.
        /// Empty text gives the type's default (a string stays as the text).
        /// </summary>
        public static object StringToObject(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (string.IsNullOrEmpty(text))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            text = text.Trim();
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(bool))
            {
                if (text == "1")
                {
                    return true;
                }
                if (text == "0")
                {
                    return false;
                }
                return bool.Parse(text);
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                string[] items = text.Split(',');
                Array array = Array.CreateInstance(elementType, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(StringToObject(items[i], elementType), i);
                }
                return array;
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
