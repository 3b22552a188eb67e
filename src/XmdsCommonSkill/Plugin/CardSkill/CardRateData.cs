/*
 * Holds two small data types for card drawing: a timed change to a card type's draw weight, and a
 * request to add a number of cards of one type.
 */
using CommonAI.Data;
using CommonLang;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonSkill.Plugin.CardSkill
{
    public class CardRateChgData
    {
        public int uniqueID;
        public CardType cardType;
        public CardRateChgType chgType;
        public bool isPrecent = true;
        public short value;
        /// <summary>
        /// -1 is the value kept when no use count is given.
        /// </summary>
        public short validTimes = -1;
        public long validTime;

        /// <summary>
        /// Copies every field except uniqueID, so the target keeps its own id.
        /// </summary>
        public void copy(CardRateChgData data)
        {
            cardType = data.cardType;
            chgType = data.chgType;
            isPrecent = data.isPrecent;
            value = data.value;
            validTimes = data.validTimes;
            validTime = data.validTime;
        }
    }

    public class GenCardData
    {
        public CardType type;
        public byte nums;

        public GenCardData(CardType type, int nums)
        {
            this.type = type;
            // nums is narrowed to a byte, so 300 becomes 44.
            this.nums = (byte)nums;
        }
    }
}
