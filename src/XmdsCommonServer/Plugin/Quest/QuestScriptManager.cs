/*
 * Keeps a static registry of QuestScript subclasses, keyed by quest ID and by task type, and
 * builds and attaches scripts to players' quests. Init fills the registry once by reflection and
 * must run before CreateQuestScript, or lookups find nothing. CreateQuestScript prefers a quest-ID
 * match over a task-type match. When the quest has a "scene:region" SecretTransfer and the player
 * is in that scene but outside the region, it also makes sure a script exists. That script moves
 * the player to the quest target when they enter the region. ClearQuestScript and
 * QuestStatusChanged then act on the script stored on the player.
 */
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonLang;
using CommonLang.Log;
using CommonLang.Property;
using System;
using System.Collections.Generic;
using XmdsCommon.Plugin;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin.Units;

namespace XmdsCommonServer.Plugin.Quest
{
    public class QuestScriptManager {


        static Logger log = LoggerFactory.GetLogger("QuestScriptManager");
        /// <summary>
        /// Quest ID to script type, filled from QuestListenAttribute.
        /// </summary>
        static HashMap<String, Type> QuestTypes = new HashMap<string, Type>();
        /// <summary>
        /// Task type, stored as int, to script type, filled from QuestTypeListenAttribute.
        /// </summary>
        static HashMap<int, Type> QuestTypeTypes = new HashMap<int, Type>();

        public static void  Init() {
            LoadQuestDll();
        }
        

