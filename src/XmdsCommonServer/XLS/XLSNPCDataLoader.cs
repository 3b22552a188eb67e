/*
 * Loads NPC rows from the "NpcList" sheet of a workbook into a map keyed by the NPC ID as a
 * string, and serves lookups by template id. An error inside LoadSheet is rethrown with the row
 * count and last key. The constructor catches it and only logs it, so construction still
 * completes, possibly with a partial map.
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

    public class XLSNPCDataLoader : XLSLoader
    {

        /// <summary>
        /// Keys are NpcID.ToString(), so GetNPCAbility must convert its int id the same way for
        /// lookups to match.
        /// </summary>
        private HashMap<string, NPCData> NPCDatas = new HashMap<string, NPCData>();
        public XLSNPCDataLoader(string path)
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
                        if (sheet.SheetName == "NpcList")
                            LoadSheet(sheet);
                    }
                    catch (Exception e)
                    {
                        log.Error(string.Format("XLSNPCDataLoader 初始化NPC配置错误SheetName = {0},Error = {1}", sheet.SheetName, e.ToString()));
                    }
                }
            }

            log.Info("XLSMonsterDataLoader 初始化怪物配置完成.");
        }

        private void LoadSheet(ISheet sheet)
        {
            string keyword = null;
            int index = 0;

            NPCData npcdata = null;
            try
            {

                // index counts rows already added. keyword is the key built for the current row,
                // so it identifies the failing row when Add throws.
                foreach(NPCData row in XLSLoader.LoadSheet<NPCData>(sheet, 1, 3))
                {
                    keyword = row.NpcID.ToString();
                    npcdata = row;
                    NPCDatas.Add(keyword, row);
                    index++;
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSNPCDataLoader Error : index  = {0} name = {1} Error = {2}", index, keyword, e.ToString()));
            }
            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }

        /// <summary>
        /// The lookup uses the id alone; unit_level only appears in the error message. On a miss it
        /// logs and returns null.
        /// </summary>
        public NPCData GetNPCAbility(int unit_template_id, int unit_level)
        {
            NPCData npcdata = null;
            if(!NPCDatas.TryGetValue(unit_template_id.ToString(), out npcdata))
            {
                 log.Error(string.Format("npc表不存在npc, GetNPCAbility Error: id = {0} level = {1}", unit_template_id, unit_level));
            }
            return npcdata;
        }
    }
}
