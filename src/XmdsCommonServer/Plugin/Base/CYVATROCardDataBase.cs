/*
 * Holds a hand of at most TRIGGER_NUM (4) pending cards for one unit. AddCard either appends the
 * new cards or, once the total reaches four, builds a CardTriggerResult from the full hand and
 * keeps the overflow. The RefreshCardInfo and SendTriggerInfo hooks are empty here, so subclasses
 * can override them to publish the hand or the trigger.
 */
using System;
using CommonLang.IO;
using CommonLang;
using XmdsCommonSkill.Plugin.CardSkill;
using XmdsCommonServer.Plugin;
using CommonAI.Zone;
using CommonAI.Data;
using CommonAI.data;
using CommonLang.Log;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.Plugin.Base
{
    public abstract class CYVATROCardDataBase : ICardData
    {
        protected int mCards = 0;
        protected CardType[] mCardData = new CardType[TRIGGER_NUM];
        protected static Logger log = LoggerFactory.GetLogger("CYVATROCardDataBase");
        public static readonly byte TRIGGER_NUM = 4;

        public virtual void RefreshCardInfo(XmdsVirtual unit)
        {
        }

        public virtual void RefreshCardInfo(XmdsVirtual unit, byte[] cardData)
        {
        }

        public virtual void SendTriggerInfo(XmdsVirtual player, CardTriggerResult result, int skillId, byte[] cardData)
        {

        }
        public int GetCardNums()
        {
            return mCards;
        }

        /// <summary>
        /// Empties the hand. The refresh hook is skipped when unit is null, so the reset can happen
        /// without notifying anyone.
        /// </summary>
        public void ReSet(XmdsVirtual unit)
        {
            mCards = 0;
            for (int i = 0; i < TRIGGER_NUM; i++)
            {
                mCardData[i] = CardType.NONE;
            }
            if (unit != null)
            {
                RefreshCardInfo(unit);
            }
        }

        /// <summary>
        /// Example: with hand [A,A], adding 3 of B gives 2+3=5, which is at least 4, so a trigger
        /// fires. The counts are A=2 and B=2. The scan keeps the first strict maximum, so A wins
        /// the tie. The result is [A,A,B,B] with type A and sameNums 2. The new hand is min(3, 1)=1
        /// card, [B]. cardCount has four slots, so CardType values are assumed to be 0..3.
        /// </summary>
        public CardTriggerResult AddCard(XmdsVirtual unit, GenCardData cardData)
        {
            if (mCards + cardData.nums >= TRIGGER_NUM)      //卡牌触发
            {
                CardTriggerResult result = new CardTriggerResult();
                byte[] cardCount = new byte[4];
                for (int i = 0; i < mCards; i++)
                {
                    cardCount[(byte)mCardData[i]]++;
                    result.cardData[i] = (byte)mCardData[i];
                }
                // Only the cards needed to fill the hand to four join the trigger. The rest carry
                // over into the new hand.
                cardCount[(byte)cardData.type] += (byte)(TRIGGER_NUM - mCards);
                byte maxCount = 0;
                byte maxCard = 0;
                for (byte i = 0; i < 4; i++)
                {
                    if (cardCount[i] > maxCount)
                    {
                        maxCount = cardCount[i];
                        maxCard = i;
                    }
                }
                for(int i = mCards; i < TRIGGER_NUM; i++)
                {
                    result.cardData[i] = (byte)cardData.type;
                }
                // The overflow is capped at three, so the next hand never starts already full.
                mCards = Math.Min(TRIGGER_NUM - 1, mCards + cardData.nums - TRIGGER_NUM);
                for (int i = 0; i < mCards; i++)
                {
                    mCardData[i] = cardData.type;
                }
                // maxCount of 1 means all four cards differ, so no type is named. Two or more of a
                // kind names that type.
                result.type = maxCount > 1 ? (CardType)maxCard : CardType.NONE;
                result.sameNums = cardCount[maxCard];
                // This is only reachable if every count is zero. The value is forced to 1 after
                // logging.
                if (result.sameNums < 1)
                {
                    log.Warn("AddCard触发卡牌，sameNums异常：" + result.sameNums + ", type: " + result.type);
                    log.Warn("详情:" + cardCount[0] + ", " + cardCount[1] + ", " + cardCount[2] + ", " + cardCount[3]);
                    result.sameNums = 1;
                }
                // Publishes the four triggered cards first, then the hand that remains.
                RefreshCardInfo(unit, result.cardData);
                RefreshCardInfo(unit);
                return result;
            }
            else      //卡牌不出发
            {
                // The total stays below four in this branch, so the writes stay inside mCardData.
                // A null return tells callers that nothing triggered.
                for (int i = mCards; i < mCards + cardData.nums; i++)
                {
                    mCardData[i] = cardData.type;
                }
                mCards+=cardData.nums;
                RefreshCardInfo(unit);
                return null;
            }
        }
        public CardType GetCardData(int index)
        {
            // Indices outside the current hand read as NONE, not as stale array contents.
            if (index < 0 || index >= mCards) return CardType.NONE;
            return mCardData[index];
        }
    }
}
