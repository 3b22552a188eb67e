/*
 * Logs diagnostic detail when a player's stats or a damage value fall outside fixed bounds, and
 * otherwise stays silent. Kill events dump the player's base and current stats and buffs, plus the
 * recorded property changes if any stat has grown by more than 20%. The damage checks compare a
 * final damage figure with the attacker's final attack or current HP and with a multiplier from
 * GetDamageWarnRate, which both damage checks share. Every method only writes to the logs; none
 * changes the units it inspects, and apart from its bool result CheckAndPrintDmgWarn is log-only
 * too.
 */
using CommonAI.data;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonLang;
using CommonLang.Log;
using System;
using System.Diagnostics;
using XmdsCommon.Plugin;
using static CommonAI.XmdsConstConfig;

namespace XmdsCommonServer.Plugin.CYVATROXmdsModule
{
    public class CYVATROXmdsHackerModule
    {
        protected static readonly Logger log = LoggerFactory.GetLogger("CYVATROXmdsHackerModule");

        /// <summary>
        /// Logs the attacker's scene, HP, base (origin) and current (mirror) stats and active
        /// buffs, then chooses between a property-change dump and a "no anomaly" line.
        /// </summary>
        public static void OnPlayerKillMonster(CommonAI.Zone.Instance.InstancePlayer attacker, CommonAI.Zone.Instance.InstanceUnit monster)
        {
            XmdsVirtual virtualUnit = attacker.Virtual as XmdsVirtual;
            XmdsUnitProp mirror = virtualUnit.MirrorProp;
            XmdsUnitProp origin = virtualUnit.GetOriginProp();
            log.Info("ID：" + attacker.PlayerUUID + ", 所在场景：" + attacker.Parent.GetSceneID());
            log.Info( ", 当前血：" + attacker.CurrentHP + "，基础：" + origin.MaxAttack + ", " + origin.Defence + ", " + origin.MaxHP + ", 攻防血" + mirror.MaxAttack + "， " + mirror.Defence + ", " + mirror.MaxHP + ", 妖：" + mirror.monsterAtk + ", " + mirror.monsterDef +  ", 妖比：" + mirror.monsterAtkPer + ", " + mirror.monsterDefPer);
            log.Info("扩展属性1, 增减伤：" + mirror.AllDmgAdd + ", " + mirror.AllDmgReduce + ", 玩家增减伤：" + mirror.PlayerDamageAdd + ", " + mirror.PlayerDamageReduce + ", 神器伤：" + mirror.ArtifactMainPer + ", boss伤害：" + mirror.ToBossCritRate + ", " + mirror.ToBossCritDamage + ", 杀意：" + mirror.KillValuePer + ", 吸血" + mirror.NormalAtkLeech + ", " + mirror.ActiveAtkLeech + ", 怪伤害：" + mirror.monsterDamageAdd + ", " + mirror.monsterDamageReduce);
            log.Info("扩展属性1, 暴击率：" + mirror.CritRate + ", 爆伤：" + mirror.CritDamage + ", 回血：" + mirror.MaxHPReborn + ", 韧性：" + mirror.CtrlTimeReduce + ", CD缩减：" + mirror.SkillCD + ", 治疗效果：" + mirror.HealEffect + ", " + mirror.HealedEffect + ", 移攻速：" + mirror.MoveSpeed + ", " + mirror.AttackSpeed + ", 技伤：" + mirror.SkillDamageAdd);
            UnitBuffStatus[] buffs = attacker.GetCurrentBuffStatus();
            if (buffs != null)
            {
                foreach (UnitBuffStatus buff in buffs)
                {
                    log.Info("玩家buff:" + buff.ToString());
                }
            }
            // A zero base value yields a ratio of 1 instead of dividing by zero. Example: base
            // MaxAttack 1000 and current 1250 give 1.25, which passes the 1.2 threshold below.
            float attackRatio = origin.MaxAttack == 0 ? 1 : (float)mirror.MaxAttack / (float)origin.MaxAttack;
            float defenceRatio = origin.Defence == 0 ? 1 : (float)mirror.Defence / (float)origin.Defence;
            float hpRatio = origin.MaxHP == 0 ? 1 : (float)mirror.MaxHP / (float)origin.MaxHP;
            // Any one of the three ratios above 1.2 is enough to dump every entry of the virtual
            // unit's property change map.
            if (attackRatio > 1.2f || defenceRatio > 1.2f || hpRatio > 1.2f)
            {
                HashMap<int, XmdsVirtual.PropChangeOperation> changeMap = virtualUnit.GetChangePropMap();
                foreach (var change in changeMap.Values)
                {
                    log.Info("玩家变更属性:" + change.ToString());
                }
            }
            else
            {
                log.Info("无特别异常属性！");
            }
        }

