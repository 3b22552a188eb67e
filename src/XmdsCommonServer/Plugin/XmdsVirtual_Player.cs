/*
 * Runs the server-side logic for one player unit. It keeps a PK value that rises when the player
 * hits or kills units whose PK level is NONE, and that falls on a timer; the value is mapped to a
 * PK level and each change is queued to the client as a B2C event. ReceiveMsgR2B routes incoming
 * messages by their runtime type to handlers that update mProp.ServerData, refresh the visible
 * data and queue client events. The class also owns the player's single pet and a list of summons:
 * it spawns and dismisses the pet, passes combat state to pet and summons, and keeps the player in
 * combat while any of them is still fighting. Init assigns mPKInfo and the PK timer, which
 * SyncClientData and the PK methods then read, and OnUpdateTriggerSkill drives the PK decay and
 * the timed HP recovery each tick.
 */
using System;
using System.Collections.Generic;
using CommonAI.Zone.Instance;
using XmdsCommon.ZoneClient.XmdsClientVirtual;
using XmdsCommonServer.Message;
using XmdsCommon.Plugin;
using XmdsCommon.Message;
using XmdsCommonServer.Plugin.Units;
using CommonAI.Zone;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using XmdsCommon.ZoneClient;
using CommonAI.Zone.Helper;
using CommonAI.Zone.ZoneEditor;
using XmdsCommonServer.Plugin.Scene;
using CommonAI.Data;
using CommonAI.Zone.Formula;
using XmdsCommonServer.Plugin.XmdsSkillTemplate;
using CommonAI;
using CommonLang;
using CommonLang.Vector;
using CommonAI.RTS.Manhattan;
namespace XmdsCommonServer.Plugin
{
    public class XmdsVirtual_Player : XmdsVirtual
    {
        /// <summary>
        /// 攻击记录Map
        /// </summary>
        private HashMap<string, string> mAtkRecordMap = new HashMap<string, string>();
        /// <summary>
        /// pk值减少周期時間
        /// </summary>
        private TimeInterval<int> mPKValueCycleTimer = null;
        /// <summary>
        /// 緩存pk信息
        /// </summary>
        private PKInfo mPKInfo = null;
        /// <summary>
        /// One task is reused for every timed HP change. A new timed HP event calls Init again,
        /// which replaces any recovery still running.
        /// </summary>
        private ItemRecoveryTask mHPRecoveryTask = new ItemRecoveryTask();

        /// <summary>
        /// The player has at most one pet. SummonPetData sets this field, and pet death, DismissPet
        /// and Dispose clear it.
        /// </summary>
        private XmdsVirtual_Pet mPet = null;

        /// <summary>
        /// In this class it is set only in OnHit, when another player deals positive damage;
        /// getPkTime measures elapsed time from it.
        /// </summary>
        protected long mPkTime = 0;// 最后攻击或被攻击的时间

        /// <summary>
        /// Summons are added through AddSummonUnitList and removed by MUnit_OnDead when they die,
        /// so the list holds the live summons in the order they were added.
        /// </summary>
        private List<XmdsVirtual_SummonUnit> mSummonList = new List<XmdsVirtual_SummonUnit>();

        /// <summary>
        /// Dispose removes both handlers using new delegate instances; this works because delegates
        /// with the same target and method compare equal.
        /// </summary>
        public XmdsVirtual_Player(XmdsInstancePlayer unit):base(unit)
        {
            unit.OnRebirth += new InstanceUnit.RebirthHandler(Unit_OnRebirth);
            unit.OnRemoved += new InstanceUnit.RemovedHandler(Unit_OnRemoved);
        }

        private void Unit_OnRemoved(InstanceUnit unit)
        {
            // Takes the pet out of the scene when its master is removed, so it does not stay
            // behind alone.
            if (mPet != null)
            {
                DismissPet();
            }
        }

        private void Unit_OnRebirth(InstanceUnit unit)
        {
            // Coming back to life resets the testament to 0; SyncTestament does nothing if it is
            // already 0.
            SyncTestament(0);
        }

        /// <summary>
        /// Nothing happens if the ID has not changed. Otherwise it stores the ID, refreshes the
        /// visible data and queues a TestamentChangeEventB2C, so the client hears about each real
        /// change once.
        /// </summary>
        public void SyncTestament(byte testamentID)
        {
            if (mProp.ServerData.BaseInfo.Testament != testamentID)
            {
                mProp.ServerData.BaseInfo.Testament = testamentID;
                SyncPlayerVisibleData();
                SendTestamentChangeEventB2C(testamentID);
            }
        }

        public override int GetPetTalentAddition(UnitFateType type)
        {
            // Returns the pet's bonus only when the pet's fate type matches the one asked for. No
            // pet, or a different type, gives 0.
            if (mPet != null)
            {
                if (type == mPet.GetUnitFateType())
                {
                    return mPet.GetPetTalentAddition(type);
                }
                else
                    return 0;
            }
            else
                return 0;
        }


        public override XmdsVirtual_Player GetPlayerUnit()
        {
            return this;
        }

        /// <summary>
        /// The order matters here. The PK timer must exist before mPKInfo is assigned, because
        /// UpdatePKCycleTimer only checks mPKInfo before using the timer. The visible data is built
        /// from the current ServerData fields before the pet is spawned, and ChangePet copies this
        /// unit's CombatState onto the new pet. A bot-test template also starts auto-fight.
        /// </summary>
        protected override void Init(bool pointLv)
        {
            // 初始化数据同步
            InitPKCycleTimer();
            InitQuestData();

            mProp.ServerData.PlayerEntered = true;
            PlayerVisibleDataB2C visible = new PlayerVisibleDataB2C();
            visible.AvatarList = mProp.ServerData.AvatarList;
            visible.BaseInfo = mProp.ServerData.BaseInfo;
            visible.UnitPKInfo = mProp.ServerData.UnitPKInfo;
            visible.UnitSceneInfo = mProp.ServerData.UnitSceneInfo;
            mUnit.SetVisibleInfo(visible);
            mPKInfo = mProp.ServerData.UnitPKInfo;
            ChangePet(mProp.ServerData.UnitPetData);

            if (mProp.BotTestTemplate)
            {
                (mUnit as XmdsInstancePlayer).SendBotTestAutoFight();
            }

        }

