/*
 * Wraps a server-side InstanceUnit as a game unit: it keeps the unit's info, its
 * XmdsUnitProperties and a hate system, subscribes to the unit's events, and offers helpers for
 * HP/MP changes, client hint messages, buff checks, PK and scene queries, and a full reset. The
 * constructor only captures references; OnInit must run next to record the birth position, load
 * scene data, base data, mount status, the card module, skills and timers, push a client sync, and
 * subscribe the unit event handlers. OnDispose undoes those subscriptions, disposes the card
 * module and then calls Dispose, which drops timers, event handlers and registered events. Most
 * helpers read mProp.ServerData directly, so they assume those properties are present.
 */
using CommonLang;
using CommonLang.Log;
using CommonAI.data;
using CommonAI.Data;
using static CommonAI.XmdsConstConfig;
using CommonAI.Zone;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Formula;
using CommonAI.Zone.ZoneEditor;
using System.Collections.Generic;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;
using System.Diagnostics;
using System;
using System.Linq;

namespace XmdsCommonServer.Plugin
{
  public partial class XmdsVirtual : VirtualUnitBase, IVirtualUnit
  {
    public readonly UnitInfo mInfo;
    public readonly InstanceUnit mUnit;
    /// <summary>
    /// Set through an "as" cast in the constructor, so it is null when the unit's Properties object
    /// is of another type.
    /// </summary>
    public readonly XmdsUnitProperties mProp;
    public readonly XmdsHateSystem mHateSystem;
    public XmdsUnitProp MirrorProp;
    /// <summary>
    /// Birth coordinates are taken from the unit's position at the time OnInit runs, not at
    /// construction.
    /// </summary>
    protected float mBirthPosX;
    protected float mBirthPosY;

    /// <summary>
    /// IsCanReduceMP allows an MP reduction only when this count is zero or below, unless the call
    /// is forced.
    /// </summary>
    public int mRecoverMPLeftTimes;
    public string mPvpTriggerPlayerId;

    protected bool mFinishSkillInit = false;
    /// <summary>
    /// These three timers are built by the init helpers that OnInit calls and set to null in
    /// Dispose; Reset touches the two reborn timers only when they are non-null.
    /// </summary>
    private TimeExpire<int> mOutOfCombatTime = null;
    private TimeInterval<int> mHPRebornTimer = null;
    private TimeInterval<int> mMPRebornTimer = null;
    private bool mIsMounted = false;
    /// <summary>
    /// Starts at the zero value of BattleStatus.
    /// </summary>
    private BattleStatus mInCombatState = 0;
    public XmdsServerSceneData ServerSceneData = null;
    /// <summary>
    /// Reason code that Reset passes to SetCombatState when it forces the state back to None.
    /// </summary>
    public const byte COMBATSTATE_CHANGE_REASON_DORESET = 1;
    public const int INIT_SWITCH_LV = 70;

    protected OnCombatStateChangeEvent event_OnCombatStateChangeHandle;
    protected bool mTeamMemberVisible = true;

    private IJSCardSkillModule mCardModule; // 卡牌模块
    private IPlayerCache mPlayerCache;       // 玩家数据缓存对象

    private int mPropChangeOperationCount = 0;    // 属性改变操作总和
    private HashMap<int, PropChangeOperation> mPropChangeMap = new HashMap<int, PropChangeOperation>();

    private long mPreLaunchTime;

    protected PlayerBattlePropChangeEventB2C mBattlePropChangeEvt = null;

    private int mVirtualInventorySize = 0;

    private bool mIsInSafeArea = false;