        /// <summary>
        /// Runs only when the pre-defence base damage is above 50 and the final damage is 1 or
        /// less, or above 20000. Any exception is caught and logged, so a diagnostic failure never
        /// reaches the damage code that calls this.
        /// </summary>
        public static void CheckAndPrintDamageLog(int damageBaseValue, XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, int damage, double defCoef, float allDmgChgFinal, float monsterDmgChgFinal, float playerDmgChgFinal, float artifaceDmgChgFinal, float monsterAtkPer)
        {
            try
            {
                if (damageBaseValue > 50 && (damage <= 1 || damage > 20000))
                {
                    XmdsUnitProp attackerOrigin = attacker.GetOriginProp();
                    // Skips the log when the attacker's base defence is more than ten times the
                    // hitter's current defence; a hitter with zero defence is not skipped.
                    if (hitter.MirrorProp.Defence > 0 && attackerOrigin.Defence / hitter.MirrorProp.Defence > 10)
                    {
                        return;
                    }
                    // The hitter's monster flag is passed so the attacker's monster-side or
                    // player-side final attack is used.
                    int finalAtk = attacker.MirrorProp.GetFinalAttack(hitter.mUnit.IsMonster);
                    // A non-positive attack is warned about and the detailed logs still follow.
                    // Otherwise, damage below finalAtk times the warn rate stops here. Example:
                    // finalAtk 5000, damage 25000 and a rate of 6 give a ratio of 5, which returns
                    // without logging.
                    if (finalAtk <= 0)
                    {
                        log.Warn("攻击者最大攻击属性异常：" + attacker.mUnit.Parent.GetSceneID() + ", " + finalAtk);
                    }
                    else if (damage * 1.0f / finalAtk < GetDamageWarnRate(source))
                    {
                        return;
                    }
                    // defCoef is logged as the share of damage left after defence: a coefficient
                    // of 0.3 is printed as 0.7.
                    float keptShare = (float)(1 - defCoef);
                    XmdsVirtual.FormatLog((uint)ContantLvType.LV_WARN, "伤害异常 : {0}->{1}, ID：{2}-{3},{4}-{5}，基础攻击:{6}", new object[] { damageBaseValue, damage, attacker.mInfo.ID, attacker.mInfo.Name, hitter.mInfo.ID, hitter.mInfo.Name, finalAtk });
                    XmdsVirtual.FormatLog((uint)ContantLvType.LV_WARN, "--伤害信息 : {0}, {1}, {2}, {3}, {4}, {5}, {6}", new object[] { keptShare, allDmgChgFinal, monsterDmgChgFinal, playerDmgChgFinal, artifaceDmgChgFinal, monsterAtkPer, CommonAI.ZoneServer.CYVATROModule.CYVATROModule.GetAttackSourceDes(source) });
                }
            }
            catch (Exception ex)
            {
                log.Error("CYVATROXmdsHackerModule PrintDamageInfo catch: " + ex);
            }
        }

