/*
 * Routes events that skills register on a unit to their listeners, and removes those listeners
 * again by skill ID or by handle UUID through mHandleMap. It also applies skill and property
 * change messages, runs the pick-to-revive flow and mount summoning and dismounting, and builds
 * the unit's skill list at init. Most dispatchers walk their listener list from the end, so an
 * entry removed at or after the current index during a handler does not cause a skip. The
 * veto-style dispatchers return false at the first handler that refuses. Spells, buffs and skills
 * pass through override maps and listener gates before launch, and CreateCardModule must run
 * before InitCardModule uses mCardModule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonLang;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin.Base;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;
using XmdsCommonServer.XLS.Data;
using lg = CommonLang.Log;
using zone = CommonAI.Zone;

namespace XmdsCommonServer.Plugin
{
    public partial class XmdsVirtual : VirtualUnitBase, IVirtualUnit
    {
        /// <summary>
        /// 卡牌系统分发卡圈事件
        /// </summary>
        /// <returns>true: 继续， false： 不添加卡圈</returns>
        public bool DispatchTryGetCardBallEvent(XmdsVirtual player, XmdsCommonSkill.Plugin.CardSkill.CreateCardBallSource type, CardType cardType)
        {
            // A listener matches when it listens to every source or its mType equals the given
            // source. The first matching handler that returns false stops the walk, so listeners
            // at lower indexes are not called. An empty list or no veto returns true. Handlers
            // receive this unit, not the player argument.
            for (var i = mTryAddCardBallList.Count - 1; i >= 0; i--)
            {
                var item = mTryAddCardBallList[i];
                if (item.mListenAll || item.mType == type)
                {
                    if (!item.m_hand(this, type, cardType))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool DispatchTriggerCardSkillEvent(XmdsVirtual player, XmdsVirtual hitter, CardType cardType, int sameNums)
        {
            // This uses the same veto pattern as the card ball dispatch, matching on mListenAll or
            // mPointCardType. The hitter, the listener's own skill and sameNums are passed
            // straight through to the handler.
            for (var i = mTriggerCardSkillList.Count - 1; i >= 0; i--)
            {
                var item = mTriggerCardSkillList[i];
                if (item.mListenAll || item.mPointCardType == cardType)
                {
                    if (!item.m_hand(this, hitter, item.m_skill, cardType, sameNums))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 作为攻击者杀死 死亡者时的分发
        /// </summary>
        /// <param name="attacker">攻击者</param>
        /// <param name="deader">死亡者</param>
        /// <returns></returns>
        public bool DispatchKillOtherEvent(IVirtualUnit attacker, IVirtualUnit deader)
        {
            for (int i = mKillOtherList.Count - 1; i >= 0; i--)
            {
                var item = mKillOtherList[i];
                // An entry is skipped when the dead unit's GetMaType() is below the entry's
                // maType. For example, maType 2 skips a deader reporting 1 but handles one
                // reporting 2 or 3.
                if(deader.GetMaType() < item.maType) continue; //MA类型不对，不处理
                
                // The units are passed with "as", so a unit that is not an XmdsVirtual reaches the
                // handler as null. A false return stops the walk and returns false.
                if (!item.m_hand(attacker as XmdsVirtual, deader as XmdsVirtual, item.m_skill))
                {
                    return false;
                }
            }
            return true;
        }

        public void SetSkillActive(int skillTemplateID, bool active, bool pause_on_deactive = false)
        {
            // This does nothing if the helper or its active list is null. Every active skill
            // carrying the template ID is changed, so duplicate entries all get the same flag.
            if (mSkillHelper != null && mSkillHelper.mActiveSkills != null)
            {
                for (int i = 0; i < mSkillHelper.mActiveSkills.Count; i++)
                {
                    var skill = mSkillHelper.mActiveSkills[i];
                    if (skill != null && skill.SkillID == skillTemplateID)
                    {
                        skill.IsActive = active;
                    }
                }
            }
        }
        private void DispatchTrySendSpellEvent(LaunchSpell launch, ref SpellTemplate spt, out CYVATROCreateSpellData createData, ref float startX, ref float startY)
        {
            // createData stays null unless at least one listener matches, so callers can test for
            // null to see whether any listener applied. Each matching handler can swap spt, fill
            // createData and move the start point by ref, and each one sees the changes made by
            // the handlers before it.
            createData = null;
            for (int i = mOnTrySendSpellLt.Count - 1; i >= 0; i--)
            {
                var item = mOnTrySendSpellLt[i];
                bool isOk = item.mListenAll;
                if (!isOk)
                {
                    // A positive mListenSpellId is compared with the launched SpellID. Otherwise
                    // the listener's skill ID is compared with the spell template ID. For example,
                    // mListenSpellId 0 with SkillID 500 matches template 500 whatever the launch's
                    // SpellID is.
                    isOk = item.mListenSpellId > 0? (item.mListenSpellId == launch.SpellID): (item.m_skill.SkillID == spt.TemplateID);
                }
                if (isOk)
                {
                    if (createData == null)
                    {
                        createData = new CYVATROCreateSpellData();
                    }
                    item.m_hand(item.m_skill, this, launch, ref spt, ref createData, ref startX, ref startY);
                }
            }
        }
        /// <summary>
        /// 发送子弹协议给客户端
        /// </summary>
        /// <param name="launch"></param>
        /// <param name="spt"></param>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        public void DispatchSendSpellOverEvent(LaunchSpell launch, SpellTemplate spt, float startX, float startY)
        {
            // This is a notify-only pass: every matching listener runs, none can stop the others,
            // and nothing is returned. A listener matches on mListenAll or when mListSpellId
            // equals the template ID.
            for (var i = mSendSpellOverLt.Count - 1; i >= 0; i--)
            {
                var item = mSendSpellOverLt[i];
                if (item.mListenAll || item.mListSpellId == spt.TemplateID)
                {
                    item.m_hand(launch, this, spt, item.m_skill, startX, startY);
                }
            }
        }

        private void DispatchCalThreatValueEvent(XmdsVirtual hitter, AttackSource source, ref AtkResult result)
        {
            // Unlike the other dispatchers, this one walks forward and never stops early. Each
            // handler adjusts the same result by ref, so the adjustments accumulate in list order.
            for(var i = 0; i < mOnCalThreatValueLt.Count; i++)
            {
                var item = mOnCalThreatValueLt[i];

                // A listener without a skill matches every attack. The cast of
                // source.Attack.Properties to XmdsAttackProperties is evaluated only when neither
                // earlier condition holds, because || short-circuits.
                if(item.mListenAll || item.m_skill == null || ((XmdsAttackProperties)source.Attack.Properties).SkillTemplateID == item.m_skill.SkillID)
                {
                    item.m_hand(this, hitter, source, item.m_skill, ref result);
                }
            }
        }

        public void ClearRegistEvent()
        {
            // The UUID map and every listener list are emptied together, so afterwards no list
            // holds a handler that the map does not know about.
            mHandleMap.Clear();
            mOnHitOtherLt.Clear();
            mOnHitDamageLt.Clear();
            mOnBuffEventLt.Clear();
            mOnCalDamageLt.Clear();
            mOnLaunchSkillOverLt.Clear();
            mOnGetAtkTargetLt.Clear();
            mOnGetSkillDamageInfoLt.Clear();
            mOnStateSkillEndLt.Clear();
            mOnTryAddBuffLt.Clear();
            mOnTrySendSpellLt.Clear();
            mSendSpellOverLt.Clear();
            mOnTryLaunchSkillLt.Clear();
            mOnTriggerPetSkillLt.Clear();
            mOnCalThreatValueLt.Clear();
            mOnSkillBlockList.Clear();
            mAddOtherHPList.Clear();
            mOnRemoveBuffLt.Clear();
            mTryAddCardBallList.Clear();
            mReduceMPList.Clear();
            mTriggerCardSkillList.Clear();
            mShareMasterDmgList.Clear();
            mKillOtherList.Clear();
            mHandleUUID = 0;
        }
        /// <summary>
        /// 根据技能ID 统一解绑技能的监听事件
        /// </summary>
        /// <param name="skillID"></param>
        public void RemoveEventBySkillID(int skillID)
        {
            try
            {
                // Matching UUIDs are gathered into a pooled list first, so the enumeration of
                // mHandleMap has finished before any unregister call runs. The using block gives
                // the list back to the pool.
                using (ListObjectPool<int>.AutoReleaseList list = ListObjectPool<int>.AllocAutoRelease())
                {
                    foreach (var kv in mHandleMap)
                    {
                        // Map entries with a null handle or a null skill are skipped rather than
                        // matched.
                        if (kv.Value != null && kv.Value.m_skill != null && skillID == kv.Value.m_skill.SkillID)
                        {
                            list.Add(kv.Key);
                        }
                    }
                    for (int i = 0; i < list.Count; i++)
                    {
                        RemoveEventByUUID(list[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace);
            }
        }
        /// <summary>
        /// 万能解绑
        /// </summary>
        /// <param name="uuid"></param>
        private void RemoveEventByUUID(int uuid)
        {
            IHandle iHandle = null;
            // An unknown UUID does nothing. Otherwise the handle's runtime type selects the single
            // unregister method that owns it.
            if (mHandleMap.TryGetValue(uuid, out iHandle))
            {
                var isSucc = false;
                if (iHandle is OnHitHandler)
                {
                    // An OnHitHandler can live in either hit list. Both unregister calls are made
                    // as separate statements, so the second runs even when the first succeeds, and
                    // success means either one removed it.
                    var isHitOtherSucc = UnRegistOnHitOther(uuid);
                    var isHitDmgSucc = UnRegistOnHitDamage(uuid);
                    isSucc = isHitOtherSucc || isHitDmgSucc;
                }
                else if (iHandle is OnBuffEventHandler)
                {
                    isSucc = UnRegistBuffEvent(uuid);
                }
                else if (iHandle is OnCalDmageHandler)
                {
                    isSucc = UnRegistCalDamage(uuid);
                }
                else if (iHandle is OnLaunchSkillOverHandler)
                {
                    isSucc = UnRegistLaunchSkillOver(uuid);
                }
                else if (iHandle is OnGetAtkTargetHandler)
                {
                    isSucc = UnRegistGetAtkTarget(uuid);
                }
                else if (iHandle is OnGetSkillDamageInfo)
                {
                    isSucc = UnRegistGetSkillDamageInfo(uuid);
                }
                else if (iHandle is OnStateSkillEnd)
                {
                    isSucc = UnRegistStateSkillEndEvent(uuid);
                }
                else if (iHandle is OnTryAddBuff)
                {
                    isSucc = UnRegistTryAddBuffEvent(uuid);
                }
                else if (iHandle is OnRemoveBuff)
                {
                    isSucc = UnRegistRemoveBuffEvent(uuid);
                }
                else if (iHandle is OnSendSpellOverEvent)
                {
                    isSucc = UnRegistSendSpellOverEvent(uuid);
                }
                else if (iHandle is OnTrySendSpell)
                {
                    isSucc = UnRegistTrySendSpellEvent(uuid);
                }
                else if (iHandle is OnTryLaucnSkill)
                {
                    isSucc = UnRegistTryLaunchSkillEvent(uuid);
                }
                else if (iHandle is OnTriggerPetSkill)
                {
                    isSucc = UnRegistTriggerPetSkillEvent(uuid);
                }
                else if (iHandle is OnCalThreatValue)
                {
                    isSucc = UnRegistCalThreatValue(uuid);
                }
                else if (iHandle is OnSkillBlockEvnet)
                {
                    isSucc = UnRegistSkillBlockEvent(uuid);
                }
                else if (iHandle is OnAddOtherHPEvnet)
                {
                    isSucc = UnRegistAddOtherHPEvent(uuid);
                }
                else if (iHandle is OnReduceOtherMpEvnet)
                {
                    isSucc = UnRegistReduceOtherMpEvent(uuid);
                }
                else if (iHandle is OnTryAddCardBallEvent)
                {
                    isSucc = UnRegistTryAddCardBallEvent(uuid);
                }
                else if (iHandle is OnTriggerCardSkillEvent)
                {
                    isSucc = UnRegistTriggerCardSkillEvent(uuid);
                }
                else if (iHandle is OnShareMasterDmgEvent)
                {
                    isSucc = UnRegistShareMasterDmgEvent(uuid);
                }
                else if (iHandle is OnKillOtherUnitEvent)
                {
                    isSucc = UnRegistKillOtherEvent(uuid);
                }
                else
                {
                    // An unrecognised handle type is only logged, and nothing in this method
                    // unregisters it.
                    log.Error("RemoveEventByUUID not process type: " + iHandle);
                }
            }
        }

        public virtual void ReceiveMsgR2B(object status) { }
        protected virtual void OnPlayerSkillsChanged(PlayerSkillChangeEventR2B evt)
        {
            FormatLog("OnPlayerPropertiesChanged");
            // A null event is only logged. Replace, Add and Remove forward the list to the current
            // helper, Reset rebuilds the helper, and any other OperateID is ignored.
            if (evt != null)
            {
                switch (evt.OperateID)
                {
                    case PlayerSkillChangeEventR2B.SkillOperate.Replace:
                        mSkillHelper.ReplaceSkill(evt.SkillList);
                        break;
                    case PlayerSkillChangeEventR2B.SkillOperate.Add:
                        mSkillHelper.AddSkill(evt.SkillList);
                        break;
                    case PlayerSkillChangeEventR2B.SkillOperate.Remove:
                        mSkillHelper.RemoveSkill(evt.SkillList);
                        break;
                    case PlayerSkillChangeEventR2B.SkillOperate.Reset:
                        ResetSkill(evt.SkillList);
                        break;
                }
            }
            else
            {
                FormatLog("OnPlayerSkillsChanged Error :XmdsUnitSkillInfoEventB2C.Props is null");
            }
        }
        public void ResetSkill(List<GameSkill> SkillList)
        {
            // The old skills are destroyed before the new helper exists. The fresh helper then
            // builds every skill from the list with this unit as owner.
            DestorySkill();
            mSkillHelper = new XmdsSkillHelper();
            mSkillHelper.ResetSkill(SkillList, this);
        }

        public bool AddHP(PropertyChangeEventR2B.ValueType type, float v, bool show)
        {
            switch (type)
            {
                case PropertyChangeEventR2B.ValueType.Percent:
                    // The HP is computed as MaxHP * v / PERER and truncated toward zero by the int
                    // cast. For example, MaxHP 20000 with v equal to half of PERER adds 10000 HP.
                    // An unmatched type adds nothing, yet the method still returns true.
                    int hp = (int)(MirrorProp.MaxHP * (v / XmdsDamageCalculator.PERER));
                    AddHP(hp, mUnit, show,DamageSource.Invalid);
                    break;
                case PropertyChangeEventR2B.ValueType.Value:
                    AddHP((int)v, mUnit, show, DamageSource.Invalid);
                    break;
            }
            return true;
        }
        protected void OnPlayerPropertiesChanged(XmdsUnitPropEventB2C evt)
        {
            if (evt != null && evt.Props != null)
            {
                FormatLog("OnPlayerPropertiesChanged");
                // The new props are stored first, because the steps after it read from them: base
                // data is re-derived, the unit is refreshed from MirrorProp, card skill weights
                // are reloaded, and battle fields are synced with every bit of ulong.MaxValue set.
                mProp.ServerData.Prop = evt.Props;
                InitBaseData(mProp.ServerData.Prop);
                UnitPropRefresh(MirrorProp);
                mCardModule.ReloadCardSkillWeight();
                SyncBattlePropsFields(ulong.MaxValue);
            }
            else
            {
                FormatLog("OnPlayerPropertiesChanged Error :OnPlayerPropertiesChanged.Props is null");
            }
        }
        protected void mUnit_OnPickUnit(InstanceUnit picker, InstanceUnit pickable, int time)
        {
            // A pick starts only for a dead player of this unit's force.
            if (pickable is InstancePlayer && pickable.Force == mUnit.Force && pickable.IsDead())
            {
                XmdsUnitProperties prop = (XmdsUnitProperties)pickable.Info.Properties;
                XmdsVirtual virt = (XmdsVirtual)picker.Virtual;
                InstanceUnit.StatePickObject pick = mUnit.startPickProgressObject(pickable, time, (s, p) =>
                {
                    // IsDead is checked again when the pick completes, so a target that revived
                    // during the progress gets no rebirth dialogue.
                    if (pickable.IsDead())
                    {
                        SendSaveMessage(picker, pickable);
                    }
                });
                if (pick != null)
                {
                    // While the pick runs, OnCheckPickable decides if the target is still valid.
                    // It returns true only while the target is still dead.
                    pick.SetCheckTargetAcvite(OnCheckPickable);
                }
            }
        }
        private bool OnCheckPickable(InstanceUnit unit, InstanceZoneObject pickable, ref string reason)
        {
            bool res = false;
            // This rejects anything that is not a unit, and any unit that is alive.
            if (pickable is InstanceUnit)
            {
                InstanceUnit pickTarget = (InstanceUnit)pickable;
                if (pickTarget.IsDead())
                {
                    res = true;
                }
            }
            return res;
        }
        private void SendSaveMessage(InstanceUnit saver, InstanceUnit pickable)
        {
            ShowRebirthDialogueB2R evt = new ShowRebirthDialogueB2R();
            // The "as" cast relies on the caller having already checked that pickable is an
            // InstancePlayer. The dead player's UUID fills both playerId and DeadUnitUUID.
            evt.playerId = (pickable as InstancePlayer).PlayerUUID;
            evt.DeadUnitUUID = evt.playerId;
            evt.SaverName = saver.Name;
            // The saver's Virtual is cast with "as" and dereferenced, so the saver must be an
            // XmdsVirtual.
            evt.SaverUUID = (saver.Virtual as XmdsVirtual).GetPlayerUUID();
            SendSaveMessage(evt);
        }
        public void SendSaveMessage(ShowRebirthDialogueB2R evt)
        {
            // A null event is dropped without being queued.
            if (evt != null)
            {
                mUnit.queueEvent(evt, false);
            }
        }

        public void StartSummonMount(int timeMS, bool isSummonMount, string status)
        {
            // A dismount request takes effect at once, whatever timeMS is.
            if (!isSummonMount)
            {
                TakeOffMount();
                return;
            }

            // A zero time mounts immediately. Any other time runs a self progress of timeMS with
            // the given status and mounts when it finishes, so StartSummonMount(3000, true, s)
            // mounts after 3000 ms.
            if (timeMS == 0)
            {
                SyncMountStatus(isSummonMount);
            }
            else
            {
                mUnit.startPickProgressSelf(timeMS, (s, p) => {
                    SyncMountStatus(isSummonMount);
                }, status);
            }
        }
        private void SendSummonMountNotify(bool isSummonMount)
        {
            // Only players send the notice. The cast to XmdsInstancePlayer assumes that every
            // InstancePlayer reaching this point is one.
            if (mUnit is InstancePlayer)
            {
                SummonMountEventB2R evt = new SummonMountEventB2R();
                evt.playerId = (mUnit as InstancePlayer).PlayerUUID;
                evt.IsSummonMount = isSummonMount;
                mUnit.queueEvent(evt, false);
                XmdsTeamVirtual team = (mUnit as XmdsInstancePlayer).TeamVirtual;
                // Teammates are told to ride only when this unit mounts and is its team's leader.
                if (team != null && isSummonMount && team.TeamLeader == mUnit)
                {
                    team.notifyTeamerRide();
                }
            }
        }
        private void SyncMountStatus(bool isSummonMount)
        {
            // IsMounted is set before the notice goes out.
            IsMounted = isSummonMount;
            SendSummonMountNotify(isSummonMount);
        }
        #region 坐骑，如果受到控制类Buff，或受到攻击 或 释放技能时， 强制下坐骑
        private void MountOnHitCheck(XmdsVirtual attacker)
        {
            // Each mount check here returns at once when not mounted. This one tells the client
            // "underAttack" before dismounting.
            if (!IsMounted) return;
            SendMsgToClient("underAttack");
            TakeOffMount();
        }
        private void MountOnLaunchSkillCheck()
        {
            if (!IsMounted) return;
            TakeOffMount();
        }

        private void MountOnBuffBegin(BuffTemplate buff)
        {
            if(!IsMounted) return;
            // Only buffs that XmdsInstanceUtils classes as control buffs force a dismount.
            if (XmdsInstanceUtils.IsControlBuff(buff))
            {
                TakeOffMount();
            }
        }
        private void MountOnHit(AttackSource source)
        {
            if (!IsMounted) return;
            // Only an attack that actually produced damage forces a dismount.
            if (source.OutIsDamage)
            {
                TakeOffMount();
            }
        }
        #endregion

        public XmdsSkillHelper SkillHelper
        {
            get
            {
                return mSkillHelper;
            }
        }
        public IJSCardSkillModule CardModule
        {
            get
            {
                return mCardModule;
            }
        }
        private void ReGetUnitSkills(List<GameSkill> ls, List<GameSkill> retList)
        {
            GameSkill skill = null;
            // The list is walked backwards so RemoveAt(i) cannot shift unvisited entries. Skills
            // with ID 0 are removed from the caller's list and not copied. For a monster with ls
            // [0,101,102] where only 101 resolves, ls becomes [101,102] and retList becomes [101].
            for (int i = ls.Count - 1; i >= 0; i--)
            {
                skill = ls[i];
                if (skill.SkillID == 0)
                {
                    ls.RemoveAt(i);
                }
                else if (IsPlayerUnit() || getSkillType(ref skill))
                {
                    retList.Add(skill);
                }
            }
        }
        private void CreateCardModule()
        {
            // The module is chosen by unit kind, checking for a player before a boss. The fallback
            // module gets no owner.
            if (IsPlayerUnit())
            {
                mCardModule = new XmdsCommonSkill.Plugin.CardSkill.CYVATROPlayerCardModule(this);
            }
            else if (IsBoss())
            {
                mCardModule = new XmdsCommonSkill.Plugin.CardSkill.CYVATROMonsterCardModule(this);
            }
            else
            {
                mCardModule = new XmdsCommonSkill.Plugin.CardSkill.CYVATROOtherCardModule();
            }
        }

        public void InitCardModule()
        {
            // mCardModule must already exist here, so CreateCardModule has to run first.
            mCardModule.Init(this);
        }
        protected void checkSkillData(XmdsUnitData data)
        {
            // A new list is built in this order: unit skills, card skills, the template base skill
            // and the template default skills. Card skills therefore end up in data.Skills as
            // well.
            List<GameSkill> ls = new List<GameSkill>();
            if (data.Skills != null && data.Skills.UnitSkills != null)
            {
                ReGetUnitSkills(data.Skills.UnitSkills, ls);
            }
            if (data.CardSkills != null && data.CardSkills.UnitSkills != null)
            {
                ReGetUnitSkills(data.CardSkills.UnitSkills, ls);
            }
            if (mInfo.BaseSkillID != null && mInfo.BaseSkillID.SkillID != 0)
            {
                var baseSkill = new GameSkill
                {
                    SkillID = mInfo.BaseSkillID.SkillID,
                    SkillType = XmdsSkillType.BaseSkill,
                    SkillLevel = 1
                };
                ls.Add(baseSkill);
            }
            // Default skills are always typed through getSkillType, even for players, and are
            // dropped when no type resolves.
            for (int i = 0; i < mInfo.Skills.Count; i++)
            {
                var defaulSkill = new GameSkill
                {
                    SkillID = mInfo.Skills[i].SkillID,
                    SkillLevel = 1
                };
                if (getSkillType(ref defaulSkill))
                {
                    ls.Add(defaulSkill);
                }
            }
            // This replaces the skill container's list, or creates the container when it is
            // missing.
            if (data.Skills == null)
            {
                var unitSkillInfo = new XmdsUnitSkillInfo();
                unitSkillInfo.UnitSkills = ls;
                data.Skills = unitSkillInfo;
            }
            else
            {
                data.Skills.UnitSkills = ls;
            }
            // The helper is guaranteed to exist afterwards, because InitSkillInfo calls InitSkill
            // on it next.
            if (mSkillHelper == null)
            {
                mSkillHelper = new XmdsSkillHelper();
            }
        }
        private bool getSkillType(ref GameSkill gs)
        {
            // The data table is tried first, and only a positive SkillType counts. That value is
            // narrowed through byte into the enum.
            var skillTpl = XmdsDataMgr.GetInstance().GetXmdsSkillData(gs.SkillID);
            if (skillTpl != null && skillTpl.SkillType > 0)
            {
                gs.SkillType = (XmdsSkillType)((byte)(skillTpl.SkillType));
                return true;
            }
            else
            {
                // A table miss or type 0 falls back to the battle skill template's properties. If
                // neither source has the skill, a warning is logged and false is returned.
                var skillData = XmdsSkillTemplate.Skills.XmdsBattleSkill.GetSkillTemplate(gs.SkillID);
                if (skillData != null)
                {
                    gs.SkillType = ((XmdsSkillProperties)skillData.Properties).SkillType;
                    return true;
                }
                else
                {
                    log.Warn("checkSkillData 找不到单位：" + mUnit.Info.ID + ", 技能ID： " + gs.SkillID);
                    return false;
                }
            }
        }

        public bool ReInitOverBaseSkill(GameSkill info)
        {
            // This looks up the skill object for the helper's base skill ID and hands the info to
            // its InitOver. A missing base skill logs an error and returns false.
            XmdsSkillTemplate.Skills.AbstractSkill skill = SkillHelper.GetPlayerSkillById(SkillHelper.GetBaseSkillID());
            if (skill == null)
            {
                log.Error("找不到单位基础技能：" + mUnit.PlayerUUID + ", 技能初始化：" + info.SkillID + ", 基础技能: "+ SkillHelper.GetBaseSkillID());
                return false;
            }
            skill.InitOver(this, info);
            return true;
        }

        protected virtual void InitSkillInfo(XmdsUnitData data)
        {
            // checkSkillData must run first: it fills data.Skills and guarantees that mSkillHelper
            // is non-null before InitSkill reads both.
            checkSkillData(data);
            mFinishSkillInit = true;
            mSkillHelper.InitSkill(data.Skills, this);
        }
        /// <summary>
        /// 直接切换技能,主要用于卡牌抽中技能后的脱赎处理
        /// </summary>
        /// <param name="oldSkillID"></param>
        /// <param name="newSkillID"></param>
        /// <returns></returns>
        public bool ChangeSkill(int oldSkillID, int newSkillID, SkillLevelData skillData)
        {
            try
            {
                // With the same ID, the existing GameSkill's levels are updated in place and then
                // pushed to the skill object. That object is found by GetPlayerSkillByIdExt for
                // SN3/SN4 and by GetPlayerSkillById otherwise.
                if (oldSkillID == newSkillID)
                {
                    var skill = SkillHelper.GetGameSkill(newSkillID);
                    if (skill == null)
                    {
                        log.Warn("相同技能替换，更新数值，技能不存在： " + newSkillID + ", " + mUnit.PlayerUUID);
                        return false;
                    }
                    skill.SkillLevel = skillData.SkillLevel;
                    skill.TalentSkillLevel1 = skillData.TalentSkillLevel1;
                    skill.TalentSkillLevel2 = skillData.TalentSkillLevel2;
                    skill.TalentSkillLevel3 = skillData.TalentSkillLevel3;
                    if (skill.SkillType == XmdsSkillType.SN3 || skill.SkillType == XmdsSkillType.SN4)
                    {
                        var atkSkill = mSkillHelper.GetPlayerSkillByIdExt(newSkillID);
                        atkSkill.SkillDataChange(skill, this);
                    }
                    else
                    {
                        var newSk = mSkillHelper.GetPlayerSkillById(newSkillID);
                        newSk.SkillDataChange(skill, this);
                    }
                }
                else
                {
                    GameSkill oldSkill = null;
                    long timestamp = 0;
                    // The old skill's timestamp is read while it is still present and then given
                    // to the new skill. ChangeSkill(0,700,d) only adds 700 with timestamp 0, and
                    // ChangeSkill(600,0,d) only removes 600.
                    if (oldSkillID > 0)
                    {
                        timestamp = GetSkillTimestampMS(oldSkillID);
                        oldSkill = RemoveSkill(oldSkillID);
                    }
                    if (newSkillID > 0)
                    {
                        // AutoLaunch is false only for NonAutoActiveSkill.
                        var newSkill = new GameSkill
                        {
                            SkillID = newSkillID,
                            SkillType = skillData.skillType,
                            SkillLevel = skillData.SkillLevel,
                            TalentSkillLevel1 = skillData.TalentSkillLevel1,
                            TalentSkillLevel2 = skillData.TalentSkillLevel2,
                            TalentSkillLevel3 = skillData.TalentSkillLevel3,
                            SkillTimestampMS = timestamp,
                            AutoLaunch = (skillData.skillType != XmdsSkillType.NonAutoActiveSkill)
                        };
                        // SN3 and SN4 types become passive skills and everything else becomes
                        // active. The flag passed to AddActiveSkill is true only for BaseSkill.
                        if (newSkill.SkillType == XmdsSkillType.SN3 || newSkill.SkillType == XmdsSkillType.SN4)
                        {
                            mSkillHelper.AddPassiveSkill(newSkill);
                        }
                        else
                        {
                            mSkillHelper.AddActiveSkill(newSkill, newSkill.SkillType == XmdsSkillType.BaseSkill);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and returns false. A removal that already happened is
                // not undone.
                log.Warn("ChangeSkill catch: " + oldSkillID + ", " + newSkillID + ", " + e);
                return false;
            }
            return true;
        }

        private void UpdateSkillHelper(int intervalMS, bool slowRefresh)
        {
            if (mSkillHelper != null)
            {
                mSkillHelper.Update(intervalMS, slowRefresh);
            }
        }
        public bool AllowAutoLaunch(int skillid)
        {
            // This returns false when there is no helper or the skill ID is unknown.
            bool res = false;
            if (mSkillHelper != null)
            {
                var gameSkill = mSkillHelper.GetGameSkill(skillid);
                if (gameSkill != null)
                {
                    res = gameSkill.AutoLaunch;
                }
            }
            return res;
        }
        public bool TryLaunchSpell(LaunchSpell launch, ref SpellTemplate spell, out CYVATROCreateSpellData createData, ref float startX, ref float startY)
        {
            SpellTemplate newSpell;
            // A spell registered through RegistSendSpell under the original spell ID replaces it
            // before the listeners run. The method always returns true, so it never blocks a
            // spell.
            if (mTrySendSpell.TryGetValue(spell.ID, out newSpell))
            {
                spell = newSpell;
            }
            //子弹检测
            DispatchTrySendSpellEvent(launch, ref spell, out createData, ref startX, ref startY);
            return true;
        }

        /// <summary>
        /// 宿主 表示  目标 回复状态
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool TrySendBuff(ref BuffTemplate buff, XmdsVirtual target, out object tag)
        {
            // A harmful buff sent to an invincible target shows an immunity hint on that target
            // and is rejected with a null tag.
            if (target.IsInvincible && buff.IsHarmful)
            {
                target.SendBattleHintNumberB2C(0, XmdsVirtual.UnitHitEventState.Immunity, 0);
                tag = null;
                return false;
            }
            else
            {
                bool isOk = true;
                tag = null;
                if (buff.IsHarmful)
                {
                    // A harmful buff counts as hitting the target before the target's listeners
                    // can reject it.
                    OnHitOthter(target);
                }
                if (isOk)
                {
                    BuffTemplate newBuff;
                    // A buff registered through RegistSendBuff under this ID replaces the outgoing
                    // one.
                    if (mTrySendBuff.TryGetValue(buff.ID, out newBuff))
                    {
                        buff = newBuff;
                    }
                    XmdsBuffProperties tempProp = (XmdsBuffProperties)buff.Properties;
                    var buffs = tempProp.GetBuffVirtualList();
                    if (buffs != null && buffs.Count > 0)
                    {
                        // For each virtual of the buff, tag receives a new instance of its runtime
                        // type, created by reflection and filled with CopyTo. The tag thus holds
                        // copies of the virtuals as they are before the target's listeners run.
                        var orgs = new List<XmdsBuffVirtual>();
                        Type type = null;
                        XmdsSkillTemplate.Skills.UnitBuff orgBuff = null;
                        XmdsSkillTemplate.Skills.UnitBuff oneVir = null;
                        for (int i = 0; i < buffs.Count; i++)
                        {
                            oneVir = buffs[i] as XmdsSkillTemplate.Skills.UnitBuff;
                            type = oneVir.GetType();
                            orgBuff = CommonLang.Property.ReflectionUtil.CreateInstance(type) as XmdsSkillTemplate.Skills.UnitBuff;
                            oneVir.CopyTo(orgBuff);
                            orgs.Add(orgBuff);
                        }
                        tag = orgs;
                    }
                    // The target's try-add listeners can replace the buff and clear isOk, and the
                    // return value follows isOk.
                    target.DispatchTryAddBuffEvent(ref buff, this, ref isOk);
                }
                return isOk;
            }
        }

        public void SendAddBuffEvent(XmdsVirtual hitter, BuffTemplate buff)
        {
        }
        public void RegistSendBuff(BuffTemplate buff)
        {
            // The buff is stored under its own ID, so any outgoing buff with that ID is swapped
            // for this one in TrySendBuff.
            mTrySendBuff.Put(buff.ID, buff);
        }
        public void RegistSendSpell(SpellTemplate spell)
        {
            mTrySendSpell.Put(spell.ID, spell);
        }
        public BuffTemplate GetRegistBuff(int id)
        {
            BuffTemplate buff = null;
            if (mTrySendBuff.TryGetValue(id, out buff))
            {
                return buff;
            }
            return null;
        }
        public XmdsSkillTemplate.Skills.UnitBuff GetRegisBuffVirtual(int id, int index = 0)
        {
            // This returns null for a negative index, an unregistered ID, an index past the end,
            // or an entry that is not a UnitBuff. No copy is made; the stored virtual itself is
            // returned.
            if (index < 0) return null;
            XmdsSkillTemplate.Skills.UnitBuff vir = null;
            BuffTemplate temp = GetRegistBuff(id);
            XmdsBuffVirtual baseVir = null;
            if (temp != null)
            {
                var tempP = (XmdsBuffProperties)temp.Properties;
                List<XmdsBuffVirtual> buffts = tempP.GetBuffVirtualList();
                if (buffts != null && index < buffts.Count)
                {
                    baseVir = buffts[index];
                    if (baseVir != null)
                    {
                        vir = baseVir as XmdsSkillTemplate.Skills.UnitBuff;
                    }
                }
            }
            return vir;
        }

        public virtual bool TryLaunchSkill(InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param)
        {
            // The gates run in order: launch permission, the movement lock, the talent check,
            // dismounting and then the listeners. Each refusal except the talent check sends a
            // client message.
            if (!mUnit.IsCanLaunchSkill(skill.ID))
            {
                SendMsgToClient("canNotSkill");
                return false;
            }
            // A skill with negative ActionPriority is refused while the unit cannot move.
            if (mUnit.IsCannotMove && skill.Data.ActionPriority < 0)
            {
                SendMsgToClient("cannotmove_canotlaunch_dispacementskill");
                return false;
            }
            //天赋条件判断
            if (!LaunchSkillCheckTalentInfo(skill)) return false;
            //释放技能前判断
            MountOnLaunchSkillCheck(); //如果骑乘 则会被中断技能
            bool res = false;
            // res starts false, so the launch is denied unless a listener sets it to true.
            DispatchTryLaunchSkillEvent(ref skill, ref res, ref param);

            if (res && skill.CanStoreTimes)
            {
                // A skill that can store uses also needs at least one stored layer.
                res = skill.OveryLayer > 0;
            }
            return res;
        }

        /// <summary>
        /// 条件检测
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public bool LaunchSkillCheckTalentInfo(InstanceUnit.SkillState skill)
        {
            // Only a player's skill with ActionIndex -1 is checked, and only for Warrior or
            // Taoist. Skills with no talent data pass.
            if (mUnit.IsPlayer && skill.ActionIndex == -1)
            {
                if (GetUnitPro() == XmdsUnitPro.Warrior || GetUnitPro() == XmdsUnitPro.Taoist)
                {
                    XmdsSkillValue value = XmdsGlobalData.GetTalentData(skill.Data.ID);
                    if (value != null)
                    {
                        // A positive value 1 is the minimum Talent_Value, so a minimum of 50
                        // against a talent value of 30 returns false. A positive value 2 is the
                        // minimum Talent_Lv unless the entry is a single config.
                        if (value.GetValue(1) > 0 && Talent_Value() < value.GetValue(1))
                        {
                            return false;
                        }
                        if (!value.IsSingleCfg() && value.GetValue(2) > 0 && Talent_Lv() < value.GetValue(2))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
