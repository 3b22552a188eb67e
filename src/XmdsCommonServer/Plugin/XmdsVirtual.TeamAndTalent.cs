/*
 * Handles the skill, talent and team parts of a unit's virtual layer, and declares the nested
 * handler records used to register skill listeners. Engine callbacks drive the flow: a skill
 * launch dispatches the launch-over event and then charges talent points through the player cache,
 * removals go to the skill helper, and state changes fire skill-end dispatch or dismount the unit.
 * Cooldowns are read and written as absolute millisecond timestamps built from
 * TimeUtil.GetTimestampMS and converted back into pass time on the skill state. Team events
 * rebuild the XmdsTeamVirtual links between a leader and the members present in the same scene.
 * The methods share mPlayerCache, mTeamList, mSkillHelper and the pending mTrySendBuff and
 * mTrySendSpell collections; after DestorySkill the helper is null and the methods that use it
 * must check for that.
 */
using System;
using System.Collections.Generic;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using CommonAI.Data;
using CommonAI.Zone.Helper;
using XmdsCommon.Plugin;
using XmdsCommon.Message;
using CommonLang;
using CommonLang.Concurrent;
using CommonLang.Log;
using System.Linq;
using CommonAI.data;
using XmdsCommonServer.XLS.Data;
using XmdsCommonServer.Message;
using XmdsCommonSkill.Plugin.CardSkill;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using XmdsCommonSkill.Plugin;
using XmdsCommonServer.Plugin.Base;
using XmdsCommonServer.Plugin.Units;



namespace XmdsCommonServer.Plugin
{
    /// <summary>
    /// XmdsVirtual 基类
    /// </summary>
    public partial class XmdsVirtual : VirtualUnitBase, IVirtualUnit
    {
        /// <summary>
        /// Static, so one counter is shared by every XmdsVirtual instance rather than kept per
        /// unit; AtomicInteger keeps concurrent updates consistent.
        /// </summary>
        private static AtomicInteger s_alloc_object_count = new AtomicInteger(0);

        /// <summary>
        /// Static logger shared by all instances; the talent-deduction warning below writes through
        /// it.
        /// </summary>
        public static Logger log = LoggerFactory.GetLogger("XVirtual");

        #region XmdsSkillHelper

        /// <summary>
        /// LaunchSkill事件
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="skill"></param>
        private void OnLaunchSkillHandler(InstanceUnit unit, InstanceUnit.SkillState skill)
        {
            XmdsSkillProperties props = skill.Data.Properties as XmdsSkillProperties;

            // Launch-over listeners run before any talent cost is checked, so they fire even when
            // the cost cannot be paid.
            DispatchLaunchsSkillOverEvent(this, skill);

            //技能释放才检查扣天赋点
            if (mUnit.IsPlayer && skill.ActionIndex <= 0 && (
                GetUnitPro() == XmdsUnitPro.Magic || GetUnitPro() == XmdsUnitPro.PhysicsAttacker))
            {
                // Only players of the Magic or PhysicsAttacker profession reach this point, and
                // only when ActionIndex is 0 or less, so the later steps of a combo chain
                // (ActionIndex > 0) are never charged. A null result means the skill has no talent
                // cost.
                XmdsSkillValue sv = XmdsGlobalData.GetTalentData(skill.Data.ID);
                // Zero and negative costs are skipped, so Talent_Use is only ever called with a
                // positive amount.
                if (sv != null && sv.GetValue() > 0)
                {                    
                    // By now the skill has already launched, so a failed deduction is only logged
                    // and the cast is not undone. Talent_Use also returns false when no player
                    // cache is set.
                    if (!Talent_Use(sv.GetValue()))
                    {
                        // delta is the gap in DateTime ticks since this unit's previous launch;
                        // one tick is 100 ns, so a delta of 5,000,000 means half a second between
                        // casts.
                        long delta = DateTime.Now.Ticks - mPreLaunchTime;
                        log.Warn("天赋扣除异常：" + mUnit.PlayerUUID + ", SceneID: " + mUnit.Parent.GetSceneID() + ", " + delta.ToString());
                    }
                }
            }
            // Updated after every launch, including launches with no talent cost, so the logged
            // delta always measures from the most recent launch of any kind.
            mPreLaunchTime = DateTime.Now.Ticks;
        }
        /// <summary>
        /// 技能加入列表
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="sk"></param>
        private void OnSkillAddHandler(InstanceUnit unit, InstanceUnit.SkillState sk)
        {
        }
        /// <summary>
        /// 移除技能
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="sk"></param>
        private void OnSkillRemoveHandler(InstanceUnit unit, InstanceUnit.SkillState sk)
        {
            // mSkillHelper is null after DestorySkill, so a removal that arrives later is ignored.
            if (mSkillHelper != null)
                mSkillHelper.RemoveSkill(sk);
        }

