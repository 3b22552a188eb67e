namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game data of a skill template (the object in SkillTemplate.Properties).
    /// </summary>
    public class XmdsSkillProperties
    {
        /// <summary>
        /// Kind of unit the skill may hit; the default (0) allows any.
        /// </summary>
        public enum TargetUnitType
        {
            UT_Monster = 1,
            UT_Player = 2,
            UT_Other = 3,
        }

        public enum XmdsSkillTargetType
        {
            Launcher,
            XST_Aura,
        }

        public XmdsSkillType SkillType = XmdsSkillType.Active;
        public TargetUnitType NeedTargetType;
        public XmdsSkillTargetType TargetType;
    }

    /// <summary>
    /// Game data of a spell template (the object in SpellTemplate.Properties).
    /// </summary>
    public class XmdsSpellProperties
    {
        public XmdsSkillProperties.TargetUnitType NeedTargetType;
    }
}
