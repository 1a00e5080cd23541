using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 数据表格: DataSource(DataTable) 或 ItemsSource 显示数据; 设置 SourceTable 后,
    /// 单元格修改与删除行按 "ID" 列写回数据库; FilterString/FilterModel 过滤行;
    /// 列头取自 DataTableColumnLables、表格管理(ControlTable)或 AutoViewProperty 特性.
    /// </summary>
    public class SmartGrid : DataGrid
    {
        static SmartGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SmartGrid), new FrameworkPropertyMetadata(typeof(SmartGrid)));
        }

        public SmartGrid()
        {
            AllowDrop = true;
        }

        /// <summary>
        /// 表格管理(Sys_TableManage)的数据, 提供各表各列的显示名与格式
        /// </summary>
        public static DataTable ControlTable { get; set; }

        /// <summary>
        /// 编辑与删除写回的表
        /// </summary>
        public ITable SourceTable { get; set; }

        /// <summary>
        /// 导入导出时的工作表名
        /// </summary>
        public string ExportSheetName { get; set; }

        /// <summary>
        /// 列名(或属性名)到表头的映射; 不为空时只显示映射中的列
        /// </summary>
        public Dictionary<string, SmartGridHeaderMapping> DataTableColumnLables { get; set; } = new Dictionary<string, SmartGridHeaderMapping>();

        public event EventHandler<DataGridCurrentItemChanged> CurrentItemChanged;
        public event EventHandler<DataGridRowDeletedEventArgsEx> BeginRowDelete;
        public event EventHandler<DataGridRowDeletedEventArgsEx> RowDeleted;
        public event EventHandler<DataGridCellEditEndingEventArgsEx> CellValueChange;
        public event EventHandler<FileDragEventArgs> FileDragDrop;

        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(DataTable), typeof(SmartGrid), new PropertyMetadata(null, OnDataSourceChanged));

        public DataTable DataSource
        {
            get => (DataTable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public static readonly DependencyProperty FilterStringProperty =
            DependencyProperty.Register("FilterString", typeof(string), typeof(SmartGrid), new PropertyMetadata("", OnFilterChanged));

        public string FilterString
        {
            get => (string)GetValue(FilterStringProperty);
            set => SetValue(FilterStringProperty, value);
        }

        public static readonly DependencyProperty FilterModelProperty =
            DependencyProperty.Register("FilterModel", typeof(QueryOperator), typeof(SmartGrid), new PropertyMetadata(QueryOperator.Like, OnFilterChanged));

        public QueryOperator FilterModel
        {
            get => (QueryOperator)GetValue(FilterModelProperty);
            set => SetValue(FilterModelProperty, value);
        }

        /// <summary>
        /// 显示表格上方的过滤栏
        /// </summary>
        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register("ShowHeader", typeof(bool), typeof(SmartGrid), new PropertyMetadata(false));

        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        /// <summary>
        /// 显示表格下方的行数
        /// </summary>
        public static readonly DependencyProperty ShowFooterProperty =
            DependencyProperty.Register("ShowFooter", typeof(bool), typeof(SmartGrid), new PropertyMetadata(false));

        public bool ShowFooter
        {
            get => (bool)GetValue(ShowFooterProperty);
            set => SetValue(ShowFooterProperty, value);
        }

        /// <summary>
        /// 表头区(过滤栏右侧)的附加控件, 如按钮组
        /// </summary>
        public static readonly DependencyProperty HeaderExControlProperty =
            DependencyProperty.Register("HeaderExControl", typeof(object), typeof(SmartGrid), new PropertyMetadata(null));

        public object HeaderExControl
        {
            get => GetValue(HeaderExControlProperty);
            set => SetValue(HeaderExControlProperty, value);
        }

        /// <summary>
        /// 表格右侧的子内容(如当前行的明细表)
        /// </summary>
        public static readonly DependencyProperty ChildContentProperty =
            DependencyProperty.Register("ChildContent", typeof(object), typeof(SmartGrid), new PropertyMetadata(null));

        public object ChildContent
        {
            get => GetValue(ChildContentProperty);
            set => SetValue(ChildContentProperty, value);
        }

        /// <summary>
        /// 选中多行时, 一个单元格的修改同时写入其它选中行的同一列
        /// </summary>
        public bool CanMulEdit { get; set; } = true;

        /// <summary>
        /// 行头显示行号
        /// </summary>
        public static readonly DependencyProperty ShowRowTipsProperty =
            DependencyProperty.Register("ShowRowTips", typeof(bool), typeof(SmartGrid), new PropertyMetadata(true, (d, e) => ((SmartGrid)d).UpdateRowHeaders()));

        public bool ShowRowTips
        {
            get => (bool)GetValue(ShowRowTipsProperty);
            set => SetValue(ShowRowTipsProperty, value);
        }

        /// <summary>
        /// 表头区显示 "列设置" 按钮(勾选显示哪些列)
        /// </summary>
        public static readonly DependencyProperty ShowPageConfigProperty =
            DependencyProperty.Register("ShowPageConfig", typeof(bool), typeof(SmartGrid), new PropertyMetadata(true));

        public bool ShowPageConfig
        {
            get => (bool)GetValue(ShowPageConfigProperty);
            set => SetValue(ShowPageConfigProperty, value);
        }

        /// <summary>
        /// 设置 SourceTable 时, 单元格修改立即写回数据库
        /// </summary>
        public bool IsAutoUpdate { get; set; } = true;

        /// <summary>
        /// 正在编辑单元格
        /// </summary>
        public bool IsEditing { get; private set; }

        /// <summary>
        /// 拖入文件时以文件名调用
        /// </summary>
        public Action<string> FileDragDropHander { get; set; }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (SmartGrid)d;
            var table = e.NewValue as DataTable;
            grid.appliedRowFilter = null;
            grid.ItemsSource = table?.DefaultView;
            grid.ApplyFilter();
        }

        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SmartGrid)d).ApplyFilter();
        }

        /// <summary>调用者自己设置的 RowFilter, 与过滤串同时成立</summary>
        private string baseRowFilter;
        /// <summary>本控件最后写入的 RowFilter</summary>
        private string appliedRowFilter;

        private void ApplyFilter()
        {
            if (ItemsSource is DataView view)
            {
                if (view.RowFilter != appliedRowFilter)
                {
                    baseRowFilter = view.RowFilter;
                }
                appliedRowFilter = SmartGridFilter.Combine(baseRowFilter, SmartGridFilter.BuildRowFilter(view.Table, FilterString, FilterModel));
                view.RowFilter = appliedRowFilter;
            }
            else if (ItemsSource != null && Items.CanFilter)
            {
                string filter = FilterString;
                var model = FilterModel;
                Items.Filter = string.IsNullOrEmpty(filter) ? null : new Predicate<object>(o => SmartGridFilter.Match(o, filter, model));
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (!(newValue is DataView))
            {
                ApplyFilter();
            }
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            string name = e.PropertyName;
            if (DataTableColumnLables != null && DataTableColumnLables.Count > 0)
            {
                if (DataTableColumnLables.TryGetValue(name, out var mapping))
                {
                    e.Column.Header = mapping.Header;
                    e.Column.IsReadOnly = mapping.IsReadOnly;
                    if (mapping.CellStyle != null)
                    {
                        e.Column.CellStyle = mapping.CellStyle;
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else if (e.PropertyDescriptor is PropertyDescriptor pd && pd.ComponentType != typeof(DataRowView))
            {
                // 对象列表: 有 AutoViewProperty 特性的类只显示带特性的属性
                var attr = pd.Attributes.OfType<AutoViewPropertyAttribute>().FirstOrDefault();
                if (attr != null)
                {
                    e.Column.Header = attr.DisplayName ?? name;
                    e.Column.IsReadOnly = e.Column.IsReadOnly || attr.IsReadOnly;
                    SetStringFormat(e.Column, attr.StringFormat);
                }
                else if (pd.ComponentType.GetProperties().Any(p => p.GetCustomAttribute<AutoViewPropertyAttribute>() != null))
                {
                    e.Cancel = true;
                }
            }
            else if (ControlTable != null && SourceTable != null && ControlTable.Columns.Contains("TableName_Str") && ControlTable.Columns.Contains("ColumnName_Str"))
            {
                var row = ControlTable.Rows.Cast<DataRow>().FirstOrDefault(r => $"{r["TableName_Str"]}" == SourceTable.TableName && $"{r["ColumnName_Str"]}" == name);
                if (row != null)
                {
                    string header = ControlTable.Columns.Contains("NormalDisplayName_Str") ? $"{row["NormalDisplayName_Str"]}" : "";
                    if (string.IsNullOrEmpty(header) && ControlTable.Columns.Contains("ColumnComment_Str"))
                    {
                        header = $"{row["ColumnComment_Str"]}";
                    }
                    if (!string.IsNullOrEmpty(header))
                    {
                        e.Column.Header = header;
                    }
                    if (ControlTable.Columns.Contains("DisplayFormat_Str"))
                    {
                        SetStringFormat(e.Column, $"{row["DisplayFormat_Str"]}");
                    }
                }
            }
            base.OnAutoGeneratingColumn(e);
        }

        private static void SetStringFormat(DataGridColumn column, string format)
        {
            if (!string.IsNullOrEmpty(format) && column is DataGridBoundColumn bound && bound.Binding is Binding binding)
            {
                bound.Binding = new Binding(binding.Path.Path) { Mode = binding.Mode, StringFormat = format };
            }
        }

        private object lastCurrentItem;

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            RaiseCurrentItemChanged();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            RaiseCurrentItemChanged();
        }

        private void RaiseCurrentItemChanged()
        {
            var item = GetCurrentItem();
            if (!ReferenceEquals(item, lastCurrentItem))
            {
                lastCurrentItem = item;
                // 只在换到某一行时通知, 清空选择(如换数据源)不通知
                if (item != null)
                {
                    CurrentItemChanged?.Invoke(this, new DataGridCurrentItemChanged(item));
                }
            }
        }

        /// <summary>
        /// 当前行(选中行优先), 新行占位符不算
        /// </summary>
        public object GetCurrentItem()
        {
            var item = SelectedItem ?? CurrentItem;
            return item == CollectionView.NewItemPlaceholder ? null : item;
        }

        /// <summary>
        /// 当前行某列(DataRowView)或某属性的值, 没有时为 null
        /// </summary>
        public object GetCurrentRowFiledValue(string filedName)
        {
            var item = GetCurrentItem();
            if (item is DataRowView drv)
            {
                return drv.Row.Table.Columns.Contains(filedName) ? drv.Row[filedName] : null;
            }
            return item?.GetType().GetProperty(filedName)?.GetValue(item);
        }

        public void ScrollToEnd()
        {
            if (Items.Count > 0)
            {
                ScrollIntoView(Items[Items.Count - 1]);
            }
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            string path = null;
            object value = null;
            if (e.EditAction == DataGridEditAction.Commit)
            {
                path = GetBindingPath(e.Column);
                value = GetEditingValue(e.EditingElement);
                if (path != null && SourceTable != null && IsAutoUpdate && e.Row.Item is DataRowView drv
                    && drv.Row.Table.Columns.Contains("ID") && drv.Row.Table.Columns.Contains(path) && drv.Row.RowState != DataRowState.Detached)
                {
                    var column = drv.Row.Table.Columns[path];
                    object dbValue = value;
                    string error;
                    try
                    {
                        if (dbValue == null || (dbValue is string s && s.Length == 0 && column.DataType != typeof(string)))
                        {
                            dbValue = DBNull.Value;
                        }
                        else if (column.DataType != dbValue.GetType())
                        {
                            dbValue = Convert.ChangeType(dbValue, column.DataType);
                        }
                        var res = SourceTable.Update("ID", drv.Row["ID"], path, dbValue);
                        error = res.IsSucceed ? null : $"{res.ErrorMessage}";
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                    if (error != null)
                    {
                        MessageBox.Show(error, "修改失败", MessageBoxButton.OK, MessageBoxImage.Error);
                        e.Cancel = true;
                        return;
                    }
                }
            }
            base.OnCellEditEnding(e);
            if (!e.Cancel)
            {
                IsEditing = false;
            }
            if (!e.Cancel && path != null)
            {
                if (CanMulEdit && SelectedItems.Count > 1 && !(e.Row.Item is DataRowView))
                {
                    foreach (var item in SelectedItems.Cast<object>().Where(t => t != e.Row.Item && t != CollectionView.NewItemPlaceholder).ToList())
                    {
                        SetPathValue(item, path, value);
                    }
                }
                CellValueChange?.Invoke(this, new DataGridCellEditEndingEventArgsEx(e.Row, path, value));
            }
        }

        /// <summary>
        /// 按属性路径(如 "A.B")写值, 类型不同时转换; 写不进的项跳过
        /// </summary>
        private static void SetPathValue(object item, string path, object value)
        {
            var names = path.Split('.');
            for (int i = 0; i < names.Length - 1 && item != null; i++)
            {
                item = item.GetType().GetProperty(names[i])?.GetValue(item);
            }
            var prop = item?.GetType().GetProperty(names[names.Length - 1]);
            if (prop == null || !prop.CanWrite)
            {
                return;
            }
            try
            {
                var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                object v = value;
                if (v is string s && s.Length == 0 && type != typeof(string))
                {
                    v = null;
                }
                else if (v != null && !type.IsInstanceOfType(v))
                {
                    v = type.IsEnum ? (v is string es ? Enum.Parse(type, es) : Enum.ToObject(type, v)) : Convert.ChangeType(v, type);
                }
                prop.SetValue(item, v);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            if (!e.Cancel)
            {
                IsEditing = true;
            }
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            base.OnRowEditEnding(e);
            if (!e.Cancel)
            {
                IsEditing = false;
            }
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);
            e.Row.Header = ShowRowTips ? (object)(e.Row.GetIndex() + 1) : null;
        }

        private void UpdateRowHeaders()
        {
            foreach (var item in Items)
            {
                if (ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                {
                    row.Header = ShowRowTips ? (object)(row.GetIndex() + 1) : null;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_PageConfig") is Button button)
            {
                button.Click += (s, e) => ShowColumnMenu(button);
            }
        }

        /// <summary>
        /// 列设置: 勾选的列显示
        /// </summary>
        private void ShowColumnMenu(Button button)
        {
            var menu = new ContextMenu { PlacementTarget = button };
            foreach (var column in Columns)
            {
                var item = new MenuItem { Header = column.Header, IsCheckable = true, IsChecked = column.Visibility == Visibility.Visible, StaysOpenOnClick = true };
                item.Click += (s, e) => column.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        /// <summary>
        /// 滚动到第 index 行
        /// </summary>
        public void ScrollTo(int index)
        {
            if (index >= 0 && index < Items.Count)
            {
                ScrollIntoView(Items[index]);
            }
        }

        /// <summary>
        /// 选中行在数据源(列表)中上移一行, 仍保持选中
        /// </summary>
        public virtual void MoveUp()
        {
            Move(-1);
        }

        /// <summary>
        /// 选中行在数据源(列表)中下移一行, 仍保持选中
        /// </summary>
        public virtual void MoveDown()
        {
            Move(1);
        }

        private void Move(int step)
        {
            if (!(ItemsSource is IList list) || list.IsReadOnly || list.IsFixedSize)
            {
                return;
            }
            var selected = SelectedItems.Cast<object>().Where(t => t != CollectionView.NewItemPlaceholder).ToList();
            var current = GetCurrentItem();
            if (selected.Count == 0 && current != null)
            {
                selected.Add(current);
            }
            var indexes = selected.Select(t => list.IndexOf(t)).Where(i => i >= 0).OrderBy(i => i).ToList();
            if (indexes.Count == 0 || indexes[0] + step < 0 || indexes[indexes.Count - 1] + step >= list.Count)
            {
                return;
            }
            if (step > 0)
            {
                indexes.Reverse();
            }
            // ObservableCollection 用 Move, 行容器不重建; 其它列表先移除再插入
            var move = list.GetType().GetMethod("Move", new[] { typeof(int), typeof(int) });
            foreach (var index in indexes)
            {
                if (move != null)
                {
                    move.Invoke(list, new object[] { index, index + step });
                }
                else
                {
                    var item = list[index];
                    list.RemoveAt(index);
                    list.Insert(index + step, item);
                }
            }
            if (!(ItemsSource is INotifyCollectionChanged))
            {
                Items.Refresh();
            }
            SelectedItems.Clear();
            foreach (var item in selected)
            {
                SelectedItems.Add(item);
            }
            ScrollIntoView(selected[0]);
            UpdateRowHeaders();
        }

        private static string GetBindingPath(DataGridColumn column)
        {
            switch (column)
            {
                case DataGridComboBoxColumn combo:
                    return ((combo.SelectedValueBinding ?? combo.SelectedItemBinding ?? combo.TextBinding) as Binding)?.Path?.Path;
                case DataGridBoundColumn bound:
                    return (bound.Binding as Binding)?.Path?.Path;
                default:
                    return column.SortMemberPath;
            }
        }

        private static object GetEditingValue(FrameworkElement element)
        {
            switch (element)
            {
                case CheckBox check: return check.IsChecked;
                case ComboBox combo: return combo.SelectedValue ?? combo.SelectedItem;
                case TextBox text: return text.Text;
                case DatePicker date: return date.SelectedDate;
                case Panel panel: return GetEditingValue(panel.Children.OfType<TextBox>().FirstOrDefault());
                case ContentPresenter presenter when VisualTreeHelperFirst(presenter) is FrameworkElement inner: return GetEditingValue(inner);
                default: return null;
            }
        }

        private static DependencyObject VisualTreeHelperFirst(DependencyObject parent)
        {
            return System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent) > 0 ? System.Windows.Media.VisualTreeHelper.GetChild(parent, 0) : null;
        }

        protected override void OnExecutedDelete(ExecutedRoutedEventArgs e)
        {
            var items = SelectedItems.Cast<object>().Where(t => t != CollectionView.NewItemPlaceholder).ToList();
            var args = new DataGridRowDeletedEventArgsEx(items);
            BeginRowDelete?.Invoke(this, args);
            if (args.Cancel)
            {
                e.Handled = true;
                return;
            }
            if (SourceTable != null)
            {
                foreach (var drv in items.OfType<DataRowView>().Where(t => t.Row.Table.Columns.Contains("ID") && t.Row.RowState != DataRowState.Added))
                {
                    SourceTable.Delete("ID", drv.Row["ID"]);
                }
            }
            base.OnExecutedDelete(e);
            RowDeleted?.Invoke(this, args);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                foreach (var file in files)
                {
                    FileDragDrop?.Invoke(this, new FileDragEventArgs { FileName = file });
                    FileDragDropHander?.Invoke(file);
                }
                e.Handled = true;
            }
        }
    }
}
