/*
 * Drives a pet unit whose behaviour is tied to an owner. SetMaster stores the owner, sets it as
 * the summoner, subscribes to its combat-state changes and pushes the current state at once;
 * Dispose removes that subscription. Identity and PK queries forward to the virtual of the
 * InstancePet.Master unit when one exists. Party checks follow SummonerUnit, while attackability
 * and team visibility follow the stored mMaster. Server events update skills, HP/MP, follow mode
 * and base info, and each trigger-skill update first advances the recovery tasks.
 */
using System;
using CommonAI;
using CommonAI.Data;
using CommonAI.ZoneClient;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using XmdsCommon;
using XmdsCommon.Plugin;
using XmdsCommon.Message;
using XmdsCommonServer;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Message;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.Plugin
{
    public class XmdsVirtual_Pet : XmdsVirtual
    {
        public XmdsVirtual_Pet(XmdsInstancePet unit)
            :base(unit)
        {

        }

		/// <summary>
		/// Installs a fresh PetVisibleDataB2C. UpdateBaseInfo only pushes changes when the visible
		/// info already has that type, so this must run before those updates reach clients.
		/// </summary>
		public void InitVisibleData(PetBaseInfo info)
		{
            PetVisibleDataB2C visInfo = new PetVisibleDataB2C();
			visInfo.BaseInfo = info;

            mUnit.Level = info.level;

            mUnit.SetVisibleInfo(visInfo);
		}

        /// <summary>
        /// All three tasks are advanced on every trigger-skill update. In this class only
        /// mHPMPRecoveryTask is started, by an HP change that has a positive Duration.
        /// </summary>
        private XmdsVirtual_Player.ItemRecoveryTask mHPRecoveryTask = new XmdsVirtual_Player.ItemRecoveryTask();
        private XmdsVirtual_Player.ItemRecoveryTask mMPRecoveryTask = new XmdsVirtual_Player.ItemRecoveryTask();
        private XmdsVirtual_Player.ItemRecoveryTask mHPMPRecoveryTask = new XmdsVirtual_Player.ItemRecoveryTask();


        /// <summary>
        /// Set only by SetMaster and cleared by Dispose. It is a separate reference from
        /// InstancePet.Master, which the identity getters below read.
        /// </summary>
        private XmdsVirtual mMaster = null;

        public void SetMaster(XmdsVirtual master)
        {
            mMaster = master;

            if (mUnit != null)
            {
                (mUnit as XmdsInstancePet).SummonerUnit = mMaster.mUnit;
            }

            // Calling the handler right after subscribing puts the pet in the master's current
            // combat state instead of waiting for the next change.
            master.OnHandleCombatChangeEvent += this.Master_OnHandleCombatChangeEvent;
            Master_OnHandleCombatChangeEvent(master.CombatState);
        }

        void Master_OnHandleCombatChangeEvent(BattleStatus status)
        {
            (mUnit as XmdsInstancePet).OnMasterChangeCombatStatus(status);
        }

        /// <summary>
        /// Each of the six getters from here to GetCurPKMode uses the same pattern: when the pet
        /// has a Master, it answers with the Master virtual's value, so the pet shares its owner's
        /// player UUID, force, guild, server and PK state; otherwise it uses the base value.
        /// </summary>
        public override string GetPlayerUUID()
        {
            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master != null)
                return (master.Virtual as XmdsVirtual).GetPlayerUUID();

            return base.GetPlayerUUID();
        }
        public override Int32 GetForceID()
        {
            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master != null)
                return (master.Virtual as XmdsVirtual).GetForceID();

            return base.GetForceID();
        }
        public override string GetGuildID()
        {
            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master != null)
                return (master.Virtual as XmdsVirtual).GetGuildID();

            return base.GetGuildID();
        }
        public override Int32 GetServerID()
        {
            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master != null)
                return (master.Virtual as XmdsVirtual).GetServerID();

            return base.GetServerID();
        }
        public override PKLevel GetCurPKLevel()
        {
            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master != null)
                return (master.Virtual as XmdsVirtual).GetCurPKLevel();

            return base.GetCurPKLevel();
        }
        public override PKMode GetCurPKMode()
        {
            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master != null)
                return (master.Virtual as XmdsVirtual).GetCurPKMode();

            return base.GetCurPKMode();
        }

        /// <summary>
        /// The self-check runs before delegation, so a pet asked about itself with includeSelf set
        /// returns true. Any other target is judged by the summoner's own membership rules.
        /// </summary>
        public override bool IsMember(XmdsVirtual target, PKMode mode, bool includeSelf, bool onlyForTeam)
        {
            if (includeSelf && this.mUnit == target.mUnit)
                return true;

            InstanceUnit summonerUnit = (mUnit as InstancePet).SummonerUnit;

            if (summonerUnit != null)
            {
                XmdsVirtual summoner = summonerUnit.Virtual as XmdsVirtual;
                return summoner.IsMember(target, mode, includeSelf, onlyForTeam);
            }

            return base.IsMember(target, mode, includeSelf, onlyForTeam);
        }

        /// <summary>
        /// Compares against InstancePet.Master, not mMaster.
        /// </summary>
        public bool IsMaster(XmdsVirtual target)
        {
            bool isMaster = false;

            if ((mUnit as InstancePet).Master == target.mUnit)
            {
                isMaster = true;
            }
            return isMaster;
        }

        public XmdsVirtual GetMaster()
        {
            return mMaster;
        }

        /// <summary>
        /// Returns 0 when SetMaster has not run or after Dispose has cleared mMaster.
        /// </summary>
        public override uint GetMasterID()
        {
            if (mMaster != null)
                return mMaster.mUnit.ID;

            return 0;
        }
        public override InstanceUnit GetMasterUnit()
        {
            if (mMaster != null)
                return mMaster.mUnit;

            return null;
        }

        /// <summary>
        /// Only when CalPKValue accepts the kill and the victim is a player-side unit at
        /// PKLevel.NONE is the kill handed to the owning player's OnKillUnit. That owner then
        /// receives the PK handling. The pet never calls the base OnKillUnit.
        /// </summary>
        override public void OnKillUnit(XmdsVirtual dead)
        {
            if (CalPKValue(dead))
            {
                if (dead.IsPlayerUnit() && dead.GetCurPKLevel() == PKLevel.NONE)
                {
                    XmdsInstancePlayer masterPlayer = (mUnit as InstancePet).Master as XmdsInstancePlayer;
                    if (masterPlayer != null)
                    {
                        (masterPlayer.Virtual as XmdsVirtual).OnKillUnit(dead);
                    }
                }
            }
        }

        /// <summary>
        /// The ContainsID guard keeps the target from being added to the hate list twice. The hit
        /// is then reported to the master so that it reacts as if it had hit the target itself.
        /// </summary>
        override public void OnHitOthter(XmdsVirtual target)
        {
            if (!this.mHateSystem.ContainsID(target.mUnit.ID))
            {
                this.mHateSystem.AddTarget(target);
            }

            XmdsVirtual master = this.GetMaster();
            if (master != null)
                master.OnHitOthter(target);
        }

        /// <summary>
        /// Returns true only when the Master is an XmdsInstancePlayer. A null Master fails the type
        /// test and gives false.
        /// </summary>
        public override bool IsPlayerUnit()
        {
            bool isPlayer = false;
            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master is XmdsInstancePlayer)
            {
                isPlayer = true;
            }

            return isPlayer;
        }
        public override XmdsVirtual_Player GetPlayerUnit()
        {
            XmdsVirtual_Player result = null;

            InstanceUnit master = (mUnit as InstancePet).Master;
            if (master != null && master is XmdsInstancePlayer)
            {
                result = master.Virtual as XmdsVirtual_Player;
            }

            return result;
        }

        #region Update
        /// <summary>
        /// Also stamps MasterID onto the passed info object before storing it. The change event is
        /// queued only when the visible info is pet data, so pets whose visible data was never
        /// initialised get no client update.
        /// </summary>
        public void UpdateBaseInfo(PetBaseInfo info)
        {
			mUnit.Level = info.level;

			mProp.ServerData.BaseInfo.UnitLv = info.level;

            XmdsVirtual master = this.GetMaster();
            if (master != null) info.MasterID = master.mUnit.ID;

            if (mUnit.VisibleInfo is PetVisibleDataB2C)
            {
                PetVisibleDataB2C visInfo = mUnit.VisibleInfo as PetVisibleDataB2C;
                visInfo.BaseInfo = info;

                PetBaseInfoChangeEventB2C evt = new PetBaseInfoChangeEventB2C();
                evt.BaseInfo = info;
                mUnit.queueEvent(evt, false);
            }
        }
        /// <summary>
        /// Wraps the props in a property event and sends it through the same handler that player
        /// property changes use.
        /// </summary>
        public void UpdatePetProps(XmdsUnitProp prop)
        {
            XmdsUnitPropEventB2C evt = new XmdsUnitPropEventB2C();
            evt.Props = prop;
            OnPlayerPropertiesChanged(evt);
        }
        #endregion

        /// <summary>
        /// A null event or an unlisted OperateID changes nothing. Reset goes through ResetSkill
        /// rather than the skill helper.
        /// </summary>
        public void OnReceivePetSkillChangeEventR2B(PetSkillChangeEventR2B evt)
        {
            if (evt != null)
            {
                switch (evt.OperateID)
                {
                    case PlayerSkillChangeEventR2B.SkillOperate.Replace:
                        mSkillHelper.ReplaceSkill(evt.SkillList);
                        break;
                    case PlayerSkillChangeEventR2B.SkillOperate.Add:
                        mSkillHelper.AddSkill(evt.SkillList);
                        break;
                    case PlayerSkillChangeEventR2B.SkillOperate.Remove:
                        mSkillHelper.RemoveSkill(evt.SkillList);
                        break;
					case PlayerSkillChangeEventR2B.SkillOperate.Reset:
						ResetSkill(evt.SkillList);
						break;
                }

            }
        }

        public override void OnUpdateTriggerSkill(int intervalMS, bool slowRefresh)
        {
            // Recovery ticks run before the base skill update in each frame.
            UpdateItemRecoveryTask(intervalMS);

            base.OnUpdateTriggerSkill(intervalMS, slowRefresh);
        }

        private void UpdateItemRecoveryTask(int intervalMS)
        {
            mHPRecoveryTask.Update(intervalMS);
            mMPRecoveryTask.Update(intervalMS);
            mHPMPRecoveryTask.Update(intervalMS);
        }

        /// <summary>
        /// Only the HP and NPC change types are handled; the rest are ignored.
        /// </summary>
        public void OnRceivePropertyChangeEventR2B(PropertyChangeEventR2B evt)
        {
            FormatLog("OnRceivePropertyChangeOrder");

            bool hpAdded = false;
            switch (evt.ChangeType)
            {
                case PropertyChangeEventR2B.PropertyChangeType.HP:
                    // A positive Duration starts timed recovery, with true passed to Init.
                    // Otherwise ChangeValue is applied at once by AddHP.
                    if (evt.Duration > 0)
                    {
                        mHPMPRecoveryTask.Init(this, evt, true);
                    }
                    else
                    {
                        hpAdded = AddHP(evt.ChangeValueType, evt.ChangeValue, false);
                    }

                    break;
                case PropertyChangeEventR2B.PropertyChangeType.NPC:
                    // The NPC type fully restores HP and MP and ignores ChangeValue. The check
                    // skips the restore when both are already full; for example, 100/100 HP with
                    // 40/50 MP still triggers it.
                    if (mUnit.CurrentHP != mUnit.MaxHP || mUnit.CurrentMP != mUnit.MaxMP)
                    {
                        AddHP(mUnit.MaxHP, null, false, DamageSource.DS_PhysicalAttack);
                        AddMP(mUnit.MaxMP, null, false, true);
                    }
                    break;
            }
        }
		public void OnReceivePetFollowModeChangeEventR2B(PetFollowModeChangeEventR2B evt)
		{
			SetFollowMode(evt.mode);
		}

		public void SetFollowMode(XmdsPetConifg.XmdsPetFollowMode mode)
		{
			(mUnit as XmdsInstancePet).SetFollowMode(mode);
		}

        protected override void Dispose()
        {
            if (mMaster != null)
            {
                // Unsubscribing before base disposal stops the master's event from calling into a
                // disposed pet.
                mMaster.OnHandleCombatChangeEvent -= this.Master_OnHandleCombatChangeEvent;
                mMaster = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// With a master, the owner's rules alone decide whether the attacker may hit the pet.
        /// </summary>
        public override bool IsAttackable(XmdsVirtual attacker)
        {
            XmdsVirtual master = this.GetMaster();
            if (master != null)
                return master.IsAttackable(attacker);

            return base.IsAttackable(attacker);
        }

        /// <summary>
        /// With a master, the pet is visible exactly while the master is alive. The setter always
        /// writes the base value, which the getter only uses when there is no master.
        /// </summary>
        public override bool TeamMemberVisible
        {
            get
            {
                if (mMaster != null)
                    return !mMaster.mUnit.IsDead();

                return base.TeamMemberVisible;
            }
            set
            {
                base.TeamMemberVisible = value;
            }
        }
    }
}
