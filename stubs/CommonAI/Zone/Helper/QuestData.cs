// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonLang;

namespace CommonAI.Zone.Helper
{
    public enum QuestState
    {
        NONE,
        QUEST_IN_PROGRESS,
    }

    /// <summary>
    /// A quest a player holds: its id, state and string attributes.
    /// </summary>
    public class QuestData
    {
        public readonly string QuestID;
        public QuestState State;
        public readonly HashMap<string, string> Attributes = new HashMap<string, string>();

        public QuestData(string questID)
        {
            this.QuestID = questID;
        }
    }
}
