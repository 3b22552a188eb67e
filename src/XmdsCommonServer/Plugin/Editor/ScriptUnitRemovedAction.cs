/*
 * Event-editor action that queues a zone-wide client notice that a unit was removed, by default
 * for the unit most recently killed.
 */
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using CommonLang.Property;
using XmdsCommon.Message;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("Xmds脚本-通知客户端删除", "Xmds扩展")]
    public class ScriptUnitRemovedAction : AbstractAction
    {
        [DescAttribute("单位")]
        public UnitValue Unit = new UnitValue.LastKilled();

        public override string ToString()
        {
            return string.Format("Xmds脚本-通知客户端删除单位({0})", Unit);
        }

        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            InstanceUnit unit = Unit.GetValue(api, args);
            // Any unit type qualifies; when no unit resolves, nothing is queued.
            if (unit != null)
            {
                api.ZoneAPI.queueEvent(new ScriptRemoveUnitEventsB2C(unit));
            }
        }
    }
}
