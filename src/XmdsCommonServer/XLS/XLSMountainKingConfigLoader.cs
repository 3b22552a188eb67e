/*
 * Loads the mountain king table, which links map IDs to a king monster ID. Only the sheet named
 * "MountainKingConfig" is read. Each row's semicolon-separated MapId list is expanded so every
 * listed map points at that row's ID, and the ID also joins a set of all kings. Both tables are
 * static, so every instance and every caller of GetMapKing and GetMountainKings shares them, and
 * each new instance replaces what the previous one loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using CommonLang.IO;
using XmdsCommonServer.XLS.Data;
using CommonAI.Data;
using CommonLang;
namespace XmdsCommonServer.XLS
{
    public class XLSMountainKingConfigLoader : XLSLoader
    {
        //key 地图ID value 大王怪ID 
        private static HashMap<int, int>  mMapMountainKing = new HashMap<int, int>();
        private static HashSet<int> mKings = new HashSet<int>();

        public XLSMountainKingConfigLoader(String path)
        {
            // Both static tables are cleared, so a reload keeps no removed kings.
            mMapMountainKing.Clear();
            mKings.Clear();
            byte[] data = Resource.LoadData(path);
            if (data == null)
            {
                throw new Exception("Can not read xls file : " + path);
            }
            using (MemoryStream ms = new MemoryStream(data))
            {
                IWorkbook workbook = null;
                if (path.Contains(".xlsx"))
                {
                    workbook = new XSSFWorkbook(ms);
                }
                else if (path.Contains(".xls"))
                {
                    workbook = new HSSFWorkbook(ms);   //HSSFWorkbook表格整个对象，SheetAt工作表
                }
                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    ISheet sheet = workbook.GetSheetAt(i);
                    try
                    {
                        // Sheets with any other name are skipped without error.
                        if (sheet.SheetName == "MountainKingConfig")
                        {
                            LoadSheet(sheet);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("XLSRandomMonsterSkillLoader 初始化怪物配置错误SheetName = {0},Error = {1}", sheet.SheetName, ex.ToString()));
                    }
                }
            }

            log.Info("XLSMountainKingConfigLoader 初山大王场景配置完成.");
        }
        
        private void LoadSheet(ISheet sheet)
        {
            try
            {
                foreach (var item in LoadSheet<MountainKingConfig>(sheet))
                {
                    // A row with no MapId links no map, and its ID is not added to the king set
                    // either.
                    if (item.MapId == null || item.MapId.Length <= 0)
                    {
                        continue;
                    }
                    // Example: MapId "1001;1002" on a row with ID 7 maps both 1001 and 1002 to 7.
                    // A piece that is not an integer makes int.Parse throw, and the whole load
                    // fails.
                    string[] mapIds = item.MapId.Split(';');
                    foreach (var mapId in mapIds)
                    {
                        mMapMountainKing.Put(int.Parse(mapId),item.ID);
                    }
                    mKings.Add(item.ID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("XLSRandomMonsterSkillLoader Error : index  = {0} Error = {1}", 0, ex.ToString()));
            }
            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }

        /// <summary>
        /// Returns the shared static set itself, not a copy.
        /// </summary>
        public HashSet<int> GetMountainKings()
        {
            return mKings;
        }

        public int GetMapKing(int mapId)
        {
            return mMapMountainKing.Get(mapId);
        }
    }


}