    /// <summary>
    /// One handler list per event kind; the lists are readonly, so each list object lasts as long
    /// as this instance and is never replaced.
    /// </summary>
    private readonly List<OnHitHandler> mOnHitOtherLt = new List<OnHitHandler>();
    private readonly List<OnHitHandler> mOnHitDamageLt = new List<OnHitHandler>();
    private readonly List<OnBuffEventHandler> mOnBuffEventLt = new List<OnBuffEventHandler>();
    private readonly List<OnCalDmageHandler> mOnCalDamageLt = new List<OnCalDmageHandler>();
    private readonly List<OnLaunchSkillOverHandler> mOnLaunchSkillOverLt = new List<OnLaunchSkillOverHandler>();
    private readonly List<OnGetAtkTargetHandler> mOnGetAtkTargetLt = new List<OnGetAtkTargetHandler>();
    private readonly List<OnGetSkillDamageInfo> mOnGetSkillDamageInfoLt = new List<OnGetSkillDamageInfo>();
    private readonly List<OnStateSkillEnd> mOnStateSkillEndLt = new List<OnStateSkillEnd>();
    private readonly List<OnTryAddBuff> mOnTryAddBuffLt = new List<OnTryAddBuff>();
    private readonly List<OnRemoveBuff> mOnRemoveBuffLt = new List<OnRemoveBuff>();
    private readonly List<OnTrySendSpell> mOnTrySendSpellLt = new List<OnTrySendSpell>();
    private readonly List<OnSendSpellOverEvent> mSendSpellOverLt = new List<OnSendSpellOverEvent>();
    private readonly List<OnTryLaucnSkill> mOnTryLaunchSkillLt = new List<OnTryLaucnSkill>();
    private readonly List<OnTriggerPetSkill> mOnTriggerPetSkillLt = new List<OnTriggerPetSkill>();
    private readonly List<OnCalThreatValue> mOnCalThreatValueLt = new List<OnCalThreatValue>();
    private readonly List<OnSkillBlockEvnet> mOnSkillBlockList = new List<OnSkillBlockEvnet>();
    private readonly List<OnAddOtherHPEvnet> mAddOtherHPList = new List<OnAddOtherHPEvnet>();
    private readonly List<OnShareMasterDmgEvent> mShareMasterDmgList = new List<OnShareMasterDmgEvent>();
    private readonly List<OnReduceOtherMpEvnet> mReduceMPList = new List<OnReduceOtherMpEvnet>();
    private readonly List<OnTryAddCardBallEvent> mTryAddCardBallList = new List<OnTryAddCardBallEvent>();
    private readonly List<OnTriggerCardSkillEvent> mTriggerCardSkillList = new List<OnTriggerCardSkillEvent>();
    private readonly List<OnKillOtherUnitEvent> mKillOtherList = new List<OnKillOtherUnitEvent>();
    private HashMap<int, IHandle> mHandleMap = new HashMap<int, IHandle>();
    private int mHandleUUID = 0;
    protected XmdsSkillHelper mSkillHelper = null;
    private HashMap<int, BuffTemplate> mTrySendBuff = new HashMap<int, BuffTemplate>();
    private HashMap<int, SpellTemplate> mTrySendSpell = new HashMap<int, SpellTemplate>();
    private HashMap<int, SpellTemplate> mLaunchSpellOver = new HashMap<int, SpellTemplate>();
    public int extValue = 0;
    private List<string> mTeamList = null;

    /// <summary>
    /// Backed by mTeamMemberVisible, which starts as true; the property is virtual, so subclasses
    /// can change how visibility is reported.
    /// </summary>
    public virtual bool TeamMemberVisible
    {
      get
      {
        return mTeamMemberVisible;
      }
      set
      {
        mTeamMemberVisible = value;
      }
    }

    /// <summary>
    /// 四个免伤状态
    /// 
    /// 1.追风状态，全免伤。除了指定的技能不免伤，其他技能都会免伤。（洞魔打，百魔打等）
    /// 2.禁锢状态，不受技能伤害。BUFF伤害还受伤。
    /// 3.禁锢状态，不受Buff伤害。技能伤害还受伤。
    /// 4.禁锢状态，全免伤
    /// 
    /// </summary>
    public bool IsInvincible { get; set; }

    public bool NothingnessIgnoreSkill { get; set; }

    public bool NothingnessIgnoreBuff { get; set; }

    public bool NothingnessIgnoreAll { get; set; }

    /// <summary>
    /// The counter goes up in the constructor and down only in the finalizer, so collected but not
    /// yet finalized instances are still counted.
    /// </summary>
    public static int AllocCount { get { return s_alloc_object_count.Value; } }

    /**
     * 战斗状态变化监听.
     */
    public event OnCombatChangeEvent OnHandleCombatChangeEvent
    {
      // Forwards to the protected event field, so subclasses can raise it directly; Dispose sets
      // that field to null, which drops every subscriber at once.
      add
      {
        event_OnHandleCombatChangeEvent += value;
      }
      remove
      {
        event_OnHandleCombatChangeEvent -= value;
      }
    }
    protected event OnCombatChangeEvent event_OnHandleCombatChangeEvent;

    /**
     * 打印日志.
     */
    public static void FormatLog(string txt, params object[] args)
    {
    }

