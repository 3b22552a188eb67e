// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone
{
    /// <summary>
    /// Skill template.
    /// </summary>
    public class SkillTemplate : ITemplateData
    {
        /// <summary>
        /// Which units a skill may target.
        /// </summary>
        public enum CastTarget
        {
            None,
            ENEMY,
            SELF,
            EnemyNoSelf,
            Friend,
            MasterOnly,
            TeamMember,
            TeamMemberNoMaster,
            TeamMemberWithMaster,
            AllWithMaster,
            TARGET_UNIT,
        }

        public int ID;
        public int CoolDownMS;
        public int ActionPriority;
        public float AttackRange;
        public float AttackKeepRange;
        public bool AutoFightFollower;
        public CastTarget ExpectTarget = CastTarget.ENEMY;
        public object Properties;
        /// <summary>
        /// The attack the skill's hit carries.
        /// </summary>
        public AttackProp Attack = new AttackProp();

        public int TemplateID
        {
            get { return ID; }
        }

        /// <summary>
        /// A copy that shares nothing changeable: Properties is cloned too when it can be.
        /// </summary>
        public object Clone()
        {
            SkillTemplate ret = (SkillTemplate)MemberwiseClone();
            ICloneable props = Properties as ICloneable;
            if (props != null)
            {
                ret.Properties = props.Clone();
            }
            return ret;
        }
    }
}