        public override void doEvent(CYVATROCustomOpType type)
        {
            // Only CONTROL is handled. It tells the client whether auto battle is on, sending 1
            // when the player is guarding and 0 otherwise.
            if (type == CYVATROCustomOpType.CONTROL)
            {
                SetAutoBattleB2C evt = new SetAutoBattleB2C();
                InstancePlayer player = mUnit as InstancePlayer;
                evt.isAutoBattle = player.IsGuard ? 1 : 0;
                mUnit.queueEvent(evt);
            }
        }

        public void OnUnitReEnter(UnitInfo temp, int force, int level, Vector2 enterPos)
        {
            // The arguments are ignored; re-entering only pushes the full client data again.
            SyncClientData();
        }

        /// <summary>
        /// 把data数据刷新到client上去
        /// </summary>
        protected override void SyncClientData()
        {
            // The PK value is sent with refresh=true so the client gets it even when it has not
            // changed since the last send.
            base.SyncClientData();
            // 通知前端pk值
            SyncPKValue(mPKInfo.CurPKValue, true);
        }


        public override void SyncBattlePropsFields(ulong mask)
        {
            // Masks build up in one pending event instead of each sending its own. For example,
            // 0x1 and then 0x4 leave Mask at 0x5. A mask of 0 neither creates nor changes the
            // event.
            if (mask != 0)
            {
                if (mBattlePropChangeEvt == null)
                {
                    mBattlePropChangeEvt = new PlayerBattlePropChangeEventB2C();
                }
                mBattlePropChangeEvt.Mask |= mask;
            }
        }

        public long getPkTime()
        {
            // Returns the milliseconds since the last PK hit. While mPkTime is still 0, this is
            // the full current time in milliseconds, which is a very large value.
            return CUtils.CurrentTimeMS - mPkTime;
        }

        public int getPkValue()
        {
            return mPKInfo.CurPKValue;
        }
        public override void OnUnitDead(XmdsVirtual killer)
        {
            //更新killer的助攻列表
            mHateSystem.CalAtkAssistantList(false);
            base.OnUnitDead(killer);
        }

        //计算攻击者相关的点数
        public override int OnHit(XmdsVirtual attacker, AttackSource source)
        {
            // Only damage above zero from a player unit refreshes the PK timestamp; hits from
            // summons, pets or other units leave it unchanged.
            int damage = base.OnHit(attacker, source);
            if (damage > 0)
            {
                //PK 攻击记录刷新
                if (attacker is XmdsVirtual_Player)
                {
                    mPkTime = CUtils.CurrentTimeMS;
                }
            }
            return damage;
        }

        public override void OnHitOthter(XmdsVirtual target)
        {
            // Every unit this player hits joins the hate list. The PK charge below also needs
            // CalPKValue to agree for this target.
            if (!mHateSystem.ContainsID(target.mUnit.ID))
            {
                mHateSystem.AddTarget(target);
            }
            //攻击记录
            if (CalPKValue(target))
            {
                // Only player, summon and pet units whose PK level is NONE count. The owner UUID
                // must be non-empty and differ from this player's own, and only the first hit per
                // fight charges. For example, if PK_ATK_ADD were 10, hitting two different
                // unflagged players in one fight adds 20, and hitting either of them again adds
                // nothing.
                if ((target is XmdsVirtual_Player || target is XmdsVirtual_SummonUnit || target is XmdsVirtual_Pet) && target.GetCurPKLevel() == PKLevel.NONE)
                {
                    string id = target.GetPlayerUUID();
                    //玩家不在攻击历史记录中  
                    if (id != this.GetPlayerUUID() && !string.IsNullOrEmpty(id))
                    {
                        if (!mAtkRecordMap.ContainsKey(id))
                        {
                            AtkRecordAdd(id);
                        }
                    }
                }
            }
        }

        public override bool TryLaunchSkill(InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param)
        {
            // After a successful launch, a target unit (TargetUnitID 0 means none) that is not
            // this unit, is not an ally and is not yet in the hate list is added to the hate list.
            bool launched = base.TryLaunchSkill(skill, ref param);
            if (launched)
            {
                if (param.TargetUnitID != 0)
                {
                    if (!mHateSystem.ContainsID(param.TargetUnitID))
                    {
                        InstanceUnit target = mUnit.Parent.getUnit(param.TargetUnitID);
                        if (target != null && target != mUnit && !IsAllies(target.Virtual as XmdsVirtual, false))
                        {
                            mHateSystem.AddTarget(target.Virtual as XmdsVirtual);
                        }
                    }
                }
            }
            return launched;
        }


        public override void OnKillUnit(XmdsVirtual dead)
        {
            // A kill adds PK_KILL_ADD only when the dead unit reports IsPlayerUnit, has PK level
            // NONE and has a different UUID. For example, with PK value 40 and PK_KILL_ADD 100,
            // the value goes to 140.
            if (CalPKValue(dead))
            {
                if (dead.IsPlayerUnit() && dead.GetCurPKLevel() == PKLevel.NONE && dead.GetPlayerUUID() != GetPlayerUUID())
                {
                    SyncPKValue(XmdsGameConfig.Instance.PK_KILL_ADD + mPKInfo.CurPKValue);
                }
            }
        }

        protected override void OnCombatStateChange(BattleStatus status)
        {
            base.OnCombatStateChange(status);
            if (status == BattleStatus.None)
            {
                // Clearing the record when the fight ends lets the same victims be charged again
                // in the next fight.
                mAtkRecordMap.Clear();
            }
        }

        protected override bool JudgeChangeCombatStateChange(BattleStatus status, byte reason)
        {
            // Only a change to None with reason 0 can be blocked. It is refused while any summon,
            // or the pet, still has a combat state other than None, and any other change is always
            // allowed.
            if (status == BattleStatus.None && reason == 0)
            {
                if (mSummonList != null && mSummonList.Count > 0)
                {
                    for (int i = 0; i < mSummonList.Count; i++)
                    {
                        if (mSummonList[i].CombatState != BattleStatus.None)
                        {
                            return false;
                        }
                    }
                }
                if (mPet != null && mPet.CombatState != BattleStatus.None)
                {
                    return false;
                }
            }
            return true;
        }

        protected override void CombatStateConnect(BattleStatus status, byte reason)
        {
            // Every summon gets the new state, dead or alive, and so does the pet if it is alive.
            // Both are called with reason 0, which JudgeChangeCombatStateChange treats as the case
            // that can be blocked.
            if (mSummonList != null && mSummonList.Count > 0)
            {
                for (int i = 0; i < mSummonList.Count; i++)
                {
                    mSummonList[i].SetCombatState(status, 0);
                }
            }
            if (mPet != null && !mPet.mUnit.IsDead())
            {
                mPet.SetCombatState(status, 0);
            }
        }

