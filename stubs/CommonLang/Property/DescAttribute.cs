// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang.Property
{
    /// <summary>
    /// Text (and optional category) describing a member for the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DescAttribute : Attribute
    {
        public readonly string Text;
        public readonly string Category;

        public DescAttribute(string text)
        {
            Text = text;
        }

        public DescAttribute(string text, string category)
        {
            Text = text;
            Category = category;
        }
    }
}
