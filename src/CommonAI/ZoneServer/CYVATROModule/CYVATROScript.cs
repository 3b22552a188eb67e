/*
 * Picks a random card type for a player by weight, with an optional doubling.
 * CYVATROCardRateModule keeps a list of temporary rate changes limited by expiry time and use
 * count; each draw resets CardWeigthExt from the player's base card weights, applies the live
 * changes newest first, then samples a type and rolls for a double. CardWeigthExt holds per-type
 * weights, flags for types whose weight was set outright, and per-type double chances. Update
 * removes spent changes, and AddChanges merges changes that share a positive uniqueID.
 */
using CommonAI.Data;
using CommonLang;
using CommonLang.Log;
using System;
using System.Collections.Generic;
using XmdsCommonSkill.Plugin.CardSkill;

namespace CommonAI.ZoneServer.CYVATROModule
{
    /**
     * 卡牌概率计算逻辑
     */
    public class CYVATROCardRateModule
    {
        protected static Logger log = LoggerFactory.GetLogger("CYVATROCardRateModule");
        private String mUniqueInfo;

        /// <summary>
        /// Changes are appended, and GetRandomCardType walks them from the end, so newer entries
        /// are applied first.
        /// </summary>
        private List<CardRateChgData> mCardRateChgLists = new List<CardRateChgData>();
        private CardWeigthExt mCardWeightExt = new CardWeigthExt();

        public CYVATROCardRateModule() { }

        public void initUniqueInfo(String uniqueInfo) {
            mUniqueInfo = uniqueInfo;
        }

        public void Update()
        {
            // Walking backwards keeps RemoveAt from skipping the entry that slides into the
            // removed slot.
            for (int i = mCardRateChgLists.Count - 1; i >= 0; i--)
            {
                CardRateChgData data = mCardRateChgLists[i];
                // A change ends when its time has passed or its use count reaches zero; a negative
                // count is never decremented, so such a change is limited only by time.
                if (data.validTime <= CUtils.localTimeMS || data.validTimes == 0)
                {
                    mCardRateChgLists.RemoveAt(i);
                }
            }
        }

        public void AddChanges(CardRateChgData data)
        {
            // With a positive uniqueID an existing entry is updated in place through copy; a
            // uniqueID of zero or below always appends, so those changes stack.
            if (data.uniqueID > 0)
            {
                for (int i = 0; i < mCardRateChgLists.Count; i++)
                {
                    CardRateChgData existing = mCardRateChgLists[i];
                    if (existing.uniqueID == data.uniqueID)
                    {
                        existing.copy(data);
                        return;
                    }
                }
            }
            mCardRateChgLists.Add(data);
        }

        public GenCardData GetRandomCardType(CardSkillData[] playerCardSkill)
        {
            // Weights are rebuilt from the base values on every draw because the changes below
            // mutate them.
            mCardWeightExt.Reset(playerCardSkill);
             for (int i = mCardRateChgLists.Count-1; i >= 0; i--)
                {
                    CardRateChgData data = mCardRateChgLists[i];
                    if (data.validTime < CUtils.localTimeMS || data.validTimes == 0)
                    {
                        continue;
                    }
                    // The use is consumed even when the check below then ignores this change.
                    if (data.validTimes > 0)
                    {
                        data.validTimes--;
                    }
                    // Once a type, or NONE standing for all types, has been Set by a newer change,
                    // older changes to it are ignored, so the newest Set wins.
                    if (mCardWeightExt.GetSetFlag(data.cardType) || mCardWeightExt.GetSetFlag(CardType.NONE))
                    {
                        continue;
                    }
                    if (data.chgType == CardRateChgType.Double)
                    {
                        mCardWeightExt.AddDoubleRate(data.cardType, data.value);
                    }
                    else
                    {
                        // For a percent change with value 2500 and a base weight of 400, the
                        // result is 2500 × 0.0001 × 400 = 100.
                        int value = GetWeightFinalValue(playerCardSkill, data.cardType, data);
                        if (data.chgType == CardRateChgType.Add)
                        {
                            mCardWeightExt.AddWeight(data.cardType, value);
                        }
                        else if (data.chgType == CardRateChgType.Del)
                        {
                            mCardWeightExt.AddWeight(data.cardType, -value);
                        }
                        else if (data.chgType == CardRateChgType.Set)
                        {
                            mCardWeightExt.SetWeight(data.cardType, value);
                        }
                    }
                }

                GenCardData cardData = mCardWeightExt.GetWeightIndex();
                if (cardData == null) {
                    log.Error("CYVATROCardRateModule GetRandomCardType异常：" + mCardWeightExt.ToString() + ", " + (mUniqueInfo == null ? "null" : mUniqueInfo));
                }
                return cardData;
        }

        /// <summary>
        /// Draws from the player's base weights only; stored rate changes and double chances play
        /// no part.
        /// </summary>
        public CardType GetCardByWeight(CardSkillData[] playerCardSkill, bool random)
        {
           mCardWeightExt.Reset(playerCardSkill);
           return mCardWeightExt.GetCardOnlyByWeight(random);
        }

