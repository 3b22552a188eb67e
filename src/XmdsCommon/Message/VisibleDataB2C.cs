using System.Collections.Generic;
using XmdsCommon.Plugin;

namespace XmdsCommon.Message
{
    /// <summary>
    /// What clients see of a player (the unit's VisibleInfo).
    /// </summary>
    public class PlayerVisibleDataB2C
    {
        public List<XmdsAvatarInfo> AvatarList;
        public XmdsUnitBaseInfo BaseInfo;
        public PKInfo UnitPKInfo;
        public XmdsUnitSceneInfo UnitSceneInfo;
    }

    /// <summary>
    /// What clients see of a pet.
    /// </summary>
    public class PetVisibleDataB2C
    {
        public PetBaseInfo BaseInfo;
    }

    /// <summary>
    /// What clients see of a summoned unit: its summoner, and its avatar when it looks like a
    /// player.
    /// </summary>
    public class SummonUnitVisibleDataB2C
    {
        public uint MasterObjID;
        public List<XmdsAvatarInfo> AvatarList;
    }
}
