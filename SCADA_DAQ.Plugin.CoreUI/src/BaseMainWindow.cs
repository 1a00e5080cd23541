using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfWindow;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.CoreUI.HeaderUserContent;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// 主窗体基类:建立视图模型与加载动画,菜单在加载和登录时重新加载,状态栏定时刷新,注销时关闭子界面
    /// </summary>
    public class BaseMainWindow : Window
    {
        protected IApp app;

        private readonly DispatcherTimer statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private PerformanceCounter cpuCounter;
        private int statusTick;

        /// <summary>
        /// 主窗体视图模型(状态栏、菜单、标题)
        /// </summary>
        public MainWindowViewModel MainWindowViewModel { get; }

        /// <summary>
        /// 加载动画(欢迎页)
        /// </summary>
        public AnimationConfig AnimationConfig { get; }

        /// <summary>
        /// 主界面(子界面容器)
        /// </summary>
        public IBaseWindowGrid MainView { get; set; }

        public ICommand SystemSettingCommand { get; }
        public ICommand UserGuideCommand { get; }
        public ICommand RpcCallLogCommand { get; }
        public ICommand SystemLogCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand MinimizeCommand { get; }
        public ICommand MaximizeCommand { get; }
        public ICommand CloseCommand { get; }

        public BaseMainWindow()
        {
            app = Application.Current as IApp;
            MainWindowViewModel = new MainWindowViewModel(app.RuntimeInfo);
            AnimationConfig = new AnimationConfig();
            DefaultStyleKey = typeof(BaseMainWindow);
            DataContext = MainWindowViewModel;
            Title = app.SystemConfig.ProductTitle;
            MainWindowViewModel.CopyRightInfo = app.SystemConfig.AuthorInfo;
            MainWindowViewModel.ExcuteModel = app.SystemConfig.ExcuteModel;
            MainWindowViewModel.ComputerId = app.RuntimeInfo.ComputerId;
            MainWindowViewModel.SofwareId = app.RuntimeInfo.ProductId;
            MainWindowViewModel.LocalName = Environment.MachineName;
            MainWindowViewModel.LocalIP = SystemHelper.GetPhysicsNetworkCardIP().FirstOrDefault();
            MainWindowViewModel.UserInfo = Env.NewUser;
            // 各主窗体在 Loaded 中建立菜单,菜单一设置就按当前用户加载
            MainWindowViewModel.PropertyChanged += MainWindowViewModel_PropertyChanged;
            // 主题的字体: 启动时及修改后设置
            ThemeConfig_PropertyChanged(null, null);
            app.ThemeConfig.PropertyChanged += ThemeConfig_PropertyChanged;

            SystemSettingCommand = new DelegateCommand(() => ShowDialog(new UctSystemSetting(), "系统设置"));
            UserGuideCommand = new DelegateCommand(() => ShowDialog(new UctUserGuid(), "用户指南"));
            RpcCallLogCommand = new DelegateCommand(() => ShowChild(() => new UctRpcCallLog(), "RPC调用记录"));
            SystemLogCommand = new DelegateCommand(() => ShowChild(() => new UctSystemLogManage(), "查看系统日志"));
            LoginCommand = new DelegateCommand(() => Env.NewUser?.TryLogin(), () => Env.NewUser != null && !Env.NewUser.IsLogged);
            LogoutCommand = new DelegateCommand(() => Env.NewUser?.Logout(), () => Env.NewUser != null && Env.NewUser.IsLogged);
            MinimizeCommand = new DelegateCommand(() => WindowState = WindowState.Minimized);
            MaximizeCommand = new DelegateCommand(() => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
            CloseCommand = new DelegateCommand(Close);

            if (Env.NewUser != null)
            {
                Env.NewUser.LoginSucess += User_LoginSucess;
                Env.NewUser.Logouted += User_Logouted;
            }
            statusTimer.Tick += StatusTimer_Tick;
            Loaded += BaseMainWindow_Loaded;
            Closing += BaseMainWindow_Closing;
            Closed += BaseMainWindow_Closed;
        }

        private void BaseMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            statusTimer.Start();
            StatusTimer_Tick(null, EventArgs.Empty);
            // 派生窗体的 Loaded 处理(建立主界面与菜单)之后再收起欢迎页
            Dispatcher.BeginInvoke(new Action(AnimationConfig.Hide), DispatcherPriority.Loaded);
        }

        private void ThemeConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FontFamily = new FontFamily(app.ThemeConfig.FontName);
            FontSize = app.ThemeConfig.FontSize;
            FontWeight = FontWeight.FromOpenTypeWeight(app.ThemeConfig.FontWeight);
        }

        private void MainWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.UserMenu))
            {
                ReloadMenu();
            }
        }

        /// <summary>
        /// 按当前用户重新加载菜单
        /// </summary>
        protected void ReloadMenu()
        {
            var menu = MainWindowViewModel.UserMenu;
            if (menu != null)
            {
                menu.UserId = Env.NewUser?.UserID;
                menu.ReloadMenu();
            }
        }

        private void User_LoginSucess(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                MainWindowViewModel.UserInfo = Env.NewUser;
                ReloadMenu();
                CommandManager.InvalidateRequerySuggested();
            });
        }

        private void User_Logouted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                MainView?.CloseAll(false);
                ReloadMenu();
                CommandManager.InvalidateRequerySuggested();
            });
        }

        private void BaseMainWindow_Closing(object sender, CancelEventArgs e)
        {
            // 主窗体: 系统设置不允许关闭、退出密码错误或取消、退出提示未确认时取消关闭
            if (Application.Current.MainWindow == this && !CanExit())
            {
                e.Cancel = true;
                return;
            }
            // 有界面不允许关闭(如未保存)时取消关闭
            if (MainView != null && !MainView.CloseAll(true))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 允许关闭; 退出密码不为空时输入密码; 退出时提示则确认
        /// </summary>
        private bool CanExit()
        {
            var config = app.SystemConfig;
            if (!config.AllowClose)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(config.ExitPassword))
            {
                var passWord = new PasswordBox { Width = 200, Margin = new Thickness(12) };
                var window = new FrmInputForm { Title = $"{Title} - 退出密码", Content = passWord };
                window.Loaded += (s, e) => passWord.Focus();
                if (window.ShowDialog() != true)
                {
                    return false;
                }
                if (passWord.Password != config.ExitPassword)
                {
                    MessageBox.Show(this, "密码错误", Title);
                    return false;
                }
            }
            return !config.ExitTip || MessageBox.Show(this, "确定退出程序?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private void BaseMainWindow_Closed(object sender, EventArgs e)
        {
            statusTimer.Stop();
            cpuCounter?.Dispose();
            app.ThemeConfig.PropertyChanged -= ThemeConfig_PropertyChanged;
            if (Env.NewUser != null)
            {
                Env.NewUser.LoginSucess -= User_LoginSucess;
                Env.NewUser.Logouted -= User_Logouted;
            }
        }

        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            MainWindowViewModel.RefreshRunTime();
            try
            {
                if (cpuCounter == null)
                {
                    cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                }
                MainWindowViewModel.CpuLoad = Math.Round((decimal)cpuCounter.NextValue(), 1);
                var computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
                MainWindowViewModel.PhysicalMemory = Math.Round(computerInfo.TotalPhysicalMemory / 1024d / 1024 / 1024, 1);
                MainWindowViewModel.AvailableMemory = Math.Round((decimal)computerInfo.AvailablePhysicalMemory / 1024 / 1024 / 1024, 1);
            }
            catch (Exception ex)
            {
                MainWindowViewModel.StatusMessage = ex.Message;
            }
            MainWindowViewModel.Memory = Math.Round((decimal)Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024, 1);
            // 数据库状态与服务器时间每5秒查询一次(后台线程)
            if (statusTick++ % 5 == 0)
            {
                Task.Run(() => CheckDataBaseStatus());
            }
            else if (MainWindowViewModel.ServerDate != default(DateTime))
            {
                MainWindowViewModel.ServerDate = MainWindowViewModel.ServerDate.AddSeconds(1);
            }
        }

        /// <summary>
        /// 检查数据库连接,同时取服务器时间
        /// </summary>
        public virtual void CheckDataBaseStatus()
        {
            var db = app.RuntimeInfo.GlobalDB;
            var date = db?.GetDate();
            MainWindowViewModel.DataBaseIsConnected = date != null;
            MainWindowViewModel.ServerDate = date ?? DateTime.Now;
            MainWindowViewModel.DatabaseInfo = db?.DatabaseInfo;
        }

        /// <summary>
        /// 增加子界面
        /// </summary>
        public void AddChildWindow(BaseUctFrm uct, bool canClose = true)
        {
            MainView.AddChildWindow(uct, canClose);
        }

        /// <summary>
        /// 选中已打开的界面
        /// </summary>
        public bool SelectItem(string path)
        {
            return MainView?.SelectItem(path) ?? false;
        }

        /// <summary>
        /// 关闭子界面
        /// </summary>
        public bool CloseChild(BaseUctFrm uct)
        {
            return MainView?.CloseChild(uct) ?? false;
        }

        private void ShowChild(Func<BaseUctFrm> create, string title)
        {
            if (SelectItem(title))
            {
                return;
            }
            var uct = create();
            uct.ID = title;
            uct.Title = title;
            uct.Tag = this;
            AddChildWindow(uct);
        }

        private void ShowDialog(FrameworkElement content, string title)
        {
            new WrapWindow() { Title = title, Content = content, Owner = this, Icon = Icon, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
        }
    }
}
