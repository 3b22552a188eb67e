// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI
{
    /// <summary>
    /// Log channels.
    /// </summary>
    public static class CHANNEL_EX
    {
        public const uint LOG_INFO = 0x10;
        public const uint LOG_ERROR = 0x40;
    }
}