        /// <summary>
        /// 状态变更
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="old_state"></param>
        /// <param name="new_state"></param>
        private void OnStateChangedHandler(InstanceUnit unit, InstanceUnit.State old_state, InstanceUnit.State new_state)
        {
            // Leaving any skill state, whatever the new state is, dispatches the skill-end event
            // with the state being left.
            if (old_state != null && 
                old_state is InstanceUnit.StateSkill)
            {
                InstanceUnit.StateSkill state = old_state as InstanceUnit.StateSkill;               
                int skillID = state.SkillData.ID;
                DispatchStateSkillEndEvent(this, state);
            }

            // When the unit enters the pick-object state, it is taken off its mount first.
            if (new_state is InstanceUnit.StatePickObject)
            {
                TakeOffMount();
            }
        }

        /// <summary>
        /// 引擎技能命中目标事件
        /// </summary>
        private void OnSkillHitTargetHandler()
        {
        }

        private bool CanAddBuff(ref BuffTemplate buff, XmdsVirtual target)
        {
            bool canAdd = false;
            XmdsBuffProperties props = buff.Properties as XmdsBuffProperties;
            return canAdd;
        }
        #endregion //XmdsSkillHelper

        #region override ISkillable
        /// <summary>
        /// 获取当前技能CD相关数据
        /// </summary>
        /// <returns></returns>
        public XmdsSkillStatusData GetSkillStatusData()
        {
            // Builds a map from skill ID to the absolute millisecond time at which that skill's
            // cooldown ends.
            XmdsSkillStatusData data = new XmdsSkillStatusData();
            data.SkillTimestampMSMap = new HashMap<int, long>();
            long timestampMS = TimeUtil.GetTimestampMS();

            var states = mUnit.SkillStatus;
            foreach (var state in states)
            {
                // A skill in the middle of a combo has ForceIntoCD called on it before its time is
                // read, so this getter can change live skill state and does not only report it.
                if (state.ActionIndex > 0 && state.IsHasNext())
                {                    
                    //处于连招冷却状态
                    state.ForceIntoCD();
                }

                // Skills of type Self are left out of the map.
                if (state.GetSkillType() == XmdsSkillType.Self)
                    continue;

                // End time = now + TotalCDTime − PassTime; for example, now 1,000,000, total 8,000
                // and passed 3,000 give 1,005,000. Once PassTime reaches TotalCDTime, the value is
                // at or before now.
                data.SkillTimestampMSMap.Add(state.ID, timestampMS + state.TotalCDTime - state.PassTime);
            }
            return data;
        }

        /// <summary>
        /// 返回技能的CD结束时间戳
        /// </summary>
        /// <param name="skillID"></param>
        /// <returns></returns>
        public long GetSkillTimestampMS(int skillID)
        {
            // Uses the same formula as GetSkillStatusData for a single skill, and returns 0 when
            // the unit does not have the skill.
            InstanceUnit.SkillState skillState = mUnit.getSkillState(skillID);
            if (skillState != null)
            {
                return TimeUtil.GetTimestampMS() + skillState.TotalCDTime - skillState.PassTime;
            }
            return 0;
        }

        /// <summary>
        /// 计算技能缩减时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        int CalSkillCDTime(long timestamp)
        {
            // This is the inverse of the timestamp formula and turns an absolute end time back
            // into remaining milliseconds: an end of 1,005,000 at now 1,002,000 gives 3,000. An
            // end time in the past gives a negative result.
            long timestampMS = TimeUtil.GetTimestampMS();

            long newCD = timestamp - timestampMS;
            return (int)newCD;
        }
        /// <summary>
        /// 技能CD
        /// </summary>
        /// <param name="skillid"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        InstanceUnit.SkillState SetSkillCD(int skillid, long timestamp)
        {
            InstanceUnit.SkillState state = mUnit.getSkillState(skillid);
            if (state == null)
                return null;

            // A new cooldown is applied only when the remaining time lies in (0, TotalCDTime].
            // With total 8,000 and remaining 3,000, the pass time becomes 5,000. An expired
            // timestamp, or one longer than the full cooldown, leaves the state unchanged, and the
            // state is still returned.
            int newCD = CalSkillCDTime(timestamp);
            if (newCD > 0 &&
                newCD <= state.TotalCDTime)
            {
                state.IsInMutilTime = false;
                mUnit.SetSkillPassTime(skillid, state.TotalCDTime - newCD);
            }
            return state;
        }
        void SetSkillCDDecreasePercent(int skillid, int percent)
        {
            // percent is measured against XmdsDamageCalculator.PERER; a value of 0 returns at once
            // without looking up the skill.
            if (percent == 0)
                return;
            InstanceUnit.SkillState skillState = mUnit.getSkillState(skillid);
            if (skillState == null)
                return;

            int value = skillState.Data.CoolDownMS;
            // Reduction = CoolDownMS × percent / PERER, truncated to int. It is based on the
            // template cooldown, not the current total, so repeated calls each add the same amount
            // instead of compounding. If percent equals PERER, the whole base cooldown is added.
            int modValue = (int)(value * (percent * 1f / XmdsDamageCalculator.PERER));
            // The sign of percent carries through to the amount passed here.
            skillState.AddDecreaseTotalTimeMS(modValue);
        }
        #endregion

