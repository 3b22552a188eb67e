/*
 * Card-skill modules for units other than players, plus the small data types card skills pass
 * around. CYVATROOtherCardModule satisfies both card interfaces with bodies that do nothing and
 * getters that return null. CYVATROMonsterCardModule gives a boss a hand that fills as players hit
 * it and fires the skill BOSS_CARD_SKILLID, with CYVATROMonsterCardData sending the boss's cards
 * to clients. The remaining classes hold the last card drawn, strengthen settings and layering
 * rules.
 */
using System;
using CommonLang;
using CommonAI.Data;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonAI.ZoneServer.CYVATROModule;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Base;
using XmdsCommonServer.Plugin.CardSkill;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonSkill.Plugin.CardSkill
{

    //---------------------------------------------其他的卡牌数据-------------------------------------
    public class CYVATROOtherCardModule :  IJSCardSkillModule, CommonAI.data.ICardModule
    {
        protected static CommonLang.Log.Logger log = CommonLang.Log.LoggerFactory.GetLogger("CYVATROPlayerCardModule");



        public void ReloadCardSkillWeight()
        {

        }
          

        /// <summary>
        /// Every explicit member here is empty or returns null, so callers holding this module must
        /// cope with null results.
        /// </summary>
        void IJSCardSkillModule.AddCard(int nums, bool random) { }
        void IJSCardSkillModule.AddCard(CardType type, int nums) { }
        NextCardStrengthenInfo IJSCardSkillModule.AddNextStrengthInfo(CardType type, CardStrengthenType strenghType, int value1, int value2, int validTime, int validTimes, byte needSames, DamageType dmgType, CardLayerRule layerRules) { return null; }
        void IJSCardSkillModule.ChangeCardWeight(CardType type, CardRateChgType chgType, int value, int validTime, bool isPrecent, int validTimes, int uniqueID) { }
        void IJSCardSkillModule.Dispose() { }
        CommonAI.data.ICardData CommonAI.data.ICardModule.GetCardInterface() {  return null; }
        GetCardData IJSCardSkillModule.GetLastCardData() { return null; }
        IntIntData IJSCardSkillModule.GetStrengthInfo(CardStrengthenType strgnthenType) { return null; }
        void IJSCardSkillModule.Init(XmdsVirtual owner) { }
        void IJSCardSkillModule.OnHitDamage(XmdsVirtual attacker, AttackSource source, int damage, DamageType damageType) { }
        void IJSCardSkillModule.OnHitOther(XmdsVirtual hitter, AttackSource source, int damage, DamageType damageType) { }
        void IJSCardSkillModule.OnInitOver(GameSkill gs, IJSGCardSkill cardSkill) { }
        void IJSCardSkillModule.OnSkillDataChange(GameSkill info) { }
        void IJSCardSkillModule.TriggerSkillLoadStrength(CardSkillData skillData, int sameNums) { }
        void IJSCardSkillModule.Update(int interval, bool slowRefresh) { }
    }

    //--------------------------------怪物的卡牌逻辑---------------------------------
    public class CYVATROMonsterCardModule : CYVATROCardModuleBase
    {
        private CardSkillData mTriggerSkill;

        /// <summary>
        /// The owner argument is not used here; OnInit receives the owner again.
        /// </summary>
        public CYVATROMonsterCardModule(XmdsVirtual owner)
        {

        }

        protected override bool OnInit(XmdsVirtual owner, bool notifyClient) 
        {
            // Card data is created once and kept across re-initialisation.
            if (mCardData == null)
            {
                mCardData = new CYVATROMonsterCardData();
            }
            mTriggerSkill = null;
            // Without this skill on the owner, init fails and mTriggerSkill stays null, which
            // makes OnHitDamage ignore every hit.
            IJSGCardSkill cardSkill = owner.SkillHelper.GetPlayerSkillById(XmdsComSrvData.BOSS_CARD_SKILLID) as IJSGCardSkill;
            if (cardSkill == null)
            {
                log.Error("CYVATROMonsterCardModule找不到怪物卡牌技能数据：" + this.mOwner.mUnit.Info.ID.ToString());
                return false;
            }
            // The NONE type is a placeholder; each trigger overwrites it with the type of the
            // resulting card.
            mTriggerSkill = new CardSkillData(XmdsComSrvData.BOSS_CARD_SKILLID, CardType.NONE);
            mTriggerSkill.skilLv = 0;
            mTriggerSkill.skill = cardSkill;

            ReSet(true, notifyClient);
            return true;
        }

        protected override void ReSet(bool IsInit, bool notifyClient)
        {
            base.ReSet(IsInit, notifyClient);
            // The card data is cleared only on later resets, not on the first one made from
            // OnInit.
            if (!IsInit)
            {
                mCardData.ReSet(mOwner);
            }
        }

        /// <summary>
        /// Cards come only from player hits that are not NPC-skill damage, that fall outside the
        /// cooldown, and that pass the configured rate roll.
        /// </summary>
        public override void OnHitDamage(XmdsVirtual attacker, AttackSource source, int damage, DamageType damageType)
        {
            //只有Boss开卡牌
            if (mTriggerSkill == null
                || attacker == null || mOwner == null
                || !attacker.IsPlayerUnit()
                || source.FromSkillType == XmdsSkillType.Npc
                || mNextGetCardTime > CUtils.localTimeMS
                || !CYVATROModule.RandomPrecent(mCardCfg.rate))
            {
                return;
            }
            // The cooldown starts only after the rate roll succeeds, so failed rolls do not delay
            // the next chance.
            mNextGetCardTime = CUtils.localTimeMS + mCardCfg.interval;

            // The boss draws a uniform type from 0 to Max - 1 using the unit's own random source,
            // with no weights.
            int cardIndex = mOwner.mUnit.RandomN.Next() % (int)CardType.Max;
            CardTriggerResult result = mCardData.AddCard(mOwner, new GenCardData((CardType)(byte)cardIndex, 1));
            // On a null result nothing is sent and no skill is queued.
            if (result == null)
            {
                return;
            }
            mCardData.SendTriggerInfo(mOwner, result, mTriggerSkill.skillId, result.cardData);

            mTriggerSkill.type = result.type;
            // The triggered skill is handed to the delay helper with the count of matching cards
            // as its layer.
            mTriggerSkillDelay.init(mTriggerSkill.skill, mOwner, attacker, source, mTriggerSkill, result.sameNums);
        }
    }

    public class CYVATROMonsterCardData : CYVATROCardDataBase
    {
        public override void RefreshCardInfo(XmdsVirtual unit)
        {
            CommonAI.Zone.RefreshBossCardInfo msg = new CommonAI.Zone.RefreshBossCardInfo(unit.mUnit.ID);
            // The client message always carries four slots; slots past the current card count are
            // sent as NONE.
            for (int i = 0; i < 4; i++)
            {
                if (i < mCards)
                {
                    msg.cardData[i] = (byte)mCardData[i];
                }
                else
                {
                    msg.cardData[i] = (byte)CardType.NONE;
                }
            }
            // This overload queues the message as a unit event, while the one below sends through
            // SendMsgToPlayer.
            unit.mUnit.queueEvent(msg);
        }

        /// <summary>
        /// cardData must hold at least four entries.
        /// </summary>
        public override void RefreshCardInfo(XmdsVirtual unit, byte[] cardData)
        {
            CommonAI.Zone.RefreshBossCardInfo msg = new CommonAI.Zone.RefreshBossCardInfo(unit.mUnit.ID);
            for (int i = 0; i < 4; i++)
            {
                msg.cardData[i] = cardData[i];
            }
            unit.SendMsgToPlayer(msg);
        }

        public override void SendTriggerInfo(XmdsVirtual unit, CardTriggerResult result, int skillId, byte[] cardData)
        {
            CommonAI.Zone.BossTriggerCardSkill msg = new CommonAI.Zone.BossTriggerCardSkill(unit.mUnit.ID);
            msg.cardSkill = skillId;
            msg.type = result.type;
            msg.layer = result.sameNums;
            msg.cardData = cardData;
            unit.mUnit.queueEvent(msg);
        }

    }

    public class GetCardData
    {
        public CardType cardType;
        public long time;

        public void Set(CardType card)
        {
            cardType = card;
            // Set stamps the local clock in milliseconds; ReSet returns to NONE with time zero.
            time = CUtils.localTimeMS;

        }

        public void ReSet()
        {
            cardType = CardType.NONE;
            time = 0;
        }
    }
    //数据
    public class CardStrengthData
    {
        public CardStrengthenType type = CardStrengthenType.None;
        public IntIntData data;
    }

    public class CardLayerRule
    {
        public int uniqueID;
        public CardLayerType layerType;
        public int maxLayers;
        public CardLayerRule(int uniqueID, CardLayerType type, int maxLayer = 0)
        {
            this.uniqueID = uniqueID;
            this.layerType = type;
            this.maxLayers = maxLayer;
        }

        /// <summary>
        /// Layers rules need a positive uniqueID and maxLayers, DiffNums rules only a positive
        /// uniqueID; any other type is valid as is.
        /// </summary>
        public bool IsValid()
        {
            if (layerType == CardLayerType.Layers)
            {
                return uniqueID > 0 && maxLayers > 0;
            }else if (layerType == CardLayerType.DiffNums)
            {
                return uniqueID > 0;
            }
            return true;
        }

        public override string ToString()
        {
            return uniqueID.ToString() + "-" + layerType.ToString() + "-" + maxLayers.ToString();
        }
    }

    //卡牌强化数据
    public class NextCardStrengthenInfo
    {
        public CardType pointCard;
        public byte needSames;
        public DamageType needDmgType = DamageType.MAGIC;
        public CardStrengthenType type;
        public int value1;
        public int value2;
        public long validTime;
        public int validTimes = -1;
        public int bindBuffID;
        public CardLayerRule layerRules;
        /// <summary>
        /// Copies every field except layerRules, which keeps its current value.
        /// </summary>
        public void Replace(NextCardStrengthenInfo data)
        {
            this.pointCard = data.pointCard;
            this.needSames = data.needSames;
            this.needDmgType = data.needDmgType;
            this.type = data.type;
            this.value1 = data.value1;
            this.value2 = data.value2;
            this.validTime = data.validTime;
            this.validTimes = data.validTimes;
            this.bindBuffID = data.bindBuffID;
        }

        /// <summary>
        /// value2 acts as a layer count capped by the incoming rule: 3 layers plus 2 with maxLayers
        /// 4 gives 4. value1 is replaced, not summed, and data.layerRules must be set.
        /// </summary>
        public void AddLayers(NextCardStrengthenInfo data)
        {
            this.value1 = data.value1;
            this.value2 = Math.Min(this.value2 + data.value2, data.layerRules.maxLayers);
            this.validTime = data.validTime;
            this.validTimes = data.validTimes;
        }
    }

}
