/*
 * Loads the Zhanyao_title sheet of a workbook into a map keyed by each row's Zhanyao_TitleLv and
 * serves lookups by that level. The constructor reads the file, opens it as .xlsx or .xls, and
 * hands only the matching sheet to LoadSheet, skipping all others. Failures are rethrown with the
 * sheet name and the position of the failing row.
 */
using System;
using System.IO;
using CommonLang;
using XmdsCommonServer.XLS.Data;
using NPOI.SS.UserModel;
using XmdsCommonServer.XLS;

namespace XmdsCommonServer.XLS
{
    public class XLSZhanYaoDataLoader : XLSLoader
    {
        private HashMap< int,ZhanYaoData> ZhanYaoDatas = new HashMap<int,ZhanYaoData>();

        public XLSZhanYaoDataLoader(string path)
		{
			// 读取资源配置
			var data = CommonLang.IO.Resource.LoadData(path);

            if (data == null)
            {
                throw new Exception("Can not read xls file : " + path);
            }
            // 加载xls
            using (var ms = new MemoryStream(data))
            {
                IWorkbook workbook = null;

                // ".xlsx" is tested first because ".xls" is a substring of it; any other path
                // leaves workbook null, and the sheet loop then throws NullReferenceException.
                if (path.Contains(".xlsx"))
                {
                    workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(ms);
                }
                else if (path.Contains(".xls"))
                {
                    workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(ms);
                }

                for (var i = 0; i < workbook.NumberOfSheets; i++)
                {
                    var sheet = workbook.GetSheetAt(i);

                    try
                    {
                        // The sheet name is compared exactly, including case.
                        if (sheet.SheetName == "Zhanyao_title")
                        {
                            LoadSheet(sheet);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception(
                              string.Format(
                                  "XLSZhanYaoDataLoader 初始化斩妖配置错误SheetName = {0},Error = {1}",
                                  sheet.SheetName,
                                  e.ToString()));
                    }
                }
            }

            log.Info("XLSZhanYaoDataLoader 初始化怪物配置完成.");
        }

        /// <summary>
        /// 实现读取表结构
        /// </summary>
        private void LoadSheet(ISheet sheet)
        {
            // Counts the rows stored so far, so the error message gives the 0-based position of
            // the failing row in the loaded list.
            var rowIndex = 0;

            try
            {
                var list = LoadSheet<ZhanYaoData>(sheet, 1,
                    3);

                foreach (var data in list)
                {
                    ZhanYaoDatas.Add(data.Zhanyao_TitleLv, data);
                    rowIndex++;
                }
            }
            catch (Exception e)
            {
                throw new Exception(
                    string.Format(
                        "XLSZhanYaoDataLoader Error : index  = {0} Error = {1}",
                        rowIndex,
                        e.ToString()));
            }

            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }

        /// <summary>
        /// level is matched against Zhanyao_TitleLv as stored by LoadSheet.
        /// </summary>
        public ZhanYaoData GetZhanYaoData(int level)
        {
            return ZhanYaoDatas.Get(level);
        }
    }
}