    /// <summary>
    /// The message is built with string.Format only when args is non-null; a level other than
    /// error, warn or info writes nothing. For example, level LV_WARN with "hp {0}" and 5 logs the
    /// warning "hp 5".
    /// </summary>
    public static void FormatLog(uint level, string txt, params object[] args)
    {
      if (args != null)
      {
        switch (level)
        {
          case (uint)ContantLvType.LV_Error:
            {
              log.Error(string.Format(txt, args));
              break;
            }
          case (uint)ContantLvType.LV_WARN:
            {
              log.Warn(string.Format(txt, args));
              break;
            }
          case (uint)ContantLvType.LV_Info:
            {
              log.Info(string.Format(txt, args));
              break;
            }
        }
      }
      else
      {
        // With null args the text is logged as given, so braces in it are not read as format
        // placeholders.
        switch (level)
        {
          case (uint)ContantLvType.LV_Error:
            {
              log.Error(txt);
              break;
            }
          case (uint)ContantLvType.LV_WARN:
            {
              log.Warn(txt);
              break;
            }
          case (uint)ContantLvType.LV_Info:
            {
              log.Info(txt);
              break;
            }
        }
      }
    }

    /// <summary>
    /// The hate system is created with this instance as its owner; no unit events are wired here,
    /// since OnInit does that.
    /// </summary>
    public XmdsVirtual(InstanceUnit unit)
    {
      s_alloc_object_count++;
      mUnit = unit;
      mInfo = unit.Info;
      mProp = unit.Info.Properties as XmdsUnitProperties;
      mHateSystem = new XmdsHateSystem(this);
    }

    ~XmdsVirtual()
    {
      s_alloc_object_count--;
    }
    /// <summary>
    /// All steps run inside one try block. If a step throws, the error is logged with the template
    /// ID and the later steps are skipped, so a failed init can leave the event handlers
    /// unsubscribed. The time taken is measured in the finally block whether or not an error
    /// occurs.
    /// </summary>
    public void OnInit(InstanceUnit unit, bool pointLv)
    {
      UnitInfo info = unit.Info;
      // The arguments are an int and a string rather than a uint level, so this call binds to the
      // FormatLog overload whose body is empty.
      FormatLog("- 初始化单位 : {0} - {0} ", unit.ID, unit.Name);

      Stopwatch sw = Stopwatch.StartNew();
      try
      {
        mBirthPosX = this.mUnit.X;
        mBirthPosY = this.mUnit.Y;

        // The virtual inventory size starts out equal to the stored size; SetInventorySize later
        // keeps the two in step.
        mVirtualInventorySize = mProp.ServerData.Prop.CurInventorySize;

        //移动速度为0 的时候
        if (mInfo.UType != UnitInfo.UnitType.TYPE_PLAYER
            && mProp.ServerData.Prop.MoveSpeed == 0)
        {
          mProp.ServerData.Prop.MoveSpeed = mInfo.MoveSpeedSEC;
        }
        //初始化部分数值

        InitSceneInfo();
        Init(pointLv);
        InitBaseData(mProp.ServerData.Prop);
        CheckMountStatus(mProp.ServerData.AvatarList);

        // The card module is created only when absent, so a second OnInit keeps the existing
        // module.
        if (mCardModule == null)
        {
          CreateCardModule();
        }

        InitSkillInfo(mProp.ServerData);
        
        InitOutOfCombatTime();
        InitRebornTimer();
        SyncClientData();

        // New delegate objects are used here, but the matching removals in OnDispose still work
        // because delegate equality compares the target and the method.
        mUnit.OnLaunchSkill += new InstanceUnit.OnLaunchSkillHandler(OnLaunchSkillHandler);
        mUnit.OnSkillAdded += new InstanceUnit.SkillAdded(OnSkillAddHandler);
        mUnit.OnSkillRemoved += new InstanceUnit.SkillRemoved(OnSkillRemoveHandler);
        mUnit.OnStateChanged += new InstanceUnit.StateChangedHandler(OnStateChangedHandler);
        mUnit.OnUseItem += new InstanceUnit.UseItemHandler(this.MUnit_OnUseItem);

        // 设置战斗属性 - 技能受击目标
        mUnit.OnSkillHitTarget += new InstanceUnit.SkillHitTargetHandler(OnSkillHitTargetHandler);

      }
      catch (Exception ex)
      {
        log.Error("单位初始化异常：" + unit.Info.ID.ToString() + ", " + ex);
      }
      finally
      {
        sw.Stop();
        // Only initializations slower than 10 ms are reported; the call binds to the empty
        // FormatLog overload in the same way.
        if (sw.ElapsedMilliseconds > 10)
        {
          FormatLog("XmdsVirtual create overload , stopwatch time {0} > 10ms", sw.ElapsedMilliseconds);
        }
      }
    }