        #region override IVirtualUnit
        /// <summary>
        /// 回收技能
        /// </summary>
        public void DestorySkill()
        {
            // The helper is disposed and then set to null, so later handlers and GetBaseSkillID
            // see it as absent.
            if (mSkillHelper != null)
            {
                mSkillHelper.Dispose();
                mSkillHelper = null;
            }
            // Every buff still pending in mTrySendBuff has its buff-virtual list disposed and
            // emptied. Each buff's Properties must be an XmdsBuffProperties.
            foreach (BuffTemplate buff in mTrySendBuff.Values)
            {
                var buffVirtuals = (buff.Properties as XmdsBuffProperties).GetBuffVirtualList();
                foreach (var buffVirtual in buffVirtuals)
                {
                    buffVirtual.Dispose();
                }
                buffVirtuals.Clear();
            }
            // The dictionaries are cleared only after the loop, because changing a Dictionary
            // while enumerating its Values throws InvalidOperationException.
            mTrySendBuff.Clear();
            mTrySendSpell.Clear();
        }
        #endregion

        #region Talent
        /// <summary>
        /// 获取玩家数据接口
        /// </summary>
        /// <returns></returns>
        public virtual IPlayerCache GetPlayerCache()
        {
            // May be null. All the talent methods below treat a null cache as having no talent:
            // Add does nothing, Use returns false, Value and Lv return 0, and Refresh returns
            // false.
            return mPlayerCache;
        }
        /// <summary>
        /// 设置玩家接口缓存
        /// </summary>
        /// <param name="cache"></param>
        public virtual void SetPlayerCache(IPlayerCache cache)
        {
            mPlayerCache = cache;
        }
        /// <summary>
        /// 玩家增加天赋
        /// </summary>
        /// <param name="value"></param>
        public virtual void Talent__Add(int value)
        {
            // Does nothing when no player cache is set.
            if (mPlayerCache != null)
                mPlayerCache.AddTalentValue(value);
        }
        /// <summary>
        /// 玩家使用天赋
        /// </summary>
        /// <param name="value"></param>
        public virtual bool Talent_Use(int value)
        {
            // The cache decides whether the points are available; OnLaunchSkillHandler logs a
            // warning when this returns false.
            if (mPlayerCache != null)
                return mPlayerCache.UseTalentValue(value);
            else
                return false;
        }
        /// <summary>
        /// 当前天赋值
        /// </summary>
        /// <returns></returns>
        public virtual int Talent_Value()
        {
            return mPlayerCache == null ? 0 : mPlayerCache.GetTalentValue();
        }
        /// <summary>
        /// 当前天赋等级
        /// </summary>
        /// <returns></returns>
        public virtual int Talent_Lv()
        {
            return mPlayerCache == null ? 0 : mPlayerCache.GetTalentLv();
        }

        /// <summary>
        /// 完成天赋属性，并根据天赋点刷新天赋属性
        /// 匹配数据源应__init继承方法
        /// notify: 是否刷新到unity
        /// </summary>
        public virtual bool Talent_Refresh(bool notify = true)
        {
            if (mPlayerCache != null)
            {
                // notify is passed through unchanged to the cache's Refresh.
                return mPlayerCache.Refresh(notify);
            }
            return false;
        }
        #endregion

