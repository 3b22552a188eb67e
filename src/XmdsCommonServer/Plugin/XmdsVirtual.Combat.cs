/*
 * Runs the combat side of a virtual unit. A per-tick update drives the safe-area flag, the
 * out-of-combat countdown, HP and shield regeneration, hate and skill helpers. OnHit sends
 * incoming damage or healing into combat-state changes, hate, shield loss and card callbacks.
 * Combat state can only rise between non-None states or fall back to None, and each accepted
 * change runs CombatStateConnect, OnCombatStateChange and scene callbacks in that order.
 * MirrorProp is the working copy of the origin props: UnitPropRefresh rebuilds it, replays every
 * queued PropChangeOperation through ChangeProp, then pushes speeds, cooldown and max HP to the
 * unit.
 */
using System;
using System.Collections.Generic;
using CommonLang;
using CommonLang.Log;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.XmdsSkillTemplate;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;

namespace XmdsCommonServer.Plugin
{
	public partial class XmdsVirtual : VirtualUnitBase, IVirtualUnit
	{
		/// <summary>
		/// Recomputes mIsInSafeArea on every tick from the current area's map node value. With no
		/// current area, or any other node value, the flag is cleared; intervalMS is not read.
		/// </summary>
		private void UpdateAreaState(int intervalMS)
		{
			var area = mUnit.CurrentArea;
			if(area != null && area.CurrentMapNodeValue == unchecked((int)0xFF808080))
			{
				mIsInSafeArea = true;
			}
			
			else
			{
				mIsInSafeArea = false;
			}
		}
		
		public void OnPlayerKillMonster(InstanceUnit monster)
		{
			try
			{
				XmdsInstancePlayer player = mUnit as XmdsInstancePlayer;
				
		       
		        List<XmdsInstancePlayer> members = player.TeamVirtual == null ? null : player.TeamVirtual.GetTeamMembers();
		        // The team count is logged as -1 when the player has no team. Any exception in
		        // this method is caught and logged as a warning, so a kill notification does not
		        // propagate errors to its caller.
		        log.Info("--------OnPlayerKillMonster print start:"+mUnit.PlayerUUID+", 场景ID"+ mUnit.Parent.GetSceneID().ToString()+ ", 怪ID:"+monster.Info.ID.ToString() + ", 队伍人数："+ (members == null ? -1 : members.Count));
		    	
				if(members == null)
				{
					XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.OnPlayerKillMonster(player,monster);
				}
				else
				{
					XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.OnPlayerKillMonster(player,monster);
				}
			}
			catch(Exception e)
			{
				log.Warn("XMDSS OnPlayerKillMonster catch:",e);
			}
		}
		#region combat
		//战斗状态
		public BattleStatus CombatState
		{
			get{return mInCombatState;}
		}
		//pvpTriggerPlayerId 发起pvp的uuid，双方死之前都在别人的pvp列表
		public virtual void SetCombatState(BattleStatus value, byte reason = 0, string pvpTriggerPlayerId = "")
		{
			// A PVP request is dropped while the unit is already in any combat state. The early
			// return also skips the pvp trigger id update at the end, so the first recorded
			// trigger id is kept.
			if (value == BattleStatus.PVP && mInCombatState != BattleStatus.None)
			{
				// no interrupt from patrol
				return;
			}
			//否则重置离线过来的时间
			if(value != BattleStatus.None)
			{
				// Any non-None request restarts the out-of-combat countdown, even when the state
				// itself does not change, so repeated hits keep the unit in combat.
				if(mOutOfCombatTime != null)
				{
					mOutOfCombatTime.Reset();
				}
			}
			if(mInCombatState != value)
			{
				//脱离战斗状态
				if(value == BattleStatus.None)
				{
					// Leaving combat must pass JudgeChangeCombatStateChange. The scene's
					// out-of-battle callback runs after the state events, and monsters rely on it
					// to start refilling HP.
					if(JudgeChangeCombatStateChange(value,reason))
					{
						mInCombatState = value;
						CombatStateConnect(value,reason);
						OnCombatStateChange(mInCombatState);
						///怪物刷新回血需要
						mUnit.Parent.cb_unitOutBattleCallBack(mUnit);
					}
				}
				//战斗状态之间切换
				else if (value > mInCombatState)
				{
					// Between combat states, only a move to a higher enum value is accepted, so a
					// request for a lower non-None state is ignored.
					if (JudgeChangeCombatStateChange(value,reason))
					{
						mInCombatState = value;
						CombatStateConnect(value,reason);
						OnCombatStateChange(mInCombatState);
					}
				}
			}
			// The trigger id is written whenever the resulting state is PVP, including the default
			// empty string when the caller passes none.
			if(mInCombatState == BattleStatus.PVP)
			{
				mPvpTriggerPlayerId = pvpTriggerPlayerId;
			}
		}
		public bool IsInPVP()
		{
			return mInCombatState == BattleStatus.PVP;
		}
		
