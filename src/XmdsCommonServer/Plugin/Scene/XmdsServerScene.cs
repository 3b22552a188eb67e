/*
 * Server scene that adds game rules on top of the editor scene. It ties quest events to per-player
 * quest scripts, decides visibility by AOI status and player binding, decides whether one unit may
 * target another for a given cast target, and keeps rebirth regions grouped by force. The
 * protected constructor subscribes the quest and player-ready handlers. Scripts are created when a
 * player becomes ready or a quest reports InitOK, and cleared on commit or drop. IsAttackable
 * applies a chain of early rejections, then consults IsVisibleAOI and, for group cast targets,
 * JudgeEveryOneAttackable. InitEditRegion collects the rebirth regions, and the lookup methods
 * read them.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Attributes;
using static CommonAI.Zone.SkillTemplate;
using CommonAI;
using CommonAI.ZoneServer.CYVATROModule;
using CommonLang.Protocol;
using CommonLang;
using CommonLang.Vector;
using XmdsCommonServer.Plugin.Units;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin.Quest;

namespace XmdsCommonServer.Plugin.Scene
{
    public class XmdsServerScene : EditorScene
    {
        /// <summary>
        /// Backing delegate for OnCombatStateChange. It is raised only through
        /// callback_OnCombatStateChange and reset by ClearEvents.
        /// </summary>
        private CombatStateChangeHandler mOnCombatStateChange;
        public delegate void CombatStateChangeHandler(InstanceUnit unit, BattleStatus status);
        [EventTriggerDesc("单位战斗状态改变")]
        public event CombatStateChangeHandler OnCombatStateChange
        {
            add { mOnCombatStateChange += value; }
            remove { mOnCombatStateChange -= value; }
        }

        /// <summary>
        /// The random seed is the millisecond part of the current time, so it is always between 0
        /// and 999.
        /// </summary>
        public XmdsServerScene(TemplateManager templates, InstanceZoneListener listener, SceneData data, GSCreateAreaData gsData, string bindGameSrvId, int spaceDiv = 11)
            : this(templates, listener, data, gsData, spaceDiv, DateTime.Now.Millisecond, bindGameSrvId)
        {
        }
        /// <summary>
        /// Every scene built through this constructor gets quest script handling. mKingID is looked
        /// up by this scene's ID, and the game server ID is kept in mBindGameSrvId.
        /// </summary>
        protected XmdsServerScene(TemplateManager templates, InstanceZoneListener listener, SceneData data, GSCreateAreaData gsData, int spaceDiv, int rarndomSeed, string bindGameSrvId)
            : base(templates, listener, data, gsData, spaceDiv, rarndomSeed)
        {
            this.OnQuestAccepted += XmdsServerScene_OnQuestAccepted;
            this.OnQuestDropped += XmdsServerScene_OnQuestDropped;
            this.OnQuestCommitted += XmdsServerScene_OnQuestCommitted;
            this.OnQuestStatusChanged += XmdsServerScene_OnQuestStatusChanged;
            this.OnPlayerReady += XmdsServerScene_OnPlayerReady;
            mKingID = XmdsDataMgr.GetInstance().GetMapKingID(GetSceneID());

            mBindGameSrvId = bindGameSrvId;
        }

        public delegate void ObjectForEachAction<T>(T obj, ref bool cancel) where T: class;
        /// <summary>
        /// Maps a start force to every region whose abilities include an XmdsRebirthAbility for
        /// that force. A region with rebirth abilities for two forces appears under both, and it
        /// appears twice under one force if two of its abilities name that force.
        /// </summary>
        private HashMap<int, List<ZoneRegion>> mRebirthRegionMap = new HashMap<int, List<ZoneRegion>>();
        protected override void InitTerrain(SceneData data, int spaceDiv, out ZoneManhattanMap terrain_data, out CommonAI.RTS.Manhattan.AstarManhattan path_finder, out ManhattanMapAreaGenerator area_gen)
        {
            base.InitTerrain(data, spaceDiv, out terrain_data, out path_finder, out area_gen);
        }

        /// <summary>
        /// Creates one script for each quest the player already holds, so quests carried into the
        /// scene get their scripts once the player is ready.
        /// </summary>
        void XmdsServerScene_OnPlayerReady(InstancePlayer player)
        {
            XmdsInstancePlayer xPlayer = player as XmdsInstancePlayer;
            List<QuestData> quests = xPlayer.GetQuests();
            foreach (QuestData qd in quests)
            {
                QuestScriptManager.CreateQuestScript(qd.QuestID, xPlayer);
            }
        }

        /// <summary>
        /// A status update with the InitOK key creates the script. Every other key goes to the
        /// manager's status change path, so an existing script can react.
        /// </summary>
        void XmdsServerScene_OnQuestStatusChanged(InstancePlayer player, string quest, string key, string value)
        {
            if (key == XmdsQuestData.Attribute_InitOK)
            {
                QuestScriptManager.CreateQuestScript(quest, player as XmdsInstancePlayer);
            }
            else
            {
                QuestScriptManager.QuestStatusChanged(quest, player as XmdsInstancePlayer, key, value);
            }
        }

        void XmdsServerScene_OnQuestAccepted(InstancePlayer player, string quest)
        {
            
        }

        /// <summary>
        /// Commit and drop both end in ClearQuestScript, so removal of a script is the same whether
        /// the quest succeeded or failed.
        /// </summary>
        void XmdsServerScene_OnQuestCommitted(InstancePlayer player, string quest)
        {
            QuestScriptManager.ClearQuestScript(quest, player as XmdsInstancePlayer);
        }

        void XmdsServerScene_OnQuestDropped(InstancePlayer player, string quest)
        {
            QuestScriptManager.ClearQuestScript(quest, player as XmdsInstancePlayer);
        }

        /// <summary>
        /// The relation is checked from the target's side: dst's virtual is asked whether src's
        /// player UUID is one of its team members.
        /// </summary>
        public override bool IsTeammates(InstanceUnit src, InstanceUnit dst)
        {
            if (src != null && dst != null)
            {
                XmdsVirtual srcvir = src.Virtual as XmdsVirtual;
                XmdsVirtual dstvir = dst.Virtual as XmdsVirtual;
                return dstvir.IsTeamMember(srcvir.GetPlayerUUID());
            }
            return false;
        }

        /// <summary>
        /// When src is a player, it sees nothing until it is ready, and it never sees objects bound
        /// to another player. For objects with the same AOI status, non-units and visible units are
        /// visible. A hidden unit is visible only to a teammate, and only if it allows team member
        /// visibility. Objects with different AOI statuses fall back to the base rule.
        /// </summary>
        public override bool IsVisibleAOI(InstanceZoneObject src, InstanceZoneObject dst)
        {
            if (src is XmdsInstancePlayer)
            {
                XmdsInstancePlayer src_player = src as XmdsInstancePlayer;
                if (!src_player.IsPlayerReady())
                {
                    return false;
                }
                string bind_player = dst.GetBindPlayerId();// 有绑定玩家信息，这个只有相应玩家看得到
                if (bind_player != null && bind_player != src_player.PlayerUUID)
                {
                    return false;
                }
            }
            if (src.AoiStatus == dst.AoiStatus)
            {
                InstanceUnit dst_unit = dst as InstanceUnit;
                if (dst_unit == null)//座标点类
                {
                    return true;
                }
                else  if (dst_unit.IsVisible) // visible unit
                {
                    return true;
                }
                else // dst_unit.IsVisible == false
                {
                    if(IsTeammates(src as InstanceUnit, dst_unit))
                    {
                        return (dst_unit.Virtual as XmdsVirtual).TeamMemberVisible;
                    }
                    return false;
                }
            }
            return base.IsVisibleAOI(src, dst);
        }

        /// <summary>
        /// Checks run in order, and the first failing check returns false. The order is: both
        /// virtuals must exist, safe areas, force, invincibility, exclusive attack players, pet
        /// separation, visibility, unit type, and then the expectTarget switch.
        /// </summary>
        public override bool IsAttackable(InstanceUnit src, InstanceUnit target, CastTarget expectTarget, AttackReason reason, ITemplateData weapon)
        {
            XmdsVirtual virtualSrc = src.Virtual as XmdsVirtual;
            if (virtualSrc == null)
            {
                base.Log.Error("IsAttackable src or src.Virtual is null");
                return false;
            }
            XmdsVirtual virtualTarget = target.Virtual as XmdsVirtual;
            if (virtualTarget == null)
            {
                base.Log.Error("IsAttackable target or target.Virtual is null");
                return false;
            }
            // 不可攻击形况
            if (expectTarget == CastTarget.ENEMY && target.IsPlayerUnit && src.IsPlayerUnit && ( target.Virtual.IsInSafeArea() || src.Virtual.IsInSafeArea()))
            {
                return false;
            }
            // A target of force 0 is rejected for every cast target, including SELF and Friend.
            if (target.Force == 0)
            {
                return false;
            }
            if (target.IsInvincible && expectTarget == CastTarget.ENEMY)
            {
                return false;
            }
            // A source locked to one player may only affect the unit whose PlayerUUID equals that
            // player.
            if (!string.IsNullOrEmpty(src.GetAttackPlayer()))
            {
                if (target.PlayerUUID == null || target.PlayerUUID != src.GetAttackPlayer())
                {
                    return false;
                }
            }


            // Pet rule, skipped when src is the target or when a player unit casts with a target
            // type the module accepts for pets. A pet may not affect other pets or any player
            // except its master. A non-pet may not affect a pet.
            if (src != target && !(src.IsPlayerUnit && CYVATROModule.IsExpectValidForPet(expectTarget)))
            {
                if (src.IsPet)
                {
                    if (target.IsPet || (target.IsPlayer && src.Virtual.GetMasterID() != target.ID))
                    {
                        return false;
                    }
                }
                else if (target.IsPet)
                {
                    return false;
                }
            }


            // A target reserved for one player can be affected only by that player, or by a pet
            // whose master unit is that player.
            if (!string.IsNullOrEmpty(target.GetAttackPlayer()))
            {
                if (src.PlayerUUID != target.GetAttackPlayer())
                {
                    //表明目标为特定单位，需要根据PlayerUUID进行判断
                    if (src.IsPet && src.Virtual.GetMasterUnit() != null)
                    {
                        if (src.Virtual.GetMasterUnit().PlayerUUID != target.GetAttackPlayer())
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Attacks with the Default reason skip this check. Any other reason requires the
            // target to be visible to the source.
            if (reason != AttackReason.Default && !IsVisibleAOI(src, target))
            {
                return false;
            }

            //===================加入单位类型攻击目标范围判断========================
            if (!(target.Virtual as XmdsVirtual).IsAttackable(src.Virtual as XmdsVirtual))
            {
                return false;
            }

            // Keeps the enum's default value unless the weapon is a skill or spell template and
            // the reason is Default. Only UT_Monster, UT_Player and UT_Other filter targets below,
            // and any other value lets the target through.
            XmdsSkillProperties.TargetUnitType target_unit_type = default(XmdsSkillProperties.TargetUnitType);

            {// 判断UnitType
                if (weapon is SkillTemplate && reason == AttackReason.Default)
                {
                    target_unit_type = ((weapon as SkillTemplate).Properties as XmdsSkillProperties).NeedTargetType;
                }
                else if (weapon is SpellTemplate && reason == AttackReason.Default)
                {
                    target_unit_type = ((weapon as SpellTemplate).Properties as XmdsSpellProperties).NeedTargetType;
                }
            }

            switch (target_unit_type)
            {
                case XmdsSkillProperties.TargetUnitType.UT_Monster:
                    if (!(virtualTarget is XmdsVirtual_Monster))
                    {
                        return false;
                    }
                    break;
                case XmdsSkillProperties.TargetUnitType.UT_Player:
                    if (!(virtualTarget is XmdsVirtual_Player))
                    {
                        return false;
                    }
                    break;
                case XmdsSkillProperties.TargetUnitType.UT_Other:
                    if (virtualTarget is XmdsVirtual_Player)
                    {
                        return false;
                    }
                    break;
            }


            // True only while the source is casting a skill whose target type is XST_Aura.
            bool auraFlag = false;

            if (src.CurrentState != null)
			{
				if (src.CurrentState is InstanceUnit.StateSkill)
				{
					if (((src.CurrentState as InstanceUnit.StateSkill).SkillData.Properties as XmdsSkillProperties).TargetType == XmdsSkillProperties.XmdsSkillTargetType.XST_Aura)
					{
						auraFlag = true;
					}
				}
			}

            if (!target.IsActive)// 如果对象状态是非活动的（比如已死亡）只有特定技能能命中
            {
                // Even then, the target must be a player.
                return auraFlag && target is XmdsInstancePlayer;
            }
            // An aura cast on an active target skips the switch and reaches the final false.
            if(!auraFlag)
            {
                switch (expectTarget)
                {
                    case CastTarget.ENEMY:
                        return !(src.Virtual as XmdsVirtual).IsAllies(target.Virtual as XmdsVirtual, expectTarget, reason);

                    case CastTarget.MasterOnly:
                        if (src is InstancePet)
                        {
                            InstancePet pet = src as InstancePet;
                            if (pet != null)
                            {
                                if (pet.Master == target)
                                {
                                    return true;
                                }
                            }
                        }
                        return false;

                    case CastTarget.TeamMemberWithMaster:
                        return JudgeEveryOneAttackable(src,target,expectTarget);


                    // TeamMemberNoMaster and Friend exclude the caster itself, while TeamMember
                    // allows it. In every case the target must be an ally that is also a team
                    // member.
                    case CastTarget.TeamMemberNoMaster:
                    case CastTarget.Friend:
                        {
                            if (!(src.Virtual as XmdsVirtual).IsAllies(target.Virtual as XmdsVirtual, expectTarget, reason)) return false;
                            else
                            {
                                if (src == target)
                                {
                                    return false;
                                }
                            }
                            return (src.Virtual as XmdsVirtual).IsTeamMember(target);
                        }
                    case CastTarget.TeamMember:
                        {
                            if (!(src.Virtual as XmdsVirtual).IsAllies(target.Virtual as XmdsVirtual, expectTarget, reason)) return false;
                            return (src.Virtual as XmdsVirtual).IsTeamMember(target);
                        }

                    case CastTarget.AllWithMaster:
                        return JudgeEveryOneAttackable(src,target,expectTarget);


                    case CastTarget.SELF:
                        return src == target;
                    case CastTarget.EnemyNoSelf:
                        return src != target && !(src.Virtual as XmdsVirtual).IsAllies(target.Virtual as XmdsVirtual, expectTarget, reason);
                    default:
                        return false;

                } // end switch (expectTarget)
            }
            return false;
        }
        /// <summary>
        /// PK-mode rule for group cast targets, and AllWithMaster excludes the caster. In None mode
        /// a same-force target is valid only when allied, and any other force is always valid. In
        /// Camp mode it is the reverse: a same-force target is never valid, and another force is
        /// valid unless allied.
        /// </summary>
        bool JudgeEveryOneAttackable(InstanceUnit src, InstanceUnit target, CastTarget expectTarget)
        {
            if (CastTarget.AllWithMaster == expectTarget && src == target)//expectTarget != CastTarget.AllWithMaster有些主动技能与选中目标属性有关
            {
                return false;
            }
            switch (src.Virtual.GetCurPKMode())
            {
                case PKMode.None:
                    if (src.Virtual.GetForceID() == target.Virtual.GetForceID())
                    {
                        return src.Virtual.IsAllies(target.Virtual, true, true);
                    } return true;

                case PKMode.Camp:
                    if (src.Virtual.GetForceID() == target.Virtual.GetForceID())
                    {
                        return false;
                    }
                    else
                    {
                        return !src.Virtual.IsAllies(target.Virtual, true, true);
                    }

                case PKMode.Guild:
                    if (src.Virtual.IsGuildMember(target.Virtual.GetGuildID()))
                    {
                        return false;
                    }
                    else
                    {
                        return !src.Virtual.IsAllies(target.Virtual, true, true);
                    }

                case PKMode.All:
                    return !(src.Virtual.IsAllies(target.Virtual, true, true));

                case PKMode.PKMode_Self:
                    return src != target;

                // Targets at PKLevel.NONE are never valid in Debuff mode. Other targets are valid
                // when not allied.
                case PKMode.Debuff:
                    if ( target.Virtual.GetCurPKLevel() == PKLevel.NONE)
                    {
                        return false;
                    }
                    else
                    {
                        return !src.Virtual.IsAllies(target.Virtual, true, true);
                    }

                case PKMode.Server:
                    if (src.Virtual.IsServerMember(target.Virtual.GetServerID()))
                    {
                        return false;
                    }
                    else
                    {
                        return !src.Virtual.IsAllies(target.Virtual, true, true);
                    }
            }

            // Any PK mode without a case above rejects the target.
            return false;
        }

        /// <summary>
        /// The base setup runs first so the region flag exists before it is looked up by name. A
        /// region that is not a ZoneRegion, or that has no abilities, adds nothing to the map.
        /// </summary>
        protected override void InitEditRegion(RegionData rdata)
        {
            base.InitEditRegion(rdata);
            ZoneRegion region = getFlag(rdata.Name) as ZoneRegion;
            if (region != null)
            {
                if (rdata.Abilities != null)
                {
                    List<ZoneRegion> rebirths = null;
                    foreach (AbilityData ability in rdata.Abilities)
                    {
                        if (ability is XmdsRebirthAbility)
                        {
                            XmdsRebirthAbility rebirthAbility = ability as XmdsRebirthAbility;
                            if (mRebirthRegionMap.TryGetValue(rebirthAbility.START_Force, out rebirths))
                            {
                                rebirths.Add(region);
                            }
                            else
                            {
                                rebirths = new List<ZoneRegion>();
                                rebirths.Add(region);
                                mRebirthRegionMap.Add(rebirthAbility.START_Force, rebirths);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits the force's regions from the last to the first. An unknown force visits none.
        /// </summary>
        public void ForEachRebirthRegion(int force, Action<ZoneRegion> action)
        {
            List<ZoneRegion> regions = null;
            if (mRebirthRegionMap.TryGetValue(force, out regions))
            {
                for (int i = regions.Count - 1; i >= 0; --i)
                {
                    action(regions[i]);
                }
            }
        }

        /// <summary>
        /// Returns the enabled region of the force with the smallest squared distance, which gives
        /// the same order as true distance, or null if the force has no enabled region. Example:
        /// from (0,0), regions at (3,4) and (1,1) score 25 and 2, so (1,1) wins. On a tie the
        /// region visited first, which is the later one in the list, is kept.
        /// </summary>
        public ZoneRegion GetNearestRebirthRegion(float x, float y, int regionForce)
        {
            using (ListObjectPool<ZoneRegion>.AllocAutoRelease())
            {
                float len;
                ZoneRegion ret = null;
                float min_value = float.MaxValue;
                ForEachRebirthRegion(regionForce, (rg) =>
                {
                    if (rg.Enable)
                    {
                        len = MathVector.getDistanceSquare(x, y, rg.X, rg.Y);
                        if (len < min_value)
                        {
                            min_value = len;
                            ret = rg;
                        }
                    }
                });
                return ret;
            }
        }

        /// <summary>
        /// Uses the regions stored under force -1 when the requested force has none. It then picks
        /// an index from 0 to Count-1 with the scene's random source, and returns null when neither
        /// list exists. Whether a region is enabled is not checked here.
        /// </summary>
        public ZoneRegion GetRandomRebirthRegion(int regionForce)
        {
            using (ListObjectPool<ZoneRegion>.AllocAutoRelease())
            {
                ZoneRegion ret = null;
                List<ZoneRegion> regions = null;
                mRebirthRegionMap.TryGetValue(regionForce,out regions);
                if (regions == null)
                {
                    mRebirthRegionMap.TryGetValue(-1, out regions);
                }
                if (regions != null)
                {
                    int index = RandomN.Next(0, regions.Count);
                    if (index > regions.Count)
                    {
                        index = regions.Count - 1;
                    }
                    return regions[index];
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the list held in the map itself, so a caller's changes affect later lookups.
        /// Returns null for an unknown force.
        /// </summary>
        public List<ZoneRegion> GetRebirthRegions(Byte startForce)
        {
            List<ZoneRegion> regions = null;
            if (mRebirthRegionMap != null)
            {
                this.mRebirthRegionMap.TryGetValue(startForce, out regions);
            }
            return regions;
        }

        /// <summary>
        /// Raises OnCombatStateChange for a unit's battle status. Nothing happens when there are no
        /// subscribers.
        /// </summary>
        internal void callback_OnCombatStateChange(InstanceUnit unit, BattleStatus status)
        {
            if (mOnCombatStateChange != null)
            {
                mOnCombatStateChange(unit, status);
            }
        }

        /// <summary>
        /// This class's subscribers are dropped before the base class clears its own events.
        /// </summary>
        protected override void ClearEvents()
        {
            mOnCombatStateChange = null;
            base.ClearEvents();
        }
    }
}
