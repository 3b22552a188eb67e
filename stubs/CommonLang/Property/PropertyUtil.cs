// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang.Property
{
    public static class PropertyUtil
    {
        /// <summary>
        /// The type's attribute of type T (inherited ones included), or null.
        /// </summary>
        public static T GetAttribute<T>(Type type) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(type, typeof(T), true);
        }
    }
}
