using System.Collections.Generic;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Skill list of a unit.
    /// </summary>
    public class XmdsUnitSkillInfo
    {
        public List<GameSkill> UnitSkills = new List<GameSkill>();

        /// <summary>
        /// Copy with its own list (the entries are shared).
        /// </summary>
        public XmdsUnitSkillInfo Clone()
        {
            XmdsUnitSkillInfo ret = new XmdsUnitSkillInfo();
            ret.UnitSkills = UnitSkills == null ? null : new List<GameSkill>(UnitSkills);
            return ret;
        }
    }
}
