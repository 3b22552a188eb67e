/*
 * Holds the per-skill data for the card system and a one-shot delayed trigger. CardSkillData ties
 * a card type to a skill, its level, damage type and draw weight. TriggerCardSkillDelayData is
 * filled by init and fires the stored skill once its delay has passed and CheckTriggerSkill is
 * called.
 */
using CommonLang;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.CardSkill;
using CommonAI.Data;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Formula;

namespace XmdsCommonSkill.Plugin.CardSkill
{
    public class CardTriggerResult
    {
        public CardType type;
        public byte sameNums;
        /// <summary>
        /// A four-slot snapshot of card bytes, sized like the client message.
        /// </summary>
        public byte[] cardData = new byte[4];
    }

    public class CardSkillData
    {
        public IJSGCardSkill skill;
        public CardType type;
        public int skillId;
        public short skilLv;
        public DamageType dmgType = DamageType.OTHER;

        private int weight;

        public CardSkillData(int skillId, CardType type)
        {
            this.skillId = skillId;
            this.type = type;
        }

        public void setWeight(XmdsVirtual unit)
        {
            // Only types 0 to 3 read a weight; type 4 keeps the default of 0.
            if ((byte)type < 4)
            {
                weight = unit.MirrorProp.cardWeight[(byte)type];
            }
        }

        public int GetWeight()
        {
            return weight;
        }
    }

    public class TriggerCardSkillDelayData
    {
        public long validTime;
        public IJSGCardSkill skill;
        public XmdsVirtual launcher;
        public XmdsVirtual target;
        public CardSkillData skillData;
        public AttackSource source;
        public byte sames;
        public void init(IJSGCardSkill skill, XmdsVirtual launcher, XmdsVirtual target, AttackSource source, CardSkillData skillData, byte sames)
        {
            // validTime doubles as the pending flag, with 0 meaning nothing is queued.
            validTime = CUtils.localTimeMS + CYVATROCardModuleBase.S_TRIGGER_DLAY;
            this.skill = skill;
            this.launcher = launcher;
            this.target = target;
            this.source = source;
            this.skillData = skillData;
            this.sames = sames;
        }
        public void CheckTriggerSkill()
        {
            if (validTime <= 0 || validTime > CUtils.localTimeMS)
            {
                return;
            }
            // Cleared before firing, so each init fires at most once, even if the skill calls back
            // in.
            validTime = 0;
            // If the launcher is missing or inactive, the queued skill is dropped rather than
            // retried.
            if (launcher != null && launcher.mUnit.IsActive)
            {
                skill.TriggerCardSkill(launcher, target, source, skillData, sames);
                launcher.DispatchTriggerCardSkillEvent(launcher, target, skillData.type, sames);
            }
        }
    }
}
