// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonLang;
using CommonLang.Vector;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A unit that guards its place (monsters, NPCs): it keeps its origin, chases what it is told
    /// to attack and walks back home.
    /// </summary>
    public class InstanceGuard : InstanceUnit
    {
        protected State mBackToPosition;
        protected Vector2 mOrginPosition;
        protected GuardTimer mNextCheckGuardLimit;
        protected StateFollowAndAttack mTracingTarget;
        protected object mViewTrigger;

        public InstanceGuard(InstanceZone zone, UnitInfo info, string name, int force, int level)
            : base(zone, info, name, force, level)
        {
            mViewTrigger = new ViewTriggerRoundBody(info.GuardRange);
            mNextCheckGuardLimit = new GuardTimer(GUARD_LIMIT_CHECK_MS);
        }

        /// <summary>
        /// How often the distance from the origin is checked.
        /// </summary>
        public const int GUARD_LIMIT_CHECK_MS = 1000;

        /// <summary>
        /// An idle guard looks for something to attack.
        /// </summary>
        public override void doSomething()
        {
            guard();
        }

        protected override void onAdded(bool pointLv)
        {
            mOrginPosition = new Vector2(X, Y);
        }

        public Vector2 GetOrginPosition()
        {
            return mOrginPosition;
        }

        /// <summary>
        /// Chases target and attacks it.
        /// </summary>
        public void followAndAttack(InstanceUnit target, AttackReason reason)
        {
            if (target == null)
            {
                return;
            }
            onAddEnemy(target, false, reason);
            mTracingTarget = new StateFollowAndAttack(this, target, SkillTemplate.CastTarget.ENEMY);
            TracingTarget = target;
            changeState(mTracingTarget);
        }

        protected virtual void onAddEnemy(InstanceUnit target, bool group, AttackReason reason)
        {
            if (mHateSystem != null)
            {
                mHateSystem.Add(target);
            }
        }

        /// <summary>
        /// Walks back to the origin.
        /// </summary>
        public void backToOrgin()
        {
            mTracingTarget = null;
            TracingTarget = null;
            mBackToPosition = new StateBackToPosition(this, mOrginPosition);
            if (changeState(mBackToPosition))
            {
                onBack2PositionStart();
            }
        }

        protected virtual void updateBackToOrgin()
        {
            if (mBackToPosition != null && mBackToPosition.IsDone)
            {
                mBackToPosition = null;
                OnBackToOrgin();
            }
        }

        protected virtual void OnBackToOrgin()
        {
            onBack2PositionEnd();
        }

        protected virtual void onBack2PositionStart()
        {
        }

        protected virtual void onBack2PositionEnd()
        {
        }

        protected virtual void onResetAI()
        {
            mTracingTarget = null;
            TracingTarget = null;
        }

        /// <summary>
        /// Walks somewhere within range of the origin for a while.
        /// </summary>
        public void idleMove(int timeMS, float range)
        {
            float angle = CMath.RandomAngle(RandomN);
            float dist = (float)(RandomN.NextDouble() * range);
            changeState(new StateIdleMove(this, mOrginPosition.X + (float)Math.Cos(angle) * dist, mOrginPosition.Y + (float)Math.Sin(angle) * dist, timeMS));
        }

        /// <summary>
        /// Makes pos the place the guard keeps.
        /// </summary>
        public virtual void guardInPosition(Vector2 pos)
        {
            mOrginPosition = pos;
        }

        /// <summary>
        /// Looks for the unit it hates most and attacks it.
        /// </summary>
        public virtual void guard()
        {
            InstanceUnit target = mHateSystem != null ? mHateSystem.GetHated() : null;
            if (target != null)
            {
                followAndAttack(target, AttackReason.Normal);
            }
        }

        /// <summary>
        /// Walks to a way point.
        /// </summary>
        public void attackTo(ZoneWayPoint wp)
        {
            startMoveTo(wp.X, wp.Y);
        }

        internal override void doUpdate(int intervalMS, bool slowRefresh)
        {
            if (mNextCheckGuardLimit != null)
            {
                mNextCheckGuardLimit.Update(intervalMS);
            }
            base.doUpdate(intervalMS, slowRefresh);
            if (!IsDead())
            {
                updateBackToOrgin();
                if (CurrentState is StateIdle)
                {
                    doSomething();
                }
            }
            if (mNextCheckGuardLimit != null && mNextCheckGuardLimit.IsTrigger())
            {
                mNextCheckGuardLimit = new GuardTimer(GUARD_LIMIT_CHECK_MS);
            }
        }

        /// <summary>
        /// A timer that is triggered once its time has passed.
        /// </summary>
        public class GuardTimer
        {
            private int mLeftMS;

            public GuardTimer(int timeMS)
            {
                mLeftMS = timeMS;
            }

            public void Update(int intervalMS)
            {
                mLeftMS -= intervalMS;
            }

            public bool IsTrigger()
            {
                return mLeftMS <= 0;
            }
        }

        /// <summary>
        /// Wandering to a point for a while.
        /// </summary>
        public class StateIdleMove : StateMove
        {
            private int mLeftMS;

            public StateIdleMove(InstanceUnit unit, float x, float y, int timeMS)
                : base(unit, x, y)
            {
                mLeftMS = timeMS;
            }

            protected override void onUpdate()
            {
                mLeftMS -= zone.UpdateIntervalMS;
                if (mLeftMS <= 0)
                {
                    IsDone = true;
                    unit.startIdle();
                    return;
                }
                base.onUpdate();
            }
        }

        /// <summary>
        /// Dead and knocked back by the killing blow.
        /// </summary>
        public class StateDeadFuckFuck : StateDead
        {
            public StateDeadFuckFuck(InstanceUnit unit, AttackSource source, InstanceUnit attacker, AttackProp.HitMoveType moveType)
                : base(unit, attacker)
            {
                Source = source;
                MoveType = moveType;
            }

            public AttackSource Source { get; private set; }
            public AttackProp.HitMoveType MoveType { get; private set; }
        }
    }
}
