/*
 * Drives a server-side monster on top of the guard AI: it leashes itself to its spawn point, picks
 * targets inside its guard range, wanders when idle and resets itself on the way home. The
 * constructor reads both guard radii and, only in scenes whose SceneHard is "Normal-World", a
 * wander config and the first wander timer. onUpdate runs the base update and then updateIdle,
 * which spends that timer. updateBackToOrgin uses the hate system either to switch to another
 * hated unit or to send the monster home. guard and onAddEnemy both favour units whose
 * XmdsUnitProperties.GameStatusType is positive.
 */
using System.Collections.Generic;
using CommonAI;
using CommonAI.Zone.Helper;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Formula;
using XmdsCommon.Plugin;
using CommonLang;
using CommonLang.Vector;
using CommonAI.Data;

namespace XmdsCommonServer.Plugin.Units
{
    public class XmdsInstanceMonster : InstanceGuard
    {
        /// <summary>
        /// 巡逻范围限制
        /// </summary>
        private float mGuardRangeLimit;
        /// <summary>
        /// 巡逻的范围
        /// </summary>
        private float mGuardRange;

        /// <summary>
        /// 随机巡逻走动停止时间限制，之后会随机走到某个停留点
        /// </summary>
        private TimeExpire<int> mIdleMoveHoldTime;

        /// <summary>
        /// 怪物的静态表的ID
        /// </summary>
        public int MonsterID
        {
            get { return mMonsterID; }
            set { mMonsterID = value; }
        }
        /// <summary>
        /// Holds the value behind MonsterID; it stays 0 until something assigns it.
        /// </summary>
        private int mMonsterID = 0;
        /// <summary>
        /// 巡逻的配置结构
        /// </summary>
        private WanderConfig mWanderConfig = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="info"></param>
        /// <param name="level"></param>
        /// <param name="force"></param>
        public XmdsInstanceMonster(InstanceZone zone, UnitInfo info, string name, int force, int level)
            : base(zone, info, name, force, level)
        {
            // updateBackToOrgin only leashes the monster when this limit is larger than
            // mGuardRange.
            mGuardRangeLimit = info.GuardRangeLimit;
            mGuardRange = info.GuardRange;

            // The wander setup only runs when the scene has Data. Without it, mWanderConfig and
            // mIdleMoveHoldTime stay null and updateIdle never moves the unit.
            if ((zone as Plugin.Scene.XmdsServerScene).Data != null)
            {
                XmdsServerSceneData sceneData = ((zone as Plugin.Scene.XmdsServerScene).Data.Properties as XmdsSceneProperties).ServerSceneData;
                // Scenes whose SceneHard is not "Normal-World" leave wandering off in the same
                // way.
                if (sceneData.SceneHard == "Normal-World")
                {
                    mWanderConfig = ((info.Properties as XmdsUnitProperties).WanderConfigData as WanderConfig);

                    // The unit's own WanderConfigData takes precedence. The XmdsConfig values are
                    // used only when it is missing or is not a WanderConfig.
                    if (mWanderConfig == null)
                    {
                        mWanderConfig = new WanderConfig();
                        mWanderConfig.MaxHoldTimeMS = XmdsConfig.Instance.MAX_HOLD_TIMEMS;
                        mWanderConfig.MinHoldTimeMS = XmdsConfig.Instance.MIN_HOLD_TIMEMS;
                        mWanderConfig.MaxMoveTimeMS = XmdsConfig.Instance.MAX_MOVE_TIMEMS;
                        mWanderConfig.MinMoveTimeMS = XmdsConfig.Instance.MIN_MOVE_TIMEMS;
                        mWanderConfig.WanderRange = XmdsConfig.Instance.WANDE_RRANGE;
                    }
                    //需要随机走动
                    if (mWanderConfig.MaxHoldTimeMS > 0)
                    {
                        // The first hold time is drawn from the configured min/max range. When
                        // MaxHoldTimeMS is 0 or below, no timer is made and the monster never
                        // wanders.
                        mIdleMoveHoldTime = new TimeExpire<int>(Parent.RandomN.Next(mWanderConfig.MinHoldTimeMS, mWanderConfig.MaxHoldTimeMS));
                    }
                }
            }
        }
        protected override void onUpdate(bool slowRefresh)
        {
            base.onUpdate(slowRefresh);
            // updateIdle runs after the base update, so it sees this tick's action status and
            // combat state.
            updateIdle();
        }
        /// <summary>
        /// 获取仇恨系统
        /// </summary>
        /// <returns></returns>
        public HateSystem getHateSystem()
        {
            return mHateSystem;
        }
        /// <summary>
        /// 怪物返回出生点
        /// </summary>
        protected override void OnBackToOrgin()
        {
            base.OnBackToOrgin();
        }

