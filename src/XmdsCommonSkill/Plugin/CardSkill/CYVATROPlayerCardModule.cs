/*
 * Runs the card system for one unit: hits on other units may draw a card, and card combinations
 * launch card skills. OnInit builds five CardSkillData entries from the unit's card skills, loads
 * weights, resets state and seeds the rate module with an id for the unit. OnHitOther and both
 * AddCard calls feed DoPlayerAddCard, which lets listeners veto, adds the card to mCardData and,
 * when that yields a trigger, reports it and queues the skill in mTriggerSkillDelay. Drawing on
 * hits and updates depend on mIsFuncOpen, which ReloadCardSkillWeight sets.
 */
using CommonLang;
using CommonLang.Log;
using CommonAI.Data;
using System;
using CommonAI.Zone;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommon.CYVATROModule.Interface;
using CommonAI.ZoneServer.CYVATROModule;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Formula;
using XmdsCommonServer.XLS.Data;
using XmdsCommonServer.Plugin.CardSkill;
using XmdsCommonServer.Plugin.CardSkill.PlayerCardSkill;

namespace XmdsCommonSkill.Plugin.CardSkill
{
    public class CYVATROPlayerCardModule : CYVATROCardModuleBase
    {
        /// <summary>
        /// True only when the four drawable card types have a positive total weight. While false,
        /// hits draw no cards and OnUpdate does nothing.
        /// </summary>
        bool mIsFuncOpen;
        /// <summary>
        /// Indexed by card type: entry i holds the skill for (CardType)i, which DoPlayerAddCard
        /// relies on when it looks a result up by its type byte.
        /// </summary>
        CardSkillData[] mPlayerCardSkill = new CardSkillData[5];
        CYVATROCardRateModule mCardRateModule = new CYVATROCardRateModule();
        GetCardData mLastCardInfo = new GetCardData();
        JSNextCardSkillStrengthenhModule mNextCardStrengthInfo = new JSNextCardSkillStrengthenhModule();

        /// <summary>
        /// Position in the test card list used by DoPlayerAddCard; it wraps to zero at the end.
        /// </summary>
        int mCardListTestIndex = 0;

        public CYVATROPlayerCardModule(XmdsVirtual owner)
        {

        }

        protected override bool OnInit(XmdsVirtual owner, bool notifyClient)
        {
            mIsFuncOpen = false;
            if (mCardData == null)
            {
                mCardData = new CYVATROPlayerCardData();
            }
            XmdsUnitProperties unitProp = owner.mUnit.Properties as XmdsUnitProperties;
            // Any missing piece fails initialisation, with a log line naming the scene and player.
            if (unitProp == null || owner.SkillHelper == null || unitProp.ServerData.CardSkills == null)
            {
                CYVATROCardModuleBase.log.Error("XmdsPlayerCardSkill null : " + owner.mUnit.Parent.GetSceneID().ToString() + ", " + owner.mUnit.PlayerUUID);
                return false;
            }

            // Exactly five card skills are required, one for each slot of mPlayerCardSkill.
            if (unitProp.ServerData.CardSkills.UnitSkills.Count != 5)
            {
                CYVATROCardModuleBase.log.Error("XmdsPlayerCardSkill init 四象系统技能数量错误 : " + owner.mUnit.Parent.GetSceneID().ToString() + ", " + owner.mUnit.PlayerUUID + ", " + unitProp.ServerData.CardSkills.UnitSkills.Count.ToString());
                return false;
            }

            for (int i = 0; i < 5; i++)
            {
                GameSkill gs = unitProp.ServerData.CardSkills.UnitSkills[i];
                mPlayerCardSkill[i] = new CardSkillData(gs.SkillID, (CardType)(byte)i);
                if (!InitSkillData(mPlayerCardSkill[i], gs))
                {
                    return false;
                }
            }
            // Weights are loaded before ReSet, so mIsFuncOpen is already set when the module
            // starts.
            ReloadCardSkillWeight();
            ReSet(true, notifyClient);

            // A player is keyed by its UUID, any other unit by scene id and info id; for example,
            // scene 12 and id 305 give "12_305".
            string uuid = mOwner.mUnit.IsPlayer ? mOwner.mUnit.PlayerUUID : mOwner.mUnit.Parent.GetSceneID().ToString() + "_" + mOwner.mInfo.ID.ToString();
            mCardRateModule.initUniqueInfo(uuid);
            return true;
        }

