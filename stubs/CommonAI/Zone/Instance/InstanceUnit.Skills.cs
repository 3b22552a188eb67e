// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Zone.Formula;
using CommonLang;
using CommonLang.Vector;
using XmdsCommon.Plugin;

namespace CommonAI.Zone.Instance
{
    public partial class InstanceUnit
    {
        /// <summary>
        /// Where and how a skill is launched.
        /// </summary>
        public struct LaunchSkillParam
        {
            public uint TargetUnitID;
            public Vector2 SpellTargetPos;
            public bool AutoFocusNearTarget;
            public bool IsAutoLaunch;
            public int ForceAction;
            public bool CheckRange;
            public bool CancelCurrent;

            public LaunchSkillParam(uint targetUnitID, Vector2 spellTargetPos = null, bool autoFocusNearTarget = false,
                bool isAutoLaunch = false, int forceAction = 0, bool checkRange = false, bool cancelCurrent = false)
            {
                TargetUnitID = targetUnitID;
                SpellTargetPos = spellTargetPos;
                AutoFocusNearTarget = autoFocusNearTarget;
                IsAutoLaunch = isAutoLaunch;
                ForceAction = forceAction;
                CheckRange = checkRange;
                CancelCurrent = cancelCurrent;
            }
        }

        /// <summary>
        /// A skill the unit owns and its cooldown: PassTime counts up to TotalCDTime.
        /// </summary>
        public class SkillState
        {
            private readonly InstanceUnit mOwner;
            private int mDecreaseTotalTimeMS;

            public SkillState(InstanceUnit owner, SkillTemplate data, LaunchSkill launch)
            {
                mOwner = owner;
                Data = data;
                LaunchSkill = launch;
                ActionIndex = -1;
                PassTime = TotalCDTime;
            }

            public SkillTemplate Data { get; private set; }
            public LaunchSkill LaunchSkill { get; private set; }
            public int ID { get { return Data.ID; } }
            public int ActionIndex { get; private set; }
            public bool CanStoreTimes { get { return false; } }
            public int OveryLayer { get { return 0; } }
            public int PassTime { get; internal set; }
            public bool IsInMutilTime { get; set; }
            public bool IsActive { get { return true; } }

            public int TotalCDTime
            {
                get { return Math.Max(0, Data.CoolDownMS - mDecreaseTotalTimeMS); }
            }

            public bool IsCD
            {
                get { return PassTime < TotalCDTime; }
            }

            /// <summary>
            /// False while the unit is casting this skill.
            /// </summary>
            public bool IsDone
            {
                get
                {
                    StateSkill cur = mOwner.CurrentState as StateSkill;
                    return cur == null || cur.Skill != this || cur.IsDone;
                }
            }

            public XmdsSkillType GetSkillType()
            {
                XmdsSkillProperties prop = Data.Properties as XmdsSkillProperties;
                return prop != null ? prop.SkillType : default(XmdsSkillType);
            }

            public bool IsHasNext()
            {
                return false;
            }

            public bool IsMutilAction()
            {
                return false;
            }

            public bool CanAutoLaunch()
            {
                return LaunchSkill.AutoLaunch && !IsCD;
            }

            public void setAutoLaunch(bool auto)
            {
                LaunchSkill.AutoLaunch = auto;
            }

            public bool TryLaunch()
            {
                return !IsCD;
            }

            public void ForceIntoCD()
            {
                PassTime = 0;
            }

            public void StartCD(int passTime)
            {
                PassTime = passTime;
            }

            public void AddDecreaseTotalTimeMS(int timeMS)
            {
                mDecreaseTotalTimeMS += timeMS;
            }

            /// <summary>
            /// Back to the first action; the cooldown ends too unless keepCD.
            /// </summary>
            public void Reset(bool keepCD = false)
            {
                ActionIndex = -1;
                IsInMutilTime = false;
                if (!keepCD)
                {
                    PassTime = TotalCDTime;
                }
            }

            public bool checkTargetRange(InstanceUnit target)
            {
                return CMath.includeRoundPoint(mOwner.X, mOwner.Y, mOwner.GetSkillAttackRange(Data) + target.BodyHitSize, target.X, target.Y);
            }

            internal void Update(int intervalMS)
            {
                if (PassTime < TotalCDTime)
                {
                    PassTime = Math.Min(TotalCDTime, PassTime + intervalMS);
                }
            }
        }

        /// <summary>
        /// A buff on the unit: its template, who sent it, the plug-in's tag and its timer.
        /// </summary>
        public class BuffState
        {
            public BuffState(InstanceUnit owner, BuffTemplate data, InstanceUnit sender, object tag, int lifeTimeMS)
            {
                Owner = owner;
                Data = data;
                Sender = sender;
                Tag = tag;
                LifeTimeMS = lifeTimeMS;
            }

