// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using CommonAI.Zone.Helper;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A unit that belongs to a master (pets and summons): it follows the master.
    /// </summary>
    public class InstancePet : InstanceUnit, ISummonedUnit
    {
        protected InstanceUnit mMaster;

        public InstancePet(InstanceZone zone, UnitInfo info, string name, int force, int level)
            : base(zone, info, name, force, level)
        {
        }

        public InstanceUnit Master
        {
            get { return mMaster; }
            set { mMaster = value; }
        }

        public InstanceUnit SummonerUnit { get; set; }

        internal override void doUpdate(int intervalMS, bool slowRefresh)
        {
            base.doUpdate(intervalMS, slowRefresh);
            if (!IsDead())
            {
                OnPetUpdate();
            }
        }

        /// <summary>
        /// Each update of a living pet.
        /// </summary>
        protected virtual void OnPetUpdate()
        {
        }

        /// <summary>
        /// The pet takes its part of damage done to its master.
        /// </summary>
        public virtual void PetShareDamage(int baseDmgValue, InstanceUnit sender)
        {
        }

        public void transportToMaster()
        {
            if (mMaster != null)
            {
                setPos(mMaster.X, mMaster.Y);
            }
        }

        public void followMaster()
        {
            if (mMaster != null)
            {
                changeState(new StateFollowMaster(this, mMaster));
            }
        }

        protected virtual void followMasterChangeSpeed(float speedChag)
        {
        }

        protected virtual bool tryAutoLaunch(SkillState st, InstanceUnit target)
        {
            return launchSkill(st, new LaunchSkillParam(target.ID)) != null;
        }

        /// <summary>
        /// Following the master.
        /// </summary>
        public class StateFollowMaster : StateFollow
        {
            public StateFollowMaster(InstancePet pet, InstanceUnit master)
                : base(pet, master)
            {
            }

            /// <summary>
            /// Following ends once the master is reached: the pet is idle.
            /// </summary>
            protected override void onUpdateFollowed(IPositionObject target)
            {
                IsDone = true;
                if (unit.CurrentState == this)
                {
                    unit.startIdle();
                }
            }
        }
    }
}
