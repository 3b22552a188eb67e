/*
 * Extends the base hate table for a server-side unit with game-specific threat rules. Hits and
 * heals add scaled threat per attacker, ties in ordering are broken by distance, and the chosen
 * hated unit is passed through the owner's own target selection. When heir-finding is on, the
 * first player who hits becomes the tracked heir; a pet's master or a summon's player master can
 * also be taken. The owner subscribes to the heir's heal and combat-state events and syncs the
 * heir's name, HP and profession to its wrapper. The heir is dropped when a 10-second timer
 * expires without a refresh from hits by that player or a teammate.
 */
using System;
using System.Collections.Generic;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using CommonLang;
using XmdsCommon.Plugin;
using CommonAI.Zone.Helper;

namespace XmdsCommonServer.Plugin
{
    //仇恨系统
    public class XmdsHateSystem : HateSystem
    {
        /// <summary>
        /// Owner wrapper; the base class is given only its mUnit, while this field serves wrapper
        /// calls such as target selection and heir syncing.
        /// </summary>
        public readonly XmdsVirtual Virtual;

        //当前主攻目标的随从
        private XmdsVirtual mHeirs = null;

        //换怪延时
        protected TimeExpire<int> mSwithHeirsExpire = null;

        /// <summary>
        /// Only while true does OnHitted pick or keep an heir.
        /// </summary>
        private bool mFindHeirs = false;

        /// <summary>
        /// 添加目标事件
        /// </summary>
        public event OnTargetAddEvent OnHandleTargetAddEvent;

        //仇恨共享列表
        private List<string> mSharedList = null;

        //攻击助攻列表
        private List<string> mAtkAssistantList = null;

        public delegate void OnTargetAddEvent(HateInfo target);
        
        public XmdsHateSystem(XmdsVirtual owner)
            : base(owner.mUnit)
        {
            this.Virtual = owner;

            // 10 * 1000 = 10000 ms; the timer is reset whenever an heir is set or kept.
            this.mSwithHeirsExpire = new TimeExpire<int>(10 * 1000);
        }

        public void SetFindHeirs(bool findHeirs)
        {
            // Only a change from true to false drops the current heir; turning it on picks no heir
            // until the next hit arrives.
            if (!findHeirs && mFindHeirs != findHeirs)
            {
                RemoveHeirs();
            }

            this.mFindHeirs = findHeirs;
        }

        public override void Update(int intervalMS)
        {
            base.Update(intervalMS);

            if (mHeirs != null)
            {
                // The countdown runs only while an heir exists, and expiry removes it with a sync
                // to the owner.
                if (mSwithHeirsExpire.Update(intervalMS))
                {
                    RemoveHeirs();
                }
            }
        }

        public override void Sort()
        {
            base.Sort();
        }

        public override int Compare(HateInfo x, HateInfo y)
        {
            int nResult = base.Compare(x, y);
            // Base ties are settled by distance to the owner, truncated to int: distances 8 and 5
            // give 3, so the nearer unit compares smaller, while 5.7 and 5.2 give (int)0.5 = 0 and
            // stay tied.
            if (nResult == 0)
            {
                //距离怪物的距离 
                float fHateDis1 = CMath.getDistance(this.Virtual.mUnit.X, this.Virtual.mUnit.Y, x.Unit.X, x.Unit.Y);
                float fHateDis2 = CMath.getDistance(this.Virtual.mUnit.X, Virtual.mUnit.Y, y.Unit.X, y.Unit.Y);

                nResult = (int)(fHateDis1 - fHateDis2);
            }

            return nResult;
        }

        public override InstanceUnit GetHated(bool onlyMonster = false)
        {
            InstanceUnit unit = base.GetHated(onlyMonster);

            if (unit != null)
            {
                // The owner wrapper may replace the base choice with a different attack target.
                unit = Virtual.GetAtkTarget(unit);
            }

            return unit;
        }

        /// <summary>
        /// Removal is handled entirely by the owner wrapper, not the base table.
        /// </summary>
        public override void forceRemoveAtkTraget()
        {
            Virtual.forceRemoveAtkTarget();
        }

