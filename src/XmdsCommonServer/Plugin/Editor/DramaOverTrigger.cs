/*
 * Adds two event-editor elements. One is a trigger that fires when a scene reports that a player's
 * drama script has ended. The other is a string value that reads back the drama ID which that
 * trigger stored on the adapter before running its actions.
 */
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonLang.Property;
using System;
using XmdsCommon.Message;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("某个玩家的剧情脚本已结束", "Xmds扩展")]
    public class DramaOverTrigger : AbstractTrigger
    {

        public override void Listen(EventTriggerAdapter api, EventArguments args)
        {
            EventArguments newArgs = args.Clone();
            XmdsCommonServer.Plugin.Scene.XmdsServerScene scene = api.ZoneAPI as XmdsCommonServer.Plugin.Scene.XmdsServerScene;
            // Every object action in the scene passes through this handler, and only
            // PlayerDramaEndAction goes on. The one cloned argument set is reused for every
            // firing, and each firing overwrites its triggering unit.
            InstanceZone.OnHandleObjectActionHandler  handler = (unit, action) =>
            {
                if (action is PlayerDramaEndAction)
                {
                    newArgs.TriggingUnit = unit as InstanceUnit;
                    // Stored before TestAndDoAction so that TriggingDramaID values read by the
                    // actions see this firing's drama ID.
                    api.SetAttribute("TriggingDramaID", (action as PlayerDramaEndAction).dramaId);
                    api.TestAndDoAction(newArgs);
                }
            };
            scene.OnHandleObjectAction += handler;
            // Unsubscribes when the adapter is disposed, so a disposed trigger no longer reacts to
            // scene actions.
            api.OnDisposed += delegate(EventTriggerAdapter a)
            {
                scene.OnHandleObjectAction -= handler;
            };
        }

        public override string ToString()
        {
            return string.Format("某个玩家的剧情脚本已结束");
        }
    }

    [DescAttribute("触发中的剧情ID", "Xmds扩展")]
    public class TriggingDramaID : CommonAI.Zone.ZoneEditor.EventTrigger.StringValue
    {
        public override string ToString()
        {
            return string.Format("触发中的剧情ID");
        }

        /// <summary>
        /// The stored attribute is read with "as String", so the result is null before any drama
        /// has ended or when the stored value is not a string.
        /// </summary>
        public override String GetValue(IEditorValueAdapter api, EventArguments args)
        {
            return api.GetAttribute("TriggingDramaID") as String;
        }
    }
}
