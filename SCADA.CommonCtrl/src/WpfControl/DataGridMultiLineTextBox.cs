using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 多行文本列: 编辑时可以换行; CanExtendEdit 时单元格右侧有 "..." 按钮,
    /// 以所在行的数据项为参数执行 OperateCommand(例如弹出参数编辑窗口); CanClear 时另有 "×" 按钮执行 ClearCommand;
    /// ItemsSource 不为空时编辑框的 "▾" 按钮列出候选项(显示 DisplayMemberPath, 填入 SelectedValuePath);
    /// HighLightKeyWords 中的词在单元格中高亮显示
    /// </summary>
    public class DataGridMultiLineTextBox : DataGridTextColumn
    {
        public static readonly DependencyProperty ClearCommandProperty =
            DependencyProperty.Register("ClearCommand", typeof(ICommand), typeof(DataGridMultiLineTextBox), new PropertyMetadata(null));

        public ICommand ClearCommand
        {
            get => (ICommand)GetValue(ClearCommandProperty);
            set => SetValue(ClearCommandProperty, value);
        }

        public static readonly DependencyProperty CanClearProperty =
            DependencyProperty.Register("CanClear", typeof(bool), typeof(DataGridMultiLineTextBox), new PropertyMetadata(true));

        public bool CanClear
        {
            get => (bool)GetValue(CanClearProperty);
            set => SetValue(CanClearProperty, value);
        }

        /// <summary>
        /// 候选项
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        public string DisplayMemberPath { get; set; }

        public string SelectedValuePath { get; set; }

        /// <summary>
        /// 高亮显示的关键字
        /// </summary>
        public IEnumerable<string> HighLightKeyWords { get; set; }

        public static readonly DependencyProperty OperateCommandProperty =
            DependencyProperty.Register("OperateCommand", typeof(ICommand), typeof(DataGridMultiLineTextBox), new PropertyMetadata(null));

        public ICommand OperateCommand
        {
            get => (ICommand)GetValue(OperateCommandProperty);
            set => SetValue(OperateCommandProperty, value);
        }

        public static readonly DependencyProperty CanExtendEditProperty =
            DependencyProperty.Register("CanExtendEdit", typeof(bool), typeof(DataGridMultiLineTextBox), new PropertyMetadata(true));

        public bool CanExtendEdit
        {
            get => (bool)GetValue(CanExtendEditProperty);
            set => SetValue(CanExtendEditProperty, value);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateElement(cell, dataItem);
            if (element is TextBlock textBlock && HighLightKeyWords != null && HighLightKeyWords.Any(t => !string.IsNullOrEmpty(t)))
            {
                HighLight(textBlock);
            }
            return WithOperateButton(element, dataItem);
        }

        /// <summary>
        /// 文本改变时按关键字(长的优先)重建 Inlines, 关键字加粗着色
        /// </summary>
        private void HighLight(TextBlock textBlock)
        {
            var words = HighLightKeyWords.Where(t => !string.IsNullOrEmpty(t)).Distinct().OrderByDescending(t => t.Length).Select(Regex.Escape);
            var regex = new Regex("(" + string.Join("|", words) + ")");
            var holder = new TextBlock();
            BindingOperations.SetBinding(holder, TextBlock.TextProperty, Binding);
            void Rebuild()
            {
                textBlock.Inlines.Clear();
                foreach (var part in regex.Split(holder.Text ?? ""))
                {
                    if (part.Length == 0) continue;
                    textBlock.Inlines.Add(regex.IsMatch(part) && regex.Match(part).Length == part.Length
                        ? new Run(part) { Foreground = Brushes.Blue, FontWeight = FontWeights.Bold }
                        : new Run(part));
                }
            }
            DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock)).AddValueChanged(holder, (s, e) => Rebuild());
            textBlock.DataContextChanged += (s, e) => holder.DataContext = textBlock.DataContext;
            holder.DataContext = textBlock.DataContext;
            BindingOperations.ClearBinding(textBlock, TextBlock.TextProperty);
            Rebuild();
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateEditingElement(cell, dataItem);
            if (element is TextBox textBox)
            {
                textBox.AcceptsReturn = true;
                textBox.TextWrapping = TextWrapping.Wrap;
                if (ItemsSource != null)
                {
                    element = WithItemsButton(textBox);
                }
            }
            return WithOperateButton(element, dataItem);
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            return base.PrepareCellForEdit(FindTextBox(editingElement) ?? editingElement, editingEventArgs);
        }

        private static FrameworkElement FindTextBox(FrameworkElement element)
        {
            if (element is DockPanel dock)
            {
                foreach (var child in dock.Children)
                {
                    if (child is TextBox textBox) return textBox;
                    if (child is DockPanel inner && FindTextBox(inner) is FrameworkElement found) return found;
                }
            }
            return null;
        }

        private FrameworkElement WithOperateButton(FrameworkElement element, object dataItem)
        {
            bool operate = CanExtendEdit && OperateCommand != null;
            bool clear = CanClear && ClearCommand != null;
            if (!operate && !clear)
            {
                return element;
            }
            var panel = new DockPanel { LastChildFill = true };
            if (clear)
            {
                var clearButton = new Button { Content = "×", Padding = new Thickness(4, 0, 4, 0), Command = ClearCommand, CommandParameter = dataItem, Focusable = false };
                DockPanel.SetDock(clearButton, Dock.Right);
                panel.Children.Add(clearButton);
            }
            if (operate)
            {
                var button = new Button
                {
                    Content = "...",
                    Padding = new Thickness(4, 0, 4, 0),
                    Command = OperateCommand,
                    CommandParameter = dataItem,
                    Focusable = false,
                };
                DockPanel.SetDock(button, Dock.Right);
                panel.Children.Add(button);
            }
            panel.Children.Add(element);
            return panel;
        }

        /// <summary>
        /// 编辑框右侧的 "▾" 按钮: 弹出候选项菜单, 选中一项即填入
        /// </summary>
        private FrameworkElement WithItemsButton(TextBox textBox)
        {
            var button = new Button { Content = "▾", Padding = new Thickness(4, 0, 4, 0), Focusable = false };
            button.Click += (s, e) =>
            {
                var menu = new ContextMenu { PlacementTarget = button };
                foreach (var item in ItemsSource)
                {
                    var value = GetPathValue(item, SelectedValuePath);
                    var menuItem = new MenuItem { Header = GetPathValue(item, DisplayMemberPath) };
                    menuItem.Click += (s2, e2) => textBox.Text = $"{value}";
                    menu.Items.Add(menuItem);
                }
                menu.IsOpen = true;
            };
            var panel = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(button, Dock.Right);
            panel.Children.Add(button);
            panel.Children.Add(textBox);
            return panel;
        }

        private static object GetPathValue(object item, string path)
        {
            if (string.IsNullOrEmpty(path) || item == null)
            {
                return item;
            }
            return item.GetType().GetProperty(path)?.GetValue(item);
        }
    }
}
