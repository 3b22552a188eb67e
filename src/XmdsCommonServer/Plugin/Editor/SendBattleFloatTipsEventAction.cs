/*
 * Event-editor action that sends a battle float-tip event of the configured type to one player, by
 * default the unit that fired the trigger. Units that are not players are ignored.
 */
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using CommonLang.Property;
using System;
using XmdsCommon.Message;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("Xmds扩展事件-发送战中飘字事件", "Xmds扩展")]
    public class SendBattleFloatTipsEventAction : AbstractAction
    {
        [DescAttribute("单位")]
        public UnitValue Unit = new UnitValue.Trigging();
        [DescAttribute("飘字类型")]
        public BattleFloatTipsType Type = new BattleFloatTipsType();
        public override string ToString()
        {
            return string.Format("Xmds扩展事件-向{0}发送战中飘字事件", Unit);
        }

        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            InstancePlayer player = Unit.GetValue(api, args) as InstancePlayer;
            if (player != null)
            {
                BattleFloatTipsEventB2C tipsEvent = new BattleFloatTipsEventB2C();
                // Each call builds a fresh event that holds only the configured type and sends it
                // through the player's XmdsVirtual.
                tipsEvent.Type = Type;
                (player.Virtual as XmdsVirtual).SendBattleFloatTipsEventB2C(tipsEvent);
            }
        }
    }
}
