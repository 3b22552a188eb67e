using System;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game data of a unit template (the object in UnitInfo.Properties).
    /// </summary>
    public class XmdsUnitProperties : ICloneable
    {
        public XmdsUnitData ServerData = new XmdsUnitData();
        /// <summary>
        /// Stats come from Monster.xlsx instead of ServerData.Prop.
        /// </summary>
        public bool LoadDataConfig;
        /// <summary>
        /// The unit leaves combat after a time without fighting.
        /// </summary>
        public bool IsUseCombatTimeCount = true;
        public bool BotTestTemplate;
        /// <summary>
        /// A WanderConfig, or null for the defaults of XmdsConfig.
        /// </summary>
        public object WanderConfigData;
        /// <summary>
        /// Above 0 marks a special unit for monster targeting.
        /// </summary>
        public int GameStatusType;

        /// <summary>
        /// A unit made from a template gets its own copy: its stats, base info and skill list can
        /// change without touching the template or other units.
        /// </summary>
        public object Clone()
        {
            XmdsUnitProperties ret = (XmdsUnitProperties)MemberwiseClone();
            ret.ServerData = ServerData.Clone();
            return ret;
        }
    }
}
