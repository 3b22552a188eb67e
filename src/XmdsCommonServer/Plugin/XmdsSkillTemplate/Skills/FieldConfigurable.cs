/*
 * Two attributes that carry descriptive text: one marks configurable fields, and the other tags a
 * skill class with a description and a category.
 */
using System;
using CommonLang.Property;
using XmdsCommon.Plugin;
using XmdsCommonServer.XLS.Data;
using CommonAI.Zone;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    /// <summary>
    /// 被“ConfigToolExcel”工具识别的配置属性，使用此工具可以使得excel中自动发生改变
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldConfigurable : Attribute
    {
        public readonly string Desc;

        /// <summary>
        /// Syntax： FieldConfigurable("技能特殊数据1")
        /// </summary>
        public FieldConfigurable(string desc)
        {
            this.Desc = desc;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SkillTypeAttribute : Attribute
    {
        public readonly string Desc;
        /// <summary>
        /// Read by AbstractSkill.CompareTo as the first sort key, ahead of the skill ID.
        /// </summary>
        public readonly string Category;
        public SkillTypeAttribute(string desc, string catgory)
        {
            Desc = desc;
            Category = catgory;
        }
    }
}
