// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Zone.Helper;
using CommonLang;
using CommonLang.Vector;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A player's unit: client actions, focus and pick targets, auto guard and quests.
    /// </summary>
    public class InstancePlayer : InstanceUnit
    {
        protected TimeInterval<int> mCheckGuard = new TimeInterval<int>(1000);
        protected float mAutoPickRange = 5f;
        protected State mFocusPickItem;
        protected InstanceUnit mFocusTarget;
        protected State mAttackTo;
        protected UnitLaunchSkillAction mWaitingSkill;
        protected long chuangongTime;

        internal readonly HashMap<string, QuestData> mQuests = new HashMap<string, QuestData>();

        public InstancePlayer(InstanceZone zone, UnitInfo info, string name, int force, int level, int alliesForce)
            : base(zone, info, name, force, level)
        {
            AlliesForce = alliesForce;
        }

        public int AlliesForce { get; private set; }
        public bool IsGuard { get; set; }
        public bool IsRobot { get; set; }

        internal override void doUpdate(int intervalMS, bool slowRefresh)
        {
            base.doUpdate(intervalMS, slowRefresh);
            if (IsGuard && !IsDead())
            {
                updateGuard();
            }
        }

        internal override void onDead(InstanceUnit attacker)
        {
            OnUnitDead();
        }

        public virtual void OnUnitDead()
        {
        }

        #region Client actions

        protected override void onAction(ObjectAction act)
        {
            if (act is UnitLaunchSkillAction)
            {
                doLaunchSkill(act as UnitLaunchSkillAction);
            }
            else if (act is UnitPickObjectAction)
            {
                doPickObject(act as UnitPickObjectAction);
            }
            else if (act is UnitGuardAction)
            {
                doGuard(act as UnitGuardAction);
            }
            else if (act is UnitFollowAction)
            {
                doFollow(act as UnitFollowAction);
            }
            else if (act is UnitFocuseTargetAction)
            {
                doFocusTarget(act as UnitFocuseTargetAction);
            }
        }

        /// <summary>
        /// Launches the skill at the focused target.
        /// </summary>
        protected virtual bool doLaunchSkill(UnitLaunchSkillAction sk)
        {
            uint target = mFocusTarget != null ? mFocusTarget.ID : 0;
            return launchSkill(sk.SkillID, new LaunchSkillParam(target)) != null;
        }

        protected virtual void doPickObject(UnitPickObjectAction pick)
        {
            InstanceZoneObject obj = Parent.getObject<InstanceZoneObject>(pick.PickableObjectID);
            if (obj is InstanceItem)
            {
                (obj as InstanceItem).PickItem(this);
            }
            else if (obj is InstanceUnit)
            {
                PickUnit(obj as InstanceUnit);
            }
        }

        protected virtual void doGuard(UnitGuardAction act)
        {
            IsGuard = act.guard;
        }

        protected virtual void doFollow(UnitFollowAction act)
        {
        }

        protected virtual void doFocusTarget(UnitFocuseTargetAction focus)
        {
            mFocusTarget = Parent.getUnit(focus.targetUnitID);
        }

        protected virtual void cleanFocus()
        {
            mFocusTarget = null;
            mFocusPickItem = null;
            mAttackTo = null;
        }

        #endregion

        #region Auto guard and picking

        public virtual void doEnterAutoFight()
        {
            IsGuard = true;
        }

        /// <summary>
        /// One step of auto fighting: attack the nearest enemy.
        /// </summary>
        protected virtual void updateGuard()
        {
            if (mCheckGuard.Update(Parent.UpdateIntervalMS) && !(CurrentState is StateSkill))
            {
                InstanceUnit target = findGuardTarget();
                if (target != null)
                {
                    changeState(new StateFollowAndAttack(this, target, SkillTemplate.CastTarget.ENEMY));
                }
            }
        }

        public virtual InstanceUnit findGuardTarget(SkillTemplate.CastTarget expect = SkillTemplate.CastTarget.ENEMY, AttackReason reason = AttackReason.UAR_AUTOATTACK)
        {
            InstanceUnit min = null;
            float min_len = float.MaxValue;
            foreach (InstanceUnit u in Parent.AllUnits)
            {
                if (u != this && !u.IsDead() && Parent.IsAttackable(this, u, expect, reason, Info))
                {
                    float len = CMath.getDistance(X, Y, u.X, u.Y);
                    if (len < min_len)
                    {
                        min_len = len;
                        min = u;
                    }
                }
            }
            return min;
        }

        public virtual InstanceItem findGuardPickItem()
        {
            InstanceItem found = null;
            Parent.ForEachNearObjects<InstanceItem>(X, Y, mAutoPickRange, delegate (InstanceItem item, ref bool cancel)
            {
                if (item.IsPickable(this))
                {
                    found = item;
                    cancel = true;
                }
            });
            return found;
        }

        public virtual bool DoAutoPick(bool ignoreInterval = false)
        {
            InstanceItem item = findGuardPickItem();
            if (item != null)
            {
                doFocusPickItem(item);
                return true;
            }
            return false;
        }

        public void doFocusPickItem(InstanceItem item, bool force = false)
        {
            mFocusPickItem = new StateFollowAndPickItem(this, item);
            changeState(mFocusPickItem, force);
        }

        /// <summary>
        /// Picks a unit (a dead teammate to save).
        /// </summary>
        public void PickUnit(InstanceUnit unit)
        {
        }

        public virtual void NotifyRemoveDropItemB2C(InstanceItem item)
        {
        }

        public virtual bool IsFollowMaster()
        {
            return false;
        }

        public virtual bool isTeamMemberAndFollow()
        {
            return false;
        }

        #endregion

        #region Connection

        public virtual void OnReconnected(UnitInfo temp, int force, int level, Vector2 enterPos)
        {
            if (enterPos != null)
            {
                setPos(enterPos.X, enterPos.Y);
            }
        }

        public virtual void OnDisconnected()
        {
        }

        #endregion

        #region Quests and buffs

        public QuestData GetQuest(string quest)
        {
            return mQuests.Get(quest);
        }

        public void InitQuestData(List<QuestData> quests)
        {
            mQuests.Clear();
            foreach (QuestData qd in quests)
            {
                mQuests.Put(qd.QuestID, qd);
            }
        }

        protected virtual void onQuestCommitted(QuestData qd)
        {
        }

        internal void callQuestCommitted(QuestData qd)
        {
            onQuestCommitted(qd);
        }

        public UnitBuffStatus[] GetCurrentBuffStatus()
        {
            List<BuffState> buffs = new List<BuffState>();
            GetAllBuffStatus(buffs);
            UnitBuffStatus[] ret = new UnitBuffStatus[buffs.Count];
            for (int i = 0; i < buffs.Count; i++)
            {
                ret[i] = new UnitBuffStatus();
                ret[i].BuffTemplateID = buffs[i].Data.ID;
                ret[i].PassTimeMS = buffs[i].PassTimeMS;
                ret[i].TotalTimeMS = buffs[i].LifeTimeMS;
            }
            return ret;
        }

        #endregion

        #region States

        /// <summary>
        /// Walking to an item and picking it up.
        /// </summary>
        public class StateFollowAndPickItem : State
        {
            public StateFollowAndPickItem(InstancePlayer unit, InstanceItem item)
                : base(unit)
            {
                Item = item;
            }

            public InstanceItem Item { get; private set; }

            public override bool IsActive
            {
                get { return base.IsActive && Item.Enable; }
            }

            protected override void onUpdate()
            {
                if (!Item.Enable || stepTo(Item.X, Item.Y, unit.BodyBlockSize))
                {
                    IsDone = true;
                    if (Item.Enable)
                    {
                        Item.PickItem(unit);
                    }
                    unit.startIdle();
                }
            }
        }

        /// <summary>Passing cultivation (giver side).</summary>
        public class StateChuanGongA : State
        {
            public StateChuanGongA(InstanceUnit unit) : base(unit) { }
        }

        /// <summary>Passing cultivation (receiver side).</summary>
        public class StateChuanGongB : State
        {
            public StateChuanGongB(InstanceUnit unit) : base(unit) { }
        }

        public class StateClearYaoQi : State
        {
            public StateClearYaoQi(InstanceUnit unit) : base(unit) { }
        }

        /// <summary>Sitting in meditation.</summary>
        public class StateDaZuo : State
        {
            public StateDaZuo(InstanceUnit unit) : base(unit) { }
        }

        public class StateDaZuoRecoveryAttr : State
        {
            public StateDaZuoRecoveryAttr(InstanceUnit unit) : base(unit) { }
        }

        #endregion
    }
}
