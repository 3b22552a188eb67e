/*
 * Reads a workbook from a resource path and keeps one AbyssMutilAddition record taken from the
 * sheet named "AbyssMutilAddition". The constructor loads the bytes, picks the NPOI workbook class
 * from the path's extension and hands only that sheet to LoadSheet, which stores the first data
 * row. If the sheet is missing, or gives no rows, a default-constructed AbyssMutilAddition is
 * stored instead. GetMutilAbyssAddition then hands back that same instance.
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

	public class XLSBSConfigLoader : XLSLoader
    {
        AbyssMutilAddition mutilAbyssAddition;

        public XLSBSConfigLoader(string path)
        {
            byte[] data = Resource.LoadData(path);
            if (data == null)
            {
                throw new Exception("Can not read xls file : " + path);
            }
            using (MemoryStream memStream = new MemoryStream(data))
            {
                IWorkbook sheets = null;
                // ".xlsx" is tested before ".xls" because any path containing ".xlsx" also
                // contains ".xls", so the opposite order would open new-format files with the
                // old-format reader.
                if(path.Contains(".xlsx"))
                    sheets = new XSSFWorkbook(memStream);
                else if(path.Contains(".xls"))
                    sheets = new HSSFWorkbook(memStream);

                for (int i = 0; i < sheets.NumberOfSheets; i++)
                {
                    ISheet sheet = sheets.GetSheetAt(i);
                    try
                    {
                        if (sheet.SheetName == "AbyssMutilAddition")
                            LoadSheet(sheet);
                    }
                    catch (Exception e)
                    {
                        // Any failure in the matching sheet is rethrown with the sheet name, so a
                        // bad sheet aborts construction.
                        throw new Exception(string.Format("XLSRandomMonsterSkillLoader 初始化怪物配置错误SheetName = {0},Error = {1}", sheet.SheetName, e.ToString()));
                    }
                }

                // Runs after all sheets are scanned, so the fallback is used only when LoadSheet
                // found no row.
                if (mutilAbyssAddition == null)
                {
                    mutilAbyssAddition = new AbyssMutilAddition();
                }
            }
            log.Info("XLSRandomMonsterSkillLoader 初始化怪物配置完成.");
        }

        private void LoadSheet(ISheet sheet)
        {
            int index = 0;
            try
            {

                // The break keeps only the first row read; any later rows in the sheet are
                // ignored.
                foreach (AbyssMutilAddition data in XLSLoader.LoadSheet<AbyssMutilAddition>(sheet, 1, 3))
                {
                    mutilAbyssAddition = data;
                    break;
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("XLSRandomMonsterSkillLoader Error : index  = {0} Error = {1}", index, e.ToString()));
            }
            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }

        public AbyssMutilAddition GetMutilAbyssAddition()
        {
            return mutilAbyssAddition;
        }
    }
}
