/*
 * Runtime containers for parsed skill config values. XmdsSkillValue holds one integer. Its
 * subclasses hold lists read by a 1-based level: XmdsSkillValueExt keeps integer pairs,
 * XmdsSkillValue_Array keeps one value per level, XmdsSkillValue_DoubleArray keeps a min/max range
 * per level that is drawn at random, and XmdsSkillValue_List keeps a list of values per level. A
 * level outside 1..count does not throw but falls back to the first entry. Any overload a subclass
 * does not override returns the base integer, which stays 0 unless SetValue(int) was called.
 */
using System;
using System.Collections.Generic;
using XmdsCommonServer.Plugin;

namespace XmdsCommonServer.XLS.Data
{
    public class IntIntData
    {
        public int value1;
        public int value2;

        public IntIntData() { }

        public IntIntData(int value1,int value2)
        {
            this.value1 = value1;
            this.value2 = value2;
        }

        public void ReSet()
        {
            value1 = 0;
            value2 = 0;
        }
    }



    public class XmdsSkillValue
    {
        /// <summary>
        /// Shared instance holding 0 with empty content; it reports IsSingleCfg() true.
        /// </summary>
        static public readonly XmdsSkillValue Default = new XmdsSkillValue("",false) { mValue = 0 };
        private int mValue;
        protected string mContent = null;
        //如果是普通配置，直接返回
        private bool mSingleCfg = true;
        
        /// <summary>
        /// subClass defaults to true, so every subclass constructor marks the object as not
        /// single-config; only callers passing false keep mSingleCfg true.
        /// </summary>
        public XmdsSkillValue(string content, bool subClass = true)
        {
            mContent = content;
            if (subClass)
            {
                mSingleCfg = false;
            }
        }

        public virtual int GetValue()
        {
            return mValue;
        }

        public bool IsSingleCfg()
        {
            return mSingleCfg;
        }

        public virtual int GetValue(int lv)
        {
            return mValue;
        }

        public virtual int GetValueExt(int lv)
        {
            return mValue;
        }

        public virtual int GetValue(int lv,int ext)
        {
            return mValue;
        }

        public virtual int GetValueExt(int lv, int ext)
        {
            return mValue;
        }

        internal void SetValue(int v)
        {
            this.mValue = v;
        }

        /// <summary>
        /// Levels are 1-based: with listCount 3, lv 1..3 are valid, while 0, negative values and 4
        /// are not.
        /// </summary>
        protected bool IsValid(int lv,int listCount)
        {
            if (lv <= 0 || lv > listCount)
            {
                return false;
            }

            return true;
        }
    }

    //XX维+扩展使用
    public class XmdsSkillValueExt : XmdsSkillValue
    {
        public XmdsSkillValueExt(string content)
            : base(content)
        {
            mContent = content;
        }

        protected List<IntIntData> mList = null;

        internal void SetValue(List<IntIntData> list)
        {
            this.mList = list;
        }

        /// <summary>
        /// mList must already be set and non-empty. An invalid lv reads index 0, so with
        /// [(1,75),(1,85)] GetValueExt(2) is 85 while GetValueExt(9) falls back to 75.
        /// </summary>
        public override int GetValue(int lv)
        {
            int index = 0;
            if (IsValid(lv, mList.Count))
                index = lv - 1;

            return mList[index].value1;
        }

        public override int GetValueExt(int lv)
        {
            int index = 0;
            if (IsValid(lv, mList.Count))
                index = lv - 1;

            return mList[index].value2;
        }
    }

    //一维数组使用，传入一个随等级提升的数值对应值
    public class XmdsSkillValue_Array : XmdsSkillValue
    {
        public XmdsSkillValue_Array(string content)
            : base(content)
        {
        }

        protected List<int> mMinList = null;

        /// <summary>
        /// Rejects null or empty input, which guarantees that index 0 exists for the fallback in
        /// GetValue.
        /// </summary>
        internal void SetValue(List<int> list)
        {
            this.mMinList = list;

            if (mMinList == null || mMinList.Count == 0)
            {
                throw new Exception("无效的XmdsSkillValue_Array数据.");
            }
        }

