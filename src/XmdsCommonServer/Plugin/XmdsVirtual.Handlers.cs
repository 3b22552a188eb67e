/*
 * Extends XmdsVirtual with a listener registry, property-change bookkeeping and hit resolution for
 * a combat unit. Each listener is wrapped in a handler object, added to the list for its event
 * kind and indexed by an integer key in mHandleMap. The key that a Regist* call returns is what
 * the matching UnRegist* call needs. Property change operations live in mPropChangeMap under
 * counter-issued IDs; each add, update or removal recomputes properties and passes an attribute
 * bit mask to SyncBattlePropsFields, while GenBattlePropsFields copies MirrorProp into the client
 * event that UpdateBattlePropsChangeEvt queues. On_hit_unit_vs_unit resolves a hit through buff
 * hits or through CalDamage, then applies the reported hit state, and protected helpers derive
 * monster stats from table data.
 */
namespace XmdsCommonServer.Plugin
{
    using CommonAI.Data;
    using CommonAI.Zone;
    using CommonAI.Zone.Formula;
    using CommonAI.Zone.Instance;
    using CommonLang;
    using CommonLang.IO;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using System;
    using System.Collections.Generic;
    using XmdsCommon;
    using XmdsCommon.Message;
    using XmdsCommon.Plugin;
    using XmdsCommonServer;
    using XmdsCommonServer.Plugin.XmdsSkillTemplate;
    using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;
    using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
    using XmdsCommonServer.XLS.Data;

    public partial class XmdsVirtual : VirtualUnitBase, IVirtualUnit
    {
        /// <summary>
        /// Explicit add and remove accessors fold handlers into the event_OnCombatStateChangeHandle
        /// delegate field, so code that raises the event reads that field. Removing the last
        /// handler leaves the field null, and removing a handler that was never added leaves it
        /// unchanged.
        /// </summary>
        public event OnCombatStateChangeEvent OnCombatStateChangeHandle
        {
            add => 
                this.event_OnCombatStateChangeHandle = (OnCombatStateChangeEvent) Delegate.Combine(this.event_OnCombatStateChangeHandle, value);
            remove => 
                this.event_OnCombatStateChangeHandle = (OnCombatStateChangeEvent) Delegate.Remove(this.event_OnCombatStateChangeHandle, value);
        }

        /// <summary>
        /// Adds a signed delta to the stored attack speed and recomputes derived properties at
        /// once. A change is undone by passing the negated amount, and the value is not clamped
        /// here.
        /// </summary>
        public void ChangeAtkSpeed(int addValues)
        {
            this.mProp.ServerData.Prop.AttackSpeed += addValues;
            this.UnitPropRefresh(null);
        }

        /// <summary>
        /// Same add-then-refresh pattern as ChangeAtkSpeed, applied to crit damage; ChangeCriteRate
        /// below does the same for crit rate.
        /// </summary>
        public void ChangeCriteDamage(int addValues)
        {
            this.mProp.ServerData.Prop.CritDamage += addValues;
            this.UnitPropRefresh(null);
        }

        public void ChangeCriteRate(int addValues)
        {
            this.mProp.ServerData.Prop.CritRate += addValues;
            this.UnitPropRefresh(null);
        }

        /// <summary>
        /// Every Regist* method has this shape: wrap the listener in a handler, draw a fresh key
        /// from HandleUUIDCreate, append the handler to its event list and index it in mHandleMap.
        /// The key is the only way to unregister, so callers must keep it. skillDamageID is passed
        /// to the handler unchanged.
        /// </summary>
        public int RegistCalDamage(ICalDamage cal, GameSkill sk, bool listenAll, int skillDamageID = 0)
        {
            OnCalDmageHandler item = new OnCalDmageHandler(cal, sk, listenAll, skillDamageID);
            int key = this.HandleUUIDCreate();
            this.mOnCalDamageLt.Add(item);
            this.mHandleMap.Add(key, item);
            return key;
        }

