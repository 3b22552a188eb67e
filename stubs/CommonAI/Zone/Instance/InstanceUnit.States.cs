// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonLang;
using CommonLang.Vector;

namespace CommonAI.Zone.Instance
{
    public partial class InstanceUnit
    {
        /// <summary>
        /// What a unit is doing. The unit holds one at a time (changeState).
        /// </summary>
        public class State
        {
            public readonly InstanceUnit unit;
            public readonly InstanceZone zone;
            internal bool mBlocked;
            private bool mStopped;

            public State(InstanceUnit unit)
            {
                this.unit = unit;
                this.zone = unit.Parent;
            }

            /// <summary>True once the state has finished its work.</summary>
            public bool IsDone { get; protected set; }

            /// <summary>True while the state is running.</summary>
            public virtual bool IsActive
            {
                get { return !IsDone && !mStopped; }
            }

            /// <summary>True for states that attack.</summary>
            public virtual bool IsAttack
            {
                get { return false; }
            }

            /// <summary>True when the unit refused this state or it was replaced.</summary>
            public bool IsBlock()
            {
                return mBlocked || mStopped;
            }

            /// <summary>May new_state replace this one?</summary>
            public virtual bool onBlock(State new_state)
            {
                return true;
            }

            protected virtual void onStart()
            {
            }

            protected virtual void onUpdate()
            {
            }

            protected virtual void onStop()
            {
            }

            internal void doStart()
            {
                mStopped = false;
                onStart();
            }

            internal void doUpdate()
            {
                onUpdate();
            }

            internal void doStop()
            {
                mStopped = true;
                onStop();
            }

            /// <summary>
            /// One straight step toward (x, y) at the unit's move speed; true when within stop.
            /// </summary>
            protected bool stepTo(float x, float y, float stop)
            {
                float dist = CMath.getDistance(unit.X, unit.Y, x, y);
                if (dist <= stop)
                {
                    return true;
                }
                if (unit.IsCannotMove)
                {
                    return false;
                }
                float step = Math.Min(dist - stop, unit.MoveSpeedSEC * zone.UpdateIntervalMS / 1000f);
                unit.setPos(unit.X + (x - unit.X) * step / dist, unit.Y + (y - unit.Y) * step / dist);
                unit.faceTo(x, y);
                return dist - step <= stop;
            }
        }

        /// <summary>
        /// A state the player's controls cannot replace.
        /// </summary>
        public interface IStateNoneControllable
        {
            State AsState();
        }

        /// <summary>
        /// A unit trigger that fired (passed to IFormula.OnTriggerStart).
        /// </summary>
        public class TriggerState
        {
            public UnitTriggerTemplate Data;
        }

        public class StateIdle : State
        {
            public StateIdle(InstanceUnit unit)
                : base(unit)
            {
            }
        }

        public class StateDead : State
        {
            public StateDead(InstanceUnit unit, InstanceUnit attacker)
                : base(unit)
            {
                Attacker = attacker;
            }

            public InstanceUnit Attacker { get; private set; }

            public override bool onBlock(State new_state)
            {
                return !unit.IsDead();
            }
        }

        /// <summary>
        /// Casting a skill: at the first update the attack hits the target, then the unit idles.
        /// </summary>
        public class StateSkill : State
        {
            private bool mHit;

            public StateSkill(InstanceUnit unit, SkillState skill, InstanceUnit target)
                : base(unit)
            {
                Skill = skill;
                TargetUnit = target;
            }

            public SkillState Skill { get; private set; }
            public InstanceUnit TargetUnit { get; private set; }
            public SkillTemplate SkillData { get { return Skill.Data; } }
            public bool IsControlMoveable { get { return false; } }
            public bool IsCancelableByMove { get { return true; } }
            public bool IsCancelableBySkill { get { return true; } }

            public override bool IsAttack
            {
                get { return true; }
            }

            public Vector2 GetMoveToPos()
            {
                return new Vector2(unit.X, unit.Y);
            }

            public bool setMoveTo(float x, float y)
            {
                return false;
            }

