// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Zone.Instance;
using CommonLang;

namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// Orders objects nearest to (x, y) first.
    /// </summary>
    public class ObjectSorterNearest<T> : IComparer<T> where T : InstanceZoneObject
    {
        private readonly float mX;
        private readonly float mY;

        public ObjectSorterNearest(float x, float y)
        {
            this.mX = x;
            this.mY = y;
        }

        public int Compare(T a, T b)
        {
            return CMath.getDistanceSquare(mX, mY, a.X, a.Y).CompareTo(CMath.getDistanceSquare(mX, mY, b.X, b.Y));
        }
    }
}