        public void AddEnemy(InstanceUnit target)
        {
            // Calling base.onAddEnemy directly skips this class's override, so the GameStatusType
            // priority check does not apply to enemies added here.
            base.onAddEnemy(target, false, AttackReason.Normal);
        }
        public override void doSomething()
        {
            base.doSomething();
        }

        /// <summary>
        /// 是否是怪物类型
        /// </summary>
        public override bool IsMonster
        {
            get { return true; }
        }
        /// <summary>
        /// 返回出生点循环，保证出生点限制
        /// </summary>
        protected override void updateBackToOrgin()
        {
            // A finished back-to-position state is dropped so it is not looked at again.
            if (mBackToPosition != null)
            {
                if (mBackToPosition.IsDone)
                {
                    mBackToPosition = null;
                }
            }
            // The leash check runs no more often than mNextCheckGuardLimit triggers.
            if (mGuardRangeLimit > mGuardRange)
            {
                if (mNextCheckGuardLimit != null && mNextCheckGuardLimit.IsTrigger())
                {
                    // The 1.5 margin adds slack to the limit. For example, with a limit of 20 the
                    // monster only reacts once it is more than 21.5 from its spawn.
                    float max = mGuardRangeLimit + 1.5f;
                    //当前月出生点距离超出范围-回归出生点
                    if (!CMath.includeRoundPoint(X, Y, max, mOrginPosition.X, mOrginPosition.Y))
                    {
                        //清目标历史状态
                        mHateSystem.forceRemoveAtkTraget();
                        // The hate list is rebuilt against the limit around the spawn point. If
                        // nothing is left (result ≤ 0) the monster goes home; otherwise it drops
                        // its current chase and follows the top hated unit.
                        if (mHateSystem.updateHateList(mGuardRangeLimit, mOrginPosition) <= 0)
                        {
                            backToOrgin();
                        }
                        else
                        {
                            mTracingTarget = null;
                            followAndAttack(mHateSystem.GetHated(), AttackReason.Normal);
                        }
                    }
                    else
                    {
                        //周围环境重置，继续进攻
                        if (mTracingTarget != null)
                        {
                            // The target is dropped when it is inactive or when its body circle no
                            // longer touches a circle of radius mGuardRangeLimit around the
                            // monster. If no hate is left the monster goes home; otherwise it
                            // chases the next hated unit.
                            if ((!mTracingTarget.IsActive) || (!CMath.intersectRound(X, Y, mGuardRangeLimit,
                                        mTracingTarget.TargetUnit.X, mTracingTarget.TargetUnit.Y,
                                        mTracingTarget.TargetUnit.BodyHitSize)))
                            {
                                mHateSystem.Remove(mTracingTarget.TargetUnit);
                                if (mHateSystem.getHateSize() <= 0)
                                {
                                    //怪物回归出生点
                                    backToOrgin();
                                }
                                else
                                {
                                    mTracingTarget = null;
                                    followAndAttack(mHateSystem.GetHated(), AttackReason.Normal);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 怪物处于待机的时候，随机主动走动,只有警戒状态的怪物才会走动
        /// </summary>
        protected virtual void updateIdle()
        {
            // Wandering needs all of these at once: normal action status, the ability to move, no
            // combat state, and a hold timer that expires during this update interval.
            if (this.CurrentActionStatus == UnitActionStatus.Normal && Moveable &&
                (Virtual as XmdsVirtual).CombatState == BattleStatus.None &&
                    mIdleMoveHoldTime != null && mIdleMoveHoldTime.Update(Parent.UpdateIntervalMS))
            {
                // The hold timer is restarted with a new random wait. The monster then walks for a
                // random move time within WanderRange.
                mIdleMoveHoldTime.Reset(Parent.RandomN.Next(mWanderConfig.MinHoldTimeMS, mWanderConfig.MaxHoldTimeMS));
                idleMove(Parent.RandomN.Next(mWanderConfig.MinMoveTimeMS, mWanderConfig.MaxMoveTimeMS), mWanderConfig.WanderRange);
            }
        }
        public override void guardInPosition(Vector2 pos)
        {
            // The monster virtual's state reset is skipped for dead units.
            if (!IsDead())
            {
                DoUnitStateReset();
            }
            // monster 状态切换的时候重置
            if (CurrentState is StateIdleMove && pos == mOrginPosition)
            {
                base.guardInPosition(new Vector2(X, Y));
            }
            else
            {
                base.guardInPosition(pos);
            }
        }
        private void DoUnitStateReset()
        {
            if (Virtual is XmdsVirtual_Monster monster)
            {
                monster.DoUnitStateReset();
            }
        }
        /// <summary>
        /// 设置的视野半径
        /// </summary>
        /// <param name="r"></param>
        public void SetGuardRange(float r)
        {
            // Only a round-body view trigger can be resized. With any other trigger, mGuardRange
            // stays as it is as well.
            if (mViewTrigger is ViewTriggerRoundBody)
            {
                mGuardRange = r;
                (mViewTrigger as ViewTriggerRoundBody).SetLookRange(r);
            }
        }
        protected override void onNewStateBeginChange(State old_state, ref State new_state)
        {
            // On entering the return-home state, units with Attributes only have their buffs
            // cleared. All other units also refill HP and MP and restart MP recovery first.
            if (new_state is StateBackToPosition)
            {
                //回到出生点，清除物理免疫

                if (Info.Attributes != null && Info.Attributes.Length > 0)
                {
                    clearBuffs("code");
                }
                else
                {
                    AddHP(MaxHP);
                    AddMP(MaxMP, null, true);
                    Virtual.StartRecoverMP(true);
                    clearBuffs("code");
                }
            }
            base.onNewStateBeginChange(old_state, ref new_state);
        }

        public override InstanceUnit.BuffState AddBuff(BuffTemplate buff, InstanceUnit sender, int pointMaxOverLayer = 0, bool forever = false, bool bMaxOverlayer = false, int buffExt = 0, bool isControlBuf = false, bool bMaxRest = false, int addLayers = 0)
        {
            // Bosses refuse monster control buffs unless the buff is marked forceAdd. The null
            // return means no buff state was created.
            if (!buff.forceAdd && Virtual.IsBoss() && XmdsInstanceUtils.IsControlBuff_Monster(buff))
            {
                return null;
            }
            return base.AddBuff(buff, sender, pointMaxOverLayer, forever, bMaxOverlayer, buffExt, isControlBuf, bMaxRest, addLayers);
        }

        public override void InitSkills(LaunchSkill baseSkill, LaunchSkill[] skills)
        {
            // Calls that arrive before the virtual has finished its own skill setup are ignored,
            // so skills are only set up once that is done.
            if (Virtual == null || !(Virtual as XmdsVirtual).IsFinishSkillInit())
                return;
            base.InitSkills(baseSkill, skills);
        }


        /// <summary>
        /// Scans the skills from last to first, skipping the default skill and any skill on
        /// cooldown, and returns the first one that is active and done. If DefaultSkill is null,
        /// every skill is skipped and the result is null.
        /// </summary>
        protected InstanceUnit.SkillState GetAvailableSkillExceptDefaultSkill()
        {
            InstanceUnit.SkillState find = null;
            List<InstanceUnit.SkillState> list = SkillStatus as List<InstanceUnit.SkillState>;
            for (int index = list.Count - 1; index >= 0; index--)
            {
                InstanceUnit.SkillState state = list[index];
                if (DefaultSkill == null || state.Data.ID == DefaultSkill.ID) continue;
                if (state.IsCD) continue;
                if (state.IsActive && state.IsDone)
                {
                    find = state;
                    break;
                }
            }
            return find;
        }

        public override void guard()
        {
            // A monster with no skills just idles and gives up its chase.
            if (IsNoneSkill)
            {
                mTracingTarget = null;
                startIdle();
            }
            else
            {
                if (Info.GuardRange > 0.0f)
                {
                    {
                        // Distances are compared squared. Candidates are gathered within
                        // Info.GuardRange but kept only within mGuardRange, which SetGuardRange
                        // can change, so the smaller of the two radii applies.
                        float guardRangSqua = mGuardRange * mGuardRange;
                        // A monster whose own GameStatusType is positive ranks units with a
                        // positive GameStatusType above all others.
                        bool iamSpecial = Info.Properties is XmdsUnitProperties && ((XmdsUnitProperties)Info.Properties).GameStatusType > 0;
                        // 优先城攻击巡逻范围内第一个玩家
                        InstanceUnit min = null;
                        float min_len = float.MaxValue;
                        bool isSpecial = false;
                        Parent.ForEachNearObjects(
                            X,
                            Y,
                            Info.GuardRange,
                            delegate (InstanceUnit u, ref bool cancel)
                            {
                                var len = MathVector.getDistanceSquare(u.X, u.Y, X, Y);
                                if (len > guardRangSqua) return;
                                if (!Parent.IsAttackable(this, u, SkillTemplate.CastTarget.ENEMY, AttackReason.Normal, Info))
                                {
                                    return;
                                }
                                // Once a special unit is found, only other special units can
                                // replace it, and only when closer. For example, an ordinary unit
                                // at distance 3 loses to a special unit at distance 10.
                                if (iamSpecial && u.Info.Properties is XmdsUnitProperties && ((XmdsUnitProperties)u.Info.Properties).GameStatusType > 0)
                                {
                                    if (isSpecial)
                                    {
                                        if (len < min_len)
                                        {
                                            min = u;
                                            min_len = len;
                                        }
                                    }
                                    else
                                    {
                                        min = u;
                                        min_len = len;
                                        isSpecial = true;
                                    }
                                }
                                else
                                {
                                    // The nearest ordinary unit is kept only while no special unit
                                    // has been found.
                                    if (!isSpecial && min_len > len)
                                    {
                                        min_len = len;
                                        min = u;
                                    }
                                }
                            });
                        if (min != null)
                        {
                            // The chosen unit is attacked right away; the base guard logic runs
                            // only when no unit qualified.
                            changeState(new StateFollowAndAttack(this, min, SkillTemplate.CastTarget.ENEMY), false);
                            return;
                        }
                    }
                }
                base.guard();
            }
        }
        public override bool tryLaunchRandomSkillAndCancelCurrentSkill(InstanceUnit target, bool autoFocusNearTarget = false)
        {
            // The monster never switches to a random skill on this path.
            return false;
        }
        protected override void onResetAI()
        {
            // The chase target is cleared before doSomething so the AI picks its action again from
            // scratch.
            mTracingTarget = null;
            doSomething();
        }

        protected override void Disposing()
        {
            mIdleMoveHoldTime = null;
            mWanderConfig = null;
            base.Disposing();
        }
        protected override void doHitAttack(InstanceUnit attacker, AttackSource source)
        {
            base.doHitAttack(attacker, source);

            // The death hit-move state is entered only for a unit that has died, whose source has
            // OutClientState 1, whose Weight is below the default weight, and whose attack has an
            // enabled killHitMove.
            if (IsDead() && source.OutClientState == 1 && Weight < XmdsConstConfig.DEFAULT_WEIGHT && source.Attack.killHitMove != null  && source.Attack.killHitMove.enable)
            {
                AttackProp.HitMoveType moveType = source.Attack.killHitMove.moveType;
                changeState(new StateDeadFuckFuck(this, source, attacker, moveType), true);
            }
        }
        protected override void onBack2PositionStart()
        {
            (Virtual as XmdsVirtual_Monster).changeRunSpeed4back();
        }
        protected override void onBack2PositionEnd()
        {
            (Virtual as XmdsVirtual_Monster).onBack2PositionEnd();
        }

        protected override void onAddEnemy(InstanceUnit target, bool group, AttackReason reason)
        {
            // Reads the current target from a follow-and-attack or skill state; other states leave
            // it null.
            var cur_state = CurrentState;
            InstanceUnit cur_target = null;
            if (cur_state is StateFollowAndAttack)
            {
                cur_target = ((StateFollowAndAttack)cur_state).TargetUnit;
            }
            else if (cur_state is StateSkill)
            {
                cur_target = ((StateSkill)cur_state).TargetUnit;
            }
            if (cur_target != null && cur_target.Info.Properties is XmdsUnitProperties && ((XmdsUnitProperties)cur_target.Info.Properties).GameStatusType > 0)
            {
                // While the current target has a positive GameStatusType, a new enemy is accepted
                // only if its GameStatusType is strictly higher. For example, with a current
                // target of 1, a new enemy of 1 is ignored and one of 2 goes to the base logic.
                if (!(target.Info.Properties is XmdsUnitProperties && ((XmdsUnitProperties)target.Info.Properties).GameStatusType > ((XmdsUnitProperties)cur_target.Info.Properties).GameStatusType))
                {
                    return;
                }
            }
            base.onAddEnemy(target, group, reason);
        }
    }
}
