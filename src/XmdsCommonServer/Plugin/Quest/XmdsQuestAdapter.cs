/*
 * Quest adapter for the scene. It turns each accept, commit, drop and status-update request into a
 * direct call to the matching base-class handler, passing only the player UUID and quest, plus the
 * key and value for status updates. The optional args string is dropped. Sending a message to a
 * player does nothing. QuestScript.QuestFailed and QuestAccomplish reach the scene's adapter
 * through DoDropQuest and DoCommitQuest.
 */
using System.Runtime.CompilerServices;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Helper;
using CommonLang.Protocol;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.Plugin.Units;

namespace XmdsCommonServer.Plugin.Quest
{
    public class XmdsQuestAdapter : IQuestAdapter
    {
        public XmdsQuestAdapter(XmdsServerScene zone)
            : base(zone)
        {

        }

        public override void DoAcceptQuest(string playerUUID, string quest, string args = null)
        {
            OnQuestAcceptedHandler(playerUUID, quest);
        }

        public override void DoCommitQuest(string playerUUID, string quest, string args = null)
        {
            OnQuestCommittedHandler(playerUUID, quest);
        }

        public override void DoDropQuest(string playerUUID, string quest, string args = null)
        {
            OnQuestDroppedHandler(playerUUID, quest);
        }

        public override void DoUpdateQuestStatus(string playerUUID, string quest, string key, string value)
        {
            OnQuestStatusChangedHandler(playerUUID, quest, key, value);
        }
        public override void DoSendMsgToPlayer(string playerUUID, IMessage msg)
        {

        }
    }
}