        protected override void onTargetAdded(HateInfo target)
        {
            // A dead owner neither raises the event nor runs base handling for the new entry.
            if (!Owner.IsDead())
            {
                if (OnHandleTargetAddEvent != null)
                {
                    OnHandleTargetAddEvent(target);
                }

                base.onTargetAdded(target);
            }
        }

        //愤怒 继承仇恨
        public void MockingInheritHatred(XmdsVirtual attacker)
        {
            // With more than one entry, the attacker gets min(first entry's threat × 1.3, first
            // entry's threat + final attack × 100): threat 1000 and attack 5 give min(1300, 1500)
            // = 1300. Otherwise the threat is set to the attacker's MaxHP cast to int.
            if (unitList.Count > 1)
            {
                HateInfo info = unitList[0];
                long hateValue = Math.Min((long)(((double)info.HateValue) * 1.3), info.HateValue + attacker.MirrorProp.GetFinalAttack(true) * 100);
                SetHateInfo(attacker, hateValue);
            }
            else
            {
                SetHateInfo(attacker, CUtils.CastInt(attacker.MirrorProp.MaxHP));
            }
        }

        protected override void onTargetRemoved(HateInfo target)
        {
            base.onTargetRemoved(target);

            // When the heir leaves the table and the owner is alive, it is fully removed and the
            // sync is cleared. If the owner is dead, only the events are unsubscribed and mHeirs
            // keeps its reference.
            if (mHeirs != null)
            {
                if (this.mHeirs.mUnit.ID == target.Unit.ID)
                {
                    //如果主人没死,移除继承目标
                    if (!this.Virtual.mUnit.IsDead())
                    {
                        RemoveHeirs();
                    }
                    else
                    {
                        RemoveHeirsListener();
                    }
                }
            }
        }

        protected override void onOwnerHitted(HateInfo attacker, AttackSource attack, int reduceHP)
        {
            base.onOwnerHitted(attacker, attack, reduceHP);
        }

        /// <summary>
        /// Only player wrappers whose properties are not a bot test template become heirs; any
        /// other unit leaves mHeirs and the timer untouched.
        /// </summary>
        private void AddHeirs(XmdsVirtual heir)
        {
            if (heir is XmdsVirtual_Player)
            {
                var props = heir.mUnit.Info.Properties as XmdsUnitProperties;
                if (!props.BotTestTemplate)
                {
                    this.mHeirs = heir;
                
                    if (mHeirs != null)
                    {
                        // HP is in hundredths of a percent: 2500 of 10000 HP gives 2500 * 10000 /
                        // 10000 = 2500 (25.00%). The 10000L keeps the multiplication in long so
                        // large HP values do not overflow int.
                        int hpPercent = (int)(mHeirs.mUnit.current_hp * 10000L / mHeirs.mProp.ServerData.Prop.MaxHP);
                        this.Virtual.SyncHeirsInfo(mHeirs.mProp.ServerData.BaseInfo.name, hpPercent, mHeirs.mProp.ServerData.BaseInfo.ProType);

                        mHeirs.OnHealEventHandle += MHeres_OnHealEventHandle;
                        mHeirs.OnCombatStateChangeHandle += MHeres_OnCombatStateChangeHandle;
                    }

                    mSwithHeirsExpire.Reset();
                }
            }
        }
        
        /// <summary>
        /// The sync sends a null name and 0 HP so the owner's heir display is cleared, then the
        /// reference is dropped.
        /// </summary>
        private void RemoveHeirs()
        {
            if(mHeirs != null)
            {
                mHeirs.OnHealEventHandle -= MHeres_OnHealEventHandle;
                mHeirs.OnCombatStateChangeHandle -= MHeres_OnCombatStateChangeHandle;
                this.Virtual.SyncHeirsInfo(null, 0, mHeirs.mProp.ServerData.BaseInfo.ProType);

                this.mHeirs = null;
            }
        }

        /// <summary>
        /// Unsubscribes but keeps mHeirs set, so GetHeirs still returns the unit afterwards.
        /// </summary>
        private void RemoveHeirsListener()
        {
            if(mHeirs != null)
            {
                mHeirs.OnHealEventHandle -= MHeres_OnHealEventHandle;
                mHeirs.OnCombatStateChangeHandle -= MHeres_OnCombatStateChangeHandle;
            }
        }

