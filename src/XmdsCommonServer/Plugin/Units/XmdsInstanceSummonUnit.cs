/*
 * Drives unit following and summoned-creature behaviour. StateFollowLeader follows a leader and
 * asks the unit's XmdsVirtual to summon a mount when the leader is too far away.
 * XmdsInstanceSummonUnit is a pet-derived unit that snaps onto an optional bound unit each tick,
 * dies when its lifetime runs out or its summoner goes inactive, and auto-casts on the nearest
 * units. XmdsStateFollow is a two-phase Move/Hold follow state driven by subclass range checks.
 * Its subclasses add attacking: XmdsStateFollowAndAttack derives its ranges from a chosen skill,
 * and XmdsInstanceUnitStateMock uses the default skill at one fixed radius.
 */
using System;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonLang;
using CommonLang.Vector;
using XmdsCommon.Plugin;

namespace XmdsCommonServer.Plugin.Units {
	/// <summary>
	/// Keeps its own leader reference alongside the base state's target so the mount check can read
	/// the leader's position directly.
	/// </summary>
	public class StateFollowLeader : InstanceUnit.VStateFollowLeader
    {
		private InstanceZoneObject leader;
		public InstanceZoneObject Leader {
			get { return leader;}
			set {
				leader = value;
				// Setting the leader also retargets the base state, keeping the two references
				// in step.
				target = leader;
			}
		}
		
		/// <summary>
		/// The same object becomes both the base target and the leader.
		/// </summary>
		public StateFollowLeader(InstanceUnit unit, InstanceZoneObject target, int holdTime = 0)
				:base(unit, target, holdTime) { 
			leader = target;
		}
		
		/// <summary>
		/// With a null leader, the state sets no action status and starts no path.
		/// </summary>
		protected override void onStart() {
			if(leader != null) {
				unit.SetActionStatus(UnitActionStatus.Follow);
				MoveAI.FindPath(leader);
			}
		}
		
		/// <summary>
		/// The base update runs first, so FollowState reflects this tick's movement before the
		/// mount check.
		/// </summary>
		protected override void onUpdate() {
			base.onUpdate();
			
			if(FollowState == MoveState.Move) {
				var vr = unit.Virtual as XmdsVirtual;
				// Only when moving, not mounted, not debuffed and farther than the team follow
				// limit from the leader does it ask to summon a mount. This repeats every move
				// tick, so the receiver is expected to tolerate repeated requests.
				if(!vr.IsMounted && !vr.IsInDebuffStatus() &&
				   !CMath.includeRoundPoint(unit.X, unit.Y, unit.Templates.CFG.TEAMER_FOLLOW_DISTANCE_LIMIT, leader.X, leader.Y)) {
					// TimeMS of 0 and IsSummonMount true are passed straight to the virtual's
					// ReceiveMsgR2B.
					var msg = new XmdsCommonServer.Message.PlayerSummonMountEventR2B(){
						TimeMS = 0,
						IsSummonMount = true,
					};
					(unit.Virtual as XmdsVirtual).ReceiveMsgR2B(msg);
				}
			}
		}
		/// <summary>
		/// Once the leader is reached and followed, control goes back to the unit's own
		/// doSomething.
		/// </summary>
		protected override void onUpdateFollowed(IPositionObject target) {
			unit.doSomething();
		}

		/// <summary>
		/// Runs the same mount check as onUpdate, but only at the moment the state switches into
		/// moving. It relies on unit.Virtual being an XmdsVirtual.
		/// </summary>
		protected override void onChangedToMove(IPositionObject target) {
			var vr = unit.Virtual as XmdsVirtual;
			if(!vr.IsMounted && !vr.IsInDebuffStatus() &&
			   !CMath.includeRoundPoint(unit.X, unit.Y, unit.Templates.CFG.TEAMER_FOLLOW_DISTANCE_LIMIT, leader.X, leader.Y)) {
				var msg = new XmdsCommonServer.Message.PlayerSummonMountEventR2B(){
					TimeMS = 0,
					IsSummonMount = true,
				};
				(unit.Virtual as XmdsVirtual).ReceiveMsgR2B(msg);
			}
		}
	}
	