        public override int GetValue(int lv)
        {
            int index = 0;
            if (IsValid(lv, mMinList.Count))
                index = lv - 1;

            return mMinList[index];
        }
    }

    //二维数组使用，传入数值区间
    public class XmdsSkillValue_DoubleArray : XmdsSkillValue_Array
    {
        public XmdsSkillValue_DoubleArray(string content)
            : base(content)
        {
        }

        protected List<int> mMaxList = null;

        private static Random mRandom = new Random();

        /// <summary>
        /// Requires both lists to be non-empty and of equal length, so the per-level min and max
        /// always line up.
        /// </summary>
        internal void SetValue(List<int> minList, List<int> maxList)
        {
            this.mMinList = minList;
            this.mMaxList = maxList;
            if (this.mMinList == null || this.mMinList.Count == 0 ||
               this.mMaxList == null || this.mMaxList.Count == 0 ||
               this.mMinList.Count != this.mMaxList.Count)
            {
                throw new Exception("无效的XmdsSkillValue_DoubleArray数据.");
            }
        }

        public override int GetValue(int lv)
        {
            int index = 0;

            // Because SetValue makes both counts equal, the two tests agree. An out-of-range lv is
            // logged and then uses the first range.
            if (IsValid(lv, mMinList.Count) || IsValid(lv, mMaxList.Count))
            {
                index = lv - 1;
            }
            else
            {
                XmdsBattleHelper.LogError(string.Format("XmdsSkillValue_DoubleArray get Value Error:skillcontent = {0}", mContent));
            }

            // A range whose min exceeds max by more than one, such as 30-20, makes Random.Next
            // throw ArgumentOutOfRangeException.
            int min = mMinList[index];
            int max = mMaxList[index];

            // Both bounds are included. For example, 10-20 yields 10..20, and when min equals max
            // the result is always min.
            return mRandom.Next(min, max + 1);
        }
    }
    //二维数组使用，传入多等级多段数值
    public class XmdsSkillValue_List : XmdsSkillValue
    {
        public XmdsSkillValue_List(string content)
            : base(content)
        {
            mList = new List<List<int>>();
        }

        protected List<List<int>> mList = null;

        /// <summary>
        /// Each call appends one level. ParserContent calls it once per ';' segment, so the call
        /// order sets the level numbers.
        /// </summary>
        internal void SetValue(List<int> list)
        {
            if (list == null || list.Count == 0)
            {
                throw new Exception("无效的XmdsSkillValue_Array数据.");
            }
            this.mList.Add(list);
        }

        /// <summary>
        /// Only the two-argument overload is overridden, and GetValue(lv) on this type returns the
        /// base integer, which ParserContent never sets here, so 0. With [[5,6],[7,8]],
        /// GetValue(2,2) is 8 and GetValue(0,1) uses level 1 and gives 5.
        /// </summary>
        public override int GetValue(int lv, int ext)
        {
            int index = 0;
            if (IsValid(lv, mList.Count))
                index = lv - 1;

            List<int> levelList = mList[index];

            if (IsValid(ext, levelList.Count))
            {
                return levelList[ext - 1];
            }
            else if (levelList.Count > 0)
            {                
                // An ext outside the level's list logs the content, lv, ext and a stack trace,
                // then returns the first value, so GetValue(2,5) on the lists above gives 7.
                var stack = new System.Diagnostics.StackTrace().ToString();

                XmdsBattleHelper.LogError(string.Format("XmdsSkillValue_List1 get Value Error:skillcontent = {0}访问lv,ext: {1}, {2}", mContent, lv, ext + ", stack: " + stack));
                return levelList[0];
            }
            else
            {
                XmdsBattleHelper.LogError(string.Format("XmdsSkillValue_List2 get Value Error:skillcontent = {0}", mContent));
                return 0;
            }

        }
    }
}
