// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang
{
    public static class CMath
    {
        public static float getDistance(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Sqrt(getDistanceSquare(x1, y1, x2, y2));
        }

        public static float getDistanceSquare(float x1, float y1, float x2, float y2)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// True when point (px, py) lies in the circle at (cx, cy) with radius r.
        /// </summary>
        public static bool includeRoundPoint(float cx, float cy, float r, float px, float py)
        {
            return getDistanceSquare(cx, cy, px, py) <= r * r;
        }

        /// <summary>
        /// True when the two circles touch or overlap.
        /// </summary>
        public static bool intersectRound(float x1, float y1, float r1, float x2, float y2, float r2)
        {
            float r = r1 + r2;
            return getDistanceSquare(x1, y1, x2, y2) <= r * r;
        }

        public static int getInRange(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        /// <summary>
        /// True when min &lt;= value &lt;= max.
        /// </summary>
        public static bool isIncludeEqual(int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Random angle in radians, 0 to 2 PI.
        /// </summary>
        public static float RandomAngle(Random random)
        {
            return (float)(random.NextDouble() * Math.PI * 2);
        }
    }
}
