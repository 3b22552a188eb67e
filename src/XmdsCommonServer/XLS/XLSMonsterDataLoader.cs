/*
 * Loads monster rows from every sheet of a workbook into a two-level table keyed first by sheet
 * name and then by a row key, and answers lookups where the scene type is that sheet name. Sheets
 * named "Remark" or whose name contains "(" are skipped. A sheet that fails to load is logged
 * rather than aborting construction. Rows of the "Anyingmo" sheet are keyed "ID_Level" and all
 * other sheets by ID alone. GetMonsterAbility reads the ID-only keys, with an optional offset and
 * a random redirect, while GetSummonMonsterAbility reads the "ID_Level" form.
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

    public class XLSMonsterDataLoader : XLSLoader
    {
        //关卡怪物配置关联的场景类型
        public const string ANYINGMO_SHEET_NAME = "Anyingmo";
        public const string DUNGEONNORMAL = "Dungeon-Normal";
        public const string DUNGEONELITE = "Dungeon-Elite";
        public const string DUNGEONHERO = "Dungeon-Hero";

        /// <summary>
        /// Added to the template id by GetMonsterAbility for the elite and hero sheets when
        /// needFormat is true; e.g. template 105 looked up in "Dungeon-Elite" reads key "10105",
        /// and in "Dungeon-Hero" reads "20105".
        /// </summary>
        public const int DUNGEONELITE_VALUE = 10000;
        public const int DUNGEONHERO_VALUE = 20000;

        private HashMap<string, HashMap<string, MonsterData>> mSceneData = new HashMap<string, HashMap<string, MonsterData>>();

        public XLSMonsterDataLoader(string path)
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
                else if (path.Contains(".xls"))
                    sheets = new HSSFWorkbook(memStream);

                for (int i = 0; i < sheets.NumberOfSheets; i++)
                {
                    ISheet sheet = sheets.GetSheetAt(i);
                    try
                    {
                        if (sheet.SheetName != "Remark" && !sheet.SheetName.Contains("("))
                            LoadSheet(sheet);
                    }
                    catch(Exception e)
                    {
                        // The error is only logged and the loop goes on to the next sheet, so the
                        // loader can finish with some scenes missing or partly filled.
                        log.Error("------表格加载异常 - " + path + ", 异常信息:" + e.ToString());
                    }
                }
            }

            log.Info("XLSMonsterDataLoader 初始化怪物配置完成.");
        }

        private void LoadSheet(ISheet sheet)
        {
            HashMap<string, MonsterData> sceneDatas = new HashMap<string, MonsterData>();
            // The scene table is registered before any row is read, so a sheet that fails midway
            // stays in mSceneData with the rows added before the failure.
            mSceneData.Add(sheet.SheetName, sceneDatas);
            bool isAnyingmoData = (sheet.SheetName == ANYINGMO_SHEET_NAME);
            string keyword = null;
            int index = 0;
          
            MonsterData monsterData = null;
            // One Random is shared by every row's InitData call in this sheet.
            Random random = new Random();
            foreach(MonsterData row in XLSLoader.LoadSheet<MonsterData>(sheet, 1, 3))
            {
                if (isAnyingmoData)
                {
                    keyword = string.Format("{0}_{1}", row.ID, row.Level);
                }
                else
                {
                    keyword = row.ID.ToString();
                }
                row.InitData(random);
                monsterData = row;
                sceneDatas.Add(keyword, row);
                index++;
            }
            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }

        /// <summary>
        /// Returns null without logging when sceneType is not a loaded sheet name, and null with an
        /// error log when the id is not found.
        /// </summary>
        public MonsterData GetMonsterAbility(string sceneType, int unit_template_id, Random random, bool needFormat = true)
        {
            MonsterData memberData = null;
            HashMap<string, MonsterData> sceneTable = null;

            if (mSceneData.TryGetValue(sceneType, out sceneTable))
            {
                if (needFormat)
                {
                    switch (sceneType)
                    {
                        case DUNGEONELITE:
                            unit_template_id += DUNGEONELITE_VALUE;
                            break;
                        case DUNGEONHERO:
                            unit_template_id += DUNGEONHERO_VALUE;
                            break;
                    }
                }
                int id = unit_template_id;
                sceneTable.TryGetValue(id.ToString(), out memberData);
                // When a row was found and a Random was given, the row's GetRandomID may redirect
                // to another id. If it does, the first row is dropped and the lookup is redone in
                // the same scene table, so the result is null if that id is absent there.
                if (memberData != null && random != null)
               {
                    id = memberData.GetRandomID(id, random);
                    if(id != unit_template_id)
                    {
                        memberData = null;
                        sceneTable.TryGetValue(id.ToString(), out memberData);
                    }
                }
                   
                if (memberData == null)
                {
                    // id here is the redirected id when a redirect happened, not the formatted
                    // template id.
                    log.Error(string.Format("XLSLoader GetMonsterAbility Error:sceneType = {0} id = {1} ",  sceneType, id));
                }
            }
            return memberData;
        }

		public MonsterData GetSummonMonsterAbility(string sceneType, int unit_template_id, int unit_level, Random random)
		{
			MonsterData memberData = null;
			HashMap<string, MonsterData> sceneTable = null;

			if (mSceneData.TryGetValue(sceneType, out sceneTable))
			{

                int id = unit_template_id;
                // Builds the "ID_Level" key used by Anyingmo-style sheets; e.g. id 3001 at level
                // 12 reads "3001_12". No dungeon offset or random redirect is applied.
                sceneTable.TryGetValue(string.Format("{0}_{1}", id, unit_level), out memberData);
				if (memberData == null)
				{
					log.Error(string.Format("XLSLoader GetMonsterAbility Error:sceneType = {0} id = {1} level = {2}", sceneType, id, unit_level));
				}
			}
			return memberData;
		}
	}
}