    /// <summary>
    /// 召唤兽单位
    /// 和地图无关，召唤的生物可以跟着宠物隐形，可以钻进箱子，不会受到其他单位的阻挡
    /// </summary>
    public class XmdsInstanceSummonUnit : XmdsInstancePet {
		/// <summary>
		/// Reports that this unit takes part in no object intersection.
		/// </summary>
		public override bool IntersectObj {
			get {
				return false;
			}
		}

        public XmdsInstanceSummonUnit(InstanceZone zone, UnitInfo info, string name, 
									  int force, int level)
						: base(zone, info, name, force, level) {
		}
		
		/// <summary>
		/// When set, onUpdate moves this unit onto BindUnit's position every tick. Disposing clears
		/// it.
		/// </summary>
		public InstanceUnit BindUnit{ get ;set;}
		
		/// <summary>
		/// Summons of type Cancel start in aggressive follow mode once added to the zone.
		/// </summary>
		protected override void onAdded(bool pointLv) {
			base.onAdded(pointLv);
			
			if(Info.SumType == SummonType.Cancel) {
                SetFollowMode(XmdsPetConifg.XmdsPetFollowMode.Aggressive);
            }
		}

        /// <summary>
        /// These overrides make the summon count as a monster, not a pet and not a player unit,
        /// even though it derives from XmdsInstancePet.
        /// </summary>
        public override bool IsMonster {
			get {
				return true;
			}
		}

  		/// <summary>
  		/// The base update runs first, then the position snap, then the expiry check. For example,
  		/// with LifeTimeMS 5000 the unit is killed on the first tick where PassTimeMS reaches 5000.
  		/// </summary>
  		protected override void onUpdate(bool slowRefresh) {
			base.onUpdate(slowRefresh);

			//寿命为零 or 召唤它的主人消失，则这个召唤兽会立即消失
			if(BindUnit != null) {
				// Only calls setPos when a coordinate differs, so a stationary bind unit causes no
				// repositioning.
				if(this.X != BindUnit.X || this.Y != BindUnit.Y) {
					setPos(BindUnit.X, BindUnit.Y, false);
				}
			}

            if (PassTimeMS >= Info.LifeTimeMS ||(SummonerUnit != null && !SummonerUnit.IsActive)) {
				kill(null, false);
			}
		}
		
		/// <summary>
		/// Any call made before the virtual reports finished skill init does nothing. Skills are
		/// therefore only set by a later call made once IsFinishSkillInit returns true.
		/// </summary>
		public override void InitSkills(LaunchSkill baseSkill, LaunchSkill[] skills) {
			if(Virtual == null ||
			   !(Virtual as XmdsVirtual).IsFinishSkillInit())
				return;
			
			// 这里的技能初始化需要延迟一下，要等主人的技能技能初始化完之后，
			// 才给召唤兽附加主人的技能
			base.InitSkills(baseSkill, skills);
		}

        /// <summary>
        /// Accepts any unit, so TryAtkSelfEnemy leaves target filtering to Parent.IsAttackable and
        /// the range check.
        /// </summary>
        protected override bool IsCanAttack(InstanceUnit unit) {
            return true;
        }
		
		public override bool IsPet {
			get{
				return false;
			}
		}

		public override bool IsPlayerUnit {
			get {
				return false;
			}
		}
		
		protected override bool IsPetCanAttack() {
			return true;
		}

		/// <summary>
		/// Left empty, so this summon's speed is not adjusted while following its master.
		/// </summary>
		protected override void followMasterChangeSpeed(float speedChag) {
		}
		
		/// <summary>
		/// Summons of type ReleaseDebuff or BoomAndDebuff do not follow their master; every other
		/// type does.
		/// </summary>
		protected override bool CheckFollowMaster()
		{
			return !(Info.SumType == SummonType.ReleaseDebuff 
				|| Info.SumType == SummonType.BoomAndDebuff);
		}
		
