/*
 * Base for active skill scripts: Init runs the subclass hooks and then wires three callbacks into
 * the owning unit, and InitSkillParam loads table data into the script. The remaining virtual
 * methods are the callbacks and hooks that subclasses override.
 */
using CommonLang.Log;
using XmdsCommon.Plugin;
using CommonAI.Zone.Formula;
using XmdsCommonServer.XLS.Data;
using CommonAI.Zone;
using CommonAI.Zone.Instance;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    public abstract class UnitSkill : AbstractSkill
    {
        /// <summary>
        /// Backed by mIsActive, which starts as true.
        /// </summary>
        public bool IsActive
        {
            get { return this.mIsActive; }
            set { this.mIsActive = value; }
        }


        protected static Logger log = LoggerFactory.GetLogger("XmdsBattleSkill");

        public void Init(GameSkill info, XmdsVirtual unit, ref SkillTemplate template)
        {
            // The hooks run before callbacks are registered, so a subclass finishes its own setup
            // before the unit can call back into it.
            this.OnRegistEvent();
            this.OnBaseInit(info, unit, ref template);
            // A null unit skips registration; XmdsBattleSkill uses this for the default damage
            // skill, which it wires up through its own handler instead.
            if (unit != null)
            {
                // The damage callback is the only one of the three that is given the skill ID.
                unit.RegistCalDamage(this.OnCallDamageProcess, info, false, this.SkillID);
                unit.RegistTryLaunchSkillEvent(this.OnUnitLaunchSkillEvent, info, false);
                unit.RegistLaunchSkillOver(OnUnitLaunchSkillOver, info, false);
            }
        }

        public void InitSkillParam(XmdsSkillData skillData)
        {
            // The base table data is loaded before the subclass reads its special parameters, so
            // OnInitSkillParam can depend on it.
            this.OnBaseDataInit(skillData);
            this.OnInitSkillParam();
        }

        public override void SkillDataChange(GameSkill gs, XmdsVirtual unit)
        {
            OnSkillDataChange(gs, unit);
        }

        protected virtual void OnSkillDataChange(GameSkill gs, XmdsVirtual unit)
        {

        }
             
        /// <summary>
        /// 初始化技能数据
        /// </summary>
        protected virtual void OnBaseDataInit(XmdsSkillData skillData)
        {
            
        }

        /// <summary>
        /// 子类这里初始化技能特殊数据
        /// </summary>
        protected virtual void OnInitSkillParam()
        {
            
        }

        protected virtual void OnInitConfig()
        {

        }

        protected virtual void OnRegistEvent()
        {

        }
        protected virtual void OnBaseInit(GameSkill info, XmdsVirtual unit, ref SkillTemplate template)
        {

        }
    
        private int OnHitProcess(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, GameSkill gs, ref XmdsVirtual.AtkResult result)
        {
            return 0;
        }

        /// <summary>
        /// 计算伤害，主动技能才调用此回调
        /// </summary>
        public virtual bool OnCallDamageProcess(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, GameSkill gs, ref XmdsVirtual.AtkResult result, ref int damage)
        {
            // The default returns true and leaves damage untouched; XmdsBattleSkill wraps the
            // default script's version of this method as the shared damage handler.
            return true;
        }

        protected virtual bool OnUnitLaunchSkillEvent(GameSkill info, ref InstanceUnit.SkillState skill, XmdsVirtual launcher, ref InstanceUnit.LaunchSkillParam param)
        {
            // By default every launch attempt is allowed.
            return true;
        }

        protected virtual int OnUnitLaunchSkillOver(GameSkill info, XmdsVirtual attacker, InstanceUnit.SkillState state)
        {
            return 0;
        }

        protected virtual void LogError(string text = null)
        {
            if(text != null)
            {
                log.Error(string.Format("技能【{0}】配置错误:{1}", this.SkillID, text));
            }
            else
            {
                log.Error(string.Format("技能【{0}】配置错误", this.SkillID));
            }
        }

        public virtual bool SkillAutoLaunchTest(InstanceUnit.SkillState ss, XmdsVirtual launcher)         
        {
            // By default every skill passes the auto-launch test.
            return true;
        }

        public void Update(int intervalMS, bool slowRefresh)
        {
            this.OnUpdate(intervalMS, slowRefresh);
        }

        protected virtual void OnUpdate(int intervalMS, bool slowRefresh)
        {

        }

        public virtual void Dispose()
        {

        }

        private bool mIsActive = true;
    }
}
