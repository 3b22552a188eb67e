/*
 * Keeps a list of timed, use-limited strengthen entries. AddStrength appends entries or merges
 * them by uniqueID. TriggerSkillLoadStrength sums the entries that match a fired card skill into
 * one slot per strengthen type and consumes uses. GetStrengthInfo exposes those slots, and Update
 * prunes entries. Init must run before ReSet or TriggerSkillLoadStrength, because the slots stay
 * null until then.
 */
using System;
using System.Collections.Generic;
using XmdsCommonSkill.Plugin.CardSkill;
using CommonAI.Data;
using CommonLang.Log;
using CommonLang;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.Plugin.CardSkill.PlayerCardSkill
{
    public class JSNextCardSkillStrengthenhModule
    {
        protected static Logger sLog = LoggerFactory.GetLogger(typeof(JSNextCardSkillStrengthenhModule).Name);

        /// <summary>
        /// Indexed by the CardStrengthenType value. Init fills indices 0..Max, so Max cannot exceed
        /// 5.
        /// </summary>
        private CardStrengthData[] mCardStrengthInfo = new CardStrengthData[6];
        //后续卡牌强化列表
        private List<NextCardStrengthenInfo> mStrengthenList = new List<NextCardStrengthenInfo>();
        public JSNextCardSkillStrengthenhModule()
        {
        }

        /// <summary>
        /// The list is walked backwards so RemoveAt does not skip entries. An entry goes when its
        /// deadline has passed or its uses hit 0. A negative use count never reaches 0 and so never
        /// limits uses.
        /// </summary>
        public void Update(XmdsVirtual player)
        {
            for (int i = mStrengthenList.Count - 1; i >= 0; i--)
            {
                NextCardStrengthenInfo info = mStrengthenList[i];
                if (info.validTime <= CUtils.localTimeMS || info.validTimes == 0)
                {
                    // A bound buff is removed only when no uses remain. An entry that times out
                    // with uses still left is dropped and its buff stays.
                    if(info.bindBuffID > 0 && info.validTimes <= 0)
                    {
                        player.mUnit.removeBuff(info.bindBuffID, "code");
                    }
                    mStrengthenList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Only null slots are filled, so calling Init again keeps existing data.
        /// </summary>
        public void Init()
        {
            for (byte i = 0; i <= (byte)CardStrengthenType.Max; i++)
            {
                if (mCardStrengthInfo[i] == null)
                {
                    mCardStrengthInfo[i] = new CardStrengthData();
                    mCardStrengthInfo[i].data = new IntIntData();
                }
            }
        }
        /// <summary>
        /// Marks every slot as None without clearing its data, and drops all pending entries.
        /// </summary>
        public void ReSet()
        {
            for (byte i = 0; i <= (byte)CardStrengthenType.Max; i++)
            {
                mCardStrengthInfo[i].type = CardStrengthenType.None;
            }
            mStrengthenList.Clear();
        }

        public NextCardStrengthenInfo AddStrength(CardType type, CardStrengthenType strenghType,
            int value1, int value2, int validTime, int validTimes = -1, byte needSames = 0, DamageType dmgType = DamageType.None,
            CardLayerRule layerRules = null)
        {
            // validTime arrives as a duration in ms and is stored as an absolute local-clock
            // deadline.
            long realValidTime = validTime + CUtils.localTimeMS;
            NextCardStrengthenInfo info = new NextCardStrengthenInfo();
            info.layerRules = layerRules;
            info.pointCard = type;
            info.needSames = needSames;
            info.needDmgType = dmgType;
            info.type = strenghType;
            info.value1 = value1;
            info.value2 = value2;
            info.validTime = realValidTime;
            info.validTimes = validTimes;
            // An invalid layer rule rejects the entry with null. A valid rule whose uniqueID is
            // already listed merges into that entry for REPLACE or ADD and returns it. Any other
            // layer type, or no match, appends a new entry.
            if (info.layerRules != null)
            {
                if(!info.layerRules.IsValid())
                {
                    sLog.Error("AddStrength异常：" + type + ", " + strenghType + ", " + info);
                    return null;
                }
                NextCardStrengthenInfo existing = GetStrengthInfoByUniqueID(info.layerRules.uniqueID);
                if (existing != null)
                {
                    if (info.layerRules.layerType == CardLayerType.REPLACE)
                    {
                        existing.Replace(info);
                        return existing;
                    }
                    else if (info.layerRules.layerType == CardLayerType.ADD)
                    {
                        existing.AddLayers(info);
                        return existing;
                    }
                }
            }

            mStrengthenList.Add(info);
            return info;
        }

        /// <summary>
        /// Returns the first entry in list order with this uniqueID, or null.
        /// </summary>
        private NextCardStrengthenInfo GetStrengthInfoByUniqueID(int uniqueID)
        {
            foreach(var info in mStrengthenList)
            {
                if(info.layerRules != null && info.layerRules.uniqueID == uniqueID)
                {
                    return info;
                }
            }
            return null;
        }
        public void TriggerSkillLoadStrength(CardSkillData skillData, int sameNums)
        {
            // Indices run from 1 up to, but not including, Max, so slot 0 and the Max slot are
            // never recomputed here.
            for (byte i = 1; i < (byte)CardStrengthenType.Max; i++)
            {
                // The slot is cleared first, so bonuses summed for an earlier skill do not carry
                // over.
                mCardStrengthInfo[i].data.ReSet();
                if (GetStrengthInfo(skillData.type, (CardStrengthenType)i, sameNums, skillData.dmgType, mCardStrengthInfo[i].data))
                {
                    mCardStrengthInfo[i].type = (CardStrengthenType)i;
                }
                else
                {
                    // When nothing matches, the slot is marked None.
                    mCardStrengthInfo[i].type = CardStrengthenType.None;
                    mCardStrengthInfo[i].data.ReSet();
                }
            }
        }
        /// <summary>
        /// 获取强化信息
        /// </summary>
        public IntIntData GetStrengthInfo(CardStrengthenType strgnthenType)
        {
            // Returns the slot's reused data object even when its type is None. The next load
            // resets that object and fills it again.
            return mCardStrengthInfo[(byte)strgnthenType].data;
        }

        /// <summary>
        /// Scans newest first and skips entries that fail the card, type, time, use count,
        /// same-count or damage filters. Each match uses up one counted use. Plain entries add to
        /// both values: (10,5) and (20,5) give (30,10). An ADD-layer entry assigns value1 = value1
        /// × value2 instead of adding, so (3,2) sets value1 to 6, replacing any earlier sum, and
        /// adds 2 to value2.
        /// </summary>
        private bool GetStrengthInfo(CardType cardType, CardStrengthenType strgnthenType, int sameNums, DamageType dmgType, IntIntData strengthenInfo)
        {
            bool result = false;
            long curTime = CUtils.localTimeMS;
            for (int i = mStrengthenList.Count - 1; i >= 0; i--)
            {
                NextCardStrengthenInfo info = mStrengthenList[i];
                if (info.pointCard != CardType.NONE && info.pointCard != cardType)
                {
                    continue;
                }
                if (strgnthenType != info.type || info.validTime < curTime || info.validTimes == 0)
                {
                    continue;
                }
                if (info.needSames > 0 && sameNums < info.needSames)
                {
                    continue;
                }
                if (info.needDmgType != DamageType.None && info.needDmgType != dmgType)
                {
                    continue;
                }
                if (info.validTimes > 0)
                {
                    info.validTimes--;
                }
                result = true;
                if (info.layerRules != null && info.layerRules.layerType == CardLayerType.ADD)
                {
                    strengthenInfo.value1 = info.value1 * info.value2;
                    strengthenInfo.value2 += info.value2;
                }
                else
                {
                    strengthenInfo.value1 += info.value1;
                    strengthenInfo.value2 += info.value2;
                }
            }
            return result;
        }
    }
}
