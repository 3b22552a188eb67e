using System.Collections.Generic;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// A unit's data sent by the game server.
    /// </summary>
    public class XmdsUnitData
    {
        public XmdsUnitBaseInfo BaseInfo = new XmdsUnitBaseInfo();
        public XmdsUnitProp Prop = new XmdsUnitProp();
        /// <summary>
        /// Extra stats added on top of players' props; may be null.
        /// </summary>
        public XmdsUnitProp PropExt;
        public XmdsUnitSkillInfo Skills;
        public XmdsUnitSkillInfo CardSkills;
        public List<XmdsAvatarInfo> AvatarList;
        public PKInfo UnitPKInfo = new PKInfo();
        public XmdsUnitSceneInfo UnitSceneInfo = new XmdsUnitSceneInfo();
        public PetData UnitPetData;
        public List<XmdsQuestData> Tasks;
        public bool PlayerEntered;

        /// <summary>
        /// Copy with its own stats, base info, skill lists and PK state; the other parts are shared.
        /// </summary>
        public XmdsUnitData Clone()
        {
            XmdsUnitData ret = (XmdsUnitData)MemberwiseClone();
            ret.Prop = Prop == null ? null : (XmdsUnitProp)Prop.Clone();
            ret.BaseInfo = BaseInfo == null ? null : BaseInfo.Clone();
            ret.Skills = Skills == null ? null : Skills.Clone();
            ret.CardSkills = CardSkills == null ? null : CardSkills.Clone();
            ret.UnitPKInfo = UnitPKInfo == null ? null : new PKInfo { CurPKValue = UnitPKInfo.CurPKValue, CurPKLevel = UnitPKInfo.CurPKLevel, CurPKMode = UnitPKInfo.CurPKMode };
            return ret;
        }
    }

    /// <summary>
    /// Scene settings of a player.
    /// </summary>
    public class XmdsUnitSceneInfo
    {
        public bool AllowAutoGuard;
    }
}
