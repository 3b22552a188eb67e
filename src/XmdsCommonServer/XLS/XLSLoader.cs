/*
 * Turns one spreadsheet sheet into a list of objects by reflection. A header row names public
 * fields of T, and each data row below it becomes a new T whose mapped cells are converted to the
 * field types. Table loaders subclass it to reach the shared logger and call LoadSheet<T>, then
 * index the returned list themselves. Header and data failures are rethrown with the sheet name
 * and position, so a bad cell can be found.
 */
using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using CommonLang;
using CommonLang.IO;
using CommonLang.Log;
using System.Reflection;

namespace XmdsCommonServer.XLS
{
    public class XLSLoader
    {
        /// <summary>
        /// Pairs a reflected field with the header text that named it; the text is kept only for
        /// error messages.
        /// </summary>
        public class WSHFieldInfo
        {
            public WSHFieldInfo(FieldInfo fieldInfo, string fieldName)
            {
                mFieldInfo = fieldInfo;
                mFieldName = fieldName;
            }
            public FieldInfo mFieldInfo;
            public string mFieldName;
        }

        public static readonly Logger log = LoggerFactory.GetLogger("XmdsXLSLoader");

        public XLSLoader() { }

        /// <summary>
        /// row_head_index and row_data_index are zero-based. With the defaults, row 1 holds field
        /// names, row 2 is skipped and data starts at row 3. Reading stops at the first missing row
        /// or the first row whose first cell is empty, while rows with no cells at all are skipped
        /// with a warning.
        /// </summary>
        public static List<T> LoadSheet<T>(ISheet sheet,int row_head_index = 1, int row_data_index = 3) where T : new()
        {
            HashMap<int, WSHFieldInfo> fieldInfos = new HashMap<int, WSHFieldInfo>();
            IRow row = null;
            ICell cell = null;
            int cellIndex = 0;
            try
            {
                Type type = typeof(T);
                row = sheet.GetRow(row_head_index);
                // A null cell at any index is skipped, which covers both gaps in the header and
                // the end of the row.
                for (cellIndex = row.FirstCellNum; cellIndex <= row.LastCellNum; cellIndex++)
                {
                    cell = row.GetCell(cellIndex);
                    if (cell != null)
                    {
                        // Forcing string type lets a header typed as a number still be read as
                        // text. A header that matches no field leaves its column unmapped, and
                        // that column is ignored in every data row.
                        cell.SetCellType(CellType.String);
                        if (cell.StringCellValue != null)
                        {
                            FieldInfo fi = type.GetField(cell.StringCellValue);
                            if (fi != null)
                            {
                                fieldInfos.Add(cellIndex, new WSHFieldInfo(fi, cell.ToString()));
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                throw new Exception(string.Format("LoadSheetError,sheetname = {0} row_headIndex = {1} cellNum = {2},error = {3}", sheet.SheetName, row_head_index, cellIndex,er.ToString()));
            }

            int rowIndex = 0;
            T item = new T();
            string currentValue = "";
            string currentFiled = "";
            try
            {
                // The capacity is only a size hint; LastRowNum serves as an upper bound on the row
                // count.
                List<T> list = new List<T>(sheet.LastRowNum);
                for (rowIndex = row_data_index; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    row = sheet.GetRow(rowIndex);
                    if (row == null)
                    {
                        break;
                    }
                    ICell cell0;
                    if (row.Cells.Count <= 0)
                    {
                        log.Warn("表识别到空行：" + sheet.SheetName + ", " + rowIndex.ToString());
                        continue;
                    }
                    else
                    {
                        // Setting the first cell to string type here also means the first column
                        // is later converted through the string branch, never the numeric one.
                        cell0 = row.GetCell(row.FirstCellNum);
                        cell0.SetCellType(CellType.String);
                        if (string.IsNullOrEmpty(cell0.StringCellValue))
                        {
                            break;
                        }
                    }
                    // A fresh T is made for each row, so fields with no mapped column keep
                    // whatever the T constructor gives them.
                    item = new T();
                    for (cellIndex = row.FirstCellNum; cellIndex <= row.LastCellNum; cellIndex++)
                    {
                        WSHFieldInfo info = fieldInfos.Get(cellIndex);
                        cell = row.GetCell(cellIndex);
                        if (cell != null && info != null)
                        {
                            currentValue = cell.ToString();
                            currentFiled = info.mFieldName;
                            object value;
                            switch (cell.CellType)
                            {
                                case CellType.Numeric:
                                case CellType.Formula:
                                    value = cell.NumericCellValue;
                                    // A numeric cell for an enum field is parsed from its number
                                    // text: 2.0 prints as "2", and Enum.Parse gives the member
                                    // whose value is 2.
                                    if (typeof(Enum).IsAssignableFrom(info.mFieldInfo.FieldType))
                                    {
                                        value = Enum.Parse(info.mFieldInfo.FieldType, value.ToString());
                                    }
                                    else
                                    {
                                        // Other numeric cells go through Convert.ChangeType; for
                                        // example, 3.0 into an int field gives 3.
                                        value = Convert.ChangeType(value, info.mFieldInfo.FieldType);
                                    }
                                    info.mFieldInfo.SetValue(item, value);
                                    break;
                                default:
                                    // Text, boolean, blank and forced-string cells are handed to
                                    // Parser.StringToObject with the target field type.
                                    value = Parser.StringToObject(cell.StringCellValue, info.mFieldInfo.FieldType);
                                    info.mFieldInfo.SetValue(item, value);
                                    break;
                            }
                        }
                    }
                    list.Add(item);
                }
                return list;
            }
            catch (Exception er)
            {
                // Row and column are shown one-based, as a spreadsheet editor displays them.
                // currentFiled and currentValue hold the last cell touched, which is the failing
                // one when a conversion throws.
                throw new Exception(string.Format("LoadSheetError: 表名 = {0} 行 = {1} ，列= {2}, 列名={3}, 列内容={4} ,error = {5}", sheet.SheetName, rowIndex + 1, cellIndex + 1, currentFiled, currentValue, er.ToString()));
            }
        }
    }
}