            public InstanceUnit Owner { get; private set; }
            public BuffTemplate Data { get; private set; }
            public InstanceUnit Sender { get; private set; }
            public object Tag { get; set; }
            /// <summary>0 = until removed.</summary>
            public int LifeTimeMS { get; private set; }
            public int PassTimeMS { get; internal set; }

            public bool IsEnd
            {
                get { return LifeTimeMS > 0 && PassTimeMS >= LifeTimeMS; }
            }
        }

        #region Skills

        public float GetSkillAttackRange(float range)
        {
            return range + BodyBlockSize;
        }

        public float GetSkillAttackRange(SkillTemplate skill)
        {
            return GetSkillAttackRange(skill.AttackRange);
        }

        /// <summary>
        /// The template's skills: looked up by id and installed, each unit with its own LaunchSkill.
        /// </summary>
        public virtual void InitSkills(LaunchSkill baseSkill, LaunchSkill[] skills)
        {
            clearSkills();
            if (baseSkill != null && Templates.getSkill(baseSkill.SkillID) != null)
            {
                AddSkill(Templates.getSkill(baseSkill.SkillID), baseSkill.AutoLaunch, true);
            }
            foreach (LaunchSkill ls in skills)
            {
                SkillTemplate st = Templates.getSkill(ls.SkillID);
                if (st != null)
                {
                    AddSkill(st, ls.AutoLaunch, false);
                }
            }
        }

        /// <summary>
        /// Replaces all skills with baseSkill (the default skill) and skills, all auto-launched.
        /// </summary>
        public void InitSkills(SkillTemplate baseSkill, SkillTemplate[] skills)
        {
            clearSkills();
            if (baseSkill != null)
            {
                AddSkill(baseSkill, true, true);
            }
            foreach (SkillTemplate st in skills)
            {
                AddSkill(st, true, false);
            }
        }

        public SkillState AddSkill(SkillTemplate skill, bool autoLaunch, bool isDefault)
        {
            LaunchSkill ls = new LaunchSkill();
            ls.SkillID = skill.ID;
            ls.AutoLaunch = autoLaunch;
            RemoveSkill(skill.ID);
            SkillState state = new SkillState(this, skill, ls);
            mSkills.Add(state);
            if (isDefault)
            {
                DefaultSkill = skill;
            }
            if (OnSkillAdded != null)
            {
                OnSkillAdded(this, state);
            }
            return state;
        }

        public SkillState RemoveSkill(int skillID)
        {
            SkillState state = getSkillState(skillID);
            if (state != null)
            {
                mSkills.Remove(state);
                if (DefaultSkill != null && DefaultSkill.ID == skillID)
                {
                    DefaultSkill = null;
                }
                if (OnSkillRemoved != null)
                {
                    OnSkillRemoved(this, state);
                }
            }
            return state;
        }

        private void clearSkills()
        {
            foreach (SkillState state in mSkills.ToArray())
            {
                RemoveSkill(state.ID);
            }
        }

        public SkillState getSkillState(int skillID)
        {
            foreach (SkillState state in mSkills)
            {
                if (state.ID == skillID)
                {
                    return state;
                }
            }
            return null;
        }

        public SkillState DefaultSkillStatus()
        {
            return DefaultSkill != null ? getSkillState(DefaultSkill.ID) : null;
        }

        public bool IsCanLaunchSkill(int skillID)
        {
            SkillState state = getSkillState(skillID);
            return state != null && !IsDead() && !IsStun && state.TryLaunch();
        }

        public void SetSkillPassTime(int skillID, int passTime)
        {
            SkillState state = getSkillState(skillID);
            if (state != null)
            {
                state.PassTime = passTime;
            }
        }

        public void ClearAllSkillCD()
        {
            foreach (SkillState state in mSkills)
            {
                state.PassTime = state.TotalCDTime;
            }
        }

        /// <summary>
        /// The first skill off cooldown for the cast target (None = any).
        /// </summary>
        public SkillState getAvailableSkill(SkillTemplate.CastTarget expect)
        {
            foreach (SkillState state in mSkills)
            {
                if (!state.IsCD && (expect == SkillTemplate.CastTarget.None || state.Data.ExpectTarget == expect))
                {
                    return state;
                }
            }
            return null;
        }

        public SkillState getAvailableAutoLaunchSkill(SkillTemplate.CastTarget expect)
        {
            foreach (SkillState state in mSkills)
            {
                if (state.CanAutoLaunch() && (expect == SkillTemplate.CastTarget.None || state.Data.ExpectTarget == expect))
                {
                    return state;
                }
            }
            return null;
        }

        public virtual SkillState getRandomLaunchableExpectSkill(SkillTemplate.CastTarget expectTarget)
        {
            return getRandomLaunchableExpectSkill(null, expectTarget);
        }

