// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using CommonLang;
using CommonLang.Vector;

namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// A unit's threat list: one HateInfo per unit it hates, highest threat first after Sort.
    /// </summary>
    public class HateSystem : IComparer<HateSystem.HateInfo>
    {
        public class HateInfo
        {
            public readonly InstanceUnit Unit;
            public long HateValue;

            public HateInfo(InstanceUnit unit)
            {
                this.Unit = unit;
            }
        }

        public readonly InstanceUnit Owner;
        protected readonly List<HateInfo> unitList = new List<HateInfo>();
        protected readonly HashMap<uint, HateInfo> unitMap = new HashMap<uint, HateInfo>();

        public HateSystem(InstanceUnit owner)
        {
            this.Owner = owner;
        }

        /// <summary>
        /// Adds the unit with zero threat, or returns its entry when it is already listed.
        /// </summary>
        public HateInfo Add(InstanceUnit unit)
        {
            HateInfo info;
            if (unitMap.TryGetValue(unit.ID, out info))
            {
                return info;
            }
            info = new HateInfo(unit);
            unitList.Add(info);
            unitMap.Add(unit.ID, info);
            onTargetAdded(info);
            return info;
        }

        public void Remove(InstanceUnit unit)
        {
            HateInfo info;
            if (unit != null && unitMap.TryGetValue(unit.ID, out info))
            {
                removeInfo(info);
            }
        }

        public void Clear()
        {
            List<HateInfo> list = new List<HateInfo>(unitList);
            unitList.Clear();
            unitMap.Clear();
            foreach (HateInfo info in list)
            {
                onTargetRemoved(info);
            }
        }

        public bool ContainsID(uint id)
        {
            return unitMap.ContainsKey(id);
        }

        public int getHateSize()
        {
            return unitList.Count;
        }

        public void GetHateList(List<HateInfo> list)
        {
            list.AddRange(unitList);
        }

        /// <summary>
        /// Drops dead units and units farther than range from pos; returns how many are left.
        /// </summary>
        public int updateHateList(float range, Vector2 pos)
        {
            foreach (HateInfo info in unitList.ToArray())
            {
                if (info.Unit.IsDead() || CMath.getDistance(pos.X, pos.Y, info.Unit.X, info.Unit.Y) > range)
                {
                    removeInfo(info);
                }
            }
            return unitList.Count;
        }

        /// <summary>
        /// Called when the owner is hit by attacker: lists the attacker and tells onOwnerHitted.
        /// </summary>
        public void OwnerHitted(InstanceUnit attacker, AttackSource attack, int reduceHP)
        {
            onOwnerHitted(Add(attacker), attack, reduceHP);
        }

        /// <summary>
        /// Drops dead units from the list.
        /// </summary>
        public virtual void Update(int intervalMS)
        {
            foreach (HateInfo info in unitList.ToArray())
            {
                if (info.Unit.IsDead())
                {
                    removeInfo(info);
                }
            }
        }

        public virtual void Sort()
        {
            unitList.Sort(this);
        }

        /// <summary>
        /// Higher threat first.
        /// </summary>
        public virtual int Compare(HateInfo x, HateInfo y)
        {
            return y.HateValue.CompareTo(x.HateValue);
        }

        /// <summary>
        /// The living unit with the highest threat (only monsters when onlyMonster), or null.
        /// </summary>
        public virtual InstanceUnit GetHated(bool onlyMonster = false)
        {
            Sort();
            foreach (HateInfo info in unitList)
            {
                if (!info.Unit.IsDead() && (!onlyMonster || info.Unit.IsMonster))
                {
                    return info.Unit;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops the current attack target, the head of the sorted list.
        /// </summary>
        public virtual void forceRemoveAtkTraget()
        {
            if (unitList.Count > 0)
            {
                Sort();
                removeInfo(unitList[0]);
            }
        }

        protected virtual void onTargetAdded(HateInfo target)
        {
        }

        protected virtual void onTargetRemoved(HateInfo target)
        {
        }

        protected virtual void onOwnerHitted(HateInfo attacker, AttackSource attack, int reduceHP)
        {
        }

        private void removeInfo(HateInfo info)
        {
            unitList.Remove(info);
            unitMap.Remove(info.Unit.ID);
            onTargetRemoved(info);
        }
    }
}
