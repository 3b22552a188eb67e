/*
 * Base for passive skill scripts: the public entry points for init, parameter setup, update,
 * dispose and data change each forward to a protected hook that subclasses override. The cooldown
 * accessors default to zero or do nothing.
 */
using CommonLang.Log;
using XmdsCommon.Plugin;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills
{
    public abstract class UnitPassiveSkill : AbstractSkill
    {
        /// <summary>
        /// Static, so one logger is shared by every passive skill instance.
        /// </summary>
        protected static Logger log = LoggerFactory.GetLogger("XmdsBattleSkill");
        /// <summary>
        /// 初始化伤害处理模块
        /// </summary>
        public void Init(GameSkill skillInfo, XmdsVirtual owner)
        {
            // Configuration is read before the owner-based init runs, so OnInit can rely on
            // whatever OnInitConfig set up.
            this.OnInitConfig(skillInfo);
            this.OnInit(skillInfo, owner);
        }

        /// <summary>
        /// XmdsBattleSkill calls this once for each registered passive type, on the instance it
        /// creates during registration, with no GameSkill or owner at hand.
        /// </summary>
        public void InitSkillParam()
        {
            this.OnInitSkillParam();
        }

        protected virtual void OnInitSkillParam()
        {

        }

        protected virtual void OnInitConfig(GameSkill skillInfo)
        {

        }
        public void Update(int intervalMS, bool slowRefresh)
        {
            this.OnUpdate(intervalMS, slowRefresh);
        }

        public void Dispose(XmdsVirtual owner)
        {
            OnDispose(owner);
        }

        protected virtual void OnDispose(XmdsVirtual owner)
        {

        }

        protected virtual void OnInit(GameSkill skillInfo, XmdsVirtual owner)
        {

        }

        protected virtual void OnUpdate(int intervalMS, bool slowRefresh)
        {

        }

        protected virtual void LogError(string text = null)
        {
            if (text != null)
            {
                log.Error(string.Format("被动技能【{0}】配置错误:{1}", SkillID, text));
            }
            else
            {
                log.Error(string.Format("被动技能【{0}】配置错误", SkillID));
            }
        }

        /// <summary>
        /// Treats lv as a one-based index into formula: with three entries, levels 1 to 3 pass,
        /// while 0 or 4 log a configuration error and return false.
        /// </summary>
        public virtual bool ValidParameter(int lv, float[] formula)
        {
            bool result = false;
            if (lv > formula.Length || lv <= 0)
            {
                result = false;
                this.LogError();
            }
            else
            {
                result = true;
            }

            return result;
        }



        public virtual int GetCDTotalTime()
        {
            return 0;
        }
        public virtual int GetCDPassTime()
        {
            return 0;
        }
        public virtual void SetCDPassTime(int timeMS)
        {

        }
        public virtual int GetDecreaseTotalTimeMS()
        {
            return 0;
        }
        public virtual void SetDecreaseTotalTimeMS(int timeMS)
        {
            
        }

        public override void SkillDataChange(GameSkill gs, XmdsVirtual unit)
        {
            OnSkillDataChange(gs, unit);
        }

        protected virtual void OnSkillDataChange(GameSkill gs, XmdsVirtual unit)
        {

        }
    }
}