        public override string GetPlayerUUID()
        {
            return (mUnit as XmdsInstancePlayer).PlayerUUID;
        }

        public override bool IsMember(XmdsVirtual target, PKMode mode, bool includeSelf, bool onlyForTeam = false)
        {
            bool ret = false;
            // The order of checks decides the result. The unit itself returns includeSelf. A
            // target whose Virtual is XmdsClientVirtual_Pet always counts as a member. A
            // non-player counts when it shares the same Force. Only player targets are judged by
            // PK mode.
            if (mUnit == target.mUnit)
            {
                return includeSelf;
            }
            else if (target.mUnit.Virtual is XmdsClientVirtual_Pet)
            {
                return true;
            }
            else
            {
                if (!target.IsPlayerUnit())
                {
                    ret = mUnit.Force == target.mUnit.Force;
                }
                else
                {
                    // Most modes fall back to team membership. For example, in Guild mode a player
                    // from another guild who is on the same team still counts. In All mode only a
                    // unit with this player's own UUID counts. A mode not listed here leaves the
                    // result false.
                    switch (mode)
                    { 
                        case PKMode.None:
                            ret = mUnit.Force == target.mUnit.Force;
                            if (ret && onlyForTeam)
                            {
                                ret = IsTeamMember(target.GetPlayerUUID());
                            }
                            break;
                        case PKMode.Camp:
                            ret = IsCampMember(target.GetForceID());
                            if (!ret)
                            {
                                ret = IsTeamMember(target.GetPlayerUUID());
                            }
                            break;
                        case PKMode.Guild:
                            ret = IsGuildMember(target.GetGuildID());
                            if (!ret)
                            {
                                ret = IsTeamMember(target.GetPlayerUUID());
                            }
                            break;
                        case PKMode.Team:
                            ret = IsTeamMember(target.GetPlayerUUID());
                            break;
                        case PKMode.All:
                            ret = target.GetPlayerUUID() == GetPlayerUUID();
                            break;
                        case PKMode.Debuff:
                            ret = target.GetCurPKLevel() == PKLevel.NONE;
                            if (!ret)
                            {
                                ret = IsTeamMember(target.GetPlayerUUID());
                            }
                            break;
                        case PKMode.Server:
                            ret = IsServerMember(target.GetServerID());
                            if (!ret)
                            {
                                ret = IsTeamMember(target.GetPlayerUUID());
                            }
                            break;
                    }
                }
                return ret;
            }
        }

        public override void OnUpdateTriggerSkill(int intervalMS,bool slowRefresh)
        {
            // On each tick, the base update runs first, then PK decay and then the timed HP
            // recovery, all using the same intervalMS.
            base.OnUpdateTriggerSkill(intervalMS,slowRefresh);
            UpdatePKCycleTimer(intervalMS);
            UpdateItemRecoveryTask(intervalMS);
        }

        public override bool IsPlayerUnit()
        {
            return true;
        }

        protected override void Dispose()
        {
            // Removes the handlers and lets go of summons and attack records. The pet reference is
            // only dropped; the pet is not removed from the scene here.
            mUnit.OnRebirth -= new InstanceUnit.RebirthHandler(Unit_OnRebirth);
            mUnit.OnRemoved -= new InstanceUnit.RemovedHandler(Unit_OnRemoved);
            CleanSummonList();
            if (mAtkRecordMap != null)
            {
                mAtkRecordMap.Clear();
            }
            mPet = null;
            base.Dispose();
        }


        #region 测试相关自动攻击
        // 是否能自动攻击怪
        public bool AllowUseAutoGuard()
        {

            // A bot-test template always allows auto guard. Any exception while reading the scene
            // info is logged and also allows it, so the result is true in that case.
            bool result = false;
            try
            {
                if (mProp.BotTestTemplate)
                {
                    return true;
                }
                result = mProp.ServerData.UnitSceneInfo.AllowAutoGuard;
            }
            catch (Exception e)
            {
                result = true;
                FormatLog(CHANNEL_EX.LOG_ERROR, "AllowUseAutoGuard Error:{0}", e.ToString());
            }
            return result;
        }
         
        protected override void InitSceneInfo()
        {
            base.InitSceneInfo();
            // The guard search range depends on scene type. The listed dungeon, boss, event and
            // similar types use DUNGEON_AUTO_GUARD_RANGE, PVP and ARENA use PVP_AUTO_GUARD_RANGE,
            // and every other type uses NORMALSCENE_AUTO_GUARD_RANGE.
            switch (mUnit.GetSceneType())
            {
                case SceneType.DUNGEON_BOSS:
                case SceneType.DUNGEON_ELITE:
                case SceneType.VIPDUNGEON:
                case SceneType.PVE_PET:
                case SceneType.PVE_KINGUAR:
                case SceneType.GODANGER:
                case SceneType.MOBA:
                case SceneType.GUILD_DUNGEON:
                case SceneType.TEAM_DUNGEON:
                case SceneType.TOWER:
                case SceneType.TREASURE:
                case SceneType.WORLD_BOSS:
                case SceneType.GUILD_BOSS:
                case SceneType.ACTIVITY:
                case SceneType.DUNGEON:
                case SceneType.DUNGEON_STORY:
                    (mUnit as XmdsInstancePlayer).SetGuardSearchRange(XmdsConfig.Instance.DUNGEON_AUTO_GUARD_RANGE);
                    break;
                case SceneType.PVP:
                case SceneType.ARENA:
                    (mUnit as XmdsInstancePlayer).SetGuardSearchRange(XmdsConfig.Instance.PVP_AUTO_GUARD_RANGE);
                    break;
                default:
                    //默认为野外
                    (mUnit as XmdsInstancePlayer).SetGuardSearchRange(XmdsConfig.Instance.NORMALSCENE_AUTO_GUARD_RANGE);
                    break;
            }
        }
        #endregion


        #region 內部方法
       
        /// <summary>
        /// Each Send helper builds one B2C event and queues it on the unit. None of them checks for
        /// a change; the callers do that.
        /// </summary>
        private void SendTestamentChangeEventB2C(byte testamentID)
        {
            TestamentChangeEventB2C evt = new TestamentChangeEventB2C();
            evt.TestamentID = testamentID;
            mUnit.queueEvent(evt);
        }

