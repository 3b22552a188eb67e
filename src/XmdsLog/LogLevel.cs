namespace XmdsLog
{
    /// <summary>
    /// Levels for XmdsVirtual.FormatLog; each is the value of the matching ContantLvType.
    /// </summary>
    public static class LogLevel
    {
        public const uint ERROR = 0x40;
    }
}
