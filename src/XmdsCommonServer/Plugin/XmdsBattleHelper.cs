/*
 * Battle helpers for units in a zone: finding a summoned unit's owner, picking the nearest
 * attackable unit or visiting every attackable unit inside a circle, reading a per-level value
 * from an array, and writing to a shared logger. Every method is static and keeps no state apart
 * from the logger. Both range queries filter the same way, with the zone's IsAttackable check and
 * then a point-in-circle test. One sorts the matches and keeps the closest, while the other calls
 * an action on each match.
 */
using System;
using CommonAI.Data;
using CommonAI.Zone.Instance;
using CommonLang.Log;
using XmdsCommon.Plugin;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonLang;
using static CommonAI.Zone.SkillTemplate;
using CommonAI.Zone.Helper;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using XmdsCommonServer.XLS;
using XmdsCommonServer.XLS.Data;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Scene;



namespace XmdsCommonServer.Plugin
{
    /// <summary>
    /// 战斗帮助类
    /// </summary>
    public class XmdsBattleHelper
    {        
        protected static Logger log = LoggerFactory.GetLogger("XmdsBattleSkill");

        /// <summary>
        /// Scales src by percent before the int cast, so 200 with 0.15 gives 30.
        /// </summary>
        private static int GetPercentValue(float src, float percent)
        {
            return CUtils.CastInt(src * percent);
        }

        //召唤兽获取召唤者
        public static XmdsVirtual GetSummonMaster(XmdsVirtual summonunit)
        {
            XmdsVirtual master = null;
            ISummonedUnit summon = summonunit.mUnit as ISummonedUnit;
            if (summon != null && summon.SummonerUnit != null && summon.SummonerUnit.IsActive)
            {
                master = XmdsZoneServerFactory.ToVirtual(summon.SummonerUnit);
            }
            return master;
        }

        public static InstanceUnit GetNearestFirstTarget(InstanceUnit unit, float x, float y, int range, CastTarget exceptTarget, AttackReason reason, InstanceUnit ingore = null)
        {
            InstanceUnit target = null;
            // The candidate list is taken from a pool and given back when the using block ends, so
            // only the chosen unit may be kept past this block.
            using (var list = ListObjectPool<InstanceUnit>.AllocAutoRelease())
            {
                unit.Parent.getObjectsRoundRange<InstanceUnit>(
                    (InstanceZoneObject obj, float dx, float dy, float dr) =>
                    {
                        InstanceUnit o = obj as InstanceUnit;
                        if (o != ingore && o.Parent.IsAttackable(unit, o, exceptTarget, reason, unit.Info))
                        {
                            return CMath.includeRoundPoint(dx, dy, dr, o.X, o.Y);
                        }
                        return false;
                    }, x, y, range, list, unit.AoiStatus);

                if (list.Count > 0)
                {
                    // Sorting by distance to (x, y) puts the closest match first; with no match
                    // the result stays null.
                    list.Sort(new ObjectSorterNearest<InstanceUnit>(x, y));
                    target = list[0];
                }
            }
            return target;
        }

        public static void ForEachRangedAttackableTargets(InstanceUnit unit, float x, float y, int range, CastTarget exceptTarget, AttackReason reason, Action<InstanceUnit> do_action)
        {
            unit.Parent.ForEachNearObjects<InstanceZoneObject>(x, y, range, (InstanceZoneObject o, ref bool cancel) =>
            {
                if (o is InstanceUnit)
                {
                    InstanceUnit target = o as InstanceUnit;
                    if (target.Parent.IsAttackable(unit, target, exceptTarget, reason, unit.Info))
                    {
                        // The circle test uses the query centre and range, so any unit the
                        // near-object search yields outside the radius is dropped; cancel is never
                        // set, so every match is visited.
                        if (CMath.includeRoundPoint(x, y, range, target.X, target.Y))
                        {
                            do_action(target);
                        }
                    }
                }
            });
        }

        public static bool BuffIsStealthAbility(XmdsBuffProperties.XmdsBuffAbility ability)
        {
            bool isstealth = false;
            if (ability == XmdsBuffProperties.XmdsBuffAbility.STEALTH)
            {
                isstealth = true;
            }
            return isstealth;
        }

        /// <summary>
        /// Level lv reads formula[lv-1], and levels past the end reuse the last entry: with {10,
        /// 20, 30}, lv 2 gives 20 and lv 5 gives 30. An lv below 1 or an empty array logs an error
        /// and yields 0.
        /// </summary>
        public static int GetTargetFormulaValue(int lv, int[] formula, int skill)
        {
            int reslut = 0;
            int index = lv - 1;
            if (index < 0 || formula.Length == 0)
            {
                LogError(string.Format("GetTargetFormulaValue Error:skill id = {0} lv = {1}", skill, lv));
            }
            else if (index < formula.Length)
            {
                reslut = formula[index];
            }
            else
            {
                reslut = formula[formula.Length - 1];
            }
            return reslut;
        }

        public static void LogError(string text)
        {
            log.Error(text); 
        }

        public static void LogWarn(string text)
        {
            log.Warn(text); 
        }

    }

}
