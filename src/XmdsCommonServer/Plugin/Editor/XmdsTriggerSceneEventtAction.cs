/*
 * Event-editor action that queues a TriggerSceneEventB2R on a player, which carries the player's
 * UUID and the configured event ID string, so that the game server runs that scene event for the
 * player.
 */
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using CommonLang.Property;
using System;
using XmdsCommon.Message;
using XmdsCommonServer.Message;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("Xmds扩展事件-通知游戏服触发场景事件", "Xmds扩展")]
    public class XmdsTriggerSceneEventtAction : AbstractAction
    {
        [DescAttribute("单位")]
        public UnitValue Unit = new UnitValue.LastKilled();
        [DescAttribute("事件ID")]
        public String EventID = null;
        public override string ToString()
        {
            return string.Format("Xmds扩展事件-通知服务端玩家单位{0}触发场景事件{1}", Unit, EventID);
        }

        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            InstancePlayer player = Unit.GetValue(api, args) as InstancePlayer;
            if (player != null)
            {
                TriggerSceneEventB2R eventB2R = new TriggerSceneEventB2R();
                eventB2R.playerId = player.PlayerUUID;
                // EventID is copied as it stands, so if it was never set the event carries null.
                eventB2R.EventID = this.EventID;
                player.queueEvent(eventB2R);
            }
        }
    }
}
