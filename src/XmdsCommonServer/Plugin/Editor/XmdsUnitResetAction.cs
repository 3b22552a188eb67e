/*
 * Event-editor action that calls Reset on a player's XmdsVirtual, by default for the last killed
 * unit, so that all battle state is cleared. Units that are not players are ignored.
 */
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using CommonLang.Property;
using XmdsCommon.Message;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("Xmds扩展事件-通知战斗服重置所有状态", "Xmds扩展")]
    public class XmdsUnitResetAction : AbstractAction
    {
        [DescAttribute("单位")]
        public UnitValue Unit = new UnitValue.LastKilled();
        public override string ToString()
        {
            return string.Format("Xmds扩展事件-重置指定单位{0}所有状态", Unit);
        }

        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            InstancePlayer player = Unit.GetValue(api, args) as InstancePlayer;
            if (player != null)
            {
                (player.Virtual as XmdsVirtual).Reset();
            }
        }
    }
}