        private void SendPKLevelChangeEventB2C(PKLevel lv)
        {
            PlayerPKLvChangeEventB2C evt = new PlayerPKLvChangeEventB2C();
            evt.CurLv = lv;
            mUnit.queueEvent(evt);
        }
        private void SendPKValueChangeEventB2C(int v)
        {
            PlayerPKValueChangeEventB2C evt = new PlayerPKValueChangeEventB2C();
            evt.CurPKValue = v;
            mUnit.queueEvent(evt);
        }


        private void InitPKCycleTimer()
        {
            // The period comes from PK_VALUE_UPDATE_CYCLE, so each decay step waits a full cycle.
            mPKValueCycleTimer = new TimeInterval<int>(XmdsGameConfig.Instance.PK_VALUE_UPDATE_CYCLE);
            mPKValueCycleTimer.FirstTimeEnable = false;
        }
        private void UpdatePKCycleTimer(int intervalMS)
        {
            // Decay only runs while the value is above zero. SyncPKValue clamps at 0, so with
            // value 3 and PK_VALUE_REDUCE 5 the value becomes 0, the timer resets and the level
            // drops to NONE.
            if (mPKInfo != null && mPKInfo.CurPKValue > 0 && mPKValueCycleTimer.Update(intervalMS))
            {
                SyncPKValue(mPKInfo.CurPKValue - XmdsGameConfig.Instance.PK_VALUE_REDUCE);
            }
        }

        private void AtkRecordAdd(string id)
        {
            // Callers check ContainsKey before calling, so each UUID is added at most once per
            // fight, together with its PK_ATK_ADD charge.
            mAtkRecordMap.Add(id, id);
            SyncPKValue(XmdsGameConfig.Instance.PK_ATK_ADD + mPKInfo.CurPKValue);
        }

        private void SyncPKValue(int v, bool refresh = false)
        {
            // Every change to the PK value goes through here. The value is clamped to zero or
            // more, and an unchanged value is ignored unless refresh is set. Reaching 0 resets the
            // decay timer, so the next rise waits a full cycle before decaying. The value event is
            // sent on every real change.
            v = (int)CMath.getInRange(v, 0, Int32.MaxValue);
            if (mPKInfo.CurPKValue == v && !refresh)
            {
                return;
            }
            mPKInfo.CurPKValue = v;
            if (mPKInfo.CurPKValue == 0)
            {
                //pk值为0 重置为初始周期
                if (mPKValueCycleTimer != null)
                {
                    mPKValueCycleTimer.Reset();
                }
            }
            SendPKValueChangeEventB2C(v);

            // Black is tested before yellow, so a value inside both ranges becomes BLACK_NAME, and
            // any value above zero outside both becomes RED. For example, with black [1,99] and
            // yellow [100,199], 150 gives YELLOW and 250 gives RED.
            PKLevel lv = PKLevel.NONE;
            if (mPKInfo.CurPKValue == 0)
            {
                lv = PKLevel.NONE;
            }
            else if (CMath.isIncludeEqual(mPKInfo.CurPKValue, XmdsGameConfig.Instance.PK_LEVEL_BLACK_RANGE[0], XmdsGameConfig.Instance.PK_LEVEL_BLACK_RANGE[1]))
            {
                lv = PKLevel.BLACK_NAME;
            }
            else if (CMath.isIncludeEqual(mPKInfo.CurPKValue, XmdsGameConfig.Instance.PK_LEVEL_YELLOW_RANGE[0], XmdsGameConfig.Instance.PK_LEVEL_YELLOW_RANGE[1]))
            {
                lv = PKLevel.YELLOW;
            }
            else
            {
                lv = PKLevel.RED;
            }

            // The visible data and the level event are only sent when the computed level differs
            // from the stored one; a level set from outside is overwritten here on the next value
            // change.
            if (mPKInfo.CurPKLevel != lv)
            {
                mPKInfo.CurPKLevel = lv;
                SyncPlayerVisibleData();
                SendPKLevelChangeEventB2C(lv);
            }

        }

        private void UpdateItemRecoveryTask(int intervalMS)
        {
            mHPRecoveryTask.Update(intervalMS);
        }


        private bool IsInPKProtect(uint objID)
        {
            bool isProtected = false;
            // 安全区域不处理
            if (GetCurSceneType() != "Normal-World") 
            {
                return isProtected;
            }
            // Protection can only apply in the "Normal-World" scene type; every other scene
            // returns false. The target is traced through its player UUID to a player, and
            // protection holds when either that player's level or this player's level is at or
            // below PK_PROTECT_LV.
            int curPlayerLv = GetUnitLv();
            int tarPlayerLv = 0;
            uint id = objID;
            if (id != 0 && id != mUnit.ID)
            {//技能目标非自己
                InstanceUnit target = mUnit.Parent.getUnit(id);
                if (target != null)
                {
                    string targetUUID = (target.Virtual as XmdsVirtual).GetPlayerUUID();
                    InstancePlayer tarPlayer = mUnit.Parent.getPlayerByUUID(targetUUID);
                    if (tarPlayer != null)
                    {
                        tarPlayerLv = (tarPlayer.Virtual as XmdsVirtual).GetUnitLv();
                        if (tarPlayerLv <= XmdsConfig.Instance.PK_PROTECT_LV || curPlayerLv <= XmdsConfig.Instance.PK_PROTECT_LV)
                        {
                            isProtected = true;
                        }
                    }
                }
            }
            return isProtected;
        }

        public override bool IsAttackable(XmdsVirtual attacker)
        {
            // This unit can always be attacked from its own side; the attack rules are decided by
            // IsMember and the base class.
            return true;
        }



        #region 召唤兽相关
        // 召唤兽列表
        public void AddSummonUnitList(XmdsVirtual_SummonUnit unit)
        {
            // Hooks the summon's death so it leaves the list on its own.
            mSummonList.Add(unit);
            unit.mUnit.OnDead += new InstanceUnit.DeadHandler(MUnit_OnDead);
        }

        private void MUnit_OnDead(InstanceUnit unit, InstanceUnit attacker)
        {
            // Units whose Virtual is not a summon are ignored. Otherwise the handler is removed
            // first, so a removed summon keeps no link to this player.
            XmdsVirtual_SummonUnit summon = unit.Virtual as XmdsVirtual_SummonUnit;
            if (summon != null && mSummonList != null)
            {
                unit.OnDead -= MUnit_OnDead;
                mSummonList.Remove(summon);
            }
        }

        public int GetSummonUnitListCount()
        {
            return mSummonList.Count;
        }

        public XmdsVirtual_SummonUnit GetFirstTimesupSummonUnit()
        {
            // Returns the summon added earliest. Add appends and Remove keeps the order, so index
            // 0 is the oldest one still alive. Returns null when the list is empty.
            if (mSummonList.Count > 0)
            {
                return mSummonList[0];
            }
            return null;
        }

