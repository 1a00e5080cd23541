using Microsoft.Win32;
using SCADA.CommonLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 属性编辑器: 按对象属性上的 AutoViewProperty 特性(或一组 AutoViewProperty 项)生成标题和编辑控件,
    /// 编辑控件双向绑定到属性, 修改直接写回对象.
    /// </summary>
    public class AutoView : UserControl
    {
        /// <summary>
        /// 一个编辑项: Source 对象上的 Path 属性
        /// </summary>
        private class Item
        {
            public object Source;
            public string Path;
            public Type Type;
            public bool CanWrite;
            public AutoViewPropertyAttribute Attr;
            public IEnumerable Options;
            public string DisplayMemberPath;
            public string SelectedValuePath;
            public string Icon;
        }

        private readonly List<Item> items = new List<Item>();
        private readonly int columns;
        private readonly Orientation itemOrientation = Orientation.Horizontal;
        /// <summary>项的排列方向: Horizontal 逐行填满各列, Vertical 逐列自上而下</summary>
        private readonly Orientation flowOrientation = Orientation.Horizontal;
        private readonly object source;

        public AutoView(object source) : this(source, null, 0)
        {
        }

        public AutoView(object source, IEnumerable<string> propertyNames) : this(source, propertyNames?.ToArray(), 0)
        {
        }

        public AutoView(object source, params string[] propertyNames) : this(source, propertyNames, 0)
        {
        }

        public AutoView(object source, int columns) : this(source, null, columns)
        {
        }

        /// <summary>
        /// orientation 为项的排列方向, innerOrientation 为每项标题与编辑控件的排列方向
        /// </summary>
        public AutoView(object source, int columns, Orientation orientation, Orientation innerOrientation) : this(source, (string[])null, columns, orientation, innerOrientation)
        {
        }

        public AutoView(object source, List<string> propertyNames, int columns, Orientation orientation, Orientation innerOrientation) : this(source, propertyNames?.ToArray(), columns, orientation, innerOrientation)
        {
        }

        private AutoView(object source, string[] propertyNames, int columns, Orientation orientation, Orientation innerOrientation) : this(source, propertyNames, columns)
        {
            flowOrientation = orientation;
            itemOrientation = innerOrientation;
        }

        /// <summary>
        /// propertyNames 不为空时只显示这些属性, 按给定的顺序; 否则显示所有带 AutoViewProperty 特性的属性
        /// </summary>
        public AutoView(object source, string[] propertyNames, int columns)
        {
            this.source = source;
            var modelAttr = source?.GetType().GetCustomAttribute<AutoViewModelAttribute>();
            this.columns = columns > 0 ? columns : Math.Max(1, modelAttr?.ColumnCount ?? 1);
            Title = modelAttr?.Title;
            if (source != null)
            {
                var props = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0).ToList();
                IEnumerable<PropertyInfo> shown;
                if (propertyNames != null && propertyNames.Length > 0)
                {
                    shown = propertyNames.Select(n => props.FirstOrDefault(p => p.Name == n)).Where(p => p != null);
                }
                else
                {
                    shown = props.Where(p => p.GetCustomAttribute<AutoViewPropertyAttribute>() is AutoViewPropertyAttribute a
                            && a.Visibility == CommonLib.Enums.Visibility.Visible && a.PropertyKind.HasFlag(CommonLib.Enums.AutoViewPropertyKind.Form))
                        .OrderBy(p => p.GetCustomAttribute<AutoViewPropertyAttribute>().DisplayIndex).ThenBy(p => p.MetadataToken);
                }
                foreach (var p in shown)
                {
                    var attr = p.GetCustomAttribute<AutoViewPropertyAttribute>() ?? new AutoViewPropertyAttribute(p.Name);
                    items.Add(new Item
                    {
                        Source = source,
                        Path = p.Name,
                        Type = p.PropertyType,
                        CanWrite = p.CanWrite && p.GetSetMethod() != null,
                        Attr = attr,
                        DisplayMemberPath = attr.DisplayMemberPath,
                        SelectedValuePath = attr.SelectedValuePath,
                    });
                }
                if (source is INotifyPropertyChanged notify)
                {
                    notify.PropertyChanged += (s, e) => IsValueChanged = true;
                }
            }
            Loaded += (s, e) => Build();
        }

        /// <summary>
        /// propertyNames 中的属性; itemOrientation 为标题与编辑控件的排列方向,
        /// panelOrientation 为 Vertical 时各项逐行排列(一列), Horizontal 时每行 columns 项
        /// </summary>
        public AutoView(object source, IEnumerable<string> propertyNames, int columns, Orientation panelOrientation, Orientation itemOrientation) : this(source, propertyNames?.ToArray(), columns)
        {
            if (panelOrientation == Orientation.Vertical)
            {
                this.columns = 1;
            }
            this.itemOrientation = itemOrientation;
        }

        /// <summary>
        /// 编辑一组独立的 AutoViewProperty 项, orientation 为标题与编辑控件的排列方向
        /// </summary>
        public AutoView(List<AutoViewProperty> properties, int columns, Orientation orientation)
        {
            this.columns = Math.Max(1, columns);
            itemOrientation = orientation;
            foreach (var p in properties)
            {
                items.Add(new Item
                {
                    Source = p,
                    Path = "Value",
                    Type = p.ValueType,
                    CanWrite = true,
                    Attr = new AutoViewPropertyAttribute(p.DisplayName) { StringType = p.StringType },
                    Options = p.OptionItemsSource,
                    DisplayMemberPath = p.DisplayMemberPath,
                    SelectedValuePath = p.SelectedValuePath,
                    Icon = p.Icon,
                });
                p.PropertyChanged += (s, e) => IsValueChanged = true;
            }
            Loaded += (s, e) => Build();
        }

        /// <summary>
        /// 编辑一组自动保存的参数项(AutoSaveParameterItem&lt;T&gt;.Value), orientation 为标题与编辑控件的排列方向
        /// </summary>
        public AutoView(List<AutoSaveParameterItem> parameters, int columns, Orientation orientation)
        {
            this.columns = Math.Max(1, columns);
            itemOrientation = orientation;
            foreach (var p in parameters)
            {
                var valueProperty = p.GetType().GetProperty("Value");
                if (valueProperty == null)
                {
                    continue;
                }
                bool isDictionary = p.ItemsSource is IDictionary;
                items.Add(new Item
                {
                    Source = p,
                    Path = "Value",
                    Type = valueProperty.PropertyType,
                    CanWrite = !p.IsReadOnly,
                    Attr = new AutoViewPropertyAttribute(p.DisplayName) { StringType = p.StringType, RowSpan = p.RowSpan, ColumnSpan = p.ColumnSpan },
                    Options = p.ItemsSource,
                    DisplayMemberPath = isDictionary ? "Value" : null,
                    SelectedValuePath = isDictionary ? "Key" : null,
                    Icon = p.Icon as string,
                });
                p.PropertyChanged += (s, e) => IsValueChanged = true;
            }
            Loaded += (s, e) => Build();
        }

        public string Title { get; set; }

        /// <summary>
        /// 编辑控件宽度, 0 为自动
        /// </summary>
        public double ContentWidth { get; set; }

        /// <summary>
        /// 标题的最大宽度, 0 为不限
        /// </summary>
        public double MaxTitleWidth { get; set; }

        /// <summary>
        /// 打开之后有没有值被修改
        /// </summary>
        public bool IsValueChanged { get; set; }

        /// <summary>
        /// 表单下方的数据校验提示(对象的 IDataErrorInfo.Error)是否显示
        /// </summary>
        public Visibility VerificationVisibility { get; set; } = Visibility.Visible;

        /// <summary>
        /// 把属性改为从 itemsSource 中选择: displayPath 为显示的成员, valuePath 为写入属性的成员
        /// </summary>
        public void SetDataContext(string propertyName, IEnumerable itemsSource, string displayPath, string valuePath)
        {
            foreach (var item in items.Where(t => t.Path == propertyName || (t.Source is AutoViewProperty p && p.DisplayName == propertyName)))
            {
                item.Options = itemsSource;
                item.DisplayMemberPath = displayPath;
                item.SelectedValuePath = valuePath;
            }
            if (IsLoaded)
            {
                Build();
            }
        }

        /// <summary>
        /// 编辑对象的数据校验结果(IDataErrorInfo.Error), 没有错误时为空
        /// </summary>
        internal string Error => (source as IDataErrorInfo)?.Error;

        /// <summary>
        /// 在对话框中编辑, 确定且数据校验通过时返回 true
        /// </summary>
        public bool? ShowDialog(string title = null)
        {
            var window = new Window
            {
                Title = title ?? Title ?? "",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            if (Application.Current?.MainWindow is Window owner && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            var ok = new Button { Content = "确定", MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            var cancel = new Button { Content = "取消", MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
            ok.Click += (s, e) =>
            {
                string error = Error;
                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(window, error, "数据校验", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                window.DialogResult = true;
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(4) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(this);
            window.Content = panel;
            var result = window.ShowDialog();
            panel.Children.Remove(this);
            return result;
        }

        private void Build()
        {
            var grid = new Grid { Margin = new Thickness(2) };
            Grid.SetIsSharedSizeScope(grid, true);
            for (int i = 0; i < columns; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            // 按顺序放入第一个空位, RowSpan/ColumnSpan 占用多格
            var used = new List<bool[]>();
            int row = 0, col = 0;
            if (flowOrientation == Orientation.Vertical)
            {
                // 逐列排列: 每列 rows 项, 不占多格
                int rows = Math.Max(1, (items.Count + columns - 1) / columns);
                for (int i = 0; i < items.Count; i++)
                {
                    var cell = CreateCell(items[i]);
                    Grid.SetRow(cell, i % rows);
                    Grid.SetColumn(cell, i / rows);
                    grid.Children.Add(cell);
                }
                for (int i = 0; i < rows; i++)
                {
                    used.Add(new bool[columns]);
                }
            }
            foreach (var item in flowOrientation == Orientation.Vertical ? Enumerable.Empty<Item>() : items)
            {
                int colSpan = Math.Min(Math.Max(1, item.Attr.ColumnSpan), columns);
                int rowSpan = Math.Max(1, item.Attr.RowSpan);
                while (true)
                {
                    while (used.Count < row + rowSpan) used.Add(new bool[columns]);
                    if (col + colSpan <= columns && Enumerable.Range(row, rowSpan).All(r => Enumerable.Range(col, colSpan).All(c => !used[r][c])))
                        break;
                    if (++col >= columns) { col = 0; row++; }
                }
                for (int r = row; r < row + rowSpan; r++)
                    for (int c = col; c < col + colSpan; c++)
                        used[r][c] = true;
                var cell = CreateCell(item);
                Grid.SetRow(cell, row);
                Grid.SetColumn(cell, col);
                Grid.SetRowSpan(cell, rowSpan);
                Grid.SetColumnSpan(cell, colSpan);
                grid.Children.Add(cell);
            }
            for (int i = 0; i < used.Count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            if (source is IDataErrorInfo errorInfo && VerificationVisibility == Visibility.Visible)
            {
                // 校验提示随属性修改刷新
                var verification = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4, 2, 4, 2), Text = errorInfo.Error };
                if (source is INotifyPropertyChanged notify)
                {
                    notify.PropertyChanged += (s, e) => verification.Dispatcher.BeginInvoke(new Action(() => verification.Text = errorInfo.Error));
                }
                var panel = new DockPanel();
                DockPanel.SetDock(verification, Dock.Bottom);
                panel.Children.Add(verification);
                panel.Children.Add(grid);
                Content = panel;
                return;
            }
            Content = grid;
        }

        private FrameworkElement CreateCell(Item item)
        {
            var title = new TextBlock
            {
                Text = item.Attr.DisplayName ?? item.Path,
                ToolTip = item.Attr.ToolTip,
                Margin = new Thickness(4, 4, 8, 4),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            if (MaxTitleWidth > 0) title.MaxWidth = MaxTitleWidth;
            var editor = CreateEditor(item);
            editor.Margin = new Thickness(2);
            if (ContentWidth > 0) editor.Width = ContentWidth;
            var cell = new Grid();
            if (itemOrientation == Orientation.Horizontal)
            {
                cell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "AutoViewTitle" });
                cell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 160 });
                Grid.SetColumn(editor, 1);
            }
            else
            {
                cell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                Grid.SetRow(editor, 1);
            }
            if (!string.IsNullOrEmpty(item.Icon))
            {
                var header = new StackPanel { Orientation = Orientation.Horizontal };
                var icon = WpfHelper.NormalIcon.CreateIcon(item.Icon);
                icon.VerticalAlignment = VerticalAlignment.Center;
                icon.Margin = new Thickness(4, 0, 0, 0);
                header.Children.Add(icon);
                header.Children.Add(title);
                cell.Children.Add(header);
            }
            else
            {
                cell.Children.Add(title);
            }
            cell.Children.Add(editor);
            if (!string.IsNullOrEmpty(item.Attr.VisibilityBinding))
            {
                cell.SetBinding(VisibilityProperty, new Binding(item.Attr.VisibilityBinding) { Source = item.Source, Converter = new VisibilityValueConverter() });
            }
            if (!string.IsNullOrEmpty(item.Attr.IsEnableBinding))
            {
                editor.SetBinding(IsEnabledProperty, new Binding(item.Attr.IsEnableBinding) { Source = item.Source });
            }
            else if (!item.Attr.IsEnable)
            {
                editor.IsEnabled = false;
            }
            return cell;
        }

        private Binding ValueBinding(Item item, bool readOnly)
        {
            var binding = new Binding(item.Path)
            {
                Source = item.Source,
                Mode = readOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                ValidatesOnDataErrors = true,
            };
            if (!string.IsNullOrEmpty(item.Attr.StringFormat)) binding.StringFormat = item.Attr.StringFormat;
            return binding;
        }

        private FrameworkElement CreateEditor(Item item)
        {
            bool readOnly = item.Attr.IsReadOnly || !item.CanWrite;
            var type = Nullable.GetUnderlyingType(item.Type) ?? item.Type;
            FrameworkElement editor;
            IEnumerable options = item.Options;
            bool hasOptionPath = options == null && !string.IsNullOrEmpty(item.Attr.OptionItemsSource) && !(item.Source is AutoViewProperty);
            if (options != null || hasOptionPath || type.IsEnum)
            {
                var combo = new ComboBox { IsEnabled = !readOnly, DisplayMemberPath = item.DisplayMemberPath };
                if (hasOptionPath)
                    combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(item.Attr.OptionItemsSource) { Source = item.Source });
                else
                    combo.ItemsSource = options ?? Enum.GetValues(type);
                if (!string.IsNullOrEmpty(item.SelectedValuePath))
                {
                    combo.SelectedValuePath = item.SelectedValuePath;
                    combo.SetBinding(Selector.SelectedValueProperty, ValueBinding(item, readOnly));
                }
                else
                {
                    combo.SetBinding(Selector.SelectedItemProperty, ValueBinding(item, readOnly));
                }
                editor = combo;
            }
            else if (type == typeof(bool))
            {
                var check = new CheckBox { IsEnabled = !readOnly, VerticalAlignment = VerticalAlignment.Center };
                check.SetBinding(ToggleButton.IsCheckedProperty, ValueBinding(item, readOnly));
                editor = check;
            }
            else if (item.Attr.IsPassWord)
            {
                var password = new PasswordBox { Password = Convert.ToString(GetValue(item)), IsEnabled = !readOnly };
                password.PasswordChanged += (s, e) => SetValue(item, password.Password);
                editor = password;
            }
            else
            {
                var text = new TextBox { IsReadOnly = readOnly, VerticalContentAlignment = VerticalAlignment.Center };
                if (item.Attr.RowSpan > 1 || item.Attr.TextWrapping != CommonLib.Enums.TextWrapping.NoWrap)
                {
                    text.TextWrapping = TextWrapping.Wrap;
                    text.AcceptsReturn = true;
                    text.VerticalContentAlignment = VerticalAlignment.Top;
                }
                if (item.Attr.MaxStringLength > 0 && item.Attr.MaxStringLength < int.MaxValue) text.MaxLength = item.Attr.MaxStringLength;
                text.SetBinding(TextBox.TextProperty, ValueBinding(item, readOnly));
                editor = text;
                if (!readOnly && item.Attr.StringType.HasFlag(StringType.IsFilePath))
                {
                    editor = WithButton(editor, new Button { Content = "..." }, b => b.Click += (s, e) =>
                    {
                        var dialog = new OpenFileDialog { FileName = text.Text };
                        if (dialog.ShowDialog() == true) text.Text = dialog.FileName;
                    });
                }
            }
            if (!string.IsNullOrEmpty(item.Attr.CommandBindingPath) && !(item.Source is AutoViewProperty))
            {
                editor = WithButton(editor, new Button(), b =>
                {
                    b.SetBinding(Button.CommandProperty, new Binding(item.Attr.CommandBindingPath) { Source = item.Source });
                    b.SetBinding(ContentProperty, new Binding(item.Attr.CommandBindingPath + ".Title") { Source = item.Source, FallbackValue = "...", TargetNullValue = "..." });
                });
            }
            return editor;
        }

        private static FrameworkElement WithButton(FrameworkElement editor, Button button, Action<Button> setup)
        {
            button.Margin = new Thickness(2, 0, 0, 0);
            button.Padding = new Thickness(6, 0, 6, 0);
            setup(button);
            var panel = new DockPanel();
            DockPanel.SetDock(button, Dock.Right);
            panel.Children.Add(button);
            panel.Children.Add(editor);
            return panel;
        }

        private static object GetValue(Item item)
        {
            return item.Source.GetType().GetProperty(item.Path)?.GetValue(item.Source);
        }

        private static void SetValue(Item item, object value)
        {
            item.Source.GetType().GetProperty(item.Path)?.SetValue(item.Source, value);
        }

        /// <summary>
        /// VisibilityBinding 指向的属性可以是 bool、WPF 或 CommonLib 的 Visibility
        /// </summary>
        private class VisibilityValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                switch (value)
                {
                    case bool b: return b ? Visibility.Visible : Visibility.Collapsed;
                    case Visibility v: return v;
                    case CommonLib.Enums.Visibility cv: return (Visibility)(byte)cv;
                    default: return Visibility.Visible;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
