/*
 * The system settings panel. It builds AutoView editors for theme, system, database and monitor
 * settings, taken from the application's IApp configuration objects and from persisted parameter
 * items. Before the editors are built, the constructor syncs the autostart and shortcut flags with
 * the real OS state and fills the font option lists. The change handlers are attached last, so
 * this initial syncing triggers no OS actions. Later edits to those flags create or remove
 * autostart and the desktop shortcut. Monitor changes register or unregister this executable with
 * the watchdog. The three database selectors share one persisted resource list, and their commands
 * open either the resource manager or a single config editor.
 */
using SCADA_DAQ.Plugin.Core.WatchDog;
using SCADA.CommonLib;
using SCADA.CommonLib.Runtime;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.HeaderUserContent
{
    /// <summary>
    /// UctSystemSetting.xaml 的交互逻辑
    /// </summary>
    public partial class UctSystemSetting : UserControl
    {
        /// <summary>
        /// 选择当前数据库配置
        /// </summary>
        AutoSaveParameterItem<DatabaseSelector> CurrentDataBase = AutoSaveParameterItem.Create("App.DataBaseConfig", new DatabaseSelector { CurrentDataBaseConfig = "Default" });
        /// <summary>
        /// 选择系统数据库配置
        /// </summary>
        AutoSaveParameterItem<DatabaseSelector> SystemDataBase = AutoSaveParameterItem.Create("App.DataBaseConfig.System", new DatabaseSelector { CurrentDataBaseConfig = "SysDB" });
        /// <summary>
        /// 选择警报数据库配置
        /// </summary>
        AutoSaveParameterItem<DatabaseSelector> AlarmDataBase = AutoSaveParameterItem.Create("App.DataBaseConfig.Alarm", new DatabaseSelector { CurrentDataBaseConfig = "AlarmDB" });

        /// <summary>
        /// The one list of database connection resources, given to all three selectors and to the
        /// resource manager. An edit made in one view is therefore the same data seen by the
        /// others.
        /// </summary>
        AutoSaveParameterItem<ObservableCollection<DataBaseConfig>> dataBaseResource = AutoSaveParameterItem.Create("App.DataBaseResource", new ObservableCollection<DataBaseConfig>());

        public UctSystemSetting()
        {
            this.InitializeComponent();
            IApp app = Application.Current as IApp;
            // The flags are read back from the OS rather than trusted from saved config. This runs
            // before the PropertyChanged handler is attached below, so these assignments do not
            // call SetMeAutoStart or CreateDesktopQuick.
            app.SystemConfig.AutomaticStart = SCADA.CommonCtrl.WpfHelper.WindowsHelper.IsExistsAutomitacStart(out _);
            app.SystemConfig.CreateDesktopShortcut = WindowsHelper.IsExistsDesktopQuickLink(out _);

            // The option dictionaries are filled before the theme AutoView is created, so its
            // editors have their choices when built.
            app.ThemeConfig.FontSizeSrc = GetFontSize();
            app.ThemeConfig.FontWeightSrc = GetFontWeight();
            app.ThemeConfig.FontNameSrc = GetFontSource();
            gp_theme.Content = new AutoView(app.ThemeConfig, new string[] { "ThemeName", "ThemeColors", "FontName", "FontSize", "FontWeight", "Language"});

            gp_syscfg.Content = new AutoView(app.SystemConfig, new string[] {"ComputerTag", "LogLevel",  "CycleTime", "SingleModel",
                "AutomaticStart", "CreateDesktopShortcut", "ExitTip", "WindowSize", "ExcuteModel","DeviceCfgFile","StartupModel"});

            //数据库设置的相关配置
            CurrentDataBase.Value.DataBaseConfigResource = dataBaseResource.Value;
            // The edit command is shown as an icon only and opens the resource manager for this
            // selector. The config command opens the settings dialog for whichever resource name
            // is selected when it runs. The same pattern repeats for the system and alarm
            // selectors.
            CurrentDataBase.Value.DataBaseEditCommand = new DelegateCommand(
                () => DataBaseEdting(CurrentDataBase.Value), () => true)
            { Icon = ((SCADA.CommonCtrl.WpfHelper.NormalIcon)"LinkPlus").Icon, DisplayModel = DisplayModel.IconOnly };
            CurrentDataBase.Value.DataBaseConfigCommand = new DelegateCommand(
                 () => DataBaseConfig(CurrentDataBase.Value.CurrentDataBaseConfig), () => true)
            { Icon = ((SCADA.CommonCtrl.WpfHelper.NormalIcon)"DatabaseCogOutline").Icon };
            gp_dbcfg.Content = new AutoView(CurrentDataBase.Value, 2);

            SystemDataBase.Value.DataBaseConfigResource = dataBaseResource.Value;
            SystemDataBase.Value.DataBaseEditCommand = new DelegateCommand(
                () => DataBaseEdting(SystemDataBase.Value), () => true)
            { Icon = ((SCADA.CommonCtrl.WpfHelper.NormalIcon)"LinkPlus").Icon, DisplayModel = DisplayModel.IconOnly };
            SystemDataBase.Value.DataBaseConfigCommand = new DelegateCommand(
                 () => DataBaseConfig(SystemDataBase.Value.CurrentDataBaseConfig), () => true)
            { Icon = ((SCADA.CommonCtrl.WpfHelper.NormalIcon)"DatabaseCogOutline").Icon };
            gp_sysdb.Content = new AutoView(SystemDataBase.Value, 2);

            AlarmDataBase.Value.DataBaseConfigResource = dataBaseResource.Value;
            AlarmDataBase.Value.DataBaseEditCommand = new DelegateCommand(
                () => DataBaseEdting(AlarmDataBase.Value), () => true)
            { Icon = ((SCADA.CommonCtrl.WpfHelper.NormalIcon)"LinkPlus").Icon, DisplayModel = DisplayModel.IconOnly };
            AlarmDataBase.Value.DataBaseConfigCommand = new DelegateCommand(
                 () => DataBaseConfig(AlarmDataBase.Value.CurrentDataBaseConfig), () => true)
            { Icon = ((SCADA.CommonCtrl.WpfHelper.NormalIcon)"DatabaseCogOutline").Icon };
            gp_alarmdb.Content = new AutoView(AlarmDataBase.Value, 2);

            //看护模块看门狗设置
            gp_Monitor.Content = new AutoView(app.MonitorConfig, new string[] {"UseMonitor", "Interval", "CpuLimit", "MemoryLimit"})
            { ContentWidth = 160, MaxTitleWidth = 110 };
            //事件关联
            app.SystemConfig.PropertyChanged += SystemConfig_PropertyChanged;
            app.MonitorConfig.PropertyChanged += MonitorConfig_PropertyChanged;

        }

        /// <summary>
        /// Resends the monitor settings to the watchdog. The model carries the CPU and memory
        /// limits, the interval and the entry assembly's path.
        /// </summary>
        private async void MonitorConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IApp app = Application.Current as IApp;
            // A change to UseMonitor always passes. CpuLimit or MemoryLimit changes pass only
            // while monitoring is on, and Interval changes alone never do. Example: with
            // monitoring off, raising CpuLimit does nothing until UseMonitor is switched on.
            if (e.PropertyName == nameof(MonitorConfig.UseMonitor) || 
                (app.MonitorConfig.UseMonitor && 
                (e.PropertyName == nameof(MonitorConfig.CpuLimit) || e.PropertyName == nameof(MonitorConfig.MemoryLimit))))
            {        
                MonitorModel monitorModel = new MonitorModel()
                {
                    CPULimit = (decimal)app.MonitorConfig.CpuLimit,
                    MemoryLimit = (decimal)app.MonitorConfig.MemoryLimit,
                    TargetPath = System.Reflection.Assembly.GetEntryAssembly().Location,
                    Interval = app.MonitorConfig.Interval
                };
                // sender is the same MonitorConfig the handler was attached to in the constructor.
                // Its current UseMonitor decides between registering and unregistering.
                if (((MonitorConfig)sender).UseMonitor)
                {                
                   await WatchDogHelper.RegisterWatchDogAsync( monitorModel);
                }
                else
                {
                    WatchDogHelper.UnRegisterWatchDogAsync(monitorModel);
                }
            }
        }
        private void SystemConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each flag maps straight to an OS action: autostart follows the new value, and the
            // shortcut is created when true and deleted when false. Other property names are
            // ignored.
            if (e.PropertyName == nameof(SystemConfig.AutomaticStart))
            {
                SCADA.CommonCtrl.WpfHelper.WindowsHelper.SetMeAutoStart(((SystemConfig)sender).AutomaticStart);
                return;
            }
            if (e.PropertyName == nameof(SystemConfig.CreateDesktopShortcut))
            {
                if (((SystemConfig)sender).CreateDesktopShortcut)
                {
                    SCADA.CommonCtrl.WpfHelper.WindowsHelper.CreateDesktopQuick();
                }
                else
                {
                    SCADA.CommonCtrl.WpfHelper.WindowsHelper.DeleteDesktopQuick();
                }
                return;
            }
        }

        /// <summary>
        /// 编辑数据库配置
        /// </summary>
        /// <param name="selector"></param>
        public void DataBaseEdting(DatabaseSelector selector)
        {
            // The manager edits the shared resource list directly, so its changes are visible to
            // every selector.
            UctDatabaseResourceManage uct = new UctDatabaseResourceManage(dataBaseResource.Value);
            uct.CurrentConfig = dataBaseResource.Value.FirstOrDefault(t => t.ResourceName == selector.CurrentDataBaseConfig);
            // If the selector's name matches no resource, the first resource is used. With an
            // empty list, CurrentConfig stays null.
            if (uct.CurrentConfig == null) uct.CurrentConfig = dataBaseResource.Value.FirstOrDefault();
            // 在标签页中打开
            BaseUctFrm parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
            // Inside a BaseUctFrm the manager opens as that frame's child window; otherwise it
            // gets its own modal window.
            if (parent != null)
            {
                parent.ShowChildWindow(uct, "数据库资源管理");
            }
            else
            {
                Window window = new Window
                {
                    Content = uct,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Title = "数据库资源管理",
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                window.ShowDialog();
            }
        }

        /// <summary>
        /// 设置当前数据库配置
        /// </summary>
        /// <param name="configName"></param>
        public void DataBaseConfig(string configName)
        {
            DataBaseConfig config = dataBaseResource.Value.FirstOrDefault(t => t.ResourceName == configName);
            // An unknown or empty name opens nothing.
            if (config == null)
            {
                return;
            }
            DataBaseConfigViewModel model = new DataBaseConfigViewModel(config);           

            Window view = new Window
            {
                Content = new AutoView(model),
                SizeToContent = SizeToContent.Width,
                Height = 320,
                FontSize = 14,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            // Every property change on the view model saves at once, so there is no separate
            // confirm step. The handler is attached before ShowDialog because that call blocks
            // until the window closes.
            model.PropertyChanged += DatabaseConfigViewModel_PropertyChanged;
            view.ShowDialog();
        }

        private void DatabaseConfigViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((DataBaseConfigViewModel)sender).Save();
        }
        /// <summary>
        /// 自动获取系统字体列表
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetFontSource()
        {
            // Keys and values are both the family name. Dictionary.Add throws if a name appears
            // twice.
            Dictionary<string, string> family = new Dictionary<string, string>();
            var fonts = new InstalledFontCollection();
            foreach (var fontFamilyname in fonts.Families)
            {
                family.Add(fontFamilyname.Name.ToString(), fontFamilyname.Name.ToString());
            }
            return family;
        }
        Dictionary<double, double> GetFontSize()
        {
            Dictionary<double, double> data = new Dictionary<double, double>();
            string[] name = new string[] { "初号","小初","一号","小一","二号","小二", "三号", "小三", "四号", "小四", "五号", "小五", "六号", "小六", "七号", "八号" };
            // The size array is paired with the name array by index; both hold 16 entries.
            double[] size = new double[] { 42, 36, 26, 24, 22, 18, 16, 15, 14, 12, 10.5, 9, 7.5, 6.5, 5.5, 5 };
            for (int i = 0; i < name.Length; i++)
            {
                // Only the numeric sizes are used, as both key and value. Example: index 10 gives
                // the pair 10.5 to 10.5.
                data.Add(size[i], size[i]);
            }
            return data;
        }
        Dictionary<string, int> GetFontWeight()
        {
            // Maps WPF weight names to OpenType numbers, such as Normal 400 and Bold 700. Aliases
            // like ExtraLight and UltraLight get separate keys with the same value.
            Dictionary<string, int> familyStyle = new Dictionary<string, int>();
            familyStyle.Add("ExtraLight", FontWeights.ExtraLight.ToOpenTypeWeight());
            familyStyle.Add("UltraLight", FontWeights.UltraLight.ToOpenTypeWeight());
            familyStyle.Add("Light", FontWeights.Light.ToOpenTypeWeight());
            familyStyle.Add("Normal", FontWeights.Normal.ToOpenTypeWeight());
            familyStyle.Add("Regular", FontWeights.Regular.ToOpenTypeWeight());
            familyStyle.Add("Medium", FontWeights.Medium.ToOpenTypeWeight());
            familyStyle.Add("DemiBold", FontWeights.DemiBold.ToOpenTypeWeight());
            familyStyle.Add("SemiBold", FontWeights.SemiBold.ToOpenTypeWeight());
            familyStyle.Add("Bold", FontWeights.Bold.ToOpenTypeWeight());
            familyStyle.Add("ExtraBold", FontWeights.ExtraBold.ToOpenTypeWeight());
            familyStyle.Add("UltraBold", FontWeights.UltraBold.ToOpenTypeWeight());
            familyStyle.Add("Black", FontWeights.Black.ToOpenTypeWeight());
            familyStyle.Add("Heavy", FontWeights.Heavy.ToOpenTypeWeight());
            familyStyle.Add("ExtraBlack", FontWeights.ExtraBlack.ToOpenTypeWeight());
            familyStyle.Add("UltraBlack", FontWeights.UltraBlack.ToOpenTypeWeight());
            return familyStyle;
        }
    }
}