		public bool IsInPVE()
		{
			return mInCombatState == BattleStatus.PVE;
		}
		
		public BattleStatus GetBattleStatus()
		{
			return mInCombatState;
		}
		protected virtual void OnCombatStateChange(BattleStatus status)
		{
			// Hate is cleared and the handler told false only when the unit leaves combat alive. A
			// dead unit keeps its hate here, and OnUnitDead clears it separately.
			if(status == BattleStatus.None && !mUnit.IsDead())
			{//脱离战斗状态
				mHateSystem.Clear();
				if(event_OnCombatStateChangeHandle != null)
				{
					event_OnCombatStateChangeHandle(this,false);
				}
				FormatLog("{0}脱离战斗", mInfo.Name);
			}
			if(status != BattleStatus.None)
			{
				FormatLog("{0}进入战斗", mInfo.Name);
			}
			// The unit's byte copy of the state is updated before the combat-change event and the
			// scene callback run.
			SyncUnitCombatState(status);
			if(event_OnHandleCombatChangeEvent != null)
			{
				event_OnHandleCombatChangeEvent(status);
			}
			XmdsServerScene scene = mUnit.Parent as XmdsServerScene;
			scene.callback_OnCombatStateChange(mUnit,status);
		}
	    //reason的原因直接改变状态
		protected virtual bool JudgeChangeCombatStateChange(BattleStatus status, byte reason)
		{
			// A non-zero reason always allows the change. With reason 0, leaving combat is refused
			// when GuardRangeLimit is 0, so such units leave combat only through a forced reason
			// such as the death path (reason 1). Entering combat is always allowed here.
			bool canChange = true;
			if(reason != 0)
			{
				canChange = true;
			}
			else
			{
				if(status == BattleStatus.None)//脱离战斗状态
				{//有活动范围限制
					if (mUnit.Info.GuardRangeLimit == 0)
					{
						return false;
					}
				}
			}
			return canChange;
		}
		//角色主动发起的战斗
		protected virtual void ChangeCombatStateFromAtk(XmdsVirtual target)
		{
			// PVP only when both sides are players. The target's PlayerUUID becomes the pvp
			// trigger id.
			BattleStatus toStatus = (IsPlayerUnit() && target.IsPlayerUnit()) ? BattleStatus.PVP : BattleStatus.PVE;
            SetCombatState(toStatus, 0, target.mUnit.PlayerUUID);
		}
		
		protected virtual void CombatStateConnect(BattleStatus status, byte reason)
		{
		}
		//主动攻击某个目标时触发
		public virtual void OnHitOthter(XmdsVirtual target)
		{
		}

		private void SyncUnitCombatState(BattleStatus status)
		{
			mUnit.Dummy_0 = (byte)status;
		}
		
		private void InitOutOfCombatTime()
		{
			// Without IsUseCombatTimeCount no countdown is created, so UpdateOutOfCombatTime never
			// ends combat for this unit. Monsters and players read separate durations from the
			// config.
			if(mProp.IsUseCombatTimeCount)
			{
				if(mUnit.IsMonster)
				{
					mOutOfCombatTime = new TimeExpire<int>(XmdsConfig.Instance.OUTOF_BATTLE_MONSTER);
				}
				else
				{
					mOutOfCombatTime = new TimeExpire<int>(XmdsConfig.Instance.OUTOF_BATTLE_PLAYER);
				}
			}
		}
		//脱离战斗计时检查
		private void UpdateOutOfCombatTime(int time)
		{
			// Called only on slow refresh with the scaled interval. On expiry the drop to None
			// uses reason 0, so it still passes the guard-range check and can be refused.
			if(mInCombatState != BattleStatus.None && mOutOfCombatTime != null && mOutOfCombatTime.Update(time))
			{
				SetCombatState(BattleStatus.None);
			}
		}
		#endregion
		