        /// <summary>
        /// Every UnRegist* method acts only if the key maps to a handler of the type it owns. A key
        /// from another kind of registration returns false and stays in the map. On a type match
        /// the map entry is dropped even when the list no longer held the handler, and the return
        /// value reports only the list removal.
        /// </summary>
        public bool UnRegistCalDamage(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnCalDmageHandler))
            {
                removed = this.mOnCalDamageLt.Remove(handle as OnCalDmageHandler);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        /// <summary>
        /// RegistOnHitOther and RegistOnHitDamage build the same OnHitHandler type but store it in
        /// different lists. A handle from this method must go back to UnRegistOnHitOther:
        /// UnRegistOnHitDamage would pass its type check, find nothing in its own list and return
        /// false, yet still drop the map entry.
        /// </summary>
        public int RegistOnHitOther(IOnHit hit, GameSkill sk, bool listenAll = false)
        {
            OnHitHandler item = new OnHitHandler(hit, sk, listenAll);
            int key = this.HandleUUIDCreate();
            this.mOnHitOtherLt.Add(item);
            this.mHandleMap.Add(key, item);
            return key;
        }

        public bool UnRegistOnHitOther(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnHitHandler))
            {
                removed = this.mOnHitOtherLt.Remove(handle as OnHitHandler);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        /// <summary>
        /// Same as RegistOnHitOther, but the handler goes into mOnHitDamageLt; the key is drawn
        /// after the list add, which changes nothing because neither step depends on the other.
        /// </summary>
        public int RegistOnHitDamage(IOnHit hit, GameSkill sk, bool listenAll = false)
        {
            OnHitHandler item = new OnHitHandler(hit, sk, listenAll);
            this.mOnHitDamageLt.Add(item);
            int key = this.HandleUUIDCreate();
            this.mHandleMap.Add(key, item);
            return key;
        }

        public bool UnRegistOnHitDamage(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnHitHandler))
            {
                removed = this.mOnHitDamageLt.Remove(handle as OnHitHandler);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        /// <summary>
        /// The BuffEventType is fixed on the handler at registration, together with the skill.
        /// </summary>
        public int RegistBuffEvent(IOnBuffEvent tg, BuffEventType type, GameSkill sk)
        {
            OnBuffEventHandler item = new OnBuffEventHandler(tg, type, sk);
            this.mOnBuffEventLt.Add(item);
            int key = this.HandleUUIDCreate();
            this.mHandleMap.Add(key, item);
            return key;
        }

        public bool UnRegistBuffEvent(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnBuffEventHandler))
            {
                removed = this.mOnBuffEventLt.Remove(handle as OnBuffEventHandler);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        public int RegistTryAddBuffEvent(ITryAddBuffEvent tg, GameSkill sk, bool listenAll = false)
        {
            OnTryAddBuff item = new OnTryAddBuff(tg, sk, listenAll);
            this.mOnTryAddBuffLt.Add(item);
            int key = this.HandleUUIDCreate();
            this.mHandleMap.Add(key, item);
            return key;
        }

        /// <summary>
        /// Unlike the other registrations, this one is tied to a buff ID rather than to a
        /// GameSkill.
        /// </summary>
        public int RegistRemoveBuffEvent(IRemoveBuffEvent tg, int buffID, bool listenAll = false)
        {
            OnRemoveBuff item = new OnRemoveBuff(tg, buffID, listenAll);
            this.mOnRemoveBuffLt.Add(item);
            int key = this.HandleUUIDCreate();
            this.mHandleMap.Add(key, item);
            return key;
        }

        public bool UnRegistTryAddBuffEvent(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnTryAddBuff))
            {
                removed = this.mOnTryAddBuffLt.Remove(handle as OnTryAddBuff);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        public bool UnRegistRemoveBuffEvent(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnRemoveBuff))
            {
                removed = this.mOnRemoveBuffLt.Remove(handle as OnRemoveBuff);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        /// <summary>
        /// listenSpellId defaults to 0 and is stored on the handler together with listenAll.
        /// </summary>
        public int RegistTrySendSpellEvent(ITrySendSpellEvent tg, GameSkill sk, int listenSpellId = 0, bool listenAll = false)
        {
            OnTrySendSpell item = new OnTrySendSpell(tg, sk, listenSpellId, listenAll);
            this.mOnTrySendSpellLt.Add(item);
            int key = this.HandleUUIDCreate();
            this.mHandleMap.Add(key, item);
            return key;
        }

        public bool UnRegistTrySendSpellEvent(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnTrySendSpell))
            {
                removed = this.mOnTrySendSpellLt.Remove(handle as OnTrySendSpell);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        /// <summary>
        /// A field-like event, unlike OnCombatStateChangeHandle above, so the compiler supplies its
        /// backing delegate.
        /// </summary>
        public event OnHealEvent OnHealEventHandle;

        /// <summary>
        /// listAll is passed through to the handler, in the way the other registrations pass
        /// listenAll.
        /// </summary>
        public int RegistSendSpellOverEvent(ISendSpellOverEvent tg, int spellId, GameSkill sk, bool listAll = false)
        {
            OnSendSpellOverEvent item = new OnSendSpellOverEvent(tg, spellId, sk, listAll);
            this.mSendSpellOverLt.Add(item);
            int key = this.HandleUUIDCreate();
            this.mHandleMap.Add(key, item);
            return key;
        }

        public bool UnRegistSendSpellOverEvent(int handleUUID)
        {
            bool removed = false;
            IHandle handle = null;
            if ((this.mHandleMap.TryGetValue(handleUUID, out handle) && (handle != null)) && (handle is OnSendSpellOverEvent))
            {
                removed = this.mSendSpellOverLt.Remove(handle as OnSendSpellOverEvent);
                this.mHandleMap.Remove(handleUUID);
            }
            return removed;
        }

        /// <summary>
        /// listenAllSkill is stored on the handler, and the handler goes into mOnTryLaunchSkillLt
        /// and mHandleMap like the rest.
        /// </summary>
        public int RegistTryLaunchSkillEvent(ITryLaunchSkillEvent tg, GameSkill sk, bool listenAllSkill = false)
        {
            OnTryLaucnSkill item = new OnTryLaucnSkill(tg, sk, listenAllSkill);
            this.mOnTryLaunchSkillLt.Add(item);
            int key = this.HandleUUIDCreate();
            this.mHandleMap.Add(key, item);
            return key;
        }

        /// <summary>
        /// IDs come from a per-unit counter that is bumped before use, so the first operation gets
        /// 1, 0 is never handed out and a removed ID is not reused. Properties are recomputed with
        /// the new operation before the attribute's field mask goes to SyncBattlePropsFields.
        /// </summary>
        public int AddPropChangeOperation(PropChangeOperation opt)
        {
            int opID = 0;
            this.mPropChangeOperationCount += 1;
            opID = this.mPropChangeOperationCount;
            this.mPropChangeMap.Add(opID, opt);
            this.UnitPropRefresh(null);
            this.SyncBattlePropsFields(opt.Type);
            return opID;
        }

        /// <summary>
        /// Replaces an existing operation in place and keeps its ID; an unknown ID returns false
        /// and triggers no refresh. The mask comes from the new operation's Type, so if the type
        /// changed, the old attribute's bits are not passed on.
        /// </summary>
        public bool UpdatePropChangeOperation(int OpID, PropChangeOperation opt)
        {
            if (this.mPropChangeMap.ContainsKey(OpID))
            {
                this.mPropChangeMap[OpID] = opt;
                this.UnitPropRefresh(null);
                this.SyncBattlePropsFields(opt.Type);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An unknown ID or a null map only writes a log line. On success the mask is sent before
        /// the refresh, which is the reverse of the order in Add and Update.
        /// </summary>
        public void RemovePropChangeOperation(int id)
        {
            PropChangeOperation operation;
            if ((this.mPropChangeMap != null) && this.mPropChangeMap.TryGetValue(id, out operation))
            {
                this.mPropChangeMap.Remove(id);
                this.SyncBattlePropsFields(operation.Type);
                this.UnitPropRefresh(null);
            }
            else
            {
                FormatLog("RemovePropChangeOperation Error", new object[0]);
            }
        }

        /// <summary>
        /// Returns the live map, not a copy. Callers that edit it bypass the refresh and the mask
        /// sync that the methods above perform.
        /// </summary>
        public HashMap<int, PropChangeOperation> GetChangePropMap() => 
            this.mPropChangeMap;

        /// <summary>
        /// mBattlePropChangeEvt works as a pending event: when it is set, it is filled from
        /// MirrorProp at this point, queued to the unit and cleared. It therefore carries the
        /// values current at this call rather than those from when it was created.
        /// </summary>
        private void UpdateBattlePropsChangeEvt()
        {
            if (this.mBattlePropChangeEvt != null)
            {
                this.GenBattlePropsFields(this.mBattlePropChangeEvt);
                this.SendBattlePropsChangeEvt(this.mBattlePropChangeEvt);
                this.mBattlePropChangeEvt = null;
            }
        }

        /// <summary>
        /// Maps an attribute to the bit or bits of the battle-prop field mask it affects. MoveSpeed
        /// carries two bits, and MaxHP and SetMaxHP use different bits.
        /// </summary>
        private ulong GetBattlePropFieldsMask(UnitAttributeType type)
        {
            ulong mask = 0UL;
            switch (type)
            {
                case UnitAttributeType.MaxHP:
                    return 0x1UL;

                case UnitAttributeType.MoveSpeed:
                    return 0x10000000000002UL;

                case UnitAttributeType.CritRate:
                    return 0x200L;

                case UnitAttributeType.CritDamage:
                    return 0x400L;

                case UnitAttributeType.Attack:
                    return 0x10L;

                case UnitAttributeType.Defence:
                    return 0x40L;

                case UnitAttributeType.IngoreDefence:
                    return 0x100L;

                case UnitAttributeType.MonsterRestraint_1:
                    return 0x20000000000000L;

                case UnitAttributeType.MonsterRestraint_2:
                    return 0x40000000000000L;

                case UnitAttributeType.MonsterRestraint_3:
                    return 0x80000000000000L;

                case UnitAttributeType.MonsterRestraint_4:
                    return 0x100000000000000L;

                case UnitAttributeType.MonsterRestraint_5:
                    return 0x200000000000000L;

                case UnitAttributeType.HealEffect:
                    return 0x8000L;

                case UnitAttributeType.HealedEffect:
                    return 0x10000L;

                case UnitAttributeType.ControlTimeReduce:
                    return 0x2000L;

                case UnitAttributeType.SkillLanuchSpeed:
                    return 0x4000L;

                case UnitAttributeType.AttackSpeed:
                    return 0x40000L;

                case UnitAttributeType.SkillDamage:
                    return 0x20000L;

                case UnitAttributeType.PlayerDamageAdd:
                    return 0x800L;

                case UnitAttributeType.PlayerDamageReduce:
                    return 0x1000L;

                case UnitAttributeType.SetMaxHP:
                    return 0x4000000000000L;

                case UnitAttributeType.SkillLeech:
                    return 0x800000000000L;

                case UnitAttributeType.HPRecover:
                    return 4L;

                case UnitAttributeType.ToBoss_CriteRate:
                    return 0x100000000L;

                case UnitAttributeType.ToBoss_CriteDamage:
                    return 0x200000000L;

                case UnitAttributeType.EAttack_Gold:
                    return 0x400000L;

                case UnitAttributeType.EAttack_Wood:
                    return 0x1000000L;

                case UnitAttributeType.EAttack_Water:
                    return 0x4000000L;

                case UnitAttributeType.EAttack_Fire:
                    return 0x10000000L;

                case UnitAttributeType.EAttack_Soil:
                    return 0x40000000L;

                case UnitAttributeType.EDefence_Gold:
                    return 0x800000L;

                case UnitAttributeType.EDefence_Wood:
                    return 0x2000000L;

                case UnitAttributeType.EDefence_Water:
                    return 0x8000000L;

                case UnitAttributeType.EDefence_Fire:
                    return 0x20000000L;

                case UnitAttributeType.EDefence_Soil:
                    return 0x80000000L;
            }
            // An attribute with no case here yields 0, meaning no field to sync.
            return mask;
        }

        private void SyncBattlePropsFields(UnitAttributeType type)
        {
            ulong mask = this.GetBattlePropFieldsMask(type);
            this.SyncBattlePropsFields(mask);
        }

        /// <summary>
        /// Empty here; derived classes can override it to act on the mask.
        /// </summary>
        public virtual void SyncBattlePropsFields(ulong mask)
        {
        }

        /// <summary>
        /// Copies the mirrored property snapshot into the client event field by field. The element
        /// arrays are indexed 0 gold, 1 wood, 2 soil, 3 water and 4 fire, which is why the Water
        /// and Fire fields read indexes 3 and 4 and Soil reads 2.
        /// </summary>
        private void GenBattlePropsFields(PlayerBattlePropChangeEventB2C evt)
        {
            XmdsUnitProp mirrorProp = this.MirrorProp;
            evt.MaxHP = mirrorProp.MaxHP;
            evt.MoveSpeed = mirrorProp.MoveSpeed;
            evt.HPReborn = mirrorProp.HPReborn;
            evt.HPPer = mirrorProp.HPPer;
            evt.Attack = mirrorProp.MaxAttack;
            evt.AttackPer = mirrorProp.AttackPer;
            evt.Def = mirrorProp.Defence;
            evt.DefPer = mirrorProp.DefencePer;
            evt.IgnoreDefensePer = mirrorProp.IgnoreDefensePer;
            evt.CritRate = mirrorProp.CritRate;
            evt.ResCritRate = mirrorProp.ResCritRate;
            evt.CritDamage = mirrorProp.CritDamage;
            evt.IncAllDamage = mirrorProp.PlayerDamageAdd;
            evt.AllDamageReduce = mirrorProp.PlayerDamageReduce;
            evt.CtrlTimeReduce = mirrorProp.CtrlTimeReduce;
            evt.SkillCD = mirrorProp.SkillCD;
            evt.HealEffect = mirrorProp.HealEffect;
            evt.HealedEffect = mirrorProp.HealedEffect;
            evt.SkillDamage = mirrorProp.SkillDamageAdd;
            evt.AttackSpeed = mirrorProp.AttackSpeed;
            evt.ControlUp = mirrorProp.ControlUp;
            evt.GoldAttack = mirrorProp.ArtifactAttack[0];
            evt.WoodAttack = mirrorProp.ArtifactAttack[1];
            evt.WaterAttack = mirrorProp.ArtifactAttack[3];
            evt.FireAttack = mirrorProp.ArtifactAttack[4];
            evt.SoilAttack = mirrorProp.ArtifactAttack[2];
            evt.GoldDefense = mirrorProp.ArtifactDefense[0];
            evt.WoodDefense = mirrorProp.ArtifactDefense[1];
            evt.WaterDefense = mirrorProp.ArtifactDefense[3];
            evt.FireDefense = mirrorProp.ArtifactDefense[4];
            evt.SoilDefense = mirrorProp.ArtifactDefense[2];
            evt.ToBossCritRate = mirrorProp.ToBossCritRate;
            evt.ToBossCritDamage = mirrorProp.ToBossCritDamage;
            evt.GoldRestraint = mirrorProp.ArtifactRestraint[0];
            evt.WoodRestraint = mirrorProp.ArtifactRestraint[1];
            evt.WaterRestraint = mirrorProp.ArtifactRestraint[3];
            evt.FireRestraint = mirrorProp.ArtifactRestraint[4];
            evt.SoilRestraint = mirrorProp.ArtifactRestraint[2];
            evt.GoldResist = mirrorProp.ArtifactResist[0];
            evt.WoodResist = mirrorProp.ArtifactResist[1];
            evt.WaterResist = mirrorProp.ArtifactResist[3];
            evt.FireResist = mirrorProp.ArtifactResist[4];
            evt.SoilResist = mirrorProp.ArtifactResist[2];
            evt.PvpKillValue = mirrorProp.KillValuePer;
            evt.YaoQiLevel = mirrorProp.YaoQiLevel;
            evt.NormalAtkLeech = mirrorProp.NormalAtkLeech;
            evt.ActiveAtkLeech = mirrorProp.ActiveAtkLeech;
            evt.ArtifactMainPer = mirrorProp.ArtifactMainPer;
            evt.FieldBossDamageAdd = mirrorProp.monsterDamageAdd;
            // Reads the same MaxHP value that the MaxHP field above receives.
            evt.MaxHPExt = this.MirrorProp.MaxHP;
            evt.DungeonMonsterDamageAdd = mirrorProp.monsterDamageReduce;
            evt.MoveSpeedAddition = mirrorProp.VelocityAddition;
            // Copies exactly five entries, so both MonsterRestraint arrays must hold at least
            // five.
            for (int i = 0; i < 5; i++)
            {
                evt.MonsterRestraint[i] = mirrorProp.MonsterRestraint[i];
            }
            evt.monsterAtk = mirrorProp.monsterAtk;
            evt.monsterDef = mirrorProp.monsterDef;
            evt.monsterAtkPer = mirrorProp.monsterAtkPer;
            evt.monsterDefPer = mirrorProp.monsterDefPer;
        }

        /// <summary>
        /// Does nothing while no hate system exists for this unit.
        /// </summary>
        private void UpdateHateSystem(int intervalMS)
        {
            if (this.mHateSystem != null)
            {
                this.mHateSystem.Update(intervalMS);
            }
        }

        private void SendBattlePropsChangeEvt(PlayerBattlePropChangeEventB2C evt)
        {
            this.mUnit.queueEvent(evt, false);
        }

        /// <summary>
        /// Only a player victim gets the notice, and only when GetPlayerUnit resolves the attacker
        /// to a player. The event carries that resolved player's unit ID and base info.
        /// </summary>
        private void UnderAttackCheck(XmdsVirtual attacker)
        {
            if (this is XmdsVirtual_Player)
            {
                XmdsVirtual_Player playerUnit = attacker.GetPlayerUnit();
                if (playerUnit != null)
                {
                    UnderAttackNotifyB2C eventObj = new UnderAttackNotifyB2C {
                        AttackerID = playerUnit.mUnit.ID,
                        AttackerInfo = playerUnit.mProp.ServerData.BaseInfo
                    };
                    this.mUnit.queueEvent(eventObj, false);
                }
            }
        }

        /// <summary>
        /// Any target that is not an XmdsVirtual, null included, is never an ally. Membership is
        /// judged under this unit's current PK mode, not the target's.
        /// </summary>
        public bool IsAllies(IVirtualUnit target, bool includeSelf = true, bool onlyForTeam = false)
        {
            XmdsVirtual targetVirtual = target as XmdsVirtual;
            return ((targetVirtual != null) && IsMember(targetVirtual, this.GetCurPKMode(), includeSelf, onlyForTeam));
        }

        /// <summary>
        /// Base defaults for the virtual queries below are -1, false, 0 and null; derived unit
        /// kinds override the ones that apply to them.
        /// </summary>
        public virtual int GetMaType() => 
            -1;

        public virtual bool IsLvRepress() => 
            false;

        public virtual bool IsBoss() => 
            false;

        public virtual void doEvent(CYVATROCustomOpType value)
        {
        }

        public virtual uint GetMasterID() => 
            0;

        public virtual InstanceUnit GetMasterUnit() => 
            null;

        public virtual InstanceUnit GetPetUnit() => 
            null;

        /// <summary>
        /// Syncs only while mounted, so repeated calls after dismounting do nothing.
        /// </summary>
        public virtual void TakeOffMount()
        {
            if (this.mIsMounted)
            {
                this.SyncMountStatus(false);
            }
        }

        public int GetHealedEffect() => 
            this.MirrorProp.HealedEffect;

        public int GetHealEffect() => 
            this.MirrorProp.HealEffect;

        public XmdsUnitPro GetUnitPro() => 
            this.mProp.ServerData.BaseInfo.ProType;

        public int GetUnitSex() => 
            this.mProp.ServerData.BaseInfo.sex;

        /// <summary>
        /// The base version ignores type and returns the stored fate value whatever type is asked
        /// for.
        /// </summary>
        public virtual int GetPetTalentAddition(UnitFateType type) => 
            this.mProp.ServerData.Prop.fateValue;

        public UnitFateType GetUnitFateType() => 
            this.mProp.ServerData.Prop.fateType;

        /// <summary>
        /// Resolves one hit and returns its damage. OutClientState is reset to 0 first, so the
        /// buffs and handlers run below can report crit, dodge and other states through it.
        /// Buff-driven hits sum BuffHit over the buff list and pass only through the hitter's
        /// hit-damage handlers, while direct hits go through CalDamage.
        /// </summary>
        private int On_hit_unit_vs_unit(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, ref AtkResult result)
        {
            source.OutClientState = 0;
            bool isDirectAttack = source.FromBuffState == null;
            int damage = 0;
            if (!isDirectAttack)
            {
                BuffTemplate buffTemplate = source.FromBuffState.Data;
                // Tag holds the buff's virtual parts; if Tag is not that list type, damage stays 0
                // before the handlers run.
                List<XmdsBuffVirtual> buffList = source.FromBuffState.Tag as List<XmdsBuffVirtual>;
                if (buffList != null)
                {
                    for (int i = 0; i < buffList.Count; i++)
                    {
                        UnitBuff buff = buffList[i] as UnitBuff;
                        damage += buff.BuffHit(hitter, attacker, source, ref result);
                    }
                }
                // Harmful buffs are dispatched as DamageType.None and all other buffs as
                // DamageType.Cure.
                damage = (int) hitter.DispatchHitDamageEvent(damage, attacker, source, ref result, buffTemplate.IsHarmful ? DamageType.None : DamageType.Cure);
            }
            else
            {
                damage = this.CalDamage(attacker, hitter, source, ref result);
            }
            // The attack's flat Attack value is added on both paths, before the state check.
            // Example: buffs give 30 and 20, the handlers keep 50, and Attack is 10, so the result
            // is 60; if the state is Dodge, it is then reset to 0.
            damage += source.Attack.Attack;
            // Only Dodge changes the damage; every other state just selects a log line.
            int outClientState = source.OutClientState;
            if (outClientState != (int)UnitHitEventState.Normal)
            {
                if (outClientState == (int)UnitHitEventState.Crit)
                {
                    FormatLog("【{0}】攻击【{1}】结果 =【{2}】，伤害 =【{3}】", new object[] { attacker.mInfo.Name, hitter.mInfo.Name, "暴击", damage });
                }
                else if (outClientState == (int)UnitHitEventState.Dodge)
                {
                    XmdsAttackProperties properties = source.Attack.Properties as XmdsAttackProperties;
                    FormatLog("{0}对目标{1}使用技能【{2}】被目标【闪避】", new object[] { attacker.mInfo.Name, hitter.mInfo.Name, properties.SkillTemplateID });
                    damage = 0;
                }
                else if (outClientState == (int)UnitHitEventState.Absorb)
                {
                    FormatLog("【{0}】攻击【{1}】结果 =【{2}】，伤害 =【{3}】", new object[] { attacker.mInfo.Name, hitter.mInfo.Name, "吸收", damage });
                }
                else if (outClientState == (int)UnitHitEventState.Immunity)
                {
                    FormatLog("【{0}】攻击【{1}】结果 =【{2}】，伤害 =【{3}】", new object[] { attacker.mInfo.Name, hitter.mInfo.Name, "免疫", damage });
                }
                else if (outClientState == (int)UnitHitEventState.IronMaiden)
                {
                    FormatLog("【{0}】攻击【{1}】结果 =【{2}】，伤害 =【{3}】", new object[] { attacker.mInfo.Name, hitter.mInfo.Name, "反伤", damage });
                }
            }
            else
            {
                FormatLog("【{0}】攻击【{1}】结果 =【{2}】，伤害 =【{3}】", new object[] { attacker.mInfo.Name, hitter.mInfo.Name, "普攻", damage });
            }
            // Any nonzero result, a negative one included, stamps the hitter's last-damage time
            // and the attacker's last-hit time with the same clock value.
            if (damage != 0)
            {
                hitter.mUnit.mLastDamageTime = CUtils.localTimeMS;
                attacker.mUnit.mLastHitOtherTime = CUtils.localTimeMS;
            }
            return damage;
        }

        /// <summary>
        /// Order matters: the attacker's hit-other handlers adjust the damage first, and the
        /// hitter's hit-damage handlers then see that adjusted value. Both steps share result, and
        /// each result is cast back to int, which truncates any fraction.
        /// </summary>
        public void DispatchHitEvents(ref int damage, XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, ref AtkResult result, DamageType damageType)
        {
            damage = (int) attacker.DispatchHitOtherEvent(damage, hitter, source, ref result, damageType);
            damage = (int) hitter.DispatchHitDamageEvent(damage, attacker, source, ref result, damageType);
        }

        /// <summary>
        /// The skill-damage event is raised before the damage calculation, so its listeners act
        /// before the value is computed. The return value is whatever the attacker's cal-damage
        /// dispatch produces.
        /// </summary>
        private int CalDamage(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, ref AtkResult result)
        {
            attacker.DispatchSkillDamageEvent(attacker, hitter, source);
            return attacker.DispatchCalDamageEvent(hitter, source, ref result);
        }

        /// <summary>
        /// Scales six base stats by separate factors and truncates each toward zero. Example:
        /// BaseAttack 1000 with atk 1.25 gives 1250, and CritRate 155 with crit 0.5 gives 77.
        /// </summary>
        protected void dynamicCalcBy(XmdsUnitProp ret, float hp, float atk, float def, float crit, float critDamage, float ignoreDef)
        {
            ret.BaseMaxHP = (int) (ret.BaseMaxHP * hp);
            ret.BaseAttack = (int) (ret.BaseAttack * atk);
            ret.BaseDefence = (int) (ret.BaseDefence * def);
            ret.CritRate = (int) (ret.CritRate * crit);
            ret.CritDamage = (int) (ret.CritDamage * critDamage);
            ret.IgnoreDefensePer = (int) (ret.IgnoreDefensePer * ignoreDef);
        }

        /// <summary>
        /// A -1 in the monster row keeps the value already in ret; anything else, 0 included,
        /// overwrites it. Unlike dynamicCalcBy, these are absolute values, not factors.
        /// </summary>
        protected void restoreMa2Ret(XmdsUnitProp ret, MonsterData ma)
        {
            if (ma.MaxHP != -1)
            {
                ret.BaseMaxHP = ma.MaxHP;
            }
            if (ma.MaxAttack != -1)
            {
                ret.BaseAttack = ma.MaxAttack;
            }
            if (ma.MaxDefence != -1)
            {
                ret.BaseDefence = ma.MaxDefence;
            }
            if (ma.CritRate != -1)
            {
                ret.CritRate = ma.CritRate;
            }
            if (ma.CritDamage != -1)
            {
                ret.CritDamage = ma.CritDamage;
            }
            if (ma.IgnoreDefencePer != -1)
            {
                ret.IgnoreDefensePer = ma.IgnoreDefencePer;
            }
        }

        /// <summary>
        /// HP is set to the new maximum so the monster starts at full health. The level is written
        /// both to the server base info and to the instance unit so the two agree.
        /// </summary>
        protected void initProp(MonsterProp prop, MonsterData ma, XmdsUnitProp ret)
        {
            ret.BaseMaxHP = prop.MaxHP;
            ret.HP = prop.MaxHP;
            ret.BaseAttack = prop.Attack;
            ret.BaseDefence = prop.Def;
            ret.CritRate = prop.CritRate;
            ret.CritDamage = prop.CritDamage;
            ret.IgnoreDefensePer = prop.IgnoreDefensePer;
            this.mProp.ServerData.BaseInfo.UnitLv = prop.Mon_Level;
            this.mUnit.Level = prop.Mon_Level;
        }

        /// <summary>
        /// Builds monster stats from the reference values in oData, scaled by the per-type ratios
        /// that the dynamic loader returns for ma.Type.
        /// </summary>
        protected void initProp2(MonsterData ma, OrigData oData, UserDefineConfig udc, XmdsUnitProp ret)
        {
            UserDefineConfig userDefineConfig = XmdsDataMgr.GetInstance().mMonsterDynamicLoader.GetUserDefineConfig(ma.Type);
            float atk = oData.Atk * userDefineConfig.Atk_Ratio;
            float def = oData.Def * userDefineConfig.Def_Ratio;
            float hp = oData.Hp * userDefineConfig.HP_Ratio;
            float critRate = oData.CritRate * userDefineConfig.Crit_Ratio;
            float critDamage = oData.CritDamage * userDefineConfig.CritDamage_Ratio;
            float ignoreDef = oData.IgnoreDefensePer * userDefineConfig.IgnoreDef_Ratio;
            // Defence left after the ignore share is removed; ignoreDef and both crit values are
            // expressed in parts of PERER.
            float effectiveDef = def * (1f - (ignoreDef / XmdsDamageCalculator.PERER));
            // Expected damage multiplier from crits: crit chance times crit multiplier, plus the
            // non-crit chance. With critRate at a tenth of PERER and critDamage at twice PERER,
            // this gives 0.1*2 + 0.9 = 1.1.
            float critFactor = ((critRate / XmdsDamageCalculator.PERER) * (critDamage / XmdsDamageCalculator.PERER)) + (1f - (critRate / XmdsDamageCalculator.PERER));
            // Share of damage left after defence: it is 0.5 when effectiveDef equals
            // GetDefByLevel(ma.Level), and it falls toward 0 as defence grows.
            float defenceFactor = 1f - (effectiveDef / (effectiveDef + XmdsDamageCalculator.GetDefByLevel(ma.Level)));
            // Max HP is sized so the monster lasts roughly Fight_Count * AliveTime at the expected
            // player damage. That damage is scaled attack (atk) times the defence factor (defenceFactor)
            // times the crit factor (critFactor). For example, 2 * 10 * 1000 * 0.75 * 1.1 gives a base
            // HP of 16500. The int cast truncates.
            ret.BaseMaxHP = (int) ((((ma.Fight_Count * ma.AliveTime) * atk) * defenceFactor) * critFactor);
            // Attack is sized so that the scaled hp is dealt over KillPlayerTime. A time of 0
            // takes the full hp instead of dividing by zero. Example: hp 6000 and KillPlayerTime
            // 20 give 300.
            float killPlayerTime = ma.KillPlayerTime;
            ret.BaseAttack = (int) ((killPlayerTime == 0f) ? hp : (hp / killPlayerTime));
            // The remaining stats are truncated from the scaled floats computed above.
            ret.BaseDefence = (int) def;
            ret.CritRate = (int) critRate;
            ret.CritDamage = (int) critDamage;
            ret.IgnoreDefensePer = (int) ignoreDef;
        }
    }
}
