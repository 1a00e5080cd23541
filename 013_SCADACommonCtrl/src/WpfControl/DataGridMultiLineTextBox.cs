using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 多行文本列: 编辑时可以换行; CanExtendEdit 时单元格右侧有 "..." 按钮,
    /// 以所在行的数据项为参数执行 OperateCommand(例如弹出参数编辑窗口)
    /// </summary>
    public class DataGridMultiLineTextBox : DataGridTextColumn
    {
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
            return WithOperateButton(element, dataItem);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateEditingElement(cell, dataItem);
            if (element is TextBox textBox)
            {
                textBox.AcceptsReturn = true;
                textBox.TextWrapping = TextWrapping.Wrap;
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
                }
            }
            return null;
        }

        private FrameworkElement WithOperateButton(FrameworkElement element, object dataItem)
        {
            if (!CanExtendEdit || OperateCommand == null)
            {
                return element;
            }
            var button = new Button
            {
                Content = "...",
                Padding = new Thickness(4, 0, 4, 0),
                Command = OperateCommand,
                CommandParameter = dataItem,
                Focusable = false,
            };
            var panel = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(button, Dock.Right);
            panel.Children.Add(button);
            panel.Children.Add(element);
            return panel;
        }
    }
}
