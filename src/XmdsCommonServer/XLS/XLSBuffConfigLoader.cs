/*
 * Reads a buff spreadsheet from a resource path into a lookup of BuffConfig rows keyed by
 * TriggerID. The constructor loads the bytes and opens them as an .xlsx or .xls workbook. It runs
 * every sheet through the shared LoadSheet<T> parser and stores each row under its TriggerID. A
 * failure in any sheet is rethrown with that sheet's name, so construction either reads all sheets
 * or throws.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using CommonLang.IO;
using CommonLang;
using XmdsCommonServer.XLS.Data;
namespace XmdsCommonServer.XLS
{
    public class XLSBuffConfigLoader : XLSLoader
    {
        private HashMap<int, BuffConfig> BuffDatas = new HashMap<int, BuffConfig>();
        public XLSBuffConfigLoader(String path)
        {

            byte[] data = Resource.LoadData(path);
            if (data == null)
            {
                throw new Exception("Can not read xls file : " + path);
            }
            using (MemoryStream ms = new MemoryStream(data))
            {
                IWorkbook workbook = null;
                // ".xls" is a substring of ".xlsx", so the .xlsx test has to come first or
                // new-format files would be opened as old binary workbooks.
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
                        LoadSheet(sheet);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("XLSBuffConfigLoader 初始化Buff配置表SheetName = {0},Error = {1}", sheet.SheetName, ex.ToString()));
                    }
                }
            }
            log.Info("XLSBuffConfigLoader 初始化Buff配置.");
        }

        void LoadSheet(ISheet sheet)
        {
            try
            {
                // Rows come from the generic parser: field names from row index 1, data from row
                // index 3 on.
                foreach (var item in LoadSheet<BuffConfig>(sheet))
                {
                    BuffDatas.Add(item.TriggerID, item);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("XLSRandomMonsterSkillLoader Error : index  = {0} Error = {1}", 0, ex.ToString()));
            }
            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }
        public BuffConfig GetBuffData(int triggerID)
        {
            return BuffDatas.Get(triggerID);
        }

        /// <summary>
        /// Returns the live map, not a copy, so changes made by a caller are also seen by
        /// GetBuffData.
        /// </summary>
        public HashMap<int, BuffConfig> GetAllDatas()
        {
            return BuffDatas;
        }

    }
}