            /// <summary>
            /// Stops the cast; the unit takes next (or idles).
            /// </summary>
            public void block(State next = null)
            {
                IsDone = true;
                if (unit.CurrentState == this)
                {
                    unit.changeState(next != null ? next : new StateIdle(unit), true);
                }
            }

            protected override void onUpdate()
            {
                if (!mHit)
                {
                    mHit = true;
                    if (TargetUnit != null && !TargetUnit.IsDead())
                    {
                        AttackSource source = new AttackSource(SkillData.Attack);
                        source.FromSkillState = Skill;
                        source.FromSkillType = Skill.GetSkillType();
                        source.FromExpectTarget = SkillData.ExpectTarget;
                        TargetUnit.hitAttack(unit, source);
                    }
                }
                IsDone = true;
                if (unit.CurrentState == this && !unit.IsDead())
                {
                    unit.startIdle(true);
                }
            }
        }

        /// <summary>
        /// Walking in a straight line to a point; mOnEnd is told on arrival.
        /// </summary>
        public class StateMove : State
        {
            internal Func<StateMove, bool> mOnEnd;

            public StateMove(InstanceUnit unit, float x, float y)
                : base(unit)
            {
                TargetX = x;
                TargetY = y;
            }

            public float TargetX { get; private set; }
            public float TargetY { get; private set; }

