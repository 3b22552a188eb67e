/*
 * Event-editor action that looks up another event in the same trigger group by the configured name
 * and resets its time task, doing nothing when no event has that name.
 */
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonLang.Property;
using System;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("Xmds扩展事件-事件计时器重置", "Xmds扩展")]
    public class ResetTriggerTimerAction : AbstractAction
    {
        [DescAttribute("重置触发器名字")]
        public String TriggerName = null;

        [DescAttribute("触发器")]
        public override string ToString()
        {
            return string.Format("Xmds扩展事件-重置计时器");
        }

        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            // Only events in this adapter's own group are searched.
            EventTriggerAdapter trigger = api.Group.GetEditEvent(TriggerName);
            if (trigger != null)
            {
                trigger.ResetTimeTask();
            }
        }
    }
}
