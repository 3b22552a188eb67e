// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;

namespace CommonLang
{
    /// <summary>
    /// Pool of lists; a list taken with AllocAutoRelease goes back cleared when disposed.
    /// </summary>
    public class ListObjectPool<T>
    {
        private static readonly Stack<AutoReleaseList> sFree = new Stack<AutoReleaseList>();

        public static AutoReleaseList AllocAutoRelease()
        {
            lock (sFree)
            {
                if (sFree.Count > 0)
                {
                    return sFree.Pop();
                }
            }
            return new AutoReleaseList();
        }

        public static AutoReleaseList AllocAutoRelease(IEnumerable<T> items)
        {
            AutoReleaseList list = AllocAutoRelease();
            list.AddRange(items);
            return list;
        }

        public class AutoReleaseList : List<T>, IDisposable
        {
            public void Dispose()
            {
                Clear();
                lock (sFree)
                {
                    sFree.Push(this);
                }
            }
        }
    }
}
