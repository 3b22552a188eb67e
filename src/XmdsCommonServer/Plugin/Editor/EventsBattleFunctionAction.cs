/*
 * Event-editor action that starts the battle function configured by EventID for a player unit,
 * which by default is the unit that fired the trigger.
 */
using CommonAI.data;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using CommonLang.Property;
using XmdsCommon;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("Xmds扩展事件-触发特殊战斗事件", "Xmds扩展")]
    public class EventsBattleFunctionAction : CommonAI.Zone.EventTrigger.AbstractAction
    {
        [DescAttribute("单位")]
        public UnitValue Unit = new UnitValue.Trigging();
        [DescAttribute("事件ID")]
        public int EventID = 0;
        public override string ToString()
        {
            return string.Format("Xmds扩展事件-{0}触发特殊战斗事件", Unit);
        }

        public override void DoAction(CommonAI.Zone.EventTrigger.EventTriggerAdapter api, CommonAI.Zone.EventTrigger.EventArguments args)
        {
            InstancePlayer player = Unit.GetValue(api, args) as InstancePlayer;
            if (player != null)
            {
                // Units that are not players are ignored. The player's XmdsVirtual is passed as
                // both of the two unit arguments.
                BattleFunction.GetInstance().TriggrBattleFunction(EventID, player.Virtual as XmdsVirtual, player.Virtual as XmdsVirtual);
            }
        }
    }
}
