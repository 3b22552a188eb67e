/*
 * A quest script with empty start and dispose hooks, for quests that need only the base helpers
 * and events.
 */
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.Plugin.Units;

namespace XmdsCommonServer.Plugin.Quest
{
    public class Quest_Simple : QuestScript
    {
        protected override void OnDispose()
        {
        }

        protected override void OnStart()
        {
        }
    }
}