        public void CleanSummonList()
        {
            // Each death handler is removed before the list is cleared, so a summon that dies
            // later does not call back into this player.
            if (mSummonList != null && mSummonList.Count > 0)
            {
                for (int i = 0; i < mSummonList.Count; i++)
                {
                    mSummonList[i].mUnit.OnDead -= new InstanceUnit.DeadHandler(MUnit_OnDead);
                }
                mSummonList.Clear();
            }
        }
        #endregion



        #region 宠物相关
        public XmdsVirtual_Pet GetPet()
        {
            return mPet;
        }
        public override InstanceUnit GetPetUnit()
        {
            if (mPet != null)
                return mPet.mUnit;
            return null;
        }
        // PetData中的坐标信息无用，这里动态设置坐标
        private void SummonPetData(PetData data)
        {
            // Null data leaves the player with no pet. The spawn point is the nearest moveable
            // node within PET_IDLE_FOLLOW_MAX_DISTANCE of the player. A missing node or a missing
            // template is logged and stops the spawn.
            if (data == null)
            {
                return;
            }
            AstarManhattan.MMapNode pos = mUnit.Parent.PathFinder.FindNearMoveableNode(mUnit.X, mUnit.Y, XmdsConfig.Instance.PET_IDLE_FOLLOW_MAX_DISTANCE);
            if (pos == null)
            {
                XmdsVirtual.log.Error(" SummonPetData  pos = null");
                return;
            }
            UnitInfo petTemplate = XmdsBattleSkill.GetUnitInfo(XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID);
            if (petTemplate == null)
            {
                XmdsVirtual.log.Warn("找不到宠物模板:" + XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID);
                return;
            }
            AddUnitEvent addUnitEvt = null;
            XmdsUnitProperties prop = petTemplate.Properties as XmdsUnitProperties;
            // The pet's level, state level, props and skills are written into the template's
            // properties before AddUnit is called with that template and this unit.
            prop.ServerData.BaseInfo.UnitLv = data.BaseInfo.level;
            prop.ServerData.BaseInfo.StateLv = data.BaseInfo.StateLv;
            prop.ServerData.Prop = data.UnitProp;
            prop.ServerData.Skills = data.SkillInfo;
            XmdsInstancePet unit = mUnit.Parent.AddUnit(petTemplate, petTemplate.Name, mUnit.Force, data.BaseInfo.level, pos.PosX, pos.PosY, mUnit.Direction, ref addUnitEvt, this.mUnit) as XmdsInstancePet;
            XmdsVirtual_Pet pet = unit.Virtual as XmdsVirtual_Pet;
            // MasterID is set in the pet data before InitVisibleData, so the pet's visible info
            // names this player. The pet then inherits this player's current combat state.
            data.BaseInfo.MasterID = mUnit.ID;
            pet.InitVisibleData(data.BaseInfo);
            pet.SetMaster(this);
            pet.SetFollowMode(data.PetConfig.Mode);
            mPet = pet;
            mPet.SetCombatState(this.CombatState, 0);
            unit.Master = mUnit;
            unit.OnDead += PetUnit_OnDead;
        }

        private void PetUnit_OnDead(InstanceUnit unit, InstanceUnit attacker)
        {
            // The reference is cleared on death, so GetPet and GetPetUnit return null afterwards;
            // the dead unit itself is not removed here.
            unit.OnDead -= PetUnit_OnDead;
            mPet = null;
        }

        private void DismissPet()
        {
            if (mPet != null)
            {
                // Removes the pet object from the scene by ID and clears the reference at once.
                mUnit.Parent.RemoveObjectByID(mPet.mUnit.ID);
                mPet = null;
            }
        }

        private void ChangePet(PetData data)
        {
            // The old pet is always removed before the new one is spawned, so there is never more
            // than one.
            if (mPet != null)
            {
                DismissPet();
            }
            SummonPetData(data);
        }

        private void UpdatePetBaseInfo(PetBaseInfo info)
        {
            if (mPet != null)
            {
                mPet.UpdateBaseInfo(info);
            }
        }

        private void UpdatePetData(PetData data)
        {
            // Updates the existing pet in place; with no pet, a Reset has no effect.
            if (mPet != null)
            {
                // 宠物模拟人物可穿换服装
                UpdatePetBaseInfo(data.BaseInfo);
                mPet.UpdatePetProps(data.UnitProp);
            }
        }

        private void UpdatePetSkillInfo(PetSkillChangeEventR2B evt)
        {
            if (mPet != null)
            {
                mPet.OnReceivePetSkillChangeEventR2B(evt);
            }
        }

        #endregion

        #endregion

        #region 消息

