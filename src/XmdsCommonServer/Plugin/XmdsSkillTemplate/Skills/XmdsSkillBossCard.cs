using CommonAI.Zone;
using CommonAI.Zone.Formula;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Plugin;
using XmdsCommonServer.XLS.Data;
using XmdsCommonSkill.Plugin.CardSkill;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    /// <summary>
    /// The boss card skill (XmdsComSrvData.BOSS_CARD_SKILLID), fired by a boss's card module when
    /// its hand triggers: the boss hits its target once with this skill, the damage worked out as
    /// the default damage script does from this skill's row. The row's ValueSet, where given,
    /// holds the effect per skill level and matching card count.
    /// </summary>
    [SkillType("怪物卡牌技能", "Card")]
    public class XmdsSkillBossCard : XmdsSkillDefaultDamage, IJSGCardSkill
    {
        private static XmdsSkillValue mDmgRate = XmdsSkillValue.Default;
        private static XmdsSkillValue mEffect = XmdsSkillValue.Default;

        public override int SkillID
        {
            get { return XmdsComSrvData.BOSS_CARD_SKILLID; }
        }

        protected override XmdsSkillValue DmgRate
        {
            get { return mDmgRate; }
        }

        protected override void OnBaseDataInit(XmdsSkillData skillData)
        {
            InitData(skillData, out mDmgRate, XmdsSkillData.XmdsSkillDataKey.DmgRate);
            if (!string.IsNullOrEmpty(skillData.ValueSet))
            {
                InitData(skillData, out mEffect, XmdsSkillData.XmdsSkillDataKey.ValueSet);
            }
        }

        public int GetEffectID(int skillLv, int sameNums)
        {
            return mEffect.GetValue(skillLv, sameNums);
        }

        public void TriggerCardSkill(XmdsVirtual player, XmdsVirtual hitter, AttackSource source, CardSkillData skillData, int sameNums)
        {
            AttackSource attack = new AttackSource(new AttackProp { Properties = new XmdsAttackProperties { SkillTemplateID = SkillID } });
            attack.FromSkillType = XmdsSkillType.CARD;
            hitter.mUnit.hitAttack(player.mUnit, attack);
        }
    }
}