		protected void InitBaseData(XmdsUnitProp data)
		{
			// MirrorProp starts as a clone, so later prop changes never write into the passed
			// data. A negative HP keeps whatever HP SetMaxHP left. The shield value fills both
			// MaxMP and CurrentMP, so the shield starts full.
			MirrorProp = (XmdsUnitProp)data.Clone();
			mUnit.SetMaxHP(data.MaxHP, true);
			if (data.HP >= 0)
			{
				mUnit.CurrentHP = data.HP;
			}
			mUnit.MaxMP = data.ShieldValue;
			mUnit.CurrentMP = data.ShieldValue;
			SycSkillCdReduce();
			SycControledTimeReduce();
			SycMoveSpeed();
			SycAttackSpeed();
		}
		
		public void SycMoveSpeed()
		{
			mUnit.SetMoveSpeed(MirrorProp.MoveSpeed);
		}
		
		private void SycAttackSpeed()
		{
			mUnit.SetAttackSpeed(MirrorProp.AttackSpeed);
		}
		
		private void SycMaxHP()
		{
			mUnit.SetMaxHP(MirrorProp.MaxHP, true);
		}
		
		private void SycSkillCdReduce()
		{
			mUnit.SetSkillCdReduce(MirrorProp.SkillCD);
		}
		
		private void SycControledTimeReduce()
		{
			mUnit.SetControledTimeReduce(MirrorProp.CtrlTimeReduce);
		}
		
		public bool IsMounted
		{
			get{return mIsMounted;}
			set{mIsMounted = value;}
		}
		
		private void CheckMountStatus(List<XmdsAvatarInfo> list)
		{
			if(list != null)
			{
				for(int i=0;i<list.Count;++i)
				{
					// The unit counts as mounted once any back-slot avatar has a file name. The
					// flag is never cleared here, so a list without one leaves an earlier true in
					// place.
					if(list[i].PartTag == XmdsAvatarInfo.XmdsAvatar.C_AVATAR_BACK)
					{
						if(!string.IsNullOrEmpty(list[i].FileName))
						{
							IsMounted = true;
							break;
						}
					}
				}
			}
		}

		
		private void InitRebornTimer()
		{
			// Each timer is created only once, so repeated calls keep their running progress.
			if (mHPRebornTimer == null)
			{
				mHPRebornTimer = new TimeInterval<int>(Coefficient_HPRebornTime);
				mHPRebornTimer.FirstTimeEnable = false;
			}
			if (mMPRebornTimer == null)
			{
				mMPRebornTimer = new TimeInterval<int>(GlobalData.SHIELD_RECOVER_INTERVAL);
				mMPRebornTimer.FirstTimeEnable = false;
			}
		}
		private void UpdateHPReborn(int intervalMS)
		{
			try
			{
				// Regeneration runs only while the unit is alive and below max HP. In combat the
				// MaxHPReborn amount is scaled by Coefficient_CombatHPReborn and rounded by
				// CastInt; out of combat it is applied unchanged.
				if(MirrorProp.HPReborn > 0 && mUnit.CurrentHP < mUnit.MaxHP 
						&& mHPRebornTimer != null && !mUnit.IsDead())
				{
					if (mHPRebornTimer.Update(intervalMS))
					{
						if(mInCombatState != BattleStatus.None)
						{
							mUnit.AddHP(CUtils.CastInt(MirrorProp.MaxHPReborn*Coefficient_CombatHPReborn), null,true);
						}
						else
						{
							mUnit.AddHP(MirrorProp.MaxHPReborn,null,true);
						}
					}
				}
			}
			catch(Exception e)
			{
				log.Error("UpdateHPReborn catch : " + mUnit.Info.ID+", IsActive: "+mUnit.IsActive+", "+ (mMPRebornTimer == null ? "timer null":"OK") + ", " + e);
			}
		}
		