		/// <summary>
		/// The summon counts as out of battle only while its current state is StateIdle.
		/// </summary>
		public override bool checkOutOffBattle()
		{
			return CurrentState is StateIdle ? true : false;
		}
		
		/// <summary>
		/// BindUnit is dropped before base disposal, so no further position snapping refers to it.
		/// </summary>
		protected override void Disposing() {
			BindUnit = null;
		    base.Disposing();
		}
		
		/// <summary>
		/// Collects units within GuardRange of this unit, drops inactive ones and sorts the rest
		/// nearest first. Each AutoLaunch skill that TryLaunch accepts is then tried against those
		/// units in order. Returns true on the first successful tryAutoLaunch, otherwise false.
		/// </summary>
		protected override bool TryAtkSelfEnemy() {
			// The pooled list is returned to the pool when the using block ends.
			using (var nearUnits = ListObjectPool<InstanceUnit>.AllocAutoRelease()) {
				Parent.getObjectsRoundRange<InstanceUnit>(Collider.Object_BlockBody_TouchRound, X, Y, Info.GuardRange, nearUnits, AoiStatus);
				DoAndRemoveCollection.UpdateAndRemove(nearUnits, u => !u.IsActive);
				if(nearUnits != null && nearUnits.Count > 0) {
					nearUnits.Sort((a, b) => {
								var da = CMath.getDistanceSquare(a.X, a.Y, X, Y);
								var db = CMath.getDistanceSquare(b.X, b.Y, X, Y);
								// The difference of squared distances is truncated to int. For
								// example, 2.5 against 2.0 gives 0, so units whose squared
								// distances differ by less than 1 compare as equal.
								return (int)(da-db);
							});
					
					// 依次尝试可自动释放的技能
					foreach(var skill in SkillStatus) {
						if(!skill.LaunchSkill.AutoLaunch || !skill.TryLaunch())
							continue ;
						
						foreach(var u in nearUnits) {
							if(!IsCanAttack(u))
								continue ;
							
							if(Parent.IsAttackable(this, u, skill.Data.ExpectTarget, AttackReason.ActiveAttack,
                                                   skill.Data)) {
								// The allowed reach is GuardRange plus the skill's AttackRange,
								// not the attack range alone.
								if(CheckInAtkRange(u, Info.GuardRange + skill.Data.AttackRange)) {
									// 尝试自动释放
									if(tryAutoLaunch(skill, u)) {
										return true;
									}
								}
							}
						}
					}
				}
			}
			return false;
		}
    }

	public class XmdsInstanceUnitStateMachine {
		/// <summary>
		/// Two phases: in Move the unit paths toward the target until CheckTargetInMinRange holds,
		/// then switches to Hold. In Hold it stays until the optional hold timer allows it and the
		/// target is outside CheckTargetInMaxRange, then switches back to Move. Subclasses supply
		/// the two ranges and IsActive.
		/// </summary>
		public abstract class XmdsStateFollow : InstanceUnit.State {
			public abstract override bool IsActive{ get; }
			
			/// <summary>
			/// Starts as Move; onStart then sets the real initial phase.
			/// </summary>
			private readonly State<MoveState> state = 
									new State<MoveState>(MoveState.Move);
			private IPositionObject target;
			private MoveAI moveAI;
			/// <summary>
			/// Decides whether the min range or the max range is used to choose the initial phase
			/// in onStart.
			/// </summary>
			private readonly bool begin_in_min_range;
			/// <summary>
			/// Null means Hold has no delay before it may switch back to Move.
			/// </summary>
			private TimeInterval<int> start_move_hold_time;

            public enum MoveState {
				Hold, // 可以攻击
				Move, // 追踪敌人
			}
			
			public XmdsStateFollow(InstanceUnit unit,
				   				   InstanceZoneObject target,
				   				   bool beginInMinRange = true)
				: base(unit) {
				begin_in_min_range = beginInMinRange;
				this.target = target;
                moveAI = new MoveAI(unit, true, -1);
			}
			
