/*
 * Stores each configured service as an observable record, with one column per property, plus a
 * query object that filters two of those columns. It also runs a singleton background service that
 * watches for update notices and can install an update. Start builds an MQTT topic from the
 * product name, subscribes to it and hooks a handler. The handler turns each matching JSON payload
 * into an update notice, shows a toast and raises VersionIsUpdated; Stop undoes the subscription.
 * CheckUpdate pings the update server and compares the local and remote UpdateConfiguration. When
 * they differ it can write out the embedded updater, start it, stop other instances and exit this
 * process.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Enums;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core.AutoUpdater;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Core.Service
{
    /// <summary>
    /// Each setter below compares the new value with its backing field and raises OnPropertyChanged
    /// only on a real change, so bound views refresh only when something is edited.
    /// </summary>
    [Table("Sys_Service")]//数据表名
    public class ServiceModel : ObservableObject
    {
        /// <summary>
        /// Unlike the other properties, ID carries neither a Column nor an AutoViewProperty
        /// attribute.
        /// </summary>
        public long ID { get { return _ID; } set { if (value != _ID) { _ID = value; OnPropertyChanged("ID"); } } }
        private long _ID;

        /// <summary>
        /// 服务类型
        /// </summary>
        [AutoViewProperty("服务类型", Icon = "RemixIcon.ReservedLine", StringType = StringType.IsLimited,
            OptionItemsSource = nameof(ServiceTypeSrc), DisplayMemberPath = nameof(ClassDescription.Name),
            SelectedValuePath = nameof(ClassDescription.ClassFullName)
            )]
        [Column]
        public string ServiceType_Str { get { return _ServiceType_Str; } set { if (value != _ServiceType_Str) { _ServiceType_Str = value; OnPropertyChanged("ServiceType_Str"); } } }
        /// <summary>
        /// Holds the ClassFullName of the ClassDescription picked from ServiceTypeSrc, while the
        /// option list shows that entry's Name.
        /// </summary>
        private string _ServiceType_Str;

        /// <summary>
        /// 服务名
        /// </summary>
        [AutoViewProperty("服务名称", Icon = "RemixIcon.ServiceLine")]
        [Column]
        public string ServiceName_Str { get { return _ServiceName_Str; } set { if (value != _ServiceName_Str) { _ServiceName_Str = value; OnPropertyChanged("ServiceName_Str"); } } }
        private string _ServiceName_Str;

        /// <summary>
        /// 启动顺序
        /// </summary>
        [AutoViewProperty("启动顺序", Icon = "Material.OrderNumericAscending")]

        [Column]
        public int StartSquence_Int { get { return _StartSquence_Int; } set { if (value != _StartSquence_Int) { _StartSquence_Int = value; OnPropertyChanged("StartSquence_Int"); } } }
        /// <summary>
        /// A new record starts with a start order of 50 unless the stored row sets another value.
        /// </summary>
        private int _StartSquence_Int = 50;

        /// <summary>
        /// 启动延迟
        /// </summary>
        [AutoViewProperty("启动延迟", Icon = "Material.TimerSandEmpty")]

        [Column]
        public int StartDelay_Int { get { return _StartDelay_Int; } set { if (value != _StartDelay_Int) { _StartDelay_Int = value; OnPropertyChanged("StartDelay_Int"); } } }
        /// <summary>
        /// Default start delay is 100; the unit is decided by whatever reads this value.
        /// </summary>
        private int _StartDelay_Int = 100;

        /// <summary>
        /// 服务描述
        /// </summary>
        [AutoViewProperty("服务描述", Icon = "Material.MessageOutline")]
        [Column]
        public string ServiceDescribe_Str { get { return _ServiceDescribe_Str; } set { if (value != _ServiceDescribe_Str) { _ServiceDescribe_Str = value; OnPropertyChanged("ServiceDescribe_Str"); } } }
        private string _ServiceDescribe_Str;

        /// <summary>
        /// 服务配置
        /// </summary>
        [AutoViewProperty("服务参数", Icon = "Material.TextBoxOutline")]
        [Column]
        public string ServiceConfig_Str { get { return _ServiceConfig_Str; } set { if (value != _ServiceConfig_Str) { _ServiceConfig_Str = value; OnPropertyChanged("ServiceConfig_Str"); } } }
        private string _ServiceConfig_Str;

        /// <summary>
        /// 是否启用
        /// </summary>
        [AutoViewProperty("是否启用", Icon = "Material.CheckboxOutline")]
        [Column]
        public bool IsEnable_Bit { get { return _IsEnable_Bit; } set { if (value != _IsEnable_Bit) { _IsEnable_Bit = value; OnPropertyChanged("IsEnable_Bit"); } } }
        private bool _IsEnable_Bit;

        /// <summary>
        /// 服务启动时间
        /// </summary>
        [AutoViewProperty("启动时间", PropertyKind = AutoViewPropertyKind.Table)]

        [Column]
        public DateTime StartTime_Dt { get { return _StartTime_Dt; } set { if (value != _StartTime_Dt) { _StartTime_Dt = value; OnPropertyChanged("StartTime_Dt"); } } }
        private DateTime _StartTime_Dt;

        /// <summary>
        /// 服务状态
        /// </summary>
        [AutoViewProperty("服务状态", PropertyKind = AutoViewPropertyKind.Table)]
        [Column]
        public string ServiceState_Str {
            get { return _ServiceState_Str; }
            set
            {
                // String inequality compares content, so assigning an equal string raises no
                // change event.
                if (value != _ServiceState_Str)
                {
                    _ServiceState_Str = value;
                    OnPropertyChanged("ServiceState_Str");
                }
            }
        }
        private string _ServiceState_Str;

        /// <summary>
        /// 服务消息
        /// </summary>
        [AutoViewProperty("消息", PropertyKind = AutoViewPropertyKind.Table)]

        [Column]
        public object ServiceMessage_Str { get { return _ServiceMessage_Str; } set { if (value != _ServiceMessage_Str) { _ServiceMessage_Str = value; OnPropertyChanged("ServiceMessage_Str"); } } }
        /// <summary>
        /// The field is typed object, so the != in the setter compares references; assigning an
        /// equal but separately boxed value still raises a change event.
        /// </summary>
        private object _ServiceMessage_Str;
        /// <summary>
        /// Has no Column attribute; it only supplies the option list that ServiceType_Str names
        /// through OptionItemsSource.
        /// </summary>
        public List<ClassDescription> ServiceTypeSrc { get; set; }
    }


    /// <summary>
    /// Filter criteria for service records; each property maps to the column of the same name with
    /// a Like operator.
    /// </summary>
    public class ServiceQuery : BaseQuery
    {

        public ServiceQuery()
        {

        }

        /// <summary>
        /// 服务类型
        /// </summary>
        [AutoViewProperty("服务类型", Icon = "RemixIcon.ReservedLine")]
        [Query("ServiceType_Str", QueryOperator.Like)]
        public string ServiceType_Str { get { return _ServiceType_Str; } set { if (value != _ServiceType_Str) { _ServiceType_Str = value; OnPropertyChanged("ServiceType_Str"); } } }
        private string _ServiceType_Str;

        /// <summary>
        /// 服务名
        /// </summary>
        [AutoViewProperty("服务名称", Icon = "RemixIcon.ServiceLine")]
        [Query("ServiceName_Str", QueryOperator.Like)]
        public string ServiceName_Str { get { return _ServiceName_Str; } set { if (value != _ServiceName_Str) { _ServiceName_Str = value; OnPropertyChanged("ServiceName_Str"); } } }
        private string _ServiceName_Str;
    }

    /// <summary>
    /// Singleton service that listens for update notices on an MQTT topic and also performs
    /// on-demand update checks against the update server.
    /// </summary>
    [DisplayName("版本检查")]
    [Description("后台检查")]
    public class VersionCheckService : SCADA.CommonLib.Service.BaseService
    {
        /// <summary>
        /// Set both by the Instance getter and by the private constructor, so the first
        /// construction becomes the shared instance.
        /// </summary>
        private static VersionCheckService _instance;
        public event EventHandler VersionIsUpdated;
        public override ObservableObject ServiceConfig { get; set; }
        /// <summary>
        /// A null ConfigType means this service exposes no configuration model type.
        /// </summary>
        public override Type ConfigType => null;
        /// <summary>
        /// The instance is created on first access and reused after that.
        /// </summary>
        public static VersionCheckService Instance => _instance ?? (_instance = new VersionCheckService());
        public string VersionCheckTopic { get; private set; }
        private VersionCheckService()
        {
            _instance = this;
        }
        public override bool Start()
        {
            // The topic is keyed by product name; for a product named "X" the topic is
            // "DAQ_Update/X".
            VersionCheckTopic = "DAQ_Update/" + AppRuntime.RuntimeInfo.ProductName;
            MqttService.Instance?.Subscribe(new List<string>() { VersionCheckTopic });
            MqttService.Instance.MessageReceived += Instance_MessageReceived;
            return base.Start();
        }

        /// <summary>
        /// Unsubscribes from the same topic Start built and detaches the handler, but only when an
        /// MQTT service instance exists.
        /// </summary>
        public override bool Stop()
        {
            if (MqttService.Instance != null)
            {
                MqttService.Instance?.UnSubscribe(new List<string>() { VersionCheckTopic });
                MqttService.Instance.MessageReceived -= Instance_MessageReceived;
            }
            return base.Stop();
        }

        /// <summary>
        /// The MQTT service raises this event for every received message, so the topic check
        /// filters out everything except this product's update notices.
        /// </summary>
        private async void Instance_MessageReceived(object sender, MQTTnet.Client.MqttApplicationMessageReceivedEventArgs e)
        {
            if (e.ApplicationMessage.Topic == VersionCheckTopic)
            {
                // The payload bytes are decoded as UTF-8 JSON into an UpdateConfiguration, whose
                // version and update text go into the toast.
                UpdateConfiguration updateConfiguration = JsonHelper.JsonDeserialize<UpdateConfiguration>(Encoding.UTF8.GetString(e.ApplicationMessage.PayloadSegment.ToArray()));
                AppRuntime.ShowLongToast("产品已更新:" + updateConfiguration.MainFileVersion + "\r\n更新内容:" + updateConfiguration.UpdateContent, SCADA.CommonLib.ControlStyle.Warning);
                // Subscribers are notified only after the toast has been shown.
                VersionIsUpdated?.Invoke(this, new EventArgs());
            }
            // Awaits an already completed task, so the handler finishes synchronously.
            await Task.CompletedTask;
        }

        #region 自动更新程序

        /// <summary>
        /// Persisted flag under the key "App.DatabaseNeedRest", defaulting to false; CheckUpdate
        /// sets it just before the process exits for an update.
        /// </summary>
        public static SCADA.CommonLib.AutoSaveParameterItem<bool> NeedResetDatabase = SCADA.CommonLib.AutoSaveParameterItem.Create<bool>("App.DatabaseNeedRest", false, false);
        /// <summary>
        /// Runs on a task. It returns false when the server host is unreachable or its URL is
        /// invalid, and false when there is no difference. It returns true when a difference is
        /// found and autoLoadFile is false; with autoLoadFile true the process exits instead of
        /// returning.
        /// </summary>
        public Task<bool> CheckUpdate(SCADA.CommonLib.IApp app, bool autoLoadFile = true)
        {
            return Task.Factory.StartNew(() =>
            {
                // Loaded outside the try block, so an exception here is not caught and surfaces
                // through the returned task.
                UpdateConfiguration localConfig = UpdateConfiguration.Load(UpdateConfiguration.ConfigurationPath, app);
                try
                {
                    using (Ping ping = new Ping())
                    {
                        var host = new Uri(localConfig.Server).Host;
                        // Waits up to 1000 ms for a reply before treating the server as
                        // unavailable.
                        if (ping.Send(host, 1000).Status != IPStatus.Success)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }


                var productId = AppRuntime.RuntimeInfo.ProductId;

                if (CheckUpdateInfo(productId, localConfig))
                {
                    if (autoLoadFile)
                    {
                        //启动更新程序
                        //1,结束运行的更新程序进程
                        Process[] myProcesses = Process.GetProcessesByName("SCADA_DAQ.Updater");
                        // Running updater processes are killed before their executable file is
                        // overwritten below.
                        foreach (Process myProcess in myProcesses)
                        {
                            myProcess.Kill();
                        }
                        //保证在程序隔离目录最外层的SCADA_DAQ.Updater.exe是最新版本
                        string exePath = AppDomain.CurrentDomain.BaseDirectory + "SCADA_DAQ.Updater.exe";
                        Assembly stemThisAssm = Assembly.GetExecutingAssembly();
                        // The updater is embedded as a zip resource whose name is this assembly's
                        // name followed by ".Resource.SCADA_DAQ.Updater.zip".
                        var stemStream =
                            stemThisAssm.GetManifestResourceStream(stemThisAssm.GetName().Name + ".Resource.SCADA_DAQ.Updater.zip");
                        using (stemStream)
                        {
                            FileHelper.EnsureDirectoryExist(exePath);
                            // Only the first entry extracted from the archive is written out as
                            // the updater executable.
                            var bytes = ZipHelper.UnZip(stemStream, null)[0];
                            // FileMode.Create replaces any existing file at this path.
                            using (System.IO.FileStream fs = new System.IO.FileStream(exePath, System.IO.FileMode.Create))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Close();
                            }

                        }
                        // The updater receives the app name and the server URL as two
                        // space-separated arguments.
                        Process.Start(exePath, localConfig.AppName + " " + localConfig.Server);
                        //更新完成,直接将数据库标记为需要升级
                        NeedResetDatabase.Value = localConfig.NeedResetDataBase;
                        var processName = Assembly.GetExecutingAssembly().GetName().Name;
                        Process[] otherProcesses = Process.GetProcessesByName(processName);
                        int currentProcessId = Process.GetCurrentProcess().Id;
                        foreach (Process process in otherProcesses)
                        {
                            // The current process is skipped so it can finish and exit itself;
                            // kill failures on other instances are ignored.
                            if (process.Id != currentProcessId)
                                try
                                {
                                    process.Kill();
                                }
                                catch (Exception)
                                {

                                }

                        }
                        // Ends the process with exit code 12 once the updater has been started.
                        Environment.Exit(12);
                    }
                    return true;
                }
                return false;
            });

        }
        /// <summary>
        ///  检查版本号等是否发生变动
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="localConfig"></param>
        private bool CheckUpdateInfo(string productId, UpdateConfiguration localConfig)
        {

            // Spaces become underscores, so "My App" yields the key "My_App" used in both the
            // saved config and the download path.
            string nameKey = productId.Replace(" ", "_");
            // A config belonging to another product is replaced by a fresh one named for this
            // product, with the entry assembly's executable as start-up path, and saved.
            if (localConfig.AppName != nameKey)
            {
                localConfig = new UpdateConfiguration
                {
                    AppName = nameKey,
                    StartUpPath = Assembly.GetEntryAssembly()?.GetName()?.Name + ".exe", //当前进行的名称
                };
                localConfig.Save();
            }
            using (var client = new WebClient())
            {
                UpdateConfiguration ServerConfig = null;
                //获取线上的版本号
                try
                {
                    // For key "My_App" this requests Server +
                    // "Down?name=Updates\My_App\UpdateConfiguration.xml".
                    var bytes = client.DownloadData(localConfig.Server + "Down?name=Updates\\" + nameKey + "\\UpdateConfiguration.xml");
                    if (bytes != null && bytes.Length > 0)
                    {
                        ServerConfig = XmlUtil.Deserialize<UpdateConfiguration>(Encoding.UTF8.GetString(bytes));
                        localConfig.NeedResetDataBase = ServerConfig.NeedResetDataBase;//是否需要重置
                    }
                    else
                    {
                        // An empty response counts as no update, as does any download or parse
                        // error below.
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                if (ServerConfig != null)
                {
                    // Any difference counts as an update: a different ClientVersion string or a
                    // different number of listed files. No ordering of versions is checked.
                    if (localConfig.ClientVersion != ServerConfig.ClientVersion || localConfig.FileList.Count != ServerConfig.FileList.Count)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Loads the local config through AppRuntime rather than the app argument. It compares the
        /// raw ProductId without replacing spaces, and on a mismatch saves a fresh config whose
        /// start-up path comes from the executing assembly.
        /// </summary>
        public void GetLocalMainFileConfig(SCADA.CommonLib.IApp app, out UpdateConfiguration localConfig)
        {
            localConfig = UpdateConfiguration.Load(UpdateConfiguration.ConfigurationPath, AppRuntime);
            if (localConfig.AppName != AppRuntime.RuntimeInfo.ProductId)
            {
                localConfig = new UpdateConfiguration
                {
                    AppName = AppRuntime.RuntimeInfo.ProductId,
                    StartUpPath = Assembly.GetExecutingAssembly().GetName().Name + ".exe", //当前进行的名称
                };
                localConfig.Save();
            }
        }

        #endregion
    }
}
