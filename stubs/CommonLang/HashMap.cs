// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System.Collections.Generic;

namespace CommonLang
{
    /// <summary>
    /// Dictionary whose Add throws on a duplicate key, Put inserts or replaces, and Get gives default when absent.
    /// </summary>
    public class HashMap<K, V> : Dictionary<K, V>
    {
        public void Put(K key, V value)
        {
            this[key] = value;
        }

        public V Get(K key)
        {
            V value;
            if (TryGetValue(key, out value))
            {
                return value;
            }
            return default(V);
        }

        /// <summary>
        /// Removes the key and returns the value it held, or default when absent.
        /// </summary>
        public V RemoveByKey(K key)
        {
            V value;
            if (Remove(key, out value))
            {
                return value;
            }
            return default(V);
        }
    }
}
