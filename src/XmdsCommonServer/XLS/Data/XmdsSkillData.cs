/*
 * Holds one skill row as raw strings and turns selected columns into XmdsSkillValue objects. Init
 * must run before GetParamValue. It always parses DmgRate, CDTime and canAuto, parses TalentData
 * and ValueSet..ValueSet8 only when they are non-empty, and stores each result in mConfigArray at
 * the slot of its XmdsSkillDataKey. ParserContent picks the XmdsSkillValue subclass from the
 * separators it finds: a ':' form split on ';' and then tested for '-', '_' or ','; otherwise ','
 * or '_' lists; otherwise one integer. GetParamValue returns the stored object, or throws when a
 * slot was never filled, which includes an empty column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.XLS.Data
{
    public class XmdsSkillData
    {
        public const string ATK_TYPE_PHY = "物理";
        public const string ATK_TYPE_MAG = "魔法";

        /// <summary>
        /// SkillExt values that XLSSkillCfgLoader checks on the MonsterSkillValue sheet to sort
        /// rows into its common active and passive boss pools.
        /// </summary>
        public enum XmdsSkillExtKey
        {
            Normal = 0,//普通技能
            BossComActiveSkill = 1,// 目前留给魔塔boss的公用主动技能
            BossComPassiveSkill = 2, // 目前留给魔塔boss的公用被动技能
        }

        // 数据类型
        public enum XmdsSkillDataKey
        {
            /// <summary>
            /// The order here is the index into mConfigArray; Max is a count, not a key, so new
            /// keys go above it.
            /// </summary>
            CDTime,
            TalentData,
            DmgRate,
            ValueSet,
            ValueSet2,
            ValueSet3,
            ValueSet4,
            ValueSet5,
            ValueSet6,
            ValueSet7,
            ValueSet8,
            canAuto,

            Max,
        }
        
        
        /// <summary>
        /// Compared against XmdsSkillExtKey values only for rows of the MonsterSkillValue sheet.
        /// </summary>
        public int SkillExt;// 几号表
        public int SkillID;//技能ID
        /// <summary>
        /// HateRate, DmgType, ExdDmgSet, Chance, BuffTime and the ValueAttribute columns are kept
        /// as raw text; Init parses none of them.
        /// </summary>
        public string HateRate; //仇恨系数
        public string TalentData;//天赋参数:  int
        public string DmgType;// 伤害类型，如物理，魔法
        public string DmgRate;// 伤害数值,随等级变化
        public string ExdDmgSet; // 额外伤害设定
        public string Chance;//触发概率
        public string BuffTime;//技能Buff持续回合数

        // 属性[GD]，
        // [Atk,Value]  物理攻击力
        // [MaxHP,Value] 最大血量

        //属性值[GZ] 1_12|1_20  11状态 20持续回合
        public string ValueAttribute1;
        //属性设定1[GF] 加值[add] 
        // HP加值[add] HP_ATK加值[add] HP_DEF加值[add]  ATK_SPEED加值[add]  AGL加值[add]
        public string ValueSet;
        public string ValueAttribute2;
        public string ValueSet2;
        public string ValueAttribute3;
        public string ValueSet3;
        public string ValueSet4;
        public string ValueSet5;
        public string ValueSet6;
        public string ValueSet7;
        public string ValueSet8;
        public string CDTime;
        public string canAuto;

        /// <summary>
        /// 技能锁定类型：近战、远程、自身（这是特殊类型）
        /// </summary>
        public int SkillType;

        /// <summary>
        /// 添加破防量，用于玩家破防
        /// </summary>
        public int BreakShieldValue;



        public int DamageType = 0;//技能伤害类型
        
        /// <summary>
        /// One slot per XmdsSkillDataKey below Max. The slots stay null until Init assigns them,
        /// and ValueSet slots stay null when their column is empty.
        /// </summary>
        private XmdsSkillValue[] mConfigArray =new XmdsSkillValue[(int)XmdsSkillDataKey.Max];

        /// <summary>
        /// Throws instead of returning null. XLSSkillCfgLoader avoids this for TalentData by
        /// checking the raw string before asking for that key.
        /// </summary>
        public XmdsSkillValue GetParamValue(XmdsSkillDataKey key)
        {
            var ret = mConfigArray[(int)key];
            if (ret == null)
            {
                throw new Exception(string.Format("XmdsSkillData GetParamValue not exists Key = {0}", key));
            }
            return ret;
        }        

        /// <summary>
        /// Calling Init again re-parses and overwrites the slots, but a ValueSet column that has
        /// become empty keeps its previous object.
        /// </summary>
        public void Init()
        {
            // 取得技能伤害表达式
            mConfigArray[(int)XmdsSkillDataKey.DmgRate] = CreateSkillValue(DmgRate);
            // 取得技能总CD
            mConfigArray[(int)XmdsSkillDataKey.CDTime] = CreateSkillValue(CDTime);
            // 取得技能是否可以被自动使用
            mConfigArray[(int)XmdsSkillDataKey.canAuto] = CreateSkillValue(canAuto);

            // 配置不为空，才重新分析数据
            if (TalentData != null && TalentData.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.TalentData] = CreateSkillValue(TalentData);

            // Each optional column follows the same pattern: an empty or null string leaves the
            // slot untouched instead of storing the null that ParserContent would return.
            if (ValueSet != null && ValueSet.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet] = CreateSkillValue(ValueSet);

            if (ValueSet2 != null && ValueSet2.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet2] = CreateSkillValue(ValueSet2);

            if (ValueSet3 != null && ValueSet3.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet3] = CreateSkillValue(ValueSet3);

            if (ValueSet4 != null && ValueSet4.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet4] = CreateSkillValue(ValueSet4);

            if (ValueSet5 != null && ValueSet5.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet5] = CreateSkillValue(ValueSet5);

            if (ValueSet6 != null && ValueSet6.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet6] = CreateSkillValue(ValueSet6);

            if (ValueSet7 != null && ValueSet7.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet7] = CreateSkillValue(ValueSet7);

            if (ValueSet8 != null && ValueSet8.Length > 0)
                mConfigArray[(int)XmdsSkillDataKey.ValueSet8] = CreateSkillValue(ValueSet8);
        }

        /// <summary>
        /// SkillID is passed along only so that a parse failure message can name the skill.
        /// </summary>
        private XmdsSkillValue CreateSkillValue(string content)
        {
            return ParserContent(SkillID, content);
        }

        // 解析分类批次
        // 1.1_400;2.1_600;3.1_600;4.1_600;5.1_600  多维度[x,1_400]
        // 1_75,7_-50   只有x（数组）[1,x]
        // 1.1_75,2.1_85 X维+[1_x],含扩展
        private XmdsSkillValue ParserContent(int id,string content)
        {
            // Stays null for null or empty content, and that null is what callers get back in that
            // case.
            XmdsSkillValue value = null;

            try
            {
                // 配置不为空，才重新分析数据
                if (!string.IsNullOrEmpty(content))
                {
                    List<int> configValueList = null;
                    // Keyed form: segments are separated by ';' and each is written as key:data.
                    // The text before ':' is discarded, so the list index comes from position
                    // alone; "2:200;1:100" gives [200, 100].
                    if (content.Contains(":"))// 斜线差分， x,minValue
                    {
                        configValueList = new List<int>();
                        string[] maxSplits = null;
                        if (content.Contains(";"))// 分号差分
                        {
                            maxSplits = content.Split(';');
                        }
                        else
                        {
                            maxSplits = new string[1];
                            maxSplits[0] = content;
                        }

                        string[] minSplits = null;
                        string[] contentSplits = new string[maxSplits.Length] ;
                        for (int k = 0; k < maxSplits.Length;k++)
                        {
                            minSplits = maxSplits[k].Split(':');
                            // A segment without exactly one ':' leaves its entry null, and a later
                            // Contains, Split or Parse on it throws, which the catch below
                            // rewraps.
                            if (minSplits != null && minSplits.Length == 2)
                            {
                                contentSplits[k] = minSplits[1];
                            }
                        }
                        
                        // The shape is decided from the first segment only; every later segment
                        // must have the same shape, or int.Parse or indexing will throw.
                        if (contentSplits[0].Contains("-"))
                        {
                            string[] valueInfos = null;
                            List<int> configMaxValueList = new List<int>();
                            int tempValue = 0;

                            // "1:10-20;2:15-30" gives mins [10, 15] and maxes [20, 30]. A new
                            // DoubleArray is built on every pass over the same two lists, so the
                            // one kept after the loop sees all entries.
                            for (int i = 0; i < contentSplits.Length; i++)
                            {
                                valueInfos = contentSplits[i].Split('-');
                                // A range such as "3:10-20" is split on '-' into a min and a max,
                                // so negative numbers cannot be written in this form.
                                tempValue = int.Parse(valueInfos[0]);
                                configValueList.Add(tempValue);

                                tempValue = int.Parse(valueInfos[1]);
                                configMaxValueList.Add(tempValue);


                                XmdsSkillValue_DoubleArray array = new XmdsSkillValue_DoubleArray(content);
                                array.SetValue(configValueList, configMaxValueList);
                                value = array;
                            }
                        }
                        else if (contentSplits[0].Contains("_"))// 对_分割判断
                        {
                            if (contentSplits[0].Contains(","))// item项有多个组合
                            {
                                // Several pairs per segment: "1:1_5,2_6;2:1_7,2_8" hands SetValue
                                // one list per segment, [(1,5),(2,6)] then [(1,7),(2,8)]. A new
                                // list is started only when another segment follows.
                                string[] keys = null;

                                XmdsSkillValue_ListExt tempValue = new XmdsSkillValue_ListExt(content);
                                List<IntIntData> items = new List<IntIntData>();
                                for (int i = 0; i < contentSplits.Length; i++)
                                {
                                    keys = contentSplits[i].Split(',');
                                    for (int j = 0; j < keys.Length; j++)
                                    {
                                        string[] valueSplit = keys[j].Split('_');
                                        items.Add(new IntIntData(int.Parse(valueSplit[0]), int.Parse(valueSplit[1])));
                                    }

                                    tempValue.SetValue(items);
                                    if ((i + 1) < contentSplits.Length)
                                    {
                                        items = new List<IntIntData>();
                                    }
                                }

                                value = tempValue;
                            }
                            else // item只有一个值
                            {
                                // One pair per segment: "1:1_75;2:1_85" stores [(1,75),(1,85)], so
                                // GetValue(2) returns 1 and GetValueExt(2) returns 85.
                                XmdsSkillValueExt tempValue = new XmdsSkillValueExt(content);
                                List<IntIntData> items = new List<IntIntData>();
                                for (int i = 0; i < contentSplits.Length; i++)
                                {
                                    string[] valueSplit = contentSplits[i].Split('_');
                                    items.Add(new IntIntData(int.Parse(valueSplit[0]), int.Parse(valueSplit[1])));
                                }

                                tempValue.SetValue(items);
                                value = tempValue;
                            }
                        }
                        else if(contentSplits[0].Contains(","))
                        {
                            string[] keys = null;

                            // Several integers per segment: "1:5,6;2:7,8" adds [5,6] and [7,8] as
                            // separate levels, read back with GetValue(lv, ext); GetValue(2, 1) is
                            // 7.
                            XmdsSkillValue_List tempValue = new XmdsSkillValue_List(content);
                            for (int i = 0; i < contentSplits.Length; i++)
                            {
                                keys = contentSplits[i].Split(',');
                                for (int j = 0; j < keys.Length; j++)
                                {
                                    configValueList.Add(int.Parse(keys[j]));
                                }

                                tempValue.SetValue(configValueList);
                                if ((i + 1) < contentSplits.Length)
                                {
                                    configValueList = new List<int>();
                                }
                            }
                            
                            value = tempValue;
                        }
                        else
                        {
                            // One integer per segment: "1:100;2:200" gives [100, 200].
                            for (int i = 0; i < contentSplits.Length; i++)
                            {
                                configValueList.Add(int.Parse(contentSplits[i]));
                            }

                            XmdsSkillValue_Array array = new XmdsSkillValue_Array(content);
                            array.SetValue(configValueList);
                            value = array;
                        }
                    }
                    else if (content.Contains(","))// 逗号分割，x1,x2,x3,x4
                    {
                        XmdsSkillValue_Array array = new XmdsSkillValue_Array(content);
                        string[] keys = content.Split(',');
                        configValueList = new List<int>();
                        for (int i = 0; i < keys.Length; i++)
                        {
                            configValueList.Add(int.Parse(keys[i]));// 分析伤害值
                        }
                        array.SetValue(configValueList);
                        value = array;
                    }
                    else if (content.Contains("_"))// 横线分割，x1_1,x2_1,x3_1
                    {
                        XmdsSkillValue_Array array = new XmdsSkillValue_Array(content);
                        string[] keys = content.Split('_');
                        configValueList = new List<int>();
                        for (int i = 0; i < keys.Length; i++)
                        {
                            configValueList.Add(int.Parse(keys[i]));// 分析伤害值
                        }
                        array.SetValue(configValueList);
                        value = array;
                    }
                    else
                    {
                        // A single integer such as "300" makes a base XmdsSkillValue built with
                        // subClass false, the only path here that yields IsSingleCfg() true; all
                        // its GetValue overloads return 300.
                        int tempValue = int.Parse(content);
                        value = new XmdsSkillValue(content, false);
                        value.SetValue(tempValue);
                    }
                    
                }
            }
            catch (Exception e)
            {
                // Every parse error, including int.Parse failures and errors from null segment
                // entries, is rethrown with the skill ID, the raw text and the original exception
                // text.
                throw new Exception(string.Format("技能 {0} 数据 {1} 解析错误：{2}",id, content, e.ToString()));
            }
            
            return value;
        }
    }

    
}