        static void LoadQuestDll()
        {
            // Either type map being non-empty is taken as "already loaded", so repeated Init calls
            // do not rescan or hit duplicate-key adds.
            if (QuestTypeTypes.Count > 0 || QuestTypes.Count > 0)
                return;
            try
            {
                Type scriptBaseType = typeof(QuestScript);
                // Only non-virtual subtypes are scanned. One class may carry both attributes and
                // be registered in both maps.
                List<Type> subTypes = ReflectionUtil.GetNoneVirtualSubTypes(scriptBaseType);
                foreach (Type type in subTypes)
                {
                    if (!type.IsSubclassOf(scriptBaseType))
                        continue;
                    QuestListenAttribute attr = PropertyUtil.GetAttribute<QuestListenAttribute>(type);
                    if (attr != null)
                    {
                        QuestTypes.Add(attr.quest_id, type);
                    }
                    QuestTypeListenAttribute typeAttr = PropertyUtil.GetAttribute<QuestTypeListenAttribute>(type);
                    if (typeAttr != null)
                    {
                        QuestTypeTypes.Add((int)typeAttr.quest_type, type);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the scan and keeps what was registered so far. A non-empty map
                // then counts as loaded on later calls.
                log.Error("LoadQuestDll : " + e);
            }
        }
        

        
        public static QuestScript CreateQuestScript(String quest_id, XmdsInstancePlayer player)
        {
            QuestData data = player.GetQuest(quest_id);
            QuestScript script = null;
            try
            {
                // Quest data that is missing or malformed fails inside the try, so the error is
                // logged and the method returns whatever script had been built by then, without
                // storing it on the player.
                int task_type = XmdsQuestData.GetTaskType(data);
                string secretTransfer = data.Attributes.Get("SecretTransfer");
				if (QuestTypes.TryGetValue(quest_id, out Type scriptType) || QuestTypeTypes.TryGetValue(task_type, out scriptType))
                {
                    script = ReflectionUtil.CreateInstance(scriptType) as QuestScript;
				}
				if (!string.IsNullOrEmpty(secretTransfer))
                {
                    // Expected as "sceneId:regionFlag". parts[1] is the name of the region flag in
                    // the player's current scene.
                    string[] parts = secretTransfer.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    int sceneId = int.Parse(parts[0]);
                    if (sceneId == (player.Parent as EditorScene).Data.GetID()) 
					{// 2018.3.28添加无人秘境传送。

                        ZoneRegion region = player.Parent.getFlagAs<ZoneRegion>(parts[1]);
                        // Counts only this player, so the result is 1 when the player is already
                        // inside the region and 0 otherwise.
                        int playerCount = region.getObjectsCountInRegion<InstancePlayer>(delegate(InstancePlayer ip) { return ip == player; }, null);

						if (playerCount <= 0)
                        {

                            if (script == null)
                            {
                                // Quests with no registered script get a Quest_Simple here, so the
                                // region hook has a script to live on.
                                script = new Quest_Simple();
                            }

                            // Only the owning player triggers the move, and only while the quest
                            // target is incomplete. A target point in "x:y" form sets the
                            // coordinates; without one, only the scene ID is sent.
                            ZoneRegion.UnitEnterHandler enterHandler = delegate(ZoneRegion rg, InstanceUnit u) {
                                if (u == script.Player)
                                {
                                    QuestData qd = script.Player.GetQuest(quest_id);
                                    if (qd != null)
                                    {
                                        if (!XmdsQuestData.IsTargetComplete(qd))
                                        {
                                            int targetSceneID = XmdsQuestData.GetTargetSceneID(qd);
                                            String targetScenePoint = XmdsQuestData.GetTargetScenePoint(qd);

                                            TransUnitEventB2R transEvent = new TransUnitEventB2R();
                                            transEvent.playerId = script.Player.PlayerUUID;
                                            transEvent.SceneID = targetSceneID;
                                            if (!string.IsNullOrEmpty(targetScenePoint))
                                            {
                                                string[] pt = targetScenePoint.Split(':');
                                                transEvent.TargetX = int.Parse(pt[0]);
                                                transEvent.TargetY = int.Parse(pt[1]);
                                            }
                                            script.Player.queueEvent(transEvent);
                                        }
                                    }
                                }
                            };

                            // The region hook is attached when the script starts and detached when
                            // it is disposed, so it lives only as long as the script.
                            script.DisposeEvent += delegate(QuestScript s)
                            {
                                region.OnUnitEnter -= enterHandler;
                            };

                            script.StartEvent += delegate(QuestScript s)
                            {
                                region.OnUnitEnter += enterHandler;
                            };
                        }
                    }
                }

                if (script != null)
                {
                    // The script is stored on the player under both the quest ID and the task
                    // type, which lets the later lookups by quest ID find it.
                    player.SetQuestScript(quest_id, task_type, script);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Try CreateQuestScript [{0}] Error :{1} ", quest_id, e.ToString()));
            }
			// Null when no type matched and no secret-transfer script was needed, or when an error
			// came before a script was built.
			return script;
        }

        public static void ClearQuestScript(String quest_id, XmdsInstancePlayer player)
        {
            player.RemoveQuestScript(quest_id);
        }
        public static void QuestStatusChanged(String quest_id, XmdsInstancePlayer player, String key, String value)
        {
            QuestScript script = player.GetQuestScript(quest_id);
            if (script != null)
            {
                // Quests without a script ignore status changes.
                script.OnStatusChanged(key, value);
            }
        }
    }


    /// <summary>
    /// 任务执行类的描述符 继承后才能正常使用
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class QuestListenAttribute : Attribute
    {
        /// <summary>
        /// Key in the quest-ID map; a match here wins over a task-type match.
        /// </summary>
        public readonly String quest_id;
        public QuestListenAttribute(String quest_id)
        {
            this.quest_id = quest_id;
        }
    }

    /// <summary>
    /// 任务执行类的描述符 继承后才能正常使用
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class QuestTypeListenAttribute : Attribute
    {
        /// <summary>
        /// Key in the task-type map, cast to int; it applies to any quest of this type with no
        /// quest-ID script.
        /// </summary>
        public readonly XmdsQuestData.TaskType quest_type;
        public QuestTypeListenAttribute(XmdsQuestData.TaskType q_type)
        {
            quest_type = q_type;
        }
    }

}
