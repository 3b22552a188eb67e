/*
 * Gives a summoned unit its server-side behaviour. Init optionally loads stats from the monster
 * tables, then publishes visible data naming the summoner. Identity and faction queries, meaning
 * player UUID, force, guild, server, PK level and mode, membership and attackability, go to the
 * summoner's virtual when a summoner is set and fall back to the base class otherwise. Kills of
 * unflagged players, hits and combat state are handed to the summoning player, so PK and combat
 * effects build up on that player rather than on the summon.
 */
using System;
using CommonLang;
using CommonLang.IO;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Helper;
using XmdsCommon.Plugin;
using XmdsCommon.Message;
using XmdsCommonServer.XLS.Data;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.Scene;

namespace XmdsCommonServer.Plugin
{
    public class XmdsVirtual_SummonUnit : XmdsVirtual
    {
        public XmdsVirtual_SummonUnit(XmdsInstanceSummonUnit unit) : base(unit) { }
        protected override void Init(bool pointLv)
        {
            if (mProp.LoadDataConfig)
            {
                InitMonsterData2(GetCurSceneType(), mUnit.Info.TemplateID);
            }
            InitVisibleData(mUnit as XmdsInstanceSummonUnit);
        }
        protected void InitMonsterData2(string _sceneType, int templateID)
        {
            string sceneType = _sceneType;
            // Hero and Elite dungeons read the Normal dungeon rows, so a summon has the same stats
            // across those three difficulties.
            if (sceneType == "Dungeon-Hero" || sceneType == "Dungeon-Elite")
                sceneType = "Dungeon-Normal";
            MonsterData data = XmdsDataMgr.GetInstance().GetMonsterData(sceneType, templateID, null, false);
            if (null == data)
            {
                log.Warn("初始化召唤物属性，找不到单位：" + templateID);
                return;
            }
            XmdsUnitProp prop = mProp.ServerData.Prop;
            if (data.FateType == UnitFateType.Random)
            {
                // Next() % 5 + 1 maps onto fate types 1 to 5 when Next() is non-negative: Next() =
                // 12 gives 12 % 5 = 2, then 3.
                prop.fateType = (UnitFateType)(sbyte)(mUnit.RandomN.Next() % 5 + 1);
            }
            else
            {
                prop.fateType = data.FateType;
            }
            XmdsServerScene scene = mUnit.Parent as XmdsServerScene;
            SceneType mapType = mUnit.GetSceneType();
            int lv = data.Level;
            mUnit.Level = lv;
            mProp.ServerData.BaseInfo.UnitLv = lv;
            // Integer division with a clamp at 0: levels below INIT_SWITCH_LV + 10 give state
            // level 0, and each further 10 levels adds one.
            mProp.ServerData.BaseInfo.StateLv = (byte)Math.Max(0, (lv - INIT_SWITCH_LV) / 10);
            // This is non-null only when the summon is also an XmdsInstanceMonster. Otherwise
            // MonsterID and the guard-range reset below are skipped.
            XmdsInstanceMonster monster = mUnit as XmdsInstanceMonster;
            // Fight types 1 and 4 both use the single-monster table, and type 2 uses the
            // multiple-monster table. Any other value builds stats from OrigData for the level
            // plus a user-defined config. Type 4 reads data.Level again, which is the same value
            // lv already holds.
            if (data.Fight_Type == 1)
            {
                MonsterProp monsterProp = XmdsDataMgr.GetInstance().GetSingleMonsterProp(lv, data.Type);
                initProp(monsterProp, data, prop);
            }
            else if (data.Fight_Type == 2)
            {
                MonsterProp monsterProp = XmdsDataMgr.GetInstance().GetMultipleMonsterProp(lv, data.Type);
                initProp(monsterProp, data, prop);
            }
            else if (data.Fight_Type == 4)
            {
                lv = data.Level;
                MonsterProp monsterProp = XmdsDataMgr.GetInstance().GetSingleMonsterProp(lv, data.Type);
                initProp(monsterProp, data, prop);
            }
            else
            {
                OrigData origdata = XmdsDataMgr.GetInstance().GetOrigData(lv);
                UserDefineConfig userconfig = XmdsDataMgr.GetInstance().GetUserDefineConfig(data.Type);
                initProp2(data, origdata, userconfig, prop);
            }
            // The global HP and attack ratios are applied after the table values are set. HP is
            // copied from BaseMaxHP only after these and restoreMa2Ret, so the summon starts at
            // the HP present at that point.
            prop.BaseMaxHP = (int)(prop.BaseMaxHP * XmdsDataMgr.GetInstance().mMonsterDynamicLoader.Mon_Hp_Ratio);
            prop.BaseAttack = (int)(prop.BaseAttack * XmdsDataMgr.GetInstance().mMonsterDynamicLoader.Mon_Atk_Ratio);
            restoreMa2Ret(prop, data);
            prop.HP = prop.BaseMaxHP;
            if (monster != null)
            {
                monster.MonsterID = data.ID;
                if (data.isAttack == 0)
                {
                    // Clearing both guard ranges keeps a non-aggressive monster summon from
                    // picking targets on its own.
                    mUnit.Info.GuardRange = 0;
                    mUnit.Info.GuardRangeGroup = 0;
                }
            }
            mProp.ServerData.BaseInfo.name = data.Name;
            mUnit.SetDiaplayerName(data.Name);
            if (prop.AttackSpeed <= 0)
            {
                prop.AttackSpeed = GlobalData.DEFAULT_ATTACK_SPEED;
            }
            // Bad stats are only logged; the summon is still created with them.
            if (prop.MaxHP <= 0 || prop.MaxAttack <= 0 || prop.Defence <= 0)
            {
                log.Warn("召唤物属性错误：" + mUnit.Info.ID
           + ", 生命：" + prop.MaxHP
           + ", 攻击：" + prop.MaxAttack
           + ", 防御:" + prop.Defence);
            }
        }
        private void InitVisibleData(XmdsInstanceSummonUnit unit)
        {
            SummonUnitVisibleDataB2C data = new SummonUnitVisibleDataB2C();
            if (unit.SummonerUnit != null)
            {
                data.MasterObjID = unit.SummonerUnit.ID;
            }
            // When the summon uses the default player template, it takes the avatar list from its
            // own server data so that it shows a player look.
            if (mInfo.ID == XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID)
            {
                data.AvatarList = this.mProp.ServerData.AvatarList;
            }
            mUnit.SetVisibleInfo(data);
        }
        public override string GetPlayerUUID()
        {
            // The cast relies on mUnit being an XmdsInstanceSummonUnit, which the constructor's
            // parameter type ensures. With no summoner set, the UUID is null rather than a
            // base-class value.
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                return (summonerUnit.Virtual as XmdsVirtual).GetPlayerUUID();
            }            
            return null;
        }

