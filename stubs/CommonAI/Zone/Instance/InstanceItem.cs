// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using CommonLang;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// An item lying in the zone that units can pick up.
    /// </summary>
    public class InstanceItem : InstanceZoneObject
    {
        /// <summary>
        /// What clients are told about the item; ExtData is the game's own drop data.
        /// </summary>
        public class SyncItemInfo
        {
            public uint ObjectID;
            public int TemplateID;
            public string Name;
            public string DisplayName;
            public int Force;
            public object ExtData;
        }

        /// <summary>
        /// The item's body in the zone.
        /// </summary>
        public class ItemData
        {
            public float BodySize = 1f;
        }

        private readonly ItemTemplate mInfo;
        protected readonly ItemData mData = new ItemData();
        protected readonly SyncItemInfo mSyncInfo = new SyncItemInfo();
        protected TimeExpire<int> mRemovedExpire;
        protected TimeInterval<int> mViewTriggerTimer = new TimeInterval<int>(500);

        /// <summary>Where the item came from (1 = a drop).</summary>
        public int mFrom;

        public InstanceItem(InstanceZone zone, ItemTemplate item, string name, int force, InstanceUnit creater, string disPlayName)
            : base(zone)
        {
            mInfo = item;
            Name = name;
            Force = force;
            Creater = creater;
            DisplayName = disPlayName;
            mSyncInfo.TemplateID = item.TemplateID;
            mSyncInfo.Name = name;
            mSyncInfo.DisplayName = disPlayName;
            mSyncInfo.Force = force;
        }

        public ItemTemplate Info { get { return mInfo; } }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public int Force { get; private set; }
        public InstanceUnit Creater { get; private set; }
        public bool IsPaused { get; set; }

        public SyncItemInfo GenSyncItemInfo(bool force, string playerUUID)
        {
            mSyncInfo.ObjectID = ID;
            return mSyncInfo;
        }

        public virtual bool IsPickable(InstanceUnit unit)
        {
            return Enable && mInfo.Pickable && !unit.IsDead();
        }

        /// <summary>
        /// unit picks the item if it may: the item is used (OnUseItem) and leaves the zone.
        /// </summary>
        public bool PickItem(InstanceUnit unit)
        {
            if (!IsPickable(unit))
            {
                return false;
            }
            return DirectPickItem(unit, null);
        }

        /// <summary>
        /// unit takes the item without the pick rules; done runs after.
        /// </summary>
        public bool DirectPickItem(InstanceUnit unit, Action done)
        {
            if (!Enable)
            {
                return false;
            }
            unit.UseItem(mInfo, Creater);
            Parent.RemoveObject(this);
            if (done != null)
            {
                done();
            }
            return true;
        }

        protected override void onUpdate(bool slowRefresh)
        {
            if (IsPaused)
            {
                return;
            }
            if (mRemovedExpire != null && mRemovedExpire.Update(Parent.UpdateIntervalMS))
            {
                Parent.RemoveObject(this);
            }
        }
    }
}