		//护盾恢复
		private void UpdateMPReborn(int intervalMS)
		{
			try
			{
				// Recovery runs in SHIELD_RECOVER_TIME steps started by StartRecoverMP. Each step
				// adds MaxMP / SHIELD_RECOVER_TIME, and the last step adds whatever is missing, so
				// integer division leaves no gap. Example: MaxMP 100 over 3 steps adds 33, 33,
				// then 100 minus the current shield.
				if(mRecoverMPLeftTimes > 0 && mMPRebornTimer != null)
				{
					if (mMPRebornTimer.Update(intervalMS))
					{
						int value = 0;
						if (--mRecoverMPLeftTimes == 0)
						{
							value = mUnit.MaxMP - mUnit.CurrentMP;
						}
						else
						{
							value = mUnit.MaxMP / GlobalData.SHIELD_RECOVER_TIME;
						}
						AddMP(value, mUnit);
					}
				}
			}
			catch(Exception e)
			{
				log.Error("UpdateMPReborn catch : " + mUnit.Info.ID+", IsActive: "+mUnit.IsActive+", "+ (mMPRebornTimer == null ? "timer null":"OK") + ", " + e);
			}
		}
		/// <summary>
		/// reset true cancels any pending recovery steps; otherwise the full step count restarts,
		/// even if a recovery was already running.
		/// </summary>
		public void StartRecoverMP(bool reset = false)
		{
			if (reset)
			{
				mRecoverMPLeftTimes = 0;
			}
			else
			{
				mRecoverMPLeftTimes = GlobalData.SHIELD_RECOVER_TIME;
			}
		}
		
		public void OnUnitRemoved()
		{
			
		}
		
		public virtual int OnHit(XmdsVirtual attacker, AttackSource source)
		{
			AtkResult atkResult = new AtkResult();
			// An invincible unit hit by an untargeted source still puts the attacker into combat
			// and records hate. The hit itself reports immunity, is marked as no damage, and
			// returns 0.
			if (IsInvincible && source.FromExpectTarget == SkillTemplate.CastTarget.None)
			{
				attacker.OnHitOthter(this);
				attacker.mHateSystem.SetHateInfo(mUnit.ID,1);
				attacker.ChangeCombatStateFromAtk(this);
				mHateSystem.OnHitted(attacker, this, 0, ref atkResult);
				source.OutIsDamage = false;
				source.OutClientState = (int)UnitHitEventState.Immunity;
				return 0;
			}
			// The three Nothingness flags return 0 before any combat state or hate changes. They
			// are checked in order: buff sources, then skill or spell-unit sources, then
			// everything.
			if (NothingnessIgnoreBuff)
			{
				if (source.FromBuffState != null)
				{
					return 0;
				}
			}
			if (NothingnessIgnoreSkill)
			{
				if (source.FromSkillState != null || source.FromSpellUnit != null)
				{
					return 0;
				}
			}
			if (NothingnessIgnoreAll)
			{
				return 0;
			}
			
			// The calculator's sign decides the path: negative means healing, zero or positive
			// means damage. A unit hitting itself skips all combat and hate handling below.
			int damage = On_hit_unit_vs_unit(attacker, this, source, ref atkResult);
			// negative is Heal
			if (damage < 0)
			{
				// Healing pulls the healed unit into the healer's current combat state, if the
				// healer has one.
				OnHeal(attacker, -damage, ref atkResult);
				if(attacker.CombatState != BattleStatus.None)
				{//攻击者刚进入战斗状态
					SetCombatState(attacker.CombatState);
				}
			}
			//不是自身攻击自己
			else if(mUnit.ID != attacker.mUnit.ID)
			{
				// Zero damage that was not a dodge counts as a non-damaging hit. An untargeted
				// source still starts combat and hate for both sides. A source with an expected
				// target only shares combat state between the two units, in both directions.
				if(damage == 0 && source.OutClientState != (int)UnitHitEventState.Dodge)
				{
				//正常伤害流程
					if (source.FromExpectTarget == SkillTemplate.CastTarget.None)
					{
						attacker.OnHitOthter(this);
						{
							attacker.ChangeCombatStateFromAtk(this);
							mHateSystem.OnHitted(attacker, this, damage, ref atkResult);
							// calculate battle state
							BattleStatus status = IsPlayerUnit() && attacker.IsPlayerUnit() ? BattleStatus.PVP : BattleStatus.PVE;
							// UnderAttackCheck runs only on the first move into PVP, before the
							// state is set.
							if (status == BattleStatus.PVP && CombatState != BattleStatus.PVP)
							{
								UnderAttackCheck(attacker);
							}
							SetCombatState(status, 0, attacker.mUnit.PlayerUUID);
							MountOnHitCheck(attacker);
							MountOnHit(source);
						}
					}
					else
					{
						if (this != attacker)
						{
							if(CombatState != BattleStatus.None)
							{
								attacker.SetCombatState(CombatState);
							}
							if(attacker.CombatState != BattleStatus.None)
							{
								SetCombatState(attacker.CombatState);
							}
						}
					}
				}
				else
				{
					// Real damage and dodges take this path. The order is: defender state,
					// attacker state, threat event, hate, mount checks, shield loss, then each
					// side's card module.
					attacker.OnHitOthter(this);
					BattleStatus status = IsPlayerUnit() && attacker.IsPlayerUnit() ? BattleStatus.PVP : BattleStatus.PVE;
					if (status == BattleStatus.PVP && CombatState != BattleStatus.PVP)
					{
						UnderAttackCheck(attacker);
					}
					SetCombatState(status, 0, attacker.mUnit.PlayerUUID);
					attacker.ChangeCombatStateFromAtk(this);
					attacker.DispatchCalThreatValueEvent(this,source,ref atkResult);
					mHateSystem.OnHitted(attacker, this, damage, ref atkResult);
					MountOnHitCheck(attacker);
					MountOnHit(source);
					// Shield loss is read from atkResult after the calculator and hate handlers
					// fill it, and it is applied only to units that have a shield.
					if (mUnit.MaxMP > 0 && atkResult.breakShieldValue > 0)
					{
						AddMP(-atkResult.breakShieldValue, attacker.mUnit, source);
					}					
					attacker.mCardModule.OnHitOther(this, source, damage, DamageType.None);
					mCardModule.OnHitDamage(attacker, source, damage, DamageType.None);
				}
			}
			return damage;
		}
		//受伤的一方，调用
		public virtual void OnUnitDead(XmdsVirtual killer)
		{
			// Reason 1 skips the guard-range check, so a dead unit always leaves combat before its
			// hate is cleared.
			TakeOffMount();
			SetCombatState(BattleStatus.None,1,"");
			if (mHateSystem != null)
			{
				mHateSystem.Clear();//怪物清除仇恨
			}
		}
		//攻击的一方，调用
		public virtual void OnKillUnit(XmdsVirtual dead)
		{
		}
		
