// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.Instance;
using CommonLang.Protocol;

namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// Where the game server's quest calls enter a zone. The handlers update the player's quests
    /// and raise the zone's quest events.
    /// </summary>
    public abstract class IQuestAdapter
    {
        public readonly InstanceZone Zone;

        public IQuestAdapter(InstanceZone zone)
        {
            this.Zone = zone;
        }

        public abstract void DoAcceptQuest(string playerUUID, string quest, string args = null);

        public abstract void DoCommitQuest(string playerUUID, string quest, string args = null);

        public abstract void DoDropQuest(string playerUUID, string quest, string args = null);

        public abstract void DoUpdateQuestStatus(string playerUUID, string quest, string key, string value);

        public abstract void DoSendMsgToPlayer(string playerUUID, IMessage msg);

        protected void OnQuestAcceptedHandler(string playerUUID, string quest)
        {
            Zone.doQuestAccepted(playerUUID, quest);
        }

        protected void OnQuestCommittedHandler(string playerUUID, string quest)
        {
            Zone.doQuestCommitted(playerUUID, quest);
        }

        protected void OnQuestDroppedHandler(string playerUUID, string quest)
        {
            Zone.doQuestDropped(playerUUID, quest);
        }

        protected void OnQuestStatusChangedHandler(string playerUUID, string quest, string key, string value)
        {
            Zone.doQuestStatusChanged(playerUUID, quest, key, value);
        }
    }
}