        public override void ReceiveMsgR2B(object status)
        {

            // Handles messages by their runtime type. A null message is logged; any type not
            // listed is ignored without a log.
            if (status == null)
            {
                FormatLog("ReceiveMsgR2B status is null");
                return;
            }
            else if (status is XmdsUnitPropEventB2C)
            {
                OnPlayerPropertiesChanged(status as XmdsUnitPropEventB2C);
            }
            else if (status is PlayerSkillChangeEventR2B)
            {
                OnPlayerSkillsChanged(status as PlayerSkillChangeEventR2B);
            }
            else if (status is XmdsUnitBaseInfoEventB2C)
            {
                OnPlayerBaseInfoChanged(status as XmdsUnitBaseInfoEventB2C);
            }
            else if (status is PlayerRebirthEventR2B)
            {
                OnReceivePlayerRebirthOrder(status as PlayerRebirthEventR2B);
            }
            else if (status is PlayerSaveEventR2B)
            {
                OnReceivePlayerSaveEventR2B(status as PlayerSaveEventR2B);
            }
            else if (status is PlayerSummonMountEventR2B)
            {
                OnReceivePlayerSummonMountEventR2B(status as PlayerSummonMountEventR2B);
            }
            else if (status is PlayAvatarEventB2C)
            {
                OnReceivePlayerAvatarEventB2C(status as PlayAvatarEventB2C);
            }
            else if (status is SyncPlayerInventorySizeEventR2B)
            {
                OnReceiveSyncPlayerInventorySizeEventR2B(status as SyncPlayerInventorySizeEventR2B);
            }
            else if (status is TeamInfoEventR2B)
            {
                OnReceiveTeamInfoEventR2B(status as TeamInfoEventR2B);
            }
            else if (status is TeamDataEventR2B)
            {
                OnReceiveTeamDataEventR2B(status as TeamDataEventR2B);
            }
            else if (status is PlayerPKLevelChangeEventR2B)
            {
                OnReceivePlayerPKLvChangeEventR2B(status as PlayerPKLevelChangeEventR2B);
            }
            else if (status is PlayerPKModeChangeEventR2B)
            {
                OnReceivePlayerPKModeChangeEventR2B(status as PlayerPKModeChangeEventR2B);
            }
            else if (status is PlayerPKValueChangeEventR2B)
            {
                OnReceivePlayerPKValueChangeEventR2B(status as PlayerPKValueChangeEventR2B);
            }
            else if (status is PropertyChangeEventR2B)
            {
                OnRceivePropertyChangeEventR2B(status as PropertyChangeEventR2B);
            }
            else if (status is PetDataChangeEventR2B)
            {
                OnReceivePetDataChangeEventR2B(status as PetDataChangeEventR2B);
            }
            else if (status is PetBaseInfoChangeEventR2B)
            {
                OnReceivePetBaseInfoChangeEventR2B(status as PetBaseInfoChangeEventR2B);
            }
            else if (status is PetSkillChangeEventR2B)
            {
                OnReceivePetSkillChangeEventR2B(status as PetSkillChangeEventR2B);
            }
            else if (status is TeamInventorySizeChangeEventR2B)
            {
                OnReceiveTeamInventorySizeChangeEventR2B(status as TeamInventorySizeChangeEventR2B);
            }
            else if (status is PetPropertyChangeEventR2B)
            {
                OnReceivePetPropertyChangeEventR2B(status as PetPropertyChangeEventR2B);
            }
            else if (status is PetFollowModeChangeEventR2B)
            {
                OnReceivePetFollowModeChangeEventR2B(status as PetFollowModeChangeEventR2B);
            }
           
        }

        private void OnPlayerBaseInfoChanged(XmdsUnitBaseInfoEventB2C evt)
        {
            // After refreshing the server data, the same event object is passed on to the client.
            // A missing Props is only logged.
            if (evt != null && evt.Props != null)
            {
                FormatLog("OnPlayerBaseInfoChanged");
                InitBaseInfo(evt.Props);
                SyncPlayerVisibleData();
                mUnit.queueEvent(evt);
            }
            else
            {
                FormatLog("OnPlayerBaseInfoChanged Error :XmdsUnitBaseInfoEventB2C.Props is null");
            }
        }


        private void OnReceivePlayerRebirthOrder(PlayerRebirthEventR2B msg)
        {
            FormatLog("OnReceivePlayerRebirthOrder");
            // Only a dead unit can be revived. Type 1 revives in place, except in scene types that
            // rank at or above DUNGEON, which use the start region. Type 2 always uses the start
            // region. Types 3 and 5 use the nearest or a random rebirth region, falling back to
            // the start region. Type 4 revives in place without queueing the callback. Any other
            // type does nothing.
            if (mUnit.IsDead())
            {
                switch (msg.type)
                {
                    case 1:
                        // SceneType values are compared as numbers here, so every type declared
                        // with a value at or above DUNGEON takes the start-region path.
                        if (mUnit.GetSceneType() >= SceneType.DUNGEON)
                        {
                            DoRebirthInStartRegion(msg);
                        }
                        else
                        {
                            mUnit.startRebirth(msg.HP, msg.MP);
                            mUnit.queueEvent(msg.Callback);
                        }
                        break;
                    case 2:
                        DoRebirthInStartRegion(msg);
                        break;
                    case 3:
                        XmdsServerScene scene = mUnit.Parent as XmdsServerScene;
                        var nearestRegion = scene.GetNearestRebirthRegion(mUnit.X, mUnit.Y, mUnit.Force);
                        if (nearestRegion == null)
                        {//没有复活区域
                            DoRebirthInStartRegion(msg);
                        }
                        else
                        {
                            mUnit.transport(nearestRegion.X, nearestRegion.Y);
                            mUnit.startRebirth(msg.HP, msg.MP);
                            mUnit.queueEvent(msg.Callback);
                        }
                        break;
                    case 4:
                        mUnit.startRebirth(msg.HP, msg.MP);
                        break;
                    case 5:
                        XmdsServerScene scene2 = mUnit.Parent as XmdsServerScene;
                        var randomRegion = scene2.GetRandomRebirthRegion(mUnit.Force);
                        if (randomRegion == null)
                        {
                            DoRebirthInStartRegion(msg);
                        }
                        else
                        {
                            mUnit.transport(randomRegion.X, randomRegion.Y);
                            mUnit.startRebirth(msg.HP, msg.MP);
                            mUnit.queueEvent(msg.Callback);
                        }
                        break;
                }
            }
        }

        private void DoRebirthInStartRegion(PlayerRebirthEventR2B msg)
        {
            // Uses the editor start region for this unit's force if there is one; otherwise it
            // uses the stored birth position. Both paths then revive the unit and queue the
            // callback.
            var editScene = mUnit.Parent as EditorScene;
            var startRegion = editScene.GetEditStartRegion(mUnit.Force);
            if (startRegion != null)
            {
                mUnit.transport(startRegion.X, startRegion.Y);
            }
            else
            {
                mUnit.transport(mBirthPosX, mBirthPosY);
            }
            mUnit.startRebirth(msg.HP, msg.MP);
            mUnit.queueEvent(msg.Callback);
        }

        private void OnReceivePlayerSaveEventR2B(PlayerSaveEventR2B msg)
        {
            FormatLog("OnReceivePlayerSaveEventR2B");
            // The save is skipped if the saver or the dead unit is missing.
            if (msg.Saver == null || msg.Decedent == null) { return; }
            mUnit_OnPickUnit(msg.Saver, msg.Decedent, msg.SaveTime);
        }


        private void OnReceivePlayerSummonMountEventR2B(PlayerSummonMountEventR2B evt)
        {
            // Mounting has checks; dismounting skips all of them. Scenes that forbid riding, and
            // PVP or PVE scenes, reject the request without a message. A debuff, being busy or
            // being dead sends "canNotRide". Moving or guard skill use is stopped first, and
            // matching buffs are removed before StartSummonMount.
            XmdsServerScene scene = mUnit.Parent as XmdsServerScene;
            FormatLog("OnReceivePlayerSummonMountEventR2B");
            if (evt.IsSummonMount)
            {
                bool canRiding = scene.Data.canRiding;
                if (!canRiding || IsInPVP() || IsInPVE())
                {
                    return;
                }
                if (IsInDebuffStatus() || IsBusy() || mUnit.IsDead())
                {
                    SendMsgToClient("canNotRide");
                    return;
                }
                if (mUnit.CurrentActionStatus == UnitActionStatus.GUARD_MOVING ||
                    mUnit.CurrentActionStatus == UnitActionStatus.FIGHT_MOVING ||
                    mUnit.CurrentActionStatus == UnitActionStatus.Move
                    || mUnit.CurrentActionStatus == UnitActionStatus.GUARD_USING_SKILL)
                {
                    mUnit.startIdle();
                }
                ClearSPBuffState();
            }
            StartSummonMount(evt.TimeMS, evt.IsSummonMount, "summonmount");
        }

