// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang.Vector
{
    public static class MathVector
    {
        public static float getDistance(float x1, float y1, float x2, float y2)
        {
            return CMath.getDistance(x1, y1, x2, y2);
        }

        public static float getDistanceSquare(float x1, float y1, float x2, float y2)
        {
            return CMath.getDistanceSquare(x1, y1, x2, y2);
        }

        /// <summary>
        /// Direction from (x1, y1) to (x2, y2) in radians.
        /// </summary>
        public static float getDegree(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Atan2(y2 - y1, x2 - x1);
        }

        /// <summary>
        /// Moves v by distance in the direction angle (radians).
        /// </summary>
        public static void movePolar(Vector2 v, float angle, float distance)
        {
            v.X += (float)Math.Cos(angle) * distance;
            v.Y += (float)Math.Sin(angle) * distance;
        }
    }
}