        #region mock skill question
        /// <summary>
        /// 注意：
        /// 当前技能系统在添加和删除技能时直接操作的unit.SkillStatus，
        /// 未提供任何接口，也没有派发任何事件，本接口和示例代码只是约定技能更改的编写规范
        /// 另，在后续升级则直接调用对应接口，对应改写以下示例代码
        /// </summary>
        /// <param name="skillID"></param>
        protected void Mock_RemoveSkill(int skillID)
        {
            // Each Mock_ method wraps an operation code and a skill list in a
            // PlayerSkillChangeEventR2B and sends it through OnPlayerSkillsChanged, the same path
            // an incoming skill-change event takes. For a removal, only the skill ID is filled in.
            PlayerSkillChangeEventR2B evt = new PlayerSkillChangeEventR2B();
            evt.OperateID = PlayerSkillChangeEventR2B.SkillOperate.Remove;
            List<GameSkill> list = new List<GameSkill>();
            GameSkill info = new GameSkill();
            info.SkillID = skillID;
            list.Add(info);
            evt.SkillList = list;
            OnPlayerSkillsChanged(evt);
        }
        /// <summary>
        /// 注意：
        /// 当前技能系统在添加和删除技能时直接操作的unit.SkillStatus，
        /// 未提供任何接口，也没有派发任何事件，本接口和示例代码只是约定技能更改的编写规范
        /// 另，在后续升级则直接调用对应接口，对应改写以下示例代码
        /// </summary>
        /// <param name="skillID"></param>
        protected void Mock_AddSkill(int skillID)
        {
            PlayerSkillChangeEventR2B evt = new PlayerSkillChangeEventR2B();
            evt.OperateID = PlayerSkillChangeEventR2B.SkillOperate.Add;
            List<GameSkill> list = new List<GameSkill>();
            GameSkill info = new GameSkill();
            info.SkillID = skillID;
            // Skills added this way always start at level 1 as Active type.
            info.SkillLevel = 1;
            info.SkillType = XmdsSkillType.Active;
            list.Add(info);
            evt.SkillList = list;
            OnPlayerSkillsChanged(evt);
        }
        /// <summary>
        /// 注意：
        /// 当前技能系统在添加和删除技能时直接操作的unit.SkillStatus，
        /// 未提供任何接口，也没有派发任何事件，本接口和示例代码只是约定技能更改的编写规范
        /// 另，在后续升级则直接调用对应接口，对应改写以下示例代码
        /// </summary>
        /// <param name="list"></param>
        protected void Mock_ResetSkill(List<GameSkill> list)
        {
            // The caller's list is passed as it is, not copied. Reset and Replace differ here only
            // in OperateID.
            PlayerSkillChangeEventR2B evt = new PlayerSkillChangeEventR2B();
            evt.OperateID = PlayerSkillChangeEventR2B.SkillOperate.Reset;
            evt.SkillList = list;
            OnPlayerSkillsChanged(evt);
        }
        /// <summary>
        /// 注意：
        /// 当前技能系统在添加和删除技能时直接操作的unit.SkillStatus，
        /// 未提供任何接口，也没有派发任何事件，本接口和示例代码只是约定技能更改的编写规范
        /// </summary>
        /// <param name="list">替换技能列表</param>
        protected void Mock_ReplaceSkill(List<GameSkill> list)
        {
            PlayerSkillChangeEventR2B evt = new PlayerSkillChangeEventR2B();
            evt.OperateID = PlayerSkillChangeEventR2B.SkillOperate.Replace;
            evt.SkillList = list;
            OnPlayerSkillsChanged(evt);
        }
        #endregion

        #region TeamInfo
        public IList<string> TeamList
        {
            get
            {
                if (mTeamList != null)
                {
                    // Returns a copy, so callers cannot change mTeamList. It returns null rather
                    // than an empty list when no team info has been received.
                    return new List<string>(mTeamList);
                }
                else
                {
                    return null;
                }
            }
        }
        public int TeamListCount
        {
            get
            {
                // A team list that was never set counts as 0 members.
                return mTeamList == null ? 0 : mTeamList.Count;
            }
        }
        /// <param name="evt"></param>
        protected void OnReceiveTeamInfoEventR2B(TeamInfoEventR2B evt)
        {
            // The incoming list object is stored by reference and the same object is sent to the
            // client event, so later changes to evt.UUIDList would show in both places.
            mTeamList = evt.UUIDList;
            PlayerTeamIntoEventB2C teamEvt = new PlayerTeamIntoEventB2C();
            teamEvt.Members = mTeamList;
            mUnit.queueEvent(teamEvt);
        }

