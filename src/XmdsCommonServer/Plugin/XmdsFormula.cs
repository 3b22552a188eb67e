/*
 * Loads the plugin's data and forwards zone engine events to the Xmds unit wrappers.
 * XmdsGameConfig holds PK tuning values and publishes the last constructed instance through
 * Instance. XmdsFormula overrides the engine's formula hooks. InitPluginsData loads every
 * spreadsheet table through XmdsDataMgr and then initialises the skill, scene, quest and damage
 * modules. Each per-event hook casts the engine units' Virtual to XmdsVirtual and calls the
 * matching method on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonLang;
using CommonAI.Zone;
using CommonLang.XCSV;
using CommonLang.Log;
using CommonAI.Zone.Instance;
using CommonAI.Zone.Formula;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using CommonAI.Data;
using CommonLang.Concurrent;
using XmdsCommon.Plugin;
using CommonAI.Zone.ZoneEditor;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.Plugin.Quest;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.DamageCalculator;

namespace XmdsCommonServer.Plugin
{
    public class XmdsGameConfig
    {
        /// <summary>
        /// Set by the constructor, so the XmdsGameConfig created last is the one Instance returns;
        /// InitPluginsData creates one.
        /// </summary>
        public static XmdsGameConfig Instance { get; private set; }

        /// <summary>
        /// -1 disables this feature.
        /// </summary>
        public int PK_ATK_ADD = 0; //杀人增加1条数据value：变成紫名 0是直接变成黑名的 -1这个功能不要了
        public int PK_KILL_ADD = 100;    //数据增加的点数
        public int PK_VALUE_UPDATE_CYCLE = 60000;//检查杀人数据间隔
        public int PK_VALUE_REDUCE = 1;  //杀人数据减少点数
        /// <summary>
        /// Each level range is a two-element pair; the red range's upper bound of int.MaxValue
        /// leaves it open-ended.
        /// </summary>
        public int[] PK_LEVEL_BLACK_RANGE = new int[2] { 1, 100 };   //黑名范围
        public int[] PK_LEVEL_YELLOW_RANGE = new int[2] { 101, 300 };//黄名范围
        public int[] PK_LEVEL_RED_RANGE = new int[2] { 301, int.MaxValue};//红名范围

        public XmdsGameConfig()
        {
            XmdsGameConfig.Instance = this;
        }

    }
    
    public class XmdsFormula : XmdsClientFormula
    {
        protected static Logger log = LoggerFactory.GetLogger("XmdsFormula");

        public XmdsFormula()
        {            
        }

        /// <summary>
        /// Sets the static logger on XmdsVirtual, not this class's own log field, so XmdsVirtual
        /// logging goes to the bound logger.
        /// </summary>
        public override void BindLogger(Logger log)
        {
            XmdsVirtual.log = log;
        }

        public override void OnEditorSaving(EditorTemplatesData datas, DirectoryInfo data_root, List<FileInfo> savedfiles, AtomicFloat progress_percent)
        {
            base.OnEditorSaving(datas, data_root, savedfiles, progress_percent);
        }

        public override void OnEditorPluginSaved(EditorTemplatesData datas, List<XCSVMeta> xls2csv, List<FileInfo> savedfiles, AtomicFloat progress_percent)
        {
            base.OnEditorPluginSaved(datas, xls2csv, savedfiles, progress_percent);
        }

        /// <summary>
        /// Tables are read from DataRoot/data_config/, and every table is loaded before
        /// XmdsBattleSkill.Init and the other module inits run. Base initialisation runs after the
        /// skill, scene and quest setup but before the relation module and the damage calculator.
        /// </summary>
        public override void InitPluginsData(EditorTemplates data_root)
        {
            this.BindLogger(LoggerFactory.GetLogger("XmdsCommonWin32"));

            // The new object registers itself as XmdsGameConfig.Instance, so the reference is not
            // kept here.
            new XmdsGameConfig();
            
            String filePath = data_root.DataRoot + "/data_config/";
            XmdsDataMgr.GetInstance().LoadMonsterData(filePath + "Monster.xlsx");
            XmdsDataMgr.GetInstance().LoadMonsterDynamicData(filePath + "MonsterDynamicProp.xlsx");
            XmdsDataMgr.GetInstance().LoadSkillCfgData(filePath + "SkillData.xlsx");
            XmdsDataMgr.GetInstance().LoadNPCData(filePath + "NPCData.xlsx");
            XmdsDataMgr.GetInstance().LoadZhanYaoData(filePath + "BUFF.xlsx");
            // This call and LoadBSConfig both read BattleServerConfig.xlsx, each into its own
            // loader.
            XmdsDataMgr.GetInstance().LoadMonsterSkillInfo(filePath + "BattleServerConfig.xlsx");
            XmdsDataMgr.GetInstance().LoadBSConfig(filePath + "BattleServerConfig.xlsx");
            XmdsDataMgr.GetInstance().LoadBuffCfgData(filePath + "BuffData.xlsx");
            XmdsDataMgr.GetInstance().LoadRandomNameData(filePath + "RandomName.xlsx");
            XmdsDataMgr.GetInstance().LoadMountainKingData(filePath + "MountainKingConfig.xlsx");

            XmdsBattleSkill.Init(data_root.Templates);

            XmdsSceneFactory.Init();
            QuestScriptManager.Init();

            base.InitPluginsData(data_root);
            
            InitRelationModule();

            XmdsDamageCalculator.Init();
        }

        /// <summary>
        /// The target's virtual decides the hit outcome, given the attacker's virtual; the int it
        /// returns is passed back unchanged.
        /// </summary>
        public override int OnHit(InstanceUnit attacker, AttackSource source, InstanceUnit targget)
        {
            XmdsVirtual attackerVirtual = attacker.Virtual as XmdsVirtual;
            XmdsVirtual targetVirtual = targget.Virtual as XmdsVirtual;

            return targetVirtual.OnHit(attackerVirtual, source);
        }

        public override void OnUnitDead(InstanceUnit targget, InstanceUnit killer)
        {
            XmdsVirtual targetVirtual = targget.Virtual as XmdsVirtual;
            // With no killer, only the dead unit is told. Otherwise the target's death is handled
            // first, then the killer's OnKillUnit, then the kill event is dispatched with the
            // killer as the first argument.
            if (killer == null)
            {
                targetVirtual.OnUnitDead(null);
            }
            else
            {
                XmdsVirtual killerVirtual = killer.Virtual as XmdsVirtual;
                targetVirtual.OnUnitDead(killerVirtual);
                killerVirtual.OnKillUnit(targetVirtual);
                killerVirtual.DispatchKillOtherEvent(killerVirtual, targetVirtual);
            }
        }

        public override void OnUnitRemoved(InstanceUnit unit)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;
            unitVirtual.OnUnitRemoved();
        }

        public override void OnTriggerStart(InstanceUnit unit, InstanceUnit.TriggerState trigger, InstanceUnit target)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;
            XmdsVirtual targetVirtual = target.Virtual as XmdsVirtual;

            unitVirtual.OnTriggerStart(trigger, targetVirtual);
        }

        public override void OnUnitHandleNetMessage(InstanceUnit unit, ObjectAction action)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;

            unitVirtual.OnHandleNetMessage(action);
        }

        public override void OnBuffBegin(InstanceUnit unit, InstanceUnit.BuffState buff, InstanceUnit sender)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;
            XmdsVirtual senderVirtual = sender.Virtual as XmdsVirtual;

            unitVirtual.OnBuffBegin(buff, senderVirtual);
        }

        public override void OnBuffUpdate(InstanceUnit unit, InstanceUnit.BuffState buff, int time)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;

            unitVirtual.OnBuffUpdate(buff, time);
        }

        public override void OnBuffEnd(InstanceUnit unit, InstanceUnit.BuffState buff, string result, bool replace)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;

            unitVirtual.OnBuffEnd(buff, result, replace);
        }

        /// <summary>
        /// The unit's virtual alone decides whether the skill may launch, and it can change param
        /// through the ref.
        /// </summary>
        public override bool TryLaunchSkill(InstanceUnit unit, InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;

            return unitVirtual.TryLaunchSkill(skill, ref param);
        }

        /// <summary>
        /// Always reports true; the skill's cooldown is started with 0 only when
        /// DispatchTriggerPetSkillEvent returns true.
        /// </summary>
        public override bool TriggerPetSkill(InstanceUnit unit, InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;

            if (unitVirtual.DispatchTriggerPetSkillEvent(ref skill, ref param))
            {
                skill.StartCD(0);
            }

            return true;
        }

        /// <summary>
        /// spell, startX and startY are passed by ref so the launcher's virtual can replace the
        /// spell or move the start point; createData comes from that call.
        /// </summary>
        public override bool TryLaunchSpell(InstanceUnit launcher, LaunchSpell launch, ref SpellTemplate spell, out CYVATROCreateSpellData createData,ref float startX, ref float startY)
        {
            XmdsVirtual launcherVirtual = launcher.Virtual as XmdsVirtual;

            return launcherVirtual.TryLaunchSpell(launch, ref spell, out createData, ref startX, ref startY);
        }

        /// <summary>
        /// The sender's virtual decides whether the buff is accepted and gets the receiving unit's
        /// virtual as the target; tag comes from that call.
        /// </summary>
        public override bool TryAddBuff(InstanceUnit unit, InstanceUnit sender, ref BuffTemplate buff, out Object tag)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;
            XmdsVirtual senderVirtual = sender.Virtual as XmdsVirtual;

            return senderVirtual.TrySendBuff(ref buff, unitVirtual, out tag);
        }

        public override void SendAddBuffEvent(InstanceUnit unit, InstanceUnit sender, BuffTemplate buff)
        {
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;
            XmdsVirtual senderVirtual = sender.Virtual as XmdsVirtual;

            senderVirtual.SendAddBuffEvent(unitVirtual, buff);
        }

        /// <summary>
        /// Accepts every summon and leaves summonUnit and name unchanged.
        /// </summary>
        public override bool TrySummonUnit(InstanceUnit owner, SummonUnit summon, ref UnitInfo summonUnit, ref string name)
        {
            return true;
        }
        /// <summary>
        /// 每帧触发
        /// </summary>
        public override void OnUpdateTriggerSkill(InstanceUnit unit, int intervalMS, bool slowRefresh)
        {
            // A unit without an XmdsVirtual is reported on the console and skipped rather than
            // updated.
            XmdsVirtual unitVirtual = unit.Virtual as XmdsVirtual;
            if (unitVirtual == null)
            {
                Console.WriteLine("Xmds virtual is null : " + unit.Info?.ToString());
                return;
            }

            unitVirtual.OnUpdateTriggerSkill(intervalMS, slowRefresh);
        }

        /// <summary>
        /// Runs near the end of InitPluginsData, after base initialisation and before the damage
        /// calculator.
        /// </summary>
        private void InitRelationModule()
        {
            XmdsBattleSkill.loadExtendFuntionEvent();
        }

    }
}
