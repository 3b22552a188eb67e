using CommonAI.Data;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// PK state of a player.
    /// </summary>
    public class PKInfo
    {
        public int CurPKValue;
        public PKLevel CurPKLevel;
        public PKMode CurPKMode;
    }
}
