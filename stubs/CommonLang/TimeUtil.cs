// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang
{
    public static class TimeUtil
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long GetTimestampMS()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
