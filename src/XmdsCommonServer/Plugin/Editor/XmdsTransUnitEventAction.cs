/*
 * Event-editor action that asks the server to move a player to a given scene and coordinate. The
 * request is queued on the player as a TransUnitEventB2R that carries the player's UUID, and the
 * move itself is left to whoever handles that event.
 */
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using CommonLang.Property;
using XmdsCommon.Message;
using XmdsCommonServer.Message;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("Xmds扩展事件-通知服务端传送单位", "Xmds扩展")]
    public class XmdsTransUnitEventAction : AbstractAction
    {
        [DescAttribute("单位")]
        public UnitValue Unit = new UnitValue.LastKilled();
        [DescAttribute("目的地场景ID")]
        public int SceneID = 0;
        [DescAttribute("场景坐标X")]
        public int X = 0;
        [DescAttribute("场景坐标Y")]
        public int Y = 0;
        public override string ToString()
        {
            return string.Format("Xmds扩展事件-通知服务端传送单位{0}至场景{1},坐标：X = {2} Y = {3}",
                Unit, SceneID, X, Y);
        }

        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            // Units that are not players are ignored and nothing is queued.
            InstancePlayer player = Unit.GetValue(api, args) as InstancePlayer;
            if (player != null)
            {
                TransUnitEventB2R eventB2R = new TransUnitEventB2R();
                eventB2R.playerId = player.PlayerUUID;
                eventB2R.SceneID = this.SceneID;
                eventB2R.TargetX = X;
                eventB2R.TargetY = Y;
                player.queueEvent(eventB2R);
            }
        }
    }
}