            /// <summary>
            /// Compares against the MoveAI's current target, not the stored one. The replacement
            /// MoveAI has no target yet, so the next Move tick calls FindPath for the new target.
            /// </summary>
            public void ChangeMoveTarget(IPositionObject target) {
            	if(moveAI.Target == target)
            		return;
            	
            	// 重置寻路类，clear路径
            	this.target = target;
               	moveAI = new MoveAI(unit, true, -1);
            }
            
			protected abstract bool CheckTargetInMinRange();
            protected abstract bool CheckTargetInMaxRange();
                                
			/// <summary>
			/// Reports false while no MoveAI exists.
			/// </summary>
			public bool IsNoWay{
				get{
					return moveAI == null ? false : moveAI.IsNoWay;
				}
			}
			
			public IPositionObject Target {
				get{
					return target;
				}
			}
			
			public MoveState FollowState {
				get{
					return state.Value;
				}
			}
			
			/// <summary>
			/// The getter gives 0 when no timer exists. The setter ignores zero, negative and
			/// unchanged values, so once set the delay cannot be cleared back to zero through it.
			/// </summary>
			public int StartMoveHoldTimeMS {
				get{
					return start_move_hold_time != null ? start_move_hold_time.IntervalTimeMS : 0;
				}
				
				set{
					if(value <= 0 || value == StartMoveHoldTimeMS)
						return ;
					
					start_move_hold_time = new TimeInterval<int>(value);
				}
			}
			
			/// <summary>
			/// Does nothing here; XmdsStateFollowAndAttack overrides it to stop attacking.
			/// </summary>
			public virtual void MarkCannotArriveToAttack() {}
			
            /// <summary>
            /// Returns true for every new state. XmdsInstanceUnitStateMock narrows this.
            /// </summary>
            public override bool onBlock(InstanceUnit.State new_state) {
            	return true;
            }
            
			/// <summary>
			/// Already in range means Hold with FollowFind status and no path. Otherwise the state
			/// is Move with Follow status and a path is searched toward the target.
			/// </summary>
			protected override void onStart() {
				if(cheekBeginInRange()) {
					state.ChangeState(MoveState.Hold);
					unit.SetActionStatus(UnitActionStatus.FollowFind);
				} else {
					state.ChangeState(MoveState.Move);
					unit.SetActionStatus(UnitActionStatus.Follow);
					moveAI.FindPath(target);
				}
			}
			
			/// <summary>
			/// An inactive state hands control to doSomething each tick and skips both phases.
			/// </summary>
			protected override void onUpdate() {
				if(!IsActive) {
					unit.doSomething();
					return ;
				}

				switch(FollowState) {
					case MoveState.Move:
						// Reaching the min range takes priority over moving on this tick.
						if(CheckTargetInMinRange()) {
							changeToHold();
							return ;
						}
						
						// A unit that cannot move does not advance the path, but the no-way check
						// below still runs.
						if(!unit.IsCannotMove) {
							if(moveAI.Target == null)
								moveAI.FindPath(target);
							moveAI.Update();
						}
						
						// When no path exists, being within max range is enough to hold. Otherwise
						// the subclass is told the target is unreachable and the unit picks a new
						// action.
						if(moveAI.IsNoWay) {
							if(CheckTargetInMaxRange())
								changeToHold();
							else {
								MarkCannotArriveToAttack();
								unit.doSomething();
							}
						}
						break;
					case MoveState.Hold:
						// The timer is advanced on every Hold tick before the range test. Leaving
						// Hold needs both the timer's Update returning true (or no timer) and the
						// target outside max range.
						if((start_move_hold_time == null ||
							start_move_hold_time.Update(zone.UpdateIntervalMS)) && !CheckTargetInMaxRange()) {
							changeToMove();
						} else {
							onUpdateFollowed(target);
						}
						break;
				}
			}

		    protected override void onStop() {}

            private bool cheekBeginInRange() {
				if(begin_in_min_range) {
					return CheckTargetInMinRange();
				} else {
					return CheckTargetInMaxRange();
				}
			}
			
