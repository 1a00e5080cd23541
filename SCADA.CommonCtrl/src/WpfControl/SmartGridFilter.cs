using SCADA.CommonLib;
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// SmartGrid 的过滤规则: 一行中任意一列的文本满足 FilterString 即保留.
    /// Equal 为整列文本相等, 其他(Default/Like)为包含, 不区分大小写; 空的 FilterString 不过滤.
    /// DataTable 生成 DataView.RowFilter 表达式, 其他对象逐个属性比较.
    /// </summary>
    public static class SmartGridFilter
    {
        public static string BuildRowFilter(DataTable table, string filter, QueryOperator filterModel)
        {
            if (table == null || string.IsNullOrEmpty(filter))
            {
                return "";
            }
            string text = filter.Replace("'", "''");
            if (filterModel == QueryOperator.Equal)
            {
                return string.Join(" OR ", table.Columns.Cast<DataColumn>()
                    .Select(c => $"CONVERT([{c.ColumnName.Replace("]", "\\]")}], 'System.String') = '{text}'"));
            }
            // LIKE 的通配符 * % [ ] 要放在 [] 中才按字面匹配
            string like = string.Concat(text.Select(ch => ch == '*' || ch == '%' || ch == '[' || ch == ']' ? "[" + ch + "]" : ch.ToString()));
            return string.Join(" OR ", table.Columns.Cast<DataColumn>()
                .Select(c => $"CONVERT([{c.ColumnName.Replace("]", "\\]")}], 'System.String') LIKE '%{like}%'"));
        }

        /// <summary>
        /// 两个 RowFilter 同时成立
        /// </summary>
        public static string Combine(string first, string second)
        {
            if (string.IsNullOrEmpty(first)) return second ?? "";
            if (string.IsNullOrEmpty(second)) return first;
            return $"({first}) AND ({second})";
        }

        public static bool Match(object item, string filter, QueryOperator filterModel)
        {
            if (string.IsNullOrEmpty(filter) || item == null)
            {
                return true;
            }
            var values = item is string ? new object[] { item } : item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
                .Select(p => { try { return p.GetValue(item); } catch (Exception) { return null; } });
            foreach (var value in values)
            {
                string text = Convert.ToString(value);
                if (text == null) continue;
                if (filterModel == QueryOperator.Equal ? string.Equals(text, filter, StringComparison.OrdinalIgnoreCase)
                    : text.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