    /// <summary>
    /// Runs when the unit uses an item: the item's properties are cast to XmdsItemProperties, and a
    /// trigger function ID of 0 means the item drives no battle function. Nothing happens when
    /// either the item or the BattleFunction instance is null.
    /// </summary>
    private void MUnit_OnUseItem(InstanceUnit unit, ItemTemplate item, InstanceUnit item_creater)
    {
      BattleFunction manager = BattleFunction.GetInstance();
      if (item != null && manager != null)
      {
        var xmdsItem = item.Properties as XmdsItemProperties;
        // 获取物品的战斗函数
        int triggerFunctionID = xmdsItem.TriggerFunctionID;
        if (triggerFunctionID != 0)
        {
          // 交给战斗函数管理器，驱动技能。
          manager.TriggrBattleFunction(triggerFunctionID, this, this);
        }
      }
    }

    /// <summary>
    /// Removes the same six handlers that OnInit added, then disposes the card module, then runs
    /// Dispose.
    /// </summary>
    public void OnDispose(InstanceUnit owner)
    {
      if (mUnit != null)
      {
        mUnit.OnLaunchSkill -= new InstanceUnit.OnLaunchSkillHandler(OnLaunchSkillHandler);
        mUnit.OnSkillAdded -= new InstanceUnit.SkillAdded(OnSkillAddHandler);
        mUnit.OnSkillRemoved -= new InstanceUnit.SkillRemoved(OnSkillRemoveHandler);
        mUnit.OnStateChanged -= new InstanceUnit.StateChangedHandler(OnStateChangedHandler);
        mUnit.OnUseItem -= new InstanceUnit.UseItemHandler(this.MUnit_OnUseItem);
        mUnit.OnSkillHitTarget -= new InstanceUnit.SkillHitTargetHandler(OnSkillHitTargetHandler);
      }
      mCardModule.Dispose();
      Dispose();
    }

    #region Init
    /// <summary>
    /// Empty hook that OnInit calls with pointLv after scene info is loaded and before base data is
    /// set.
    /// </summary>
    protected virtual void Init(bool pointLv)
    {

    }

    public bool IsFinishSkillInit()
    {
      return mFinishSkillInit;
    }

    /// <summary>
    /// A mask with all 64 bits set asks SyncBattlePropsFields to send every field.
    /// </summary>
    protected virtual void SyncClientData()
    {
      UnitPropRefresh(null);
      SyncBattlePropsFields(0xffffffffffffffff);
    }
    public int GetUnitLv()
    {
      // A stored level of 0 is reported as 1, so callers never get a level below 1 from a zero
      // value.
      if (mProp.ServerData.BaseInfo.UnitLv == 0) return 1;
      return mProp.ServerData.BaseInfo.UnitLv;
    }

    public int GetStateLv()
    {
      return mProp.ServerData.BaseInfo.StateLv;
    }

    /**
     * 获取本命属性.
     */
    public int GetArtifactIndex()
    {
      return mProp.ServerData.Prop.ArtifactIndex;
    }

    /**
     * 判断目标是否为玩家的克制属性
     * 参数是目标的属性
     * */
    public bool IsArtifactRestrain(UnitFateType fateType)
    {
      // The enum value is one higher than the stored index. The restrained value is the next index
      // in a cycle of five: ArtifactIndex 2 gives (2+1)%5 = 3, matched by enum value 4;
      // ArtifactIndex 4 wraps to 0, matched by enum value 1.
      int relation = (int)fateType - 1; // 枚举类 0 json 1
      return relation == (mProp.ServerData.Prop.ArtifactIndex + 1) % 5;
    }

    public bool IsHasArtifact()
    {
      // An ArtifactIndex of -1 means no artifact.
      return mProp.ServerData.Prop.ArtifactIndex != -1;
    }

    public int GetArtifactDefenceIndex()
    {
      return mProp.ServerData.Prop.ArtifactDefenceIndex;
    }