			/// <summary>
			/// The phase and status change before the hooks run, so onInRangeChanged and
			/// onChangedToMove already see FollowState as Move.
			/// </summary>
			private void changeToMove() {
				state.ChangeState(MoveState.Move);
                unit.SetActionStatus(UnitActionStatus.Follow);
				moveAI.FindPath(target);
				onInRangeChanged();
				onChangedToMove(target);
			}
			
			/// <summary>
			/// The path is paused rather than cleared, and the hooks run after the phase has become
			/// Hold.
			/// </summary>
			private void changeToHold() {
				state.ChangeState(MoveState.Hold);
				unit.SetActionStatus(UnitActionStatus.FollowFind);
				moveAI.Pause();
				onInRangeChanged();
				onChangedToHold(target);
			}
			
			protected virtual void onInRangeChanged() {}
			
			protected virtual void onUpdateFollowed(IPositionObject target) {}
			
			protected virtual void onChangedToMove(IPositionObject target) {}
			
			protected virtual void onChangedToHold(IPositionObject target) {}
		}
		
	    /// <summary>
	    /// 进行追撞和攻击的 AI
	    /// 会追撞目标，并且会攻击处于可攻击范围的目标
	    /// </summary>
	    public class XmdsStateFollowAndAttack : XmdsStateFollow {
	        /// <summary>
	        /// Assumed non-null: IsActive and the range checks read it without a check.
	        /// </summary>
	        private InstanceUnit targetUnit;
	        private SkillTemplate.CastTarget expectTarget;
	        private TimeInterval<int> checkAdjustLaunchSkillTime;
	        private InstanceUnit.SkillState launchSkill;
	        private bool can_auto_focus_near_target = false;
	        private float min_distance;
	        private float max_distance;
	        private bool can_attack = true;
	        private bool can_random_skill = true;
	        
            /// <summary>
            /// Turns false once MarkCannotArriveToAttack or a failed IsAttackable check clears
            /// can_attack, or when the target goes inactive. The base onUpdate then hands control
            /// to doSomething.
            /// </summary>
            public override bool IsActive {
            	get {
            		return can_attack && targetUnit.IsActive;
            	}
            }
	        
			/// <summary>
			/// Setting a skill also overwrites expectTarget with that skill's ExpectTarget.
			/// </summary>
			public InstanceUnit.SkillState ExpectSkillState{
				get{
					return launchSkill;
				}
				set{
					launchSkill = value;
    				expectTarget = value.Data.ExpectTarget;
				}
			}
            
            public override void MarkCannotArriveToAttack() {
            	can_attack = false;
            }
            
            /// <summary>
            /// Falls back to the unit's DefaultSkill when no skill state is chosen.
            /// </summary>
            public SkillTemplate ExpectSkill {
            	get {
            		return launchSkill != null ? launchSkill.Data : unit.DefaultSkill;
            	}
            }
	        
			public InstanceUnit TargetUnit{
				get{
					return targetUnit;
				}
				set{
					targetUnit = value;
				}
			}
			public SkillTemplate.CastTarget ExpectTarget{
				get{
					return expectTarget;
				}
			}

			public bool IsLaunchRandomSkill{
				get{
					return can_random_skill;
				}
				set{
					can_random_skill = value;
				}
			}
			
			public bool IsAutoFocusNearTarget{
				get{
					return can_auto_focus_near_target;
				}
				set{
					can_auto_focus_near_target = value;
				}
			}
	
	        /// <summary>
	        /// Passes beginInMinRange false, so the starting phase depends on the max range.
	        /// Because the setter ignores non-positive values, a configured hold time of 0 leaves
	        /// no delay.
	        /// </summary>
	        public XmdsStateFollowAndAttack(InstanceUnit unit, InstanceUnit target,
	                                 SkillTemplate.CastTarget expectTarget = SkillTemplate.CastTarget.None,
	                                 bool autoFocusNearTarget = false,
	                                 InstanceUnit.SkillState lanuchSkill = null)
	            : base(unit, target, false)
	        {
	            targetUnit = target;
	            this.expectTarget = expectTarget;
	            can_auto_focus_near_target = autoFocusNearTarget;
	            StartMoveHoldTimeMS = zone.Templates.CFG.AI_FOLLOW_AND_ATTACK_HOLD_TIME_MS;
	            launchSkill = lanuchSkill;
	        }
	
