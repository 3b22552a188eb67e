/*
 * Holds one monster row and derives two things from it. GetRandomID rolls a number in 0..9999
 * against the cumulative weights Prob1..Prob4 to choose one of ReviveID1..ReviveID4, or keeps the
 * source ID when Prob1 is 0. InitData turns the Ability, CallAbilityPerHP and AbilityPar strings
 * into the integer lists AbilityList, AbilityPerHPList and AbilityParList. Those lists stay null
 * until InitData runs, and the last two are built only when Ability is non-empty.
 */
using System;
using System.Collections.Generic;
using CommonAI.Data;

namespace XmdsCommonServer.XLS.Data
{
    // 怪物配置表
    public class MonsterData
    {
        public int ID;
        public string Name;
        public string Title;
        public byte Atype;
        public byte Sex;
        public int Level;
        public byte Qcolor;
        public byte Type;
        public byte LvRepress;
        public int SkillType;
        public byte Fight_Type;
        public float Fight_Count;
        public float AliveTime;
        public float KillPlayerTime;

        /// <summary>
        /// Weights paired with ReviveID1..ReviveID4 for GetRandomID, counted out of the 10000
        /// possible rolls; a bucket with weight 0 is never chosen.
        /// </summary>
        public int Prob1;
        public int ReviveID1;
        public int Prob2;
        public int ReviveID2;
        public int Prob3;
        public int ReviveID3;
        public int Prob4;
        public int ReviveID4;

        public int DialogChance;
        public string DialogWords;
        public int DeadDialogChance;
        public string DeadDialogWords;

        public int MaxHP;
        public int MaxAttack;
        public int MaxDefence;
        public int CritRate;
        public int CritDamage;
        public int ResCrit;
        public int Resist;
        public int IgnoreDefencePer;
        public byte isAttack;
        public string Ability;
        public string CallAbilityPerHP;
        public string AbilityPar;

        /// <summary>
        /// 怪物行为配置,配合字段：FateType 选择
        ///  0，原来是默认1（也就是原来默认行为）
        ///  1，泡泡侠特殊模块
        ///  2，魔塔boss/小怪 => 使用MPValue即下面的字段
        /// </summary>
        public int ShareType;

        /// <summary>
        /// 怪物随机行为
        /// </summary>
        public UnitFateType FateType = UnitFateType.Null;

        /// <summary>
        /// 简易参数，当ShareType=2：魔塔怪物行为时，用于取得怪物技能类型
        /// </summary>
        public int MPValue = 0;



        // 从ID转为生成的ID
        public int GetRandomID(int srcID, Random random)
        {
            int resultID = 0;

            // A Prob1 of 0 turns off the random replacement entirely, whatever Prob2..Prob4 hold,
            // and the source ID comes back unchanged.
            if (Prob1 == 0)
            {
                resultID = srcID;
            }
            else
            {
                int range = Prob1 + Prob2 + Prob3 + Prob4;
                // A total below 10000 is only logged. Any roll at or above the total then matches
                // no bucket and the method returns 0; with weights 5000 and 3000 only, a roll of
                // 9000 yields 0.
                if (range < 10000)
                    XLSLoader.log.Log("Monster ID = [" + srcID.ToString() + "] RandomRate Error");

                // Cumulative upper bounds. Weights 5000, 3000, 2000, 0 give ends 5000, 8000,
                // 10000, 10000, so rolls 0..4999 pick ReviveID1, 5000..7999 ReviveID2 and
                // 8000..9999 ReviveID3; bucket 4 is empty and skipped by the inequality test.
                int prob1end = Prob1;
                int prob2end = Prob1 + Prob2;
                int prob3end = Prob1 + Prob2 + Prob3;
                int prob4end = Prob1 + Prob2 + Prob3 + Prob4;

                int roll = random.Next(0, 10000);
                if (prob3end != prob4end && IsInRange(roll, prob3end, prob4end))
                {
                    resultID = this.ReviveID4;
                }
                else if (prob2end != prob3end && IsInRange(roll, prob2end, prob3end))
                {
                    resultID = this.ReviveID3;
                }
                else if (prob1end != prob2end && IsInRange(roll, prob1end, prob2end))
                {
                    resultID = this.ReviveID2;
                }
                else if (prob1end != 0 && IsInRange(roll, 0, prob1end))
                {
                    resultID = this.ReviveID1;
                }
            }

            return resultID;
        }

        /// <summary>
        /// Half-open test: min is included and max is not, so adjacent buckets share no roll value.
        /// </summary>
        static bool IsInRange(int value, int min, int max)
        {
            return value >= min && value < max;
        }

        // 用怪物技能ID表，初始化怪物技能列表
        public List<int> AbilityList = null;

        public List<int> AbilityPerHPList = null;

        public List<int> AbilityParList = null;

        #region 怪物常规技能
        // 分析技能ID
        public void InitData(Random random)
        {
            if (!string.IsNullOrEmpty(Ability))
            {
                // 怪物技能列表
                this.AbilityList = new List<int>();
                // Pieces that are not integers are dropped, so "101;102;" gives [101, 102] and
                // "101;x" gives [101].
                string[] parts = this.Ability.Split(';');
                if (parts != null && parts.Length > 0)
                {
                    for (int i = 0; i < parts.Length; i++)
                    {
                        ParseStrAddList(ref AbilityList, parts[i]);// 分析技能ID
                    }
                }
                


                if (!string.IsNullOrEmpty(this.CallAbilityPerHP))
                {
                    this.AbilityPerHPList = new List<int>();
                    parts = this.CallAbilityPerHP.Split('|');
                    if (parts != null && parts.Length > 0)
                    {
                        for (int i = 0; i < parts.Length; i++)
                        {
                            this.ParseStrAddList(ref this.AbilityPerHPList, parts[i]);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(this.AbilityPar))
                {
                    this.AbilityParList = new List<int>();
                    parts = AbilityPar.Split('|');
                    if (parts != null && parts.Length > 0)
                    {
                        for (int i = 0; i < parts.Length; i++)
                        {
                            this.ParseStrAddList(ref this.AbilityParList, parts[i]);
                        }
                    }
                }

                // The length check runs on the counts left after unparsable pieces are dropped. So
                // "30|50" against "1|2|3" throws, while a missing string on either side skips the
                // check.
                if (this.AbilityParList != null && this.AbilityPerHPList != null)
                {
                    if (this.AbilityPerHPList.Count != this.AbilityParList.Count)
                    {
                        // 怪物技能不匹配
                        throw new Exception("Ability ParseError");
                    }
                }
            }
        }

        /// <summary>
        /// Appends only when int.TryParse succeeds; empty or non-numeric pieces are skipped without
        /// error, which is why InitData never throws on bad numbers.
        /// </summary>
        private void ParseStrAddList(ref List<int> list, string content)
        {
            int value = 0;
            if (int.TryParse(content, out value))
            {
                list.Add(value);
            }
        }

        #endregion
    }
}