        /// <summary>
        /// A random skill off cooldown for the cast target (in range of target when checkRange),
        /// else null.
        /// </summary>
        public virtual SkillState getRandomLaunchableExpectSkill(InstanceUnit target, SkillTemplate.CastTarget expectTarget, AttackReason reason = AttackReason.UAR_QUEST, bool checkRange = false)
        {
            List<SkillState> list = new List<SkillState>();
            foreach (SkillState state in mSkills)
            {
                if (state.TryLaunch()
                    && (expectTarget == SkillTemplate.CastTarget.None || state.Data.ExpectTarget == expectTarget)
                    && (!checkRange || target == null || state.checkTargetRange(target)))
                {
                    list.Add(state);
                }
            }
            return list.Count > 0 ? list[RandomN.Next(list.Count)] : null;
        }

        public StateSkill launchSkill(int skillID, LaunchSkillParam param)
        {
            return launchSkill(getSkillState(skillID), param);
        }

        /// <summary>
        /// IFormula.TryLaunchSkill decides; then the skill state starts, the skill goes into
        /// cooldown and OnLaunchSkill fires. The hit lands at the next update.
        /// </summary>
        public StateSkill launchSkill(SkillState skill, LaunchSkillParam param)
        {
            if (skill == null || IsDead() || IsStun || !skill.TryLaunch())
            {
                return null;
            }
            if (!TemplateManager.Formula.TryLaunchSkill(this, skill, ref param))
            {
                return null;
            }
            InstanceUnit target = Parent.getUnit(param.TargetUnitID);
            if (target == null && (skill.Data.ExpectTarget == SkillTemplate.CastTarget.SELF))
            {
                target = this;
            }
            StateSkill state = new StateSkill(this, skill, target);
            if (!changeState(state))
            {
                return null;
            }
            skill.ForceIntoCD();
            if (OnLaunchSkill != null)
            {
                OnLaunchSkill(this, skill);
            }
            return state;
        }

        public StateSkill launchRandomSkill(SkillTemplate.CastTarget expectTarget, LaunchSkillParam param)
        {
            return launchSkill(getRandomLaunchableExpectSkill(expectTarget), param);
        }

        /// <summary>
        /// Stops the skill being cast and launches a random one at target.
        /// </summary>
        public virtual bool tryLaunchRandomSkillAndCancelCurrentSkill(InstanceUnit target, bool autoFocusNearTarget = false)
        {
            if (CurrentState is StateSkill)
            {
                startIdle(true);
            }
            SkillState skill = getRandomLaunchableExpectSkill(target, SkillTemplate.CastTarget.None);
            return skill != null && launchSkill(skill, new LaunchSkillParam(target.ID, null, autoFocusNearTarget)) != null;
        }

        #endregion

        #region Buffs

        /// <summary>
        /// IFormula.TryAddBuff decides (and gives the tag); a buff of the same id is replaced;
        /// then IFormula.OnBuffBegin.
        /// </summary>
        public virtual BuffState AddBuff(BuffTemplate buff, InstanceUnit sender, int pointMaxOverLayer = 0, bool forever = false, bool bMaxOverlayer = false, int buffExt = 0, bool isControlBuf = false, bool bMaxRest = false, int addLayers = 0)
        {
            if (IsDead())
            {
                return null;
            }
            object tag;
            BuffTemplate data = buff;
            if (!TemplateManager.Formula.TryAddBuff(this, sender, ref data, out tag))
            {
                return null;
            }
            foreach (BuffState old in mBuffs.ToArray())
            {
                if (old.Data.ID == data.ID)
                {
                    endBuff(old, "replace", true);
                }
            }
            BuffState state = new BuffState(this, data, sender, tag, forever ? 0 : data.LifeTimeMS);
            mBuffs.Add(state);
            TemplateManager.Formula.OnBuffBegin(this, state, sender);
            return state;
        }

        public void GetAllBuffStatus(List<BuffState> list)
        {
            list.AddRange(mBuffs);
        }

        public void removeBuff(int buffID, string result)
        {
            foreach (BuffState state in mBuffs.ToArray())
            {
                if (state.Data.ID == buffID)
                {
                    endBuff(state, result, false);
                }
            }
        }

        public void clearBuffs(string result)
        {
            foreach (BuffState state in mBuffs.ToArray())
            {
                endBuff(state, result, false);
            }
        }

        private bool hasBuff(Predicate<BuffState> test)
        {
            return mBuffs.Exists(test);
        }

        private void endBuff(BuffState state, string result, bool replace)
        {
            if (mBuffs.Remove(state))
            {
                TemplateManager.Formula.OnBuffEnd(this, state, result, replace);
            }
        }

        /// <summary>
        /// Each buff's timer: IFormula.OnBuffUpdate, and OnBuffEnd when its time is up.
        /// </summary>
        private void updateBuffs(int intervalMS)
        {
            foreach (BuffState state in mBuffs.ToArray())
            {
                state.PassTimeMS += intervalMS;
                TemplateManager.Formula.OnBuffUpdate(this, state, intervalMS);
                if (state.IsEnd)
                {
                    endBuff(state, "timeout", false);
                }
            }
        }

        #endregion
    }
}
