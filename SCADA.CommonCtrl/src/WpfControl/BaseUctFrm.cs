using log4net;
using SCADA.CommonCtrl.WpfWindow;
using SCADA.CommonLib;
using SCADA.CommonLib.LoggerHelper;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 菜单界面基类: 标题、权限、工具栏(0 查询, 1 新增)、加载遮罩、子窗体与关闭时的保存询问。
    /// 模板见 Themes/Generic.xaml
    /// </summary>
    public class BaseUctFrm : BaseUserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string), typeof(BaseUctFrm), new PropertyMetadata(null));

        public static readonly DependencyProperty AccessTypeProperty = DependencyProperty.Register(nameof(AccessType),
            typeof(AccessTypes), typeof(BaseUctFrm), new PropertyMetadata(default(AccessTypes)));

        public static readonly DependencyProperty IsValueChangedProperty = DependencyProperty.Register(nameof(IsValueChanged),
            typeof(bool), typeof(BaseUctFrm), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly),
            typeof(bool), typeof(BaseUctFrm), new PropertyMetadata(false));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(nameof(IsEditable),
            typeof(bool), typeof(BaseUctFrm), new PropertyMetadata(true));

        public static readonly DependencyProperty IsAdminProperty = DependencyProperty.Register(nameof(IsAdmin),
            typeof(bool), typeof(BaseUctFrm), new PropertyMetadata(false));

        private Action<object> onAdd;
        private bool loadedOnce;

        public BaseUctFrm()
        {
            DefaultStyleKey = typeof(BaseUctFrm);
            Log = Logger.CreateLogger(GetType().Name);
            AnimationConfig = new AnimationConfig();
            ToolBar = new ItemsControl { ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))) };
            var queryButton = new ToolBarButton { ButtonKind = ButtonKind.Search };
            queryButton.Click += async (s, e) => await RunQuery();
            var addButton = new ToolBarButton { ButtonKind = ButtonKind.Add, Visibility = Visibility.Collapsed };
            addButton.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(nameof(IsEditable)) { Source = this });
            addButton.Click += (s, e) => OnAdd?.Invoke(this);
            ToolBar.Items.Add(queryButton);
            ToolBar.Items.Add(addButton);
            Loaded += BaseUctFrm_Loaded;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 第一次加载完成(首次查询之后)
        /// </summary>
        public event EventHandler FirstLoaded;

        protected ILog Log { get; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public AccessTypes AccessType
        {
            get { return (AccessTypes)GetValue(AccessTypeProperty); }
            set { SetValue(AccessTypeProperty, value); }
        }

        public bool IsValueChanged
        {
            get { return (bool)GetValue(IsValueChangedProperty); }
            set { SetValue(IsValueChangedProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsAdmin
        {
            get { return (bool)GetValue(IsAdminProperty); }
            set { SetValue(IsAdminProperty, value); }
        }

        /// <summary>
        /// 界面标识(菜单名), 主窗口按它查找已打开的页签
        /// </summary>
        public string ID { get; set; }

        public string MenuId { get; set; }

        /// <summary>
        /// 轮播时的停留时间(秒)
        /// </summary>
        public int ResidenceTime { get; set; }

        /// <summary>
        /// 注销时不关闭
        /// </summary>
        public bool UnCloseWhenLogoff { get; set; }

        /// <summary>
        /// 工具栏"新增"的动作; 设置后新增按钮才显示
        /// </summary>
        public virtual Action<object> OnAdd
        {
            get { return onAdd; }
            set
            {
                onAdd = value;
                UpdateAddButton();
            }
        }

        /// <summary>
        /// 工具栏: Items[0] 查询, Items[1] 新增
        /// </summary>
        public ItemsControl ToolBar { get; }

        public AnimationConfig AnimationConfig { get; }

        /// <summary>
        /// 新增按钮是否显示: 有 OnAdd 时(子类可重写 OnAdd 的读取)
        /// </summary>
        protected virtual bool CanShowAdd => OnAdd != null;

        /// <summary>
        /// 按 CanShowAdd 显示或隐藏新增按钮
        /// </summary>
        protected void UpdateAddButton()
        {
            if (ToolBar.Items.Count > 1 && ToolBar.Items[1] is ToolBarButton add && add.ButtonKind == ButtonKind.Add)
            {
                add.Visibility = CanShowAdd ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private async void BaseUctFrm_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAddButton();
            if (loadedOnce || IsInDesignMode)
            {
                return;
            }
            loadedOnce = true;
            await RunQuery();
            FirstLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 查询, 出错时记日志并提示
        /// </summary>
        protected internal async Task RunQuery()
        {
            try
            {
                await Query();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Window.GetWindow(this) ?? Application.Current.MainWindow, ex.Message, Title);
            }
        }

        /// <summary>
        /// 界面上的查询面板(设置其 QueryModel 时登记)
        /// </summary>
        internal QueryFrm QueryPanel { get; set; }

        /// <summary>
        /// 查询(首次加载与工具栏"查询"时调用); 默认由查询面板按其 QueryModel 查询, 结果显示在面板的 ResultGrid
        /// </summary>
        protected virtual Task Query()
        {
            return QueryPanel?.QueryAsync() ?? Task.FromResult(0);
        }

        /// <summary>
        /// 参数设置
        /// </summary>
        public virtual void Setup()
        {
            OnSetup();
        }

        /// <summary>
        /// 参数设置时调用(Setup 的默认实现)
        /// </summary>
        protected virtual void OnSetup()
        {
        }

        /// <summary>
        /// 页面内容(即 Content)
        /// </summary>
        public object PageContent
        {
            get { return Content; }
            set { Content = value; }
        }

        /// <summary>
        /// 保存修改, 返回是否成功
        /// </summary>
        public virtual bool OnSave()
        {
            IsValueChanged = false;
            return true;
        }

        /// <summary>
        /// 放弃修改
        /// </summary>
        public virtual void OnCancleSave()
        {
            IsValueChanged = false;
        }

        /// <summary>
        /// 关闭界面; 有未保存的修改时询问是否保存, 选"取消"则不关闭
        /// </summary>
        public override bool Close()
        {
            if (IsValueChanged && !IsClosed)
            {
                var res = MessageBox.Show(Window.GetWindow(this) ?? Application.Current.MainWindow,
                    $"【{Title}】有未保存的修改,是否保存?", "提示", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Cancel || res == MessageBoxResult.Yes && !OnSave())
                {
                    return false;
                }
                if (res == MessageBoxResult.No)
                {
                    OnCancleSave();
                }
            }
            if (!base.Close())
            {
                return false;
            }
            Closed?.Invoke(this, new HandledEventArgs());
            return true;
        }

        /// <summary>
        /// 界面已关闭
        /// </summary>
        public event EventHandler<HandledEventArgs> Closed;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region 子窗体
        /// <summary>
        /// 以模态对话框显示内容, 点击确定时执行 okFunc, 返回 true 才关闭
        /// </summary>
        public bool? ShowChildWindow(object content, string title = null, Func<bool> okFunc = null)
        {
            return ShowWindow(content, true, true, title, okFunc, null);
        }

        /// <summary>
        /// 显示提示消息, 点击确定时执行 okFunc
        /// </summary>
        public bool? ShowChildWindow(string message, string title, Func<bool> okFunc = null)
        {
            return ShowWindow(MessageContent(message), true, true, title, okFunc, null);
        }

        /// <summary>
        /// 显示子窗体; dialogResult 为 true 时带确定/取消, closedCallback 只在确定后执行, 否则在窗口关闭后执行
        /// </summary>
        public bool? ShowChildWindow(object content, bool isModel, bool dialogResult, string title, Action closedCallback = null)
        {
            return ShowWindow(content is string msg ? MessageContent(msg) : content, isModel, dialogResult, title, null, closedCallback);
        }

        /// <summary>
        /// 显示子窗体; 点击确定时执行 okFunc, 返回 true 才关闭
        /// </summary>
        public bool? ShowChildWindow(object content, bool isModel, bool dialogResult, string title, Func<bool> okFunc)
        {
            return ShowWindow(content, isModel, dialogResult, title, okFunc, null);
        }

        private static object MessageContent(string message)
        {
            return new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(16) };
        }

        private bool? ShowWindow(object content, bool isModel, bool dialogResult, string title, Func<bool> okFunc, Action closedCallback)
        {
            var window = new WrapWindow { Title = title ?? Title, FontSize = FontSize };
            var owner = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsLoaded)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            var childContent = content as IChildWindowContent;
            bool okClicked = false;
            Action ok = () =>
            {
                try
                {
                    // 编辑的数据校验未通过时不保存, 窗口保持打开
                    string error = (content as AutoView)?.Error;
                    if (!string.IsNullOrEmpty(error))
                    {
                        MessageBox.Show(window, error, "数据校验", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    childContent?.OkClick?.Invoke();
                    if (okFunc == null || okFunc())
                    {
                        okClicked = true;
                        if (isModel) window.DialogResult = true; else window.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    MessageBox.Show(window, ex.Message, window.Title);
                }
            };
            if (childContent != null)
            {
                childContent.OnClose = () => window.Close();
                childContent.OkClose = ok;
                childContent.Closed += (s, e) => { if (window.IsLoaded) window.Close(); };
            }
            var panel = new DockPanel { LastChildFill = true, MinWidth = 240 };
            if (dialogResult)
            {
                var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
                var okButton = new Button { Content = "确定", MinWidth = 72, Margin = new Thickness(4), IsDefault = true };
                var cancelButton = new Button { Content = "取消", MinWidth = 72, Margin = new Thickness(4), IsCancel = true };
                okButton.Click += (s, e) => ok();
                cancelButton.Click += (s, e) => { childContent?.CancleClick?.Invoke(); window.Close(); };
                buttons.Children.Add(okButton);
                buttons.Children.Add(cancelButton);
                DockPanel.SetDock(buttons, Dock.Bottom);
                panel.Children.Add(buttons);
            }
            panel.Children.Add(content as UIElement ?? new ContentControl { Content = content });
            window.Content = panel;
            window.Closed += (s, e) =>
            {
                // Detaches the content so it can be shown again, and lets it release its resources
                // (a BaseUctFrm raises its Closed).
                panel.Children.Clear();
                childContent?.Close();
                if (childContent == null)
                {
                    (content as BaseUserControl)?.Close();
                }
                if (closedCallback != null && (okClicked || !dialogResult))
                {
                    closedCallback();
                }
            };
            if (isModel)
            {
                return window.ShowDialog();
            }
            window.Show();
            return null;
        }
        #endregion
    }

    /// <summary>
    /// 带查询模型的界面
    /// </summary>
    public class BaseUctFrm<TQuery> : BaseUctFrm where TQuery : new()
    {
        public TQuery QueryModel { get; set; } = new TQuery();
    }
}