        //离战被移除仇恨
        private void MHeres_OnCombatStateChangeHandle(XmdsVirtual unit, bool status)
        {
            // Leaving combat (status false) ends the heir relationship.
            if (!status)
            {
                RemoveHeirs();
            }
        }

        //治疗怪物
        private void MHeres_OnHealEventHandle(XmdsVirtual attacker, XmdsVirtual hitter, int value, ref XmdsVirtual.AtkResult result)
        {
            // A heal on the heir by this attacker adds threat only when both the heal value and
            // its threat value are positive, so healers of the heir enter this table.
            if (value > 0 && result.ThreatValue > 0)
            {
                int threatValue = CalThreatValue(value, result.ThreatValue, result.ThreatValueChangePer, result.ThreatValueChangeModify);
                addTarget(attacker, threatValue);
            }
        }

        private void addTarget(XmdsVirtual target, int threatValue)
        {
            HateInfo info = null;
            // Missing units are added first, so the threat is always accumulated onto an entry.
            if (!unitMap.TryGetValue(target.mUnit.ID, out info))
            {
                info = Add(target.mUnit);
            }

            info.HateValue += threatValue;
        }

        public void OnHitted(XmdsVirtual attacker, XmdsVirtual hitter, int value, ref XmdsVirtual.AtkResult result)
        {
            // Raw damage is used as threat unless both the damage and the result's threat value
            // are positive.
            int threatValue = value;
            if (value > 0 && result.ThreatValue > 0)
            {
                threatValue = CalThreatValue(value, result.ThreatValue, result.ThreatValueChangePer, result.ThreatValueChangeModify);
            }

            //战斗怪物才需要关心是否需要将海量仇恨传递给玩家
            if (this.mFindHeirs)
            {
                // With no heir yet, a player attacker becomes the heir; a pet passes the choice to
                // its master, and a summon passes it only to a player owner.
                if (mHeirs == null)
                {
                    if (attacker is XmdsVirtual_Player)
                    {
                        //仇恨传递给玩家
                        AddHeirs(attacker);
                    }
                    else if (attacker is XmdsVirtual_Pet)
                    {
                        XmdsVirtual master = (attacker as XmdsVirtual_Pet).GetMaster();
                        if (master != null)
                        {
                            AddHeirs(master);
                        }
                    }
                    else if (attacker is XmdsVirtual_SummonUnit)
                    {
                        XmdsVirtual master = (attacker as XmdsVirtual_SummonUnit).GetPlayerUnit();
                        if (master != null && master is XmdsVirtual_Player)
                        {
                            AddHeirs(master);
                        }
                    }
                }
                else
                {
                    // The same player UUID keeps the heir, which also covers that player's pets
                    // and summons sharing the UUID.
                    bool keepHeir = (mHeirs.GetPlayerUUID() == attacker.GetPlayerUUID());
                    if (!keepHeir)
                    {
                        // Otherwise the heir is also kept when both are players and the attacker's
                        // UUID is in the heir's team list.
                        if (mHeirs is XmdsVirtual_Player && attacker is XmdsVirtual_Player)
                        {
                            //队友
                            var teamList = mHeirs.TeamList as List<string>;
                            if (teamList != null)
                            {
                                for (int i = 0; i < teamList.Count; ++i)
                                {
                                    if (attacker.GetPlayerUUID() == teamList[i])
                                    {
                                        keepHeir = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    //重置仇恨移除的时间
                    if (keepHeir)
                    {
                        // Without a keeping hit, the timer keeps running and the heir is dropped
                        // on expiry even while others attack.
                        mSwithHeirsExpire.Reset();
                    }
                }
            }

            // Threat is added whether or not heir handling ran.
            addTarget(attacker, threatValue);
        }

        public void AddTarget(XmdsVirtual zv)
        {
            // Registers the unit in the table with zero added threat.
            addTarget(zv, 0);
        }

        private int CalThreatValue(int damage, int threatValue, int threatValuePer, int threatValueModify)
        {
            // The percentage bonus is added to the base threat factor before scaling, and a total
            // of zero yields zero threat; otherwise damage is multiplied by the total's ratio to
            // PERER.
            threatValue += threatValuePer;
            int calThreatValue = 0;
            if (threatValue != 0)
            {
                calThreatValue = (int)(damage * (threatValue / XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator.XmdsDamageCalculator.PERER));
            }

            return calThreatValue;
        }

        /// <summary>
        /// Clears the assist list, the event subscribers, the hate table and the shared list, then
        /// removes the heir and its subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (mAtkAssistantList != null)
            {
                mAtkAssistantList.Clear();
            }

            OnHandleTargetAddEvent = null;
            Clear();
            ClearSharedList();
            RemoveHeirs();
        }

        public InstanceUnit GetHeirs()
        {
            if (mHeirs != null)
            {
                return mHeirs.mUnit;
            }

            return null;
        }
        
        #region 仇恨共享列表
        /// <summary>
        /// The list is created on first use, and duplicates are not filtered.
        /// </summary>
        public void AddSharedList(string uuid)
        {
            if (mSharedList == null)
            {
                mSharedList = new List<string>();
            }

            mSharedList.Add(uuid);
        }

        /// <summary>
        /// Returns null until AddSharedList has been called.
        /// </summary>
        public List<string> GetSharedList()
        {
            return mSharedList;
        }

        public void ClearSharedList()
        {
            if (mSharedList != null)
            {
                mSharedList.Clear();
            }
        }
        #endregion
        #region 计算攻击助攻列表
        /// <summary>
        /// 计算攻击助攻列表
        /// </summary>
        public void CalAtkAssistantList(bool isShare)
        {
            //开始先清空原有数据缓存
            if(mAtkAssistantList != null)
            {
                // Rebuilt from scratch on each call, so earlier results are discarded.
                mAtkAssistantList.Clear();
            }
            else
            {
                mAtkAssistantList = new List<string>();
            }

            string strUUID = null;
            foreach (var item in unitMap)
            {
                // Entries qualify with positive threat and within SHARED_AWARD_MAX_RANGE of the
                // owner. UUIDs are deduplicated, so a player and that player's pets and summons
                // yield one entry; empty UUIDs are skipped.
                if(item.Value.HateValue > 0)
                {
                    float dis = CMath.getDistance(this.Owner.X, this.Owner.Y, item.Value.Unit.X, item.Value.Unit.Y);
                    if (dis <= XmdsConfig.Instance.SHARED_AWARD_MAX_RANGE)
                    {
                        strUUID = (item.Value.Unit.Virtual as XmdsVirtual).GetPlayerUUID();
                        //1、玩家 2、玩家宠物 3、玩家的分身 4、玩家召唤物
                        if (!string.IsNullOrEmpty(strUUID) && !mAtkAssistantList.Contains(strUUID))
                        {
                            mAtkAssistantList.Add(strUUID);
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// 获取攻击助攻列表
        /// </summary>
        public List<string> GetAtkAssistantList()
        {
            // Null until CalAtkAssistantList has run once.
            return mAtkAssistantList;
        }
        #endregion

        #region 仇恨操作接口
        /// <summary>
        /// Unlike the private overload, unknown ids are ignored rather than added.
        /// </summary>
        public void SetHateInfo(uint id, long threatValue)
        {
            HateInfo info = null;
            if (unitMap.TryGetValue(id, out info))
            {
                info.HateValue = threatValue;
            }
        }

        /// <summary>
        /// Adds the unit if absent, then overwrites rather than accumulates its threat.
        /// </summary>
        private void SetHateInfo(XmdsVirtual target, long threatValue)
        {
            HateInfo info = null;
            if (!unitMap.TryGetValue(target.mUnit.ID, out info))
            {
                info = Add(target.mUnit);
            }

            info.HateValue = threatValue;
        }
        #endregion
        /// <summary>
        /// 清除所有仇恨值
        /// </summary>
        public void ClearAllThreatValue()
        {
            // Entries stay in the table with zero threat rather than being removed.
            if (unitMap != null)
            {
                foreach (var item in unitMap)
                {
                    item.Value.HateValue = 0;
                }
            }
        }
    }
}
