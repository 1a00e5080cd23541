using SCADA.CommonLib;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 树节点: 图标 + 名称(可选复选框), 单击执行 ClickCommand, 双击执行 DoubleClickCommand, 参数为节点本身
    /// </summary>
    public class MyTreeModel : ObservableObject
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private bool? _IsChecked = false;
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (value != _IsChecked)
                {
                    _IsChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// 节点对应的数据
        /// </summary>
        public object Item { get; set; }

        public bool CanChecked { get; set; }

        public object Icon { get; set; }

        public ICommand ClickCommand { get; set; }

        public ICommand DoubleClickCommand { get; set; }

        public ObservableCollection<MyTreeModel> Children { get; set; } = new ObservableCollection<MyTreeModel>();
    }

    /// <summary>
    /// 显示 MyTreeModel 的树
    /// </summary>
    public class MyTreeView : TreeView
    {
        public MyTreeView()
        {
            var template = new HierarchicalDataTemplate(typeof(MyTreeModel)) { ItemsSource = new Binding("Children") };
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsChecked") { Mode = BindingMode.TwoWay });
            check.SetBinding(VisibilityProperty, new Binding("CanChecked") { Converter = new BooleanToVisibilityConverter() });
            check.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(check);
            var icon = new FrameworkElementFactory(typeof(ContentPresenter));
            icon.SetBinding(ContentPresenter.ContentProperty, new Binding("Icon"));
            icon.SetValue(MarginProperty, new Thickness(2, 0, 4, 0));
            icon.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(icon);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(text);
            template.VisualTree = panel;
            ItemTemplate = template;
        }

        private static MyTreeModel NodeFrom(object originalSource)
        {
            var element = originalSource as DependencyObject;
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (element as TreeViewItem)?.DataContext as MyTreeModel;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // TreeViewItem 处理了鼠标按下, 抬起不一定冒泡到这里, 所以在预览中执行单击
            if (e.ClickCount == 1)
            {
                var node = NodeFrom(e.OriginalSource);
                Execute(node?.ClickCommand, node);
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var node = NodeFrom(e.OriginalSource);
            Execute(node?.DoubleClickCommand, node);
        }

        private static void Execute(ICommand command, MyTreeModel node)
        {
            if (command != null && command.CanExecute(node))
            {
                command.Execute(node);
            }
        }
    }
}