    /// <summary>
    /// 根据配置数据初始化信息
    /// </summary>
    /// <param name="baseInfo"></param>
    protected void InitBaseInfo(XmdsUnitBaseInfo baseInfo)
    {
      // Stores the base info and copies its level into the engine unit, so that mUnit.Level
      // follows the configured data.
      mProp.ServerData.BaseInfo = baseInfo;
      mUnit.Level = mProp.ServerData.BaseInfo.UnitLv;
    }
    #endregion Init

    public HateSystem GetHateSystem()
    {
      return mHateSystem;
    }

    /// <summary>
    /// Casts the target's Virtual to XmdsVirtual and lets the registered handlers pick the unit to
    /// attack; the engine unit of the returned virtual is the result.
    /// </summary>
    public virtual InstanceUnit GetAtkTarget(InstanceUnit target)
    {
      XmdsVirtual targetVirtual = target.Virtual as XmdsVirtual;
      return DispatchGetAtkUnitEvent(targetVirtual).mUnit;
    }




    public int AddHPByItem(int hp)
    {
      // Healing is done as negative damage through ReduceHP with messages turned off; the return
      // value is the requested amount, not the HP actually gained.
      this.mUnit.ReduceHP(-hp, null, null, false, null, false, DamageSource.Invalid);
      return hp;
    }

    public void AddEnergyByItem(int value)
    {

    }

    /// <summary>
    /// 自定义HP描述信息
    /// </summary>
    /// <param name="objID">目标ID</param>
    /// <param name="value">数额</param>
    public void SendHPChangeMessage(uint objID, int value)
    {
      BattleHintNumberB2C battleHint = new BattleHintNumberB2C();
      // The value is negated for the hint, so 50 is shown as -50; the hint always targets this
      // unit.
      battleHint.Value = -value;
      battleHint.State = (byte)UnitHitEventState.Normal;
      battleHint.TargetObjID = this.mUnit.ID;
      mUnit.queueEvent(battleHint, false);
    }

    /// <summary>
    /// 自定义MP描述信息
    /// </summary>
    /// <param name="objID">目标ID</param>
    /// <param name="value">数额</param>
    public void SendMPChangeMessage(uint objID, int value)
    {
      BattleHintNumberB2C battleHint = new BattleHintNumberB2C();      
      battleHint.Value = -value;
      battleHint.State = (byte)UnitHitEventState.MP;
      battleHint.TargetObjID = this.mUnit.ID;
      mUnit.queueEvent(battleHint, false);
    }

    /// <summary>
    /// 发出一个伤害值到客户端
    /// </summary>
    /// <param name="Value"></param>
    /// <param name="type"></param>
    public void SendBattleHintNumberB2C(int Value, UnitHitEventState type,uint targetId=0)
    {
      BattleHintNumberB2C battleHint = new BattleHintNumberB2C();
      battleHint.Value = Value;
      battleHint.State = (byte)type;
      // A targetId of 0 means the hint is about this unit.
      battleHint.TargetObjID =targetId==0?this.mUnit.ID:targetId;
      mUnit.queueEvent(battleHint, false);
    }

    /// <summary>
    /// 玩家增加血量
    /// </summary>
    /// <param name="hp"></param>
    public void AddHP(int hp, InstanceUnit sender = null, bool sendMsg = true, DamageSource dmgSrc = DamageSource.Invalid)
    {
      // Healing goes through ReduceHP with a negated amount, so the engine's HP handling also
      // applies to healing.
      this.mUnit.ReduceHP(-hp, sender, null, sendMsg, null, false, dmgSrc);
    }

    public void AddHP(int hp, InstanceUnit sender, DamageSource dmgSrc)
    {
      this.mUnit.ReduceHP(-hp, sender, null, true, null, false, dmgSrc);
    }

    public void AddMP(int mp, InstanceUnit sender, bool sendMsg = true, bool force = false, AttackSource source = null)
    {
      // Only force and source are passed on to the engine unit's AddMP.
      this.mUnit.AddMP(mp, sender, force, false, source);
    }

    public void AddMP(int mp, InstanceUnit sender, AttackSource source)
    {
      this.mUnit.AddMP(mp, sender, true, false, source);
    }

    /// <summary>
    /// 是否能够吸收资源
    /// </summary>
    /// <param name="force"></param>
    /// <returns></returns>
    public bool IsCanReduceMP(bool force)
    {
      // Example: with two recover times left, MP can be reduced only when force is true; at zero
      // it can always be reduced.
      return force || mRecoverMPLeftTimes <= 0;
    }

