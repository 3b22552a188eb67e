/*
 * Base for buff behaviour bound to a buff template: OverrideTemplate links the object to a
 * template, and subclasses then react through begin, end, hit and update hooks, which all do
 * nothing by default.
 */
using XmdsCommon.Plugin;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Formula;
using CommonAI.Zone;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    /// <summary>
    /// UnitBuff是和XmsBuff相关联的对象，
    /// 1.至少具有一个buffID
    /// 2.一定要有触发条件
    /// 3.做好效果
    /// </summary>
    public abstract class UnitBuff : XmdsBuffVirtual
    {
        private int mBuffLv = 0;
        public virtual int BuffLV { get { return mBuffLv; } set { mBuffLv = value; } }
        /// <summary>
        /// Set from the template ID in OverrideTemplate and stays 0 until then.
        /// </summary>
        protected int BindBuffID = 0;
        protected bool mInvalid = false;

        protected UnitBuff()
        {
        }

        public abstract int GetAbilityID();
        
        public int GetBindBuffID()
        {
            return this.BindBuffID;
        }

        protected virtual void OnBindTemplate(ref BuffTemplate buffTemplate)
        {

        }

        /// <summary>
        /// Records the template ID first, then registers this object in the template's
        /// XmdsBuffProperties, and only then runs the OnBindTemplate hook, so subclasses can
        /// already read BindBuffID inside it.
        /// </summary>
        public void OverrideTemplate(ref BuffTemplate buffTemplate)
        {
            this.BindBuffID = buffTemplate.ID;
            (buffTemplate.Properties as XmdsBuffProperties).addBuffVirtual(this);
            this.OnBindTemplate(ref buffTemplate);
        }

       
        /// <summary>
        /// buff开启时的效果如：属性变化
        /// </summary>
        public virtual void BuffBegin(XmdsVirtual hitter, XmdsVirtual attacker, InstanceUnit.BuffState state)
        {

        }

        /// <summary>
        /// buff结束时还原的效果
        /// </summary>
        public virtual void BuffEnd(XmdsVirtual hitter, InstanceUnit.BuffState state, bool replace)
        {

        }
        public virtual int BuffHit(XmdsVirtual hitter, XmdsVirtual attacker, AttackSource source, ref XmdsVirtual.AtkResult result)
        {
            // By default a hit adds nothing and returns 0.
            return 0;
        }

        public bool IsInvaild() { return this.mInvalid; }

        /// <summary>
        /// Copies the backing fields directly, so an override of the BuffLV property does not
        /// change what gets copied.
        /// </summary>
        public virtual void CopyTo(UnitBuff other)
        {
            other.BindBuffID = this.BindBuffID;
            other.mBuffLv = this.mBuffLv;
        }

        public virtual void BuffUpdate(XmdsVirtual unit,InstanceUnit.BuffState state)
        {

        }
    }
}