        /// <summary>
        /// Flags value1 as abnormal against value2 with a rule per attribute type, and logs the
        /// unit UUID, both values and the current call stack, so the code that set the value can be
        /// found.
        /// </summary>
        public static void PrintAttrErrorInfo(XmdsVirtual unit, XmdsVirtual.UnitAttributeType Type, int value1, int value2)
        {
            try
            {
                bool isError = false;
                switch (Type)
                {
                    case XmdsVirtual.UnitAttributeType.Defence:
                        // Defence is abnormal above four times value2, e.g. 401 against 100.
                        isError = (value1 > value2 * 4);
                        break;
                    case XmdsVirtual.UnitAttributeType.MaxHP:
                        // MaxHP is abnormal above 1.5 times value2, e.g. 151 against 100. Every
                        // other type uses a flat limit of 10000 on value1 alone.
                        isError = value1 > value2 * 1.5;
                        break;
                    default:
                        isError = value1 > 10000;
                        break;
                }
                if (isError)
                {
                    string stackTrace = new StackTrace().ToString();
                    XmdsVirtual.FormatLog((uint)ContantLvType.LV_Error, "属性异常异常 : UID:{0}, {1}, {2}， {3}, {4}", new object[] { unit.mUnit.PlayerUUID, Type, value1, value2, stackTrace });
                }
            }
            catch (Exception ex)
            {
                XmdsVirtual.FormatLog((uint)ContantLvType.LV_Error, "PrintAttrErrorInfo异常：" + Type + ", " + value1 + ", " + value2 + ", " + ex);
            }
        }
        
        /// <summary>
        /// Returns true only when a warning was logged. A missing source, a missing attack or the
        /// default skill script returns false at once, and so does any caught exception.
        /// </summary>
        public static bool CheckAndPrintDmgWarn(string tag, XmdsVirtual attacker, XmdsVirtual hitter, float sourceDmg, float finalDmg, AttackSource source)
        {
            try
            {
                if (source == null || source.Attack == null || source.Attack.Properties.GetAttackID() == XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.XmdsBattleSkill.DefaultSkillScriptID)
                {
                    return false;
                }
                // Attack IDs from 110400 to 110499 (ID / 100 == 1104) measure damage against the
                // attacker's current HP. Every other attack measures it against the final attack
                // for the hitter's side, and a null hitter counts as not a monster.
                int refValue = (source != null && source.Attack != null && source.Attack.Properties.GetAttackID() / 100 == 1104) ? attacker.mUnit.CurrentHP : attacker.MirrorProp.GetFinalAttack(hitter != null && hitter.mUnit.IsMonster);
                // Warns on either test. Example: sourceDmg 1000 and finalDmg 7000 give 7, above a
                // rate of 6. Or finalDmg is more than 60 times refValue.
                if (finalDmg / sourceDmg > GetDamageWarnRate(source) || finalDmg / refValue > 60)
                {
                    log.Warn(tag + ", dmg: " + (int)finalDmg + ", src: " + (int)sourceDmg + ", attackerAtk: " + attacker.MirrorProp.MaxAttack + ", " + attacker.MirrorProp.MaxMonsterAttack + ", atkHP:" + attacker.mUnit.CurrentHP + ", AttackInfo:[" + attacker.mUnit.Info.ID + ", UUID: " + attacker.mUnit.PlayerUUID + "], hitterInfo:[" + hitter?.mUnit.Info.ID + ", UUID: " + hitter?.mUnit.PlayerUUID + ", " + CommonAI.ZoneServer.CYVATROModule.CYVATROModule.GetAttackSourceDes(source));
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("CheckAndPrintDmgWarn catch: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns 3 for a null source and 5 for bullet skills. Every other source gets its
        /// mDmgAddPer plus 6, so a source with mDmgAddPer 0 gets 6.
        /// </summary>
        private static float GetDamageWarnRate(AttackSource source)
        {
            float percentbase = 0;
            float delta = 3;
            
            if (source != null)
            {
                if (source.FromSkillType == XmdsSkillType.BATToBullet)
                {
                    delta = 5;
                }
                else
                {
                    percentbase = source.mDmgAddPer + 3;
                }
            }
            return percentbase + delta;
        }

        /// <summary>
        /// Warns when the card-match count is 1 or less; higher counts log nothing.
        /// </summary>
        public static void CheckAndPrintCardSameErrorInfo(string tag, int cardSames, long ltime, AttackSource source)
        {
            if (cardSames <= 1)
            {
                log.Warn("触发卡牌数量异常：" + tag + ", " + ltime + ", " + CommonAI.ZoneServer.CYVATROModule.CYVATROModule.GetAttackSourceDes(source));
            }
        }
    }
}