        /// <summary>
        /// When cardSkill is given it replaces the lookup by skill id; OnInitOver uses this to swap
        /// in a ready skill object. Returns false if no skill object or no skill config is found.
        /// </summary>
        private bool InitSkillData(CardSkillData cardSkillData, GameSkill gs, IJSGCardSkill cardSkill = null)
        {
            cardSkillData.skill = cardSkill == null ? mOwner.SkillHelper.GetPlayerSkillById(gs.SkillID) as IJSGCardSkill : cardSkill;
            if (cardSkillData.skill == null)
            {
                CYVATROCardModuleBase.log.Error("初始化玩家卡牌技能异常1： " + mOwner.mUnit.PlayerUUID + ", " + gs.SkillID.ToString());
                return false;
            }

            XmdsSkillData data = XmdsDataMgr.GetInstance().GetXmdsSkillData(gs.SkillID);
            if (data != null)
            {
                // Config value 1 means magic damage, 2 means physical damage, and any other value
                // means OTHER.
                if (data.DamageType == 1)
                {
                    cardSkillData.dmgType = DamageType.MAGIC;
                }
                else if (data.DamageType == 2)
                {
                    cardSkillData.dmgType = DamageType.PHY;
                }
                else
                {
                    cardSkillData.dmgType = DamageType.OTHER;
                }
            }
            else
            {
                CYVATROCardModuleBase.log.Error("初始化玩家卡牌技能异常2： " + mOwner.mUnit.PlayerUUID + ", " + gs.SkillID.ToString());
                return false;
            }

            cardSkillData.skilLv = (short)gs.SkillLevel;

            return true;
        }

        protected override void ReSet(bool IsInit, bool notifyClient)
        {
            base.ReSet(IsInit, notifyClient);
            // ReSet(true) readies the strength module and, if asked, pushes the current cards to
            // the client. ReSet(false) clears the test position, draw cooldown, strengths, last
            // card and held cards.
            if (IsInit)
            {
                mNextCardStrengthInfo.Init();
            }
            if (!IsInit)
            {
                mCardListTestIndex = 0;
                mNextGetCardTime = 0;
                mNextCardStrengthInfo.ReSet();
                mLastCardInfo.ReSet();
                mCardData.ReSet(mOwner);
            }
            else if (notifyClient)
            {
                mCardData.RefreshCardInfo(mOwner);
            }
        }
        protected override void OnUpdate(XmdsVirtual player, int interval, bool slowRefresh)
        {
            // The strength and rate timers advance only on slow refreshes.
            if (!mIsFuncOpen || !slowRefresh)
            {
                return;
            }
            mNextCardStrengthInfo.Update(player);
            mCardRateModule.Update();
        }

        public override void OnHitOther(XmdsVirtual hitter, AttackSource source, int damage, DamageType damageType)
        {
            if (!mIsFuncOpen || damage <= 0)
            {
                return;
            }
            if (mOwner == hitter)
            {
                return;
            }

            // Nothing is drawn while the cooldown is still running or when the damage comes from a
            // card skill, so card skills cannot chain into more cards.
            if (!mIsInitOK || mOwner == null || mPlayerCardSkill == null || mNextGetCardTime > CUtils.localTimeMS || source.FromSkillType == XmdsSkillType.CARD)
            {
                return;
            }
            if (!CYVATROModule.RandomPrecent(mCardCfg.rate))
            {
                return;
            }
            // The cooldown starts as soon as the rate roll succeeds, before a type is chosen, so a
            // failed type pick still uses up one interval. For example, an interval of 2000 blocks
            // draws for 2000 ms.
            mNextGetCardTime = CUtils.localTimeMS + mCardCfg.interval;

            GenCardData cardData = mCardRateModule.GetRandomCardType(mPlayerCardSkill);
            if (cardData == null)
            {
                CYVATROCardModuleBase.log.Warn("CYVATROPlayerCardModule OnHitOther 没有随机到卡牌：" + mOwner.mUnit.PlayerUUID);
                return;
            }
            DoPlayerAddCard(cardData, hitter, source, CreateCardBallSource.Normal);
        }
        /// <summary>
        /// Skips the rate roll and the cooldown and adds the given type directly.
        /// </summary>
        public override void AddCard(CardType type, int nums)
        {
            DoPlayerAddCard(new GenCardData(type, nums), null, null, CreateCardBallSource.CardLogic);
        }
        public override void AddCard(int nums, bool useWeight)
        {
            // Picks a type from the skill weights; NONE means no type could be picked.
            CardType type = mCardRateModule.GetCardByWeight(mPlayerCardSkill, useWeight);
            if (type == CardType.NONE)
            {
                CYVATROCardModuleBase.log.Warn("CYVATROPlayerCardModule AddCard 没有随机到卡牌：" + mOwner.mUnit.PlayerUUID + ", " + nums.ToString());
                return;
            }
            DoPlayerAddCard(new GenCardData(type, nums), null, null, CreateCardBallSource.CardLogic);
        }

        public override void ChangeCardWeight(CardType type, CardRateChgType chgType, int value, int validTime, bool isPrecent = true, int validTimes = -1, int uniqueID = 0)
        {
            CardRateChgData data = new CardRateChgData();
            data.uniqueID = uniqueID;
            data.cardType = type;
            data.chgType = chgType;
            data.isPrecent = isPrecent;
            data.value = (short)value;
            // validTime arrives as a duration and is stored as an absolute time. value and
            // validTimes are cut to short, and a validTimes of -1 passes through unchanged.
            data.validTime = validTime + CUtils.localTimeMS;
            data.validTimes = (short)validTimes;
            mCardRateModule.AddChanges(data);
        }

