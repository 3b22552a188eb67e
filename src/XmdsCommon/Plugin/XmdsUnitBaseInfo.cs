namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Identity and level of a unit.
    /// </summary>
    public class XmdsUnitBaseInfo
    {
        public string name;
        public int UnitLv;
        /// <summary>
        /// State (realm) level 0..12.
        /// </summary>
        public byte StateLv;
        public XmdsUnitPro ProType;
        public int sex;
        public int ServerID;
        public string GuildID;
        public byte Testament;
        /// <summary>
        /// Share added to potion heals (0.2 = 20% more; 0 = as is).
        /// </summary>
        public float potionAddition;

        public XmdsUnitBaseInfo Clone()
        {
            return (XmdsUnitBaseInfo)MemberwiseClone();
        }
    }
}
