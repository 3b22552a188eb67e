/*
 * Provides two editor trigger pieces. The trigger subscribes to the scene's combat-state event and
 * runs its actions with the changed unit as the trigging unit. The action marks a player unit
 * ready.
 */
using CommonLang.Property;
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using CommonLang;
using CommonAI.Zone.Instance;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.Plugin.Units;
using CommonAI.Data;
using CommonAI.Zone;
using XmdsCommonServer.Plugin;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("某个单位进入战斗", "Xmds扩展 - 战斗")]
    public class XmdsUnitCombatStateChanged : AbstractTrigger
    {
        public override void Listen(EventTriggerAdapter api, EventArguments args)
        {
            // One cloned argument set is reused, with TriggingUnit overwritten on each event.
            EventArguments targs = args.Clone();
            XmdsServerScene scene = api.ZoneAPI as XmdsServerScene;
            XmdsServerScene.CombatStateChangeHandler handler = delegate(InstanceUnit unit, BattleStatus status) {
                // A status of None is ignored; any other status counts as entering battle.
                if (status != BattleStatus.None)
                {
                    targs.TriggingUnit = unit;
                    api.TestAndDoAction(targs);
                }
            };
            scene.OnCombatStateChange += handler;
            // Unsubscribing on dispose stops the scene from calling a trigger that is gone.
            api.OnDisposed += delegate(EventTriggerAdapter a) {
                scene.OnCombatStateChange -= handler;
            };
        }
        public override string ToString()
        {
            return string.Format("某个单位进入战斗");
        }
    }


    // 激活玩家
    [DescAttribute("激活单位", "Xmds扩展 - 战斗")]
    public class XmdsPlayerReady : AbstractAction
    {
        [DescAttribute("玩家")] 
        public UnitValue Player = new UnitValue.Trigging();

        /// <summary>
        /// Only XmdsInstancePlayer units are readied; anything else is ignored.
        /// </summary>
        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            XmdsInstancePlayer player = Player.GetValue(api, args) as XmdsInstancePlayer;
            if (player != null) player.PlayerReady();
        }
        public override string ToString()
        {
            return string.Format("激活单位{0}", Player);
        }
    }
}