            protected override void onUpdate()
            {
                if (stepTo(TargetX, TargetY, 0))
                {
                    IsDone = true;
                    if (mOnEnd == null || !mOnEnd(this))
                    {
                        if (unit.CurrentState == this)
                        {
                            unit.startIdle();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Following an object: Move while farther than Distance, Hold (onUpdateFollowed) within.
        /// </summary>
        public class StateFollow : State
        {
            public enum MoveState
            {
                Hold,
                Move,
            }

            protected InstanceZoneObject target;
            public readonly MoveAI MoveAI;

            public StateFollow(InstanceUnit unit, InstanceZoneObject target, int holdTime = 0)
                : base(unit)
            {
                this.target = target;
                MoveAI = new MoveAI(unit, true, -1);
                FollowState = MoveState.Move;
                Distance = unit.BodyBlockSize + (target is InstanceUnit ? (target as InstanceUnit).BodyBlockSize : 0);
            }

            public MoveState FollowState { get; private set; }
            public float Distance { get; set; }

            public override bool IsActive
            {
                get { return base.IsActive && target != null && target.Enable; }
            }

            protected override void onUpdate()
            {
                if (target == null)
                {
                    return;
                }
                if (CMath.includeRoundPoint(unit.X, unit.Y, Distance, target.X, target.Y))
                {
                    FollowState = MoveState.Hold;
                    onUpdateFollowed(target);
                }
                else
                {
                    if (FollowState != MoveState.Move)
                    {
                        FollowState = MoveState.Move;
                        onChangedToMove(target);
                    }
                    if (MoveAI.Target != target)
                    {
                        MoveAI.FindPath(target);
                    }
                    MoveAI.Update();
                }
            }

            protected virtual void onUpdateFollowed(IPositionObject target)
            {
            }

            protected virtual void onChangedToMove(IPositionObject target)
            {
            }
        }

        /// <summary>
        /// Following a leader (a team leader or a master).
        /// </summary>
        public class VStateFollowLeader : StateFollow
        {
            public VStateFollowLeader(InstanceUnit unit, InstanceZoneObject target, int holdTime)
                : base(unit, target, holdTime)
            {
            }
        }

        /// <summary>
        /// Chasing a target and launching a skill at it once in range.
        /// </summary>
        public class StateFollowAndAttack : State
        {
            private readonly SkillTemplate.CastTarget mExpectTarget;
            private readonly bool mAutoFocusNearTarget;

            public StateFollowAndAttack(InstanceUnit unit, InstanceUnit target, SkillTemplate.CastTarget expectTarget, bool autoFocusNearTarget = false)
                : base(unit)
            {
                TargetUnit = target;
                mExpectTarget = expectTarget;
                mAutoFocusNearTarget = autoFocusNearTarget;
            }

            public InstanceUnit TargetUnit { get; private set; }

            public override bool IsActive
            {
                get { return base.IsActive && TargetUnit != null && TargetUnit.IsActive; }
            }

            public override bool IsAttack
            {
                get { return true; }
            }

            protected override void onUpdate()
            {
                if (!IsActive)
                {
                    IsDone = true;
                    unit.startIdle();
                    return;
                }
                SkillState skill = unit.getRandomLaunchableExpectSkill(TargetUnit, mExpectTarget, AttackReason.Default, true);
                if (skill != null)
                {
                    unit.launchSkill(skill, new LaunchSkillParam(TargetUnit.ID, null, mAutoFocusNearTarget));
                }
                else
                {
                    float range = unit.DefaultSkill != null ? unit.GetSkillAttackRange(unit.DefaultSkill) : unit.BodyBlockSize;
                    stepTo(TargetUnit.X, TargetUnit.Y, range + TargetUnit.BodyHitSize);
                }
            }
        }

        /// <summary>
        /// Walking back to a point (a guard going home).
        /// </summary>
        public class StateBackToPosition : StateMove
        {
            public StateBackToPosition(InstanceUnit unit, Vector2 pos)
                : base(unit, pos.X, pos.Y)
            {
            }
        }

        /// <summary>
        /// A progress bar (picking an object or oneself); done is told when it fills.
        /// </summary>
        public class StatePickObject : State
        {
            public delegate bool CheckTargetActive(InstanceUnit unit, InstanceZoneObject target, ref string reason);

            private readonly Action<InstanceUnit, InstanceZoneObject> mDone;
            private CheckTargetActive mCheck;
            private int mPassTimeMS;

            public StatePickObject(InstanceUnit unit, InstanceZoneObject target, int timeMS, Action<InstanceUnit, InstanceZoneObject> done, string status)
                : base(unit)
            {
                Target = target;
                TotalTimeMS = timeMS;
                Status = status;
                mDone = done;
            }

            public InstanceZoneObject Target { get; private set; }
            public int TotalTimeMS { get; private set; }
            public string Status { get; private set; }

            public void SetCheckTargetAcvite(CheckTargetActive check)
            {
                mCheck = check;
            }

            protected override void onUpdate()
            {
                string reason = null;
                if (mCheck != null && !mCheck(unit, Target, ref reason))
                {
                    IsDone = true;
                    unit.startIdle();
                    return;
                }
                mPassTimeMS += zone.UpdateIntervalMS;
                if (mPassTimeMS >= TotalTimeMS)
                {
                    IsDone = true;
                    if (mDone != null)
                    {
                        mDone(unit, Target);
                    }
                    if (unit.CurrentState == this)
                    {
                        unit.startIdle();
                    }
                }
            }
        }

        /// <summary>
        /// Playing an action for a fixed time; the stop-once callbacks run when it ends.
        /// </summary>
        public class ForceStateActionTime : State
        {
            private readonly List<Action<InstanceUnit, State>> mStopOnce = new List<Action<InstanceUnit, State>>();
            private int mPassTimeMS;

            public ForceStateActionTime(InstanceUnit unit, float timeSEC, string actionName)
                : base(unit)
            {
                TimeMS = (int)(timeSEC * 1000);
                ActionName = actionName;
            }

            public int TimeMS { get; private set; }
            public string ActionName { get; private set; }

            public void AddStopOnce(Action<InstanceUnit, State> action)
            {
                mStopOnce.Add(action);
            }

            public override bool onBlock(State new_state)
            {
                return IsDone || new_state is StateDead;
            }

            protected override void onUpdate()
            {
                mPassTimeMS += zone.UpdateIntervalMS;
                if (mPassTimeMS >= TimeMS)
                {
                    IsDone = true;
                    unit.startIdle();
                }
            }

            protected override void onStop()
            {
                Action<InstanceUnit, State>[] actions = mStopOnce.ToArray();
                mStopOnce.Clear();
                foreach (Action<InstanceUnit, State> action in actions)
                {
                    action(unit, this);
                }
            }
        }
    }
}
