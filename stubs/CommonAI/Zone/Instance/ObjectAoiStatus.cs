// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A private view area: the objects inside see each other as the flags say.
    /// </summary>
    public class ObjectAoiStatus
    {
        private readonly List<InstanceZoneObject> mObjects = new List<InstanceZoneObject>();

        public ObjectAoiStatus()
        {
        }

        public IEnumerable<InstanceZoneObject> Objects
        {
            get { return mObjects; }
        }

        public virtual bool CanSeeMe
        {
            get { return false; }
        }

        public virtual bool CanSeeOther
        {
            get { return false; }
        }

        public virtual bool IsNeedNotifyClient
        {
            get { return false; }
        }

        public int GetUnitCountByForce(int force)
        {
            int count = 0;
            foreach (InstanceZoneObject o in mObjects)
            {
                InstanceUnit u = o as InstanceUnit;
                if (u != null && u.Force == force)
                {
                    count++;
                }
            }
            return count;
        }

        internal void doObjectEnter(InstanceZoneObject o)
        {
            mObjects.Add(o);
            onObjectEnter(o);
        }

        internal void doObjectLeave(InstanceZoneObject o)
        {
            mObjects.Remove(o);
            onObjectLeave(o);
        }

        protected virtual void onObjectEnter(InstanceZoneObject o)
        {
        }

        protected virtual void onObjectLeave(InstanceZoneObject o)
        {
        }
    }
}
