/*
 * Loads the tables that drive dynamic monster stats from named sheets of one workbook into
 * separate lookup maps, and exposes internal getters over them. The constructor dispatches each
 * sheet by exact name to its own loader and ignores sheets with any other name. There is no catch
 * in the constructor, so an exception rethrown by any loader aborts construction. The single and
 * group property tables share loadMonsterProp and are keyed "level_type", while the other tables
 * are keyed by one int column. Every getter returns null and logs an error when its key is absent.
 */
namespace XmdsCommonServer.XLS
{
    using CommonLang;
    using CommonLang.IO;
    using global::XmdsCommonServer.XLS.Data;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using System;
    using System.IO;


    public class XLSMonsterDynamicLoader : XLSLoader
    {
        /// <summary>
        /// These four public coefficients are set only by loadMonsterDataConfig from the
        /// "mon_data_config" sheet, and stay 0 if that sheet is not in the workbook.
        /// </summary>
        public float Mon_Hp_Ratio;//怪物血量系数
        public float Mon_Atk_Ratio;//怪物攻击系数
        public float LevelPoint;//不同等级的继承关系
        public float DefRatio;//防御减伤系数

        /// <summary>
        /// Keys are "Mon_Level_Mon_Type"; e.g. a level 30, type 2 row is stored as "30_2", and
        /// GetSingleMonsterProp(30, 2) builds the same string.
        /// </summary>
        private HashMap<string, MonsterProp> SingleMonsterMap = new HashMap<string, MonsterProp>();//怪物属性配置（单体）
        private HashMap<string, MonsterProp> MultipleMonsterMap = new HashMap<string, MonsterProp>();//怪物属性配置（群体）
        private HashMap<int, OrigData> OrigDataMap = new HashMap<int, OrigData>();//基础数据配置
        private HashMap<int, UserDefineConfig> UserDefineConfigMap = new HashMap<int, UserDefineConfig>();//自定义怪物配置
        private HashMap<int, DungeonMonsterRatio> DungeonMonsterRatioMap = new HashMap<int, DungeonMonsterRatio>();//副本怪物类型系数
        /// <summary>
        /// Raw parameter-name-to-value pairs from "mon_data_config"; the public coefficient fields
        /// are read out of this map once the sheet is loaded.
        /// </summary>
        private HashMap<string, float> MonsterDataConfigMap = new HashMap<string, float>();
        private HashMap<int, TowerMonsterRatio> TowerMonsterRatioMap = new HashMap<int, TowerMonsterRatio>();//星界副本怪物类型系数
        /// <summary>
        /// Uses the same TowerMonsterRatio row type and floor key as TowerMonsterRatioMap, but is
        /// filled from the separate "abyss_mon_ratio" sheet.
        /// </summary>
        private HashMap<int, TowerMonsterRatio> abyssMonsterRatioMap = new HashMap<int, TowerMonsterRatio>();//深渊副本怪物类型系数
        private HashMap<int, GuildBossRatio> GuildBossRatioMap = new HashMap<int, GuildBossRatio>();//公会副本怪物类型系数


        public XLSMonsterDynamicLoader(string path)
        {
            byte[] data = Resource.LoadData(path);
            if (data == null)
            {
                throw new Exception("Can not read xls file : " + path);
            }
            using (MemoryStream memStream = new MemoryStream(data))
            {
                IWorkbook sheets = null;
                if(path.Contains(".xlsx"))
                    sheets = new XSSFWorkbook(memStream);
                else if(path.Contains(".xls"))
                    sheets = new HSSFWorkbook(memStream);
                
                for (int i = 0; i < sheets.NumberOfSheets; i++)
                {
                    ISheet sheet = sheets.GetSheetAt(i);

                    // Names are matched exactly and case-sensitively, so a renamed or differently
                    // cased sheet is silently ignored.
                    if (sheet.SheetName.Equals("single_mon"))
                    {
                        loadMonsterProp(sheet, SingleMonsterMap);
                    }
                    else if (sheet.SheetName.Equals("multiple_mon"))
                    {
                        loadMonsterProp(sheet, MultipleMonsterMap);
                    }
                    else if (sheet.SheetName.Equals("orig_data")) {
                        loadOrigData(sheet);
                    }
                    else if (sheet.SheetName.Equals("user_define_config"))
                    {
                        loadUserDefineConfig(sheet);
                    }
                    else if (sheet.SheetName.Equals("dungeon_mon_ratio"))
                    {
                        loadDungeonMonsterRatio(sheet);
                    }
                    else if (sheet.SheetName.Equals("tower_mon_ratio"))
                    {
                        loadTowerMonsterRatio(sheet);
                    }
                    else if (sheet.SheetName.Equals("guild_boss_ratio"))
                    {
                        loadGuildBossRatio(sheet);
                    }
                    else if (sheet.SheetName.Equals("mon_data_config"))
                    {
                        loadMonsterDataConfig(sheet);
                    }
                    else if (sheet.SheetName.Equals("abyss_mon_ratio"))
                    {
                        loadAbyssMonsterRatio(sheet);
                    }
                }
            }
            
        }