	        /// <summary>
	        /// Ranges are computed first, since resetMaxMinRange may pick a skill and base.onStart
	        /// needs the ranges. A random launchable skill is taken only if none was chosen by
	        /// then.
	        /// </summary>
	        protected override void onStart() {
                resetMaxMinRange();
	            checkAdjustLaunchSkillTime = new TimeInterval<int>(zone.Templates.CFG.AI_FOLLOW_AND_ATTACK_HOLD_TIME_MS);
	            // Without a skill given to the constructor, a random launchable one is taken.
	            if(launchSkill == null) {
	                launchSkill = unit.getRandomLaunchableExpectSkill(expectTarget);
	            }
	            base.onStart();
	        }
	
	        /// <summary>
	        /// Attackability is rechecked on every Hold tick; a failure clears can_attack, which
	        /// ends the state through IsActive. If no skill launched and the skill has a keep
	        /// range, the unit may try repositioning.
	        /// </summary>
	        protected override void onUpdateFollowed(IPositionObject target) {
				can_attack = zone.IsAttackable(unit, targetUnit, expectTarget,
                                               AttackReason.Pursuit, ExpectSkill);
				if(can_attack) {
	                ((InstanceZoneObject)unit).faceTo(target.X, target.Y);
	                if(TryLaunchSkill() == null) {
		                var skill = ExpectSkill;
		                if(skill != null && skill.AttackKeepRange > 0) {
			                // A zero interval skips the timer, so the escape roll happens on every
			                // such tick.
			                if(checkAdjustLaunchSkillTime.IntervalTimeMS == 0 ||
			                   checkAdjustLaunchSkillTime.Update(zone.UpdateIntervalMS)) {
			                	// 尝试进入躲避状态
				                if(CUtils.RandomPercent(zone.RandomN, zone.Templates.CFG.AI_FOLLOW_AND_ATTACK_ADJUST_ESCAPE_PCT)) {
				                	// OnEndAdjustKeepRange is the callback that returns the unit
				                	// to this state afterwards.
				                	unit.startAdjustLaunchSkill(skill, targetUnit, OnEndAdjustKeepRange);
				                }
			                }
		                }
	                }
	            }
	        }
	        
	        protected override void onStop() {
	        	base.onStop();
	        }
	        
	
	        /// <summary>
	        /// While active, ranges are recomputed every tick before the base update, so a skill
	        /// change takes effect immediately.
	        /// </summary>
	        protected override void onUpdate() {
	            if(IsActive) {
	               	resetMaxMinRange();
	            }
	            base.onUpdate();
	        }
	
