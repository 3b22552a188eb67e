// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;

namespace CommonLang
{
    public static class DoAndRemoveCollection
    {
        /// <summary>
        /// Runs the action on each item and removes the items for which it returns true.
        /// </summary>
        public static void UpdateAndRemove<T>(IList<T> list, Predicate<T> action)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (action(list[i]))
                {
                    list.RemoveAt(i);
                }
            }
        }
    }
}
