/*
 * Holds the spreadsheet-backed tables the battle server reads, behind one shared instance. Each
 * Load call builds one loader from a file path, times it with a Stopwatch and logs the elapsed
 * milliseconds; the getters then forward to that loader. A loader field stays null until its Load
 * call has run. In that case most getters return null and GetMapKingID returns 0, while the rest
 * read the loader directly and need it loaded first. Calling a Load method again replaces the
 * loader and the data it holds.
 */
using System;
using System.Collections.Generic;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using CommonAI.Zone.Instance;
using System.Diagnostics;
using CommonLang;
using XmdsCommonServer.XLS;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.Plugin
{
    public class XmdsDataMgr
    {
        /// <summary>
        /// Filled by the private constructor itself rather than by GetInstance, so the first object
        /// constructed becomes the shared instance.
        /// </summary>
        private static XmdsDataMgr mInstance;
        private XLSMonsterDataLoader mMonsterDataLoader = null;
        /// <summary>
        /// Public, unlike the other loaders, so code outside this class can read the dynamic
        /// monster tables directly.
        /// </summary>
        public XLSMonsterDynamicLoader mMonsterDynamicLoader = null;
        private XLSSkillCfgLoader mXLSSkillCfgLoader = null;
        private XLSNPCDataLoader mXLSNPCDataLoader = null;
        private XLSRandomMonsterSkillLoader mXLSRandomMonsterskillLoader = null;
        private XLSBSConfigLoader mXLSBSConfigLoader = null;
        private XLSBuffConfigLoader mXLSBuffConfigLoader = null;
        private XLSRandomNameLoader mXLSRandomNameLoader = null;
        private XLSZhanYaoDataLoader mXLSZhanYaoDataLoader = null;
        private XLSMountainKingConfigLoader mMountainKingConfigLoader = null;

        private XmdsDataMgr()
        {
            mInstance = this;
        }

        /// <summary>
        /// Creates the instance lazily on the first call; the result of new is not stored here
        /// because the constructor's own assignment fills mInstance.
        /// </summary>
        public static XmdsDataMgr GetInstance()
        {
            if (mInstance == null)
            {
                new XmdsDataMgr();
            }
            return mInstance;
        }

        /// <summary>
        /// The logged time covers the loader's whole constructor, which is given the path; the
        /// other Load methods follow the same pattern.
        /// </summary>
        public void LoadMonsterData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mMonsterDataLoader = new XLSMonsterDataLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadMonsterData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        public void LoadMonsterDynamicData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mMonsterDynamicLoader = new XLSMonsterDynamicLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadMonsterDynamicData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        public void LoadMountainKingData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mMountainKingConfigLoader = new XLSMountainKingConfigLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadMountainKingData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Returns null when monster data has not been loaded; random and needFormat are passed to
        /// the loader unchanged.
        /// </summary>
        public MonsterData GetMonsterData(String sceneType, int tempID, Random random, bool needFormat = true)
        {
            MonsterData monsterdata = null;
            if (this.mMonsterDataLoader != null)
            {
                monsterdata = this.mMonsterDataLoader.GetMonsterAbility(sceneType, tempID, random, needFormat);                
            }
            return monsterdata;
        }

        /// <summary>
        /// This and the getters below it that use the dynamic loader each return null if
        /// LoadMonsterDynamicData has not run.
        /// </summary>
        public MonsterProp GetSingleMonsterProp(int level, int type)
        {
            MonsterProp monsterdata = null;
            if (this.mMonsterDynamicLoader != null)
            {
                monsterdata = this.mMonsterDynamicLoader.GetSingleMonsterProp(level, type);
            }
            return monsterdata;
        }

        public MonsterProp GetMultipleMonsterProp(int level, int type)
        {
            MonsterProp monsterdata = null;
            if (this.mMonsterDynamicLoader != null)
            {
                monsterdata = this.mMonsterDynamicLoader.GetMultipleMonsterProp(level, type);
            }
            return monsterdata;
        }

        public OrigData GetOrigData(int level)
        {
            OrigData monsterData = null;
            if (this.mMonsterDynamicLoader != null)
            {
                monsterData = this.mMonsterDynamicLoader.GetOrigData(level);
            }
            return monsterData;
        }

        public TowerMonsterRatio GetTowerMonsterRatio(int floor)
        {
            TowerMonsterRatio monsterdata = null;
            if (this.mMonsterDynamicLoader != null)
            {
                monsterdata = this.mMonsterDynamicLoader.GetTowerMonsterRatio(floor);
            }
            return monsterdata;
        }

        public TowerMonsterRatio GetAbyssMonsterRatio(int floor)
        {
            TowerMonsterRatio monsterdata = null;
            if (this.mMonsterDynamicLoader != null)
            {
                monsterdata = this.mMonsterDynamicLoader.GetAbyssMonsterRatio(floor);
            }
            return monsterdata;
        }

        public GuildBossRatio GetGuildBossRatio(int bossLv)
        {
            GuildBossRatio monsterdata = null;
            if (this.mMonsterDynamicLoader != null)
            {
                monsterdata = this.mMonsterDynamicLoader.GetGuildBossRatio(bossLv);
            }
            return monsterdata;
        }

        public UserDefineConfig GetUserDefineConfig(int type)
        {
            UserDefineConfig userDefineConfig = null;
            if (this.mMonsterDynamicLoader != null)
            {
                userDefineConfig = this.mMonsterDynamicLoader.GetUserDefineConfig(type);
            }
            return userDefineConfig;
        }

        public DungeonMonsterRatio GetDungeonMonsterRatio(int type)
        {
            DungeonMonsterRatio monsterdata = null;
            if (this.mMonsterDynamicLoader != null)
            {
                monsterdata = this.mMonsterDynamicLoader.GetDungeonMonsterRatio(type);
            }
            return monsterdata;
        }
        /// <summary>
        /// Unlike GetMonsterData, this takes an explicit level lv for the summoned unit and has no
        /// needFormat flag.
        /// </summary>
        public MonsterData GetSummonMonsterData(String sceneType, int tempID, int lv, Random random)
        {
            MonsterData monsterdata = null;
            if (this.mMonsterDataLoader != null) 
            {
                monsterdata = this.mMonsterDataLoader.GetSummonMonsterAbility(sceneType, tempID, lv, random); 
            }          
            return monsterdata;
        }

        public void LoadSkillCfgData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mXLSSkillCfgLoader = new XLSSkillCfgLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadSkillCfgData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        public void LoadBuffCfgData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mXLSBuffConfigLoader = new XLSBuffConfigLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadBuffCfgData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        public void LoadRandomNameData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mXLSRandomNameLoader = new XLSRandomNameLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadBuffCfgData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        public XmdsSkillData GetXmdsSkillData(int skillid)
        {  
            XmdsSkillData data = null;
            if (this.mXLSSkillCfgLoader != null)
            {
                data = this.mXLSSkillCfgLoader.GetSkillData(skillid);
            }
            return data;
        }

        /// <summary>
        /// Returns null when buff config has not been loaded; otherwise the loader's result for
        /// triggerID is returned as is.
        /// </summary>
        public BuffConfig GetBuffConfigData(int triggerID)
        {
            if (this.mXLSBuffConfigLoader != null)
            {
                return this.mXLSBuffConfigLoader.GetBuffData(triggerID);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the loader's whole map, or null before LoadBuffCfgData has run.
        /// </summary>
        public HashMap<int, BuffConfig> GetBuffConfigDatas()
        {
            if (this.mXLSBuffConfigLoader != null)
            {
                return this.mXLSBuffConfigLoader.GetAllDatas();
            }
            else
                return null;
        }

        public void LoadNPCData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mXLSNPCDataLoader = new XLSNPCDataLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadNPCData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        public NPCData GetNPCData(int templateID, int lv)
        {
            NPCData data = null;
            if (this.mXLSNPCDataLoader != null)
            {
                data = this.mXLSNPCDataLoader.GetNPCAbility(templateID, lv);
            }
            return data;
        }

        public void LoadZhanYaoData(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mXLSZhanYaoDataLoader = new XLSZhanYaoDataLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadNPCData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Looks up the row for level. With no row, or a boss level above Zhanyao_Data1, it returns
        /// false and leaves outStateExt untouched. Otherwise outStateExt is set to Zhanyao_CHD
        /// before the decision, so it changes even when the result is false.
        /// </summary>
        public bool IsZhanYaoCrit(InstanceUnit unit, int bossLevel, int level, int curHitNums, ref int outStateExt)
        {
            var data = this.mXLSZhanYaoDataLoader.GetZhanYaoData(level);
            if (data == null || bossLevel > data.Zhanyao_Data1)
            {
                return false;
            }

            outStateExt = data.Zhanyao_CHD;
            // A non-negative Zhanyao_maxtime guarantees the result once curHitNums reaches it.
            // With the default 0, any non-negative hit count returns true; a negative value leaves
            // only the random roll.
            if (data.Zhanyao_maxtime >= 0 && curHitNums >= data.Zhanyao_maxtime)
            {
                return true;
            }

            // Next(10000) yields 0 to 9999, so Zhanyao_CHC is a chance in ten-thousandths: 2500
            // passes for 2500 of the 10000 outcomes, which is 25%.
            if (unit.RandomN.Next(10000) < data.Zhanyao_CHC)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// InitPluginsData passes the same BattleServerConfig.xlsx here and to LoadBSConfig, each
        /// into its own loader.
        /// </summary>
        public void LoadMonsterSkillInfo(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mXLSRandomMonsterskillLoader = new XLSRandomMonsterSkillLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadNPCData usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        public void LoadBSConfig(String path)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            this.mXLSBSConfigLoader = new XLSBSConfigLoader(path);
            stopwatch.Stop();
            XmdsVirtual.FormatLog("LoadBSConfig usetime {0}", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Returns null before LoadMonsterSkillInfo has run; the overload below with no ID reads
        /// the loader directly, so it needs that load first.
        /// </summary>
        public MonsterSkills GetMonsterSkillInfo(int monsterId)
        {
            MonsterSkills info = null;
            if (this.mXLSRandomMonsterskillLoader != null)
            {
                info = this.mXLSRandomMonsterskillLoader.GetMonsterSkillInfo(monsterId);
            }
            return info;
        }

        public MonsterSkills GetMonsterSkillInfo()
        {
            return this.mXLSRandomMonsterskillLoader.GetMonsterSkillInfo();
        }

        /// <summary>
        /// These boss skill helpers forward straight to the skill config loader without a null
        /// check, so LoadSkillCfgData must have run; random is the caller's generator, passed
        /// through.
        /// </summary>
        public Int32 GetBossComActiveNum()
        {
            return this.mXLSSkillCfgLoader.GetBossComActiveNum();
        }

        public Int32 GetBossComPassiveNum()
        {
            return this.mXLSSkillCfgLoader.GetBossComPassiveNum();
        }

        public XmdsSkillData GetBossRandomActiveSkill(Random random)
        {
            return this.mXLSSkillCfgLoader.GetBossRandomActiveSkill(random);
        }

        public XmdsSkillData GetBossRandomPassiveSkill(Random random, XmdsSkillData[] hasList)
        {
            return this.mXLSSkillCfgLoader.GetBossRandomPassiveSkill(random, hasList);
        }

        /// <summary>
        /// Reads the battle server config loader without a null check, so LoadBSConfig must have
        /// run first.
        /// </summary>
        public AbyssMutilAddition GetAbyssMutilAddition()
        {
            return this.mXLSBSConfigLoader.GetMutilAbyssAddition();
        }

        /// <summary>
        /// Needs LoadRandomNameData to have run first.
        /// </summary>
        public string GetRanomName()
        {
            return this.mXLSRandomNameLoader.GetRanomName();
        }

        /// <summary>
        /// Returns 0 when the mountain king table has not been loaded, unlike GetMountainKings,
        /// which requires it.
        /// </summary>
        public int GetMapKingID(int mapID)
        {
            return (mMountainKingConfigLoader == null ? 0 : mMountainKingConfigLoader.GetMapKing(mapID));
        }

        public HashSet<int> GetMountainKings()
        {
            return mMountainKingConfigLoader.GetMountainKings();
        }

    }
}
