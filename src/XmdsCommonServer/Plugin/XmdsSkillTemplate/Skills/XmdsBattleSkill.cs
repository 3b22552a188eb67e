/*
 * Static registry that discovers skill, passive skill and battle event scripts by reflection and
 * hands out new instances or cloned templates. Init must run first: it stores the TemplateManager
 * used by the template getters and then scans the loaded types once. The scan keeps active and
 * passive skill types in maps keyed by skill ID, and one shared instance per event ID.
 * loadExtendFuntionEvent depends on that scan, because it derives further events from base events
 * already in the map, and a registered script with ID 9999901 becomes the default damage handler.
 */
using System;
using System.Collections.Generic;
using CommonLang.Log;
using XmdsCommon.Plugin;
using XmdsCommonServer.XLS.Data;
using CommonAI.Zone;
using CommonLang.Property;
using CommonAI.Zone.Instance;
using CommonAI.data;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    /// <summary>
    /// XmdSkill
    /// </summary>
    public static class XmdsBattleSkill
    {
        /// <summary>
        /// Null until Init runs, and the template getters dereference it.
        /// </summary>
        private static TemplateManager mTemplates = null;
        private static Logger log = LoggerFactory.GetLogger("XmdsBattleSkill");
        /// <summary>
        /// The skill maps hold types rather than instances, so GetUnitSkill and GetPassiveSkill
        /// create a new object on each call.
        /// </summary>
        private static IDictionary<int, Type> UnitSkillMap = new SortedDictionary<int, Type>();
        private static IDictionary<int, Type> UnitPassiveSkillMap = new SortedDictionary<int, Type>();
        /// <summary>
        /// Holds one shared instance per event ID, filled first by LoadSkillDll and then by
        /// loadExtendFuntionEvent.
        /// </summary>
        private static IDictionary<int, BattleFunctionEvent> BattleFunctionEventMap = new SortedDictionary<int, BattleFunctionEvent>();
        /// <summary>
        /// Set only at the end of LoadSkillDll, whether or not the scans succeeded, so a later Init
        /// replaces mTemplates but does not rescan types.
        /// </summary>
        private static bool FinishInit = false;
        #region 全局脚本

        public static readonly int DefaultSkillScriptID = 9999901;
        /// <summary>
        /// 默认伤害处理模块
        /// </summary>
        public static XmdsVirtual.OnCalDmageHandler mDefDamgageHandler = null;
        #endregion

        #region init

        private static void LoadSkillDll()
        {
            if (FinishInit) return;
            try
            {
                Type tp = typeof(BattleFunction);
                // Each concrete BattleFunction subtype is created and passed to
                // BattleFunction.SetFactory. An exception in this loop skips the remaining
                // functions and the whole event scan below, because both loops share one try.
                foreach (Type st in ReflectionUtil.GetNoneVirtualSubTypes(tp))
                {
                    BattleFunction func = ReflectionUtil.CreateInstance(st) as BattleFunction;
                    BattleFunction.SetFactory(func);
                }

                tp = typeof(BattleFunctionEvent);
                foreach (Type st in ReflectionUtil.GetNoneVirtualSubTypes(tp))
                {
                    // Each event type has its own try, so one broken event is logged and skipped.
                    // An event is kept only if Init(0, 0) returns true, and it is stored under its
                    // own event ID.
                    try
                    {
                        BattleFunctionEvent funcEvent = ReflectionUtil.CreateInstance(st) as BattleFunctionEvent;
                        if (funcEvent.Init(0, 0))
                        {
                            BattleFunctionEventMap.Add(funcEvent.GetEventID(), funcEvent);
                        }
                    }
                    catch (Exception ei)
                    {
                        log.Error("init battle funtion event catch: " + st + ", " + ei);
                    }

                }
            }
            catch (Exception e)
            {
                log.Error("BattleFunctionEvent Error" + e);
            }

            try
            {
                Type tp = typeof(UnitSkill);

                foreach (Type st in ReflectionUtil.GetNoneVirtualSubTypes(tp))
                {
                    UnitSkill skill = ReflectionUtil.CreateInstance(st) as UnitSkill;
                    XmdsSkillData skillData;

                    // IDs below 1 are skipped; the warning is written only for non-abstract types.
                    if (skill.SkillID < 1)
                    {
                        if (!skill.GetType().IsAbstract)
                            log.Warn("异常技能1, ID = " + skill.SkillID + ", name=" + skill.ToString());
                        continue;
                    }

                    // A script whose ID has no row in the skill table is skipped and not
                    // registered.
                    skillData = XmdsDataMgr.GetInstance().GetXmdsSkillData(skill.SkillID);
                    if (skillData == null)
                    {
                        log.Warn("技能表未配置数据:" + skill.SkillID + ", 伤害走通用序列：" + skill.ToString());
                        continue;
                    }


                    // The thrown exception is caught by the catch around the whole loop, so a
                    // duplicate ID stops registration of every active skill type not yet visited.
                    if (UnitSkillMap.ContainsKey(skill.SkillID))
                    {
                        throw new Exception("主动技能脚本ID重复:" + skill.SkillID);
                    }
                    else
                    {
                        UnitSkillMap.Add(skill.SkillID, st);
                        // The instance created for the scan is used only to run InitSkillParam
                        // with the table row; the map keeps just the type.
                        skill.InitSkillParam(skillData);
                    }

                }
            }
            catch (Exception e)
            {
                log.Error("ActiveSkillInit Error" + e);
            }



            try
            {
                //passive初始化
                Type tpp = typeof(UnitPassiveSkill);

                foreach (Type st in ReflectionUtil.GetNoneVirtualSubTypes(tpp))
                {
                    UnitPassiveSkill skill = ReflectionUtil.CreateInstance(st) as UnitPassiveSkill;
                    if (skill.SkillID < 1)
                    {
                        log.Info("异常技能2, ID = " + skill.SkillID + ", name=" + skill.ToString());
                        continue;
                    }

                    if (XmdsDataMgr.GetInstance().GetXmdsSkillData(skill.SkillID) == null)
                    {
                        log.Error("skillData表未找到技能配置数据:" + skill.SkillID);
                        continue;
                    }


                    // As with active skills, a duplicate ID ends the passive scan at the outer
                    // catch.
                    if (UnitPassiveSkillMap.ContainsKey(skill.SkillID))
                    {
                        throw new Exception("被动技能脚本ID重复:" + skill.SkillID);
                    }
                    else
                    {
                        UnitPassiveSkillMap.Add(skill.SkillID, st);
                        // Passive scripts set up their parameters without the table row, which was
                        // only checked to exist.
                        skill.InitSkillParam();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("LoadPassiveSkillDll" + e);
            }



            Type defaultType = null;
            // Runs after the active scan, so the default script is found only if it passed the
            // same ID, table and duplicate checks.
            UnitSkillMap.TryGetValue(DefaultSkillScriptID, out defaultType);
            if (defaultType != null)
            {
                GameSkill gsInfo = new GameSkill(DefaultSkillScriptID);

                UnitSkill defaultSkill = ReflectionUtil.CreateInstance(defaultType) as UnitSkill;
                SkillTemplate template = XmdsBattleSkill.GetSkillTemplate(DefaultSkillScriptID);
                // A null unit runs the init hooks but registers no unit callbacks; instead the
                // damage method is wrapped in mDefDamgageHandler.
                defaultSkill.Init(gsInfo, null, ref template);
                mDefDamgageHandler = new XmdsVirtual.OnCalDmageHandler(defaultSkill.OnCallDamageProcess, gsInfo, false, 0);
            }
            else
            {
                log.Warn("默认技能伤害处理序列找不到！");
            }

            FinishInit = true;
        }

        public static void Init(TemplateManager mgr)
        {
            mTemplates = mgr;
            LoadSkillDll();
        }

        public static SkillTemplate GetSkillTemplate(int skillTemplateID)
        {
            // Returns a clone of the stored template, or null when the ID is unknown.
            SkillTemplate temp = mTemplates.getSkill(skillTemplateID);
            if (temp != null)
                temp = temp.Clone() as SkillTemplate;
            return temp;
        }

        public static SpellTemplate GetSpellTemplate(int spellTemplateID)
        {
            SpellTemplate temp = mTemplates.getSpell(spellTemplateID);
            if (temp != null)
                temp = temp.Clone() as SpellTemplate;
            return temp;
        }

        public static BuffTemplate GetBuffTemplate(int templateID, bool doClone = true)
        {
            // With doClone false, the object from the manager is returned as it is rather than
            // cloned.
            BuffTemplate temp = mTemplates.getBuff(templateID);
            if (temp != null && doClone)
                temp = temp.Clone() as BuffTemplate;
            return temp;
        }

        public static UnitInfo GetUnitInfo(int templateID)
        {
            // Unlike the other template getters, this one returns the unit info without cloning
            // it.
            return mTemplates.getUnit(templateID);
        }

        public static UnitSkill GetUnitSkill(int id)
        {
            UnitSkill skill = null;
            Type skillType = null;
            if (UnitSkillMap.TryGetValue(id, out skillType))
            {
                skill = ReflectionUtil.CreateInstance(skillType) as UnitSkill;
            }
            return skill;
        }

        public static UnitPassiveSkill GetPassiveSkill(int id)
        {
            UnitPassiveSkill skill = null;
            Type skillType = null;
            if (UnitPassiveSkillMap.TryGetValue(id, out skillType))
            {
                skill = ReflectionUtil.CreateInstance(skillType) as UnitPassiveSkill;
            }
            return skill;
        }

        /// <summary>
        /// Derives events for buff config entries: an entry with a negative BaseFunID is skipped,
        /// an already registered TriggerID is kept as it is, and a BaseFunID of 0 means there is no
        /// base event to derive from.
        /// </summary>
        public static void loadExtendFuntionEvent()
        {
            var hashMap = XmdsDataMgr.GetInstance().GetBuffConfigDatas();
            if(hashMap != null)
            {
                foreach(var kvp in hashMap)
                {
                    // Each entry has its own try, so an exception is logged and the loop moves on
                    // to the next entry.
                    try
                    {
                        var data = kvp.Value;
                        if(data.BaseFunID < 0)
                        {
                            continue;
                        }
                        BattleFunctionEvent ev = GetBattleFunctionEvent(data.TriggerID);
                        if (ev != null)
                        {
                            continue;
                        }
                        if (ev == null && data.BaseFunID == 0)
                        {
                            log.Warn("没有实现的触发事件：" + data.TriggerID);
                            continue;
                        }
                        ev = GetBattleFunctionEvent(data.BaseFunID);
                        if (ev == null)
                        {
                            log.Warn("没有实现的基础触发事件：" + data.TriggerID + ", base: " + data.BaseFunID);
                            continue;
                        }
                        // A new instance of the base event's type is created, initialised with the
                        // entry's TriggerID and the base event's bound buff ID, and stored under
                        // TriggerID. For example, TriggerID 5 with BaseFunID 2 stores a new
                        // instance of event 2's type under key 5.
                        BattleFunctionEvent extEvent = ReflectionUtil.CreateInstance(ev.GetType()) as BattleFunctionEvent;
                        if (extEvent == null)
                        {
                            log.Warn("创建扩展事件失败：" + data.TriggerID + ", base: " + data.BaseFunID);
                            continue;
                        }

                        if (extEvent.Init(data.TriggerID, ev.GetBindBuffID()))
                        {
                            BattleFunctionEventMap.Add(data.TriggerID, extEvent);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("loadExtendFuntionEvent异常：" + e);
                    }
                }
            }
        }
        /// <summary>
        /// Returns null for an unknown ID; loadExtendFuntionEvent relies on this to tell registered
        /// triggers from those that still need deriving.
        /// </summary>
        public static BattleFunctionEvent GetBattleFunctionEvent(int id)
        {
            BattleFunctionEvent hander = null;

            BattleFunctionEventMap.TryGetValue(id, out hander);
            return hander;

        }
        #endregion
    }
}