		public virtual bool IsPlayerUnit()
		{
			return false;
		}
		
		public virtual XmdsVirtual_Player GetPlayerUnit()
		{
			return null;
		}
		
		public void OnHandleNetMessage(ObjectAction action)
		{
			
		}
		
		#region Trigger 
		public void OnTriggerStart(InstanceUnit.TriggerState trigger, XmdsVirtual target)
		{
		}
		
		public virtual void OnUpdateTriggerSkill(int intervalMS, bool slowRefresh)
		{
			// Area state and battle props update on every tick. The timers run only on slow
			// refresh, with the interval scaled by ZONE_UPDATE_SLOW: if that were 3, a 33 ms tick
			// would advance them by 99 ms.
			UpdateAreaState(intervalMS);
		    UpdateBattlePropsChangeEvt();
		    
			if(slowRefresh)
			{
				int fixedTime = intervalMS * GlobalData.ZONE_UPDATE_SLOW;
				UpdateOutOfCombatTime(fixedTime);
				UpdateHPReborn(fixedTime);
				UpdateMPReborn(fixedTime);
				UpdateHateSystem(fixedTime);
			}

			UpdateSkillHelper(intervalMS, slowRefresh);
			mCardModule.Update(intervalMS, slowRefresh);
		}
		#endregion
		
		#region Buff 
		public void OnBuffBegin(InstanceUnit.BuffState state, XmdsVirtual sender)
		{
			BuffTemplate template = state.Data;
			XmdsBuffProperties prop = (template.Properties as XmdsBuffProperties);
			
			// The buff state's Tag holds the UnitBuff instances built for this buff. A null or
			// other-typed Tag skips the per-buff callbacks but still dispatches the begin event.
			List<XmdsBuffVirtual> bufflist = null;
			if (state.Tag != null)
			{
				bufflist = state.Tag as List<XmdsBuffVirtual>;
			}
			MountOnBuffBegin(template);
			if (bufflist != null)
			{
				for (int i = 0; i < bufflist.Count; ++i)
				{
					var buff = bufflist[i] as XmdsSkillTemplate.Skills.UnitBuff;
					buff.BuffBegin(this, sender, state);
				}
			}
			
			DispatchBuffEvent(state, BuffEventType.Begin, null);
		}