        private void ClearSPBuffState()
        {
            // Removes every buff with a UnitBuff virtual whose ability ID is 20, using the reason
            // "summonmount". The pooled list is returned when the using block ends.
            using (ListObjectPool<InstanceUnit.BuffState>.AutoReleaseList lStates = ListObjectPool<InstanceUnit.BuffState>.AllocAutoRelease())
            {
                InstanceUnit.BuffState state = null;
                List<XmdsBuffVirtual> virtuals = null;
                XmdsBuffProperties buffProperties = null;
                BuffTemplate buffDataTemplate = null;
                mUnit.GetAllBuffStatus(lStates);
                if (lStates != null && lStates.Count > 0)
                {
                    for (int i = 0; i < lStates.Count; i++)
                    {
                        state = lStates[i];
                        buffDataTemplate = state.Data;
                        buffProperties = buffDataTemplate.Properties as XmdsBuffProperties;
                        virtuals = buffProperties.GetBuffVirtualList();
                        if (virtuals == null || virtuals.Count == 0)
                        {
                            continue;
                        }
                        for (int j = 0; j < virtuals.Count; j++)
                        {
                            // 魂吸技能都是魂吸
                            UnitBuff unitBuff = virtuals[j] as UnitBuff;
                            if (unitBuff.GetAbilityID() == 20)
                            {
                                mUnit.removeBuff(buffDataTemplate.ID, "summonmount");
                            }
                        }
                    }
                }
            }
        }

        private void OnReceivePlayerAvatarEventB2C(PlayAvatarEventB2C evt)
        { 
            // Replaces the stored avatar list, refreshes the visible data and passes the same
            // event on to the client.
            if (evt != null)
            {
                mProp.ServerData.AvatarList = evt.AvatarList;
                SyncPlayerVisibleData();
                mUnit.queueEvent(evt);
            }
        }

        private void OnReceiveSyncPlayerInventorySizeEventR2B(SyncPlayerInventorySizeEventR2B evt)
        {
            FormatLog("OnReceiveSyncPlayerInventorySizeEventR2B");
            // Stores the new inventory size from the message.
            SetInventorySize(evt.Size);
        }

        //玩家pk等级发生改变
        private void OnReceivePlayerPKLvChangeEventR2B(PlayerPKLevelChangeEventR2B evt)
        {
            // Sets the level directly and leaves the PK value alone. Because mPKInfo is the same
            // object, the next SyncPKValue change recomputes the level from the value and can
            // replace this one.
            FormatLog("OnReceivePlayerPKLvChangeEventR2B");
            mProp.ServerData.UnitPKInfo.CurPKLevel = evt.CurPKLv;
            SyncPlayerVisibleData();
            PlayerPKLvChangeEventB2C lvEvt = new PlayerPKLvChangeEventB2C();
            lvEvt.CurLv = evt.CurPKLv;
            mUnit.queueEvent(lvEvt);
        }

        //玩家pk模式发生改变
        private void OnReceivePlayerPKModeChangeEventR2B(PlayerPKModeChangeEventR2B evt)
        {
            // Stores the new PK mode, which IsMember later reads as the mode that decides allies,
            // and tells the client.
            XmdsVirtual.log.Info("OnReceivePlayerPKLvChangeEventR2B:" + mUnit.PlayerUUID + ", " + evt.CurPKMode);
            mProp.ServerData.UnitPKInfo.CurPKMode = evt.CurPKMode;
            SyncPlayerVisibleData();
            mUnit.queueEvent(new PlayerPKModeChangeEventB2C(mUnit.ID, evt.CurPKMode));
        }
        protected virtual void OnReceivePlayerPKValueChangeEventR2B(PlayerPKValueChangeEventR2B evt)
        {
            FormatLog("OnReceivePlayerPKValueChangeEventR2B");
            // ChangeValue is a change, not a new total, and may be negative. For example, value 5
            // and change -8 are clamped to 0 by SyncPKValue.
            SyncPKValue(mProp.ServerData.UnitPKInfo.CurPKValue + evt.ChangeValue);
        }



        protected virtual void OnRceivePropertyChangeEventR2B(PropertyChangeEventR2B evt)
        {
            FormatLog("OnRceivePropertyChangeOrder");
            // For HP, the potion bonus is added into the event itself. For example, ChangeValue
            // 1000 with potionAddition 0.2 becomes 1200. A Duration above zero hands the whole
            // amount to the recovery task; otherwise it is applied at once.
            bool addHp = false;
            switch (evt.ChangeType)
            {
                case PropertyChangeEventR2B.PropertyChangeType.HP:
                    int potionAdd = (int)(mProp.ServerData.BaseInfo.potionAddition * evt.ChangeValue);
                    evt.ChangeValue += potionAdd;
                    if (evt.Duration > 0)
                    {
                        mHPRecoveryTask.Init(this, evt, true);
                    }
                    else
                    {
                        addHp = AddHP(evt.ChangeValueType, evt.ChangeValue, true);
                    }
                    break;
                case PropertyChangeEventR2B.PropertyChangeType.NPC:
                    // The NPC cure heals the player, the pet and each summon that is alive and
                    // missing HP or MP. One NPCCureEventB2C is queued only if at least one of them
                    // was healed.
                    bool needSyncState = false;
                    if (!mUnit.IsDead() && (mUnit.CurrentHP != mUnit.MaxHP || mUnit.CurrentMP != mUnit.MaxMP))
                    {
                        DoCure();
                        needSyncState = true;
                    }
                    if (mPet != null && !mPet.mUnit.IsDead() && (mPet.mUnit.CurrentHP != mPet.mUnit.MaxHP || mPet.mUnit.CurrentMP != mPet.mUnit.MaxMP))
                    {
                        mPet.DoCure();
                        needSyncState = true;
                    }
                    if (mSummonList != null && mSummonList.Count > 0)
                    {
                        XmdsVirtual_SummonUnit summonVir = null;
                        for (int i = 0; i < mSummonList.Count; i++)
                        {
                            summonVir = mSummonList[i];
                            if (!summonVir.mUnit.IsDead() && (summonVir.mUnit.CurrentHP != summonVir.mUnit.MaxHP || summonVir.mUnit.CurrentMP != summonVir.mUnit.MaxMP))
                            {
                                needSyncState = true;
                                mSummonList[i].DoCure();
                            }
                        }
                    }
                    if (needSyncState)
                    {
                        mUnit.queueEvent(new NPCCureEventB2C());
                    }               
                    break;
            }
        }

