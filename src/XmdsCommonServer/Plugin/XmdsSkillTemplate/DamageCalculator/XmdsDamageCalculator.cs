/*
 * Computes combat numbers: attack outcome rolls, skill damage, crit bonuses and final damage after
 * defence and percentage modifiers. Init copies scalar factors from XmdsConfig and overwrites the
 * two 13-entry defence tables, so configured values only apply once it has run; until then the
 * built-in defaults are used. GetDamage runs base damage through skill bonus, a defence ratio with
 * a K taken from the attacker's state level, four modifier buckets that GetFinalDamageValue caps
 * and turns into multipliers, then PvP or level scaling and a floor of 1. Every member is static,
 * so all callers share the same tables and factors.
 */
using System;
using System.Linq;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonLang;
using XmdsCommon;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin.CYVATROXmdsModule;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator
{
    public class XmdsDamageCalculator
    {
        /// <summary>
        /// K values indexed by state level 0 to 12; defence reduces damage by def / (def + K).
        /// </summary>
        private static readonly int[] Coefficient_Defence = new int[] { 4342, 4342, 4543, 4793, 5085, 5411, 5763, 6131, 6501, 6855, 7165, 7396, 7500 };
        /// <summary>
        /// Indexed by the attacking monster's state level; GetDamage weighs it against a player's
        /// MaxMonsterDef.
        /// </summary>
        private static readonly int[] monster_Defence = new int[] { 0, 100, 300, 800, 2000, 5000, 10000, 15000, 20000, 20000, 20000, 20000, 20000 };

        /// <summary>
        /// Multiplier on the final result when both sides are player units.
        /// </summary>
        private static float PVP_DAMAGE_K = 0.7f;
        /// <summary>
        /// Extra fraction per level of difference when a level-repressing non-player attacker
        /// outlevels its target.
        /// </summary>
        private static float BOSS_LEVEL_SUBDUE_K = 0.05f;
        /// <summary>
        /// Flat relation adjustment when only one side has an artifact index.
        /// </summary>
        private static int S_ArtifactDamage = 1000;//五行克制伤害
        /// <summary>
        /// Multiplier used only by GetPetDamage.
        /// </summary>
        private static float PET_HIT_DAMAGE_K = 4.0f;

        public static void Init()
        {
            PVP_DAMAGE_K = XmdsConfig.Instance.PVP_DAMAGE_K;
            BOSS_LEVEL_SUBDUE_K = XmdsConfig.Instance.BOSS_LEVEL_SUBDUE_K;
            S_ArtifactDamage = XmdsConfig.Instance.S_ArtifactDamage;
            PET_HIT_DAMAGE_K = XmdsConfig.Instance.PET_HIT_DAMAGE_K;
            try
            {
                // The list must have exactly 13 entries or the exception is logged and the table
                // keeps its defaults; a parse failure mid-list leaves earlier entries already
                // overwritten.
                string[] K_Array = XmdsConfig.Instance.Coefficient_Defence.Split(',');
                if (K_Array == null || K_Array.Length != Coefficient_Defence.Length)
                {
                    throw new Exception("人物K数据异常");
                }
                for (int i = 0; i < K_Array.Length; i++)
                {
                    Coefficient_Defence[i] =int.Parse(K_Array[i]);
                }
                XmdsVirtual.FormatLog(CHANNEL_EX.LOG_INFO, "初始化人物K异常 : {0}", Coefficient_Defence);
            }
            catch (Exception e)
            {
                XmdsVirtual.FormatLog(CHANNEL_EX.LOG_ERROR, "初始化人物K异常 : {0}", e);
            }
            try
            {
                string[] K_Array = XmdsConfig.Instance.monster_Defence.Split(',');
                if (K_Array == null || K_Array.Length != monster_Defence.Length)
                {
                    throw new Exception("人物K数据异常");
                }
                for (int i = 0; i < K_Array.Length; i++)
                {
                    monster_Defence[i] = int.Parse(K_Array[i]);
                }
                XmdsVirtual.FormatLog(CHANNEL_EX.LOG_INFO, "初始化人物K异常 : {0}", monster_Defence);
            }
            catch (Exception e)
            {
                XmdsVirtual.FormatLog(CHANNEL_EX.LOG_ERROR, "初始化怪物K异常 : {0}", e);
            }
        }

        public static XmdsVirtual.AttackRlt GetAttckRlt(float hitRate, float criRate, float pierceRate,Random random)
        {
            // Rates are scaled to 100000 buckets, so 0.3 becomes a crit threshold of 30000.
            int accRange = 100000;
            int parry = 0;
            int critThreshold = CUtils.CastInt(criRate * accRange);
            int CritMinValue = 0;
            int CritMaxValue = 0;
            int ParryMinValue = 0;
            int ParryMaxValue = 0;
            int HitMinValue = 0;
            int HitMaxValue = 0;
            float excess = (critThreshold - accRange);
            // At or above a rate of 1.0 the crit band covers every dice value; with 1.2 the band
            // is [0,120000), so every roll is a crit.
            if (excess > 0)
            {
                // Both branches give the parry band equal bounds, so it is empty and dice land in
                // the crit or normal bands.
                ParryMaxValue = HitMaxValue;
                ParryMinValue = ParryMaxValue;
                CritMinValue = 0;
                CritMaxValue = CritMinValue + critThreshold;
            }
            else
            {
                // A negative crit rate makes the threshold negative, leaving the crit band empty
                // and the normal band covering every dice value.
                parry = accRange - critThreshold;
                HitMinValue = critThreshold;
                HitMaxValue = HitMinValue + parry;
                ParryMaxValue = HitMaxValue;
                ParryMinValue = ParryMaxValue;
                CritMinValue = 0;
                // Normal band is [critThreshold, 100000) and crit band is [0, critThreshold).
                // Example: criRate 0.3 gives crit [0,30000), so a dice of 10000 is a crit and a
                // dice of 50000 is a normal hit.
                CritMaxValue = CritMinValue + critThreshold;
            }

            // Next excludes its upper bound, so dice runs 0 to 99999.
            int dice = random.Next(0, accRange);

            if (IsBetween(dice, ParryMinValue, ParryMaxValue))
            {
                return XmdsVirtual.AttackRlt.ParryAttack;//格挡
            }
            else if (IsBetween(dice, CritMinValue, CritMaxValue))
            {
                return XmdsVirtual.AttackRlt.CritAttack;//暴击
            }
            else if (IsBetween(dice, HitMinValue, HitMaxValue))
            {
                return XmdsVirtual.AttackRlt.NormalAttack;//正常
            }
            else
            {
                XmdsVirtual.FormatLog("攻击结果计算异常");
                return XmdsVirtual.AttackRlt.NormalAttack;//正常
            }
        }

        private static bool IsBetween(int value, int start, int end)
        {
            // Half-open test: start is included and end is not.
            if (value >= start && value < end)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Random.Next(range) yields 0..range-1 and the test is &lt;, so chance of range outcomes
        /// pass; chance 0 never passes.
        /// </summary>
        public static bool IsInRandomRange(int chance, Random random, int range)
        {
            return random.Next(range) < chance;
        }

        public static int GetValueFromRange(Random random, int rangeStart, int rangeEnd)
        {
            // The upper bound is excluded, so the result runs from rangeStart to rangeEnd minus 1.
            return random.Next(rangeStart, rangeEnd);
        }
        public static int GetSkillDamage(int CharDamage, float PerDamage, int ExdDamge)
        {
            // PerDamage is in ten-thousandths; CharDamage 2000, PerDamage 15000 and ExdDamge 100
            // give 2000 * 1.5 + 100 = 3100.
            return CUtils.CastInt(CharDamage * ((PerDamage / PERER)) + ExdDamge);
        }
        /// <summary>
        /// Scale for per-ten-thousand values used throughout the damage formulas.
        /// </summary>
        public static float PERER = 10000f;
        public static int GetCritDamage(int damage, XmdsVirtual attacker, XmdsVirtual hitter)
        {
            // The result is a crit bonus value: attacker CritDamage minus hitter CritDamageRes,
            // plus ToBossCritDamage when a player hits a boss.
            int critBonus = attacker.MirrorProp.CritDamage - hitter.MirrorProp.CritDamageRes;
            if (attacker.IsPlayerUnit() && hitter.IsBoss())
            {
                critBonus += attacker.MirrorProp.ToBossCritDamage;
            }
            return critBonus;
        }
        public static int GetCritHealDamage(int damage, XmdsVirtual attacker, XmdsVirtual hitter)
        {
            // Heal crits take the attacker's CritDamage as is, with no resistance subtracted.
            return attacker.MirrorProp.CritDamage;
        }

        /// <summary>
        /// 客户端设置的是1~13，为了序列化方便，实际是0~12.
        /// </summary>
        private static int GetDefenceAddition(int level)
        {
            // Out-of-range levels fall back to entry 0 rather than throwing.
            if (level < 0 || level > 12) { return Coefficient_Defence[0]; }
            return Coefficient_Defence[level];
        }

        private static int GetMonsterDefAddition(int level)
        {
            if (level < 0 || level > 12) { return monster_Defence[0]; }
            return monster_Defence[level];
        }

        public static int GetDamage(int damageBaseValue, XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source)
        {
            if (source != null && (source.FromSkillType == XmdsSkillType.XMDS_SAVAGE
                || source.FromSkillType == XmdsSkillType.XMDS_HEAVY_STRIKE
                || source.FromSkillType == XmdsSkillType.XMDS_SKILL_BOSS_SPECIAL))
            {
                // Only these three skill types get SkillDamageAdd; 2000 scales the base by 1.2.
                damageBaseValue = CUtils.CastInt(damageBaseValue * (1 + (attacker.MirrorProp.SkillDamageAdd / PERER)));
            }
            int ignoreDef = source == null ? 0 : source.ignoreDef;
            float defIngTotalPer = attacker.MirrorProp.IgnoreDefensePer + ignoreDef;
            // Flat IgnoreDefense comes off first, then the percentage; Defence 5000, IgnoreDefense
            // 1000 and a total ignore of 2500 give 4000 * 0.75 = 3000, clamped at 0 if negative.
            double defValue = (hitter.MirrorProp.Defence - attacker.MirrorProp.IgnoreDefense) * (PERER - defIngTotalPer) / PERER;
            if (defValue < 0)
            {
                defValue = 0;
            }
            // Fraction of damage blocked; a defence of 3000 against a K of 4342 blocks about 0.41.
            double defDamagePer = defValue / (defValue + GetDefenceAddition(attacker.GetStateLv()));
            int allDamageAdd = attacker.MirrorProp.AllDmgAdd;
            int allDamageSub = hitter.MirrorProp.AllDmgReduce;
            int unitDamageAdd = 0;
            int templetDamageAdd = 0;
            int relationDamageAdd = 0;
            float defDamageAddR = 1.0f;
            if (attacker.IsPlayerUnit())
            {
                if (hitter.IsPlayerUnit())
                {
                    templetDamageAdd += attacker.MirrorProp.PlayerDamageAdd;
                    templetDamageAdd -= hitter.MirrorProp.PlayerDamageReduce;
                    templetDamageAdd += attacker.MirrorProp.KillValuePer - hitter.MirrorProp.KillValuePer;
                    // Artifact indices form a cycle of 5: attacker index 2 against defence index 3
                    // adds the attacker's restraint, index 3 against 2 subtracts the hitter's
                    // resist, and unrelated pairs add nothing.
                    if (attacker.GetArtifactIndex() != -1)
                    {
                        if (hitter.GetArtifactDefenceIndex() != -1)
                        {
                            if ((attacker.GetArtifactIndex() + 1) % 5 == hitter.GetArtifactDefenceIndex())//克
                            {
                                relationDamageAdd += attacker.MirrorProp.ArtifactRestraint[attacker.GetArtifactIndex()];
                            }
                            else if ((hitter.GetArtifactDefenceIndex() + 1) % 5 == attacker.GetArtifactIndex())   //被克
                            {
                                relationDamageAdd -= hitter.MirrorProp.ArtifactResist[hitter.GetArtifactDefenceIndex()];
                            }
                        }
                        else
                        {
                            relationDamageAdd += S_ArtifactDamage + attacker.MirrorProp.ArtifactRestraint[attacker.GetArtifactIndex()];
                        }
                    }
                    else
                    {
                        if (hitter.GetArtifactDefenceIndex() != -1)
                        {
                            relationDamageAdd -= S_ArtifactDamage + hitter.MirrorProp.ArtifactResist[hitter.GetArtifactDefenceIndex()];
                        }
                    }
                    for(int i = 0; i <= 4; ++i)
                    {
                        if (attacker.MirrorProp.ArtifactAttack[i] == 0) continue;
                        // Integer math per element with nonzero attack; attack 100 against defence
                        // 50 adds 500 * 100 / 200 = 250.
                        relationDamageAdd += 500 * attacker.MirrorProp.ArtifactAttack[i] / (attacker.MirrorProp.ArtifactAttack[i] + 2 * hitter.MirrorProp.ArtifactDefense[i]);
                    }
                }
                else
                {
                    unitDamageAdd += attacker.MirrorProp.monsterDamageAdd;
                    UnitFateType Fate = hitter.GetUnitFateType();
                    if (Fate != UnitFateType.Null)
                    {
                        // A fate outside Null to MAX-1 is logged and returns 0, skipping the floor
                        // of 1 applied at the end.
                        if ((int)Fate > (int)UnitFateType.MAX - 1  || (int)Fate < (int) UnitFateType.Null)
                        {
                            XmdsVirtual.FormatLog(CHANNEL_EX.LOG_ERROR, "单位天赋错误：" + hitter.mInfo.ID + ", 天命值：" + Fate);
                            return 0;
                        }
                            
                        // Maps to the preceding fate, wrapping Null+1 around to MAX-1;
                        // MonsterRestraint is then indexed from zero by that value minus 1.
                        UnitFateType TeamFateType = (UnitFateType)(Fate == UnitFateType.Null + 1 ? ((int)UnitFateType.MAX - 1) : (int)(Fate - 1));

                        unitDamageAdd += attacker.mUnit.GetTeamFateValue(TeamFateType);
                        unitDamageAdd += attacker.MirrorProp.MonsterRestraint[(int)TeamFateType - 1];
                    }
                    if (attacker.IsHasArtifact() && (Fate == UnitFateType.Null || attacker.IsArtifactRestrain(Fate)))
                    {
                        unitDamageAdd += attacker.MirrorProp.ArtifactRestraint[attacker.GetArtifactIndex()];
                    }
                }
            }
            else
            {
                if (hitter.IsPlayerUnit())
                {
                    unitDamageAdd -= hitter.MirrorProp.monsterDamageReduce;
                    // Only applies to player targets with a state level above 0; with a K of 1000
                    // a MaxMonsterDef of 1000 keeps the factor at 1.0 and 3000 halves it, while a
                    // K of 0 leaves it at 1.
                    if (hitter.GetStateLv() > 0)
                    {
                        int defAddi = GetMonsterDefAddition(attacker.GetStateLv());
                        if (defAddi > 0)
                        {
                            defDamageAddR = 2f * defAddi / (defAddi + hitter.MirrorProp.MaxMonsterDef);
                        }
                    }
                }
            }
            // Damage add and reduce are netted before capping, so they offset each other within
            // one bucket.
            float totalDamageAdd = GetFinalDamageValue(allDamageAdd - allDamageSub);
            float unitDamageAddRes = GetFinalDamageValue(unitDamageAdd);
            float templetDamageAddRes = GetFinalDamageValue(templetDamageAdd);
            float relationDamageAddRes = GetFinalDamageValue(relationDamageAdd);
            int result = CUtils.CastInt(damageBaseValue * (1 - defDamagePer) * totalDamageAdd * unitDamageAddRes * templetDamageAddRes * relationDamageAddRes * defDamageAddR);
            if (attacker.IsPlayerUnit())
            {
                if (hitter.IsPlayerUnit())
                {
                    result = CUtils.CastInt(result * PVP_DAMAGE_K);
                }
            }
            else if (attacker.IsLvRepress() && attacker.mUnit.Level > hitter.mUnit.Level)
            {
                // Five levels of difference with a factor of 0.05 multiply the result by 1.25.
                result = CUtils.CastInt(result * (1 + (attacker.mUnit.Level - hitter.mUnit.Level) * BOSS_LEVEL_SUBDUE_K));
            }
            CYVATROXmdsHackerModule.CheckAndPrintDamageLog(damageBaseValue, attacker, hitter, source, result, defDamagePer, totalDamageAdd, unitDamageAddRes, templetDamageAddRes, relationDamageAddRes, defDamageAddR);
            // Result is never below 1 on this path.
            return Math.Max(result, 1);
        }

        public static int GetPetDamage(int damageBaseValue, XmdsVirtual pet)
        {
            // Uses the pet's own defence and modifiers, and here defDamagePer is the fraction that
            // passes, not the fraction blocked as in GetDamage.
            float defValue = pet.MirrorProp.Defence;
            float defDamagePer = 1 - defValue / (defValue + GetDefenceAddition(pet.GetStateLv()));
            float totalDamageAdd = GetFinalDamageValue(pet.MirrorProp.AllDmgAdd - pet.MirrorProp.AllDmgReduce);
            // The int cast truncates, and the result is never below 1.
            return Math.Max(1,(int)(damageBaseValue * PET_HIT_DAMAGE_K * defDamagePer * totalDamageAdd));
        }

        private static float GetFinalDamageValue(int value)
        {
            if (value < 0)
            {
                // Values are clamped to plus or minus DAMAGE_CHG_MAX, then read as
                // ten-thousandths, so 2500 becomes 1.25 and -3000 becomes 0.7 when the cap allows
                // it.
                return 1.0f + Math.Max(-XmdsConstConfig.DAMAGE_CHG_MAX, value) * 0.0001f;
            }
            else
            {
                return 1.0f + Math.Min(XmdsConstConfig.DAMAGE_CHG_MAX, value) * 0.0001f;
            }
        }

        public static int GetDefByLevel(int level) {
            // Levels up to 79 use entry 0; level 95 gives (95 - 70) / 10 = 2, and level 200 gives
            // 13, capped at 12.
            if (level <= 70) {
                return Coefficient_Defence[0];
            }
            int index = Math.Min(12, (level - 70) / 10);
            return Coefficient_Defence[index];
        }
    }
}
