/*
 * Base for skill scripts: subclasses supply an ID, a value lookup and a reaction to data changes.
 * The base adds an init hook, ordering by category and then by ID, and a guarded read of
 * parameters.
 */
using System;
using CommonLang.Property;
using XmdsCommon.Plugin;
using CommonLang.Log;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    public abstract class AbstractSkill : IComparable<AbstractSkill>
    {
        public abstract int SkillID
        {
            get;
        }

        public AbstractSkill()
        {
        }

        /// <summary>
        /// 当自身或影响自身的数值发生改变时，可通过次接口使自身的处理逻辑发生改变：
        /// 改变前后数值都要读，变化意义不大时不必作此决策
        /// </summary>
        public abstract void SkillDataChange(GameSkill gs, XmdsVirtual unit);

        public virtual void InitOver(XmdsVirtual unit, GameSkill info)
        {
            OnInitOver(unit, info);
        }

        protected virtual void OnInitOver(XmdsVirtual unit, GameSkill info)
        {

        }

        public abstract int GetSkillValue(AbstractSkillType type);

        /// <summary>
        /// Orders first by the Category string of each type's SkillTypeAttribute, then by the
        /// difference of the IDs. For two skills of the same category with IDs 100 and 105 the
        /// result is -5, so this one sorts first.
        /// </summary>
        public int CompareTo(AbstractSkill other)
        {
            var thisAttr = PropertyUtil.GetAttribute<SkillTypeAttribute>(this.GetType());
            var otherAttr = PropertyUtil.GetAttribute<SkillTypeAttribute>(other.GetType());
           
            var cmp = thisAttr.Category.CompareTo(otherAttr.Category);
            if(cmp != 0)
            {
                return cmp;
            }
            return this.SkillID - other.SkillID;
        }

        /// <summary>
        /// Any exception from the lookup is logged with the skill ID and key, and v falls back to
        /// XmdsSkillValue.Default, so the out value is always assigned.
        /// </summary>
        protected void InitData(XmdsSkillData data, out XmdsSkillValue v, XmdsSkillData.XmdsSkillDataKey key)
        {
            try
            {
                v = data.GetParamValue(key);
            }
            catch (Exception ex)
            {
                XmdsBattleHelper.LogError(string.Format("Skill【{0}】InitSkillParam【{1}】 \r\nError：{2}", this.SkillID, key, ex));
                v = XmdsSkillValue.Default;
            }
        }

        public virtual void DoSkillDispose(int skillID)
        {

        }
    }
}