        /// <summary>
        /// Builds the key the same way loadMonsterProp stores it, so level and type must match a
        /// row's Mon_Level and Mon_Type exactly.
        /// </summary>
        internal MonsterProp GetSingleMonsterProp(int level, int type) {
            MonsterProp prop = null;
            string key = string.Format("{0}_{1}", level, type);
            SingleMonsterMap.TryGetValue(key, out prop);
            if (prop == null)
            {
                log.Error(string.Format("XLSLoader GetSingleMonsterProp Error:level = {0} type = {1} ", level , type ));
            }
            return prop;
        }

        /// <summary>
        /// Same lookup as GetSingleMonsterProp, but against the group table loaded from
        /// "multiple_mon".
        /// </summary>
        internal MonsterProp GetMultipleMonsterProp(int level, int type) {
            MonsterProp prop = null;
            string key = string.Format("{0}_{1}", level, type);
            MultipleMonsterMap.TryGetValue(key, out prop);
            if (prop == null)
            {
                log.Error(string.Format("XLSLoader GetMultipleMonsterProp Error:level = {0} type = {1} ", level, type));
            }
            return prop;
        }

        internal OrigData GetOrigData(int level) {
            OrigData data = null;
            OrigDataMap.TryGetValue(level, out data);
            if (data == null)
            {
                log.Error(string.Format("XLSLoader GetOrigData Error:level = {0} ", level));
            }
            return data;
        }

        /// <summary>
        /// Keyed by the Tower_Floor column of "tower_mon_ratio"; a floor with no row gives null.
        /// </summary>
        internal TowerMonsterRatio GetTowerMonsterRatio(int floor)
        {
            TowerMonsterRatio data = null;
            TowerMonsterRatioMap.TryGetValue(floor, out data);
            if (data == null)
            {
                log.Error(string.Format("XLSLoader GetTowerMonsterRatio Error:floor = {0} ", floor));
            }
            return data;
        }

        /// <summary>
        /// Reads the abyss table, which has the same shape as the tower table but is loaded from
        /// its own sheet.
        /// </summary>
        internal TowerMonsterRatio GetAbyssMonsterRatio(int floor)
        {
            TowerMonsterRatio data = null;
            abyssMonsterRatioMap.TryGetValue(floor, out data);
            if (data == null)
            {
                log.Error(string.Format("XLSLoader GetAbyssMonsterRatio Error:floor = {0} ", floor));
            }
            return data;
        }

        internal GuildBossRatio GetGuildBossRatio(int bossLv)
        {
            GuildBossRatio data = null;
            GuildBossRatioMap.TryGetValue(bossLv, out data);
            if (data == null)
            {
                log.Error(string.Format("XLSLoader GetGuildBossRatio Error:BossLv = {0} ", bossLv));
            }
            return data;
        }

        /// <summary>
        /// Keyed by the Mon_Type column of "user_define_config".
        /// </summary>
        internal UserDefineConfig GetUserDefineConfig(int type)
        {
            UserDefineConfig data = null;
            UserDefineConfigMap.TryGetValue(type, out data);
            if (data == null)
            {
                log.Error(string.Format("XLSLoader GetUserDefineConfig Error:type = {0} ", type));
            }
            return data;
        }

        /// <summary>
        /// Keyed by the Mon_Type column of "dungeon_mon_ratio", a separate table from the
        /// user-defined config even though both use Mon_Type.
        /// </summary>
        internal DungeonMonsterRatio GetDungeonMonsterRatio(int type)
        {
            DungeonMonsterRatio data = null;
            DungeonMonsterRatioMap.TryGetValue(type, out data);
            if (data == null)
            {
                log.Error(string.Format("XLSLoader GetDungeonMonsterRatio Error:type = {0} ", type));
            }
            return data;
        }