        public override void OnSkillDataChange(GameSkill info)
        {
            // Only the first entry with the same skill id gets the new level.
            for (int i = 0; i < mPlayerCardSkill.Length; i++)
            {
                CardSkillData sdata = mPlayerCardSkill[i];
                if (sdata != null && sdata.skillId == info.SkillID)
                {
                    sdata.skilLv = (short)info.SkillLevel;
                    break;
                }
            }
        }

        public override void ReloadCardSkillWeight()
        {
            int allWeight = 0;
            string weightList = "";
            // Only the four drawable types 0 to 3 count; the fifth entry adds no weight here.
            for (int i = 0; i < 4; i++)
            {
                CardSkillData sdata = mPlayerCardSkill[i];
                if (sdata != null)
                {
                    allWeight += mOwner.MirrorProp.cardWeight[i];
                    sdata.setWeight(mOwner);
                    weightList = weightList + ", " + mOwner.MirrorProp.cardWeight[i].ToString();
                }
            }

            string uuid = mOwner.mUnit.IsPlayer ? mOwner.mUnit.PlayerUUID : mOwner.mUnit.Parent.GetSceneID().ToString() + "_" + mOwner.mInfo.ID.ToString();
            CYVATROCardModuleBase.log.Info("卡牌权重信息：" + uuid + ", 总权重：" + allWeight.ToString() + ", " + weightList);
            // With all four weights at zero, the module stays closed.
            mIsFuncOpen = allWeight > 0;
        }

        public override void OnInitOver(GameSkill info, IJSGCardSkill cardSkill)
        {
            for (int i = 0; i < mPlayerCardSkill.Length; i++)
            {
                CardSkillData sdata = mPlayerCardSkill[i];
                // 俩技能是同一系列就替换技能
                if (sdata != null && sdata.skillId / 100000 == info.SkillID / 100000)
                {
                    InitSkillData(mPlayerCardSkill[i], info, cardSkill);
                    return;
                }
            }
        }

        private void DoPlayerAddCard(GenCardData cardData, XmdsVirtual hitter, AttackSource source, CreateCardBallSource type)
        {
            // Listeners can refuse the card, which stops the add before anything changes.
            if (!mOwner.DispatchTryGetCardBallEvent(mOwner, type, cardData.type))
            {
                return;
            }

            // In test mode the drawn type is replaced by the next entry of the config list,
            // cycling through it: with three entries the indices go 0, 1, 2, 0.
            if (XmdsConfig.Instance.CARD_OPEN_TEST && XmdsConfig.Instance.CARD_GET_LIST.Count > 0)
            {
                CardType testType = XmdsConfig.Instance.CARD_GET_LIST[mCardListTestIndex];
                CYVATROCardModuleBase.log.Warn("出牌调试，使用索引Id: " + mCardListTestIndex.ToString() + ", " + cardData.type.ToString() + " -> " + testType.ToString() + " 数量：" + cardData.nums.ToString());
                cardData.type = testType;
                if (++mCardListTestIndex >= XmdsConfig.Instance.CARD_GET_LIST.Count)
                {
                    mCardListTestIndex = 0;
                }
            }

            // A null result means the card was stored without firing a skill.
            CardTriggerResult result = mCardData.AddCard(mOwner, cardData);
            if (result == null)
            {
                return;
            }
            // The result type indexes mPlayerCardSkill directly.
            CardSkillData sdata = mPlayerCardSkill[(byte)result.type];
            mCardData.SendTriggerInfo(mOwner, result, sdata.skillId, result.cardData);
            // The skill does not fire here; it is queued with a delay and fired later by
            // CheckTriggerSkill.
            mTriggerSkillDelay.init(sdata.skill, mOwner, hitter, source, sdata, result.sameNums);

            // Recorded only after a trigger is queued, so GetLastCardData reports the last card
            // type that fired a skill.
            mLastCardInfo.cardType = result.type;
            mLastCardInfo.time = CUtils.localTimeMS;
        }

        public override void TriggerSkillLoadStrength(CardSkillData skillData, int sameNums)
        {
            mNextCardStrengthInfo.TriggerSkillLoadStrength(skillData, sameNums);
        }

        public override IntIntData GetStrengthInfo(CardStrengthenType type)
        {
            return mNextCardStrengthInfo.GetStrengthInfo(type);
        }

        public override NextCardStrengthenInfo AddNextStrengthInfo(CardType type, CardStrengthenType strenghType, int value1, int value2, int validTime, int validTimes = -1, byte needSames = 0, DamageType dmgType = DamageType.OTHER, CardLayerRule layerRules = null)
        {
            return mNextCardStrengthInfo.AddStrength(type, strenghType, value1, value2, validTime, validTimes, needSames, dmgType, layerRules);
        }

        public override GetCardData GetLastCardData()
        {
            return mLastCardInfo;
        }
    }
}
