using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using XmdsCommon.Plugin;

namespace CommonAI.ZoneServer.CYVATROModule
{
    /// <summary>
    /// Small shared rules of the battle server: skill kinds, chance rolls, pet targeting, scene
    /// space division and attack descriptions for logs.
    /// </summary>
    public static class CYVATROModule
    {
        /// <summary>
        /// Space-division size of a scene; every scene type uses the scene's default of 11.
        /// </summary>
        public static int GetSpaceDiveSize(SceneType sceneType)
        {
            return 11;
        }

        /// <summary>
        /// True with a chance of rate out of GlobalData.RATE_BASE.
        /// </summary>
        public static bool RandomPrecent(int rate)
        {
            return GlobalData.gRandom.Next() % GlobalData.RATE_BASE < rate;
        }

        /// <summary>
        /// Skills the unit launches: the base attack, auto and manual actives and self skills.
        /// </summary>
        public static bool IsActiveSkill(XmdsSkillType type)
        {
            return type == XmdsSkillType.BaseSkill
                || type == XmdsSkillType.Active
                || type == XmdsSkillType.NonAutoActiveSkill
                || type == XmdsSkillType.Self;
        }

        /// <summary>
        /// Skills that work by themselves: passives, the SN3/SN4 kinds, master passives and pet
        /// skills.
        /// </summary>
        public static bool IsPassiveSkill(XmdsSkillType type)
        {
            return type == XmdsSkillType.Passive
                || type == XmdsSkillType.SN3
                || type == XmdsSkillType.SN4
                || type == XmdsSkillType.XmdsSkillType_MasterPassive
                || type == XmdsSkillType.XmdsSkillType_PetSkill;
        }

        /// <summary>
        /// Whether a player's cast of this kind may reach pets: casts aimed at the own side and
        /// at everyone may, casts at enemies or at the caster alone may not.
        /// </summary>
        public static bool IsExpectValidForPet(SkillTemplate.CastTarget expectTarget)
        {
            return expectTarget == SkillTemplate.CastTarget.Friend
                || expectTarget == SkillTemplate.CastTarget.TeamMember
                || expectTarget == SkillTemplate.CastTarget.TeamMemberNoMaster
                || expectTarget == SkillTemplate.CastTarget.TeamMemberWithMaster
                || expectTarget == SkillTemplate.CastTarget.AllWithMaster;
        }

        /// <summary>
        /// The attack for a log line: skill template, skill kind, buff, spell and attack value.
        /// </summary>
        public static string GetAttackSourceDes(AttackSource source)
        {
            if (source == null)
            {
                return "source: null";
            }
            XmdsAttackProperties prop = (source.Attack == null) ? null : source.Attack.Properties as XmdsAttackProperties;
            return "skill: " + (prop == null ? 0 : prop.SkillTemplateID)
                + ", skillType: " + source.FromSkillType
                + ", buff: " + (source.FromBuff == null ? 0 : source.FromBuff.ID)
                + ", spell: " + (source.FromSpell == null ? 0 : source.FromSpell.ID)
                + ", attack: " + (source.Attack == null ? 0 : source.Attack.Attack);
        }
    }
}
