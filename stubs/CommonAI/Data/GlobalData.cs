// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Data
{
    /// <summary>
    /// Shared engine values.
    /// </summary>
    public static class GlobalData
    {
        public static Random gRandom = new Random();

        /// <summary>
        /// Base of every rate (a rate of RATE_BASE is certain).
        /// </summary>
        public static int RATE_BASE = 10000;
        /// <summary>
        /// Interval of one shield recovery tick, in ms.
        /// </summary>
        public static int SHIELD_RECOVER_INTERVAL = 1000;
        /// <summary>
        /// Number of ticks a full shield recovery takes.
        /// </summary>
        public static int SHIELD_RECOVER_TIME = 5;
        /// <summary>
        /// One slow refresh every this many zone updates.
        /// </summary>
        public static int ZONE_UPDATE_SLOW = 5;
        public static int DEFAULT_ATTACK_SPEED = 10000;
    }
}
