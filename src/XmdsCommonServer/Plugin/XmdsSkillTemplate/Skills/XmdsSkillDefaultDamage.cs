using CommonLang;
using CommonAI.Zone.Formula;
using XmdsCommon.Plugin;
using XmdsCommonServer.XLS.Data;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    /// <summary>
    /// The default damage script (XmdsBattleSkill.DefaultSkillScriptID), used for every hit whose
    /// skill has no script of its own: the attacker's attack times the skill's DmgRate at its
    /// level, a crit by the attacker's crit rate, then the target's defence; the attacker's hit-other
    /// and the target's hit-damage handlers (shields, damage changes) then see the result.
    /// </summary>
    [SkillType("默认伤害", "Default")]
    public class XmdsSkillDefaultDamage : UnitSkill
    {
        private static XmdsSkillValue mDmgRate = XmdsSkillValue.Default;

        public override int SkillID
        {
            get { return XmdsBattleSkill.DefaultSkillScriptID; }
        }

        /// <summary>
        /// The skill row's DmgRate, read once per script type at load.
        /// </summary>
        protected virtual XmdsSkillValue DmgRate
        {
            get { return mDmgRate; }
        }

        public override int GetSkillValue(AbstractSkillType type)
        {
            return 0;
        }

        protected override void OnBaseDataInit(XmdsSkillData skillData)
        {
            InitData(skillData, out mDmgRate, XmdsSkillData.XmdsSkillDataKey.DmgRate);
        }

        public override bool OnCallDamageProcess(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, GameSkill gs, ref XmdsVirtual.AtkResult result, ref int damage)
        {
            int attack = attacker.MirrorProp.GetFinalAttack(hitter.mUnit.IsMonster);
            int baseDamage = XmdsDamageCalculator.GetSkillDamage(attack, DmgRate.GetValue(gs.SkillLevel), 0);
            float critRate = attacker.MirrorProp.CritRate / XmdsDamageCalculator.PERER;
            if (XmdsDamageCalculator.GetAttckRlt(1f, critRate, 0f, attacker.mUnit.RandomN) == XmdsVirtual.AttackRlt.CritAttack)
            {
                baseDamage += CUtils.CastInt(baseDamage * XmdsDamageCalculator.GetCritDamage(baseDamage, attacker, hitter) / XmdsDamageCalculator.PERER);
                source.OutClientState = 1;
            }
            damage = XmdsDamageCalculator.GetDamage(baseDamage, attacker, hitter, source);
            attacker.DispatchHitEvents(ref damage, attacker, hitter, source, ref result, CommonAI.Data.DamageType.None);
            return true;
        }
    }
}
