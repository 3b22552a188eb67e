using System;
using System.Collections.Generic;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game data of a buff template (the object in BuffTemplate.Properties): its abilities and the
    /// buff scripts bound to it.
    /// </summary>
    public class XmdsBuffProperties : ICloneable
    {
        public enum XmdsBuffAbility
        {
            STEALTH,
            DEBUFF_MECH,
            LIMIT_SKILL,
            SNARE,
            LIMITED_LINKING,
            BURNING,
            LIMITED_PATROL,
            LIMIT_ATTACK,
            SILENCE,
            IGNITE,
        }

        public class XmdsBuffAbilityNode
        {
            public XmdsBuffAbility ability;
        }

        /// <summary>
        /// The buff can be dispelled.
        /// </summary>
        public bool Dispelled;
        public List<XmdsBuffAbilityNode> BuffAbilityList;

        private List<XmdsBuffVirtual> mBuffVirtualList = new List<XmdsBuffVirtual>();

        public List<XmdsBuffVirtual> GetBuffVirtualList()
        {
            return mBuffVirtualList;
        }

        public void addBuffVirtual(XmdsBuffVirtual buff)
        {
            mBuffVirtualList.Add(buff);
        }

        /// <summary>
        /// A cloned buff template gets its own script list, so scripts bound to one copy stay off the others.
        /// </summary>
        public object Clone()
        {
            XmdsBuffProperties ret = (XmdsBuffProperties)MemberwiseClone();
            ret.mBuffVirtualList = new List<XmdsBuffVirtual>(mBuffVirtualList);
            return ret;
        }
    }

    /// <summary>
    /// Base of the buff scripts bound to a buff template.
    /// </summary>
    public abstract class XmdsBuffVirtual
    {
        /// <summary>
        /// Releases what the script holds; the base holds nothing.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