        public override int GetForceID()
        {
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                return (summonerUnit.Virtual as XmdsVirtual).GetForceID();
            }
            return base.GetForceID();
        }

        public override string GetGuildID()
        {
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                return (summonerUnit.Virtual as XmdsVirtual).GetGuildID();
            }
            return base.GetGuildID();
        }

        public override int GetServerID()
        {
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                return (summonerUnit.Virtual as XmdsVirtual).GetServerID();
            }
            return base.GetServerID();
        }

        public override PKLevel GetCurPKLevel()
        {
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                return (summonerUnit.Virtual as XmdsVirtual).GetCurPKLevel();
            }
            return base.GetCurPKLevel();
        }
        public override PKMode GetCurPKMode()
        {
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                return (summonerUnit.Virtual as XmdsVirtual).GetCurPKMode();
            }
            return base.GetCurPKMode();
        }
        public override bool IsMember(XmdsVirtual target, PKMode mode, bool includeSelf, bool onlyForTeam = false)
        {
            // The self check runs against the summon before delegating, because the summoner's own
            // check compares the target with the summoner instead.
            if (includeSelf && mUnit == target.mUnit)
            {
                return true;
            }
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                XmdsVirtual summoner = summonerUnit.Virtual as XmdsVirtual;
                // includeSelf was checked against the summon itself above; onlyForTeam is passed on.
                return summoner.IsMember(target, mode, includeSelf, onlyForTeam);
            }
            return base.IsMember(target, mode, includeSelf, onlyForTeam);
        }
        public override void OnKillUnit(XmdsVirtual dead)
        {
            // CalPKValue runs for every kill. The kill is credited to the summoner only when it is
            // valid, the victim is player-side with PK level NONE, and the summoner is a player.
            bool validPKValue = CalPKValue(dead);
            if (validPKValue && dead.IsPlayerUnit() && dead.GetCurPKLevel() == PKLevel.NONE)
            {
                XmdsInstancePlayer summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit as XmdsInstancePlayer;
                if (summonerUnit != null)
                {
                    XmdsVirtual summoner = summonerUnit.Virtual as XmdsVirtual;
                    summoner.OnKillUnit(dead);
                }
            }
        }

        /// <summary>
        /// A summon counts as a player unit only through a player summoner; a monster's summon
        /// returns false.
        /// </summary>
        public override bool IsPlayerUnit()
        {
            bool isPlayer = false;
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null && summonerUnit is XmdsInstancePlayer)
            {
                isPlayer = true;
            }
            return isPlayer;
        }

        public override XmdsVirtual_Player GetPlayerUnit()
        {
            XmdsVirtual_Player virtualUnit = null;
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null && summonerUnit is XmdsInstancePlayer)
            {
                virtualUnit = summonerUnit.Virtual as XmdsVirtual_Player;
            }
            return virtualUnit;
        }
        protected override void CombatStateConnect(BattleStatus status, byte reason)
        {
            // A summon with no player owner does not change any combat state here.
            XmdsVirtual_Player playerUnit = GetPlayerUnit();
            if (playerUnit != null)
            {
                playerUnit.SetCombatState(status, reason, "");
            }
        }
        public override bool IsAttackable(XmdsVirtual attacker)
        {
            InstanceUnit summonerUnit = (mUnit as XmdsInstanceSummonUnit).SummonerUnit;
            if (summonerUnit != null)
            {
                return (summonerUnit.Virtual as XmdsVirtual).IsAttackable(attacker);
            }
            return base.IsAttackable(attacker);
        }

        public override void OnHitOthter(XmdsVirtual target)
        {
            // The target joins the summon's own hate list once, and the hit is then reported to
            // the owning player as well.
            if (!mHateSystem.ContainsID(target.mUnit.ID))
            {
                mHateSystem.AddTarget(target);
            }
            XmdsVirtual_Player playerUnit = GetPlayerUnit();
            if (playerUnit != null)
            {
                playerUnit.OnHitOthter(target);
            }
        }
    }
}