		public void OnBuffUpdate(InstanceUnit.BuffState state, int time)
		{
			BuffTemplate template = state.Data;
			List<XmdsBuffVirtual> bufflist = null;
			if (state.Tag != null)
			{
				bufflist = state.Tag as List<XmdsBuffVirtual>;
			}
			// The buff is removed by template id only when every UnitBuff in the list reports
			// invalid on the same update. A null or empty list never triggers removal.
			if (bufflist != null && bufflist.Count != 0)
			{
				int count = 0;
				for (int i = 0; i < bufflist.Count; ++i)
				{
					var buff = bufflist[i] as XmdsSkillTemplate.Skills.UnitBuff;
					buff.BuffUpdate(this, state);
					if (buff.IsInvaild())
					{
						++count;
					}
				}
				if (count == bufflist.Count)
				{
					mUnit.removeBuff(template.ID,"code");
				}
			}
		}

		public void OnBuffEnd(InstanceUnit.BuffState state, string result, bool replace)
		{
			BuffTemplate template = state.Data;
			XmdsBuffProperties prop = (template.Properties as XmdsBuffProperties);

			List<XmdsBuffVirtual> bufflist = null;
			if (state.Tag != null)
			{
				bufflist = state.Tag as List<XmdsBuffVirtual>;
			}
			if (bufflist != null)
			{
				for (int i = 0; i < bufflist.Count; ++i)
				{
					var buff = bufflist[i] as XmdsSkillTemplate.Skills.UnitBuff;
					buff.BuffEnd(this, state, replace);
				}
			}
			
			DispatchBuffEvent(state, BuffEventType.End, result);
			// A replaced buff is reported as Replace and any other end as Normal, after the end
			// event has been dispatched.
			DispatchRemoveBuffEvent(template, this, replace ? XmdsCommon.CYVATROModule.Interface.BuffRemoveType.Replace : XmdsCommon.CYVATROModule.Interface.BuffRemoveType.Normal);
		}
		#endregion 
		
		#region UnitProp
		protected void UnitPropRefresh(XmdsUnitProp prop = null)
		{
			// With no prop given, the mirror is rebuilt from a fresh clone of the origin, so
			// ChangeProp must replay every entry of mPropChangeMap. A passed prop is used as-is,
			// not cloned.
			if (prop == null)
			{
				var origin = GetOriginProp();
				MirrorProp =  origin.Clone() as XmdsUnitProp;
			}
			else
			{
				MirrorProp = prop;
			}
			
			foreach (var kv in mPropChangeMap)
			{
				ChangeProp(kv.Value);
			}
			// oldMax is taken after the buff changes above, so MaxHP_Float is resynced only when
			// the player's PropExt alters MaxHP.
			int oldMax = MirrorProp.MaxHP;
			if (mProp.ServerData.PropExt != null && mUnit.IsPlayer)
			{
				MirrorProp.AddTo(mProp.ServerData.PropExt);
			}
			
			SycMaxHP();
			SycSkillCdReduce();
			SycControledTimeReduce();
			SycMoveSpeed();
			SycAttackSpeed();
			
			if (MirrorProp.MaxHP != oldMax)
			{
				SyncBattlePropsFields(UnitAttributeType.MaxHP_Float);
			}   
		}
		