	        /// <summary>
	        /// The minimum starts at the combined body sizes. Example: bodies 1 and 1 give 2. With
	        /// atkRange 6 and no keep range, half is 2, so min and max become 4. Max then rises to
	        /// 6 plus the target's BodyHitSize, say 7. The unit closes to 4 and holds until the
	        /// target is beyond 7.
	        /// </summary>
	        private void resetMaxMinRange() {
	            var skill = ExpectSkillState;
	            min_distance = unit.BodyBlockSize + targetUnit.BodyBlockSize;
	            max_distance = min_distance;
	            bool check = true;
	            if(skill == null) {
	                var pickedSkill = unit.getRandomLaunchableExpectSkill(targetUnit, expectTarget, AttackReason.Pursuit, true);
	                if(pickedSkill != null)
	                {
	                	ExpectSkillState = pickedSkill;
	                	skill = pickedSkill;
	                	// A freshly picked skill skips the range check below, so it is not
	                	// re-rolled on the same call.
	                	check = false;
	                }
	            }
				
	            if(skill != null) 
	            {
					if(can_random_skill)
					{
						// 检查距离是否ok，如果不ok再次随机技能
						if(check && !skill.checkTargetRange(targetUnit)) {
		                    var pickedSkill = unit.getRandomLaunchableExpectSkill(targetUnit, expectTarget, AttackReason.Pursuit, true);
		                    if(pickedSkill != null) {
		                    	ExpectSkillState = pickedSkill;
		                    	skill = pickedSkill;
		                    }
		                }
					}
					
  	                // 限制单位尽量贴近
  	                var  atkRange = unit.GetSkillAttackRange(skill.Data);
	                var half = (atkRange - this.min_distance)/2;
	                // Keep-range skills whose AttackRange exceeds the keep range hold at the keep
	                // distance plus the target's body size instead of halfway in.
	                if(skill.Data.AttackKeepRange > 0 && skill.Data.AttackRange > skill.Data.AttackKeepRange) {
	                	// 补位时保持在最近攻击距离
	                	min_distance = Math.Max(min_distance,
	                	                        unit.GetSkillAttackRange(skill.Data.AttackKeepRange)
	                	                        + targetUnit.BodyBlockSize);
	                	max_distance = Math.Max(max_distance, min_distance);
	                } else if(half > 0) {
	                	min_distance += half;
	                	max_distance = Math.Max(max_distance, min_distance);
	                }
	                else {
	                	// When atkRange does not exceed the body sum, half is not positive and the
	                	// minimum becomes atkRange plus the target's body size.
	                	min_distance = Math.Max(min_distance, atkRange + targetUnit.BodyBlockSize);
	                	max_distance = Math.Max(max_distance, min_distance);
	                }
	                max_distance = Math.Max(max_distance, atkRange + targetUnit.BodyHitSize);
	            }
	        }
	        
	       	protected override bool CheckTargetInMaxRange()
	       	{
				return CMath.includeRoundPoint(unit.X, unit.Y, max_distance, targetUnit.X, targetUnit.Y);
	       	}
	        
	        protected override bool CheckTargetInMinRange() {
                return CMath.includeRoundPoint(unit.X, unit.Y, min_distance, targetUnit.X, targetUnit.Y);
	        }
	
	        /// <summary>
	        /// Faces the target and re-enters this same state object; returning true completes the
	        /// callback.
	        /// </summary>
	        protected virtual bool OnEndAdjustKeepRange(InstanceUnit.StateMove m) {
                unit.faceTo(Target.X, Target.Y);
                unit.changeState(this, false);
	            return true;
	        }
	
	        /// <summary>
	        /// The chosen skill is tried first, then a random skill if allowed. Returns the
	        /// launched skill's data, or null when nothing launched.
	        /// </summary>
	        protected virtual SkillTemplate TryLaunchSkill() {
	            // 使用指定技能
	            if(launchSkill == null) {
	                launchSkill = unit.getRandomLaunchableExpectSkill(expectTarget);
	            }
	            
	
	            InstanceUnit.StateSkill skillState = null;
	            var atkTarget = targetUnit == null ? null : new Vector2(targetUnit.X, targetUnit.Y);
	
	            if (launchSkill != null) {
	                skillState = unit.launchSkill(launchSkill.ID,
	                                                      new InstanceUnit.LaunchSkillParam(targetUnit.ID,
	                                                                                        atkTarget,
	                                                                                        can_auto_focus_near_target,
	                                                                                        false, 0, true, true));
	                if (skillState != null) {
	                    // OK
	                    return skillState.SkillData;
	                }
	            }
	
	            if (can_random_skill) {
	                skillState = unit.launchRandomSkill(expectTarget, 
	                                                            new InstanceUnit.LaunchSkillParam(targetUnit.ID,
	                                                                                              atkTarget,
	                                                                                              can_auto_focus_near_target,
	                                                                                              false, 0, true, true));
	                if (skillState != null) {
	                    // OK
	                    return skillState.SkillData;
	                }
	            }
	
	            return null;
	        }
	        
	        /// <summary>
	        /// Range values update on the next active tick. The path is reset only if the MoveAI's
	        /// target actually changes.
	        /// </summary>
	        public void ChangeAttackTarget(InstanceUnit.SkillState expectSkill, InstanceUnit target) {
	        	TargetUnit = target;
	        	ExpectSkillState = expectSkill;
	        	ChangeMoveTarget(target);
	        }
	    }
	    
