/*
 * Runs a summoned pet that serves a master: its activity, attackability and visibility depend on
 * whether the master exists, is alive and is ready. Each pet update teleports the pet back when it
 * strays past a limit, walks it toward the master when out of battle, and otherwise picks targets
 * by follow mode. Targets come from the master's hate list, sorted by distance to the pet, and are
 * attacked by switching into a follow-and-attack state. The master's combat status arrives through
 * OnMasterChangeCombatStatus and sets attack priority. The current attack target is remembered so
 * that doSomething can sidestep a unit blocking the pet while it casts.
 */
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonLang;
using CommonLang.Vector;
using System;
using System.Collections.Generic;
using System.Linq;
using XmdsCommon.Plugin;
using static XmdsCommon.Plugin.XmdsPetConifg;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;

namespace XmdsCommonServer.Plugin.Units
{
    public class XmdsInstancePet : InstancePet
    {
        /// <summary>
        /// Written only by OnMasterChangeCombatStatus; DoSomethingByMode reads it to choose between
        /// the master's enemies and the pet's own.
        /// </summary>
        private BattleStatus mMasterCombatStatus;
        private XmdsPetFollowMode mCurFollowMode = XmdsPetFollowMode.Guard;
        /// <summary>
        /// Filled from the follow-and-attack state in OnPetUpdate and cleared on teleport, out of
        /// battle and disposal; doSomething uses it as the target for sidestepping.
        /// </summary>
        private InstanceUnit mCurAtkUnit = null;
        /// <summary>
        /// Holds a squared distance, because CheckInAtkRange compares it against getDistanceSquare;
        /// e.g. PET_FOLLOW_DISTANCE_MAX 10 is stored as 100.
        /// </summary>
        private float mMaxFollowDistance = 10f;

        public XmdsInstancePet(InstanceZone zone, UnitInfo info, string name, int force, int level)
            : base(zone, info, name, force, level)
        {
            mMaxFollowDistance = (float)Math.Pow(Templates.CFG.PET_FOLLOW_DISTANCE_MAX, 2);
        }

        public override bool IsActive
        { 
            get 
            {
                // With no master, both master checks pass, so a masterless pet stays active while
                // it has HP.
                return Enable && CurrentHP > 0 && MasterIsReady()&& !IsMasterDead();
            }
        }

        public override bool IsAttackable
        {
            get
            {
                return Enable && MasterIsReady() && !IsMasterDead();
            }
        }

        public override bool IsVisible
        {
            get
            {
                // The pet is hidden while its master is dead, even if the base class would show
                // it.
                if(mMaster != null && mMaster.IsDead())
                {
                    return false;
                }
                return base.IsVisible;
            }
        }

        /// <summary>
        /// Only a player master can be not ready; no master, or a non-player master, counts as
        /// ready.
        /// </summary>
        public bool MasterIsReady()
        {
            if (mMaster == null)
            {
                return true;
            }
            else
            {
                if (mMaster is XmdsInstancePlayer)
                {
                    return (mMaster as XmdsInstancePlayer).IsPlayerReady();
                }
                else
                {
                    return true;
                }
            }
        }

        private bool IsMasterDead()
        {
            // A missing master is treated as alive so that masterless pets are not disabled.
            if (mMaster == null)
            {
                return false;
            }
            return mMaster.IsDead();
        }

        /// <summary>
        /// Hook: a subclass returning false turns off both the teleport-back and the idle walk
        /// toward the master.
        /// </summary>
        protected virtual bool CheckFollowMaster()
        {
            return true;
        }

        protected override void OnPetUpdate()
        {
            // Master-driven behaviour runs only while the master exists, is alive and is ready;
            // otherwise only an idle temporary summon acts, through DoSomethingByMode.
            if (mMaster != null && !IsMasterDead() && MasterIsReady())
            {
                // if the pet is too far from its master, bring it back
                if (CheckFollowMaster() && !CMath.includeRoundPoint(X, Y,
                    Templates.CFG.PET_FOLLOW_DISTANCE_LIMIT, mMaster.X, mMaster.Y))
                {
                    mCurAtkUnit = null;
                    transportToMaster();
                }
                else
                {

                }
                // When out of battle, the remembered target is dropped before deciding whether to
                // walk back and what to do next.
                if (checkOutOffBattle())
                {
                    mCurAtkUnit = null;
                    if (CheckFollowMaster() && Virtual.GetBattleStatus() <= BattleStatus.COMBAT)//out of battle
                    {
                        // The follow threshold is never smaller than the two bodies' combined
                        // size, so the pet does not keep pushing into the master; e.g. config 2
                        // with sizes 1.5 and 1 gives 2.5.
                        float idleFollowMaxDistance = Math.Max(XmdsConfig.Instance.PET_IDLE_FOLLOW_MAX_DISTANCE, Master.BodyBlockSize + this.BodyBlockSize);
                        if (!CMath.includeRoundPoint(X, Y,
                            idleFollowMaxDistance, mMaster.X, mMaster.Y))
                        {
                            followMaster();
                        }
                    }
                    DoSomethingByMode();
                }
                else if (CurrentState is InstanceUnit.StateFollowAndAttack)
                {
                    // Remembers who the pet is chasing so that doSomething can sidestep around
                    // blockers while casting at it.
                    mCurAtkUnit = (CurrentState as InstanceUnit.StateFollowAndAttack).TargetUnit;
                }
            }
            else if (Info.SumType == SummonType.TempPet
                && CurrentState is InstanceUnit.StateIdle)//召宠类型
            {
                DoSomethingByMode();
            }
        }

