// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Data;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonAI.Zone.ZoneEditor;
using CommonLang;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A unit in a zone: HP/MP, skills, buffs, a current state, and the hooks of its virtual.
    /// </summary>
    public partial class InstanceUnit : InstanceZoneObject
    {
        public delegate void DeadHandler(InstanceUnit unit, InstanceUnit attacker);
        public delegate void RebirthHandler(InstanceUnit unit);
        public delegate void RemovedHandler(InstanceUnit unit);
        public delegate void OnLaunchSkillHandler(InstanceUnit unit, SkillState skill);
        public delegate void SkillAdded(InstanceUnit unit, SkillState skill);
        public delegate void SkillRemoved(InstanceUnit unit, SkillState skill);
        public delegate void StateChangedHandler(InstanceUnit unit, State old_state, State new_state);
        public delegate void UseItemHandler(InstanceUnit unit, ItemTemplate item, InstanceUnit item_creater);
        public delegate void SkillHitTargetHandler();
        public delegate void HandleActionHandler(InstanceUnit unit, ObjectAction action);
        public delegate void ActivatedHandler(InstanceUnit unit);

        public event DeadHandler OnDead;
        public event RebirthHandler OnRebirth;
        public event RemovedHandler OnRemoved;
        public event OnLaunchSkillHandler OnLaunchSkill;
        public event SkillAdded OnSkillAdded;
        public event SkillRemoved OnSkillRemoved;
        public event StateChangedHandler OnStateChanged;
        public event UseItemHandler OnUseItem;
        public event SkillHitTargetHandler OnSkillHitTarget;
        public event HandleActionHandler OnHandleAction;
        public event ActivatedHandler OnActivated;

        private readonly UnitInfo mInfo;
        private readonly List<SkillState> mSkills = new List<SkillState>();
        private readonly List<BuffState> mBuffs = new List<BuffState>();
        private State mCurrentState;
        private State mQueuedState;
        private string mAttackPlayer;
        private bool mDead;

        protected HateSystem mHateSystem;

        public long mLastDamageTime;
        public long mLastHitOtherTime;
        public long mCheckAttackSpread;

        public InstanceUnit(InstanceZone zone, UnitInfo info, string name, int force, int level)
            : base(zone)
        {
            mInfo = info;
            Name = name;
            Force = force;
            Level = level;
            MoveSpeedSEC = info.MoveSpeedSEC;
            BodyBlockSize = 0.5f;
            BodyHitSize = 0.5f;
            RadiusSize = 0.5f;
            Weight = XmdsConstConfig.DEFAULT_WEIGHT;
            Moveable = true;
        }

        #region Plain state

        public UnitInfo Info { get { return mInfo; } }
        public IVirtualUnit Virtual { get; private set; }
        public object Properties { get { return mInfo.Properties; } }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public int Level { get; set; }
        public int Force { get; private set; }
        public string PlayerUUID { get; internal set; }
        public object UnitTag { get; set; }
        public byte Dummy_0 { get; set; }
        public object VisibleInfo { get; private set; }
        public float Weight { get; set; }
        public float BodyBlockSize { get; set; }
        public float BodyHitSize { get; set; }
        public float RadiusSize { get; set; }
        public float MoveSpeedSEC { get; private set; }
        public int AttackSpeed { get; private set; }
        public int SkillCdReduce { get; private set; }
        public int ControledTimeReduce { get; private set; }
        public int StunTimeMS { get; private set; }
        public bool Moveable { get; set; }
        public UnitActionStatus CurrentActionStatus { get; private set; }
        public UnitActionSubStatus CurrentActionSubstate { get; private set; }
        public InstanceUnit TracingTarget { get; protected set; }

        /// <summary>The terrain area the unit stands in; the stand-in has no terrain, so null unless set.</summary>
        public ZoneArea CurrentArea { get; set; }

        public Random RandomN { get { return Parent.RandomN; } }
        public bool IsPlayer { get { return this is InstancePlayer; } }

        public int CurrentHP { get; set; }
        public int MaxHP { get; private set; }
        public int CurrentMP { get; set; }
        public int MaxMP { get; set; }
        public int current_hp { get { return CurrentHP; } }

        public float CurrentHP_Pct
        {
            get { return MaxHP > 0 ? CurrentHP * 100f / MaxHP : 0; }
        }

        public bool IsStun
        {
            get { return StunTimeMS > 0 || hasBuff(b => b.Data.MakeStun); }
        }

        public bool IsSilent
        {
            get { return hasBuff(b => b.Data.IsSilent); }
        }

        public bool IsCannotMove
        {
            get { return !Moveable || IsStun || hasBuff(b => !b.Data.IsCanMove); }
        }

        public bool IsNoneSkill
        {
            get { return mSkills.Count == 0; }
        }

        public State CurrentState { get { return mCurrentState; } }

        public IEnumerable<SkillState> SkillStatus { get { return mSkills; } }

        public SkillTemplate DefaultSkill { get; private set; }

        public virtual bool IsActive { get { return Enable && !IsDead(); } }
        public virtual bool IsAttackable { get { return true; } }
        public virtual bool IsNature { get { return false; } }
        public virtual bool IsMonster { get { return false; } }
        public virtual bool IsPet { get { return false; } }
        public virtual bool IsPlayerUnit { get { return this is InstancePlayer; } }
        public virtual bool IsInvincible { get { return false; } }

        public bool IsDead()
        {
            return mDead;
        }

        public bool IsFullHP()
        {
            return CurrentHP >= MaxHP;
        }

        public SceneType GetSceneType()
        {
            EditorScene scene = Parent as EditorScene;
            return scene != null && scene.Data != null ? scene.Data.sceneType : default(SceneType);
        }

        public void SetMaxHP(int maxHP, bool resetCurrent)
        {
            MaxHP = maxHP;
            if (resetCurrent || CurrentHP > MaxHP)
            {
                CurrentHP = MaxHP;
            }
        }

        public void SetMoveSpeed(float speed)
        {
            MoveSpeedSEC = speed;
        }

        public void SetAttackSpeed(int speed)
        {
            AttackSpeed = speed;
        }

        public void SetSkillCdReduce(int reduce)
        {
            SkillCdReduce = reduce;
        }

        public void SetControledTimeReduce(int reduce)
        {
            ControledTimeReduce = reduce;
        }

        public void SetStunTimeMS(int timeMS)
        {
            StunTimeMS = timeMS;
        }

        public void SetVisibleInfo(object info)
        {
            VisibleInfo = info;
        }

        public void SetDiaplayerName(string name)
        {
            DisplayName = name;
        }

        public void SetActionStatus(UnitActionStatus status)
        {
            CurrentActionStatus = status;
        }

        public void AddActionSubState(UnitActionSubStatus status)
        {
            CurrentActionSubstate |= status;
        }

        public void RemoveActionSubState(UnitActionSubStatus status)
        {
            CurrentActionSubstate &= ~status;
        }

        public bool IsHasSubState(UnitActionSubStatus status)
        {
            return (CurrentActionSubstate & status) != 0;
        }

        /// <summary>
        /// The player this unit is bound to fight for (only that player may attack it), or null.
        /// </summary>
        public string GetAttackPlayer()
        {
            return mAttackPlayer;
        }

        public void BindAttackPlayer(string playerUUID)
        {
            mAttackPlayer = playerUUID;
        }

        public virtual int GetTeamFateValue(UnitFateType fateType)
        {
            return 0;
        }

        /// <summary>
        /// Called by the AI when the unit has nothing to do.
        /// </summary>
        public virtual void doSomething()
        {
        }

        #endregion

        #region Creation, update, removal (driven by InstanceZone)

        /// <summary>
        /// The template's skills (before the virtual exists), factory CreateUnitVirtual, the
        /// virtual's OnInit (which may install its own skills), factory CreateHateSystem, then idle.
        /// </summary>
        internal void initUnit(bool pointLv)
        {
            List<LaunchSkill> skills = mInfo.Skills != null ? mInfo.Skills : new List<LaunchSkill>();
            InitSkills(mInfo.BaseSkillID, skills.ToArray());
            Virtual = TemplateManager.Factory.CreateUnitVirtual(this);
            Virtual.OnInit(this, pointLv);
            mHateSystem = TemplateManager.Factory.CreateHateSystem(this);
            startIdle();
            if (OnActivated != null)
            {
                OnActivated(this);
            }
        }

        internal override void doUpdate(int intervalMS, bool slowRefresh)
        {
            if (mQueuedState != null)
            {
                State queued = mQueuedState;
                mQueuedState = null;
                changeState(queued);
            }
            if (StunTimeMS > 0)
            {
                StunTimeMS = Math.Max(0, StunTimeMS - intervalMS);
            }
            foreach (SkillState skill in mSkills.ToArray())
            {
                skill.Update(intervalMS);
            }
            updateBuffs(intervalMS);
            TemplateManager.Formula.OnUpdateTriggerSkill(this, intervalMS, slowRefresh);
            if (mHateSystem != null)
            {
                mHateSystem.Update(intervalMS);
            }
            if (mCurrentState != null)
            {
                mCurrentState.doUpdate();
            }
            base.doUpdate(intervalMS, slowRefresh);
        }

        internal override void doRemoved()
        {
            TemplateManager.Formula.OnUnitRemoved(this);
            if (OnRemoved != null)
            {
                OnRemoved(this);
            }
            if (Virtual != null)
            {
                Virtual.OnDispose(this);
            }
            base.doRemoved();
        }

        public void removeFromParent()
        {
            Parent.RemoveObject(this);
        }

        public void transport(float x, float y)
        {
            setPos(x, y);
        }

        #endregion

        #region HP, MP, death

        public void AddHP(int hp, InstanceUnit sender = null, bool force = false)
        {
            ReduceHP(-hp, sender, null, true, null, force, DamageSource.Invalid);
        }

        /// <summary>
        /// Takes hp off (adds when negative), clamped to 0..MaxHP; at 0 the unit dies.
        /// </summary>
        public void ReduceHP(int hp, InstanceUnit attacker, AttackSource source, bool sendHit, object tag, bool force, DamageSource damageSource)
        {
            if (mDead)
            {
                return;
            }
            CurrentHP = Math.Max(0, Math.Min(MaxHP, CurrentHP - hp));
            if (CurrentHP == 0)
            {
                kill(attacker);
            }
        }

        public void AddMP(int mp, InstanceUnit sender, bool force = false, bool sendEvent = false, AttackSource source = null)
        {
            CurrentMP = Math.Max(0, Math.Min(MaxMP, CurrentMP + mp));
        }

        /// <summary>
        /// The unit dies: IFormula.OnUnitDead, then OnDead, then the dead state.
        /// </summary>
        public void kill(InstanceUnit attacker, bool crushed = false)
        {
            if (mDead)
            {
                return;
            }
            mDead = true;
            CurrentHP = 0;
            TemplateManager.Formula.OnUnitDead(this, attacker);
            onDead(attacker);
            if (OnDead != null)
            {
                OnDead(this, attacker);
            }
            changeState(new StateDead(this, attacker), true);
        }

        internal virtual void onDead(InstanceUnit attacker)
        {
        }

        /// <summary>
        /// Back to life with hp and mp (0 = full).
        /// </summary>
        public void startRebirth(int hp, int mp)
        {
            mDead = false;
            CurrentHP = hp > 0 ? Math.Min(hp, MaxHP) : MaxHP;
            CurrentMP = mp > 0 ? Math.Min(mp, MaxMP) : MaxMP;
            changeState(new StateIdle(this), true);
            if (OnRebirth != null)
            {
                OnRebirth(this);
            }
        }

        #endregion

        #region Hits

        /// <summary>
        /// This unit is hit: IFormula.OnHit gives the damage (negative heals), applied to HP.
        /// </summary>
        protected virtual void doHitAttack(InstanceUnit attacker, AttackSource source)
        {
            if (mDead)
            {
                return;
            }
            int damage = TemplateManager.Formula.OnHit(attacker, source, this);
            mLastDamageTime = CUtils.localTimeMS;
            attacker.mLastHitOtherTime = CUtils.localTimeMS;
            if (mHateSystem != null && attacker != this)
            {
                mHateSystem.OwnerHitted(attacker, source, damage);
            }
            ReduceHP(damage, attacker, source, true, null, false, DamageSource.Invalid);
        }

        /// <summary>
        /// attacker's attack reaches this unit.
        /// </summary>
        public void hitAttack(InstanceUnit attacker, AttackSource source)
        {
            doHitAttack(attacker, source);
            attacker.onSkillHitTarget();
        }

        private void onSkillHitTarget()
        {
            if (OnSkillHitTarget != null)
            {
                OnSkillHitTarget();
            }
        }

        /// <summary>
        /// True when target may be attacked now by src (alive, attackable, and for a bound unit
        /// only by its player); last and mapMode are the auto-guard's context.
        /// </summary>
        public bool isTargetAttackable2(InstanceUnit src, InstanceUnit target, int unitPos, InstanceUnit last, bool mapMode)
        {
            if (target == null || target.IsDead() || !target.IsAttackable)
            {
                return false;
            }
            string bind = target.GetAttackPlayer();
            return string.IsNullOrEmpty(bind) || bind == src.PlayerUUID;
        }

        #endregion

        #region States

        /// <summary>
        /// Replaces the current state unless it refuses (onBlock) and force is false.
        /// </summary>
        public bool changeState(State state, bool force = false)
        {
            State old = mCurrentState;
            if (old == state)
            {
                return true;
            }
            if (old != null && !force && !old.onBlock(state))
            {
                state.mBlocked = true;
                return false;
            }
            onNewStateBeginChange(old, ref state);
            if (old != null)
            {
                old.doStop();
            }
            mCurrentState = state;
            if (OnStateChanged != null)
            {
                OnStateChanged(this, old, state);
            }
            if (state != null)
            {
                state.doStart();
            }
            return true;
        }

        protected virtual void onNewStateBeginChange(State old_state, ref State new_state)
        {
        }

        /// <summary>
        /// The state taken at the next update.
        /// </summary>
        public void queueState(State state)
        {
            mQueuedState = state;
        }

        public void startIdle(bool force = false)
        {
            changeState(new StateIdle(this), force);
        }

        public StateMove startMoveTo(float x, float y)
        {
            StateMove move = new StateMove(this, x, y);
            return changeState(move) ? move : null;
        }

        public StatePickObject startPickProgressObject(InstanceUnit pickable, int timeMS, Action<InstanceUnit, InstanceZoneObject> done)
        {
            StatePickObject pick = new StatePickObject(this, pickable, timeMS, done, null);
            return changeState(pick) ? pick : null;
        }

        public StatePickObject startPickProgressSelf(int timeMS, Action<InstanceUnit, InstanceZoneObject> done, string status)
        {
            StatePickObject pick = new StatePickObject(this, this, timeMS, done, status);
            return changeState(pick) ? pick : null;
        }

        /// <summary>
        /// Steps back to the skill's keep range from target, then calls done.
        /// </summary>
        public StateMove startAdjustLaunchSkill(SkillTemplate skill, InstanceUnit target, Func<StateMove, bool> done)
        {
            float dist = CMath.getDistance(X, Y, target.X, target.Y);
            float keep = GetSkillAttackRange(skill.AttackKeepRange) + target.BodyBlockSize;
            float x = X;
            float y = Y;
            if (dist > 0)
            {
                x = target.X + (X - target.X) * keep / dist;
                y = target.Y + (Y - target.Y) * keep / dist;
            }
            StateMove move = new StateMove(this, x, y);
            move.mOnEnd = done;
            return changeState(move) ? move : null;
        }

        /// <summary>
        /// A client action sent to this unit: events, IFormula.OnUnitHandleNetMessage, then onAction.
        /// </summary>
        public void doAction(ObjectAction action)
        {
            if (OnHandleAction != null)
            {
                OnHandleAction(this, action);
            }
            Parent.callback_OnHandleObjectAction(this, action);
            TemplateManager.Formula.OnUnitHandleNetMessage(this, action);
            onAction(action);
        }

        protected virtual void onAction(ObjectAction act)
        {
        }

        /// <summary>
        /// An item used by this unit.
        /// </summary>
        public void UseItem(ItemTemplate item, InstanceUnit item_creater)
        {
            if (OnUseItem != null)
            {
                OnUseItem(this, item, item_creater);
            }
        }

        #endregion

        #region Events out

        /// <summary>
        /// Queues evt in the zone for the InstanceZoneListener.
        /// </summary>
        public void queueEvent(ObjectEvent evt, bool force = false)
        {
            Parent.queueEvent(evt);
        }

        #endregion

        /// <summary>
        /// A terrain area (the stand-in has none).
        /// </summary>
        public class ZoneArea
        {
            public int CurrentMapNodeValue;
        }
    }
}
