/*
 * Keeps a unit's skills in step with the unit it belongs to. mSkillMap, keyed by skill ID, holds
 * the GameSkill data for both active and passive skills. mActiveSkills and mPassiveSkills hold the
 * script objects, and mActiveSkillTemplateMap holds the active templates. Setup goes from
 * InitSkill(sks, owner) to InitSkill(list), which splits the list by type, initializes passive
 * skills and then active ones, sends the InitOver notices and then starts the owner's card module.
 * The Add, Remove, Replace, Clear and Dispose methods keep these collections and the owner's
 * InstanceUnit skill states consistent. The file also declares the buff-event, unit-attribute,
 * hit-state and attack-result enums and some combat delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonAI;
using CommonAI.Zone;
using CommonLang;
using CommonAI.Zone.Instance;
using CommonAI.ZoneServer;
using CommonAI.ZoneServer.CYVATROModule;
using CommonLang.Log;
using CommonAI.Zone.Helper;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using CommonAI.Zone.Formula;
using CommonAI.Data;

namespace XmdsCommonServer.Plugin
{
    /// <summary>
    /// 通用的虚拟单位服务端。
    /// </summary>
    public partial class XmdsVirtual : VirtualUnitBase, IVirtualUnit
    {
        #region skill define

        public partial class XmdsSkillHelper
        {
            /// <summary>
            /// 初始化单位技能。
            /// </summary>
            /// <param name="owner">单位的XBI实例。</param>
            /// <param name="sks">可以为非空的技能组信息。</param>
            public void InitSkill(XmdsUnitSkillInfo sks, XmdsVirtual owner)
            {
                // The map object is reused across calls, so IDs from an earlier setup do not make
                // the duplicate checks below skip skills. Only the ID map is reset here. The
                // script lists and the template map keep their contents.
                if (mSkillMap != null)
                {
                    mSkillMap.Clear();
                }
                else
                {
                    mSkillMap = new HashMap<int, GameSkill>();
                }

                // mOwner must be set before InitSkill(list) runs, because script setup, cooldown
                // calls and error logging all read it.
                mOwner = owner;

                // A null sks leaves the map empty and creates no scripts. InitCardModule is then
                // not called either.
                if (sks != null)
                {
                    InitSkill(sks.UnitSkills);
                }
            }

            /// <summary>
            /// Adds ", " after every key, so keys 101 and 205 give "101, 205, " and an empty map
            /// gives "". Keys come in the map's enumeration order.
            /// </summary>
            public string GetAllSkills()
            {
                string skills = "";
                foreach (var skill in mSkillMap)
                {
                    skills += skill.Key.ToString() + ", ";
                }

                return skills;
            }

            /// <summary>
            /// 从传来的GameSkill列表中筛选主动被动技能
            /// </summary>
            private void GetActivePassiveSkillList(List<GameSkill> src, ref List<GameSkill> active, ref List<GameSkill> passive)
            {
                // Results are appended to the lists the caller passes in, which are not cleared
                // first. A skill whose type CYVATROModule counts as neither active nor passive
                // goes into neither list, so AddSkill, RemoveSkill and InitSkill ignore it.
                GameSkill gs = null;
                for (int i = 0; i < src.Count; i++)
                {
                    gs = src[i];
                    if (CYVATROModule.IsActiveSkill(gs.SkillType))
                    {
                        active.Add(gs);
                    }
                    else if (CYVATROModule.IsPassiveSkill(gs.SkillType))
                    {
                        passive.Add(gs);
                    }
                }
            }

            /// <summary>
            /// 初始化单位的主动技能。（不检查克隆及同名）
            /// </summary>
            /// <param name="gameSkills">技能组信息。</param>
            public void InitActiveSkills(List<GameSkill> gameSkills)
            {
                try
                {
                    // Null or empty input returns before anything is touched, so the unit's skill
                    // set on the InstanceUnit stays as it was.
                    if (gameSkills == null || gameSkills.Count == 0)
                    {
                        return;
                    }

                    GameSkill gs = null;
                    UnitSkill us = null;
                    SkillTemplate st = null;

                    //初始化技能表
                    int count = gameSkills.Count;
                    // First pass: register each GameSkill and build its script. An ID already in
                    // mSkillMap, whether from earlier in this list or from the passive setup, is
                    // skipped, so the first entry wins.
                    for (int i = 0; i < count; i++)
                    {
                        gs = gameSkills[i];
                        if (mSkillMap.ContainsKey(gameSkills[i].SkillID) == true)
                        {
                            continue;
                        }

                        mSkillMap.Add(gameSkills[i].SkillID, gameSkills[i]);
                        us = InitXmdsSkillScript(gs, ref st);

                        if (us != null && st != null)
                        {
                            // The template is keyed by its own ID, but the second pass looks it up
                            // by gs.SkillID. A skill reaches the unit only when those two IDs
                            // match. A skill with no script or template stays in mSkillMap but
                            // gets neither a script nor a unit skill.
                            mActiveSkillTemplateMap.Add(st.ID, st);
                            mActiveSkills.Add(us);
                        }
                        else
                        {
                            XmdsVirtual.FormatLog(string.Format("XmdsVirtual.Skill can not find SkillScript {0},", gs.SkillID));
                        }
                    }
                    // Second pass: a BaseSkill template becomes mBaseSkill, and if several exist
                    // the last one wins. All other templates keep list order for
                    // InstanceUnit.InitSkills.
                    List<SkillTemplate> stList = new List<SkillTemplate>();

                    //初始化单位的技能配置，并设置技能的技能列队、等级等。
                    for (int i = 0; i < gameSkills.Count; i++)
                    {
                        gs = gameSkills[i];
                        if (mActiveSkillTemplateMap.TryGetValue(gs.SkillID, out st))
                        {
                            if (gs.SkillType == XmdsSkillType.BaseSkill)
                            {
                                mBaseSkill = st;
                            }
                            else
                            {
                                stList.Add(st);
                            }
                        }
                    }

                    // The unit's skill set is replaced only when at least one template was found,
                    // so input with no usable templates leaves the unit's existing skills alone.
                    if (stList.Count > 0 || mBaseSkill != null)
                    {
                        mOwner.mUnit.InitSkills(mBaseSkill, stList.ToArray());
                    }

                    //刷新技能状态
                    for (int i = 0; i < stList.Count; i++)
                    {
                        // Third pass: this runs after InitSkills, so the unit's skill states exist
                        // when the cooldown timestamp and cooldown-decrease percent are applied.
                        // mBaseSkill is not in stList and gets neither. Auto-launch is copied only
                        // for players and pets.
                        if (mSkillMap.TryGetValue(stList[i].ID, out gs))
                        {
                            mOwner.SetSkillCD(stList[i].ID, gs.SkillTimestampMS);
                            mOwner.SetSkillCDDecreasePercent(stList[i].ID, gs.SkillCDDecreasePercent);
                            if (mOwner is XmdsVirtual_Player || mOwner is XmdsVirtual_Pet)
                            {
                                InstanceUnit.SkillState ss = mOwner.mUnit.getSkillState(stList[i].ID);
                                if (ss != null)
                                {
                                    ss.setAutoLaunch(gs.AutoLaunch);
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // An exception here stops the remaining steps, but skills already put into the
                    // maps and lists stay there.
                    FormatLog(CHANNEL_EX.LOG_ERROR, "单位【{0}】初始化技能错误：{1}", mOwner.mInfo.Name, e.ToString());
                }
            }

            /// <summary>
            /// 通知所有主动技能初始化完成。
            /// </summary>
            public void notifyActiveSkillInitOver(List<GameSkill> gameSkills)
            {
                // For each active script, the matching GameSkill is found by a linear search. When
                // none matches, InitOver receives null. gameSkills must be non-null whenever
                // scripts exist.
                if (mActiveSkills == null)
                {
                    return;
                }
                for (int i = 0; i < mActiveSkills.Count; i++)
                {
                    GameSkill gs = null;
                    for (int j = 0; j < gameSkills.Count; j++)
                    {
                        if (mActiveSkills[i].SkillID == gameSkills[j].SkillID)
                        {
                            gs = gameSkills[j];
                            break;
                        }
                    }
                    mActiveSkills[i].InitOver(mOwner, gs);
                }
            }

            /// <summary>
            /// 通知所有被动技能初始化完成。
            /// </summary>
            public void notifyPassiveSkillInitOver(List<GameSkill> gameSkills)
            {
                // Same pairing as the active version, applied to passive scripts. A script with no
                // match in gameSkills gets a null GameSkill.
                if (mPassiveSkills == null)
                {
                    return;
                }
                for (int i = 0; i < mPassiveSkills.Count; i++)
                {
                    GameSkill gs = null;
                    for (int j = 0; j < gameSkills.Count; j++)
                    {
                        if (mPassiveSkills[i].SkillID == gameSkills[j].SkillID)
                        {
                            gs = gameSkills[j];
                            break;
                        }
                    }
                    mPassiveSkills[i].InitOver(mOwner, gs);
                }
            }

            /// <summary>
            /// 初始化单位的技能脚本。
            /// </summary>
            /// <param name="gs">技能信息。</param>
            /// <returns>被实例化的技能脚本对象。</returns>
            private UnitSkill InitXmdsSkillScript(GameSkill gs, ref SkillTemplate st)
            {
                // When no script is registered for the ID, the default script is used instead. For
                // players and pets the skill's AutoLaunch is then switched off, which changes the
                // GameSkill object that mSkillMap also holds. A missing template is only logged,
                // and Init still runs with st passed by ref, so Init can replace it. If an
                // exception is thrown, it is logged and us is returned as it stood at that point.
                UnitSkill us = null;
                try
                {
                    us = XmdsBattleSkill.GetUnitSkill(gs.SkillID);
                    if (us == null)
                    {
                        us = XmdsBattleSkill.GetUnitSkill(XmdsBattleSkill.DefaultSkillScriptID);
                        if (mOwner is XmdsVirtual_Pet || mOwner is XmdsVirtual_Player)
                        {
                            gs.AutoLaunch = false;
                        }
                    }
                    st = XmdsBattleSkill.GetSkillTemplate(gs.SkillID);
                    if (st == null)
                    {
                        XmdsVirtual.FormatLog(CHANNEL_EX.LOG_ERROR, string.Format("未找到技能模板{0}", gs.SkillID));
                    }
                    us.Init(gs, mOwner, ref st);
                }
                catch (Exception e)
                {
                    log.Error("InitXmdsSkillScript异常， 技能id" + gs.SkillID + ", 单位ID: " + mOwner.mInfo.TemplateID + ", e : " + e);
                }

                return us;
            }

            /// <summary>
            /// 初始化单位的被动技能。
            /// </summary>
            /// <param name="skills">被动技能列表。</param>
            public void InitPassiveSkills(List<GameSkill> skills)
            {
                // Each call with non-empty input starts a new mPassiveSkills list. The script is
                // built before the ID goes into mSkillMap. If the script lookup throws, the catch
                // logs it, that ID stays out of the map, and the rest of the list is skipped.
                try
                {
                    if (skills == null || skills.Count == 0)
                    {
                        return;
                    }

                    mPassiveSkills = new List<UnitPassiveSkill>();
                    UnitPassiveSkill passive = null;
                    for (int i = 0; i < skills.Count; i++)
                    {
                        if (mSkillMap.ContainsKey(skills[i].SkillID))
                        {
                            continue;
                        }

                        passive = InitXmdsPassiveSkillScript(skills[i]);

                        mSkillMap.Add(skills[i].SkillID, skills[i]);
                        mPassiveSkills.Add(passive);
                        SetPassiveSkillCD(passive, skills[i].SkillTimestampMS);
                        SetPassiveSkillCDDecrease(passive, skills[i].SkillCDDecreasePercent);
                    }
                }
                catch (Exception e)
                {
                    FormatLog(CHANNEL_EX.LOG_ERROR, "单位【{0}】初始化被动技能错误：{1}", mOwner.mInfo.Name, e.ToString());
                }
            }

            /// <summary>
            /// 设置被动技能的CD。
            /// </summary>
            /// <param name="sk">技能信息。</param>
            /// <param name="timestamp">技能时间戳。</param>
            private void SetPassiveSkillCD(UnitPassiveSkill sk, long timestamp)
            {
                // CalSkillCDTime gives the remaining cooldown in ms. Zero or less means the skill
                // is ready, and nothing is set.
                int remainMS = mOwner.CalSkillCDTime(timestamp);

                if (remainMS <= 0)
                {
                    return;
                }

                // A remaining time longer than the skill's full cooldown would give a negative
                // pass time, so it is ignored and the skill starts fully cooled.
                if (remainMS > sk.GetCDTotalTime())
                {
                    return;
                }

                // remainMS is the remaining cooldown, so the elapsed part is total minus remaining. For
                // example, a total of 10000 ms with 3000 ms left sets the pass time to 7000.
                sk.SetCDPassTime(sk.GetCDTotalTime() - remainMS);
            }

            /// <summary>
            /// A null script is ignored. The reduction builds up: two calls that each work out to
            /// 500 ms leave a total decrease of 1000 ms. The (int) cast cuts off any fraction of a
            /// millisecond.
            /// </summary>
            private void SetPassiveSkillCDDecrease(UnitPassiveSkill sk, int percent)
            {
                if (sk != null)
                {
                    // The incoming value is a percent of XmdsDamageCalculator.PERER of the skill's
                    // total cooldown. Because it is added to the current total, a negative argument
                    // removes a reduction that was applied earlier. ReplaceSkill relies on this.
                    int decreaseMS = (int)(sk.GetCDTotalTime() * (percent * 1.0f / XmdsDamageCalculator.PERER));
                    int oldTotal = sk.GetDecreaseTotalTimeMS();
                    int newTotal = oldTotal + decreaseMS;
                    sk.SetDecreaseTotalTimeMS(newTotal);
                }

            }

            /// <summary>
            /// Unlike active skills, passive skills have no default script. A missing script
            /// throws, and ThrowXmdsException throws again, so the return below is reached only
            /// when Init succeeds.
            /// </summary>
            private UnitPassiveSkill InitXmdsPassiveSkillScript(GameSkill gs)
            {
                UnitPassiveSkill us = null;
                try
                {
                    us = XmdsBattleSkill.GetPassiveSkill(gs.SkillID);

                    if (us == null)
                    {
                        throw new Exception("被动技能脚本未找到：" + mOwner.mUnit.PlayerUUID);
                    }

                    us.Init(gs, mOwner);
                }
                catch (Exception e)
                {
                    ThrowXmdsException(gs.SkillID, mOwner.mInfo.TemplateID, e.ToString());
                }

                return us;
            }

            /// <summary>
            /// Logs the formatted message and then always throws it, so callers never get control
            /// back normally.
            /// </summary>
            private void ThrowXmdsException(int skillID, int unitID, string error)
            {
                string message = string.Format("XmdsSkill Init Error id : SkillID = {0} UnitID = {1},Error = {2}", skillID, unitID, error);
                log.Error(message);
                throw new Exception(message);
            }

            /// <summary>
            /// Passive scripts tick on every call, with no activity check. A null list means the
            /// unit has no passive skills.
            /// </summary>
            private void UpdatePassiveSkills(int intervalMS, bool slowRefresh)
            {
                if (mPassiveSkills != null)
                {
                    for (int i = 0; i < mPassiveSkills.Count; i++)
                    {
                        mPassiveSkills[i].Update(intervalMS, slowRefresh);
                    }
                }
            }

            /// <summary>
            /// Null entries and scripts whose IsActive is false are skipped, so a switched-off
            /// skill keeps its state without updating.
            /// </summary>
            private void UpdateActiveSkills(int intervalMS, bool slowRefresh)
            {
                if (mActiveSkills != null)
                {
                    for (int i = 0; i < mActiveSkills.Count; i++)
                    {
                        UnitSkill us = mActiveSkills[i];
                        if (us == null)
                        {
                            continue;
                        }
                        if (!us.IsActive)
                        {
                            continue;
                        }
                        us.Update(intervalMS, slowRefresh);
                    }
                }
            }

            /// <summary>
            /// mSkillMap covers both active and passive skills, so this is true for either kind.
            /// </summary>
            public bool ContainSkill(int id)
            {
                return mSkillMap.ContainsKey(id);
            }

            /// <summary>
            /// Returns null when the ID is unknown. The result is the stored object itself, so
            /// changes to it affect the scripts that share it.
            /// </summary>
            public GameSkill GetGameSkill(int id)
            {
                GameSkill gs = null;
                mSkillMap.TryGetValue(id, out gs);
                return gs;
            }

            /// <summary>
            /// Linear search that returns the first active script with this ID, or null.
            /// </summary>
            public UnitSkill GetPlayerSkillById(int skillId)
            {
                if (mActiveSkills == null)
                {
                    return null;
                }

                for (int i = 0; i < mActiveSkills.Count; i++)
                {
                    if (mActiveSkills[i].SkillID == skillId)
                    {
                        return mActiveSkills[i];
                    }
                }
                return null;
            }
            /// <summary>
            /// Passive version of the lookup above: first match, or null when the list is missing
            /// or has no such ID.
            /// </summary>
            public UnitPassiveSkill GetPlayerSkillByIdExt(int skillId)
            {
                if (mPassiveSkills == null)
                {
                    return null;
                }

                for (int i = 0; i < mPassiveSkills.Count; i++)
                {
                    if (mPassiveSkills[i].SkillID == skillId)
                    {
                        return mPassiveSkills[i];
                    }
                }
                return null;
            }
            /// <summary>
            /// Returns null when no template is registered for the ID.
            /// </summary>
            public SkillTemplate GetUnitSkillTemplate(int id)
            {
                SkillTemplate st = null;
                mActiveSkillTemplateMap.TryGetValue(id, out st);
                return st;
            }

            /// <summary>
            /// Removes the skill's data and its owner events, then the first active script with
            /// this ID, then its template. mActiveSkills is indexed here without a null check.
            /// </summary>
            public void RemoveSkill(InstanceUnit.SkillState sk)
            {
                if (mSkillMap != null)
                {
                    GameSkill gs = null;

                    if (mSkillMap.TryGetValue(sk.ID, out gs))
                    {
                        mOwner.RemoveEventBySkillID(gs.SkillID);
                        mSkillMap.Remove(sk.ID);
                    }

                    for (int i = 0; i < mActiveSkills.Count; i++)
                    {
                        if (mActiveSkills[i].SkillID == sk.ID)
                        {
                            mActiveSkills.RemoveAt(i);
                            break;
                        }
                    }
                }

                if (mActiveSkillTemplateMap != null)
                {
                    mActiveSkillTemplateMap.RemoveByKey(sk.ID);
                    mActiveSkillTemplateMap.Remove(sk.ID);
                }
            }
            /// <summary>
            /// 刷新技能（被动、主动）。
            /// </summary>
            /// <param name="intervalMS">刷新间隔MS。</param>
            /// <param name="slowRefresh">是否为缓慢刷新。</param>
            public void Update(int intervalMS, bool slowRefresh)
            {
                // Passive skills tick every frame. Active scripts tick only on slow refreshes and
                // receive the same intervalMS.
                UpdatePassiveSkills(intervalMS, slowRefresh);

                if (slowRefresh)
                {
                    UpdateActiveSkills(intervalMS, slowRefresh);
                }
            }

            /// <summary>
            /// Returns 0 when there is no base skill.
            /// </summary>
            public int GetBaseSkillID()
            {
                if (mBaseSkill != null)
                {
                    return mBaseSkill.ID;
                }
                return 0;
            }

            /// <summary>
            /// Active skills are added before passive ones. A skill of any other type is dropped by
            /// the split.
            /// </summary>
            public void AddSkill(List<GameSkill> list)
            {
                if (list == null || list.Count <= 0)
                {
                    return;
                }

                List<GameSkill> activeList = new List<GameSkill>();
                List<GameSkill> passiveList = new List<GameSkill>();

                GetActivePassiveSkillList(list, ref activeList, ref passiveList);

                GameSkill gs = null;

                for (int i = 0; i < activeList.Count; i++)
                {
                    gs = activeList[i];
                    AddActiveSkill(gs);
                }

                for (int i = 0; i < passiveList.Count; i++)
                {
                    gs = passiveList[i];
                    AddPassiveSkill(gs);
                }
            }
            /// <summary>
            /// Put overwrites any existing entry, unlike InitActiveSkills, which skips known IDs.
            /// The unit gets the skill and the script is listed only when a template is found.
            /// Otherwise the GameSkill stays in mSkillMap and the script, which may be null, is
            /// still returned.
            /// </summary>
            public UnitSkill AddActiveSkill(GameSkill gs, bool is_default = false)
            {
                SkillTemplate st = null;
                UnitSkill us = null;

                mSkillMap.Put(gs.SkillID, gs);
                us = InitXmdsSkillScript(gs, ref st);
                if (st != null)
                {
                    if (mActiveSkillTemplateMap == null)
                    {
                        mActiveSkillTemplateMap = new HashMap<int, SkillTemplate>();
                    }
                    mActiveSkillTemplateMap.Put(st.ID, st);
                    mOwner.mUnit.AddSkill(st, gs.AutoLaunch, is_default);
                    // The cooldown is applied only after mUnit.AddSkill, because SetSkillCD needs
                    // the unit's skill state to exist.
                    InstanceUnit.SkillState ss = mOwner.SetSkillCD(gs.SkillID, gs.SkillTimestampMS);
                    mOwner.SetSkillCDDecreasePercent(gs.SkillID, gs.SkillCDDecreasePercent);
                    if (ss != null)
                    {
                        ss.Reset(true);
                    }

                    if (us != null)
                    {
                        mActiveSkills.Add(us);
                        us.InitOver(mOwner, gs);
                    }
                }
                return us;
            }
            /// <summary>
            /// There is no catch here. A missing script makes InitXmdsPassiveSkillScript throw, and
            /// the exception reaches the caller before the map or list is changed.
            /// </summary>
            public UnitPassiveSkill AddPassiveSkill(GameSkill gs)
            {
                UnitPassiveSkill passive = InitXmdsPassiveSkillScript(gs);
                mSkillMap.Put(gs.SkillID, gs);
                SetPassiveSkillCD(passive, gs.SkillTimestampMS);
                SetPassiveSkillCDDecrease(passive, gs.SkillCDDecreasePercent);
                if (mPassiveSkills == null)
                {
                    mPassiveSkills = new List<UnitPassiveSkill>();
                }
                mPassiveSkills.Add(passive);
                passive.InitOver(mOwner, gs);

                return passive;
            }

            /// <summary>
            /// Active skills are removed by ID alone. Passive skills are removed only while their
            /// ID is still in mSkillMap.
            /// </summary>
            public void RemoveSkill(List<GameSkill> list)
            {
                if (list == null || list.Count <= 0)
                {
                    return;
                }

                List<GameSkill> activeList = new List<GameSkill>();
                List<GameSkill> passiveList = new List<GameSkill>();

                GetActivePassiveSkillList(list, ref activeList, ref passiveList);

                GameSkill skill = null;

                for (int i = 0; i < activeList.Count; i++)
                {
                    skill = activeList[i];
                    RemoveActiveSkill(skill.SkillID);
                }
                for (int i = 0; i < passiveList.Count; i++)
                {
                    if (mSkillMap.TryGetValue(passiveList[i].SkillID, out skill))
                    {
                        RemovePassiveSkill(skill.SkillID);
                    }
                }
            }

            /// <summary>
            /// Clears mBaseSkill when it matches, then removes the skill from the unit. mSkillMap,
            /// mActiveSkills and the template map are not changed here.
            /// </summary>
            public void RemoveActiveSkill(int skillID)
            {
                if (mBaseSkill != null)
                {
                    if (skillID == mBaseSkill.ID)
                    {
                        mBaseSkill = null;
                    }
                }
                mOwner.mUnit.RemoveSkill(skillID);
            }
            /// <summary>
            /// The map entry is removed even when no passive script matches. Only the first
            /// matching script is disposed and removed, and then its owner events are dropped.
            /// </summary>
            public void RemovePassiveSkill(int skillID)
            {
                mSkillMap.RemoveByKey(skillID);
                for (int i = 0; i < mPassiveSkills.Count; i++)
                {
                    if (mPassiveSkills[i].SkillID == skillID)
                    {
                        mPassiveSkills[i].Dispose(mOwner);
                        mPassiveSkills.RemoveAt(i);
                        mOwner.RemoveEventBySkillID(skillID);
                        break;
                    }
                }
            }

            /// <summary>
            /// 第一次初始化技能列表（就是XBI_Mob,XBG_Mob初始化时的对这部分初始化）
            /// </summary>
            private void InitSkill(List<GameSkill> list)
            {
                // list must be non-null because Count is read. An empty list returns before
                // InitCardModule runs.
                List<GameSkill> activeSkill = new List<GameSkill>();
                List<GameSkill> passiveSkill = new List<GameSkill>();

                if (list.Count == 0)
                {
                    return;
                }
                GetActivePassiveSkillList(list, ref activeSkill, ref passiveSkill);
                // Passive skills go first, so their IDs are in mSkillMap before InitActiveSkills
                // checks for duplicates. Both InitOver notices come after both setups, active
                // before passive, so each script can see every skill the unit has.
                InitPassiveSkills(passiveSkill);
                InitActiveSkills(activeSkill);

                notifyActiveSkillInitOver(activeSkill);
                notifyPassiveSkillInitOver(passiveSkill);
                mOwner.InitCardModule();
            }

            /// <summary>
            /// ClearSkill runs with the old owner and map before mOwner is replaced, so old skills
            /// are removed from the old unit.
            /// </summary>
            public void ResetSkill(List<GameSkill> list,XmdsVirtual owner)
            {
                ClearSkill();

                if (mSkillMap == null)
                {
                    mSkillMap = new HashMap<int, GameSkill>();
                }

                mOwner = owner;

                InitSkill(list);
            }



            /// <summary>
            /// 只替换已有技能数据
            /// </summary>
            public void ReplaceSkill(List<GameSkill> list)
            {
                // Updates level data and cooldown decreases for IDs already in mSkillMap and
                // ignores unknown IDs. A null list does nothing.
                if (list == null)
                {
                    return;
                }
                GameSkill gs = null;
                GameSkill gsNew = null;


                for (int i = 0; i < list.Count; i++)
                {

                    gsNew = list[i];
                    gs = null;
                    mSkillMap.TryGetValue(gsNew.SkillID, out gs);
                    if (gs == null)
                    {
                        continue;
                    }

                    // Only the existing entry in mSkillMap is updated in place, so the script
                    // objects holding gs see the new levels. Skill IDs not already known are
                    // ignored.
                    gs.SkillLevel = gsNew.SkillLevel;
                    gs.TalentSkillLevel1 = gsNew.TalentSkillLevel1;
                    gs.TalentSkillLevel2 = gsNew.TalentSkillLevel2;
                    gs.TalentSkillLevel3 = gsNew.TalentSkillLevel3;
                    //刷新技能等级
                    if (gs.SkillType == XmdsSkillType.Passive)
                    {
                        if (mPassiveSkills != null)
                        {

                            for (int j = 0; j < mPassiveSkills.Count; j++)
                            {

                                if (mPassiveSkills[j].SkillID == gs.SkillID)
                                {
                                    //减去原来的减CD百分比
                                    SetPassiveSkillCDDecrease(mPassiveSkills[j], -gs.SkillCDDecreasePercent);
                                    //重新计算减CD百分比
                                    SetPassiveSkillCDDecrease(mPassiveSkills[j], gsNew.SkillCDDecreasePercent);

                                    mPassiveSkills[j].SkillDataChange(gs, mOwner);

                                }
                            }
                        }

                    }
                    else
                    {
                        //减去原来的减CD百分比
                        mOwner.SetSkillCDDecreasePercent(gs.SkillID, -gs.SkillCDDecreasePercent);
                        //重新计算减CD百分比
                        mOwner.SetSkillCDDecreasePercent(gsNew.SkillID, gsNew.SkillCDDecreasePercent);

                        for (int j = 0; j < mActiveSkills.Count; j++)
                        {

                            if (mActiveSkills[j].SkillID == gsNew.SkillID)
                            {
                                mActiveSkills[j].SkillDataChange(gsNew, mOwner);
                                break;
                            }
                        }
                    }
                    // Stored last, so both subtraction calls above use the old percent.
                    gs.SkillCDDecreasePercent = gsNew.SkillCDDecreasePercent;
                }
            }



            /// <summary>
            /// 清除所有技能
            /// </summary>
            public void ClearSkill()
            {
                // Makes copies holding only the ID and type, so the removal calls, which delete
                // from mSkillMap, do not run while mSkillMap is being enumerated. Active-skill
                // entries stay in mSkillMap, because RemoveActiveSkill does not touch it.
                List<GameSkill> list = new List<GameSkill>();
                GameSkill gs = null;

                if (mSkillMap != null)
                {
                    foreach (var skv in mSkillMap)
                    {
                        gs = new GameSkill();
                        gs.SkillID = skv.Key;
                        gs.SkillType = skv.Value.SkillType;
                        list.Add(gs);
                    }

                    RemoveSkill(list);
                }
            }

            /// <summary>
            /// ClearSkill runs first, while mOwner and the maps still exist. After this, the helper
            /// needs InitSkill(sks, owner) before any other call, because mSkillMap and mOwner are
            /// null.
            /// </summary>
            public void Dispose()
            {
                ClearSkill();
                mBaseSkill = null;

                if (mSkillMap != null)
                {
                    mSkillMap.Clear();
                    mSkillMap = null;
                }

                if (mActiveSkillTemplateMap != null)
                {
                    mActiveSkillTemplateMap.Clear();
                    mActiveSkillTemplateMap = null;
                }

                if (mPassiveSkills != null)
                {
                    mPassiveSkills.Clear();
                    mPassiveSkills = null;
                }
                mOwner = null;
            }
        }
        /// <summary>
        /// 技能状态数据。
        /// </summary>
        public class XmdsSkillStatusData
        {
            /// <summary>
            /// 所有技能的格式化时间表。
            /// </summary>
            public HashMap<int, long> SkillTimestampMSMap = null;
        }
        #endregion

        #region 增益状态

        /// <summary>
        /// 增益状态的通知类型。
        /// </summary>
        public enum BuffEventType
        {
            /// <summary>
            /// The explicit values let these codes be compared or sent as plain integers.
            /// </summary>
            None = 0,
            Begin = 1,//开始
            End = 2,//结束
            Update = 3,//更新
            Hit = 4,//击发
        }

        #endregion

        /// <summary>
        /// OnHealEvent takes result by ref, so a handler can change the AtkResult the caller later
        /// reads.
        /// </summary>
        public delegate void OnCombatChangeEvent(BattleStatus status);
        public delegate void OnCombatStateChangeEvent(XmdsVirtual unit, bool status);
        public delegate void OnHealEvent(XmdsVirtual attacker, XmdsVirtual hitter, int value, ref AtkResult result);

        /// <summary>
        /// 单位属性类型
        /// 如果新增，必须在XmdsLogicActions里增加对这个数据的支持：SP_ChangeValue ，XmdsVirtual.mUnitAttributes[(int)UnitAttribute.Defence]
        /// </summary>
        public enum UnitAttributeType : byte
        {
            /// <summary>
            /// Byte-based, and the members without values count up from Attack = 3: PlayerDamageAdd
            /// is 4, MonsterDamageAdd is 6 and MaxHP is 12. Adding a member in the middle changes
            /// the values of every member after it.
            /// </summary>
            None = 0,
            MoveSpeed = 1,//快移速度
            Defence = 2,//防御
            Attack = 3,//攻击
            /// <summary>
            /// 玩家造成伤害+：%
            /// </summary>
            PlayerDamageAdd,
            /// <summary>
            /// 受玩家攻击伤害-：%
            /// </summary>
            PlayerDamageReduce,
            /// <summary>
            /// 怪物伤害+：%
            /// </summary>
            MonsterDamageAdd,
            /// <summary>
            /// 受怪物伤害-：%
            /// </summary>
            MonsterDamageReduce,
            /// <summary>
            /// 所受伤害
            /// </summary>
            AllDmgReduce,
            /// <summary>
            /// 所造伤害：%
            /// </summary>
            AllDmgAdd,
            /// <summary>
            /// 治疗效果+：%
            /// </summary>
            HealEffect,
            /// <summary>
            /// 被治疗效果+：%
            /// </summary>
            HealedEffect,
            /// <summary>
            /// 血量上限
            /// </summary>
            MaxHP,
            /// <summary>
            /// 暴击率+：%
            /// </summary>
            CritRate,
            /// <summary>
            /// 拾取范围+：%
            /// </summary>
            PickupRange,
            /// <summary>
            /// 攻击速度+：%
            /// </summary>
            AttackSpeed,
            /// <summary>
            /// 技能发动速度+：%
            /// </summary>
            SkillLanuchSpeed,
            /// <summary>
            /// 控制时间-：%
            /// </summary>
            ControlTimeReduce,
            /// <summary>
            /// 技能伤害+
            /// </summary>
            SkillDamage,
            IngoreDefence,
            SkillLeech,
            /// <summary>
            /// 暴击伤害+：暴击等级
            /// </summary>
            CritDamage,
            /// <summary>
            /// 立即增加血量上限+
            /// </summary>
            SetMaxHP,
            CritRate_NormalAtk,
            /// <summary>
            /// 每秒恢复HP
            /// </summary>
            HPRecover,
            /// <summary>
            /// 金元素的攻击+：%
            /// </summary>
            EAttack_Gold,
            /// <summary>
            /// 木元素的攻击+：%
            /// </summary>
            EAttack_Wood,
            /// <summary>
            /// 水元素的攻击+：%
            /// </summary>
            EAttack_Water,
            /// <summary>
            /// 火元素的攻击+：%
            /// </summary>
            EAttack_Fire,
            /// <summary>
            /// 土元素的攻击+：%
            /// </summary>
            EAttack_Soil,

            /// <summary>
            /// 金元素的防御+：%
            /// </summary>
            EDefence_Gold,
            /// <summary>
            /// 木元素的防御+：%
            /// </summary>
            EDefence_Wood,
            /// <summary>
            /// 水元素的防御+：%
            /// </summary>
            EDefence_Water,
            /// <summary>
            /// 火元素的防御+：%
            /// </summary>
            EDefence_Fire,
            /// <summary>
            /// 土元素的防御+：%
            /// </summary>
            EDefence_Soil,

            /// <summary>
            /// 对BOSS的额外暴击率
            /// </summary>
            ToBoss_CriteRate,
            /// <summary>
            /// 对BOSS的额外暴击伤害
            /// </summary>
            ToBoss_CriteDamage,

            MonsterRestraint_1,
            MonsterRestraint_2,
            MonsterRestraint_3,
            MonsterRestraint_4,
            MonsterRestraint_5,
            /// <summary>
            /// This is an alias with the same value as MaxHP, 12, so the two cannot be told apart
            /// at run time.
            /// </summary>
            MaxHP_Float = MaxHP,
        }

        /// <summary>
        /// 命中事件触发状态。
        /// </summary>
        public enum UnitHitEventState
        {
            /// <summary>
            /// 普通命中。
            /// </summary>
            Normal = 0,
            /// <summary>
            /// 暴击命中。
            /// </summary>
            Crit = 1,
            /// <summary>
            /// 闪避攻击。
            /// </summary>
            Dodge = 2,
            /// <summary>
            /// 格挡攻击。
            /// </summary>
            Parry = 3,
            /// <summary>
            /// 伤害吸收。
            /// </summary>
            Absorb = 4,
            /// <summary>
            /// 伤害免疫。
            /// </summary>
            Immunity = 5,
            /// <summary>
            /// 荆棘反伤。
            /// </summary>
            IronMaiden = 6,
            /// <summary>
            /// 吸蓝。
            /// </summary>
            MP = 7,
            /// <summary>
            /// Follows Absorb through MP as the next value, 8.
            /// </summary>
            KillMonsterCrit = 8,
        }

        /// <summary>
        /// NoControl is -1, so it falls outside the zero-based hit results below.
        /// </summary>
        public enum AttackRlt
        {
            /// <summary>
            /// 无控制。
            /// </summary>
            NoControl = -1,
            /// <summary>
            /// 普通命中。
            /// </summary>
            NormalAttack = 0,
            /// <summary>
            /// 暴击命中。
            /// </summary>
            CritAttack = 1,
            /// <summary>
            /// 格挡。
            /// </summary>
            ParryAttack = 2,
        }
    }
}
