// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang
{
    public static class CUtils
    {
        /// <summary>
        /// Local wall-clock time in milliseconds.
        /// </summary>
        public static long localTimeMS
        {
            get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; }
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long CurrentTimeMS
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }

        public static int CastInt(float value)
        {
            return (int)value;
        }

        public static int CastInt(double value)
        {
            return (int)value;
        }

        /// <summary>
        /// True with a chance of percent in 100.
        /// </summary>
        public static bool RandomPercent(Random random, int percent)
        {
            return random.Next(100) < percent;
        }
    }
}