        private void OnReceivePetDataChangeEventR2B(PetDataChangeEventR2B evt)
        {
            FormatLog("OnReceivePetDataChangeEventR2B");
            // Add and Replace both rebuild the pet through ChangePet. Delete removes it, and Reset
            // updates the existing pet in place.
            switch (evt.OpType)
            {
                case PetDataChangeEventR2B.PetDataChangeType.Add:
                    ChangePet(evt.Data);
                    break;
                case PetDataChangeEventR2B.PetDataChangeType.Delete:
                    DismissPet();
                    break;
                case PetDataChangeEventR2B.PetDataChangeType.Replace:
                    ChangePet(evt.Data);
                    break;
                case PetDataChangeEventR2B.PetDataChangeType.Reset:
                    UpdatePetData(evt.Data);
                    break;
            }
        }

        private void OnReceivePetBaseInfoChangeEventR2B(PetBaseInfoChangeEventR2B evt)
        {
            FormatLog("OnReceivePetBaseInfoChangeEventR2B");
            UpdatePetBaseInfo(evt.BaseInfo);
        }

        private void OnReceivePetSkillChangeEventR2B(PetSkillChangeEventR2B evt)
        {
            FormatLog("OnReceivePetSkillChangeEventR2B");
            UpdatePetSkillInfo(evt);
        }

        private void OnReceiveTeamInventorySizeChangeEventR2B(TeamInventorySizeChangeEventR2B evt)
        {
            FormatLog("OnReceivePetSkillChangeEventR2B");
            // Stores the team inventory size from the message.
            mProp.ServerData.Prop.CurTeamInventorySize = evt.size;
        }

        private void OnReceivePetPropertyChangeEventR2B(PetPropertyChangeEventR2B evt)
        {
            FormatLog("OnReceivePetPropertyChangeEventR2B");
            // Forwarded to the pet only when there is one; otherwise the message is dropped.
            if (mPet != null)
            {
                mPet.OnRceivePropertyChangeEventR2B(evt.Order);
            }
        }

        private void OnReceivePetFollowModeChangeEventR2B(PetFollowModeChangeEventR2B evt)
        {
            FormatLog("OnReceivePetFollowModeChangeEventR2B");
            // Forwarded to the pet only when there is one; otherwise the message is dropped.
            if (mPet != null)
            {
                mPet.OnReceivePetFollowModeChangeEventR2B(evt);
            }
        }
        #endregion
        #region 任务相关
        private void InitQuestData()
        {
            // With no task data, no quest data is built. A TaskState of "1" marks a quest as in
            // progress; any other state keeps QuestData's default. The attributes are copied as
            // key/value pairs.
            if (mProp.ServerData.Tasks == null)
                return;

            List<QuestData> quests = new List<QuestData>();
            foreach (XmdsQuestData item in mProp.ServerData.Tasks)
            {
                QuestData d = new QuestData(item.TaskID);
                if (item.TaskState == "1")
                {
                    //已经接取未完成
                    d.State = QuestState.QUEST_IN_PROGRESS;
                }
                foreach (QuestAttribute attr in item.Attributes)
                {
                    d.Attributes.Add(attr.Key, attr.Value);
                }
                quests.Add(d);
            }

            // The list only reaches the unit if it is an InstancePlayer.
            if (mUnit is InstancePlayer)
            {
                (mUnit as InstancePlayer).InitQuestData(quests);
            }

        }
        #endregion

        /// <summary>
        /// Applies one HP change in equal ticks, one every CYCLE_TIME milliseconds, driven by
        /// Update from the owner's tick.
        /// </summary>
        public class ItemRecoveryTask
        {
            public const int CYCLE_TIME = 500;//单位ms
            XmdsVirtual mOwner;
            PropertyChangeEventR2B mEvt;
            int mPassTime;
            /// <summary>
            /// Set to -1 so Update does nothing before Init is called.
            /// </summary>
            int mLifeTime = -1;
            int mTimes = 1;
            public ItemRecoveryTask()
            {
            }

            public void Init(XmdsVirtual zv, PropertyChangeEventR2B evt,bool show)
            {
                mOwner = zv;
                mEvt = evt;
                // mPassTime starts at a full cycle, so the first Update after Init applies a tick
                // at once. The lifetime counts down to evt.TimestampMS measured from the current
                // timestamp.
                mPassTime = CYCLE_TIME;
                mLifeTime = (int)(evt.TimestampMS - TimeUtil.GetTimestampMS());
                // Tick count is the duration split into 500 ms steps; for example a 3000 ms
                // duration gives 6 ticks, each adding one sixth of the total HP change; a shorter
                // duration still gives one tick.
                mTimes = Math.Max(1, evt.Duration / CYCLE_TIME);
                // Passed on to AddHP as its third argument on every tick.
                showFloatTips = show;
            }
            private bool showFloatTips = false;
            public void Update(int intervalMS)
            {
                // The task ends only when mLifeTime drops below zero; mTimes sets the size of each
                // tick, not the number of ticks.
                if (IsEnd())
                {
                    return;
                }
                if (mPassTime >= CYCLE_TIME)
                {
                    // Subtracting one cycle keeps any extra time, so the tick rhythm holds even
                    // when intervalMS does not divide 500.
                    mPassTime -= CYCLE_TIME;
                    switch (mEvt.ChangeType)
                    {
                        case PropertyChangeEventR2B.PropertyChangeType.HP:
                            // Each tick adds ChangeValue divided by mTimes as a float. For
                            // example, 1200 over 6 ticks adds 200 per tick.
                            mOwner.AddHP(mEvt.ChangeValueType, (mEvt.ChangeValue * 1f / mTimes), showFloatTips);
                            break;
                    }
                }
                mPassTime += intervalMS;
                mLifeTime -= intervalMS;
            }
            private bool IsEnd()
            {
                return mLifeTime < 0;
            }
        }

    }
}
