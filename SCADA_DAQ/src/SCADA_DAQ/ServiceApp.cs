using log4net;
using log4net.Repository.Hierarchy;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.Sqlite;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.LoggerHelper;
using SCADA.CommonLib.Runtime;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core;
using SCADA_DAQ.Plugin.Core.Service;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SCADA_DAQ
{
    /// <summary>
    /// 程序的运行环境(无界面):加载配置,建立数据库,启动服务宿主。提示消息写入日志。
    /// </summary>
    public class ServiceApp : IApp
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ServiceApp));

        public const string ProductKey = "SCADA_DAQ";

        /// <summary>
        /// 单例模式的锁: 程序目录下的锁文件, 服务停止或进程结束时释放
        /// </summary>
        private FileStream instanceLock;

        public ThemeConfig ThemeConfig { get; private set; }

        public SystemConfig SystemConfig { get; private set; }

        public MonitorConfig MonitorConfig { get; private set; }

        public RuntimeInfo RuntimeInfo { get; set; }

        public IServiceHost ServiceHost { get; set; }

        /// <summary>
        /// 重启请求(由入口处理)
        /// </summary>
        public event EventHandler RestartRequested;

        /// <summary>
        /// 数据库文件及脚本所在目录
        /// </summary>
        public string BaseDirectory { get; }

        public ServiceApp() : this(AppDomain.CurrentDomain.BaseDirectory)
        {
        }

        public ServiceApp(string baseDirectory)
        {
            BaseDirectory = baseDirectory;
        }

        /// <summary>
        /// 加载配置与运行信息
        /// </summary>
        public void Init()
        {
            SystemConfig = LoadConfig("SystemConfig", new SystemConfig() { ProductName = ProductKey, ProductTitle = ProductKey, WebServer = "127.0.0.1", WebServerPort = 7888, LogLevel = LogLevel.Info });
            ThemeConfig = LoadConfig("ThemeConfig", new ThemeConfig());
            MonitorConfig = LoadConfig("MonitorConfig", new MonitorConfig());
            if (string.IsNullOrEmpty(SystemConfig.ComputerTag))
            {
                SystemConfig.ComputerTag = Environment.MachineName;
            }
            // 日志级别: 启动时及修改后设置
            SetLogLevel();
            SystemConfig.PropertyChanged += (s, e) => SetLogLevel();
            // 单例模式: 本目录的程序已在运行时,再次启动立即结束(运行中的程序不受影响)
            if (!LockInstance() && SystemConfig.SingleModel)
            {
                log.Warn("程序已在运行,本次启动结束");
                Environment.Exit(0);
            }

            // 日志数据库: log4net 的 LogDB 写入 Log 表,日志查询界面读取,两者都按工作目录下的 Data/logdb.db
            Directory.CreateDirectory("Data");
            var logDbResult = new SQLiteDB("Data", "logdb.db").SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(BaseDirectory, "Database", "LogDB.sql")));
            if (!logDbResult.IsSucceed)
            {
                log.Error($"创建日志数据库失败:{logDbResult.ErrorMessage}");
            }

            var dataBaseResource = XmlUserConfig.GetUserCfg("App.DataBaseResource", new ObservableCollection<DataBaseConfig>()
            {
                new DataBaseConfig(){ResourceName="Default",DBType=DatabaseType.Sqlite,FilePath=Path.Combine(BaseDirectory,"LocalApp.db")},
                new DataBaseConfig(){ResourceName="SysDB",DBType=DatabaseType.Sqlite,FilePath=Path.Combine(BaseDirectory,"Global.db")},
                new DataBaseConfig(){ResourceName="AlarmDB",DBType=DatabaseType.Sqlite,FilePath=Path.Combine(BaseDirectory,"Alarm.db")},
            });
            var computerId = SystemHelper.GetNetworkCardMac(false).FirstOrDefault() ?? Environment.MachineName;
            RuntimeInfo = new RuntimeInfo()
            {
                LocalAppDB = new LocalDB.DIL.DILDBV1(OpenDB(dataBaseResource, "App.DataBaseConfig", "Default", "LocalApp.sql")),
                GlobalDB = new DIL.DILDBV1(OpenDB(dataBaseResource, "App.DataBaseConfig.System", "SysDB", "Global.sql")),
                AlarmDB = new DIL.DILDBV1(OpenDB(dataBaseResource, "App.DataBaseConfig.Alarm", "AlarmDB", "Global.sql")),
                ProductId = ProductKey,
                ProductName = SystemConfig.ProductName,
                ComputerId = computerId,
                ClientId = Guid.NewGuid().ToString(),
                SessionId = Guid.NewGuid().ToString(),
                HostName = Environment.MachineName,
                StartTime = DateTime.Now,
                UidVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                DllNameMatch = "SCADA*.dll",
                PuginPaths = "Plugins",
                MenuNameMatch = "UctFrm",
                HelpDocPath = Path.Combine(BaseDirectory, "Content", "Help", "index.html"),
            };
            // 班次: 系统设置的班次表中启用的班次(有时)替换默认的白班、夜班
            var classes = ((DIL.DILDBV1)RuntimeInfo.GlobalDB).App_Classes.GetData<DBModel.App_Classes>(t => t.ClassType_Int == 2 && t.IsEnable_Bit, null);
            if (classes.Count > 0)
            {
                Schedual.Instance.Classes = classes.Select(t => new WorkShift(TimeSpan.Parse(t.StartTime_Str), TimeSpan.Parse(t.EndTime_Str), t.ClassesName_Str) { ClassesType = t.ClassType_Int }).ToList();
            }
        }

        /// <summary>
        /// 设置的日志级别作为 log4net 根日志的级别(None 为 OFF)
        /// </summary>
        private void SetLogLevel()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.Level = hierarchy.LevelMap[SystemConfig.LogLevel == LogLevel.None ? "OFF" : SystemConfig.LogLevel.ToString()];
        }

        /// <summary>
        /// 锁定程序目录下的锁文件; 另一进程已锁定时返回 false
        /// </summary>
        private bool LockInstance()
        {
            try
            {
                instanceLock = new FileStream(Path.Combine(BaseDirectory, ProductKey + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                instanceLock.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// 读取配置,修改后自动保存
        /// </summary>
        private static T LoadConfig<T>(string cfgName, T defaultValue) where T : ObservableObject
        {
            var config = XmlUserConfig.GetUserCfg(cfgName, defaultValue);
            config.PropertyChanged += (s, e) => XmlUserConfig.SetUserCfg(cfgName, config);
            return config;
        }

        /// <summary>
        /// 按选择的数据库配置打开数据库;SQLite文件不存在时用脚本建立
        /// </summary>
        private BaseDB OpenDB(ObservableCollection<DataBaseConfig> resource, string selectorName, string defaultConfig, string schemaFile)
        {
            var selector = XmlUserConfig.GetUserCfg(selectorName, new DatabaseSelector() { CurrentDataBaseConfig = defaultConfig });
            var config = resource.FirstOrDefault(t => t.ResourceName == selector.CurrentDataBaseConfig) ?? resource.First(t => t.ResourceName == defaultConfig);
            var isNew = config.DBType == DatabaseType.Sqlite && !File.Exists(config.FilePath);
            var db = config.GetDB();
            if (isNew)
            {
                var result = db.SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(BaseDirectory, "Database", schemaFile)));
                if (result.IsSucceed)
                {
                    log.Info($"已创建数据库:{config.FilePath}");
                }
                else
                {
                    log.Error($"创建数据库失败:{config.FilePath},{result.ErrorMessage}");
                }
            }
            return db;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public bool Start()
        {
            JalvevikCoreManage.AppRuntime = this;
            ServiceHost = Plugin.Core.Service.ServiceHost.Instance;
            return Plugin.Core.Service.ServiceHost.Instance.Start(this);
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void Stop()
        {
            ServiceHost?.Stop();
            instanceLock?.Dispose();
        }

        public void Restart(bool runAsAdmin)
        {
            log.Info("程序重启");
            RestartRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Restart()
        {
            Restart(false);
        }

        public void ReLoadLicense()
        {
            log.Warn("未找到许可证校验模块,许可状态:" + SCADA.CommonLib.License.LicenseType.NoLicense);
        }

        public void ShowToast(object message, ControlStyle toastType = ControlStyle.Default, int showTime = 2000)
        {
            Log(toastType, message);
        }

        public void ShowShortToast(object message, ControlStyle toastType = ControlStyle.Default)
        {
            Log(toastType, message);
        }

        public void ShowLongToast(object message, ControlStyle toastType = ControlStyle.Default)
        {
            Log(toastType, message);
        }

        public void ShowTrayMessage(string title, string message, ControlStyle messageType = ControlStyle.Info)
        {
            Log(messageType, $"{title}:{message}");
        }

        private static void Log(ControlStyle style, object message)
        {
            switch (style)
            {
                case ControlStyle.Danger: log.Error(message); break;
                case ControlStyle.Warning: log.Warn(message); break;
                default: log.Info(message); break;
            }
        }
    }
}
