using SCADA.CommonLib;
using System;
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

        public string Id { get; set; }

        /// <summary>
        /// 调用者附带的数据
        /// </summary>
        public object Tag { get; set; }

        public object ToolTip { get; set; }

        private string _Remark;
        /// <summary>
        /// 名称后附加显示的说明(如数量)
        /// </summary>
        public string Remark
        {
            get { return _Remark; }
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }

        private bool _IsEnable = true;
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public bool CanChecked { get; set; }

        private object _Icon;
        public object Icon
        {
            get { return _Icon; }
            set
            {
                if (value != _Icon)
                {
                    _Icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        public ICommand ClickCommand { get; set; }

        public ICommand DoubleClickCommand { get; set; }

        private ObservableCollection<MyTreeModel> _Children = new ObservableCollection<MyTreeModel>();
        public ObservableCollection<MyTreeModel> Children
        {
            get { return _Children; }
            set
            {
                if (value != _Children)
                {
                    _Children = value;
                    OnPropertyChanged("Children");
                }
            }
        }

        public void AddChild(MyTreeModel child)
        {
            Children.Add(child);
        }
    }

    /// <summary>
    /// 点击了树节点
    /// </summary>
    public class MyTreeViewItemClickEventArgs : EventArgs
    {
        public MyTreeViewItemClickEventArgs(MyTreeModel clickedItem)
        {
            ClickedItem = clickedItem;
        }

        public MyTreeModel ClickedItem { get; }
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
            var remark = new FrameworkElementFactory(typeof(TextBlock));
            remark.SetBinding(TextBlock.TextProperty, new Binding("Remark"));
            remark.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            remark.SetValue(OpacityProperty, 0.7);
            panel.AppendChild(remark);
            template.VisualTree = panel;
            ItemTemplate = template;
            var itemStyle = new Style(typeof(TreeViewItem));
            itemStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay }));
            itemStyle.Setters.Add(new Setter(IsEnabledProperty, new Binding("IsEnable")));
            itemStyle.Setters.Add(new Setter(ToolTipProperty, new Binding("ToolTip")));
            ItemContainerStyle = itemStyle;
        }

        /// <summary>
        /// 单击节点(在 ClickCommand 之后)
        /// </summary>
        public event EventHandler<MyTreeViewItemClickEventArgs> ItemClicked;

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
                if (node != null)
                {
                    ItemClicked?.Invoke(this, new MyTreeViewItemClickEventArgs(node));
                }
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
