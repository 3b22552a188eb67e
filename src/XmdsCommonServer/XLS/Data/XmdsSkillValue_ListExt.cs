/*
 * Stores a skill value as a table of integer pairs: one row per level, each row a list of
 * IntIntData added through SetValue. GetValue returns the first number of an entry and GetValueExt
 * the second, addressed by a 1-based level and a 1-based ext index. When an index is rejected they
 * fall back to row 0 or entry 0 and log the call stack. Plain data holders for abyss multipliers,
 * buff configuration rows and ZhanYao settings are declared alongside.
 */
using System;
using System.Collections.Generic;
using CommonLang;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Formula;
using CommonLang.Log;
using System.Diagnostics;
using CommonLang.IO;
using CommonLang.XCSV;
using XmdsCommon.Plugin;
using CommonAI.Data;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;
using XmdsCommonServer.XLS;

namespace XmdsCommonServer.XLS.Data
{
    public class XmdsSkillValue_ListExt : XmdsSkillValue
    {
        /// <summary>
        /// The outer index is level minus one and the inner index is ext minus one; rows are kept
        /// in the order SetValue adds them.
        /// </summary>
        protected List<List<IntIntData>> mList = null;
        public XmdsSkillValue_ListExt(String content) : base(content, true)
        {
            this.mList = new List<List<IntIntData>>();
        }

        // 1,2:1,3/2,3:2,3
        internal void SetValue(List<IntIntData> list)
        {
            // A null or empty row is rejected with an exception, so every stored row has at least
            // one entry.
            if (list == null || list.Count == 0)
            {
                throw new Exception("无效的XmdsSkillValue_Array数据.");
            }
            this.mList.Add(list);            
        }

        public override Int32 GetValue(int lv, int ext)
        {
            // A level that IsValid rejects for the row count reads row 0 instead, so at least one
            // SetValue call must come before any lookup.
            int index = 0;
            if (this.IsValid(lv, this.mList.Count))
            {
                index = lv - 1;
            }
            List<IntIntData> datalist = this.mList[index];
            // For a valid ext, entry ext-1 is used: with entries (5,7),(9,11), ext 2 gives 9 here
            // and 11 from GetValueExt. Any other ext logs the content, lv, ext and a stack trace
            // and returns the first entry's value.
            if (this.IsValid(ext, datalist.Count))
            {
                return datalist[ext - 1].value1;
            }
            else
            {
                if (datalist.Count > 0)
                {
                    string loginfo = (new StackTrace()).ToString();                    
                    XmdsBattleHelper.LogError(string.Format("XmdsSkillValue_ListExt 1 get Value Error:skillcontent = {0}@{1}@{2}@{3}", this.mContent, lv, ext, loginfo));
                    return datalist[0].value1;
                }
                else
                {
                    string loginfo = (new StackTrace()).ToString();
                    XmdsBattleHelper.LogError(string.Format("XmdsSkillValue_ListExt 2 get Value Error:skillcontent = {0}@{1}@{2}@{3}", this.mContent, lv, ext, loginfo));
                    return 0;
                } 
            }
        }

        public override Int32 GetValueExt(int lv, int ext)
        {
            int index = 0;
            if (this.IsValid(lv, this.mList.Count))
            {
                index = lv - 1;
            }
            List<IntIntData> datalist = this.mList[index];
            if (this.IsValid(ext, datalist.Count))
            {
                return datalist[ext - 1].value2;
            }
            else
            {
                if (datalist.Count > 0)
                {
                    string loginfo = (new StackTrace()).ToString();
                    XmdsBattleHelper.LogError(string.Format("XmdsSkillValue_ListExt 3 get Value Error:skillcontent = {0},{1},{2},{3}", this.mContent, lv, ext, loginfo));
                    return datalist[0].value2;
                }
                else
                {
                    string loginfo = (new StackTrace()).ToString();
                    XmdsBattleHelper.LogError(string.Format("XmdsSkillValue_ListExt 4 get Value Error:skillcontent = {0},{1},{2},{3}", this.mContent, lv, ext, loginfo));
                    return 0;
                }
            }
        }

    }

    public class AbyssMutilAddition
    {
        /// <summary>
        /// Each multiplier defaults to 1.
        /// </summary>
        public int AttackAddition = 1;
        public int DefenceAddition = 1;
        public int HPAddition = 1;
    }

    public class BuffConfig
    {
        public int BuffID;
        public int TriggerID;
        public int BaseFunID;
        public string ValueSet1;
        public string ValueSet2;
        public string ValueSet3;
        public string ValueSet4;
        public string ValueSet5;
        public string ValueSet6;
    }
    /// <summary>
    /// 战耀配置
    /// </summary>
    public class ZhanYaoData
    {
        // 战耀最大等级
        public int Zhanyao_TitleLv = 0;
        // 战耀触发基础概率
        public int Zhanyao_CHC = 0;
        // 战耀倍数
        public int Zhanyao_CHD = 0;
        // 战耀最大次数
        public int Zhanyao_maxtime = 0;
        /// <summary>
        /// IsZhanYaoCrit returns false when the boss level exceeds this value.
        /// </summary>
        public int Zhanyao_Data1 = 0;
    }
}
