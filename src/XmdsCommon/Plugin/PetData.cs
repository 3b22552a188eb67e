namespace XmdsCommon.Plugin
{
    /// <summary>
    /// A player's pet as the game server sends it.
    /// </summary>
    public class PetData
    {
        public PetBaseInfo BaseInfo;
        public XmdsUnitProp UnitProp;
        public XmdsUnitSkillInfo SkillInfo;
        public XmdsPetConifg PetConfig;
    }

    /// <summary>
    /// Identity of a pet.
    /// </summary>
    public class PetBaseInfo
    {
        public int level;
        public byte StateLv;
        public uint MasterID;
    }

    /// <summary>
    /// Pet settings.
    /// </summary>
    public class XmdsPetConifg
    {
        public enum XmdsPetFollowMode
        {
            Guard,
            DefendEnemy,
            Follow,
            Aggressive,
        }

        public XmdsPetFollowMode Mode;
    }
}