        /// <summary>
        /// The target map is passed in so the single and group sheets share one parser. key is
        /// built before Add, so if Add fails, key names the failing row. If reading the next row
        /// fails instead, key still holds the previous row's key.
        /// </summary>
        private void loadMonsterProp(ISheet sheet, HashMap<string, MonsterProp> map) {
            int index = 0;
            string key = null;

            try
            {
                foreach(MonsterProp row in XLSLoader.LoadSheet<MonsterProp>(sheet, 1, 3))
                {
                    key = string.Format("{0}_{1}", row.Mon_Level, row.Mon_Type);
                    map.Add(key, row);
                }
            }
            catch (Exception e)
            {
                // The failure is rethrown with context, and since the constructor has no catch,
                // loading stops here.
                throw new Exception(string.Format("XLSMonsterProp Error : index  = {0} name = {1} Error = {2}", index, key,e.ToString()));
            }
        }

        private void loadOrigData(ISheet sheet)
        {
            int index = 0;
            try
            {

                foreach (OrigData data in XLSLoader.LoadSheet<OrigData>(sheet, 1, 3))
                {
                    // Keyed by the Level column, so GetOrigData expects a level that appears as a
                    // row.
                    OrigDataMap.Add(data.Level, data);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSOrigData Error : index  = {0} Error = {1}", index, e.ToString()));
            }
        }

        private void loadUserDefineConfig(ISheet sheet)
        {
            int index = 0;
            try
            {

                foreach (UserDefineConfig data in XLSLoader.LoadSheet<UserDefineConfig>(sheet, 1, 3))
                {
                    UserDefineConfigMap.Add(data.Mon_Type, data);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSUserDefineConfig Error : index  = {0} Error = {1}", index, e.ToString()));
            }
        }

        private void loadDungeonMonsterRatio(ISheet sheet)
        {
            int index = 0;
            try
            {

                foreach(DungeonMonsterRatio data in XLSLoader.LoadSheet<DungeonMonsterRatio>(sheet, 1, 3))
                {
                    DungeonMonsterRatioMap.Add(data.Mon_Type, data);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSDungeonMonsterRatio Error : index  = {0} Error = {1}", index, e.ToString()));
            }
        }

        private void loadTowerMonsterRatio(ISheet sheet)
        {
            int index = 0;
            try
            {
                foreach(TowerMonsterRatio data in XLSLoader.LoadSheet<TowerMonsterRatio>(sheet, 1, 3))
                {
                    // Tower rows are keyed by Tower_Floor; the abyss loader below reads the same
                    // row type into a different map.
                    TowerMonsterRatioMap.Add(data.Tower_Floor, data);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSTowerMonsterRatio Error : index  = {0} Error = {1}", index, e.ToString()));
            }
        }

        private void loadAbyssMonsterRatio(ISheet sheet)
        {
            int index = 0;
            try
            {
                foreach(TowerMonsterRatio data in XLSLoader.LoadSheet<TowerMonsterRatio>(sheet, 1, 3))
                {
                    abyssMonsterRatioMap.Add(data.Tower_Floor, data);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSTowerMonsterRatio Error : index  = {0} Error = {1}", index, e.ToString()));
            }
        }

        private void loadGuildBossRatio(ISheet sheet)
        {
            int index = 0;
            try
            {

                foreach(GuildBossRatio data in XLSLoader.LoadSheet<GuildBossRatio>(sheet, 1, 3))
                {
                    // Keyed by the GBoss_Lv column, which GetGuildBossRatio looks up.
                    GuildBossRatioMap.Add(data.GBoss_Lv, data);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSGuildBossRatio Error : index  = {0} Error = {1}", index, e.ToString()));
            }
        }

        private void loadMonsterDataConfig(ISheet sheet)
        {
            int index = 0;
            try
            {
                foreach(MonsterDataConfig data in XLSLoader.LoadSheet<MonsterDataConfig>(sheet, 1, 3))
                {
                    MonsterDataConfigMap.Add(data.ParamName, data.ParamValue);
                }
                // The coefficients are read only after every row is in the map, so their row order
                // in the sheet does not matter.
                MonsterDataConfigMap.TryGetValue("Mon_Hp_Ratio", out Mon_Hp_Ratio);
                MonsterDataConfigMap.TryGetValue("Mon_Atk_Ratio", out Mon_Atk_Ratio);
                MonsterDataConfigMap.TryGetValue("LevelPoint", out LevelPoint);
                MonsterDataConfigMap.TryGetValue("DefRatio", out DefRatio);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSDungeonMonsterRatio Error : index  = {0} Error = {1}", index, e.ToString()));
            }
        }
    }
}
