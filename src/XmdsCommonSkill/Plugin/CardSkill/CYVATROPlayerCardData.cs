/*
 * Sends a player's card state to the client as network messages. Both RefreshCardInfo overloads
 * fill a four-slot message and send it. SendTriggerInfo reports a triggered card skill together
 * with the card slots to show.
 */
using CommonLang;
using CommonLang.Log;
using CommonAI.Data;
using CommonAI.Zone;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommon.CYVATROModule.Interface;
using CommonAI.ZoneServer.CYVATROModule;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Formula;
using XmdsCommonServer.XLS.Data;
using XmdsCommonServer.Plugin.CardSkill.PlayerCardSkill;
using XmdsCommonServer.Plugin.Base;

namespace XmdsCommonSkill.Plugin.CardSkill
{
    public class CYVATROPlayerCardData : CYVATROCardDataBase
    {
        public override void RefreshCardInfo(XmdsVirtual player)
        {
            RefreshCardInfo msg = new RefreshCardInfo();
            for (int i = 0; i < 4; i++)
            {
                // Slots past the current card count are sent as CardType.NONE; with 2 cards held,
                // slots 2 and 3 are NONE.
                if(i < mCards)
                    msg.cardData[i] = (byte)mCardData[i];
                else
                    msg.cardData[i] = (byte)CardType.NONE;
            }
            player.SendMsgToPlayer(msg, false);
        }

        public override void RefreshCardInfo(XmdsVirtual player, byte[] cardData)
        {
            RefreshCardInfo msg = new RefreshCardInfo();
            for (int i = 0; i < 4; i++)
            {
                // The given array must have at least four entries.
                msg.cardData[i] = cardData[i];
            }
            player.SendMsgToPlayer(msg, false);
        }

        public override void SendTriggerInfo(XmdsVirtual player, CardTriggerResult result, int skillId, byte[] cardData)
        {
            PlayerLaunchCardSkill msg = new PlayerLaunchCardSkill();
            msg.cardSkill = skillId;
            msg.type = result.type;
            // The layer shown to the client is the number of matching cards that fired the skill.
            msg.layer = result.sameNums;
            msg.cardData = cardData;
            player.SendMsgToPlayer(msg, false);
        }
    }
}
