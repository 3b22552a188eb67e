// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI
{
    /// <summary>
    /// Engine constants the plug-in reads.
    /// </summary>
    public static class XmdsConstConfig
    {
        public const int DEFAULT_PLAYER_TEMPLATE_ID = 1;
        public const int DEFAULT_PET_TEMPLATE_ID = 2;
        /// <summary>
        /// Cap of a damage add/reduce value, in 1/10000.
        /// </summary>
        public const int DAMAGE_CHG_MAX = 10000;
        /// <summary>
        /// Units lighter than this are knocked back by a killing blow.
        /// </summary>
        public const int DEFAULT_WEIGHT = 100;

        /// <summary>
        /// Log levels, the same values as CHANNEL_EX.
        /// </summary>
        public enum ContantLvType : uint
        {
            LV_Info = 0x10,
            LV_WARN = 0x20,
            LV_Error = 0x40,
        }
    }
}