    /// <summary>
    /// 获取真实属性
    /// </summary>
    /// <returns></returns>
    public XmdsUnitProp GetOriginProp()
    {
      return mProp.ServerData.Prop;
    }

    /// <summary>
    /// 在百分之N 里面随机一个数字 小于N则返回true 否则faluse
    /// </summary>
    /// <param name="percent"></param>
    /// <returns></returns>
    public bool RandomPercent(int percent)
    {
      // Uses the unit's own random generator, with PERER as the scale that the percent is measured
      // against.
      return XmdsDamageCalculator.IsInRandomRange(percent, mUnit.RandomN, (int)XmdsDamageCalculator.PERER);
    }

    /// <summary>
    /// Skills are torn down first, then timers and event handlers are dropped, registered events
    /// are cleared, and finally the hate system is disposed.
    /// </summary>
    protected virtual void Dispose()
    {
      DestorySkill();
      mOutOfCombatTime = null;
      mHPRebornTimer = null;
      mMPRebornTimer = null;

      OnHealEventHandle = null;
      event_OnCombatStateChangeHandle = null;
      event_OnHandleCombatChangeEvent = null;
      mBattlePropChangeEvt = null;

      ClearRegistEvent();

      mHateSystem.Dispose();
    }

    /// <summary>
    /// 是不是已经处于控制状态之中，目前和禁锢，眩晕等技能的处理是一样的。
    /// </summary>
    /// <returns></returns>
    public bool IsInDebuffStatus()
    {
      bool result = false;
      if (mUnit.IsStun == true || mUnit.IsSilent == true)
      {
        // A stun or silence sets the result, but the buff scan still runs, so a control buff
        // returns true either way.
        result = true;
      }

      // The pooled list goes back to the pool when the using block ends, including on the early
      // return.
      using (var lst = ListObjectPool<InstanceUnit.BuffState>.AllocAutoRelease())
      {
        mUnit.GetAllBuffStatus(lst);
        if (lst != null && lst.Count > 0)
        {
          for (int i = 0; i < lst.Count; i++)
          {
            if (XmdsInstanceUtils.IsControlBuff(lst[i].Data))
            {
              return true;
            }
          }
        }
      }

      return result;
    }
    /// <summary>
    /// 移除当前能移除的所有控制BUFF。
    /// </summary>
    public void RemoveControlBuff()
    {
      using (var lst = ListObjectPool<InstanceUnit.BuffState>.AllocAutoRelease())
      {
        mUnit.GetAllBuffStatus(lst);
        if (lst == null || lst.Count <= 0)
        {
          return;
        }

        for (int i = 0; i < lst.Count; i++)
        {
          // Every control buff in the list is removed with the reason "code"; buffs of other kinds
          // stay.
          if (XmdsInstanceUtils.IsControlBuff(lst[i].Data))
          {
            mUnit.removeBuff(lst[i].Data.ID, "code");
          }
        }
      }
    }

    protected bool IsBusy()
    {
      bool result = false;

      // The unit counts as busy only while its current state is a skill state.
      if (mUnit.CurrentState != null && mUnit.CurrentState is InstanceUnit.StateSkill)
      {
        result = true;
      }

      return result;
    }

    public void SendMsgToClient(string msg)
    {
      // A null message is ignored; no tip event is queued.
      if (msg != null)
      {
        ShowTipsEventB2C tipsEvent = new ShowTipsEventB2C();
        tipsEvent.Msg = msg;
        mUnit.queueEvent(tipsEvent, false);
      }
    }

    public void SendMsgToPlayer(ObjectEvent evt, bool force = false)
    {
      mUnit.queueEvent(evt, force);
    }


    /// <summary>
    /// 获取背包大小
    /// </summary>
    public int GetInventorySize()
    {
      if (mProp != null)
      {
        return mProp.ServerData.Prop.CurInventorySize;
      }
      return 0;
    }

    /// <summary>
    /// 设置背包大小
    /// </summary>
    /// <param name="size"></param>
    public void SetInventorySize(int size)
    {
      // Updates both the stored size and the virtual size; the call does nothing when mProp is
      // null.
      if (mProp != null)
      {
        mProp.ServerData.Prop.CurInventorySize = size;
        VirtualInventorySize = size;
      }
    }

    public int VirtualInventorySize
    {
      get
      {
        return mVirtualInventorySize;
      }

      set
      {
        mVirtualInventorySize = value;
      }
    }