		private void ChangeProp(PropChangeOperation opt)
		{
			// Origin values are the base for percent changes, so percent buffs scale from unbuffed
			// stats rather than compounding.
			XmdsUnitProp origin = GetOriginProp();
			
			switch(opt.Type)
			{
			case UnitAttributeType.Defence:
				if (opt.OpType == PropChangeOperation.OperateType.Percent)
				{
					MirrorProp.DefencePer += opt.Value;
				}
				else
				{
					MirrorProp.BaseDefence += opt.Value;
				}
				XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.PrintAttrErrorInfo(this, opt.Type, MirrorProp.Defence, GetOriginProp().Defence);
				break;
			case UnitAttributeType.CritRate:
				MirrorProp.CritRate += opt.Value;
				break;
			case UnitAttributeType.MaxHP:
				if (opt.OpType == PropChangeOperation.OperateType.Percent)
				{
					MirrorProp.HPPer += opt.Value;
				}
				else
				{
					MirrorProp.BaseMaxHP += opt.Value;
				}
				mUnit.SetMaxHP(MirrorProp.MaxHP, true);
				XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.PrintAttrErrorInfo(this, opt.Type, MirrorProp.MaxHP, GetOriginProp().MaxHP);
				break;
			case UnitAttributeType.Attack:
				if (opt.OpType == PropChangeOperation.OperateType.Percent)
				{
					MirrorProp.AttackPer += opt.Value;
				}
				else
				{
					MirrorProp.BaseAttack += opt.Value;
				}

				// Attack is logged only when the buffed MaxAttack exceeds three times the origin
				// value.
				if (MirrorProp.MaxAttack > GetOriginProp().MaxAttack * 3)
				{
					XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.PrintAttrErrorInfo(this, opt.Type, MirrorProp.MaxAttack, GetOriginProp().MaxAttack);
				}
				break;
			case UnitAttributeType.HealedEffect:
				MirrorProp.HealedEffect += opt.Value;
				break;
			case UnitAttributeType.HealEffect:
				MirrorProp.HealEffect += opt.Value;
				break;
			case UnitAttributeType.PlayerDamageReduce:
				MirrorProp.PlayerDamageReduce += opt.Value;
				XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.PrintAttrErrorInfo(this, opt.Type, MirrorProp.PlayerDamageReduce, opt.Value);
				break;
			case UnitAttributeType.MoveSpeed:
				// Move speed takes a percent or flat change scaled from the origin, while
				// VelocityAddition accumulates the raw value whatever the operation type.
				MirrorProp.MoveSpeed += GetOpValueFloat(origin.MoveSpeed, opt.Value, opt.OpType);
				MirrorProp.VelocityAddition += opt.Value;
				break;
			case UnitAttributeType.PickupRange:
				MirrorProp.pickupRange += GetOpValue(origin.pickupRange, opt.Value, opt.OpType);
				break;
			case UnitAttributeType.AttackSpeed:
				MirrorProp.AttackSpeed += GetOpValue(origin.AttackSpeed, opt.Value, opt.OpType);
				break;
			case UnitAttributeType.SkillLanuchSpeed:
				MirrorProp.SkillCD += GetOpValue(origin.SkillCD, opt.Value, opt.OpType);
				break;
			case UnitAttributeType.ControlTimeReduce:
				MirrorProp.CtrlTimeReduce += opt.Value;
				break;
			case UnitAttributeType.SkillDamage:
				MirrorProp.SkillDamageAdd += opt.Value;
				break;
			case UnitAttributeType.IngoreDefence:
				if (opt.OpType == PropChangeOperation.OperateType.Percent)
				{
					MirrorProp.IgnoreDefensePer += opt.Value;
				}
				else
				{
					MirrorProp.BaseIgnoreDefense += opt.Value;
				}
				break;
			case UnitAttributeType.SkillLeech:
				MirrorProp.ActiveAtkLeech += opt.Value;
				break;
			case UnitAttributeType.CritDamage:
				MirrorProp.CritDamage += opt.Value;
				break;
			case UnitAttributeType.PlayerDamageAdd:
				MirrorProp.PlayerDamageAdd += opt.Value;
				XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.PrintAttrErrorInfo(this, opt.Type, MirrorProp.PlayerDamageAdd, opt.Value);
				break;
			case UnitAttributeType.MonsterDamageAdd:
				MirrorProp.monsterDamageAdd += opt.Value;
				break;
			case UnitAttributeType.MonsterDamageReduce:
				MirrorProp.monsterDamageReduce += opt.Value;
				break;
			case UnitAttributeType.AllDmgAdd:
				MirrorProp.AllDmgAdd += opt.Value;
				XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.PrintAttrErrorInfo(this, opt.Type, MirrorProp.AllDmgAdd, opt.Value);
				break;
			case UnitAttributeType.AllDmgReduce:
				MirrorProp.AllDmgReduce += opt.Value;
				XmdsCommonServer.Plugin.CYVATROXmdsModule.CYVATROXmdsHackerModule.PrintAttrErrorInfo(this, opt.Type, MirrorProp.AllDmgReduce, opt.Value);
				break;
			// SetMaxHP overwrites BaseMaxHP instead of adding, so it replaces changes replayed
			// before it in the map.
			case UnitAttributeType.SetMaxHP:   MirrorProp.BaseMaxHP = opt.Value; break;
			case UnitAttributeType.CritRate_NormalAtk: MirrorProp.NormalAtkCriteRate += opt.Value; break;
			case UnitAttributeType.HPRecover:
                if (opt.OpType == PropChangeOperation.OperateType.Percent)
                {
                    MirrorProp.HPRecoverPer += opt.Value;
                }
                else
                {
                    MirrorProp.HPReborn += opt.Value;
                }
			break;
			case UnitAttributeType.EAttack_Gold:   MirrorProp.ArtifactAttack[0] += opt.Value;  break;
			case UnitAttributeType.EAttack_Wood:   MirrorProp.ArtifactAttack[1] += opt.Value;  break;
			case UnitAttributeType.EAttack_Water:  MirrorProp.ArtifactAttack[3] += opt.Value; break;
			case UnitAttributeType.EAttack_Fire:   MirrorProp.ArtifactAttack[4] += opt.Value;  break;
			case UnitAttributeType.EAttack_Soil:   MirrorProp.ArtifactAttack[2] += opt.Value;  break;
			case UnitAttributeType.EDefence_Gold:  MirrorProp.ArtifactDefense[0] += opt.Value; break;
			case UnitAttributeType.EDefence_Wood:  MirrorProp.ArtifactDefense[1] += opt.Value; break;
			case UnitAttributeType.EDefence_Water: MirrorProp.ArtifactDefense[3] += opt.Value;break;
			case UnitAttributeType.EDefence_Fire:  MirrorProp.ArtifactDefense[4] += opt.Value; break;
			case UnitAttributeType.EDefence_Soil:  MirrorProp.ArtifactDefense[2] += opt.Value; break;
			case UnitAttributeType.ToBoss_CriteRate:    MirrorProp.ToBossCritRate += opt.Value; break;
			case UnitAttributeType.ToBoss_CriteDamage:  MirrorProp.ToBossCritDamage += opt.Value; break;
			case UnitAttributeType.MonsterRestraint_1:  MirrorProp.MonsterRestraint[0] += opt.Value; break;
			case UnitAttributeType.MonsterRestraint_2:  MirrorProp.MonsterRestraint[1] += opt.Value; break;
			case UnitAttributeType.MonsterRestraint_3:  MirrorProp.MonsterRestraint[2] += opt.Value; break;
			case UnitAttributeType.MonsterRestraint_4:  MirrorProp.MonsterRestraint[3] += opt.Value; break;
			case UnitAttributeType.MonsterRestraint_5:  MirrorProp.MonsterRestraint[4] += opt.Value; break;
			}
		}
		
