/*
 * Drives an NPC built on the guard AI whose combat role depends on its unit type and force. It
 * counts as battleable, active and attackable only when it is neither a Guard nor an NPC_Quest and
 * its force is not 0; otherwise it is treated as nature. Its leash sends it straight home whenever
 * it strays too far or loses its target, with no switching to other hated units. On the way home
 * it refills HP and MP and clears its buffs.
 */
using CommonAI.Zone.Instance;
using CommonAI.Zone;
using XmdsCommon.Plugin;
using CommonAI.Zone.Helper;
using CommonLang;
using CommonAI.Zone.Formula;

namespace XmdsCommonServer.Plugin.Units
{
    public class XmdsInstanceNPC : InstanceGuard
    {
        ///<summary>
        /// 是否大地图怪
        ///</summary>
        private bool mIsBattleable;

        /// <summary>
        /// 巡逻范围限制
        /// </summary>
        private float mGuardRangeLimit;

        /// <summary>
        /// 巡逻的范围
        /// </summary>
        private float mGuardRange;
        public override bool IsNature
        {
            get
            {
                return !mIsBattleable;
            }
        }
        public override bool IsActive
        {
            get
            {
                return mIsBattleable;
            }
        }

        public override bool IsAttackable
        {
            get
            {
                return mIsBattleable;
            }
        }
        public XmdsInstanceNPC(InstanceZone zone, UnitInfo info, string name, int force, int level)
            : base(zone, info, name, force, level)
        {
            // A force of 0 makes the NPC non-battleable whatever its unit type.
            mIsBattleable = (info.UType != UnitInfo.UnitType.Guard) && (info.UType != UnitInfo.UnitType.NPC_Quest);
            if (force == 0)
            {
                mIsBattleable = false;
            }
            mGuardRangeLimit = info.GuardRangeLimit;
            mGuardRange = info.GuardRange;
        }
        /// <summary>
        /// 返回出生点循环，保证出生点限制
        /// </summary>
        protected override void updateBackToOrgin()
        {
            if (mBackToPosition != null)
            {
                if (mBackToPosition.IsDone)
                {
                    mBackToPosition = null;
                }
            }

            // Leashing applies only when there is a spawn point and the limit is larger than the
            // guard range. The check is throttled by mNextCheckGuardLimit and, unlike the monster,
            // adds no margin to the limit.
            if (mOrginPosition != null && mGuardRangeLimit > mGuardRange)
            {
                if (mNextCheckGuardLimit != null && mNextCheckGuardLimit.IsTrigger())
                {
                    //当前月出生点距离超出范围-回归出生点
                    if (!CMath.includeRoundPoint(X, Y, mGuardRangeLimit, mOrginPosition.X, mOrginPosition.Y))
                    {
                        backToOrgin();
                    }
                    else
                    {
                        //周围环境重置，继续进攻
                        if (mTracingTarget != null)
                        {
                            // An inactive target, or one whose body no longer touches the limit
                            // circle around the NPC, sends it home instead of to another enemy.
                            if ((!mTracingTarget.IsActive) || (!CMath.intersectRound(X, Y, mGuardRangeLimit,
                                        mTracingTarget.TargetUnit.X, mTracingTarget.TargetUnit.Y,
                                        mTracingTarget.TargetUnit.BodyHitSize)))
                            {
                                backToOrgin();
                            }
                        }
                    }
                }
            }       			
        }
        /// <summary>
        /// 设置的视野半径
        /// </summary>
        /// <param name="r"></param>
        public void SetGuardRange(float r)
        {
            if (mViewTrigger is ViewTriggerRoundBody)
            {
                mGuardRange = r;
                (mViewTrigger as ViewTriggerRoundBody).SetLookRange(r);
            }
        }

        protected override void onNewStateBeginChange(State old_state, ref State new_state)
        {
            if (new_state is StateBackToPosition)
            {
                // Every return home refills HP and MP, restarts MP recovery and clears buffs,
                // whatever the unit's attributes.
                AddHP(MaxHP);
                AddMP(MaxMP, null, true);
                Virtual.StartRecoverMP(true);
                clearBuffs("code");
            }
            base.onNewStateBeginChange(old_state, ref new_state);
        } 
		public override void InitSkills(LaunchSkill baseSkill, LaunchSkill[] skills)
        {
            // Skill setup is ignored until the virtual has finished its own skill setup.
            if (Virtual == null || !(Virtual as XmdsVirtual).IsFinishSkillInit())
                return;
            base.InitSkills(baseSkill, skills);
        }
        public override bool tryLaunchRandomSkillAndCancelCurrentSkill(InstanceUnit target, bool autoFocusNearTarget = false)
        {
            // Random skill switching is always refused.
            return false;
        }
    }
}
