// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using CommonAI.Zone.Helper;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// Anything placed in a zone: a position, a facing, an id given by the zone and a view area.
    /// </summary>
    public class InstanceZoneObject : IPositionObject
    {
        private readonly InstanceZone mParent;
        private ObjectAoiStatus mAoiStatus;

        public InstanceZoneObject(InstanceZone zone)
        {
            mParent = zone;
        }

        public uint ID { get; internal set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Direction { get; set; }
        public bool Enable { get; internal set; }
        public int PassTimeMS { get; private set; }

        public InstanceZone Parent
        {
            get { return mParent; }
        }

        public TemplateManager Templates
        {
            get { return mParent.Templates; }
        }

        public ObjectAoiStatus AoiStatus
        {
            get { return mAoiStatus; }
        }

        public virtual bool IntersectObj
        {
            get { return true; }
        }

        public virtual bool IsVisible
        {
            get { return true; }
        }

        /// <summary>
        /// The player this object is bound to (only that player sees it), or null.
        /// </summary>
        public virtual string GetBindPlayerId()
        {
            return null;
        }

        /// <summary>
        /// Leaves the old view area and enters the new one (null = the shared world).
        /// </summary>
        public void setAoiStatus(ObjectAoiStatus aoi)
        {
            if (mAoiStatus == aoi)
            {
                return;
            }
            ObjectAoiStatus old = mAoiStatus;
            mAoiStatus = aoi;
            if (old != null)
            {
                old.doObjectLeave(this);
            }
            if (aoi != null)
            {
                aoi.doObjectEnter(this);
            }
        }

        public void setPos(float x, float y, bool sync = true)
        {
            X = x;
            Y = y;
        }

        public void faceTo(float x, float y)
        {
            Direction = (float)Math.Atan2(y - Y, x - X);
        }

        internal void doAdded(bool pointLv)
        {
            Enable = true;
            onAdded(pointLv);
        }

        internal virtual void doUpdate(int intervalMS, bool slowRefresh)
        {
            PassTimeMS += intervalMS;
            onUpdate(slowRefresh);
        }

        internal virtual void doRemoved()
        {
            Enable = false;
            setAoiStatus(null);
            Disposing();
        }

        protected virtual void onAdded(bool pointLv)
        {
        }

        protected virtual void onUpdate(bool slowRefresh)
        {
        }

        protected virtual void Disposing()
        {
        }
    }
}