        /// <summary>
        /// Handles three cases by leader ID: empty means this player is leaving, this player's own
        /// UUID means it is the leader, and any other ID makes it a member of that leader's team.
        /// mUnit must be an XmdsInstancePlayer.
        /// </summary>
        protected void OnReceiveTeamDataEventR2B(TeamDataEventR2B evt)
        {
            if(evt == null){
                return;
            }
            string leaderId = evt.LeaderId;
            XmdsInstancePlayer p = mUnit as XmdsInstancePlayer;
            // On leaving, a leader only clears the team's leader slot, while a member is removed
            // from the member list. In both cases the link to the team is dropped and auto-follow
            // is switched off by sending stateFollow 0.
            if(leaderId == null || string.IsNullOrEmpty(leaderId))
            {
                //这是一个离队事件,离队人的LeaderId描述为NULL或者为""
                p.Leader = null;
                if (p.TeamVirtual != null) {
                    if (p.TeamVirtual.TeamLeader == p) {
                        p.TeamVirtual.TeamLeader = null;
                    } else {
                        p.TeamVirtual.removeMember(p);
                    }
                    p.TeamVirtual = null;
                }
                //取消跟随
                SetAutoFollowB2C followEvt = new SetAutoFollowB2C();
                followEvt.stateFollow = 0;
                p.queueEvent(followEvt);
                return;
            }

            if (p.PlayerUUID == leaderId)
            {
                XmdsTeamVirtual vir = p.TeamVirtual;
                if(vir == null){
                    // The first data for this leader creates the team object. Later updates go
                    // through changeLeader with the full event.
                    vir = XmdsTeamVirtual.createTeamVirtual(p);
                    p.TeamVirtual = vir;
                }else{
                    p.TeamVirtual.changeLeader(p, evt);
                }
                // Members not found in this scene, because getPlayerByUUID returned null or the
                // unit is not an XmdsInstancePlayer, are skipped without error.
                foreach (TeamMemberEventR2B item in evt.TeamMembers)
                {
                    string pId = item.uuid;
                    XmdsInstancePlayer cp = mUnit.Parent.getPlayerByUUID(pId) as XmdsInstancePlayer;
                    if(cp != null)
                    {
                        //自己初始化时应为单人队伍
                        if (pId == leaderId) {
                            vir.addMember(cp);
                            continue;
                        }
                        cp.TeamVirtual = vir;
                        // Only a followLeader value of 1 means follow; any other value turns
                        // following off.
                        bool nextState = item.followLeader == 1 ? true : false;
                        bool oldState = cp.canFollowTeam;
                        cp.canFollowTeam = nextState;
                        vir.addMember(cp);
                        if (nextState)
                        {
                            // A member who starts following has guard cancelled before accepting
                            // follow, so it does not guard while following.
                            if (cp.IsGuard) {
                                cp.cancelGuard();
                            }
                            vir.acceptAutoFollow(cp);
                        }
                        else
                        {
                            vir.cancelAutoFollow(cp);
                        }
                        //如果跟随状态发生变化，则取消当前守护状态
                        if (oldState != nextState && cp.IsGuard) {
                            //玩家死亡时，跳过取消守护
                            if (!p.IsDead()) {
                                cp.cancelGuard();
                            }
                        }
                    }
                }
                // Auto-follow is recalculated once, after every member entry has been handled.
                vir.changeMemberAutoFollow();
            }
            else
            {
                // In the member case nothing changes unless the leader is in the same scene;
                // otherwise p keeps its previous team link.
                XmdsInstancePlayer leader = mUnit.Parent.getPlayerByUUID(leaderId) as XmdsInstancePlayer;
                if(leader != null)
                {
                    if (leader.TeamVirtual == null) {
                        leader.TeamVirtual = XmdsTeamVirtual.createTeamVirtual(leader);
                    } else {
                        leader.TeamVirtual.changeLeader(leader, evt);
                    }
                    // The member shares the leader's XmdsTeamVirtual object rather than holding
                    // its own.
                    p.TeamVirtual = leader.TeamVirtual;
                    //设置自己的队伍
                    foreach (var item in evt.TeamMembers)
                    {
                        // Only this player's own entry is processed, followed by a break. If the
                        // entry is missing, p is linked to the team but never added as a member.
                        if (item.uuid != p.PlayerUUID) continue;
                        bool nextState = item.followLeader == 1 ? true : false;
                        bool oldState = p.canFollowTeam;
                        p.canFollowTeam = nextState;
                        p.TeamVirtual.addMember(p);
                        if (nextState)
                        {
                            p.TeamVirtual.acceptAutoFollow(p);
                        }
                        else
                        {
                            p.TeamVirtual.cancelAutoFollow(p);
                        }

                        //如果跟随状态发生变化，则取消当前守护状态
                        if (oldState != nextState && p.IsGuard) {
                            //玩家死亡时，跳过取消守护
                            if (!leader.IsDead()) {
                                p.cancelGuard();
                            }
                        }
                        p.TeamVirtual.changeMemberAutoFollow();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 检查指定玩家是否在本人队伍
        /// 包含本人
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public virtual bool IsTeamMember(string uuid)
        {
            // The player's own UUID always counts as a team member, even when there is no team
            // list.
            if (uuid == GetPlayerUUID())
            {
                return true;
            }
            // A null team list means no team, so every other UUID returns false.
            if (mTeamList != null && mTeamList.Contains(uuid))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 检查指定玩家是否在本人队伍
        /// 包含本人
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public virtual bool IsTeamMember(InstanceUnit unit)
        {
            // unit.Virtual must be an XmdsVirtual for the UUID lookup to work.
            string uuid = (unit.Virtual as XmdsVirtual).GetPlayerUUID();
            return IsTeamMember(uuid);
        }
        /// <summary>
        /// 检查指定公会成员
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual bool IsGuildMember(string id)
        {
            // A player with a null or empty guild ID never matches, even when id is also empty.
            string guildID = GetGuildID();
            if (string.IsNullOrEmpty(guildID))
            {
                return false;
            }
            else
            {
                return guildID == id;
            }
        }

        /// <summary>
        /// 检查是否是指定服务器

        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual bool IsServerMember(int id)
        {
            int serverID = GetServerID();
            return serverID == id;
        }

        public virtual int GetBaseSkillID()
        {
            // Returns 0 when the skill helper is absent, for example after DestorySkill.
            return SkillHelper == null ? 0 : SkillHelper.GetBaseSkillID();
        }

        /// <summary>
        /// 检查是否是指定玩家阵营

        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual bool IsCampMember(int type)
        {
            // Compares the given type directly with this unit's force ID.
            int forceID = GetForceID();
            return type == forceID;
        }
        /// <summary>
        /// 检查是否是盟友
        /// 以master为基数
        /// </summary>
        /// <param name="target"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public virtual bool IsAllies(XmdsVirtual target, SkillTemplate.CastTarget expectTarget, AttackReason reason)
        {
            // expectTarget and reason do not affect the result. The check goes to IsMember with
            // the current PK mode and counts the unit itself as an ally.
            bool includeSelf = true;
            return IsMember(target, GetCurPKMode(), includeSelf);
        }
        
        /// <summary>
        /// 检查是否是同一相同阵营
        /// 以master为基数
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public virtual bool IsMember(XmdsVirtual target, PKMode mode, bool includeSelf, bool onlyForTeam = false)
        {
            //以force为检查依据

            bool result = mUnit.Force == target.mUnit.Force;
            // The result depends only on Force equality and includeSelf; mode and onlyForTeam do
            // not change it here. With includeSelf false, the same unit is excluded.
            if (result && !includeSelf && mUnit == target.mUnit)
            {
                result = false;
            }
            return result;
        }
        #endregion //TeamInfo

        #region GM指令
        public static readonly int Coefficient_HPRebornTime = 5000;
        public static readonly float Coefficient_CombatHPReborn = 1f;        

        #endregion //GM指令

        #region About buffs
        /// <summary>
        /// Pairs an attribute type and an amount with OpType, which marks Value as a flat amount or
        /// a percentage. The bound buff ID is fixed at construction and can be read only through
        /// GetBindBuffID.
        /// </summary>
        public class PropChangeOperation
        {
            public enum OperateType : byte
            {
                Value,
                Percent,
            }
            public XmdsVirtual.UnitAttributeType Type;
            public int Value;
            public OperateType OpType;
            private int mBindBuffID;
            /// <param name="buffID"></param>
            public PropChangeOperation(int buffID)
            {
                mBindBuffID = buffID;
            }
            /// <returns></returns>
            public int GetBindBuffID()
            {
                return mBindBuffID;
            }
            /// <returns></returns>
            public override string ToString()
            {
                // Formats as "[buffID, Type, Value, OpType]", with the enums printed by their
                // member names.
                return "[" + mBindBuffID + ", " + Type + ", " + Value + ", " + OpType + "]";
            }
        }


        #endregion //About buffs

        #region handle
        /// <summary>
        /// These are const, so their values are compiled into every assembly that reads them, and
        /// changing one means rebuilding those assemblies as well.
        /// </summary>
        public class GamePropLimit
        {
            public const int AttackSpeed_Down = -5000;
            public const int AttackSpeed_Up = 25000;

            public const int MoveSpeed = 4000;
            public const int SkillLaunchSpeed = 5000;

            public const int DamageRemit = 5000;
            public const int CtrlTimeReduce = 5000;

            public const int SkillDamageAdd = 5000;
            public const int HealthAddition = 5000;
            public const int CtrlAddition = 5000;
        }

        /// <summary>
        /// 攻击结果
        /// </summary>
        public struct AtkResult
        {
            /// <summary>
            /// 技能仇恨
            /// </summary>
            public int ThreatValue { get; set; }

            /// <summary>
            /// 仇恨值修正值
            /// </summary>
            public int ThreatValueChangePer { get; set; }

            /// <summary>
            /// 仇恨值加值/减值    
            /// </summary>
            public int ThreatValueChangeModify { get; set; }

            /// <summary>
            /// 破防值
            /// </summary>
            public int breakShieldValue;
        }

        /// <summary>
        /// Base for every listener record. It holds the registering skill and a listen-all flag,
        /// both readonly and set once in the constructor; each subclass adds its own listener
        /// interface.
        /// </summary>
        public abstract class IHandle
        {
            public readonly GameSkill m_skill;
            /// <summary>
            /// The false initializer is always overwritten by the constructor.
            /// </summary>
            public readonly bool mListenAll = false;

            /// <param name="skill"></param>
            public IHandle(GameSkill skill, bool listenAll) 
            {
                m_skill = skill;
                mListenAll = listenAll;
            }
        }
        /// <summary>
        /// 技能触发Ontiip
        /// </summary>
        public class OnHitHandler : IHandle
        {
            /// <summary>
            /// 监听句柄
            /// </summary>
            public readonly IOnHit m_hit;
            /// <summary>
            /// 技能数值备份
            /// </summary>
            public int startDmgData;
            /// <summary>
            /// 监听所有
            /// </summary>
            public readonly bool ListenAllSkill = false;

            /// <param name="hit"></param>
            /// <param name="skill"></param>
            /// <param name="listenAll"></param>
            public OnHitHandler(IOnHit hit, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hit = hit;
                // Holds the same value as the inherited mListenAll, since both come from
                // listenAll.
                ListenAllSkill = listenAll;
            }
        }
        /// <summary>
        /// Always registered with listen-all true, and the flag cannot be set by callers.
        /// </summary>
        class OnBuffEventHandler : IHandle
        {
            public readonly IOnBuffEvent m_tg = null;
            public readonly BuffEventType m_type;
            public OnBuffEventHandler(IOnBuffEvent tg, BuffEventType type, GameSkill skill)
                : base(skill, true)
            {
                m_tg = tg;
                m_type = type;
            }
        }
        /// <summary>
        /// 加减伤计算
        /// </summary>
        public class OnCalDmageHandler : IHandle
        {
            /// <summary>
            /// 计算
            /// </summary>
            public readonly ICalDamage m_cal = null;
            /// <summary>
            /// 技能数值ID
            /// </summary>
            public readonly int skillDamageID = 0;
            /// <summary>
            /// skillDamageID is also what ToString returns, so log output shows this ID.
            /// </summary>
            public OnCalDmageHandler(ICalDamage tg, GameSkill skill, bool listenAll, int skillDamageID)
            : base(skill, listenAll)
            {
                m_cal = tg;
                this.skillDamageID = skillDamageID;
            }

            public override string ToString()
            {
                return skillDamageID.ToString();
            }
        }

        /// <summary>
        /// 施法完成
        /// </summary>
        class OnLaunchSkillOverHandler : IHandle
        {
            /// <summary>
            /// 计算
            /// </summary>
            public readonly ILaunchSkillOver m_hand = null;
            public OnLaunchSkillOverHandler(ILaunchSkillOver tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        /// <summary>
        /// 点选目标
        /// </summary>
        class OnGetAtkTargetHandler : IHandle
        {
            /// <summary>
            /// 计算
            /// </summary>
            public readonly IGetAtkTarget m_hand = null;
            public OnGetAtkTargetHandler(IGetAtkTarget tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        /// <summary>
        /// 获取技能数值
        /// </summary>
        class OnGetSkillDamageInfo : IHandle
        {
            public readonly IGetSkillDamageInfo m_hand = null;
            public OnGetSkillDamageInfo(IGetSkillDamageInfo tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        /// <summary>
        /// 状态技能结束
        /// </summary>
        class OnStateSkillEnd : IHandle
        {
            public readonly IStateSkillEnd m_hand = null;
            public OnStateSkillEnd(IStateSkillEnd tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        class OnTryAddBuff : IHandle
        {
            public readonly ITryAddBuffEvent m_hand = null;
            public OnTryAddBuff(ITryAddBuffEvent tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        class OnRemoveBuff : IHandle
        {
            public readonly IRemoveBuffEvent m_hand = null;
            public readonly int buffID;
            /// <summary>
            /// Has no skill; the buff ID is what identifies this listener.
            /// </summary>
            public OnRemoveBuff(IRemoveBuffEvent tg, int buffID, bool listenAll)
                : base(null, listenAll)
            {
                m_hand = tg;
                this.buffID = buffID;
            }
        }
        class OnSendSpellOverEvent : IHandle
        {
            public readonly ISendSpellOverEvent m_hand = null;
            public readonly int mListSpellId;
            /// <summary>
            /// listenAll defaults to false when it is not given.
            /// </summary>
            public OnSendSpellOverEvent(ISendSpellOverEvent tg, int spellId, GameSkill sk, bool listenAll = false)
                : base(sk, listenAll)
            {
                m_hand = tg;
                mListSpellId = spellId;
            }
        }
        class OnTrySendSpell : IHandle
        {
            public readonly ITrySendSpellEvent m_hand = null;
            public readonly int mListenSpellId;
            public OnTrySendSpell(ITrySendSpellEvent tg, GameSkill skill, int listenSpellId, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
                mListenSpellId = listenSpellId;
            }
        }
        class OnTryLaucnSkill : IHandle
        {
            public readonly ITryLaunchSkillEvent m_hand = null;
            public OnTryLaucnSkill(ITryLaunchSkillEvent tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        class OnTriggerPetSkill : IHandle
        {
            public readonly ITriggerPetSkillEvent m_hand = null;
            public OnTriggerPetSkill(ITriggerPetSkillEvent tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        class OnCalThreatValue : IHandle
        {
            public readonly ICalThreadValue m_hand = null;
            public OnCalThreatValue(ICalThreadValue tg, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = tg;
            }
        }
        class OnSkillBlockEvnet : IHandle
        {
            public readonly ISkillBlockEvent m_hand = null;
            public OnSkillBlockEvnet(ISkillBlockEvent handler, GameSkill skill, bool listenAll)
                : base(skill, listenAll)
            {
                m_hand = handler;
            }
        }
        class OnAddOtherHPEvnet : IHandle
        {
            public readonly IAddOtherHPEvent m_hand = null;
            /// <summary>
            /// Always passes listen-all true to the base.
            /// </summary>
            public OnAddOtherHPEvnet(IAddOtherHPEvent handler, GameSkill skill)
                : base(skill, true)
            {
                m_hand = handler;
            }
        }
        protected class OnShareMasterDmgEvent : IHandle
        {
            public readonly IShareMasterDmgEvent m_hand = null;
            /// <summary>
            /// Always passes listen-all true to the base.
            /// </summary>
            public OnShareMasterDmgEvent(IShareMasterDmgEvent handler, GameSkill skill)
                : base(skill, true)
            {
                m_hand = handler;
            }
        }
        class OnReduceOtherMpEvnet : IHandle
        {
            public readonly IReduceOtherMpEvent m_hand = null;
            /// <summary>
            /// Always passes listen-all true to the base.
            /// </summary>
            public OnReduceOtherMpEvnet(IReduceOtherMpEvent handler, GameSkill skill)
                : base(skill, true)
            {
                m_hand = handler;
            }
        }

        class OnTryAddCardBallEvent : IHandle
        {
            public readonly CreateCardBallSource mType;
            public readonly ITryAddCardBallEvent m_hand = null;
            /// <summary>
            /// Has no skill; this record is identified by the card-ball source type.
            /// </summary>
            public OnTryAddCardBallEvent(ITryAddCardBallEvent handler, CreateCardBallSource type, bool listenAll = false)
                : base(null, listenAll)
            {
                m_hand = handler;
                mType = type;
            }
        }
        /// <summary>
        /// 引导伤害
        /// </summary>
        class OnTriggerCardSkillEvent : IHandle
        {
            public readonly CardType mPointCardType;
            public readonly ITriggerCardSkillEvent m_hand = null;
            public OnTriggerCardSkillEvent(ITriggerCardSkillEvent handler, GameSkill info, CardType cardType, bool listenAll = false)
                : base(info, listenAll)
            {
                m_hand = handler;
                mPointCardType = cardType;
            }
        }
        class OnKillOtherUnitEvent : IHandle
        {
            public readonly int maType;
            public readonly IOnKillOtherUnitEvent m_hand = null;
            /// <summary>
            /// listen-all is always false for this record.
            /// </summary>
            public OnKillOtherUnitEvent(IOnKillOtherUnitEvent handler, GameSkill info, int type)
                : base(info, false)
            {
                m_hand = handler;
                maType = type;
            }
        }
        #endregion

        public partial class XmdsSkillHelper
        {
            internal List<UnitPassiveSkill> mPassiveSkills = null;
            internal List<UnitSkill> mActiveSkills = null;
            SkillTemplate mBaseSkill = null;
            HashMap<int, GameSkill> mSkillMap = null;
            HashMap<int, SkillTemplate> mActiveSkillTemplateMap = null;
            XmdsVirtual mOwner = null;

            /// <summary>
            /// Only the active template map and the active skill list are created here. The passive
            /// list, base skill, skill map and owner stay null after construction.
            /// </summary>
            public XmdsSkillHelper()
            {
                if (mActiveSkillTemplateMap == null)
                {
                    mActiveSkillTemplateMap = new HashMap<int, SkillTemplate>();
                }
                if (mActiveSkills == null)
                {
                    mActiveSkills = new List<UnitSkill>();
                }
            }
        }
    }
}