    /// <summary>
    /// 获取团队背包大小
    /// </summary>
    public int GetTeamInventorySize()
    {
      if (mProp != null)
      {
        return mProp.ServerData.Prop.CurTeamInventorySize;
      }
      return 0;
    }

    /// <summary>
    /// true : 表示包含 BUFF
    /// false : 表示没有 BUFF
    /// </summary>
    /// <param name="isDebuff"></param>
    /// <returns></returns>
    public bool ContainBuff(bool isDebuff)
    {
      using (var buffStates = ListObjectPool<InstanceUnit.BuffState>.AllocAutoRelease())
      {
        InstanceUnit.BuffState buffstate = null;
        XmdsBuffProperties buffproperty = null;
        BuffTemplate buff = null;
        mUnit.GetAllBuffStatus(buffStates);
        if (buffStates != null && buffStates.Count > 0)
        {
          for (int i = 0; i < buffStates.Count; ++i)
          {
            buffstate = buffStates[i];
            buff = buffstate.Data;
            buffproperty = buff.Properties as XmdsBuffProperties;

            if (!buffproperty.Dispelled)
            {
              continue;
            }

            if (buff.IsHarmful == isDebuff)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    protected void SyncPlayerVisibleData()
    {
      // Copies the avatar, base, PK and scene data into the visible info only when that info is a
      // player's type.
      if (mUnit.VisibleInfo is PlayerVisibleDataB2C)
      {
        PlayerVisibleDataB2C data = mUnit.VisibleInfo as PlayerVisibleDataB2C;
        data.AvatarList = mProp.ServerData.AvatarList;
        data.BaseInfo = mProp.ServerData.BaseInfo;
        data.UnitPKInfo = mProp.ServerData.UnitPKInfo;
        data.UnitSceneInfo = mProp.ServerData.UnitSceneInfo;
      }
    }

    protected virtual void InitSceneInfo()
    {
      // Takes the scene data from the unit's parent scene, read as an EditorScene with
      // XmdsSceneProperties.
      EditorScene scene = mUnit.Parent as EditorScene;
      XmdsSceneProperties sceneProperties = scene.Data.Properties as XmdsSceneProperties;
      ServerSceneData = sceneProperties.ServerSceneData;
    }





    /// <summary>
    /// 计算宝宝攻击是否减PKIntimacy
    /// 返回值：true--> 需要减豁免减值  false --> 不需要减豁免值
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    protected bool CalPKValue(XmdsVirtual target)
    {
      // In scene types at or above the player room, a target whose player unit reports a different
      // server ID never lowers the PK value; in every other case the scene's CalPKValue flag
      // decides.
      if (mUnit.GetSceneType() >= SceneType.SCENE_TYPE_PLAYER_ROOM)
      {
        //是否从ZoneServer跨界
        XmdsVirtual_Player player = target.GetPlayerUnit();
        if (player != null && this.GetServerID() != player.GetServerID())
        {
          return false;
        }
      }
      return ServerSceneData.CalPKValue;
    }

    public virtual PKMode GetCurPKMode()
    {
      // Without PK info the mode is None.
      if (mProp.ServerData.UnitPKInfo != null)
      {
        return (PKMode)mProp.ServerData.UnitPKInfo.CurPKMode;
      }
      return PKMode.None;
    }

    public virtual PKLevel GetCurPKLevel()
    {
      PKLevel pkLv = PKLevel.NONE;
      if (mProp != null && mProp.ServerData.UnitPKInfo != null)
      {
        pkLv = (PKLevel)mProp.ServerData.UnitPKInfo.CurPKLevel;
      }
      return pkLv;
    }

    public virtual int GetServerID()
    {
      int id = 0;
      // Returns 0 when server data or base info is missing; GetGuildID below returns null in the
      // same case.
      if (mProp.ServerData != null && mProp.ServerData.BaseInfo != null)
      {
        id = mProp.ServerData.BaseInfo.ServerID;
      }
      return id;
    }

    public virtual string GetGuildID()
    {
      string id = null;
      if (mProp.ServerData != null && mProp.ServerData.BaseInfo != null)
      {
        id = mProp.ServerData.BaseInfo.GuildID;
      }
      return id;
    }

    public virtual int GetForceID()
    {
      return mUnit.Force;
    }

    public virtual string GetPlayerUUID()
    {
      return mUnit.ID.ToString();
    }

    /// <summary>
    /// 角色重置，清除BUFF，技能CD，复活
    /// </summary>
    public void Reset()
    {
      // Combat state is cleared first with the reset reason; buffs, skill cooldowns and the mount
      // follow, then the reborn timers restart. HP and MP are set to their maximum after
      // startRebirth, so the unit always ends the reset at full HP and MP.
      SetCombatState(BattleStatus.None, COMBATSTATE_CHANGE_REASON_DORESET, "");
      mUnit.clearBuffs("code");
      mUnit.ClearAllSkillCD();
      TakeOffMount();
      if (mHPRebornTimer != null)
      {
        mHPRebornTimer.Reset();
      }
      if (mMPRebornTimer != null)
      {
        mMPRebornTimer.Reset();
      }
      mUnit.startRebirth(0, 0);
      mUnit.CurrentHP = mUnit.MaxHP;
      mUnit.CurrentMP = mUnit.MaxMP;
    }

    public string GetCurSceneType()
    {
      return ServerSceneData.SceneHard;
    }

    public AreaType CurAreaType()
    {
      return ServerSceneData.CurAreaType;
    }

    /// <summary>
    /// Raises the heal event when any handler is attached; handlers can change the result through
    /// the ref argument.
    /// </summary>
    protected virtual void OnHeal(XmdsVirtual attcker, int value, ref AtkResult result)
    {
      if (OnHealEventHandle != null)
      {
        OnHealEventHandle(attcker, this, value, ref result);
      }
    }

    #region SendTheMessageToClient
    /// <summary>
    /// 循环飘字
    /// </summary>
    /// <param name="evt"></param>
    public void SendBattleFloatTipsEventB2C(BattleFloatTipsEventB2C evt)
    {
      // A null event is ignored.
      if (evt != null)
      {
        mUnit.queueEvent(evt, false);
      }
    }

    /// <summary>
    /// 给客户端发送气泡消息
    /// </summary>
    public void SendBubbleTipsEventB2C(string msg)
    {
      // Null or empty text is ignored, so no empty bubble is sent.
      if (!string.IsNullOrEmpty(msg))
      {
        BubbleTipsEventB2C bubble = new BubbleTipsEventB2C();
        bubble.Msg = msg;

        mUnit.queueEvent(bubble, false);
      }
    }
    #endregion SendTheMessageToClient

    public bool CanUseItem()
    {
      // Items are blocked only while the unit is silenced.
      return !mUnit.IsSilent;       //如果存在使用禁止的BUFF则禁止，否则不禁止
    }

    public virtual void SyncHeirsInfo(string name, int hpPercent, XmdsUnitPro protype)
    {

    }
    public virtual bool IsAttackable(XmdsVirtual attacker)
    {
      return true;
    }

    public virtual int GetVirtualTemplateID()
    {
      return mInfo.TemplateID;
    }

    public virtual void DoCure()
    {
      // HP is restored to full with a hint shown; MP is restored to full with force set.
      AddHP(mUnit.MaxHP);
      AddMP(mUnit.MaxMP, null, false, true);
    }

    /**
     * 技能自动释放检查.
     */
    public bool SkillAutoLaunchTest(InstanceUnit.SkillState ss)
    {
      bool result = false;

      // Returns false when no skill is found for the state's skill ID; otherwise that skill makes
      // the decision.
      var skill = XmdsSkillTemplate.Skills.XmdsBattleSkill.GetUnitSkill(ss.Data.ID);
      if (skill != null)
      {
        result = skill.SkillAutoLaunchTest(ss, this);
      }

      return result;
    }

    private void Unit_OnActivated(InstanceUnit unit)
    {
      // The handler unsubscribes itself, so it runs at most once for each subscription.
      mUnit.OnActivated -= Unit_OnActivated;
    }

    public GameSkill RemoveSkill(int skillID)
    {
      // An unknown skill ID returns null without any change.
      var skill = SkillHelper.GetGameSkill(skillID);
      if (skill == null) return null;

      // Passive skills are removed but return null, so only a removed active skill returns its
      // GameSkill.
      if (CommonAI.ZoneServer.CYVATROModule.CYVATROModule.IsPassiveSkill(skill.SkillType))
      {
        SkillHelper.RemovePassiveSkill(skillID);

        return null;
      }
      else
      {
        var state = mUnit.getSkillState(skillID);

        SkillHelper.RemoveActiveSkill(skillID);
      }

      return skill;
    }


    public bool IsInSafeArea()
    {
      // Reports the stored flag as it is; nothing here sets it.
      return mIsInSafeArea;
    }
  }
}
