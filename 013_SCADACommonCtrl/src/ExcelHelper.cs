using NPOI.SS.UserModel;
using SCADA.CommonLib.Helper;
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
            var dt = new DataTable(sheet.SheetName);
            var header = sheet.GetRow(sheet.FirstRowNum);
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
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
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
    }
}
