/*
 * Builds random names from two spreadsheet sheets, one of prefixes and one of suffixes. The
 * constructor loads each sheet named "Prefix" or "Suffix" into its own list and ignores all other
 * sheets. GetRanomName then joins one random prefix with one random suffix. Names are produced
 * only once both lists hold at least one entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using CommonLang.IO;
using XmdsCommonServer.XLS.Data;
using static XmdsCommonServer.XLS.Data.RandomName;
using CommonAI.Data;
namespace XmdsCommonServer.XLS
{
    public class XLSRandomNameLoader : XLSLoader
    {
        private bool mHasData;

        private List<PrefixName> mPrefixName = new List<PrefixName>();
        private List<SuffixName> mSuffixName = new List<SuffixName>();

        public XLSRandomNameLoader(String path)
        {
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
                        if (sheet.SheetName == "Prefix")
                        {
                            foreach (PrefixName item in LoadSheet<PrefixName>(sheet))
                            {
                                mPrefixName.Add(item);
                            }
                        }
                        else if (sheet.SheetName == "Suffix")
                        {
                            foreach (SuffixName item in LoadSheet<SuffixName>(sheet))
                            {
                                mSuffixName.Add(item);
                            }
                        }
                        // Recomputed after every sheet, so once all sheets are read its value
                        // reflects both lists, whatever order the sheets come in.
                        mHasData = mPrefixName.Count > 0 && mSuffixName.Count > 0;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("XLSZhanYaoDataLoader 初始化斩妖配置错误SheetName = {0},Error = {1}", sheet.SheetName, ex.ToString()));
                    }
                }
            }

            log.Info("XLSZhanYaoDataLoader 初始化怪物配置完成.");
        }

        public string GetRanomName()
        {
            // Returning null here also keeps the modulo below from dividing by a zero count.
            if (!mHasData)
            {
                return null;
            }
            // Example: with 5 prefixes and Next() returning 12, the prefix index is 12 % 5 = 2.
            // The prefix and suffix are picked independently.
            int prefixIndex = GlobalData.gRandom.Next() % mPrefixName.Count;
            int suffixIndex = GlobalData.gRandom.Next() % mSuffixName.Count;

            return mPrefixName[prefixIndex].prefix + mSuffixName[suffixIndex].suffix;
        }
    }
}
