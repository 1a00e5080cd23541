using log4net;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Enums;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Runtime;
using SCADA.CommonLib.Service;
using SCADA.CommonCtrl.WpfHelper;
using SCADA_DAQ.Plugin.CoreUI;
using SysManage.User;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ
{
    /// <summary>
    /// 界面程序: 配置、数据库、运行信息与服务交给 ServiceApp; 合并界面资源, 登录后显示设置选择的主窗体。
    /// 不公开: 服务宿主只扫描公开类型, Mono 没有 WPF, 无法加载派生自 WPF 的类型。
    /// </summary>
    internal class App : Application, IApp
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// 主窗体的选择(用户配置项): 007 的主窗体类名
        /// </summary>
        public const string MainWindowCfg = "App.MainWindow";

        private readonly ServiceApp serviceApp = new ServiceApp();
        private readonly string[] args;
        private string loginName;
        private string loginPassWord;

        public App(string[] args)
        {
            this.args = args;
        }

        public ThemeConfig ThemeConfig => serviceApp.ThemeConfig;

        public SystemConfig SystemConfig => serviceApp.SystemConfig;

        public MonitorConfig MonitorConfig => serviceApp.MonitorConfig;

        public RuntimeInfo RuntimeInfo { get => serviceApp.RuntimeInfo; set => serviceApp.RuntimeInfo = value; }

        public IServiceHost ServiceHost { get => serviceApp.ServiceHost; set => serviceApp.ServiceHost = value; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            serviceApp.Init();
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/SCADA.CommonCtrl;component/Themes/Generic.xaml", UriKind.Relative) });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/SCADA_DAQ.Plugin.CoreUI;component/Themes/Generic.xaml", UriKind.Relative) });

            var user = new User(RuntimeInfo.GlobalDB as BaseDB);
            user.TryLoginHandler = () => Login(user);
            user.PassWordReviseHandler = () => RevisePassWord(user);
            RuntimeInfo.User = user;

            if (!serviceApp.Start())
            {
                log.Error("服务宿主启动失败");
            }
            if (!Login(user))
            {
                Shutdown();
                return;
            }
            var shell = CreateMainWindow();
            shell.Icon = SystemConfig.Icon.ImageToImageSource() ?? shell.Icon;
            MainWindow = shell;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            // 窗口大小: 最大化, 按设计(Normal), 或显示文字给出的宽x高
            var size = Regex.Match(SystemConfig.WindowSize.Display(), @"(\d+)x(\d+)");
            if (size.Success)
            {
                shell.Width = int.Parse(size.Groups[1].Value);
                shell.Height = int.Parse(size.Groups[2].Value);
            }
            else if (SystemConfig.WindowSize == WindowSize.MaxSize)
            {
                shell.WindowState = WindowState.Maximized;
            }
            // 托盘模式: 主窗体先隐藏, 双击托盘图标显示
            if (SystemConfig.StartupModel == StartupModel.Tary)
            {
                var trayIcon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.Icon.ExtractAssociatedIcon(Process.GetCurrentProcess().MainModule.FileName), Visible = true };
                trayIcon.DoubleClick += (s, ev) =>
                {
                    shell.Show();
                    shell.Activate();
                };
                Exit += (s, ev) => trayIcon.Dispose();
                return;
            }
            shell.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            serviceApp.Stop();
            base.OnExit(e);
        }

        /// <summary>
        /// 建立设置选择的主窗体(MainWindow、MainWindowTabNav、MainWindowMOMNav、MainWindowPADNav、MainWindowPAD1Nav、
        /// MainWindowTopNav、MainWindowTopPADNav), 未知的名称用 MainWindow
        /// </summary>
        private BaseMainWindow CreateMainWindow()
        {
            var name = XmlUserConfig.GetUserCfg(MainWindowCfg, nameof(MainWindow));
            var type = typeof(BaseMainWindow).Assembly.GetType($"{typeof(BaseMainWindow).Namespace}.{name}");
            if (type == null || !typeof(BaseMainWindow).IsAssignableFrom(type))
            {
                log.Warn($"未知的主窗体:{name},使用 {nameof(MainWindow)}");
                type = typeof(Plugin.CoreUI.MainWindow);
            }
            return (BaseMainWindow)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 登录: 输入用户名和密码, 直到登录成功或取消(初始密码时先修改密码再登录)
        /// </summary>
        private bool Login(User user)
        {
            while (true)
            {
                var name = new TextBox { Text = loginName ?? SystemConfig.DefaultUser };
                var passWord = new PasswordBox();
                if (!Prompt("登录", ("用户名", name), ("密码", passWord)))
                {
                    return false;
                }
                loginName = name.Text;
                loginPassWord = passWord.Password;
                if (user.UserLogin(loginName, loginPassWord))
                {
                    log.Info($"用户 {loginName} 已登录");
                    return true;
                }
            }
        }

        /// <summary>
        /// 修改密码(User.UserLogin 遇到初始密码或过短的密码时调用)
        /// </summary>
        private void RevisePassWord(User user)
        {
            while (true)
            {
                var newPassWord = new PasswordBox();
                var confirm = new PasswordBox();
                if (!Prompt($"修改密码:{loginName}", ("新密码", newPassWord), ("确认密码", confirm)))
                {
                    return;
                }
                if (newPassWord.Password != confirm.Password)
                {
                    MessageBox.Show("两次输入的密码不一致");
                }
                else if (user.PassWordRevise(loginName, loginPassWord, newPassWord.Password))
                {
                    MessageBox.Show("密码已修改,请用新密码登录");
                    return;
                }
            }
        }

        /// <summary>
        /// 输入对话框: 每行一个标题和输入框
        /// </summary>
        private bool Prompt(string title, params (string Title, Control Input)[] fields)
        {
            var grid = new Grid { Margin = new Thickness(12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            foreach (var field in fields)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                var label = new TextBlock { Text = field.Title, Margin = new Thickness(0, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(label, grid.RowDefinitions.Count - 1);
                Grid.SetRow(field.Input, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(field.Input, 1);
                field.Input.Margin = new Thickness(0, 4, 0, 4);
                grid.Children.Add(label);
                grid.Children.Add(field.Input);
            }
            var window = new SCADA.CommonCtrl.WpfWindow.FrmInputForm { Title = $"{SystemConfig.ProductTitle} - {title}", Content = grid };
            window.Loaded += (s, e) => fields.First().Input.Focus();
            var ok = window.ShowDialog() == true;
            // WPF 把第一个建立的窗体作为 MainWindow; 登录框关闭后不再作为消息框的所有者
            if (MainWindow == window)
            {
                MainWindow = null;
            }
            return ok;
        }

        public void Restart(bool runAsAdmin)
        {
            log.Info("程序重启");
            var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, string.Join(" ", args.Select(t => $"\"{t}\"")))
            {
                UseShellExecute = true,
                Verb = runAsAdmin ? "runas" : null,
            };
            Shutdown();
            // 先停止服务(释放单例模式的锁), 新的进程才能启动
            serviceApp.Stop();
            Process.Start(start);
        }

        public void Restart()
        {
            Restart(false);
        }

        public void ReLoadLicense()
        {
            serviceApp.ReLoadLicense();
        }

        public void ShowToast(object message, ControlStyle toastType = ControlStyle.Default, int showTime = 2000)
        {
            serviceApp.ShowToast(message, toastType, showTime);
            ShowStatus(message);
        }

        public void ShowShortToast(object message, ControlStyle toastType = ControlStyle.Default)
        {
            serviceApp.ShowShortToast(message, toastType);
            ShowStatus(message);
        }

        public void ShowLongToast(object message, ControlStyle toastType = ControlStyle.Default)
        {
            serviceApp.ShowLongToast(message, toastType);
            ShowStatus(message);
        }

        public void ShowTrayMessage(string title, string message, ControlStyle messageType = ControlStyle.Info)
        {
            serviceApp.ShowTrayMessage(title, message, messageType);
            ShowStatus($"{title}:{message}");
        }

        /// <summary>
        /// 提示显示在主窗体状态栏
        /// </summary>
        private void ShowStatus(object message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MainWindow is BaseMainWindow shell)
                {
                    shell.MainWindowViewModel.StatusMessage = $"{message}";
                }
            }));
        }
    }
}