		private int GetOpValue(float baseValue, float changeValue, PropChangeOperation.OperateType type)
		{
			float change = 0;
			if (type == PropChangeOperation.OperateType.Percent)
			{
				// Percent values are divided by PERER before scaling the base. For example, if
				// PERER were 10000, base 1000 with change 500 gives 50, and CastInt then rounds
				// the result to an int.
				change = baseValue * (changeValue/ XmdsDamageCalculator.PERER);
			}
			else
			{
				change = changeValue;
			}
			return CUtils.CastInt(change);
		}
		
		private float GetOpValueFloat(float baseValue, float changeValue, PropChangeOperation.OperateType type)
		{
			float change = 0;
			if (type == PropChangeOperation.OperateType.Percent)
			{
				change = baseValue * (changeValue/ XmdsDamageCalculator.PERER);
			}
			else
			{
				change = changeValue;
			}
			return change;
		}
	
		public PropChangeOperation CreatePropChangeOpertation(XmdsSkillTemplate.Skills.UnitBuff buff = null)
		{
			// With no buff the operation is bound to id 0.
			return new PropChangeOperation(buff == null ? 0 : buff.GetBindBuffID());
		}
		
		//only  update base-hp-flat
		public void ChangeMaxHP(int addValues)
		{
			// The server base and the mirror both take the change; MirrorProp is not rebuilt here.
			mProp.ServerData.Prop.BaseMaxHP += addValues;
			MirrorProp.BaseMaxHP += addValues;
			mUnit.SetMaxHP(MirrorProp.MaxHP, true);
		}
		
		//only  update base-att-flat and refresh mirror
		public void ChangeAttack(int addValues)
		{
			mProp.ServerData.Prop.BaseAttack += addValues;
			// Unlike ChangeMaxHP, this rebuilds the whole mirror, so the new base flows through
			// every queued change and every unit sync.
			this.UnitPropRefresh();
		}
		
		// only  update base-def-flat and refresh mirror
		public void ChangeDefence(int addValues)
		{
			mProp.ServerData.Prop.BaseDefence += addValues;
			this.UnitPropRefresh();
		}
		#endregion 
    }
}