        private int GetWeightFinalValue(CardSkillData[] playerCardSkill, CardType cardType, CardRateChgData data)
        {
            // Percent values are in units of 0.0001 of the base weight, so 10000 means the full
            // base weight.
            if(data.isPrecent)
            {
                return CUtils.CastInt(data.value * 0.0001f * playerCardSkill[(byte)cardType].GetWeight());
            }
            return data.value;
        }
    }

    public class CardWeigthExt
    {
        protected static Logger log = LoggerFactory.GetLogger("CardWeigthExt");

        /**
         * 权值
         */
        protected int[] cardWeight = new int[(byte)CardType.Max + 1];
        /// <summary>
        /// Marks types whose weight came from SetWeight, which shields them from later changes and
        /// from the NONE override.
        /// </summary>
        private bool[] weightFlag = new bool[(byte)CardType.Max + 1];
        /// <summary>
        /// Double chance per type, compared against a roll taken modulo GlobalData.RATE_BASE.
        /// </summary>
        private int[] doubleRate = new int[(byte)CardType.Max + 1];


        public override string ToString()
        {
            return "CardWeigthExt: " + cardWeight[0].ToString() + ", " + cardWeight[1].ToString() + ", " + cardWeight[2].ToString() + ", " + cardWeight[3].ToString();
        }

        /// <summary>
        /// Reads indices 0 through Max inclusive, so cardSkill must hold at least Max + 1 entries.
        /// </summary>
        public void Reset(CardSkillData[] cardSkill)
        {
            for (byte i = 0; i <= (byte)CardType.Max; i++)
            {
                cardWeight[i] = cardSkill[i].GetWeight();
                weightFlag[i] = false;
                doubleRate[i] = 0;
            }
        }

        public bool GetSetFlag(CardType type)
        {
            return weightFlag[(byte)type];
        }

        public void AddWeight(CardType type, int value)
        {
            cardWeight[(byte)type] += value;
        }

        public void SetWeight(CardType type, int value)
        {
            cardWeight[(byte)type] = value;
            weightFlag[(byte)type] = true;
        }

        public void AddDoubleRate(CardType type, int value)
        {
            doubleRate[(byte)type] += value;
        }

        public GenCardData GetWeightIndex()
        {
            int rateCount = 0;
            // Only indices below Max are drawable; when NONE has been Set, every type not Set
            // itself takes the weight stored at index Max.
            for (int i = 0; i < (byte)CardType.Max; i++)
            {
                if (!weightFlag[i] && weightFlag[(byte)CardType.NONE])
                {
                    cardWeight[i] = cardWeight[(byte)CardType.Max];
                }
                rateCount += cardWeight[i];
            }
            if (rateCount <= 0) {
                log.Warn("概率出问题了!");
                // With a zero or negative total the draw falls back to a uniform type with no
                // doubling.
                return new GenCardData((CardType)(byte)(GlobalData.gRandom.Next() % (byte)CardType.Max), 1);
            }
              
            // Example: weights 10, 20, 30 give a total of 60; a roll of 25 passes type 0 leaving
            // 15, which is below 20, so type 1 is chosen.
            int nowRate = GlobalData.gRandom.Next() % rateCount;
            for (int i = 0; i < (byte)CardType.Max; i++)
            {
                if (nowRate < cardWeight[i])
                {
                    // The chosen type's double chance is added to the one stored for NONE.
                    bool isDouble= GlobalData.gRandom.Next() % GlobalData.RATE_BASE < doubleRate[i] + doubleRate[(byte)CardType.NONE];
                    return new GenCardData((CardType)(byte)i, isDouble ? 2 : 1);
                }
                nowRate -= cardWeight[i];
            }
            return null;
        }

        public CardType GetCardOnlyByWeight(bool random)
        {
            if (random)
            {
                int rateCount = 0;
                for (int i = 0; i < (byte)CardType.Max; i++)
                {
                    rateCount += cardWeight[i];
                }
                if (rateCount <= 0) {
                    log.Error("卡牌总权重为0 ： " + rateCount);
                    return (CardType)(byte)(GlobalData.gRandom.Next() % (byte)CardType.Max);
                }

                int nowRate = GlobalData.gRandom.Next() % rateCount;
                for (int i = 0; i < (byte)CardType.Max; i++)
                {
                    if (nowRate < cardWeight[i])
                    {
                        return (CardType)(byte)i;
                    }
                    nowRate -= cardWeight[i];
                }
                return CardType.NONE;
            }
            else
            {
                // Non-random mode takes the highest weight, keeping the lowest index on ties, and
                // returns NONE when no weight is above zero.
                int maxValue = 0;
                int index = -1;
                for (int i = 0; i < (byte)CardType.Max; i++)
                {
                    if (maxValue < cardWeight[i])
                    {
                        maxValue = cardWeight[i];
                        index = i;
                    }
                }
                return (CardType)(index == -1 ? (byte)CardType.NONE : (byte)index);
            }
        }
    }
}
