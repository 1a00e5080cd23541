using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using System.Data;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.CommonCtrl
{
    /// <summary>
    /// The grid filter the table-manage screen and the log pane use: clicking a table shows only its columns
    /// (exact match), the group node and the log filter box match text anywhere in a row.
    /// </summary>
    public class SmartGridFilterTests
    {
        private static DataTable TableManageRows()
        {
            var table = new DataTable("Sys_TableManage");
            table.Columns.Add("ID", typeof(long));
            table.Columns.Add("TableName_Str", typeof(string));
            table.Columns.Add("ColumnName_Str", typeof(string));
            table.Columns.Add("Remark_Str", typeof(string));
            table.Rows.Add(1L, "Sys_Menu_Info", "MenuName_Str", "50% done");
            table.Rows.Add(2L, "Sys_Menu_Info", "ActionName_Str", "O'Neil");
            table.Rows.Add(3L, "Sys_Menu_Info_Ex", "Extra_Str", "500");
            table.Rows.Add(4L, "App_Classes", "ClassName_Str", "[a]");
            return table;
        }

        private static long[] Ids(DataTable table, string rowFilter)
        {
            var view = new DataView(table) { RowFilter = rowFilter };
            return view.Cast<DataRowView>().Select(r => (long)r["ID"]).ToArray();
        }

        [Fact]
        public void ExactFilterKeepsOnlyTheClickedTableAndContainsFilterMatchesAnywhere()
        {
            var table = TableManageRows();
            Assert.Equal(new[] { 1L, 2L }, Ids(table, SmartGridFilter.BuildRowFilter(table, "Sys_Menu_Info", QueryOperator.Equal)));
            Assert.Equal(new[] { 1L, 2L, 3L }, Ids(table, SmartGridFilter.BuildRowFilter(table, "menu_info", QueryOperator.Like)));
            // a number column is compared as text too
            Assert.Equal(new[] { 4L }, Ids(table, SmartGridFilter.BuildRowFilter(table, "4", QueryOperator.Equal)));
            Assert.Equal(new[] { 1L, 2L, 3L, 4L }, Ids(table, SmartGridFilter.BuildRowFilter(table, "", QueryOperator.Like)));
        }

        [Fact]
        public void WildcardsAndQuotesInTheFilterTextMatchLiterally()
        {
            var table = TableManageRows();
            Assert.Equal(new[] { 1L }, Ids(table, SmartGridFilter.BuildRowFilter(table, "50%", QueryOperator.Like)));
            Assert.Equal(new[] { 2L }, Ids(table, SmartGridFilter.BuildRowFilter(table, "o'neil", QueryOperator.Like)));
            Assert.Equal(new[] { 4L }, Ids(table, SmartGridFilter.BuildRowFilter(table, "[a]", QueryOperator.Like)));
            Assert.Empty(Ids(table, SmartGridFilter.BuildRowFilter(table, "*", QueryOperator.Like)));
        }

        [Fact]
        public void CallersRowFilterStaysInForceUnderTheFilterText()
        {
            var table = TableManageRows();
            string combined = SmartGridFilter.Combine("ID > 1", SmartGridFilter.BuildRowFilter(table, "Sys_Menu", QueryOperator.Like));
            Assert.Equal(new[] { 2L, 3L }, Ids(table, combined));
            Assert.Equal("ID > 1", SmartGridFilter.Combine("ID > 1", ""));
        }

        private class LogRow
        {
            public string Level { get; set; }
            public string Message { get; set; }
        }

        [Fact]
        public void ObjectRowsMatchOnAnyPropertyIgnoringCase()
        {
            var info = new LogRow { Level = "INFO", Message = "service started" };
            Assert.True(SmartGridFilter.Match(info, "Info", QueryOperator.Like));
            Assert.True(SmartGridFilter.Match(info, "STARTED", QueryOperator.Default));
            Assert.False(SmartGridFilter.Match(info, "Error", QueryOperator.Like));
            Assert.False(SmartGridFilter.Match(info, "servic", QueryOperator.Equal));
            Assert.True(SmartGridFilter.Match(info, "", QueryOperator.Equal));
        }
    }
}
