using System;
using SCADA.CommonLib;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// SmartGrid 当前行改变
    /// </summary>
    public class DataGridCurrentItemChanged : EventArgs
    {
        public DataGridCurrentItemChanged(object currentItem)
        {
            CurrentItem = currentItem;
        }

        public object CurrentItem { get; }
    }

    /// <summary>
    /// SmartGrid 删除行(BeginRowDelete 可以 Cancel, RowDeleted 在删除之后)
    /// </summary>
    public class DataGridRowDeletedEventArgsEx : EventArgs
    {
        public DataGridRowDeletedEventArgsEx(List<object> deletedItems)
        {
            DeletedItems = deletedItems;
        }

        public List<object> DeletedItems { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// SmartGrid 单元格值提交之后: Row 所在行, BindingPath 列的绑定路径, Value 新值
    /// </summary>
    public class DataGridCellEditEndingEventArgsEx : EventArgs
    {
        public DataGridCellEditEndingEventArgsEx(DataGridRow row, string bindingPath, object value)
        {
            Row = row;
            BindingPath = bindingPath;
            Value = value;
        }

        public DataGridRow Row { get; }

        public string BindingPath { get; }

        public object Value { get; }
    }

    /// <summary>
    /// 列名到表头的映射: Header 显示名, IsReadOnly 列只读
    /// </summary>
    public class SmartGridHeaderMapping
    {
        public SmartGridHeaderMapping(string header, bool isReadOnly = true)
        {
            Header = header;
            IsReadOnly = isReadOnly;
        }

        public string Header { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// 列对应的实体属性名(CreateMapping 填写)
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// 列的单元格样式, 为空时用表格默认样式
        /// </summary>
        public Style CellStyle { get; set; }

        /// <summary>
        /// 按实体的 Column 特性(列名, 无特性时不映射)与 AutoViewProperty 特性(表头, 无时用属性名)建立映射
        /// </summary>
        public static Dictionary<string, SmartGridHeaderMapping> CreateMapping<T>()
        {
            var mapping = new Dictionary<string, SmartGridHeaderMapping>();
            foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var column = p.GetCustomAttribute<ColumnAttribute>();
                if (column == null)
                {
                    continue;
                }
                var header = p.GetCustomAttribute<AutoViewPropertyAttribute>()?.DisplayName;
                mapping[string.IsNullOrEmpty(column.Name) ? p.Name : column.Name] = new SmartGridHeaderMapping(string.IsNullOrEmpty(header) ? p.Name : header) { PropertyName = p.Name };
            }
            return mapping;
        }
    }
}
