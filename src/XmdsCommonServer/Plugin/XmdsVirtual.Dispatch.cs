/*
 * Keeps per-unit lists of skill callback handlers and runs them when combat and skill events reach
 * this unit. Each Regist method wraps a callback, usually a GameSkill and sometimes a filter flag,
 * in a handler object. It appends that handler to the list for its event and stores it in
 * mHandleMap under a new integer from HandleUUIDCreate. The matching UnRegist method uses that
 * integer to take the handler out of both places. Each Dispatch method walks one list, most of
 * them from the last entry to the first so that newer handlers run first. Many skip handlers whose
 * skill does not match the event, and each either chains a value (damage, HP, MP) through the
 * handlers or lets a handler veto or end the walk early.
 */
using System;
using System.Collections.Generic;
using CommonAI;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using CommonLang;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Plugin;

namespace XmdsCommonServer.Plugin
{
    public partial class XmdsVirtual : VirtualUnitBase, IVirtualUnit
    {

        /// <summary>
        /// Removes a try-launch handler by the handle its Regist call returned. The type check
        /// means a handle that belongs to another kind of event is left in mHandleMap and gives
        /// false, as does an unknown handle. The map entry is dropped even when the list no longer
        /// holds the handler, and the result is then false.
        /// </summary>
        public bool UnRegistTryLaunchSkillEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnTryLaucnSkill)
                {
                    removed = this.mOnTryLaunchSkillLt.Remove(hand as OnTryLaucnSkill);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Appends to the list before taking the handle, unlike the other Regist methods; either
        /// way the handler ends up in both the list and mHandleMap. DispatchTriggerPetSkillEvent
        /// reads this list in registration order.
        /// </summary>
        public int RegistTriggerPetSkillEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.ITriggerPetSkillEvent tg, GameSkill sk, bool listenAllSkill = false)
        {
            OnTriggerPetSkill h = new OnTriggerPetSkill(tg, sk, listenAllSkill);
            this.mOnTriggerPetSkillLt.Add(h);

            int uuid = HandleUUIDCreate();
            this.mHandleMap.Add(uuid, h);
            return uuid;
        }
        public bool UnRegistTriggerPetSkillEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnTriggerPetSkill)
                {
                    removed = this.mOnTriggerPetSkillLt.Remove(hand as OnTriggerPetSkill);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// With listenAllSkill true, DispatchLaunchsSkillOverEvent calls the handler for every
        /// finished skill; otherwise only when the finished skill's ID equals the handler's skill
        /// ID. The returned handle is the only key UnRegistLaunchSkillOver accepts.
        /// </summary>
        public int RegistLaunchSkillOver(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.ILaunchSkillOver call, GameSkill sk, bool listenAllSkill = false)
        {
            OnLaunchSkillOverHandler h = new OnLaunchSkillOverHandler(call, sk, listenAllSkill);
            int uuid = this.HandleUUIDCreate();

            this.mOnLaunchSkillOverLt.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistLaunchSkillOver(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnLaunchSkillOverHandler)
                {
                    removed = this.mOnLaunchSkillOverLt.Remove(hand as OnLaunchSkillOverHandler);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// DispatchGetAtkUnitEvent checks neither listenAll nor the skill, so every handler in this
        /// list is called.
        /// </summary>
        public int RegistGetAtkTarget(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.IGetAtkTarget call, GameSkill sk, bool listenAll)
        {
            OnGetAtkTargetHandler h = new OnGetAtkTargetHandler(call, sk, listenAll);
            int uuid = this.HandleUUIDCreate();

            this.mOnGetAtkTargetLt.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistGetAtkTarget(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnGetAtkTargetHandler)
                {
                    removed = this.mOnGetAtkTargetLt.Remove(hand as OnGetAtkTargetHandler);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        } 
        
        /// <summary>
        /// DispatchSkillDamageEvent calls every handler in this list on each dispatch, whatever
        /// listenAll says.
        /// </summary>
        public int RegistGetSkillDamageInfo(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.IGetSkillDamageInfo call, GameSkill sk, bool listenAll)
        {
            OnGetSkillDamageInfo h = new OnGetSkillDamageInfo(call, sk, listenAll);
            int uuid = this.HandleUUIDCreate();

            this.mOnGetSkillDamageInfoLt.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistGetSkillDamageInfo(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnGetSkillDamageInfo)
                {
                    removed = this.mOnGetSkillDamageInfoLt.Remove(hand as OnGetSkillDamageInfo);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Handlers in this list are filtered in DispatchStateSkillEndEvent against the state
        /// skill's SkillData.ID.
        /// </summary>
        public int RegistStateSkillEndEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.IStateSkillEnd call, GameSkill sk, bool listenAllSkill)
        {
            OnStateSkillEnd h = new OnStateSkillEnd(call, sk, listenAllSkill);
            int uuid = this.HandleUUIDCreate();

            this.mOnStateSkillEndLt.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistStateSkillEndEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnStateSkillEnd)
                {
                    removed = this.mOnStateSkillEndLt.Remove(hand as OnStateSkillEnd);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        public int RegistCalThreatValue(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.ICalThreadValue call, GameSkill gs, bool listenAllSkill)
        {
            OnCalThreatValue h = new OnCalThreatValue(call, gs, listenAllSkill);
            int uuid = this.HandleUUIDCreate();

            this.mOnCalThreatValueLt.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistCalThreatValue(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnCalThreatValue)
                {
                    removed = this.mOnCalThreatValueLt.Remove(hand as OnCalThreatValue);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// The listen-all flag is always passed as true here, but DispatchSkillBlockEvent filters
        /// on the handler's skill and its template ID, not on that flag.
        /// </summary>
        public int RegistSkillBlockEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.ISkillBlockEvent call, GameSkill gs)
        {
            OnSkillBlockEvnet h = new OnSkillBlockEvnet(call, gs, true);
            int uuid = this.HandleUUIDCreate();

            this.mOnSkillBlockList.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistSkillBlockEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnSkillBlockEvnet)
                {
                    removed = this.mOnSkillBlockList.Remove(hand as OnSkillBlockEvnet);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// No listen-all flag is taken; DispatchAddOtherHPEvent calls every handler in
        /// mAddOtherHPList.
        /// </summary>
        public int RegistAddOtherHPEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.IAddOtherHPEvent call, GameSkill gs)
        {
            OnAddOtherHPEvnet h = new OnAddOtherHPEvnet(call, gs);
            int uuid = this.HandleUUIDCreate();

            this.mAddOtherHPList.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistAddOtherHPEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnAddOtherHPEvnet)
                {
                    removed = this.mAddOtherHPList.Remove(hand as OnAddOtherHPEvnet);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Handlers here form a chain in DispatchShareMasterDmgEvent, each one receiving the share
        /// computed by the one before.
        /// </summary>
        public int RegistShareMasterDmgEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.IShareMasterDmgEvent call, GameSkill gs)
        {
            OnShareMasterDmgEvent h = new OnShareMasterDmgEvent(call, gs);
            int uuid = this.HandleUUIDCreate();

            this.mShareMasterDmgList.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }
        public bool UnRegistShareMasterDmgEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnShareMasterDmgEvent)
                {
                    removed = this.mShareMasterDmgList.Remove(hand as OnShareMasterDmgEvent);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Handlers go into mReduceMPList, which DispatchAddMPEvent walks.
        /// </summary>
        public int RegistReduceMPEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.IReduceOtherMpEvent call, GameSkill gs)
        {
            OnReduceOtherMpEvnet h = new OnReduceOtherMpEvnet(call, gs);
            int uuid = this.HandleUUIDCreate();

            this.mReduceMPList.Add(h);
            this.mHandleMap.Add(uuid, h);
            return uuid;
        }
        public bool UnRegistReduceOtherMpEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnReduceOtherMpEvnet)
                {
                    removed = this.mReduceMPList.Remove(hand as OnReduceOtherMpEvnet);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Filters on a card-ball source type instead of a GameSkill.
        /// </summary>
        public int RegistTryAddCardBallEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.ITryAddCardBallEvent call, XmdsCommonSkill.Plugin.CardSkill.CreateCardBallSource type, bool listenAll = false)
        {
            OnTryAddCardBallEvent h = new OnTryAddCardBallEvent(call, type, listenAll);
            int uuid = this.HandleUUIDCreate();

            this.mTryAddCardBallList.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }

        public bool UnRegistTryAddCardBallEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnTryAddCardBallEvent)
                {
                    removed = this.mTryAddCardBallList.Remove(hand as OnTryAddCardBallEvent);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Stores the card type with the handler alongside the skill and the listen-all flag.
        /// </summary>
        public int RegistTriggerCardSkillEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.ITriggerCardSkillEvent call, GameSkill info, CommonAI.Data.CardType cardType, bool listenAll = false)
        {
            OnTriggerCardSkillEvent h = new OnTriggerCardSkillEvent(call, info, cardType, listenAll);
            int uuid = this.HandleUUIDCreate();

            this.mTriggerCardSkillList.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }

        public bool UnRegistTriggerCardSkillEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnTriggerCardSkillEvent)
                {
                    removed = this.mTriggerCardSkillList.Remove(hand as OnTriggerCardSkillEvent);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Stores monsterType with the handler instead of a listen-all flag.
        /// </summary>
        public int RegistKillOtherEvent(XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.IOnKillOtherUnitEvent call, GameSkill info, int monsterType)
        {
            OnKillOtherUnitEvent h = new OnKillOtherUnitEvent(call, info, monsterType);
            int uuid = this.HandleUUIDCreate();

            this.mKillOtherList.Add(h);
            this.mHandleMap.Add(uuid, h);

            return uuid;
        }

        public bool UnRegistKillOtherEvent(int handleUUID)
        {
            bool removed = false;
            IHandle hand = null;
            if (this.mHandleMap.TryGetValue(handleUUID, out hand))
            {
                if (hand != null && hand is OnKillOtherUnitEvent)
                {
                    removed = this.mKillOtherList.Remove(hand as OnKillOtherUnitEvent);
                    this.mHandleMap.Remove(handleUUID);
                }
            }
            return removed;
        }

        /// <summary>
        /// Pre-increments the shared counter, so each handle differs from every earlier one as long
        /// as the counter does not wrap; if the counter starts at 0, the first handle is 1. Every
        /// Regist method takes its key from here, because mHandleMap.Add throws on a duplicate key.
        /// </summary>
        private int HandleUUIDCreate()
        {
            return ++this.mHandleUUID;
        }

        /// <summary>
        /// Runs when this unit hits target; the handlers change the outgoing damage in turn, last
        /// registered first. An inactive unit returns the damage unchanged.
        /// </summary>
        private float DispatchHitOtherEvent(float damage, XmdsVirtual target, AttackSource source, ref AtkResult result, CommonAI.Data.DamageType damageType)
        {
            if (this.mUnit.IsActive)
            {
                // Kept so the warning check can compare the damage before and after all handlers.
                float inital = damage;
                bool isOver = false;
                for (int i = this.mOnHitOtherLt.Count - 1; i >= 0; --i)
                {
                    OnHitHandler hand = this.mOnHitOtherLt[i];

                    // A handler bound to one skill only runs when the attack's skill template ID
                    // equals that skill's ID; handlers listening to all skills, without a skill,
                    // or facing an attack with no Attack object always run.
                    if (hand.ListenAllSkill == false && hand.m_skill != null && source.Attack != null)
                    {
                        // The as-cast expects the attack properties to be XmdsAttackProperties.
                        XmdsAttackProperties sourceAttackProp = source.Attack.Properties as XmdsAttackProperties;
                        if (sourceAttackProp.SkillTemplateID != hand.m_skill.SkillID)
                        {
                            // A zero marks the handler as skipped on this hit, so the breakdown
                            // log below passes over it.
                            hand.startDmgData = 0;
                            continue;
                        }
                    }
                    // The hit unit goes second and the attacker third, the same order
                    // DispatchHitDamageEvent uses. A handler that sets isOver stops the remaining
                    // handlers.
                    damage = hand.m_hit(damage, target, this, source, ref result, damageType, hand.m_skill, ref isOver);
                    // Records the damage after this handler, truncated to an int (149.7 becomes
                    // 149), for the breakdown log.
                    hand.startDmgData = (int)damage;
                    if (isOver)
                    {
                        break;
                    }
                }

                // 伤害细则
                if (XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.CheckAndPrintDmgWarn("HitOther-", this, target, inital, damage, source))
                {
                    // Replays the chain to log each handler that changed the damage. Example:
                    // damage enters at 100; the newest handler records 150, the next is skipped
                    // with 0, the next records 300. The log shows 100 -> 150 at rate 1.5, then 150
                    // -> 300 at rate 2. A handler that left the damage unchanged matches the
                    // running figure and is not logged.
                    int startData = (int)inital;
                    for (int i = this.mOnHitOtherLt.Count - 1; i >= 0; --i)
                    {
                        if(this.mOnHitOtherLt[i].startDmgData > 0 && startData != this.mOnHitOtherLt[i].startDmgData)
                        {
                            float rate = this.mOnHitOtherLt[i].startDmgData * 1f / startData;
                            log.Warn("伤害细则：" + this.mOnHitOtherLt[i].m_hit.Target + ", " + startData + " -> " + this.mOnHitOtherLt[i].startDmgData + ", 倍率：" + rate);
                            startData = this.mOnHitOtherLt[i].startDmgData;
                        }
                    }
                }

            }
            return damage;
        }

        private float DispatchHitDamageEvent(float damage, XmdsVirtual attacker, AttackSource source, ref AtkResult result, CommonAI.Data.DamageType damageType)
        {
            // Runs on the unit taking damage, with attacker as the source; it returns at once when
            // inactive or when no handler is registered.
            if (this.mUnit.IsActive && this.mOnHitDamageLt.Count > 0)
            {
                float inital = damage;
                bool isOver = false;
                for (int i = this.mOnHitDamageLt.Count - 1; i >= 0; --i)
                {
                    // Guards against the list shrinking while handlers run. If callbacks remove
                    // enough handlers that i points past the end, the index, list size, source
                    // buff and spell IDs and the unit UUID are logged, and the walk stops with the
                    // damage reached so far.
                    if(i < 0 || i >= this.mOnHitDamageLt.Count)
                    {
                        int buffID = source.FromBuff == null ? 0 : source.FromBuff.ID;
                        int spellID = source.FromSpell == null ? 0 : source.FromSpell.ID;
                        log.Warn("DispatchHitDamageEvent监听改变: " + i + ", " + this.mOnHitDamageLt.Count + ", BuffID: " + buffID + ", spellID: " + spellID + ", " + this.mUnit.PlayerUUID);
                        break;
                    }
                    OnHitHandler hand = this.mOnHitDamageLt[i];

                    if (hand.ListenAllSkill == false && hand.m_skill != null && source.Attack != null)
                    {
                        XmdsAttackProperties sourceAttackProp = source.Attack.Properties as XmdsAttackProperties;
                        if (sourceAttackProp.SkillTemplateID != hand.m_skill.SkillID)
                        {
                            continue;
                        }
                    }
                    
                    // This unit is the one hit, so it is passed second and the attacker third.
                    damage = hand.m_hit(damage, this, attacker, source, ref result, damageType, hand.m_skill, ref isOver);
                    // The check runs after every handler, always against the damage this dispatch
                    // started with.
                    XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.CheckAndPrintDmgWarn("HitDamage", attacker, this, inital, damage, source);

                    if (isOver)
                    {
                        break;
                    }
                }
            }
            // The damage goes through CUtils.CastInt before it is returned as a float, even when
            // no handler ran.
            return CUtils.CastInt(damage);
        }

        /// <summary>
        /// The launcher's active state gates the walk, not this unit's. Handlers run in
        /// registration order, and none of them can stop the others.
        /// </summary>
        private int DispatchLaunchsSkillOverEvent(XmdsVirtual launcher, InstanceUnit.SkillState state)
        {
            if (launcher.mUnit.IsActive)
            {
                for (int i = 0; i < this.mOnLaunchSkillOverLt.Count; ++i)
                {
                    OnLaunchSkillOverHandler hand = this.mOnLaunchSkillOverLt[i];

                    // A handler runs for every skill when it listens to all or has no skill;
                    // otherwise its skill ID must equal the finished skill state's ID.
                    if (hand.mListenAll || hand.m_skill == null)
                    {
                        hand.m_hand(hand.m_skill, launcher, state);
                    }
                    else
                    {
                        if (hand.m_skill.SkillID == state.ID)
                        {
                            hand.m_hand(hand.m_skill, launcher, state);
                        }
                    }
                }
            }
            // Always returns 0; callers get nothing from the handlers.
            return 0;
        }

        private int DispatchCalDamageEvent(XmdsVirtual hitter, AttackSource source, ref AtkResult result)
        {
            // Reads source.Attack with no null check, so callers must pass an attack whose
            // properties are XmdsAttackProperties.
            XmdsAttackProperties sourceAttackProp = source.Attack.Properties as XmdsAttackProperties;

            // An inactive unit still gets damage from the default skill script; any other template
            // ID on an inactive unit gives 0 without calling handlers.
            if (!this.mUnit.IsActive && sourceAttackProp.SkillTemplateID != XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.XmdsBattleSkill.DefaultSkillScriptID)
            {
                return 0;
            }

            int damage = 0;
            if (sourceAttackProp.SkillTemplateID == XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.XmdsBattleSkill.DefaultSkillScriptID)
            {
                // The default script uses the static shared mDefDamgageHandler, so this unit's
                // mOnCalDamageLt is not consulted for it.
                XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.XmdsBattleSkill.mDefDamgageHandler.m_cal(this, hitter, source, XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills.XmdsBattleSkill.mDefDamgageHandler.m_skill, ref result, ref damage);
            }
            else if (sourceAttackProp.SkillTemplateID > 0)
            {
                bool isCal = false;
                // Walks newest first. A handler matches when either its damage ID or its skill's
                // ID equals the template ID. Each match writes into the same damage by ref, so
                // later matches see earlier results, until one returns true.
                for (int i = mOnCalDamageLt.Count - 1; i >= 0; --i)
                {
                    OnCalDmageHandler calDamage = mOnCalDamageLt[i];

                    // Expects every handler in this list to carry a skill, since m_skill.SkillID
                    // is read whenever skillDamageID does not match.
                    if (calDamage.skillDamageID == sourceAttackProp.SkillTemplateID ||
                        calDamage.m_skill.SkillID == sourceAttackProp.SkillTemplateID)
                    {
                        isCal = true;
                        bool over = calDamage.m_cal(this, hitter, source, calDamage.m_skill, ref result, ref damage);

                        if (over)
                        {
                            break;
                        }
                    }
                }

                // No handler matched, so damage stays 0. The log records the scene, the unit, its
                // HP, its active state and, from GetDamageListens, the damage IDs this unit does
                // listen for.
                if (!isCal)
                {
                    log.Error("配置监听事件异常--场景：" + this.mUnit.Parent.GetSceneID() + ", 唯一ID" + this.mUnit.PlayerUUID + ", 伤害ID：" + sourceAttackProp.SkillTemplateID
                        + ", 异常信息：" + CommonAI.ZoneServer.CYVATROModule.CYVATROModule.GetAttackSourceDes(source) + ", 单位ID:" + this.mUnit.Info.ID + ", 技能监听：" + this.mOnCalDamageLt.Count + ", 血量：" + mUnit.CurrentHP
                        + ", 状态：" + this.mUnit.IsActive + ", " + GetDamageListens());
                }
            }
            else if(sourceAttackProp.SkillTemplateID == 0)
            {
                // Template ID 0 is logged and gives 0 damage. Negative IDs other than the default
                // script fall through every branch and return 0 without a log.
                log.Error("配置监听事件为0, 场景：" + this.mUnit.Parent.GetSceneID() + ", 唯一ID" + this.mUnit.PlayerUUID + ", 伤害ID: " + sourceAttackProp.SkillTemplateID + ", " + CommonAI.ZoneServer.CYVATROModule.CYVATROModule.GetAttackSourceDes(source));
            }
            return damage;
        }

        private string GetDamageListens()
        {
            // Joins the listened damage IDs newest first, each followed by '#'. IDs 10 then 20
            // registered give "20#10#", and an empty list gives "".
            string des = "";
            for (int i = mOnCalDamageLt.Count - 1; i >= 0; --i)
            {
                des = des + mOnCalDamageLt[i].skillDamageID + "#";
            }
            return des;
        }

        /// <summary>
        /// Calls every handler registered for this event type, newest first, with no early stop and
        /// no active check; the return value is always true.
        /// </summary>
        private bool DispatchBuffEvent(InstanceUnit.BuffState buff, BuffEventType type, string result)
        {
            for (int i = mOnBuffEventLt.Count - 1; i >= 0; --i)
            {
                OnBuffEventHandler tb = mOnBuffEventLt[i];

                if (tb.m_type == type)
                {
                    tb.m_tg(this, buff, result, tb.m_skill);
                }
            }
            return true;
        }

        private XmdsVirtual DispatchGetAtkUnitEvent(XmdsVirtual unit)
        {
            // Each handler gets the original unit, not the previous handler's pick, and overwrites
            // target. The handler at index 0, the earliest registered, runs last and decides the
            // result. An inactive unit or an empty list returns the unit unchanged.
            XmdsVirtual target = unit;
            if (this.mUnit.IsActive)
            {
                for (int i = this.mOnGetAtkTargetLt.Count - 1; i >= 0; --i)
                {
                    OnGetAtkTargetHandler hand = this.mOnGetAtkTargetLt[i];
                    target = hand.m_hand(unit, hand.m_skill);
                }
            }
            return target;
        }

        public void forceRemoveAtkTarget()
        {
            // Empties the list but leaves mHandleMap untouched. A later UnRegistGetAtkTarget for
            // one of those handles drops the map entry but returns false, because the list no
            // longer holds the handler.
            this.mOnGetAtkTargetLt.Clear();
        }

        public void DispatchSkillDamageEvent(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source)
        {
            // Every handler runs newest first, with no skill filter and no active check. Each
            // receives this method's own source parameter by ref, so a replacement made by one
            // handler is what later handlers see; the caller's variable is not passed by ref.
            for (int i = this.mOnGetSkillDamageInfoLt.Count - 1; i >= 0; --i)
            {
                OnGetSkillDamageInfo infoHand = this.mOnGetSkillDamageInfoLt[i];
                infoHand.m_hand(attacker, hitter, ref source, infoHand.m_skill);
            }
        }

        private void DispatchStateSkillEndEvent(XmdsVirtual owner, InstanceUnit.StateSkill state)
        {
            // Registration order and the same filter as DispatchLaunchsSkillOverEvent, matched
            // against the ended state skill's SkillData.ID.
            for (int i = 0; i < this.mOnStateSkillEndLt.Count; ++i)
            {
                OnStateSkillEnd hand = this.mOnStateSkillEndLt[i];

                if (hand.mListenAll || hand.m_skill == null)
                {
                    hand.m_hand(owner, state, hand.m_skill);
                }
                else
                {
                    if (hand.m_skill.SkillID == state.SkillData.ID)
                    {
                        hand.m_hand(owner, state, hand.m_skill);
                    }
                }

            }
        }

        private void DispatchTryLaunchSkillEvent(ref InstanceUnit.SkillState skill, ref bool result, ref InstanceUnit.LaunchSkillParam param)
        {
            // Starts as allowed, so a skill with no matching handler may launch. skill and param
            // go by ref, so a handler can change what later handlers and the caller see. The first
            // handler returning false stops the walk and sets result to false.
            bool allowed = true;
            for (int i = 0; i < this.mOnTryLaunchSkillLt.Count; ++i)
            {
                OnTryLaucnSkill lk = this.mOnTryLaunchSkillLt[i];

                if (lk.mListenAll || lk.m_skill == null || lk.m_skill.SkillID == skill.ID)
                {
                    allowed = lk.m_hand(lk.m_skill, ref skill, this, ref param);
                    if (allowed == false)
                    {
                        break;
                    }
                }

            }

            result = allowed;
        }

        /// <summary>
        /// Uses the same filter as DispatchTryLaunchSkillEvent, with the outcome reversed: the
        /// first matching handler that returns true ends the walk and the method returns true;
        /// false means no handler returned true.
        /// </summary>
        public bool DispatchTriggerPetSkillEvent(ref InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param)
        {
            for (int i = 0; i < this.mOnTriggerPetSkillLt.Count; ++i)
            {
                OnTriggerPetSkill lk = this.mOnTriggerPetSkillLt[i];

                if(lk.mListenAll || lk.m_skill == null || lk.m_skill.SkillID == skill.ID)
                {
                    if (lk.m_hand(lk.m_skill, ref skill, this, ref param))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Newest first, with no skill filter. The template goes by ref, so a handler can swap the
        /// buff for later handlers and the caller. The first false vetoes the buff, and an empty
        /// list allows it.
        /// </summary>
        private void DispatchTryAddBuffEvent(ref BuffTemplate template, XmdsVirtual hitter, ref bool result)
        {
            bool allowed = true;
            for (int i = this.mOnTryAddBuffLt.Count - 1; i >= 0; --i)
            {
                OnTryAddBuff ha = this.mOnTryAddBuffLt[i];
                allowed = ha.m_hand(ref template, this, hitter, ha.m_skill);
                if (allowed == false)
                {
                    break;
                }
            }
            result = allowed;
        }

        private void DispatchRemoveBuffEvent(BuffTemplate template, XmdsVirtual player, BuffRemoveType type)
        {
            // A handler runs when it listens to all buffs or its buff ID equals the template's ID,
            // and a handler returning true stops the rest. Handlers get the template by ref, but
            // it is this method's own copy of the reference, so a swap does not reach the caller.
            for (int i = this.mOnRemoveBuffLt.Count - 1; i >= 0; --i)
            {
                OnRemoveBuff ha = this.mOnRemoveBuffLt[i];

                if (ha.mListenAll || ha.buffID == template.ID)
                {
                    if (ha.m_hand(ref template, this, type))
                    {
                        break;
                    }
                }
            }
        }

        public void DispatchSkillBlockEvent(InstanceUnit.StateSkill skill, InstanceUnit.State newState)
        {
            // A handler with no skill sees every block; otherwise the blocked state skill's
            // template ID must equal its skill ID. The first handler returning true stops the
            // walk.
            for (int i = this.mOnSkillBlockList.Count - 1; i >= 0; --i)
            {
                OnSkillBlockEvnet ob = this.mOnSkillBlockList[i];
                if (ob.m_skill == null || skill.SkillData.TemplateID == ob.m_skill.SkillID)
                {
                    if (ob.m_hand(this, skill, newState))
                    {
                        break;
                    }
                }
            }
        }

        public int DispatchAddOtherHPEvent(int hp, InstanceUnit hitter, AttackSource source)
        {
            // result starts as hp, so an empty list returns hp unchanged. Each handler gets the
            // original hp, not the previous result, and overwrites result through out, so the last
            // handler called sets it. Positive hp passes hitter before this unit; zero or negative
            // swaps them. For example, 50 gives (50, hitter, self) and -50 gives (-50, self,
            // hitter).
            int result = hp;
            for (int i = this.mAddOtherHPList.Count - 1; i >= 0; --i)
            {
                OnAddOtherHPEvnet oh = this.mAddOtherHPList[i];

                if (hp > 0)
                {
                    if (oh.m_hand(hp, hitter, this.mUnit, source, out result))
                    {
                        break;
                    }
                }
                else
                {
                    if (oh.m_hand(hp, this.mUnit, hitter, source, out result))
                    {
                        break;
                    }
                }
            }
            return result;
        }

        public int DispatchShareMasterDmgEvent(int shareDmg, InstanceUnit sender)
        {
            // Chained newest first: each handler gets the previous handler's share, and an empty
            // list returns the input. Setting isOver stops the rest.
            bool isOver = false;
            for (int i = this.mShareMasterDmgList.Count - 1; i >= 0; --i)
            {
                OnShareMasterDmgEvent hand = this.mShareMasterDmgList[i];
                shareDmg = hand.m_hand(shareDmg, sender, this.mUnit, hand.m_skill, ref isOver);
                if (isOver)
                {
                    break;
                }
            }
            return shareDmg;
        }

        public void DispatchAddMPEvent(int mp, InstanceUnit hitter, out int finalMP, AttackSource source)
        {
            // finalMP starts as mp for an empty list. Each handler is given the original mp and
            // writes finalMP through out, so the last handler called decides it. The first handler
            // returning true stops the walk.
            finalMP = mp;
            for (int i = this.mReduceMPList.Count - 1; i >= 0; --i)
            {
                OnReduceOtherMpEvnet ha = this.mReduceMPList[i];
                if (ha.m_hand(mp, this.mUnit, hitter, out finalMP, source))
                {
                    break;
                }
            }
        }
    }
}
