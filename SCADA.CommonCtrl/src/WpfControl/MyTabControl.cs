using SCADA.CommonLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 页签控件, HeaderMargin 为页签头的外边距
    /// </summary>
    public class MyTabControl : TabControl
    {
        public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register(nameof(HeaderMargin),
            typeof(Thickness), typeof(MyTabControl), new PropertyMetadata(new Thickness(0)));

        static MyTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MyTabControl), new FrameworkPropertyMetadata(typeof(MyTabControl)));
        }

        public Thickness HeaderMargin
        {
            get { return (Thickness)GetValue(HeaderMarginProperty); }
            set { SetValue(HeaderMarginProperty, value); }
        }
    }

    /// <summary>
    /// 关闭方式
    /// </summary>
    public enum ChildCloseModel
    {
        Self,
        Left,
        Right,
        ALL,
        OtherAll
    }

    /// <summary>
    /// 可关闭的页签: 关闭按钮与右键菜单(关闭、关闭左侧/右侧/全部/其他、保存)发出 Closing, 由宿主决定移除哪些页签
    /// </summary>
    public class CloseTabItem : TabItem
    {
        public static readonly DependencyProperty IsValueChangedProperty = DependencyProperty.Register(nameof(IsValueChanged),
            typeof(bool), typeof(CloseTabItem), new PropertyMetadata(false));

        public static readonly DependencyProperty AccessTypeProperty = DependencyProperty.Register(nameof(AccessType),
            typeof(AccessTypes), typeof(CloseTabItem), new PropertyMetadata(default(AccessTypes)));

        public static readonly DependencyProperty CanClosedProperty = DependencyProperty.Register(nameof(CanClosed),
            typeof(bool), typeof(CloseTabItem), new PropertyMetadata(true));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon),
            typeof(object), typeof(CloseTabItem), new PropertyMetadata(null));

        public static readonly DependencyProperty ContextMenuIconProperty = DependencyProperty.Register(nameof(ContextMenuIcon),
            typeof(object), typeof(CloseTabItem), new PropertyMetadata(null));

        public static readonly RoutedCommand CloseCommand = new RoutedCommand(nameof(CloseCommand), typeof(CloseTabItem));

        static CloseTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseTabItem), new FrameworkPropertyMetadata(typeof(CloseTabItem)));
        }

        public CloseTabItem()
        {
            CommandBindings.Add(new CommandBinding(CloseCommand, (s, e) => Close(ChildCloseModel.Self), (s, e) => e.CanExecute = CanClosed));
            var menu = new ContextMenu();
            menu.Opened += (s, e) => { if (menu.Items[0] is MenuItem first) first.Icon = ContextMenuIcon; };
            AddMenuItem(menu, "关闭", () => Close(ChildCloseModel.Self)).SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(nameof(CanClosed)) { Source = this });
            AddMenuItem(menu, "关闭左侧", () => Close(ChildCloseModel.Left));
            AddMenuItem(menu, "关闭右侧", () => Close(ChildCloseModel.Right));
            AddMenuItem(menu, "关闭其他", () => Close(ChildCloseModel.OtherAll));
            AddMenuItem(menu, "全部关闭", () => Close(ChildCloseModel.ALL));
            AddMenuItem(menu, "保存", () => OnSave?.Invoke()).SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(nameof(IsValueChanged)) { Source = this });
            ContextMenu = menu;
        }

        /// <summary>
        /// 请求关闭, 参数为关闭方式
        /// </summary>
        public event Action<object, ChildCloseModel> Closing;

        /// <summary>
        /// 界面标识, 宿主按它查找页签
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 保存页签内容的方法
        /// </summary>
        public Func<bool> OnSave { get; set; }

        public bool IsValueChanged
        {
            get { return (bool)GetValue(IsValueChangedProperty); }
            set { SetValue(IsValueChangedProperty, value); }
        }

        public AccessTypes AccessType
        {
            get { return (AccessTypes)GetValue(AccessTypeProperty); }
            set { SetValue(AccessTypeProperty, value); }
        }

        public bool CanClosed
        {
            get { return (bool)GetValue(CanClosedProperty); }
            set { SetValue(CanClosedProperty, value); }
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public object ContextMenuIcon
        {
            get { return GetValue(ContextMenuIconProperty); }
            set { SetValue(ContextMenuIconProperty, value); }
        }

        public void Close(ChildCloseModel closeModel)
        {
            Closing?.Invoke(this, closeModel);
        }

        private static MenuItem AddMenuItem(ContextMenu menu, string header, Action action)
        {
            var item = new MenuItem { Header = header };
            item.Click += (s, e) => action();
            menu.Items.Add(item);
            return item;
        }
    }
}
