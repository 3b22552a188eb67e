/*
 * Extends the base player unit with auto-battle (guard) targeting, auto pickup of items, team
 * following, quest scripts, movement and action locks, a readiness gate and a damage-rank query.
 * Each server tick, onUpdate runs the lock timers, a deferred stop-skill request, team-follow
 * checks and stuck-move detection. updateGuard and doSomething then pick the next state in a fixed
 * priority order. Both share mXmdsFocusTarget, mFocusPickItem, lastAttackUnit and the leader
 * fields, which many methods reset together. Until PlayerReady is called the unit stays invisible
 * and invincible, and moveToLeader is deferred until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using CommonAI.Zone;
using CommonAI.Data;
using CommonLang.Vector;
using CommonLang;
using XmdsCommon.Plugin;
using XmdsCommon.Message;
using XmdsCommonServer.Plugin.Quest;
using CommonAI.Zone.Helper;
using CommonAI.Zone.ZoneEditor;
using CommonLang.Concurrent;
using XmdsLog;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin.Scene;

namespace XmdsCommonServer.Plugin.Units
{
    public class XmdsInstancePlayer : InstancePlayer
    {
        /// <summary>
        /// Mock state that forces attacks on one unit. While it is set, updateGuard keeps
        /// re-entering it ahead of all other guard logic.
        /// </summary>
        protected XmdsInstanceUnitStateMachine.XmdsInstanceUnitStateMock mMockTarget;
        /// <summary>
        /// Local time in ms before which DoAutoPick will not search for another item, unless it is
        /// told to ignore the interval.
        /// </summary>
        private long mNextAutoFindPickItemTime;

        /// <summary>
        /// Current follow-and-attack state chosen by auto-battle. It is null when there is no
        /// focus, and is cleared by cleanFocus, Disposing and the follow logic.
        /// </summary>
        private XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack mXmdsFocusTarget;
        /// <summary>
        /// Scene data ID captured at creation. It keys this player's entry in CreateInfoMap so the
        /// finalizer can decrement the same counter.
        /// </summary>
        private int zoneID;
        /// <summary>
        /// Number of consecutive update ticks in Move status with an unchanged position, used by
        /// UpdateAndModifyErrorData.
        /// </summary>
        private int mNotMoveTimes;
        /// <summary>
        /// Action deferred until PlayerReady runs. moveToLeader stores itself here when called
        /// before the player is ready.
        /// </summary>
        private Action readyAction;

        public enum GuardMode
        {
            Mode_Point, //原地警戒，范围可能有修改
            Mode_Map //自动寻找周围，直到离开地图范围，失败
        }

        /// <summary>
        /// Separator between fields of the guard reason string parsed by ParseGuardActionReason.
        /// </summary>
        private const char SPLIT = ':';
        /// <summary>
        /// Number of failed searches for listed targets before the target list is dropped and any
        /// enemy may be chosen.
        /// </summary>
        private const int MAX_AUTO_GUARD_TARGET_TIMES = 500;
        /// <summary>
        /// Static per-zone counters of created players, shared by all instances. It is guarded by
        /// locking on itself because the finalizer that decrements it can run on another thread.
        /// </summary>
        private static HashMap<int, AtomicInteger> CreateInfoMap = new HashMap<int, AtomicInteger>();

        /// <summary>
        /// Guard mode applied by findGuardTarget. It persists across guard toggles unless a reason
        /// string names a new mode.
        /// </summary>
        private GuardMode mCurGuardMode = GuardMode.Mode_Point;
        /// <summary>
        /// Anchor of the search in point mode. It is set from the player's position when guard is
        /// entered in point mode or auto-fight begins.
        /// </summary>
        private Vector2 mGuardPos = new Vector2();
        /// <summary>
        /// Full action lock. While non-null, onAction drops every action, and upateLock clears it
        /// once it expires.
        /// </summary>
        private TimeExpire<int> mLockTime;
        /// <summary>
        /// Scene ID sent with a cross-server transfer request in place of a real scene.
        /// </summary>
        private static int DEFAULT_CROSS_SERVER_ID = -999;

        /// <summary>
        ///  停止释放技能，当自动战斗时，按空格键收刀
        /// </summary>
        private bool mDoStopSkill = false;

        /// <summary>
        /// 自动战斗，攻击目标列表，按顺序来，打完第一个才能打下一个
        /// </summary>
        private List<int> mAutoGuardTargetList = new List<int>();
        /// <summary>
        /// 多少次查询不到，就清单
        /// </summary>
        private int mAutoGuardTargetTimes = 0;

        /// <summary>
        /// Movement-only lock set by BuffMoveLock. While non-null, only axis and move actions are
        /// dropped.
        /// </summary>
        private TimeExpire<int> mBuffLockMoveTime;

        /// <summary>
        /// Readiness gate. Until it is true, the player is invisible and invincible, and follow and
        /// move-to-leader requests are held back.
        /// </summary>
        private bool mIsReady = false;

        /// <summary>
        /// Set only for players created in the editor. It lets SendBotTestAutoFight switch guard
        /// on.
        /// </summary>
        private bool mBotTestAutoFight = false;
        /// <summary>
        /// Search radius for guard targets. mGuardSearchRangeExt holds its square so distance
        /// checks can compare squared distances without a square root.
        /// </summary>
        private int mGuardSearchRange = XmdsConfig.Instance.NORMALSCENE_AUTO_GUARD_RANGE;
        private int mGuardSearchRangeExt = XmdsConfig.Instance.NORMALSCENE_AUTO_GUARD_RANGE * XmdsConfig.Instance.NORMALSCENE_AUTO_GUARD_RANGE;
        /// <summary>
        /// Position recorded at the start of a run of Move ticks, used to detect a unit that is
        /// moving without changing position.
        /// </summary>
        private Vector2 mLastMovePos = new Vector2();
        private long mLastAutoAttackTime = 0;
        /// <summary>
        /// Enemy remembered when a skill needing a different target type takes over. updateGuard
        /// resumes attacking it while it stays active.
        /// </summary>
        private InstanceUnit lastAttackUnit = null;

        /// <summary>
        /// Running quest scripts keyed by quest ID. Each one is offered incoming actions and is
        /// disposed on removal or when the unit is disposed.
        /// </summary>
        private HashMap<string, QuestScript> mQuestScript = new HashMap<string, QuestScript>();

        private XmdsTeamVirtual mTeamVirtual;
        private byte mFollowIndex;
        /// <summary>
        /// When true, this member follows the team leader and may be auto-switched between guard
        /// and follow by the update loop.
        /// </summary>
        public bool canFollowTeam = false;
        protected XmdsInstancePlayer leadingMan;
        public XmdsInstancePlayer Leader
        {
            get { return leadingMan; }
            // Setting a different leader retargets the existing follow state, or creates one with
            // distance 300 on first use. Setting null drops the follow state, so code that reads
            // stateFollow must handle null.
            set
            {
                if (leadingMan != value)
                {
                    leadingMan = value;
                    if (leadingMan == null)
                    {
                        stateFollow = null;
                    }
                    else
                    {
                        if (stateFollow == null)
                        {
                            stateFollow = new StateFollowLeader(this, leadingMan, 300);
                        }
                        else
                        {
                            stateFollow.Leader = leadingMan;
                        }
                    }
                }
            }
        }

        public StateFollowLeader stateFollow = null;

        /// <summary>
        /// Editor-created players are ready at once and may auto-fight. Bot-test templates are
        /// ready at once but do not auto-fight. Others wait for PlayerReady. The creation counter
        /// and the drama-end handler are set up for every player.
        /// </summary>
        public XmdsInstancePlayer(InstanceZone zone, UnitInfo info, String name, int force, int alliesForce, int level)
                : base(zone, info, name, force, level, alliesForce)
        {
            mCheckGuard.FirstTimeEnable = true;

            if (TemplateManager.IsEditor)
            {
                mIsReady = true;
                mBotTestAutoFight = true;
            }
            else if ((Info.Properties as XmdsUnitProperties).BotTestTemplate)
            {
                mIsReady = true;
            }
            OnPlayerCreate();

            this.OnHandleAction += new HandleActionHandler(OnActionHandle);
        }
        /// <summary>
        /// Starting auto-fight also turns guard on and anchors the point-mode guard position at the
        /// current location.
        /// </summary>
        public override void doEnterAutoFight()
        {
            base.doEnterAutoFight();
            this.IsGuard = true;
            mGuardPos.SetX(this.X);
            mGuardPos.SetY(this.Y);

        }
        /// <summary>
        /// Clears the unit's AOI status when a drama-end action names the same ID as the current
        /// AOI. For a player AOI the ID is compared with QuestId, and for a drama AOI it is
        /// compared with darmaId. Other AOI types and mismatched IDs are left unchanged.
        /// </summary>
        private static void OnActionHandle(InstanceUnit unit, ObjectAction act)
        {
            if (act is PlayerDramaEndAction && unit.AoiStatus != null)
            {
                string tid = (act as PlayerDramaEndAction).dramaId;
                if (unit.AoiStatus is XmdsPlayerAOI)
                {
                    if ((unit.AoiStatus as XmdsPlayerAOI).QuestId == tid)
                    {
                        unit.setAoiStatus(null);
                    }
                }
                else if (unit.AoiStatus is DarmaAOI)
                {
                    if ((unit.AoiStatus as DarmaAOI).darmaId == tid)
                    {
                        unit.setAoiStatus(null);
                    }
                }
            }
        }
        /// <summary>
        /// Resets both the listed targets and the miss counter, so a new list starts with a full
        /// budget of MAX_AUTO_GUARD_TARGET_TIMES misses.
        /// </summary>
        private void clearAutoGuardTargetList()
        {
            if (mAutoGuardTargetList != null)
            {
                mAutoGuardTargetList.Clear();
            }

            mAutoGuardTargetTimes = 0;
        }
        /// <summary>
        /// Disposes every quest script and drops the target references before the base disposal
        /// runs.
        /// </summary>
        protected override void Disposing()
        {
            foreach (KeyValuePair<string, QuestScript> pair in mQuestScript)
            {
                pair.Value.Dispose();
            }
            clearAutoGuardTargetList();

            mXmdsFocusTarget = null;
            lastAttackUnit = null;
            base.Disposing();
        }

        /// <summary>
        /// Marks the player ready and runs any deferred action, such as a pending moveToLeader. The
        /// action stays stored after it runs.
        /// </summary>
        public void PlayerReady()
        {
            mIsReady = true;
            if (readyAction != null)
                readyAction();
        }
        public bool IsPlayerReady()
        {
            return mIsReady;
        }
        public override bool IsVisible
        {
            get
            {
                return base.IsVisible && mIsReady;
            }
        }
        public override bool IsInvincible
        {
            get
            {
                // Not-ready players cannot be harmed regardless of the base state.
                return !mIsReady || base.IsInvincible;
            }

        }
        public XmdsVirtual_Player VirtualPlayer { get { return Virtual as XmdsVirtual_Player; } }

        public bool CanPickDropableItem
        {
            get
            {
                // VirtualInventorySize is used as the count of free slots, so this is true when at
                // least one slot is free.
                return VirtualPlayer.VirtualInventorySize >= 1;
            }
        }
        public QuestScript GetQuestScript(string quest_id)
        {
            return mQuestScript.Get(quest_id);
        }
        public IList<QuestScript> GetAllQuestScript()
        {
            return new List<QuestScript>(mQuestScript.Values);
        }
        /// <summary>
        /// Registers a quest script and calls Init before Start. If a script already exists for the
        /// ID, an error is logged and the old script is disposed and removed first, so the new one
        /// replaces it.
        /// </summary>
        public void SetQuestScript(string quest_id, int questType, QuestScript script)
        {
            if (mQuestScript.ContainsKey(quest_id))
            {
                XmdsVirtual.FormatLog(LogLevel.ERROR, "SetQuestScript Error : ContainsKey" + quest_id);
                RemoveQuestScript(quest_id);
            }
            mQuestScript.Add(quest_id, script);
            script.Init(quest_id, questType, this);
            script.Start();
        }
        public void RemoveQuestScript(string quest_id)
        {
            QuestScript script = mQuestScript.Get(quest_id);
            if (script != null)
            {
                script.Dispose();
                mQuestScript.Remove(quest_id);
            }
        }
        /// <summary>
        /// Returns a copy, so callers can iterate while quests change.
        /// </summary>
        public List<QuestData> GetQuests() { return new List<QuestData>(mQuests.Values); }
        public bool IsLock
        {
            get
            {
                return mLockTime != null;
            }
        }
        /// <summary>
        /// Keeps the squared range in step with the radius. For example, a radius of 8 gives 64.
        /// </summary>
        public void SetGuardSearchRange(int v)
        {
            mGuardSearchRange = v;
            mGuardSearchRangeExt = mGuardSearchRange * mGuardSearchRange;
        }
        /// <summary>
        /// Locks all actions. The player is idled first, then the lock is replaced only if the new
        /// time exceeds the current expire time. For example, with a lock whose ExpireTimeMS is
        /// 3000, Lock(2000) keeps the existing lock and Lock(5000) replaces it.
        /// </summary>
        public void Lock(int timeMS)
        {
            startIdle(false);
            if (mLockTime != null && mLockTime.ExpireTimeMS >= timeMS)
            {
                return;
            }
            mLockTime = new TimeExpire<int>(timeMS);
        }

        /// <summary>
        /// Advances the lock by one zone update interval and clears it once TimeExpire reports
        /// expiry.
        /// </summary>
        private void upateLock()
        {
            if (mLockTime != null && mLockTime.Update(Parent.UpdateIntervalMS))
            {
                mLockTime = null;
            }
        }
        public bool IsBuffLockMove
        {
            get
            {
                return mBuffLockMoveTime != null;
            }
        }
        /// <summary>
        /// 锁住不能移动一段时间
        /// </summary>
        /// <param name="timeMS"></param>
        public void BuffMoveLock(int timeMS)
        {
            startIdle(false);
            if (mBuffLockMoveTime != null && mBuffLockMoveTime.ExpireTimeMS >= timeMS)
            {
                return;
            }
            mBuffLockMoveTime = new TimeExpire<int>(timeMS);
        }
        private void UpdateBuffMoveLock()
        {
            if (mBuffLockMoveTime != null && mBuffLockMoveTime.Update(Parent.UpdateIntervalMS))
            {
                mBuffLockMoveTime = null;
            }

        }
        /// <summary>
        /// After the base update, it advances both lock timers, applies any pending skill stop,
        /// runs the team-follow checks and then the stuck-move check.
        /// </summary>
        protected override void onUpdate(bool slowRefresh)
        {
            base.onUpdate(slowRefresh);
            upateLock();
            UpdateBuffMoveLock();
            UpdateDoStopSkill();
            updateFollowTeam();
            UpdateAndModifyErrorData();
        }
        /// <summary>
        /// An active full lock discards every action. A buff move lock discards only axis and move
        /// actions. All other handling happens after the base class has processed the action.
        /// </summary>
        protected override void onAction(ObjectAction act)
        {
            if (IsLock)
                return;
            if (act is UnitAxisAction || act is UnitMoveAction)
            {
                if (IsBuffLockMove)
                {
                    return;
                }
            }

            base.onAction(act);

            if (IsDead())
            {
                if (act is PlayerTestamentChangeEventAction)
                {
                    PlayerTestamentChangeEventAction testamentAct = act as PlayerTestamentChangeEventAction;
                    ChangeTestament(testamentAct.TestamentID);
                }
            }

            if (act is PlayerAutoGuardEventC2B)
            {
                PlayerAutoGuardEventC2B autoGuard = act as PlayerAutoGuardEventC2B;
                // An auto-guard event with Flag false during a skill only sets mDoStopSkill.
                // UpdateDoStopSkill then cancels the skill on a later tick once it can be
                // cancelled.
                if (!autoGuard.Flag)
                {
                    if (CurrentState is StateSkill)
                    {
                        mDoStopSkill = true;
                    }
                }
            }
            else
            {
                // A cross-server transfer is refused while the combat state is PVE, and the client
                // gets a message instead. Otherwise a transfer event with the fixed cross-server
                // scene ID and zero coordinates is queued.
                if (act is PlayerEnterCrossServerRequestC2B)
                {
                    if ((Virtual as XmdsVirtual).CombatState != BattleStatus.PVE)
                    {
                        TransUnitEventB2R transRequest = new TransUnitEventB2R();
                        transRequest.SceneID = DEFAULT_CROSS_SERVER_ID;
                        transRequest.playerId = PlayerUUID;
                        transRequest.TargetX = 0;
                        transRequest.TargetY = 0;
                        queueEvent(transRequest, false);
                    }
                    else
                    {
                        (Virtual as XmdsVirtual).SendMsgToClient("canNotInterServer");
                    }
                }
                else if (act is GetMonsterSufferDamageInfoC2B)
                {
                    GetMonsterSufferDamageInfoC2B req = act as GetMonsterSufferDamageInfoC2B;
                    OnReceiveGetMonsterSufferDamageInfoC2B(req);
                }

                // Quest scripts are tried in map order, and the first one whose TryDoAction
                // returns true consumes the action. Auto-guard events never reach the scripts.
                foreach (KeyValuePair<string, QuestScript> pair in mQuestScript) //未必不会出问题
                {
                    if (pair.Value.TryDoAction(act)) break;
                }
            }
        }
        /// <summary>
        /// Rejects skills while dead, telling the client the unit is busy. It also rejects skill
        /// IDs with no skill state on this unit, such as removed skills, before the base launch
        /// logic runs.
        /// </summary>
        protected override bool doLaunchSkill(UnitLaunchSkillAction sk)
        {
            if (CurrentActionStatus == UnitActionStatus.US_DEAD)
            {
                VirtualPlayer.SendMsgToClient("beBusy");
                return false;
            }

            // 不允许释放已经删除的技能
            InstanceUnit.SkillState skillState = getSkillState(sk.SkillID);
            if (skillState == null)
            {
                return false;
            }
            return base.doLaunchSkill(sk);
        }

        public bool PlayerChangeSkill(int oldSkillID, int newSkillID, SkillLevelData levelData)
        {
            return base.Virtual.ChangeSkill(oldSkillID, newSkillID, levelData);
        }
        /// <summary>
        /// Without a team, the value comes from the pet talent addition. With a team, the team
        /// computes it.
        /// </summary>
        public override int GetTeamFateValue(UnitFateType fateType)
        {
            if (TeamVirtual == null)
            {
                return base.Virtual.GetPetTalentAddition(fateType);
            }
            else
            {
                return TeamVirtual.GetTeamFateValue(fateType);
            }
        }
        /// <summary>
        /// 由基类调用
        /// </summary>
        /// <returns></returns>
        public override InstanceItem findGuardPickItem()
        {
            if (CanPickDropableItem)
            {
                return base.findGuardPickItem();
            }

            return null;
        }
        /// <summary>
        /// Returns the first item within mAutoPickRange that is not flagged Pickable in its info
        /// yet reports IsPickable for this player. The search stops at the first match, so the
        /// result is not the nearest item. It returns null when the bag has no free slot.
        /// </summary>
        public InstanceItem findAutoGuardPickItem()
        {
            if (CanPickDropableItem)
            {
                InstanceItem found = null;
                Parent.ForEachNearObjects<InstanceItem>(X, Y, mAutoPickRange, delegate (InstanceItem u, ref bool cancel)
                {
                    if (!u.Info.Pickable && u.IsPickable(this)) //符合条件的非掉落物
                    {
                        found = u;
                        cancel = true;
                    }
                });

                return found;
            }

            return null;
        }
        /// <summary>
        /// Pet items are picked directly, and the removal is sent to clients from the pick
        /// callback. Other items go through PickItem. Units are handed to PickUnit.
        /// </summary>
        protected override void doPickObject(UnitPickObjectAction pick)
        {
            InstanceZoneObject pickTarget = Parent.getObject<InstanceZoneObject>(pick.PickableObjectID);

            if (pickTarget is InstanceItem)
            {
                InstanceItem item = pickTarget as InstanceItem;

                XmdsItemProperties prop = item.Info.Properties as XmdsItemProperties;
                if (prop.ItemType == XmdsItemProperties.XmdsItemType.Pet)
                {
                    item.DirectPickItem(this, delegate ()
                   {
                       RemoveDropItemB2C send = new RemoveDropItemB2C(item.ID, this.ID);
                       queueEvent(send);
                   });
                    return;
                }
                //对掉落的装备处理
                if (item.PickItem(this))
                {
                    if (item.mFrom == 1) //1:代表掉落 实际上仅掉落装备命中，任务等其他会自行删除该道具
                    {
                        RemoveDropItemB2C reply = new RemoveDropItemB2C(item.ID, ID);
                        queueEvent(reply);
                    }
                }

            }
            if (pickTarget is InstanceUnit)
            {
                InstanceUnit unit = pickTarget as InstanceUnit;
                PickUnit(unit);
            }
        }

        /// <summary>
        /// Picks nearby items directly until free slots run out. Only items that allow auto-guard
        /// pickup and have existed for more than 1000 ms qualify. Each successful pick uses one
        /// slot. For example, with 2 free slots and three eligible items, the first two are picked
        /// and the visit to the third cancels the scan.
        /// </summary>
        protected void TryDirectPickNearItems()
        {
            // 检查包裹是否已满
            int freeSlots = VirtualPlayer.VirtualInventorySize;
            if (freeSlots == 0)
                return;

            Parent.ForEachNearObjects<InstanceItem>(X, Y, mAutoPickRange, delegate (InstanceItem u, ref bool cancel)
            {
                if (freeSlots > 0)
                {
                    XmdsItemProperties prop = u.Info.Properties as XmdsItemProperties;

                    if (prop.AllowAutoGuardPick && u.PassTimeMS > 1000)
                    {
                        if (u.DirectPickItem(this, delegate ()
                        {
                            RemoveDropItemB2C reply = new RemoveDropItemB2C(u.ID, this.ID);
                            queueEvent(reply);
                        }))
                        {
                            --freeSlots;
                        }
                    }
                }
                else
                {
                    cancel = true;
                }
            });
        }
        /// <summary>
        /// A null unit ends mocking by marking the old mock state for removal. Any other unit gets
        /// a fresh mock state, which is entered at once.
        /// </summary>
        public void setMocking(InstanceUnit unit)
        {
            if (unit == null)
            {
                if (mMockTarget != null)
                {
                    mMockTarget.mMarkRemove = true;
                }
                mMockTarget = null;
                return;
            }
            mMockTarget = new XmdsInstanceUnitStateMachine.XmdsInstanceUnitStateMock(this, unit);
            DoMockingAttack();
        }

        /// <summary>
        /// Priority runs as follows: a mock target, then an active pick item, then a fresh guard
        /// target. When nothing is chosen it tries auto-pick, steers a moving skill, and finally
        /// runs a timed guard search. The first branch that commits a state returns.
        /// </summary>
        protected override void updateGuard()
        {
            if (mMockTarget != null)
            {
                DoMockingAttack();
            }
            else if (mFocusPickItem != null && mFocusPickItem.IsActive) //正在移动去捡拾物件ing
            {
                if (mFocusPickItem.IsBlock())
                    mFocusPickItem = null;
                else return;
            }
            else if (IsGuard && (mXmdsFocusTarget == null || (mXmdsFocusTarget != null && !mXmdsFocusTarget.IsActive)))
            {
                mXmdsFocusTarget = null;

                InstanceUnit target = null;
                if (lastAttackUnit != null && lastAttackUnit.IsActive)
                {
                    target = lastAttackUnit;
                }
                else
                {
                    lastAttackUnit = null;
                }
                if (target == null)
                {
                    target = findGuardTarget(SkillTemplate.CastTarget.ENEMY);
                }

                if (target != null)
                {
                    doXmdsFocusAttack(target);
                    return;
                }

            }

            //非警戒状态下捡东西 20150113
            if (DoAutoPick(false))
            {
                return;
            }

            if (mFocusPickItem != null && !mFocusPickItem.IsActive) //警戒状态下，点击或自动捡拾一个物件后
            {
                mFocusPickItem = null;
            }

            if (IsGuard)
            {
                // During a skill in guard mode, the skill's movement is steered toward the focus
                // target, or toward the skill's own move position when there is no focus. This
                // only happens when the skill allows control movement, the unit can move and the
                // skill follows in auto-fight.
                StateSkill state = CurrentState as StateSkill;

                do
                {
                    if (state != null)
                    {
                        Vector2 pos = mXmdsFocusTarget == null ? state.GetMoveToPos() : new Vector2(mXmdsFocusTarget.Target.X, mXmdsFocusTarget.Target.Y);

                        if (pos != null)
                        {
                            if (state.IsControlMoveable && !state.unit.IsCannotMove && state.SkillData.AutoFightFollower)
                            {
                                // The substates flip with the steering result: a successful move
                                // turns ASS_FORCE_STOP into ASS_CHASING, and a failed move turns
                                // ASS_CHASING into ASS_FORCE_STOP.
                                if (state.setMoveTo(pos.X, pos.Y))
                                {
                                    if ((CurrentActionSubstate & UnitActionSubStatus.ASS_FORCE_STOP) > 0)
                                    {
                                        RemoveActionSubState(UnitActionSubStatus.ASS_FORCE_STOP);
                                        AddActionSubState(UnitActionSubStatus.ASS_CHASING); // 起作用了又
                                    }
                                }
                                else
                                {
                                    if ((CurrentActionSubstate & UnitActionSubStatus.ASS_CHASING) > 0)
                                    {
                                        RemoveActionSubState(UnitActionSubStatus.ASS_CHASING);
                                        AddActionSubState(UnitActionSubStatus.ASS_FORCE_STOP); // 起作用了又
                                    }
                                }
                                return;
                            }
                        }
                    }
                } while (false);

                // With no focus of any kind, a search runs only when the mCheckGuard timer fires.
                // An enemy is preferred, and a SELF-cast target is tried after that.
                if (mXmdsFocusTarget == null && mFocusPickItem == null)
                {
                    if (mCheckGuard.Update(Parent.UpdateIntervalMS))
                    {
                        InstanceUnit guardTarget = findGuardTarget();
                        if (guardTarget != null)
                        {
                            doXmdsFocusAttack(guardTarget);
                            return;
                        }
                        guardTarget = findGuardTarget(SkillTemplate.CastTarget.SELF);
                        if (guardTarget != null)
                        {
                            doXmdsFocusAttack(guardTarget, SkillTemplate.CastTarget.SELF, true, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 重写
        /// </summary>
        /// <param name="ignoreInterval"></param>
        /// <returns></returns>
        public override bool DoAutoPick(bool ignoreInterval = false)
        {
            if (!IsGuard && (leadingMan == null || (leadingMan != null && !canFollowTeam)))
            {
                return false;
            }
            if (!(VirtualPlayer.VirtualInventorySize > 0))
            {
                return false;
            }
            if (!Parent.CheckAutoDropItem() || !IsBattleCanPick())
            {
                return false;
            }

            // This condition is true when there is no active pick focus, or when the current one
            // is blocked. It is false while a working pick focus exists, which returns true
            // immediately.
            if (!(mFocusPickItem != null && mFocusPickItem.IsActive) || mFocusPickItem.IsBlock())
            {
                bool isFollowPick = false;
                //队员
                if (mTeamVirtual != null && canFollowTeam && leadingMan != null && leadingMan.Enable)
                {
                    if (CurrentState is StateFollowLeader)
                    {
                        StateFollowLeader stateFollowLeader = CurrentState as StateFollowLeader;
                        if (stateFollowLeader != null && stateFollowLeader.FollowState == StateFollow.MoveState.Move) //正在走的话，跳过本次
                        {
                            return false;
                        }
                    }
                    if (!CMath.includeRoundPoint(X, Y, mAutoPickRange, leadingMan.X, leadingMan.Y))
                    {
                        //非领队，领队在距离范围内，停下来，不往前面
                        return false;
                    }
                    isFollowPick = true;
                }

                // The search needs guard mode, a pick state or follow-pick, and the interval must
                // have passed unless ignoreInterval is set. The interval is reset only when an
                // item is found.
                if ((IsGuard || CurrentState is StateFollowAndPickItem || isFollowPick) &&
                    (ignoreInterval || mNextAutoFindPickItemTime < CUtils.localTimeMS))
                {
                    InstanceItem find = findAutoGuardPickItem();
                    if (find != null)
                    {
                        mNextAutoFindPickItemTime = CUtils.localTimeMS + XmdsConfig.Instance.GUARD_FIND_ITEM_CYCLE_TIME;
                        doFocusPickItem(find);
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }
        public override bool IsFollowMaster()
        {
            if (leadingMan != null && canFollowTeam)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// While in any battle status, picking is blocked if the focused target is active and has
        /// taken damage. This keeps the player on a fight it has started.
        /// </summary>
        private bool IsBattleCanPick()
        {
            if (this.Virtual.GetBattleStatus() != BattleStatus.None)
            {
                if (mXmdsFocusTarget != null && mXmdsFocusTarget.TargetUnit.IsActive && !mXmdsFocusTarget.TargetUnit.IsFullHP())//攻击的目标是活动状态
                {
                    return false;
                }
            }
            return true;
        }
        public override void NotifyRemoveDropItemB2C(InstanceItem item)
        {
            RemoveDropItemB2C reply = new RemoveDropItemB2C(item.ID, ID);
            queueEvent(reply);
        }
        /// <summary>
        /// Switches to the mock state when the current state is neither the mock state nor a skill.
        /// A skill used inside mocking therefore is not interrupted.
        /// </summary>
        private void DoMockingAttack()
        {
            if (!(CurrentState is XmdsInstanceUnitStateMachine.XmdsInstanceUnitStateMock) && !(CurrentState is StateSkill))
            {
                changeState(mMockTarget);
                queueEvent(new PlayerFocuseTargetEvent(ID, mMockTarget.GetTargetUnit().ID, SkillTemplate.CastTarget.ENEMY));
            }
        }

        /// <summary>
        /// Any ability in the buff that counts as a debuff forces the buff to be added as a control
        /// buff. Otherwise the caller's flag is passed through.
        /// </summary>
        public override InstanceUnit.BuffState AddBuff(BuffTemplate buff, InstanceUnit sender, int pointMaxOverLayer = 0, bool forever = false, bool bMaxOverlayer = false, int buffExt = 0, bool isControlBuf = false, bool maxReset = false, int addLayers = 0)
        {
            XmdsBuffProperties prop = buff.Properties as XmdsBuffProperties;
            if (prop.BuffAbilityList != null)
            {
                int i = 0, count = prop.BuffAbilityList.Count;
                while (i < count)
                {
                    if (XmdsInstanceUtils.IsDebuff(prop.BuffAbilityList[i].ability))
                    {
                        isControlBuf = true;
                        break;
                    }
                    i++;
                }
            }

            return base.AddBuff(buff, sender, pointMaxOverLayer, forever, bMaxOverlayer, buffExt, isControlBuf, maxReset, addLayers);
        }
        /// <summary>
        /// Even when this player is dead, a hit from a skill whose target type is the launcher
        /// still triggers the formula's OnHit before the base handling.
        /// </summary>
        protected override void doHitAttack(InstanceUnit attacker, AttackSource source)
        {
            if (IsDead())
            {
                if (attacker.CurrentState is StateSkill)
                {
                    SkillTemplate skill = (attacker.CurrentState as StateSkill).SkillData;
                    if ((skill.Properties as XmdsSkillProperties).TargetType == XmdsSkillProperties.XmdsSkillTargetType.Launcher)
                    {
                        TemplateManager.Formula.OnHit(attacker, source, this);
                    }
                }
            }
            base.doHitAttack(attacker, source);
        }
        private void ChangeTestament(byte testamentID)
        {
            (Virtual as XmdsVirtual_Player).SyncTestament(testamentID);
        }
        /// <summary>
        /// Skill setup is skipped until the virtual has finished its own skill initialisation.
        /// </summary>
        public override void InitSkills(LaunchSkill baseSkill, LaunchSkill[] skills)
        {
            if (Virtual == null || !(Virtual as XmdsVirtual).IsFinishSkillInit())
                return;
            base.InitSkills(baseSkill, skills);
        }
        /// <summary>
        /// Always refuses, so the base logic never swaps the current skill for a random one on this
        /// player.
        /// </summary>
        public override bool tryLaunchRandomSkillAndCancelCurrentSkill(InstanceUnit target, bool autoFocusNearTarget = false)
        {
            return false;
        }

        /// <summary>
        /// The stop request waits while the skill cannot be cancelled by move or skill. It is
        /// discarded as soon as the unit is no longer in a skill state.
        /// </summary>
        private void UpdateDoStopSkill()
        {
            if (CurrentState is StateSkill)
            {
                if (mDoStopSkill)
                {
                    StateSkill state = CurrentState as StateSkill;

                    if (state.IsCancelableByMove || state.IsCancelableBySkill)
                    {
                        state.block(null);
                        mDoStopSkill = false;
                    }
                }
            }
            else
            {
                mDoStopSkill = false;
            }

        }
        /// <summary>
        /// Robots without auto-guard permission ignore a request to turn guard on, while other
        /// players continue. Any guard change clears the focus and the remembered enemy. Turning
        /// guard off returns before the base handler.
        /// </summary>
        protected override void doGuard(UnitGuardAction act)
        {
            //非自动战斗，且玩家处于强制关闭自动战斗状态或VIP
            if (act.guard &&
                Virtual != null &&
                !(Virtual as XmdsVirtual_Player).AllowUseAutoGuard())
            {
                if (IsRobot)
                {
                    return;
                }
            }

            cleanFocus();
            lastAttackUnit = null;

            if (!act.guard)//输入切换执行动作
            {
                IsGuard = false;
                return;
            }
            else
            {
                //可选项，警戒模式
                try
                {
                    // Parse failures are logged and guard still turns on with whatever settings
                    // were applied before the failure.
                    ParseGuardActionReason(act.reason);
                } catch(Exception e)
                {
                    XmdsVirtual.FormatLog(LogLevel.ERROR, "ParseGuardActionReason Error : " + act.reason + " error : " + e.ToString());
                }
            }


            base.doGuard(act);
        }

        /// <summary>
        /// The reason has the form mode:guardId:targetId:targetId and so on. For example,
        /// "point:1234:11:12" sets point mode anchored at the current position and the target list
        /// [11, 12]. With fewer than three fields the mode may change but the target list is kept.
        /// Empty and non-positive IDs are skipped, and a non-numeric field throws from int.Parse.
        /// </summary>
        private void ParseGuardActionReason(string reason)
        {
            if (mCurGuardMode == GuardMode.Mode_Point)
            {
                mGuardPos.SetX(X);
                mGuardPos.SetY(Y);
            }

            // Robots always use map mode with a search radius of 50.
            if (IsRobot)
            {
                mGuardSearchRange = 50;
                reason = "map";
            }

            if (string.IsNullOrEmpty(reason))
            {
                return;
            }

            //point:1234:11:12:13:14:15:16

            string[] fields = reason.Split(SPLIT);

            if (fields == null || fields.Length == 0)
            {
                return;
            }

            string strMode = fields[0];
            if (strMode == "map")
            {
                mCurGuardMode = GuardMode.Mode_Map;
            }
            else if (strMode == "point")
            {
                mCurGuardMode = GuardMode.Mode_Point;
                mGuardPos.SetX(X);
                mGuardPos.SetY(Y);
            }

            if (fields.Length < 3)
            {
                return;
            }

            // The old list is cleared before parsing, so a parse failure partway leaves only the
            // IDs read before it.
            clearAutoGuardTargetList();

            if (string.IsNullOrEmpty(fields[1]))
            {
                return;
            }
            int guardId = int.Parse(fields[1]);
            for (int i = 2; i < fields.Length; i++)
            {
                if (string.IsNullOrEmpty(fields[i]))
                {
                    continue;
                }
                int targetTempId = int.Parse(fields[i]);
                if (targetTempId > 0)
                {
                    mAutoGuardTargetList.Add(targetTempId);
                }
            }
        }

        /// <summary>
        /// Map mode centres the search on the player's current position. Point mode centres it on
        /// the stored anchor.
        /// </summary>
        private float GetGuardPosX()
        {
            switch (mCurGuardMode)
            {
                case GuardMode.Mode_Map:
                    return X;
                case GuardMode.Mode_Point:
                    return mGuardPos.X;
            }
            return X;
        }

        private float GetGuardPosY()
        {
            switch (mCurGuardMode)
            {
                case GuardMode.Mode_Map:
                    return Y;
                case GuardMode.Mode_Point:
                    return mGuardPos.Y;
            }
            return Y;
        }

        /// <summary>
        /// Returns null unless a skill can be auto-launched at the expected target type. A target
        /// list limits the search to units with the listed template IDs. Otherwise the nearest
        /// attackable unit is chosen, and robots sometimes take a random candidate instead.
        /// </summary>
        public override InstanceUnit findGuardTarget(SkillTemplate.CastTarget expect = SkillTemplate.CastTarget.ENEMY, AttackReason reason = AttackReason.UAR_AUTOATTACK)
        {
            InstanceUnit min = null;
            if (getAvailableAutoLaunchSkill(expect) != null)
            {
                if (mAutoGuardTargetList.Count > 0)
                {
                    List<InstanceUnit> list = new List<InstanceUnit>();
                    Parent.ForEachNearObjects<InstanceUnit>(GetGuardPosX(), GetGuardPosY(), mGuardSearchRange, delegate (InstanceUnit u, ref bool cancel)
                    {
                        // In point mode, a unit must also lie within the radius of the player's
                        // current position. The squared distance is compared with
                        // mGuardSearchRangeExt.
                        if (mCurGuardMode == GuardMode.Mode_Point)
                        {
                            float distanceSqr = CMath.getDistanceSquare(u.X, u.Y, X, Y);
                            if (distanceSqr > mGuardSearchRangeExt)
                            {
                                return;
                            }
                        }
                        if (Parent.IsAttackable(this, u, expect, reason, Info))
                        {
                            XmdsVirtual v = u.Virtual as XmdsVirtual;
                            if (v != null) //防止挖的坑-会提示的代码
                            {
                                if (mAutoGuardTargetList.Contains(v.GetVirtualTemplateID()))
                                {
                                    list.Add(u);
                                }
                            }
                        }
                    }
                    );

                    if (list.Count > 0)
                    {
                        list.Sort(delegate (InstanceUnit a, InstanceUnit b)
                        {
                            float d1 = CMath.getDistanceSquare(a.X, a.Y, X, Y);
                            float d2 = CMath.getDistanceSquare(b.X, b.Y, X, Y);
                            return (int)(d1 - d2);
                        });

                        min = list[0];

                        if (min != null)
                        {
                            mAutoGuardTargetTimes = 0;
                        }
                    }

                    // When listed targets are missing, the search returns null up to 499 times. On
                    // the 500th miss the list is cleared and this same call falls back to a search
                    // for any target.
                    if (mAutoGuardTargetList.Count > 0 && min == null)
                    {
                        mAutoGuardTargetTimes = mAutoGuardTargetTimes + 1;
                        if (mAutoGuardTargetTimes >= MAX_AUTO_GUARD_TARGET_TIMES)
                        {
                            clearAutoGuardTargetList();
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                if (min == null)
                {
                    if (this.getAvailableSkill(expect) != null)
                    {
                        bool isMeSteah = IsHasSubState(UnitActionSubStatus.ASS_STEAL);
                        float min_len = float.MaxValue;

                        Parent.ForEachNearObjects<InstanceUnit>(GetGuardPosX(), GetGuardPosY(), mGuardSearchRange, delegate (InstanceUnit u, ref bool cancel)
                        {
                            switch (u.Virtual.GetBattleStatus())
                            {
                                case BattleStatus.None:
                                    // A unit that is out of battle and stealthed is skipped unless
                                    // this player is stealthed too.
                                    if (u.IsHasSubState(UnitActionSubStatus.ASS_STEAL) && !isMeSteah)
                                        return;
                                    break;
                            }

                            float dis = CMath.getDistanceSquare(u.X, u.Y, X, Y);

                            if (mCurGuardMode == GuardMode.Mode_Point)
                            {
                                if (dis > mGuardSearchRangeExt)
                                {
                                    return;
                                }
                            }

                            if (Parent.IsAttackable(this, u, expect, reason, Info) && isTargetAttackable2(this, u,
                                u.Info.UnitPos, lastAttackUnit,mCurGuardMode == GuardMode.Mode_Map))
                            {
                                // Each eligible candidate gives a robot a 15% chance to take it at
                                // once and end the search. Otherwise the closest candidate by
                                // squared distance wins.
                                if (IsRobot && RandomN.Next() % 100 < 15)
                                {
                                    min = u;
                                    cancel = true;
                                    return;
                                }
                                if (min_len > dis)
                                {
                                    min_len = dis;
                                    min = u;
                                }
                            }
                        }
                        );
                    }
                    return min;
                }
            }
            return min;
        }
        /// <summary>
        /// Committing a quest whose target ID is in the guard list ends the listed-target hunt.
        /// </summary>
        protected override void onQuestCommitted(QuestData qd)
        {
            int targetId = XmdsQuestData.GetTargetID(qd);
            if (mAutoGuardTargetList.Contains(targetId))
            {
                clearAutoGuardTargetList();
            }
        }

        /// <summary>
        /// The virtual re-applies the template, force, level and position before the base
        /// reconnection runs.
        /// </summary>
        public override void OnReconnected(UnitInfo temp, int force, int level, Vector2 enterPos)
        {
            (Virtual as XmdsVirtual_Player).OnUnitReEnter(temp, force, level, enterPos);
            base.OnReconnected(temp, force, level, enterPos);
        }

        /// <summary>
        /// A disconnected player leaves both guard and follow through the same handlers that client
        /// requests use.
        /// </summary>
        public override void OnDisconnected()
        {
            base.OnDisconnected();

            UnitGuardAction guard = new UnitGuardAction();
            guard.guard = false;
            doGuard(guard);

            UnitFollowAction follow = new UnitFollowAction();
            follow.follow = false;
            doFollow(follow);
        }
        /// <summary>
        /// When following is turned on with a team and a follow state, an enabled leader lets the
        /// team accept or cancel this member. If accepted, the follow distance is the leader radius
        /// plus body block size times (FollowIndex + 1) times 2. For example, radius 1, block 0.5
        /// and index 1 give 1 + 0.5 × 2 × 2 = 3. A missing leader cancels following, and a disabled
        /// leader leaves it unchanged.
        /// </summary>
        protected override void doFollow(UnitFollowAction act)
        {

            base.doFollow(act);
            if (act.follow)
            {
                if (TeamVirtual != null && stateFollow != null)
                {
                    if (TeamVirtual.TeamLeader != null && TeamVirtual.TeamLeader.Enable)
                    {
                        if (TeamVirtual.acceptAutoFollow(this))
                        {
                            TeamVirtual.changeMemberAutoFollow();
                            stateFollow.Distance = TeamVirtual.TeamLeader.RadiusSize + this.BodyBlockSize * (FollowIndex + 1) * 2;
                        }
                        else
                        {
                            TeamVirtual.cancelAutoFollow(this);
                            TeamVirtual.changeMemberAutoFollow();
                        }
                    }
                    else if (TeamVirtual.TeamLeader == null)
                    {
                        TeamVirtual.cancelAutoFollow(this);
                        TeamVirtual.changeMemberAutoFollow();
                    }
                }
            }
            else
            {
                if (TeamVirtual != null)
                {
                    TeamVirtual.cancelAutoFollow(this);
                    TeamVirtual.changeMemberAutoFollow();
                }
            }
        }

        /// <summary>
        /// Only editor-created players have the flag, so this turns guard on for them and does
        /// nothing for others.
        /// </summary>
        public void SendBotTestAutoFight()
        {
            if (mBotTestAutoFight)
            {
                UnitGuardAction guard = new UnitGuardAction();
                guard.guard = true;
                doGuard(guard);
            }
        }


        /// <summary>
        /// Needs a focus target. In a follow-and-attack state, it first scans for a multi-step
        /// skill that can continue, returning it without changing the enemy. It then takes the
        /// first ready non-default auto skill in PVP or PVE, re-finding the enemy when the skill
        /// targets a different type. If there is still no skill, it falls back to the default skill
        /// when an enemy exists.
        /// </summary>
        protected InstanceUnit.SkillState GetAvailableAutoLaunchSkill(ref InstanceUnit enemy)
        {
            InstanceUnit.SkillState expectSkill = null;

            if (mXmdsFocusTarget != null)
            {
                List<InstanceUnit.SkillState> states = SkillStatus as List<InstanceUnit.SkillState>;
                XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack attackState = CurrentState as XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack;
                if (attackState != null)
                {//由大到小
                    for (int i = states.Count - 1; i >= 0; --i)
                    {
                        InstanceUnit.SkillState s = states[i];
                        if (s == null || (DefaultSkill != null && DefaultSkill.ID == s.ID))
                        {
                            continue;
                        }
                        if (s.LaunchSkill.AutoLaunch && s.IsActive && s.IsMutilAction() && s.IsHasNext() && s.IsCD && s.IsDone && VirtualPlayer.SkillAutoLaunchTest(s))
                        {
                            return s;
                        }
                    }
                }

                for (int i = states.Count - 1; i >= 0; --i)
                {
                    InstanceUnit.SkillState s = states[i];
                    // Non-default skills are matched first. When DefaultSkill is null, nothing is
                    // matched in this loop.
                    if (DefaultSkill != null && s.ID != DefaultSkill.ID) //先匹配非默认技能
                    {
                        if (s.LaunchSkill.AutoLaunch
                            && (Virtual.IsInPVP() || Virtual.IsInPVE())
                            )
                        {
                            if (!s.IsCD && s.IsActive && s.IsDone && s.LaunchSkill.AutoLaunch && s.CanAutoLaunch() && VirtualPlayer.SkillAutoLaunchTest(s))
                            {
                                if (Virtual.LaunchSkillCheckTalentInfo(s) == false)
                                    continue;
                                if (mXmdsFocusTarget.ExpectTarget != s.Data.ExpectTarget)
                                    enemy = findGuardTarget(s.Data.ExpectTarget, AttackReason.UAR_AUTOATTACK);

                                if (enemy != null)
                                {
                                    expectSkill = s;
                                }
                                // Only the first ready skill found is considered. If no enemy fits
                                // its target type, the scan stops without a skill and the default
                                // skill may be chosen instead.
                                break;
                            }
                        }
                    }
                }
            }
            if (expectSkill == null && DefaultSkill != null && enemy != null)
            {
                expectSkill = getSkillState(DefaultSkill.ID);
            }
            
            return expectSkill;
        }

        /// <summary>
        /// Starts from the given target and retargets the focus state to whichever skill and enemy
        /// were chosen.
        /// </summary>
        public override InstanceUnit.SkillState getRandomLaunchableExpectSkill(InstanceUnit target, SkillTemplate.CastTarget expectTarget, AttackReason reason = AttackReason.UAR_QUEST, bool checkRange = false)
        {
            InstanceUnit enemy = target;
            InstanceUnit.SkillState skill = GetAvailableAutoLaunchSkill(ref enemy);
            if(mXmdsFocusTarget != null && enemy != null && skill != null)
            {
                mXmdsFocusTarget.ChangeAttackTarget(skill, enemy);
            }
            return skill;
        }

        /// <summary>
        /// Starts from the focused unit. When the chosen skill needs a different target type than
        /// an enemy-focused state, that enemy is kept in lastAttackUnit so updateGuard can return
        /// to it.
        /// </summary>
        public override InstanceUnit.SkillState getRandomLaunchableExpectSkill(SkillTemplate.CastTarget expectTarget)
        {
            InstanceUnit enemy = null;
            if (mXmdsFocusTarget != null)
            {
                enemy = mXmdsFocusTarget.TargetUnit;
            }

            InstanceUnit.SkillState skill = GetAvailableAutoLaunchSkill(ref enemy);

            if (mXmdsFocusTarget != null && enemy != null && skill != null)
            {
                if (skill.Data.ExpectTarget != mXmdsFocusTarget.ExpectTarget)
                {
                    if (mXmdsFocusTarget.ExpectTarget == SkillTemplate.CastTarget.ENEMY)
                    {
                        lastAttackUnit = mXmdsFocusTarget.TargetUnit;
                    }
                }
                
                mXmdsFocusTarget.ChangeAttackTarget(skill, enemy);
            }

            return skill;
        }

        /// <summary>
        /// Answers a client query on a monster's damage table. It copies the per-player damage,
        /// sorts it in descending order, finds this player's 1-based rank (0 if absent), then trims
        /// the list to the top 10. Ranking happens before trimming, so 15 entries with this player
        /// 12th give rank 12 and a list of 10.
        /// </summary>
        public void OnReceiveGetMonsterSufferDamageInfoC2B(GetMonsterSufferDamageInfoC2B evt)
        {
            InstanceUnit monster = Parent.getUnit(evt.MonsterID);
            {
                if (monster != null && monster is XmdsInstanceMonster)
                {
                    XmdsVirtual_Monster vm = (monster as XmdsInstanceMonster).Virtual as XmdsVirtual_Monster;
                    if (vm != null)
                    {
                        HashMap<string, PlayerDamageInfo> map = vm.GetSufferDamage();
                        if (map != null)
                        {
                            MonsterSufferDamageInfoB2C reply = new MonsterSufferDamageInfoB2C();
                            List<PlayerDamageInfo> list = new List<PlayerDamageInfo>();
                            int playerRank = 0;
                            int playerDamage = 0;
                            foreach (KeyValuePair<string, PlayerDamageInfo> pair in map)
                            {
                                list.Add(pair.Value);
                            }
                            list.Sort(delegate (PlayerDamageInfo a, PlayerDamageInfo b)
                            {
                                return b.Damage - a.Damage;
                            }
                            );
                            for (int i = 0; i < list.Count; ++i)
                            {
                                PlayerDamageInfo damageInfo = list[i];
                                if (PlayerUUID == damageInfo.PlayerUUID)
                                {
                                    playerRank = i + 1;
                                    playerDamage = damageInfo.Damage;
                                    break;
                                }
                            }
                            if (list.Count > 10)
                            {
                                list.RemoveRange(10, list.Count - 10);
                            }
                            reply.PlayerDamage = playerDamage;
                            reply.PlayerRank = playerRank;
                            reply.InfoList = list;
                            queueEvent(reply);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The focus state changes only when the current attack-to state is absent or attacking and
        /// the target is attackable. Otherwise the focus is cleared and null is returned.
        /// Re-focusing the current target keeps the existing state. Clients are told about the
        /// focus only when changeState succeeds.
        /// </summary>
        private XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack doXmdsFocusAttack(
         InstanceUnit target,
         SkillTemplate.CastTarget expect_target = SkillTemplate.CastTarget.ENEMY,
         bool autoFocusNearTarget = true,
         InstanceUnit.SkillState lanuchSkill = null)
        {
            if ((mAttackTo == null || mAttackTo.IsAttack) &&
                 Parent.IsAttackable(this, target, expect_target, AttackReason.UAR_QUEST, Info))
            {
                mLastAutoAttackTime = CUtils.localTimeMS;
                if (mXmdsFocusTarget != null)
                {
                    if (mXmdsFocusTarget.TargetUnit != target)
                    {
                        mXmdsFocusTarget = new XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack(this, target, expect_target, autoFocusNearTarget, lanuchSkill);
                        if (changeState(mXmdsFocusTarget))
                        {
                            queueEvent(new PlayerFocuseTargetEvent(ID, target.ID, expect_target), false);
                        }
                    }
                }
                else
                {
                    mXmdsFocusTarget = new XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack(this, target, expect_target, autoFocusNearTarget, lanuchSkill);
                    if (changeState(mXmdsFocusTarget))
                    {
                        queueEvent(new PlayerFocuseTargetEvent(ID, target.ID, expect_target), false);
                    }
                }
            }
            else
                mXmdsFocusTarget = null;

            return mXmdsFocusTarget;
        }
        /// <summary>
        /// Same rule as the other overload, except the target type comes from the skill, the skill
        /// is preset as the expected skill, and the attack time is not recorded.
        /// </summary>
        private void doXmdsFocusAttack(
         InstanceUnit target, InstanceUnit.SkillState state)
        {
            SkillTemplate.CastTarget expect_target = state.Data.ExpectTarget;
            if ((mAttackTo == null || mAttackTo.IsAttack) &&
                 Parent.IsAttackable(this, target, expect_target, AttackReason.UAR_QUEST, Info))
            {
                if (mXmdsFocusTarget != null)
                {
                    if (mXmdsFocusTarget.TargetUnit != target)
                    {
                        mXmdsFocusTarget = new XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack(this, target, expect_target, true, null);
                        mXmdsFocusTarget.ExpectSkillState = state;
                        if (changeState(mXmdsFocusTarget))
                        {
                            queueEvent(new PlayerFocuseTargetEvent(ID, target.ID, expect_target), false);
                        }
                    }
                }
                else
                {
                    mXmdsFocusTarget = new XmdsInstanceUnitStateMachine.XmdsStateFollowAndAttack(this, target, expect_target, true, null);
                    mXmdsFocusTarget.ExpectSkillState = state;
                    if (changeState(mXmdsFocusTarget))
                    {
                        queueEvent(new PlayerFocuseTargetEvent(ID, target.ID, expect_target), false);
                    }
                }
            }
            else
                mXmdsFocusTarget = null;
        }
        /// <summary>
        /// Both focus fields are cleared before the base handler, which clears its own focus data.
        /// </summary>
        protected override void cleanFocus()
        {
            mFocusTarget = null;
            mXmdsFocusTarget = null;
            base.cleanFocus();
        }
        /// <summary>
        /// Client focus requests are honoured only in guard mode, and they cancel any pending
        /// attack-to. Active non-pet units are attacked if the player has skills, enabled items are
        /// picked, and anything else clears focus. An inactive unit or disabled item leaves the
        /// focus unchanged.
        /// </summary>
        protected override void doFocusTarget(UnitFocuseTargetAction focus)
        {
            if (IsGuard)
            {
                mAttackTo = null;

                InstanceZoneObject target = Parent.getObject<InstanceZoneObject>(focus.targetUnitID);

                if (target is InstanceUnit && !(target is InstancePet))
                {
                    if (!IsNoneSkill && (target as InstanceUnit).IsActive)
                    {
                        doXmdsFocusAttack(target as InstanceUnit);
                    }
                }
                else if (target is InstanceItem)
                {
                    if (target.Enable)
                    {
                        doFocusPickItem(target as InstanceItem, true);
                    }
                }
                else
                {
                    cleanFocus();
                }
            }
        }
        /// <summary>
        /// Death clears the focus and, if guarding, leaves guard and tells the virtual that guard
        /// was cancelled.
        /// </summary>
        public override void OnUnitDead()
        {
            cleanFocus();

            if (IsGuard)
            {
                IsGuard = false;
                Virtual.doEvent(CYVATROCustomOpType.AS_CANCEL_GUARD);
            }
        }

        /// <summary>
        /// Chooses the next state in priority order and falls back to idle. Every branch that
        /// commits a state returns early. The special states at the end keep the current state
        /// instead of idling.
        /// </summary>
        public override void doSomething()
        {
            //读条技能是允许高优先级的事件直接干掉
            //如攻击动作
            if (mWaitingSkill != null && CurrentState is StateSkill)
            {
                // If the waiting skill fails to launch, control falls through to idle.
                if (doLaunchSkill(mWaitingSkill))
                {
                    return;
                }
            }
            else
            {
                //非警戒状态下捡东西 20150113
                if (DoAutoPick(false))
                {
                    return;
                }
                if (IsGuard)
                {
                    //非战斗中跟随，战斗中时点击位置跟从有问题
                    if (canFollowTeam && leadingMan != null)
                    {
                        //跟着领队走的时候，看到领队进入剧情
                        if (leadingMan.AoiStatus != null)
                        {
                            UnitGuardAction action = new UnitGuardAction();
                            action.guard = false;
                            action.reason = "guard to follow";
                            doGuard(action);

                            startIdle(false);
                            return;
                        }

                        if (leadingMan.Virtual.GetBattleStatus() == BattleStatus.None)
                        {//队长非战斗, 切换成非战斗模式
                            UnitGuardAction guard = new UnitGuardAction();
                            guard.guard = false;
                            guard.reason = "guard to follow";
                            doGuard(guard);
                            updateStateToFollowTeam();
                            mXmdsFocusTarget = null;
                            return;
                        }

                        stateFollow.Distance = leadingMan.RadiusSize + this.BodyBlockSize * (FollowIndex + 1) * 2;

                        if (!CMath.includeRoundPoint(X, Y, GetFollowDistance(true), leadingMan.X, leadingMan.Y))
                        {
                            UnitGuardAction action = new UnitGuardAction();
                            action.guard = false;
                            action.reason = "guard to follow";
                            doGuard(action);
                            updateStateToFollowTeam();
                            mXmdsFocusTarget = null;
                            return;
                        }
                    }

                    //正在捡东西
                    if (mFocusPickItem != null && mFocusPickItem.IsActive)
                    {
                        changeState(mFocusPickItem);
                        return;
                    }

                    mFocusPickItem = null;
                    if (mXmdsFocusTarget != null &&
                        mXmdsFocusTarget.IsActive)
                    {
                        // A focused unit that counts as attackable with a SELF cast target is
                        // dropped. Otherwise the follow-and-attack state is resumed.
                        if(Parent.IsAttackable(this, mXmdsFocusTarget.TargetUnit, SkillTemplate.CastTarget.SELF, AttackReason.UAR_SKILL, Info))
                        {
                            mXmdsFocusTarget = null;
                        }
                        else
                        {
                            changeState(mXmdsFocusTarget);
                            return;
                        }
                    }
                    else
                    {
                        mXmdsFocusTarget = null;
                    }

                    if (mAttackTo != null && !mAttackTo.IsDone)
                    {
                        changeState(mAttackTo);
                        return;
                    }
                }
                else if (canFollowTeam && leadingMan != null)
                {
                    // A non-guarding follower not already in the follow state stays put while the
                    // leader is in an AOI. Otherwise it switches to following and drops the attack
                    // focus.
                    if (leadingMan.Enable)
                    {
                        if (!(CurrentState == stateFollow))
                        {
                            //跟着领队走的时候，看到领队进入剧情
                            if (leadingMan.AoiStatus != null)
                            {
                                return;
                            }

                            stateFollow.Distance = leadingMan.RadiusSize + this.BodyBlockSize * (FollowIndex + 1) * 2;

                            if (!CMath.includeRoundPoint(X, Y, GetFollowDistance(false), leadingMan.X, leadingMan.Y))
                            {
                                updateStateToFollowTeam();
                                mXmdsFocusTarget = null;
                                return;
                            }

                            updateStateToFollowTeam();
                            mXmdsFocusTarget = null;
                        }
                        return;
                    }
                }
                //传功特殊消息处理
                else if (CurrentState is StateChuanGongA || CurrentState is StateChuanGongB || CurrentState is StateClearYaoQi)
                {
                    // These states are held until chuangongTime has passed, and only then does the
                    // unit idle.
                    if (CUtils.localTimeMS < chuangongTime)
                        return;
                }
                else if (CurrentState is StateDaZuo) //打坐这种特殊消息处理
                {
                    return;
                }
                else if (CurrentState is StateDaZuoRecoveryAttr)//打坐窗口前开始恢复
                {
                    return;
                }
                
            }
            
            startIdle(false);
        }
        /// <summary>
        /// Guard mode tolerates the larger configured maximum distance. Plain following uses the
        /// follow state's own distance, so stateFollow must be set in that case.
        /// </summary>
        private float GetFollowDistance(bool isGuard)
        {
            if (isGuard)
            {
                return Templates.CFG.PET_FOLLOW_DISTANCE_MAX;
            }
            else
                return stateFollow.Distance;
        }
        /// <summary>
        /// Parent is read as an EditorScene to get the zone ID. The per-zone counter is created at
        /// 1 or incremented under the map lock.
        /// </summary>
        private void OnPlayerCreate()
        {
            lock (CreateInfoMap)
            {
                AtomicInteger info = null;

                zoneID = (Parent as EditorScene).Data.ID;

                if (CreateInfoMap.TryGetValue(zoneID, out info))
                {
                    ++info;
                }
                else
                {
                    info = new AtomicInteger(1);
                    CreateInfoMap.Add(zoneID, info);
                }
            }
        }
        /// <summary>
        /// Decrements this zone's counter when the player is finalised. The entry stays in the map
        /// even when its count reaches zero.
        /// </summary>
        ~XmdsInstancePlayer()
        {
            lock (CreateInfoMap)
            {
                AtomicInteger info = null;

                if (CreateInfoMap.TryGetValue(zoneID, out info))
                {
                    --info;
                }
            }
        }
        public XmdsTeamVirtual TeamVirtual
        {
            get
            {
                return mTeamVirtual;
            }
            set
            {
                mTeamVirtual = value;
            }
        }
        public byte FollowIndex
        {
            get
            {
                return mFollowIndex;
            }
            set
            {
                mFollowIndex = value;
            }

        }

        public override bool isTeamMemberAndFollow()
        {
            return canFollowTeam;
        }

        /// <summary>
        /// Only ready players allowed to follow act here. Without a follow state, the team is asked
        /// to reassign its followers, which needs a non-null team.
        /// </summary>
        public void updateStateToFollowTeam()
        {
            if (mIsReady)
            {
                if (canFollowTeam)
                {
                    if (stateFollow != null && CurrentState != stateFollow)
                    {
                        changeState(stateFollow);
                    }
                    else if (stateFollow == null)
                    {
                        mTeamVirtual.changeMemberAutoFollow();
                    }
                }
            }
        }
        /// <summary>
        /// Drops guard and tells the client that auto-battle is off. It does nothing when not
        /// guarding.
        /// </summary>
        public void cancelGuard()
        {
            if (IsGuard)
            {
                UnitGuardAction guard = new UnitGuardAction();
                guard.guard = false;
                guard.reason = "sdfsdfsdfs";
                doGuard(guard);

                SetAutoBattleB2C send = new SetAutoBattleB2C();
                send.isAutoBattle = 0;
                queueEvent(send);
            }
        }

        /// <summary>
        /// Runs every tick while in the follow state. Within PET_FOLLOW_DISTANCE_MAX of an enabled
        /// leader, a leader in an AOI makes the member drop guard and idle. A leader entering
        /// battle or in PVE makes it start guard in point mode. Farther away, guard is dropped and
        /// following resumes.
        /// </summary>
        private void updateFollowTeam()
        {
            if (CurrentState == stateFollow)
            {
                if (mTeamVirtual != null && canFollowTeam && leadingMan != null )
                {
                    if (leadingMan.Enable)
                    {
                        if (CurrentState is StateFollowAndPickItem)
                        {
                            return;
                        }
                        if (CMath.includeRoundPoint(X, Y, GetFollowDistance(true), leadingMan.X, leadingMan.Y))
                        {
                            XmdsInstancePlayer leader = leadingMan;
                            //跟着领队走的时候,看到领队进入剧情
                            //战斗中的另外处理  此处也处理 不在距离之内
                            if (leader.AoiStatus != null)
                            {
                                UnitGuardAction action = new UnitGuardAction();
                                action.guard = false;
                                action.reason = "sdfsdfsdfs";
                                doGuard(action);

                                startIdle(false);
                                return;
                            }

                            XmdsVirtual leaderVirtual = leader.Virtual as XmdsVirtual;
                            if (leaderVirtual.CombatState == BattleStatus.BS_enter_battle)
                            {
                                //进入战斗
                                if (!IsGuard)
                                {
                                    UnitGuardAction action = new UnitGuardAction();
                                    action.guard = true;
                                    action.reason = "point";
                                    doGuard(action);
                                }
                            }
                            else if (leaderVirtual.CombatState == BattleStatus.PVE)
                            {
                                //战斗中
                                if (!IsGuard)
                                {
                                    UnitGuardAction action = new UnitGuardAction();
                                    action.guard = true;
                                    action.reason = "point";
                                    doGuard(action);
                                }
                            }
                        }
                        else
                        {
                            UnitGuardAction action = new UnitGuardAction();
                            action.guard = false;
                            action.reason = "sdfsdfsdfs";
                            doGuard(action);
                            updateStateToFollowTeam();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detects a unit stuck in Move status. The first Move tick records the position, and each
        /// later tick at the same position adds one. When the count exceeds 10, which is 11
        /// consecutive ticks, doSomething re-picks a state. Any change of position or status resets
        /// the count.
        /// </summary>
        private void UpdateAndModifyErrorData()
        {
            //队员定位不一致修正
            if (CurrentActionStatus == UnitActionStatus.Move)
            {
                if (mNotMoveTimes == 0)
                {
                    mNotMoveTimes = 1;
                    mLastMovePos.SetX(X);
                    mLastMovePos.SetY(Y);
                }
                else if (mLastMovePos.X == X && mLastMovePos.Y == Y)
                {
                    mNotMoveTimes++;
                }
                else
                {
                    mNotMoveTimes = 0;
                }

                if (mNotMoveTimes > 10)
                {
                    mNotMoveTimes = 0;
                    doSomething();
                }
            }
            else
            {
                mNotMoveTimes = 0;
            }
        }
        /// <summary>
        /// Before readiness, the call is stored for PlayerReady. Once ready, the player enters the
        /// follow state if not already in it. An unmounted player that is not debuffed and is
        /// beyond TEAMER_FOLLOW_DISTANCE_LIMIT from the leader also summons its mount.
        /// </summary>
        public void moveToLeader()
        {
            if (!mIsReady)
            {
                readyAction = moveToLeader;
                return;
            }
            if (leadingMan != null)
            {
                if (!(CurrentState == stateFollow))
                {
                    changeState(stateFollow);
                    {
                        XmdsVirtual virPlayer = Virtual as XmdsVirtual;
                        if (!virPlayer.IsMounted)
                        {
                            //队员离领队较远且未骑乘时，召唤坐骑
                            if (!virPlayer.IsInDebuffStatus() && !CMath.includeRoundPoint(X, Y, Templates.CFG.TEAMER_FOLLOW_DISTANCE_LIMIT, leadingMan.X, leadingMan.Y))
                            {
                                PlayerSummonMountEventR2B eventMsg = new PlayerSummonMountEventR2B();
                                eventMsg.TimeMS = 0;
                                eventMsg.IsSummonMount = true;
                                (Virtual as XmdsVirtual).ReceiveMsgR2B(eventMsg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entering any of the listed dungeon scene types resets every skill cooldown.
        /// </summary>
        protected override void onAdded(bool pointLv)
        {
            base.onAdded(pointLv);

            if (VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_SINGLE ||
                VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_MUTILPLAYER ||
                VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_MUTILPLAYER_SINGLE ||
                VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_SINGLE_HAS_SKILL_CUMTOMER_COUNT ||
                VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_MUTILPLAYER_HAS_SKILL_CUMTOMER_COUNT ||
                VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_MUTILPLAYER_REVIVAL ||
                VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_MUTILPLAYER_BASE ||
                VirtualPlayer.mUnit.GetSceneType() == SceneType.COPY_MUTILPLAYER_RECORD_TIME
                )
            {
                ClearAllSkillCD();
            }
        }
    }
}