        /**
         * 脱离战斗状态
         * 
         */ 
        public virtual bool checkOutOffBattle()
        { 
            // Out of battle if idle, or if the master has neither hit anyone nor been damaged
            // within OUTOF_BATTLE_PLAYER; e.g. last hit 10000, window 5000, now 16000 gives 15000
            // < 16000, so that timer has expired.
            if(CurrentState is InstanceUnit.StateIdle || 
                (Master.mLastHitOtherTime + XmdsConfig.Instance.OUTOF_BATTLE_PLAYER < CUtils.localTimeMS
                && Master.mLastDamageTime + XmdsConfig.Instance.OUTOF_BATTLE_PLAYER < CUtils.localTimeMS))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only stores the mode; it takes effect the next time DoSomethingByMode runs.
        /// </summary>
        public void SetFollowMode(XmdsPetFollowMode mode)
        {
            if (mCurFollowMode != mode)
            {
                mCurFollowMode = mode;
            }
        }

        public override int GetTeamFateValue(UnitFateType fateType)
        {
            if (Master == null)
            {
                return 0;
            }
            return Master.GetTeamFateValue(fateType);
        }

        public void DoSomethingByMode()
        {
            // A pet without skills never attacks or moves here.
            if (IsNoneSkill)
            {
                return;
            }
            switch (mCurFollowMode)
            {
                case XmdsPetFollowMode.Guard:
                    // When the pet is not in battle and the master is walking, combat state is
                    // reset and the pet follows instead of looking for targets; the state check
                    // avoids restarting a follow already under way.
                    if (!IsPetCanAttack() 
                        && Master?.CurrentActionStatus == UnitActionStatus.Move
                        && !(CurrentState is StateFollowMaster))
                    {
                        Virtual.SetCombatState(BattleStatus.None, 0, "");
                        followMaster();
                        break;
                    }
                    // If the master is fighting an enemy, the master's enemies come first;
                    // otherwise the pet's own enemies come first. TryAtkSelfEnemy returns false in
                    // this class, so in practice only the master's enemies are attacked.
                    if (mMasterCombatStatus == BattleStatus.AttackEnemy)
                    {
                        if (TryAtkMasterEnemy(FindEnemy()))
                        {
                            break;
                        }
                        TryAtkSelfEnemy();
                    }
                    else
                    {
                        if (TryAtkSelfEnemy())
                        { 
                            break; 
                        }
                        TryAtkMasterEnemy(FindEnemy());
                    }
                    break;
                case XmdsPetFollowMode.DefendEnemy:
                    if (!IsPetCanAttack()
                    && Master?.CurrentActionStatus == UnitActionStatus.Move
                    && !(CurrentState is StateFollowMaster))
                    {
                        Virtual.SetCombatState(BattleStatus.None, 0, "");
                        followMaster();
                        break;
                    }
                    // DefendEnemy attacks the master's enemies only while the master fights an
                    // enemy or a neutral monster, unlike Guard, which tries them in any status.
                    if (mMasterCombatStatus == BattleStatus.AttackEnemy)
                    {
                        //主人作战,宠物跟随主人行动
                        if (TryAtkMasterEnemy(FindEnemy()))
                        {
                            break;
                        }
                    }
                    else if (mMasterCombatStatus == BattleStatus.AttackNeutralMonster)
                    { 
                        //主人打中立则宠物也可以打中立怪物，如果目标不对则攻击主人的敌方单位
                        if (TryAtkMasterEnemy(FindEnemy()))
                        {
                            break;
                        }
                    }
                    // In DefendEnemy mode the pet's own enemies are only considered when its own
                    // battle status is above COMBAT.
                    if (Virtual.GetBattleStatus() > BattleStatus.COMBAT)
                    {
                        if (TryAtkSelfEnemy())
                        {
                            break;
                        }
                    }
                    break;
                // Follow mode never attacks; the pet only moves through the teleport and idle
                // follow in OnPetUpdate.
                case XmdsPetFollowMode.Follow:
                    break;
            }
        }

        public void OnMasterChangeCombatStatus(BattleStatus status)
        {
            mMasterCombatStatus = status;
            // On entering enemy combat, any skill state the pet is in has block() called on it,
            // and targets are chosen again at once instead of waiting for the next update.
            if (mMasterCombatStatus == BattleStatus.AttackEnemy)
            {
                if (CurrentState is InstanceUnit.StateSkill)
                {
                    var skillState = CurrentState as InstanceUnit.StateSkill;
                    skillState.block();
                }
                DoSomethingByMode();
            }   
        }

        public override bool IsPet
        {
            get
            {
                return true;
            }
        }

        public override bool IsPlayerUnit
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns null when there is no master, the master's virtual is not an XmdsVirtual, or its
        /// hate list is empty.
        /// </summary>
        List<HateSystem.HateInfo> FindEnemy()
        {
            InstanceUnit unit = Master;
            if (unit == null)
            {
                return null;
            }
            XmdsVirtual virt = unit.Virtual as XmdsVirtual;
            if (virt == null)
            {
                return null;
            }
            HateSystem hateSystem = virt.GetHateSystem();

            List<HateSystem.HateInfo> hateList = new List<HateSystem.HateInfo>();
            hateSystem.GetHateList(hateList);
            if (hateList != null && hateList.Count > 0)
            {
                // Sorts nearest to the pet first, not nearest to the master. The float difference
                // is truncated to int, so squared distances less than 1 apart compare equal; e.g.
                // 3.4 and 3.9 give (int)(-0.5) = 0.
                hateList.Sort((a, b) =>
                {
                    float da = CMath.getDistanceSquare(a.Unit.X, a.Unit.Y, X, Y);
                    float db = CMath.getDistanceSquare(b.Unit.X, b.Unit.Y, X, Y);
                    return (int)(da - db);
                });
                return hateList;
            }
            return null;
        }

        protected virtual bool IsPetCanAttack()
        {
            var master = Master;
            if (master != null)
            {
                // True while the master has hit or been hit within OUTOF_BATTLE_PLAYER, or the pet
                // itself was damaged within it; with no master, always false.
                if (!(master.mLastHitOtherTime + XmdsConfig.Instance.OUTOF_BATTLE_PLAYER <= CUtils.localTimeMS
                    && master.mLastDamageTime + XmdsConfig.Instance.OUTOF_BATTLE_PLAYER <= CUtils.localTimeMS)
                    || mLastDamageTime + XmdsConfig.Instance.OUTOF_BATTLE_PLAYER > CUtils.localTimeMS)
                {
                    return true;
                }
            }
            return false;
        }

        bool TryAtkMasterEnemy(List<HateSystem.HateInfo> list)
        {
            if(list == null || list.Count == 0)
            {
                return false;
            }

            // Skills are tried in SkillStatus order, and the first one that launches ends the
            // search, so earlier skills take precedence.
            foreach (var st in SkillStatus)
            {
                if (st.LaunchSkill.AutoLaunch
                    && st.TryLaunch())
                {

                    // Self-targeted skills are aimed at the master, not at an enemy, and need the
                    // master to be in range.
                    if (st.Data.ExpectTarget == SkillTemplate.CastTarget.SELF)
                    {
                        if (CheckInAtkRange(Master, st.Data.AttackRange))
                        {
                            if (tryAutoLaunch(st, Master))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Enemies are tried nearest-first; each must pass IsCanAttack and the
                        // zone's attack rules for this skill before the range check.
                        foreach (var item in list)
                        {
                            InstanceUnit unit = item.Unit;
                            if (IsCanAttack(item.Unit)
                            && Parent.IsAttackable(this, unit, st.Data.ExpectTarget,
                             AttackReason.Magic, st.Data))
                            {
                                if (CheckInAtkRange(unit, st.Data.AttackRange))
                                {
                                    if (tryAutoLaunch(st, unit))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            return false;
        }

        protected virtual bool IsCanAttack(InstanceUnit unit)
        { 
            // By default the pet only attacks monsters; a subclass can widen this.
            return unit.IsMonster;
        }

        protected override bool tryAutoLaunch(InstanceUnit.SkillState st, InstanceUnit target)
        {
            if (st == null)
            {
                return false;
            }
            if (st.LaunchSkill.AutoLaunch && st.TryLaunch())
            {
                // Entering StateFollowAndAttack is what OnPetUpdate later reads to fill
                // mCurAtkUnit.
                changeState(new InstanceUnit.StateFollowAndAttack
                    (this, target, st.Data.ExpectTarget, false));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hook for a subclass to attack the pet's own enemies; returning false makes both attack
        /// modes rely on the master's list.
        /// </summary>
        protected virtual bool TryAtkSelfEnemy()
        {
            return false;
        }

        public override void InitSkills(LaunchSkill baseSkill, LaunchSkill[] skills)
        {
            // Skill setup waits until the virtual exists and reports its own skill init finished.
            if (Virtual == null
                || !(Virtual as XmdsVirtual).IsFinishSkillInit())
            {
                return;
            }
            base.InitSkills(baseSkill, skills);
        }

        /** 
         *  
         *  技能范围
         */ 
        protected bool CheckInAtkRange(InstanceUnit target, float skillrange)
        {
            bool inRange = false;
            float range = GetSkillAttackRange(skillrange);
            // First check: the target's body touches a circle of the skill's range around the pet.
            if (Collider.Object_HitBody_TouchRound(target, X, Y, range))
            {
                return true;
            }
            if(SummonerUnit != null && target != null)
            {
                // Otherwise the target counts as in range when it is within the follow distance of
                // the summoner; e.g. max 10 and a target 8 from the summoner gives 64 < 100, true
                // however far it is from the pet.
                inRange = CMath.getDistanceSquare(target.X, target.Y
                   , SummonerUnit.X, SummonerUnit.Y)
                   < mMaxFollowDistance;
            }
            return inRange;
        }

        public override bool tryLaunchRandomSkillAndCancelCurrentSkill(InstanceUnit target, bool autoFocusNearTarget = false)
        {
            // Disables this base behaviour for pets.
            return false;
        }

        public override void PetShareDamage(int baseDmgValue, InstanceUnit sender)
        {
            var virt = Virtual as XmdsVirtual;
            // Incoming shared damage is first scaled for the pet, then passed through the
            // share-master-damage event on the virtual, which may change it, before HP is reduced
            // with the sender credited.
            int dmgValue = XmdsDamageCalculator.GetPetDamage(baseDmgValue, virt);
            dmgValue = virt.DispatchShareMasterDmgEvent(dmgValue, sender);
            AddHP(-dmgValue, sender, true);
        }

        public override void doSomething()
        {
            // While casting at a remembered target, a successful sidestep replaces the base
            // behaviour for this call.
            if (CurrentState is InstanceUnit.StateSkill)
            {
                var unit = mCurAtkUnit;
                if (unit != null)
                {
                    if (tryMoveScatterTarget(unit))
                    {
                        return;
                    }
                }
            }
            base.doSomething();
        }

        protected virtual bool tryMoveScatterTarget(InstanceUnit target)
        {
            if(!IntersectObj)
            {
                // Throttled twice: no new try before mCheckAttackSpread, and then only on a random
                // percentage roll; the next allowed time is set only when the roll passes.
                if (CUtils.localTimeMS > mCheckAttackSpread
               && CUtils.RandomPercent(Parent.RandomN, Templates.CFG.AI_NPC_ATTACK_IDLE_SCATTER_PCT))
                {
                    mCheckAttackSpread = CUtils.localTimeMS + Templates.CFG.AI_NPC_ATTACK_IDLE_INTERVAL;
                    InstanceUnit block = null;
                    // Stops at the first other unit whose body touches the pet.
                    Parent.ForEachNearObjects<InstanceZoneObject>(X, Y, delegate (InstanceZoneObject o, ref bool cancel) {
                        if (o != this && o is InstanceUnit && Parent.TouchObject2(this, o))
                        {
                            block = o as InstanceUnit;
                            cancel = true;
                        }
                    });
                    if(block != null)
                    { 
                        // Two candidate spots lie at +90° and −90° from the heading toward the
                        // target, offset by both bodies' sizes; p1 is used only when it is
                        // strictly nearer the target, otherwise p2.
                        float degree = MathVector.getDegree(X, Y, target.X, target.Y);
                        float distance = BodyBlockSize + block.BodyBlockSize;
                        Vector2 p1 = new Vector2(X, Y);
                        Vector2 p2 = new Vector2(X, Y);
                        MathVector.movePolar(p1, degree + (float)Math.PI / 2, distance);
                        MathVector.movePolar(p2, degree - (float)Math.PI / 2, distance);
                        float dis1 = MathVector.getDistanceSquare(p1.X, p1.Y, target.X, target.Y);
                        float dis2 = MathVector.getDistanceSquare(p2.X, p2.Y, target.X, target.Y);
                        if(dis1 < dis2)
                        {
                            startMoveTo(p1.X, p1.Y);
                        }
                        else
                        {
                            startMoveTo(p2.X, p2.Y);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        protected override void Disposing()
        {
            // Drops the target reference before base disposal so the disposed pet no longer holds
            // that unit.
            mCurAtkUnit = null;
            base.Disposing();
        }
    };
}
