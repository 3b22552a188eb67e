/*
 * Loads per-monster skill rows from the "MonsterSkills" sheet into a map keyed by MonsterID. The
 * row with MonsterID 0 is kept separately as a default. Any error while loading is rethrown with
 * context and aborts construction. GetMonsterSkillInfo(int) reads the map, while the parameterless
 * overload returns the default, which is null if no row had ID 0.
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

	public class XLSRandomMonsterSkillLoader : XLSLoader
    {
        public enum MonsterRandomSkillType
        {
            None = 0,
            OnlyActive = 1,
            OnlyPassive = 2,
        }

        /// <summary>
        /// Set from the row whose MonsterID is 0. That same row is also in the map under key 0, so
        /// both overloads see one object.
        /// </summary>
        private MonsterSkills defaultSkills;
        private HashMap<int, MonsterSkills> monsterSkills = new HashMap<int, MonsterSkills>();

        public XLSRandomMonsterSkillLoader(string path)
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
                    try
                    {
                        if (sheet.SheetName == "MonsterSkills")
                            LoadSheet(sheet);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format("XLSRandomMonsterSkillLoader 初始化怪物配置错误SheetName = {0},Error = {1}", sheet.SheetName, e.ToString()));
                    }
                }
            }
            log.Info("XLSRandomMonsterSkillLoader 初始化怪物配置完成.");
        }

        private void LoadSheet(ISheet sheet)
        {
            int index = 0;
            try
            {

                foreach (MonsterSkills data in XLSLoader.LoadSheet<MonsterSkills>(sheet, 1, 3))
                {
                    monsterSkills.Add(data.MonsterID, data);
                    index++;
                    // The check runs after the row is added, so the default row is both in the map
                    // and held here.
                    if (data.MonsterID == 0)
                    {
                        defaultSkills = data;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSRandomMonsterSkillLoader Error : index  = {0} Error = {1}", index, e.ToString()));
            }
            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }

        public MonsterSkills GetMonsterSkillInfo(int monsterId)
        {
            // No fallback to defaultSkills happens here; callers that want the default call the
            // parameterless overload.
            return monsterSkills.Get(monsterId);
        }

        public MonsterSkills GetMonsterSkillInfo()
        {
            return defaultSkills;
        }
    }
}
