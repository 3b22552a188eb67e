// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CommonLang.Property
{
    public static class ReflectionUtil
    {
        /// <summary>
        /// Concrete (non-abstract, non-generic) types in the loaded assemblies that derive from or implement baseType.
        /// </summary>
        public static List<Type> GetNoneVirtualSubTypes(Type baseType)
        {
            List<Type> result = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && type != baseType && !type.IsAbstract && !type.IsInterface
                        && !type.ContainsGenericParameters && baseType.IsAssignableFrom(type))
                    {
                        result.Add(type);
                    }
                }
            }
            return result;
        }

        public static object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type, true);
        }

        public static object CreateInstance(Type type, object[] args)
        {
            return Activator.CreateInstance(type, args);
        }
    }
}
