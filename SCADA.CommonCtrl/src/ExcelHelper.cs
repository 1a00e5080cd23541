using NPOI.SS.UserModel;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace SCADA.CommonCtrl
{
    /// <summary>
    /// Excel 导入: 第一行为表头(列名), 其后每行一条记录
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// 取工作表; sheetName 为空或不存在时取第一个
        /// </summary>
        public static ISheet GetSheet(string fileName, string sheetName = null)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var workbook = WorkbookFactory.Create(fs);
                return (string.IsNullOrEmpty(sheetName) ? null : workbook.GetSheet(sheetName)) ?? workbook.GetSheetAt(0);
            }
        }

        public static DataTable GetImportDataTable(ISheet sheet)
        {
            return GetImportDataTable(sheet, 1, 1);
        }

        /// <summary>
        /// titleRowNumber: 表头所在行(从 1 起, 按工作表的第一行数); dataRowOffset: 第一条数据在表头之后第几行(1 为紧接表头)
        /// </summary>
        public static DataTable GetImportDataTable(ISheet sheet, int titleRowNumber, int dataRowOffset)
        {
            var dt = new DataTable(sheet.SheetName);
            int titleRow = sheet.FirstRowNum + Math.Max(1, titleRowNumber) - 1;
            var header = sheet.GetRow(titleRow);
            if (header == null)
            {
                return dt;
            }
            var columns = new List<int>();
            for (int c = header.FirstCellNum; c < header.LastCellNum; c++)
            {
                var name = header.GetCell(c)?.ToString()?.Trim();
                if (string.IsNullOrEmpty(name) || dt.Columns.Contains(name)) continue;
                dt.Columns.Add(name);
                columns.Add(c);
            }
            for (int r = titleRow + Math.Max(1, dataRowOffset); r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null) continue;
                var dr = dt.NewRow();
                bool empty = true;
                for (int i = 0; i < columns.Count; i++)
                {
                    var cell = row.GetCell(columns[i]);
                    var value = cell == null ? null : cell.CellType == CellType.Formula ? cell.ToString() : new DataFormatter().FormatCellValue(cell);
                    if (!string.IsNullOrEmpty(value)) { dr[i] = value; empty = false; }
                }
                if (!empty) dt.Rows.Add(dr);
            }
            return dt;
        }

        public static DataTable GetImportDataTable(string fileName, string sheetName = null)
        {
            return GetImportDataTable(GetSheet(fileName, sheetName));
        }

        public static List<T> GetImportData<T>(ISheet sheet)
        {
            return GetImportDataTable(sheet).DtToList<T>();
        }

        public static List<T> GetImportData<T>(string fileName, string sheetName = null)
        {
            return GetImportDataTable(fileName, sheetName).DtToList<T>();
        }

        public static List<T> GetImportData<T>(string fileName, string sheetName, int titleRowNumber, int dataRowOffset = 1)
        {
            return GetImportDataTable(GetSheet(fileName, sheetName), titleRowNumber, dataRowOffset).DtToList<T>();
        }
    }
}
