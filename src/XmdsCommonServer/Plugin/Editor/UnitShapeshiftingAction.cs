/*
 * Editor trigger action that turns a guard unit into another unit template. It queues a timed
 * pre-animation state on the guard. When that state stops, it spawns the template at the guard's
 * position with the same name, force, level and direction, copies the HP ratio, and has the new
 * unit follow and attack the guard's target. The guard is removed after the new unit is spawned.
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
using static CommonAI.Zone.SkillTemplate;
using CommonAI.Zone.Attributes;

namespace XmdsCommonServer.Plugin.Editor
{
    [DescAttribute("添加变身单位", "Xmds扩展 - 战斗")]
    public class UnitShapeshiftingAction : AbstractAction
    {
        [DescAttribute("单位")] 
        public readonly UnitValue Unit = new UnitValue.Trigging();

        [DescAttribute("变身前动作持续时间(秒)")]
        public RealValue PreAnimationTimeSEC = new RealValue.VALUE();

        [DescAttribute("变身前动作")]
        public string PreAnimationName = null;
        [DescAttribute("变身后模板ID")]
        [TemplateIDAttribute(typeof(UnitInfo))]
        public int ShapeshiftingTemplateID = 0;

        public override string ToString()
        {
            return string.Format("添加({0})->变身({1})", Unit, ShapeshiftingTemplateID);
        }

        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            // Only guards are handled. Any other unit, or none, ends the action.
            InstanceGuard unit = Unit.GetValue(api, args) as InstanceGuard;
            if (unit == null)
            {
                return;
            }
            InstanceUnit.ForceStateActionTime state = new InstanceUnit.ForceStateActionTime(unit, PreAnimationTimeSEC.GetValue(api, args), PreAnimationName);
            // The stop callback runs once. Spawning comes before removal so the source's position,
            // HP and target can still be read.
            state.AddStopOnce(delegate(InstanceUnit owner, InstanceUnit.State stoppedState) {
                addShapeshifting(api, args, unit);
                api.ZoneAPI.RemoveObject(unit);
            });
            unit.queueState(state);
        }
        private void addShapeshifting(EventTriggerAdapter api, EventArguments args, InstanceGuard src)
        {
            UnitInfo template = api.ZoneAPI.Templates.getUnit(ShapeshiftingTemplateID);
            InstanceGuard unit = api.ZoneAPI.AddUnit(template, src.Name, src.Force, src.Level, src.X, src.Y, src.Direction) as InstanceGuard;
            // CurrentHP_Pct is scaled by 0.01. For example, 40 × 0.01 × MaxHP 5000 = 2000 HP.
            unit.CurrentHP = CUtils.CastInt(src.CurrentHP_Pct * 0.01f * unit.MaxHP);
            InstanceUnit target = src.TracingTarget;
            if (target != null)
            {
                // The new unit attacks only if the original unit was tracing a target.
                unit.queueState(new InstanceUnit.StateFollowAndAttack(unit, target, CastTarget.TARGET_UNIT, false));
            }
        }
    }
}
