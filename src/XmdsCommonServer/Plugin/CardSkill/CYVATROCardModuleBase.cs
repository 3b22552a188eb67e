/*
 * Serves as the base for a unit's card module: most members are empty virtual hooks for
 * subclasses. Init binds the owner, resets cards whose out-of-battle timer ran out while the
 * module was disposed, picks the card config, and lets OnInit report success. Update runs delayed
 * trigger checks on every tick. On slow ticks, Update also runs an out-of-combat timer that clears
 * held cards once it expires. Dispose does not release anything; it only arms that timer, which
 * Init checks on the next call.
 */
using XmdsCommonSkill.Plugin.CardSkill;
using CommonLang;
using CommonAI.data;
using CommonAI.Zone.Formula;
using CommonAI.Data;
using CommonLang.Log;
using CommonAI;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Plugin;
using CommonAI.Zone;

namespace XmdsCommonServer.Plugin.CardSkill
{
    public abstract class CYVATROCardModuleBase : IJSCardSkillModule, ICardModule
    {
        public static readonly int S_TRIGGER_DLAY = 1500;
        protected static Logger log = LoggerFactory.GetLogger("CYVATROCardModuleBase");
        protected bool mIsInitOK = true;

        protected TriggerCardSkillDelayData mTriggerSkillDelay = new TriggerCardSkillDelayData();
        /// <summary>
        /// Shared by all instances and built once from config. It is indexed by the profession
        /// value, with slot 0 as the fallback and the monster config.
        /// </summary>
        private static XmdsCardCfg[] S_CARD_CFG;
        protected XmdsCardCfg mCardCfg;
        protected long mNextGetCardTime = 0;
        /// <summary>
        /// 0 means no timer. Otherwise it is a local-clock deadline in milliseconds after which
        /// held cards are cleared.
        /// </summary>
        private long mClearCardTime = 0;
        protected XmdsVirtual mOwner = null;
        /// <summary>
        /// Update stops after the delay check while this is null.
        /// </summary>
        protected Base.CYVATROCardDataBase mCardData;

        public virtual void AddCard(int nums, bool random)
        {
            
        }

        public virtual void AddCard(CardType type, int nums)
        {
            
        }

        public virtual NextCardStrengthenInfo AddNextStrengthInfo(CardType type, CardStrengthenType strenghType,
            int value1, int value2, int validTime, int validTimes = -1, byte needSames = 0,
            DamageType dmgType = DamageType.None, CardLayerRule layerRules = null)
        {
            return null;
        }

        public virtual void ChangeCardWeight(CardType type, CardRateChgType chgType, int value, int validTime, bool isPrecent = true,
            int validTimes = -1, int uniqueID = 0)
        {
            
        }

        public virtual GetCardData GetLastCardData()
        {
            return null;
        }

        public virtual XmdsCommonServer.XLS.Data.IntIntData GetStrengthInfo(CardStrengthenType strgnthenType)
        {
            return null;
        }

        /// <summary>
        /// mOwner must be set before InitCardCfg, which reads it. When the timer has expired, the
        /// cards are reset and OnInit receives notifyClient false.
        /// </summary>
        public void Init(XmdsVirtual owner)
        {
            mOwner = owner;
            bool notifyClient = true;
            if (mClearCardTime > 0 && mClearCardTime < CUtils.localTimeMS)
            {
                notifyClient = false;
                mClearCardTime = 0;
                ReSet(false, true);
            }
            InitCardCfg();
            mIsInitOK = OnInit(owner, notifyClient);
        }

        public virtual void OnHitDamage(XmdsVirtual attacker, AttackSource source, int damage, DamageType damageType)
        {
            
        }

        public virtual void OnHitOther(XmdsVirtual hitter, AttackSource source, int damage, DamageType damageType)
        {
        }

        public virtual void OnSkillDataChange(GameSkill info)
        {
            
        }

        public virtual void OnInitOver(GameSkill info, IJSGCardSkill cardSkill)
        {
            
        }

        public virtual void TriggerSkillLoadStrength(CardSkillData skillData, int sameNums)
        {
            
        }

        public virtual void ReloadCardSkillWeight()
        {
        }

        /// <summary>
        /// Arms the clear timer CARD_OUTBATTLE_VALID_TIME ms ahead, so cards survive a quick
        /// re-Init but are dropped after a long absence.
        /// </summary>
        public void Dispose()
        {
            mClearCardTime = CUtils.localTimeMS + XmdsConfig.Instance.CARD_OUTBATTLE_VALID_TIME;
        }

        protected virtual void OnUpdate(XmdsVirtual player, int interval, bool slowRefresh)
        {
            
        }

        protected virtual void ReSet(bool IsInit, bool notifyClient)
        {
            
        }

        protected virtual bool IsNeedUpdate()
        {
            return true;
        }

        protected virtual bool OnInit(XmdsVirtual owner, bool notifyClient)
        {
            return true;
        }

        /// <summary>
        /// Delayed trigger skills are checked on every call. The combat timer and OnUpdate run only
        /// on slow refreshes with an owner and card data present.
        /// </summary>
        public virtual void Update(int interval, bool slowRefresh)
        {
            mTriggerSkillDelay.CheckTriggerSkill();
            if (!slowRefresh || mOwner == null || mCardData == null) return;
            //检查玩家是否在非战斗，如果是，则计时
            if (mOwner.GetBattleStatus() > BattleStatus.COMBAT)
            {
                // Any status above COMBAT cancels the timer.
                mClearCardTime = 0;
            }
            else if (mClearCardTime == 0)
            {
                // The first slow tick out of combat starts the timer. For example, with a valid
                // time of 10000 ms, leaving combat at t=0 gives a deadline of 10000.
                mClearCardTime = CUtils.localTimeMS + XmdsConfig.Instance.CARD_OUTBATTLE_VALID_TIME;
            }
            else if (mClearCardTime < CUtils.localTimeMS)
            {
                // Once past the deadline (for example, a slow tick at t=10500), the timer is
                // cleared, and cards are reset only if any are held.
                mClearCardTime = 0;
                if (mCardData.GetCardNums() > 0)
                {
                    ReSet(false, true);
                }
            }
            OnUpdate(mOwner, interval, slowRefresh);
        }

        public ICardData GetCardInterface()
        {
            return mCardData;
        }

        /// <summary>
        /// Entries whose pro falls outside 0..5 are skipped with a warning. Slot 0 is created empty
        /// if config gave none. Monsters always use slot 0; other units use their profession slot,
        /// or slot 0 when that slot is empty.
        /// </summary>
        private void InitCardCfg()
        {
            if (S_CARD_CFG == null)
            {
                S_CARD_CFG = new XmdsCardCfg[6];
                foreach (XmdsCardCfg cfg in XmdsConfig.Instance.CARD_CFG)
                {
                    int pro = (int)cfg.pro;
                    if (pro < 0 || pro >= S_CARD_CFG.Length)
                    {
                        log.Warn("出球概率配置错误：" + cfg.pro);
                        continue;
                    }
                    S_CARD_CFG[pro] = cfg;
                }
                if(S_CARD_CFG[0] == null)
                {
                    S_CARD_CFG[0] = new XmdsCardCfg();
                }
            }
            if(mOwner.mUnit.IsMonster)
            {
                mCardCfg = S_CARD_CFG[0];
            }
            else
            {
                XmdsCardCfg cfg = S_CARD_CFG[(int)mOwner.GetUnitPro()];
                mCardCfg = cfg ?? S_CARD_CFG[0];
            }
        }
    }
}