		/// <summary>
		/// Follows the target and strikes it with the default skill. It also decides which states
		/// may replace it through onBlock.
		/// </summary>
		public class XmdsInstanceUnitStateMock : XmdsStateFollow, InstanceUnit.IStateNoneControllable {
			private InstanceUnit targetUnit;
        	/// <summary>
        	/// Fixed at construction as the default skill's AttackRange plus the target's body
        	/// size, for example 3 + 0.5 = 3.5. Both range checks use it, so Move and Hold switch
        	/// at one radius.
        	/// </summary>
        	private float max_distance;
			
            /// <summary>
            /// Setting mMarkRemove ends the state on its next update, even if the target is still
            /// active.
            /// </summary>
            public override bool IsActive {
            	get {
            		return targetUnit.IsActive && !mMarkRemove;
            	}
            }
            
            private bool can_attack = true;
            public bool mMarkRemove = false;	// 玩家表示状态，不会立即被清掉，要在怪物结束后才会清掉
	        public XmdsInstanceUnitStateMock(InstanceUnit unit, InstanceUnit targetUnit)
	            : base(unit, targetUnit, false)
	        {
	            this.targetUnit = targetUnit;
	            StartMoveHoldTimeMS = zone.Templates.CFG.AI_FOLLOW_AND_ATTACK_HOLD_TIME_MS;
	            max_distance = unit.DefaultSkill.AttackRange + targetUnit.BodyBlockSize;
	        }

	        public InstanceUnit GetTargetUnit() { return targetUnit; }

	        /// <summary>
	        /// base.onStart then replaces AutoReady with FollowFind or Follow, depending on range.
	        /// </summary>
	        protected override void onStart() {
                unit.SetActionStatus(UnitActionStatus.AutoReady);
	            base.onStart();
	        }

	        /// <summary>
	        /// The unit chooses its next action before base.onStop, which does nothing here.
	        /// </summary>
	        protected override void onStop() {
	        	unit.doSomething();
	            base.onStop();
	        }
	        
			/// <summary>
			/// Returns true only when this state is inactive, when a dead unit moves to StateDead,
			/// when the new state is another mock, or when a skill state's skill type is
			/// ContractSpellProgress; otherwise false.
			/// </summary>
			public override bool onBlock(InstanceUnit.State new_state) {
				if(!IsActive || (unit.IsDead() && new_state is InstanceUnit.StateDead)) {
					return true;
				} else if(new_state is XmdsInstanceUnitStateMock) {
					return true;
				} else if(new_state is InstanceUnit.StateSkill) {
					var skillState = new_state as InstanceUnit.StateSkill;
					if(skillState.Skill.GetSkillType() == XmdsSkillType.ContractSpellProgress) {
						return true;
					}
				}
				return false;
			}
				
	        /// <summary>
	        /// On every Hold tick the default skill is launched at the target, provided the zone
	        /// allows a pursuit attack with it.
	        /// </summary>
	        protected override void onUpdateFollowed(IPositionObject target) {
				can_attack = zone.IsAttackable(unit, targetUnit, SkillTemplate.CastTarget.None,
                                               AttackReason.Pursuit, unit.DefaultSkill);
				if(can_attack) {
	                ((InstanceZoneObject)unit).faceTo(targetUnit.X, targetUnit.Y);
				    unit.launchSkill(unit.DefaultSkillStatus(), new InstanceUnit.LaunchSkillParam(targetUnit.ID, null, false, false, 0, false, false));
				}
	        }
	        

	        protected override bool CheckTargetInMinRange() {
                return CMath.includeRoundPoint(unit.X, unit.Y, max_distance, targetUnit.X, targetUnit.Y);
	        }
	        
	       	protected override bool CheckTargetInMaxRange()	{
                return CMath.includeRoundPoint(unit.X, unit.Y, max_distance, targetUnit.X, targetUnit.Y);
	       	}
	       	
	       	/// <summary>
	       	/// Exposes this object as an InstanceUnit.State.
	       	/// </summary>
	       	public InstanceUnit.State AsState() {
				return this;
	       	}
		}
	}
}
