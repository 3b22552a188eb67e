using System.Collections.Generic;
using CommonAI.Zone.Helper;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// A player's quest as the game server sends it, and helpers that read quest attributes.
    /// </summary>
    public class XmdsQuestData
    {
        /// <summary>
        /// Kind of quest (the TaskType attribute); quest scripts listen by kind.
        /// </summary>
        public enum TaskType
        {
        }

        /// <summary>
        /// Set when the quest is ready: its script is created.
        /// </summary>
        public const string Attribute_InitOK = "InitOK";
        /// <summary>
        /// "1" when the quest's target is complete.
        /// </summary>
        public const string Attribute_SubState = "SubState";

        private const string Attribute_TaskType = "TaskType";
        private const string Attribute_TargetID = "TargetID";
        private const string Attribute_TargetSceneID = "TargetSceneID";
        private const string Attribute_TargetScenePoint = "TargetScenePoint";

        public string TaskID;
        /// <summary>
        /// "1" = accepted and in progress.
        /// </summary>
        public string TaskState;
        public List<QuestAttribute> Attributes = new List<QuestAttribute>();

        public static int GetTaskType(QuestData qd)
        {
            return GetInt(qd, Attribute_TaskType);
        }

        /// <summary>
        /// Template id of the quest's target unit.
        /// </summary>
        public static int GetTargetID(QuestData qd)
        {
            return GetInt(qd, Attribute_TargetID);
        }

        public static bool IsTargetComplete(QuestData qd)
        {
            return qd.Attributes.Get(Attribute_SubState) == "1";
        }

        public static int GetTargetSceneID(QuestData qd)
        {
            return GetInt(qd, Attribute_TargetSceneID);
        }

        /// <summary>
        /// The point "x:y" in the target scene; absent leaves the choice to the game server.
        /// </summary>
        public static string GetTargetScenePoint(QuestData qd)
        {
            return qd.Attributes.Get(Attribute_TargetScenePoint);
        }

        private static int GetInt(QuestData qd, string key)
        {
            int ret;
            int.TryParse(qd.Attributes.Get(key), out ret);
            return ret;
        }
    }

    /// <summary>
    /// One attribute of a quest.
    /// </summary>
    public class QuestAttribute
    {
        public string Key;
        public string Value;
    }
}
