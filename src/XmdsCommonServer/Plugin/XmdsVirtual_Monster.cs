/*
 * Builds and runs a server-side monster unit. At init, the monster either loads its template or,
 * when config loading is off, fills minimal visible info. The template load sets level by scene
 * type, derives attributes from property tables and scaling ratios, and publishes the result to
 * clients. Combat state is kept out of PVP and pushed to every summon, and leaving combat is held
 * back while a summon still fights. Bosses reject harmful control buffs and record damage per
 * player. On death, the hate system's heir decides which nearby team members share the kill.
 * InitSkillInfo depends on skillType, the boss flag and mAbilityList, which InitMonsterData2
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using XmdsCommon;
using XmdsCommon.Plugin;
using XmdsCommon.Message;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.XLS.Data;
using CommonLang;
using CommonLang.Vector;
using CommonLang.Log;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using XmdsCommon.CYVATROModule.Interface;

namespace XmdsCommonServer.Plugin
{
    public class XmdsVirtual_Monster: XmdsVirtual
    {
        private static Logger logger = LoggerFactory.GetLogger("MonsterData");
        /// <summary>
        /// Player the monster is locked onto as its attack target. GetAtkTarget fills it lazily
        /// from the unit's attack-player UUID, and no code here ever resets it.
        /// </summary>
        private InstanceUnit mBindAttakPlayer;
        /// <summary>
        /// Read on death and passed to CalAtkAssistantList. InitMonsterData2 sets it true only when
        /// the template's ShareType is 1.
        /// </summary>
        public bool IsShare { get { return mIsShare; } set { mIsShare = value; } }

        /// <summary>
        /// Speech lines from the template's '|'-separated DialogWords. They stay null when the
        /// template has none, and RandomDialogWords then does nothing.
        /// </summary>
        protected string[] mDialogWords = null;
        /// <summary>
        /// Percent chance, compared against a 0..99 roll. The default of 100 makes every qualifying
        /// combat change speak.
        /// </summary>
        protected int mDialogWordRate = 100;

        /// <summary>
        /// Lines spoken on death, parsed the same way as mDialogWords and guarded the same way when
        /// null.
        /// </summary>
        protected string[] mDeadDialogWords = null;
        protected int mDeadDialogWordRate = 100;

        /// <summary>
        /// Set only by InitBossAbilities, i.e. for template types at or above BOSS. It gates the
        /// boss card skill, control immunity, the hit flag change and damage tracking.
        /// </summary>
        private bool mIsBoss = false;

        private byte mMonsterType = (byte)MonsterType.REGULAR;

        /// <summary>
        /// True only for a DUNGEON-type template whose LvRepress is 1.
        /// </summary>
        private bool mIsLvRepress = false;

        /// <summary>
        /// Copied from the template during data load, then turned into passive skills at the end of
        /// InitSkillInfo.
        /// </summary>
        private List<int> mAbilityList = null;

        /// <summary>
        /// Damage per player, keyed by player UUID. It is created on the first recorded boss hit,
        /// so GetSufferDamage returns null until then. It is cleared on leaving combat and on
        /// dispose.
        /// </summary>
        private HashMap<string, PlayerDamageInfo> mSufferDamageInfo = null;

        private bool mIsShare = false;
        /// <summary>
        /// Bit flags from the template's SkillType. Any nonzero value makes InitSkillInfo roll
        /// random active and/or passive skills.
        /// </summary>
        private byte skillType = 0;
        /// <summary>
        /// Handle of the move-speed operation added for the walk back. While it is 0, no operation
        /// has been added yet.
        /// </summary>
        private int backSpeedBuffId = 0;
        /// <summary>
        /// Summons owned by this monster. Each entry's OnDead handler removes it, so the list holds
        /// only summons that have not died.
        /// </summary>
        private List<XmdsVirtual> mSummonList = new List<XmdsVirtual>();

        public XmdsVirtual_Monster(InstanceUnit unit)
            : base(unit)
        {
            // Turns on heir finding in the hate system. OnUnitDead relies on this through GetHeirs
            // to credit the kill.
            mHateSystem.SetFindHeirs(true);
        }

        public override string GetPlayerUUID()
        {
            // A monster has no player account, so its numeric unit ID, as text, serves as the
            // UUID.
            return mUnit.ID.ToString();
        }

        public override PKLevel GetCurPKLevel()
        {
            return base.GetCurPKLevel();
        }

        //从string中解析出第一个 数字序列，如果找不到，返回dft
        public static int ParseInt(string str, int dft = 0)
        {
            // Null or empty input returns dft without running the regex.
            if (string.IsNullOrEmpty(str))
            {
                return dft;
            }
            // Takes the first run of digits, so "hp3x12" yields 3. Input with no digits, or a run
            // too large for an int, ends with dft.
            var mc = Regex.Match(str, @"(\d+)");
            if (mc.Groups.Count >= 2)
            {
                try
                {
                    return Convert.ToInt32(mc.Groups[1].Value);
                }
                catch (Exception)
                {
                    return dft;
                }
            }
            else
            {
                return dft;
            }

        }

        protected override void Init(bool pointLv)
        {

            // With LoadDataConfig on, everything comes from the template tables. Otherwise a
            // default visible-info block is built from the unit's own info.
            if (mProp.LoadDataConfig)
            {
                InitMonsterData2(GetCurSceneType(), mUnit.Info.TemplateID, pointLv);
            }
            else
            {
                MonsterVisibleDataB2C visibleData = new MonsterVisibleDataB2C();
                visibleData.SenceType = GetCurSceneType();
                visibleData.MonsterID = mUnit.Info.TemplateID;
                visibleData.DisplayName = mUnit.Name;
                visibleData.AttackType = MonsterVisibleDataB2C.MonsterAttackType.Common;
                visibleData.Atype = MonsterVisibleDataB2C.MonsterAtype.FoodChain;
                visibleData.MType = MonsterVisibleDataB2C.MonsterType.REGULAR;
                visibleData.Qcolor = MonsterVisibleDataB2C.MonsterQcolor.GREEN;
                // The first number in UserTag, defaulting to 1. The byte cast keeps only the low 8
                // bits, so 300 would become 44.
                visibleData.hpPlies = (byte)ParseInt(mUnit.Info.UserTag, 1);
                mUnit.SetVisibleInfo(visibleData);
            }

            // Runs after visible info is set, so the random name replaces the template or unit
            // name.
            if (mUnit.Info.IsRandomName)
            {
                string randName = XmdsDataMgr.GetInstance().GetRanomName();
                mUnit.SetDiaplayerName(randName);
            }
            mHateSystem.OnHandleTargetAddEvent += MHateSystem_OnHandleTargetAddEvent;
        }

        /// <summary>
        /// Every unit added to the hate list starts combat. A player asks for PVP, but the
        /// SetCombatState override below turns that into PVE, so both branches end in PVE.
        /// </summary>
        private void MHateSystem_OnHandleTargetAddEvent(HateSystem.HateInfo target)
        {
            if (target.Unit != null)
            {
                if (((XmdsVirtual)target.Unit.Virtual).IsPlayerUnit())
                {
                    SetCombatState(BattleStatus.PVP);
                }
                else
                {
                    SetCombatState(BattleStatus.PVE);
                }
            }
        }

        public override void SetCombatState(BattleStatus value, byte reason = 0, string pvpTriggerID = "")
        {
            // Monsters never keep the PVP state; it is folded into PVE, and the PvP
            // trigger id is always dropped.
            if(value == BattleStatus.PVP)
            {
                value = BattleStatus.PVE;
            }
            base.SetCombatState(value, reason, "");
        }

        protected override void OnCombatStateChange(BattleStatus status)
        {
            // The base handler runs first. Then a monster with a nonzero guard range that drops to
            // None is cast to InstanceGuard and sent home. The cast throws if that unit is not an
            // InstanceGuard.
            base.OnCombatStateChange(status);
            // 怪物离开战斗时设备回到出生点
            if (status == BattleStatus.None && !mUnit.Info.GuardRangeLimit.Equals(0f))
            {
                ((InstanceGuard)mUnit).backToOrgin();
                // Clearing the table makes the next fight start with an empty per-player damage
                // record.
                CleanDamageInfo();
            }

            // Any change into a non-None state, not only entering combat, may pop a speech bubble.
            if (status != BattleStatus.None)
            {
                RandomDialogWords();
            }
        }

        /// <summary>
        /// Speeds the monster up for the walk back to its spawn. Any earlier operation is removed
        /// first, so repeated calls leave only one speed-up applied.
        /// </summary>
        public void changeRunSpeed4back()
        {
            if (backSpeedBuffId > 0)
            {
                RemovePropChangeOperation(backSpeedBuffId);
            }
            // Value 5000 is applied with the Percent operate type.
            var propOpr = CreatePropChangeOpertation();
            propOpr.Type = UnitAttributeType.MoveSpeed;
            propOpr.Value = 5000;
            propOpr.OpType = PropChangeOperation.OperateType.Percent;
            backSpeedBuffId = AddPropChangeOperation(propOpr);
        }

        /// <summary>
        /// Drops the operation that changeRunSpeed4back added, using the stored handle.
        /// </summary>
        public void onBack2PositionEnd()
        {
            RemovePropChangeOperation(backSpeedBuffId);
        }

        public override void OnUnitDead(XmdsVirtual killer)
        {
            // Kill credit comes from the hate system's heir, not from the killer argument. When
            // there is no heir, no assist or shared list is built.
            var targetInfo = mHateSystem.GetHeirs();
            if (targetInfo != null)
            {
                // The assist list is computed before base.OnUnitDead runs, so death handling in
                // the base class can see it.
                mHateSystem.CalAtkAssistantList(mIsShare);
                CheckKillGroup((XmdsVirtual)targetInfo.Virtual);
            }
            base.OnUnitDead(killer);
            // The death line is spoken after base death handling.
            RandomDeadDialogWords();
        }

        public override int OnHit(XmdsVirtual attacker, AttackSource source)
        {
            //后退时，怪物不接受伤害
            if (mUnit.CurrentState is InstanceUnit.StateBackToPosition)
            {
                // While walking back to its position the monster takes nothing. It returns 0
                // before any boss or damage logic runs.
                source.OutIsDamage = false;
                source.OutClientState = 5;//免疫
                return 0;
            }

            // The boss adjustment must change the source before base.OnHit computes the result.
            // Only a positive result is logged toward per-player damage.
            OnBossHit(attacker, ref source);
            int damage = base.OnHit(attacker, source);
            if (damage > 0)
            {
                OnDamageInfoCheck(attacker, ref source, damage);
            }
            return damage;
        }

        public override void SyncHeirsInfo(string name, int hpPercent, XmdsUnitPro protype)
        {
            // An empty name clears the heir shown to clients and sends a null heir event.
            if (string.IsNullOrEmpty(name))
            {
                ((MonsterVisibleDataB2C)mUnit.VisibleInfo).UnitHeirInfo = null;
                SendMonsterHeirInfoChangeEventB2C(null);
            }
            else
            {
                MonsterVisibleDataB2C.HeirInfo info = new MonsterVisibleDataB2C.HeirInfo();
                info.Name = name;
                info.hpPercent = hpPercent;
                info.ProType = protype;

                // The event goes out before the visible info is updated. Both carry the same
                // HeirInfo object.
                SendMonsterHeirInfoChangeEventB2C(info);
                ((MonsterVisibleDataB2C)mUnit.VisibleInfo).UnitHeirInfo = info;

            }
        }

        private void SendMonsterHeirInfoChangeEventB2C(MonsterVisibleDataB2C.HeirInfo info)
        {
            MonsterHeirInfoChangeEventB2C ev = new MonsterHeirInfoChangeEventB2C();
            ev.UnitHeirInfo = info;
            mUnit.queueEvent(ev, false);
        }

        public override bool IsTeamMember(InstanceUnit unit)
        {
            // Team membership is treated as alliance, using IsAllies with its second argument set
            // to true.
            return IsAllies(unit.Virtual as XmdsVirtual, true);
        }

        protected override bool JudgeChangeCombatStateChange(BattleStatus status, byte reason)
        {
            // Only a plain exit from combat (None with reason 0) is vetoed. It stays blocked while
            // any summon is still in combat. Other states and reasons go straight to the base
            // check.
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
            }
            return base.JudgeChangeCombatStateChange(status, reason);
        }

        /// <summary>
        /// 召唤物
        /// </summary>
        /// <param name="status"></param>
        /// <param name="reason"></param>
        protected override void CombatStateConnect(BattleStatus status, byte reason)
        {
            // Pushes the same state and reason to every summon, so summons enter and leave combat
            // with their owner.
            if (mSummonList != null && mSummonList.Count > 0)
            {
                for (int i = 0; i < mSummonList.Count; i++)
                {
                    mSummonList[i].SetCombatState(status, reason);
                }
            }
        }

        protected override void Dispose()
        {
            // Summons are killed before the damage table is cleared and the base class disposes.
            UnInitBossAbilities();
            CleanSummonList();
            DisposeDamageInfo();
            base.Dispose();
        }

        public override int GetVirtualTemplateID()
        {
            // Uses the MonsterID from visible info. It falls back to the base result when the
            // visible info is not monster data.
            MonsterVisibleDataB2C info = mUnit.VisibleInfo as MonsterVisibleDataB2C;
            if (info != null)
            {
                return info.MonsterID;
            }
            return base.GetVirtualTemplateID();
        }

        public void DoUnitStateReset()
        {
        }

        
        private void RemoveSelfAndCreate()
        {
            // Respawns the same unit type at its origin, or at its current position when there is
            // no origin. The same ID, name, force and level are used.
            Vector2 originPos = ((XmdsInstanceMonster)mUnit).GetOrginPosition();
            float x = 0;
            float y = 0;
            if (originPos != null)
            {
                x = originPos.X;
                y = originPos.Y;
            }
            else
            {
                x = mUnit.X;
                y = mUnit.Y;
            }

            // The new unit is added before this one leaves the scene, while mUnit.Parent is still
            // available.
            InstanceUnit newUnit = mUnit.Parent.AddUnit(mUnit.Info.ID, mUnit.Name, mUnit.Force, mProp.ServerData.BaseInfo.UnitLv, x, y,
                mUnit.Direction, false);

            //设置UnitTag
            if(newUnit != null)
            {
                newUnit.UnitTag = mUnit.UnitTag;
            }
            mUnit.removeFromParent();

        }

        protected override void InitSkillInfo(XmdsUnitData data)
        {
            // Runs after data load, since skillType and the boss flag come from InitMonsterData2.
            checkSkillData(data);
            if (skillType > 0)
            {
                randomMonsterSkillInfo(mUnit.Info.ID, skillType);
            }
            
            // 如果是Boss 加上 怪物的卡牌技能
            if (IsBoss())
            {
                // A boss always gets the active boss card skill, added after any random skills.
                mProp.ServerData.Skills.UnitSkills.Add(new GameSkill(XmdsComSrvData.BOSS_CARD_SKILLID, XmdsSkillType.Active));
            }

            mFinishSkillInit = true;
            // The finished flag is set before the skill helper is initialized.
            mSkillHelper.InitSkill(data.Skills, this);

            if (mAbilityList != null)
            {
                // Ability passives are added after the main skill set has been initialized.
                InitAbilityList(mAbilityList);
            }
        }

        /// <summary>
        /// 处理团队成员击杀
        /// </summary>
        /// <param name="killer"></param>
        private void CheckKillGroup(XmdsVirtual killer)
        {
            if (killer == null)
            {
                return;
            }

            // The heir may be a non-player unit. The kill is credited to its owning player, and
            // when none is found nothing changes.
            XmdsVirtual_Player player = killer.GetPlayerUnit();

            if (player == null)
            {
                return;
            }

            // A team list that is not a List<String> counts as no team. With no team, the shared
            // list is left as it was, not cleared.
            List<String> group = player.TeamList as List<String>;
            if (group != null && group.Count > 0)
            {
                // Rebuilt from scratch: team members count only if they are in this scene and
                // within SHARED_AWARD_MAX_RANGE of the monster.
                mHateSystem.ClearSharedList();
                string uid = null;
                for (int i = 0; i < group.Count; i++)
                {
                    uid = group[i];
                    //在地图中存在
                    InstancePlayer member = mUnit.Parent.getPlayerByUUID(uid);
                    if (member != null)
                    {
                        float dis = CMath.getDistance(mUnit.X, mUnit.Y, member.X, member.Y);
                        // 校验距离
                        if (dis <= XmdsConfig.Instance.SHARED_AWARD_MAX_RANGE)
                        {
                            mHateSystem.AddSharedList(uid);
                        }
                    }
                }
            }
        }

        // 添加召唤物列表
        public void AddSummonUnitList(XmdsVirtual unit)
        {
            // Appends the summon and subscribes to its death, so the list prunes itself. Adding
            // the same summon twice stores it twice.
            mSummonList.Add(unit);
            unit.mUnit.OnDead += MUnit_OnDead;
        }

        private void MUnit_OnDead(InstanceUnit unit, InstanceUnit attacker)
        {
            XmdsVirtual summon = unit.Virtual as XmdsVirtual;
            if (summon != null && mSummonList != null)
            {
                // Unsubscribes first, then removes the first matching entry.
                unit.OnDead -= MUnit_OnDead;
                mSummonList.Remove(summon);
            }
        }

        public int GetSummonUnitListCount()
        {
            return mSummonList.Count;
        }

        /// <summary>
        /// Entries are appended and removals keep the order, so index 0 is the oldest summon still
        /// listed. Returns null when the list is empty.
        /// </summary>
        public XmdsVirtual GetFirstTimesupSummonUnit()
        {
            if (mSummonList.Count > 0)
            {
                return mSummonList[0];
            }
            return null;
        }


        public List<XmdsVirtual> GetSummonUnits()
        {
            // Returns the live list, not a copy, so callers see and can alter the monster's own
            // summons.
            return mSummonList;
        }

        public void CleanSummonList()
        {
            if (mSummonList != null && mSummonList.Count > 0)
            {
                for (int c = 0; c < mSummonList.Count; c++)
                {
                    // The handler is removed before each kill. Otherwise MUnit_OnDead would remove
                    // entries during this index loop and shift the items still to be visited.
                    // Clear then empties the list in one step.
                    mSummonList[c].mUnit.OnDead -= MUnit_OnDead;
                    mSummonList[c].mUnit.kill(null, false);
                }
                mSummonList.Clear();
            }
        }

        
        // 为怪物信息进行初始化
        protected void InitMonsterData2(string _sceneType, int templateID, bool pointLv)
        {

            string sceneTypeTmp = _sceneType;
            // Hero and Elite dungeons start from the Normal template row. Their own rows are
            // applied later as ratio corrections.
            if (sceneTypeTmp == "Dungeon-Hero" || sceneTypeTmp == "Dungeon-Elite")
                sceneTypeTmp = "Dungeon-Normal";

            MonsterData md = XmdsDataMgr.GetInstance().GetMonsterData(sceneTypeTmp, templateID, mUnit.RandomN);

            MonsterVisibleDataB2C info = new MonsterVisibleDataB2C();

            // With no template, the unit gets an error display name and default visible info. The
            // method returns before any attribute is set.
            if (md == null)
            {
                info.MonsterID = templateID;
                info.DisplayName = string.Format("Cfg Err id={0}", templateID);
                info.AttackType = MonsterVisibleDataB2C.MonsterAttackType.Common;
                info.Atype = MonsterVisibleDataB2C.MonsterAtype.FoodChain;
                info.MType = MonsterVisibleDataB2C.MonsterType.REGULAR;
                info.Qcolor = MonsterVisibleDataB2C.MonsterQcolor.GREEN;
                info.hpPlies = (byte)ParseInt(mUnit.Info.UserTag, 1);
                mUnit.SetVisibleInfo(info);
                return;
            }

            XmdsUnitProp destProp = mProp.ServerData.Prop;

            if (md.FateType == UnitFateType.Random)
            {
                // Picks a fate in 1..MAX-1 for a non-negative Next(). For example, with MAX equal
                // to 5 the result is 1 to 4.
                destProp.fateType = (UnitFateType)(sbyte)(mUnit.RandomN.Next() % ((int)UnitFateType.MAX - 1) + 1);
            }
            else
            {
                destProp.fateType = md.FateType;
            }

            #region 设置怪物等级
            XmdsServerScene scene = mUnit.Parent as XmdsServerScene;
            SceneType sceneType = mUnit.GetSceneType();
            // The base level is the placed level when pointLv is set, otherwise the template
            // level. Scene rules below may replace it.
            int monsterLv = pointLv ? mUnit.Level : md.Level;

            skillType = (byte)md.SkillType;
            int addPropFloor = 1;
            TowerMonsterRatio towerRatio = null;

            // In these scenes the average player level, by integer division, is added to the base.
            // For example, base 2 with players at levels 30 and 33 gives 2 + 63/2 = 33. An empty
            // scene forces level 1.
            if (sceneType == SceneType.TwoPvp || sceneType == SceneType.Multiple)
            {
                //双人竞技或专属副本的 怪物等级根据2个人的平均值取值
                var players = scene.AllPlayers;
                int total = 0;
                foreach (InstancePlayer player in players)
                {
                    total += player.Level;
                }
                if (scene.AllPlayersCount == 0)
                {
                    monsterLv = 1;
                }
                else
                {
                    total /= scene.AllPlayersCount;
                    monsterLv = monsterLv + total;
                }
            }
            else if (sceneType == SceneType.TOWER)//通天塔副本
            {
                // The floor is clamped to 1..80 before the tower ratio row is looked up. If a row
                // is found, its level replaces the computed one.
                addPropFloor = scene.Data.MonsterAddPropPercentWithFloor;
                if (addPropFloor < 1)
                    addPropFloor = 1;
                if (addPropFloor > 80)
                    addPropFloor = 80;
                towerRatio = XmdsDataMgr.GetInstance().GetTowerMonsterRatio(addPropFloor);
                if (towerRatio != null)
                    monsterLv = towerRatio.TowMon_Lv;
            }
            else if (sceneType == SceneType.Abyss)//深渊副本
            {
                // Abyss scenes use the same clamp with a separate ratio table.
                addPropFloor = scene.Data.MonsterAddPropPercentWithFloor;
                if (addPropFloor < 1)
                    addPropFloor = 1;
                if (addPropFloor > 80)
                    addPropFloor = 80;
                towerRatio = XmdsDataMgr.GetInstance().GetAbyssMonsterRatio(addPropFloor);
                if (towerRatio != null)
                    monsterLv = towerRatio.TowMon_Lv;
            }
            else if (sceneType == SceneType.GuildMatch)
            {
                //帮战点
            }
            else if (sceneType == SceneType.GuildWar || sceneType == SceneType.Dungeon4 || sceneType == SceneType.SoloSingle)
            {
                //帮派BOSS,单人模式
                if (scene.Data.DefaultUnitLevel > 1)
                {
                    monsterLv = scene.Data.DefaultUnitLevel;
                }
            }

            mUnit.Level = monsterLv;
            mProp.ServerData.BaseInfo.UnitLv = monsterLv;
            // For example, a level 25 above INIT_SWITCH_LV gives 2. Any level at or below
            // INIT_SWITCH_LV+9 gives 0.
            mProp.ServerData.BaseInfo.StateLv = (byte)Math.Max(0, (monsterLv - INIT_SWITCH_LV) / 10);
            #endregion

            // Fight_Type 1 uses the single-monster table and 2 the multiple table. Type 4 uses the
            // single table at the template level. Any other type uses the level-based original
            // data and the per-type user config.
            if (md.Fight_Type == 1)
            {
                MonsterProp singleProp = XmdsDataMgr.GetInstance().GetSingleMonsterProp(monsterLv, md.Type);
                initProp(singleProp, md, destProp);
            }
            else if (md.Fight_Type == 2)
            {
                MonsterProp multipleProp = XmdsDataMgr.GetInstance().GetMultipleMonsterProp(monsterLv, md.Type);
                initProp(multipleProp, md, destProp);
            }
            else if (md.Fight_Type == 4)
            {
                // For type 4 the level is reset here, so the later guild boss lookup and the debug
                // log use the template level. mUnit.Level keeps the value set above.
                monsterLv = md.Level;
                MonsterProp singleProp = XmdsDataMgr.GetInstance().GetSingleMonsterProp(monsterLv, md.Type);
                initProp(singleProp, md, destProp);
            }
            else
            {
                OrigData origData = XmdsDataMgr.GetInstance().GetOrigData(monsterLv);
                UserDefineConfig udConfig = XmdsDataMgr.GetInstance().GetUserDefineConfig(md.Type);

                initProp2(md, origData, udConfig, destProp);
            }
            // Global scaling with int truncation: a BaseMaxHP of 1000 at ratio 1.5 becomes 1500.
            destProp.BaseMaxHP = (int)(destProp.BaseMaxHP * XmdsDataMgr.GetInstance().mMonsterDynamicLoader.Mon_Hp_Ratio);
            destProp.BaseAttack = (int)(destProp.BaseAttack * XmdsDataMgr.GetInstance().mMonsterDynamicLoader.Mon_Atk_Ratio);

            restoreMa2Ret(destProp, md);

            if (sceneType == SceneType.TOWER && towerRatio != null)
            {
                // Tower ratios multiply HP, attack, defence, crit, crit damage and ignore-defence
                // on top of the table values.
                dynamicCalcBy(destProp, towerRatio.TowMon_Hp_Ratio, towerRatio.TowMon_Atk_Ratio, towerRatio.TowMon_Def_Ratio,
                    towerRatio.TowMon_Crit_Ratio, towerRatio.TowMon_CritDamage_Ratio, towerRatio.TowMon_IgnoreDef_Ratio);
            }
            else if (sceneType == SceneType.Abyss && towerRatio != null)
            {
                float configMutiplay = 1f;
                float atkRatio = towerRatio.TowMon_Atk_Ratio, defRatio = towerRatio.TowMon_Def_Ratio, hpRatio = towerRatio.TowMon_Hp_Ratio;
                if (scene.Data.isTeam)
                {
                    //组队加成
                    AbyssMutilAddition ad = XmdsDataMgr.GetInstance().GetAbyssMutilAddition();
                    // In team abyss runs, the team additions are multiplied into copies of the
                    // ratios before they are applied; the shared row stays as loaded.
                    atkRatio = atkRatio * ad.AttackAddition;
                    defRatio = defRatio * ad.DefenceAddition;
                    hpRatio = hpRatio * ad.HPAddition;
                }

                dynamicCalcBy(destProp, hpRatio * configMutiplay, atkRatio * configMutiplay, defRatio * configMutiplay,
                    towerRatio.TowMon_Crit_Ratio * configMutiplay, towerRatio.TowMon_CritDamage_Ratio * configMutiplay, towerRatio.TowMon_IgnoreDef_Ratio * configMutiplay);
            }

            #region 帮派奖励
            if (sceneType == SceneType.GuildWar)
            {
                // The guild boss ratio row is looked up by the final monsterLv. When there is no
                // row, the props stay unchanged.
                GuildBossRatio gboss = XmdsDataMgr.GetInstance().GetGuildBossRatio(monsterLv);
                if (gboss != null)
                {
                    dynamicCalcBy(destProp, gboss.GBoss_Hp_Ratio, gboss.GBoss_Atk_Ratio, gboss.GBoss_Def_Ratio,
                       gboss.GBoss_Crit_Ratio, gboss.GBoss_CritDamage_Ratio, gboss.GBoss_IgnoreDef_Ratio);
                }
            }
            #endregion

            #region 副本属性修正（精英word本）
            if (_sceneType == "Dungeon-Elite")
            {
                // The template is reloaded with the real scene type. From here on md is the Elite
                // row, so the ID, name, dialog, type and boss check below come from it.
                md = XmdsDataMgr.GetInstance().GetMonsterData(_sceneType, templateID, null, true);
                DungeonMonsterRatio ratio = XmdsDataMgr.GetInstance().mMonsterDynamicLoader.GetDungeonMonsterRatio(md.Type);
                // The single DM ratio is used for crit, crit damage and ignore-defence alike.
                dynamicCalcBy(destProp, ratio.Normal_Hp_Ratio, ratio.Normal_Atk_Ratio, ratio.Normal_Def_Ratio,
                    ratio.Normal_DM_Ratio, ratio.Normal_DM_Ratio, ratio.Normal_DM_Ratio);

                restoreMa2Ret(destProp, md);
            }
            else if (_sceneType == "Dungeon-Hero")
            {
                // Same as the Elite branch, using the Hard ratios and the Hero row.
                md = XmdsDataMgr.GetInstance().GetMonsterData(_sceneType, templateID, null, true);
                DungeonMonsterRatio ratio = XmdsDataMgr.GetInstance().mMonsterDynamicLoader.GetDungeonMonsterRatio(md.Type);
                dynamicCalcBy(destProp, ratio.Hard_Hp_Ratio, ratio.Hard_Atk_Ratio, ratio.Hard_Def_Ratio,
                    ratio.Hard_DM_Ratio, ratio.Hard_DM_Ratio, ratio.Hard_DM_Ratio);

                restoreMa2Ret(destProp, md);
            }
            #endregion 

            // HP is filled only after every scaling step, so the monster spawns at full scaled
            // health.
            destProp.HP = destProp.BaseMaxHP;

            XmdsInstanceMonster monster = mUnit as XmdsInstanceMonster;

            if (monster != null)
            {
                monster.MonsterID = md.ID;
                // When isAttack is 0, both guard ranges are set to 0. The same value also becomes
                // the client AttackType.
                if (md.isAttack == 0)
                {
                    mUnit.Info.GuardRange = 0;
                    mUnit.Info.GuardRangeGroup = 0;
                }
            }


            info.SenceType = GetCurSceneType();
            info.MonsterID = md.ID;
            info.DisplayName = md.Name;
            info.Title = md.Title;
            info.Qcolor = (MonsterVisibleDataB2C.MonsterQcolor)(md.Qcolor);
            info.AttackType = (MonsterVisibleDataB2C.MonsterAttackType)(md.isAttack);
            info.Atype = (MonsterVisibleDataB2C.MonsterAtype)(md.Atype);
            info.MType = (MonsterVisibleDataB2C.MonsterType)(md.Type);
            info.hpPlies = (byte)ParseInt(mUnit.Info.UserTag, 1);

            mProp.ServerData.BaseInfo.name = md.Name;

            if (!string.IsNullOrEmpty(md.DialogWords))
            {
                // For example, "Hi|Go away" gives two lines, with DialogChance as the percent.
                mDialogWords = md.DialogWords.Split(new char[] { '|' });
                mDialogWordRate = md.DialogChance;
            }

            if (!string.IsNullOrEmpty(md.DeadDialogWords))
            {
                mDeadDialogWords = md.DeadDialogWords.Split(new char[] { '|' });
                mDeadDialogWordRate = md.DeadDialogChance;
            }

            mIsShare = md.ShareType == 1;

            mMonsterType = md.Type;
            mIsLvRepress = md.LvRepress == 1 && mMonsterType == (byte)MonsterType.DUNGEON;


            // Any type value at or above BOSS gets boss handling. That sets mIsBoss before
            // InitSkillInfo checks IsBoss.
            if (md.Type >= (byte)MonsterType.BOSS)
            {

                InitBossAbilities();
            }

            if (md.AbilityList != null && mProp != null)
            {
                mAbilityList = new List<int>(md.AbilityList);
            }

            // A non-positive attack speed falls back to the global default.
            if (destProp.AttackSpeed <= 0)
            {
                destProp.AttackSpeed = GlobalData.DEFAULT_ATTACK_SPEED;
            }

            destProp.ShieldValue = md.MPValue;
            

            // Visible info goes out only after all fields are filled.
            mUnit.SetVisibleInfo(info);

            // Broken stats are logged, but initialization carries on with them.
            if (destProp.MaxHP <= 0 || destProp.MaxAttack <= 0 || destProp.Defence <= 0)
            { 
                log.Error("怪物属性错误：" + mUnit.Parent.GetSceneID() + ", " + mUnit.Info.ID + ", 生命：" + destProp.MaxHP + ", 攻击：" + destProp.MaxAttack + ", 防御:" + destProp.Defence);
            }

            if (!IsBoss() && destProp.MaxHP > 500000 || destProp.MaxAttack > 10000)
            {
                log.Debug("怪属性:" + mUnit.Parent.GetSceneID() + ", ID: " + templateID + ", " + mUnit.Parent.UUID + ", UID: " + mUnit.ID +
                        ", 等级: " + monsterLv + ", FT：" + md.Fight_Type + ",(攻-" + destProp.BaseAttack + ", 防-" + destProp.BaseDefence + ", 血-" + destProp.BaseMaxHP +
                        ", 爆-" + destProp.CritRate.ToString() + ", 爆伤-" + destProp.CritDamage.ToString() + ", 穿透-" + destProp.IgnoreDefensePer.ToString() + ")");
            }
        }

        private void randomMonsterSkillInfo(int monsterId, int skillType)
        {
            // Uses the per-monster row, falling back to the default row. With neither row, no
            // random skill is added.
            MonsterSkills skills = XmdsDataMgr.GetInstance().GetMonsterSkillInfo(monsterId);

            if (skills == null)
            {
                skills = XmdsDataMgr.GetInstance().GetMonsterSkillInfo();
                if (skills == null)
                {
                    return;
                }
            }

            if (mProp.ServerData.Skills == null)
            {
                mProp.ServerData.Skills = new XmdsUnitSkillInfo();
            }

            // Skill probabilities are out of 10000. A Skill1Probability of 2500 gives the active
            // skill a 25% chance.
            if ((skillType & (byte)XLS.XLSRandomMonsterSkillLoader.MonsterRandomSkillType.OnlyActive) > 0)//主动技能
            {
                if (mUnit.RandomN.Next(10000) < skills.Skill1Probability)
                {
                    XmdsSkillData sd = XmdsDataMgr.GetInstance().GetBossRandomActiveSkill(mUnit.RandomN);
                    if (sd != null)
                    {
                        mProp.ServerData.Skills.UnitSkills.Add(new GameSkill(sd.SkillID, XmdsSkillType.Active, true));
                    }
                }
            }

            if ((skillType & (byte)XLS.XLSRandomMonsterSkillLoader.MonsterRandomSkillType.OnlyPassive) > 0)//被动技能
            {
                // The three passive slots roll independently. Each pick receives the array of
                // picks made so far.
                int[] skillProbabilitys = new int[] { skills.Skill2Probability, skills.Skill3Probability, skills.Skill4Probability };
                XmdsSkillData[] randomSkillDatas = new XmdsSkillData[3];
                int existSkillCount = 0;
                for (int i = 0; i < skillProbabilitys.Length; i++)
                {
                    if (skillProbabilitys[i] > 0 && mUnit.RandomN.Next(10000) < skillProbabilitys[i])
                    {
                        XmdsSkillData sd = XmdsDataMgr.GetInstance().GetBossRandomPassiveSkill(mUnit.RandomN, randomSkillDatas);
                        if (sd != null)
                        {
                            // Successful picks are packed from index 0, so a failed roll leaves no
                            // gap. existSkillCount never exceeds 3.
                            randomSkillDatas[existSkillCount] = sd;
                            existSkillCount++;
                        }
                    }
                }

                for (int i = 0; i < existSkillCount; i++)
                {
                    mProp.ServerData.Skills.UnitSkills.Add(new GameSkill(randomSkillDatas[i].SkillID, XmdsSkillType.Passive, true));
                }
            }
        }

        protected void RandomDialogWords()
        {
            if (mDialogWords != null && mDialogWords.Length != 0 && mDialogWordRate > 0)
            {
                // Next(0, 100) gives 0..99 and the test is <, so a rate of 100 always fires and a
                // rate of 1 fires 1 in 100.
                int random = mUnit.RandomN.Next(0, 100);
                if (random < mDialogWordRate)
                {
                    random = mUnit.RandomN.Next(0, mDialogWords.Length);
                    SendBubbleTipsEventB2C(mDialogWords[random]);
                }
            }
        }

        protected void RandomDeadDialogWords()
        {
            // Same rules as RandomDialogWords, using the death lines and the death chance.
            if (mDeadDialogWords != null && mDeadDialogWords.Length != 0 && mDeadDialogWordRate > 0)
            {
                int random = mUnit.RandomN.Next(0, 100);
                if (random < mDeadDialogWordRate)
                {
                    random = mUnit.RandomN.Next(0, mDeadDialogWords.Length);
                    SendBubbleTipsEventB2C(mDeadDialogWords[random]);
                }
            }
        }

        private void InitAbilityList(List<int> list)
        {
            // Each ability ID becomes a passive skill, and all of them are added in one batch.
            GameSkill skill = null;
            List<GameSkill> listSkill = new List<GameSkill>();
            for (int i = 0; i < list.Count; i++)
            {
                skill = new GameSkill();
                skill.SkillID = list[i];
                skill.SkillType = XmdsSkillType.Passive;
                listSkill.Add(skill);
            }
            SkillHelper.AddSkill(listSkill);
        }

        public override InstanceUnit GetAtkTarget(InstanceUnit target)
        {
            // A bound, active player is always the target, whatever the base logic would choose.
            if (mBindAttakPlayer != null)
            {
                if (mBindAttakPlayer.IsActive)
                {
                    return mBindAttakPlayer;
                }
                else
                {
                    //为了解决错误的秒杀
                    mUnit.kill(null, true);
                }
            }
            else
            {
                // Binds lazily on first call. If the UUID names no player in the scene, the
                // binding is cleared and the monster kills itself.
                string uuid = mUnit.GetAttackPlayer();
                if (uuid != null)
                {
                    mBindAttakPlayer = mUnit.Parent.getPlayerByUUID(uuid);

                    if (mBindAttakPlayer == null)
                    {
                        log.Warn("GetAtkTarget有攻击目标玩家找不到：" + mUnit.Info.ID + ", " + mBindAttakPlayer);
                        mUnit.BindAttackPlayer(null);
                        mUnit.kill(null, true);
                    }
                    else
                    {
                        return mBindAttakPlayer;
                    }
                }
            }


            // Also reached after either self-kill, so the base class still picks a target on that
            // call.
            return base.GetAtkTarget(target);
        }

        private void InitBossAbilities()
        {
            // The buff hook is registered with a placeholder skill whose ID is 0.
            mIsBoss = true;
            //检验是否添加buff
            GameSkill skill = new GameSkill();
            skill.SkillID = 0;
            RegistTryAddBuffEvent(new ITryAddBuffEvent(OnTryAddBuffEvent), skill, false);
        }

        private void UnInitBossAbilities()
        {
            if (mIsBoss)
            {
            }
        }

        /// <summary>
        /// 因为Boss受到控制技能控制才添加的buff
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="attacker"></param>
        /// <param name="hitter"></param>
        /// <param name="skill"></param>
        /// <returns></returns>
        private bool OnTryAddBuffEvent(ref BuffTemplate buff, XmdsVirtual attacker, XmdsVirtual hitter, GameSkill skill)
        {
            //属于控制技能免疫
            if (!buff.forceAdd && buff.IsHarmful && XmdsInstanceUtils.IsControlBuff_Monster(buff))
            {
                // Harmful control buffs are refused unless forceAdd is set. Every other buff
                // returns true.
                return false;
            }
            return true;
        }

        private void OnBossHit(XmdsVirtual attacker, ref AttackSource source)
        {
            if (mIsBoss)
            {
                // 是否可以眩晕怪物
                if (source.OutIsDamage && mUnit.CurrentState is InstanceUnit.StateSkill)//受到冲锋状态技能控制
                {
                    mUnit.SetStunTimeMS(0);
                }

                // For a boss, the source is always marked as not damaging before the base hit
                // runs.
                source.OutIsDamage = false;
            }
        }

        private void OnDamageInfoCheck(XmdsVirtual attacker, ref AttackSource source, int damage)
        {
            if (mIsBoss)
            {
                // Damage is credited to the attacker's owning player. A null result is ignored in
                // AddDamageInfo.
                XmdsVirtual_Player player = attacker.GetPlayerUnit();
                AddDamageInfo(player, damage);
            }
        }

        private void AddDamageInfo(XmdsVirtual_Player attacker, int damage)
        {
            // Hits from a missing or inactive player are not recorded, and neither are hits from a
            // player with an empty UUID.
            if (attacker == null || attacker.mUnit.IsActive == false)
            {
                return;
            }

            if (mSufferDamageInfo == null)
            {
                mSufferDamageInfo = new HashMap<string, PlayerDamageInfo>();
            }

            PlayerDamageInfo info = null;
            string uuid = attacker.GetPlayerUUID();
            if (!string.IsNullOrEmpty(uuid))
            {
                if (mSufferDamageInfo.TryGetValue(uuid, out info))
                {
                    // Totals accumulate per UUID: hits of 120 and 80 give 200. PlayerInfo is
                    // refreshed to the latest base info on each hit.
                    info.Damage += damage;
                    info.PlayerInfo = attacker.mProp.ServerData.BaseInfo;
                }
                else
                {
                    info = new PlayerDamageInfo();
                    info.Damage += damage;
                    info.PlayerInfo = attacker.mProp.ServerData.BaseInfo;
                    info.PlayerUUID = uuid;
                    mSufferDamageInfo.Add(uuid, info);
                }
            }
        }

        private void CleanDamageInfo()
        {
            if (mSufferDamageInfo != null)
            {
                mSufferDamageInfo.Clear();
            }
        }

        private void DisposeDamageInfo()
        {
            // Only clears the table. The map object is kept.
            CleanDamageInfo();
        }

        public HashMap<string, PlayerDamageInfo> GetSufferDamage()
        {
            return mSufferDamageInfo;
        }

        public override int GetMaType()
        {
            // The raw template type byte, REGULAR until template data loads.
            return mMonsterType;
        }

        public override bool IsLvRepress()
        {
            return mIsLvRepress;
        }

        public override bool IsBoss()
        {
            return mIsBoss;
        }
    }
}
