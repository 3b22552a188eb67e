using CommonAI.Zone.ZoneEditor;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Marks an editor region as a rebirth point of a force.
    /// </summary>
    public class XmdsRebirthAbility : AbilityData
    {
        /// <summary>
        /// Force that is reborn here, -1 for any.
        /// </summary>
        public int START_Force = -1;
    }
}
