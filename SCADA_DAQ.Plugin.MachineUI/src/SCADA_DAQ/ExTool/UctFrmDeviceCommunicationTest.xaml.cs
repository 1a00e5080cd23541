/*
 * Runs a device communication test tool: the user picks a device driver and a link, listens to its
 * registers, watches and charts their values, and writes new ones. The constructor loads the saved
 * device history from history.json, fills the history list on a background task and then restores
 * the last used device through LoadDevice. LoadDevice builds a fresh deviceModel whose property
 * changes run DeviceModel_PropertyChanged, which rebuilds the comm settings panel and applies the
 * driver's default link values. Listening creates the driver on the link from CreateComm and
 * registers it with MachineServer; Stop and closing undo that. The fields deviceModel,
 * baseProtocol, tcpServer and HistoryDeviceList are shared by all handlers, and CommInfo must
 * match CommType before CreateComm runs.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using SCADA;
using SCADA.Comm;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using SCADA.Drive.DL;
using SCADA.OpcDa;
using SCADA.OpcUa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Comm;
using System.Collections.ObjectModel;
using System.Security.Policy;
using SCADA_DAQ.Plugin.MachineUI;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.CommConfig;
using SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool;
using System.Windows.Media.Animation;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA.Attr;
using Path = System.IO.Path;
using System.Windows.Markup.Localizer;
using AlarmConfig = SCADA_DAQ.Plugin.Machine.AlarmConfig;
using System.Runtime.InteropServices.ComTypes;

namespace SCADA_DAQ.ExTool
{
    /// <summary>
    /// 设备通信测试助手 
    /// </summary>
    [UctMenu("设备通信测试助手", Icon = "工具")]
    public partial class UctFrmDeviceCommunicationTest : BaseUctFrm
    {

        /// <summary>
        /// Holds the history devices and annotation groups; the constructor loads it from
        /// history.json and Save writes HistoryDeviceList back into it.
        /// </summary>
        public DeviceCfg Config { get; set; }

        /// <summary>
        /// Backing field for AnnotationGroups; it stays null until the property is first read.
        /// </summary>
        ObservableCollection<AnnotationGroup> _annotationGroups;

        /// <summary>
        /// Built lazily as a copy of Config.AnnotationGroups, so Clear in Btn_Stop_Click empties
        /// this copy and leaves Config's list as it was.
        /// </summary>
        private ObservableCollection<AnnotationGroup> AnnotationGroups
        {
            get
            {
                return _annotationGroups ?? (_annotationGroups = new ObservableCollection<AnnotationGroup>(Config.AnnotationGroups));
            }
        }

        //按厂家排序的字典
        private Dictionary<string, int> CompanySortDic { get; set; } = new Dictionary<string, int>()
        {
            { "三菱电机(Mitsubishi)", 1},
            { "西门子(Siemens)",2 },
            { "欧姆龙(Omron)", 3},
            { "基恩士(Keyence)", 4},
            { "松下(Panasonic)", 5},
            { "台达(Delta)", 6},
            { "永宏(FATEK)", 7},
            { "信捷(XINJIE)", 8},
            { "汇川(Inovance)", 9},
            { "莫迪康(Modicon)", 10},
            { "和泉(IDEC)",  11},
            { "安川电机(Yaskawa)", 12},
            { "罗克韦尔(AllenBradley)", 13},
            { "光洋(Koyo)", 14},
            { "上海英展", 15},
            { "OPC", 16},
            { "阿特拉斯(Atlas)", 17},
            { "扫码枪(BarcodeScanner)", 18},
            { "发那科(Fanuc)", 19},
            { "Others", 100},
        };

        /// <summary>
        /// Default view over the sorted driver list; the constructor groups it by CompanyName and
        /// sets DeviceFilter, and SmartTextBox_TextChanged refreshes it.
        /// </summary>
        ICollectionView deviceCollectionView;
        /// <summary>
        /// The running driver, set by Btn_Listen_Click; Btn_Stop_Click disposes it but leaves the
        /// reference in place until the next listen replaces it.
        /// </summary>
        private BaseDevice baseProtocol;
        private BaseComm comm;
        /// <summary>
        /// Set only when the chosen link is a TcpServer, so Btn_Stop_Click and MainWindow_Closed
        /// can dispose the listening server.
        /// </summary>
        private TcpServer tcpServer;
        /// <summary>
        /// Replaced on every LoadDevice call and shown in gb_DeviceSet; all handlers read the
        /// chosen driver, link and registers from it.
        /// </summary>
        private DeviceModel deviceModel;
        /// <summary>
        /// Gives PlcDrives, which maps a driver's full type name to its type, and CommWays, which
        /// maps a link's full type name to its type.
        /// </summary>
        private DeviceHelper DeviceHelper=DeviceHelper.CreateNew(Application.Current as IApp);
        /// <summary>
        /// Newest first: loaded ordered by LastEditTime descending, and SaveHistory inserts new
        /// entries at index 0.
        /// </summary>
        ObservableCollection<DeviceConfigViewModel> HistoryDeviceList = new ObservableCollection<DeviceConfigViewModel>();
        /// <summary>
        /// Lists, per comm view model type, the properties the AutoView panel shows.
        /// DeviceModel_PropertyChanged looks these up by type with the indexer, so a comm view
        /// model type without an entry throws there.
        /// </summary>
        public Dictionary<Type, string[]> ModelDisplayNames = new Dictionary<Type, string[]>()
        {
            { typeof(HttpCommConfigViewModel), new string[]{"ServerUrl","Method","Timeout"}},
            { typeof(OpcDaCommViewModel),new string[]{"ServerAddress","Name"} },
            { typeof(OpcUaCommViewModel),new string[]{"ServerAddress","UaLoginModel","UserName","Password","OutputLog","LogPath","CertPath","CertKey","Timeout" }},
            { typeof(SerialCommConfigViewModel),new string[]{"PortName","BaudRate","DataBits","Parity","StopBits","Timeout","MinInterval","ShareComm" } },
            { typeof(TcpCommConfigViewModel),new string[]{"IPAddress","Port","LocalIPAddress","LocalPort","Timeout","MinInterval","ShareComm"} }
        };


        public UctFrmDeviceCommunicationTest()
        {
            InitializeComponent();
            try
            {
                // The loading animation stays up until the background task below has restored the
                // last device.
                this.ToolBar.Visibility = Visibility.Collapsed;
                this.Closed += MainWindow_Closed;
                this.AnimationConfig.Show();
                Config = new DeviceCfg();
                Config.Load("history.json");
                // Each saved DeviceConfig becomes a view model, sorted so that the most recently
                // edited device is first in the list.
                HistoryDeviceList = new ObservableCollection<DeviceConfigViewModel>(Config.Devices.Select(t => DeviceConfigViewModel.Create(t)).OrderByDescending(t => t.LastEditTime));
                // Display names are looked up off the UI thread; the list is bound and the last
                // device restored only after this loop ends.
                Task.Factory.StartNew(() =>
                {
                    foreach (var item in HistoryDeviceList)
                    {
                        try
                        {
                            // The driver type is looked up by its stored full name. A protocol
                            // that is not in PlcDrives, or any other failure, is caught below and
                            // the entry keeps no display name but stays in the list.
                            var dAttribute = DeviceHelper.PlcDrives[item.Protocol].GetCustomAttributes(typeof(DisplayNameAttribute), false).FirstOrDefault() as DisplayNameAttribute;
                            if (dAttribute != null)
                            {
                                item.ProtocolDisplayName = dAttribute.DisplayName;
                            }
                            item.PropertyChanged += Item_PropertyChanged;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    // Binding ItemsSource and LoadDevice touch UI elements, so they are marshalled
                    // back to the dispatcher thread.
                    Dispatcher.Invoke(() =>
                    {
                        // LoadDevice receives the UID that SaveHistory stored; with the empty
                        // default no history entry matches and a blank device model is shown.
                        lst_history.ItemsSource = HistoryDeviceList;
                        //加载运行库
                        var assemblyCSVR = Assembly.Load("SCADA");
                        //恢复界面
                        LoadDevice(XmlUserConfig.GetUserCfg("ExTool.CurrentDeviceID", ""));
                        this.AnimationConfig.Hide();
                    });
                });
            }
            catch (Exception ex)
            {
                // A failure in the setup above is only logged; the driver list below is still
                // built.
                Log.Error(ex);
            }
            // Drivers are ordered by their company's rank in CompanySortDic; a company not in the
            // dictionary gets int.MaxValue and sorts after "Others" (100). For example, a rank-2
            // company comes before a rank-16 one, and OrderBy keeps the original order within a
            // company.
            var list = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().PlcDrives.Values.ToList()).OrderBy(t =>
            {
                return (!CompanySortDic.ContainsKey(t.CompanyName)) ? int.MaxValue : CompanySortDic[t.CompanyName];
            });
            Lst_Device.ItemsSource = list;
            // Grouping and filtering go through the default view of the list, which is the view
            // the Lst_Device binding uses.
            deviceCollectionView = CollectionViewSource.GetDefaultView(list);
            deviceCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("CompanyName"));
            deviceCollectionView.Filter = new Predicate<object>(DeviceFilter);
        }
        /// <summary>
        /// Case-sensitive substring match on Name, Description or CompanyName. An empty filter
        /// matches every item that has at least one of these non-null, because Contains("") is
        /// true; an item with all three null is always hidden.
        /// </summary>
        private bool DeviceFilter(object obj)
        {
            if (obj is ClassInfo classInfo && (
                classInfo.Name?.Contains(Txt_DeviceFilter.Text) == true
                || classInfo.Description?.Contains(Txt_DeviceFilter.Text) == true
                || classInfo.CompanyName?.Contains(Txt_DeviceFilter.Text) == true))
            {
                return true;
            }

            return false;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// When the form closes, the driver is disposed and removed from MachineServer, and a TCP
        /// server link is disposed as well.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (this.baseProtocol != null)
            {
                baseProtocol.Dispose();
                MachineServer.GetInstance().RemoveDevice(baseProtocol.DeviceID);
            }
            tcpServer?.Dispose();
        }

        /// <summary>
        /// Reacts to three properties, and the changes can chain. A DeviceType change sets
        /// Protocol, which gives a new UID, and may set CommType, which rebuilds the comm panel. A
        /// new UID makes the next SaveHistory add a new history entry instead of overwriting the
        /// loaded one.
        /// </summary>
        private void DeviceModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CommType")
            {
                // The link type's full name is what history stores; LoadDevice maps it back
                // through DeviceHelper.CommWays.
                deviceModel.CommWay = deviceModel.CommType?.FullName;
                // Becomes true only when the serial or TCP branch has to create a fresh view
                // model, and only then are the driver's default link values applied below.
                bool isDefaultCommWay = false;
                var info = deviceModel.CommInfo;
                // Settings already made for this link type, such as those restored from history,
                // are shown as they are; the field list is chosen by the settings' runtime type.
                if (info != null && deviceModel.CommType == info.CommType)
                {
                    var autoView = new AutoView(info, ModelDisplayNames[deviceModel.CommInfo.GetType()]) { VerificationVisibility = Visibility.Collapsed };
                    gb_CommSet.Content = autoView;
                }
                else if (deviceModel.CommType == typeof(SerialComm))
                {
                    var scVm = deviceModel.CommInfo as SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel;
                    if (scVm == null)
                    {
                        isDefaultCommWay=true; 
                        // A new serial link starts at 9600 baud, 8 data bits, no parity and one
                        // stop bit, until SetDefaultCommPara overrides these with the driver's
                        // defaults.
                        scVm = new SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel
                        {
                            BaudRate = 9600,
                            DataBits = 8,
                            StopBits = System.IO.Ports.StopBits.One,
                            Parity = System.IO.Ports.Parity.None,
                            CommType = deviceModel.CommType,
                        };
                    }
                    var autoView = new AutoView(scVm, ModelDisplayNames[typeof(SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel)]) { VerificationVisibility = Visibility.Collapsed };
                    deviceModel.CommInfo = scVm;
                    this.gb_CommSet.Content = autoView;
                }
                else if (DeviceHelper.CommWayIsTcp(deviceModel.CommType))
                {
                    // One TCP-style view model serves every link that CommWayIsTcp accepts;
                    // CreateComm later picks TcpServer, UdpComm, RpcComm, MemoryComm or TcpComm
                    // from CommType.
                    var tcVm = deviceModel.CommInfo as SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.TcpCommConfigViewModel;
                    if (tcVm == null)
                    {
                        isDefaultCommWay = true; 
                        tcVm = new SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.TcpCommConfigViewModel
                        {
                            CommType = deviceModel.CommType
                        };
                    }
                    if(deviceModel.CommType == typeof(BaseRpcComm))
                    {
                        // A BaseRpcComm link always gets port 7880, and the check below keeps
                        // driver defaults from replacing it.
                        tcVm.Port = 7880;
                    }
                    var autoView = new AutoView(tcVm, ModelDisplayNames[typeof(SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.TcpCommConfigViewModel)]) { VerificationVisibility = Visibility.Collapsed };
                    deviceModel.CommInfo = tcVm;
                    this.gb_CommSet.Content = autoView;
                }
                else if (deviceModel.CommType == typeof(OpcUaComm))
                {
                    // OPC UA, OPC DA and HTTP links always get a fresh view model, so earlier
                    // values are dropped and no driver defaults are applied, since
                    // isDefaultCommWay stays false.
                    var uaVm = new SCADA_DAQ.Plugin.MachineUI.Config.OpcUaCommViewModel { CommType = deviceModel.CommType };
                    var autoView = new AutoView(uaVm, ModelDisplayNames[typeof(OpcUaCommViewModel)]);
                    deviceModel.CommInfo = uaVm;
                    gb_CommSet.Content = autoView;
                }
                else if (deviceModel.CommType == typeof(OpcDaComm))
                {
                    var daVm = new SCADA_DAQ.Plugin.MachineUI.Config.OpcDaCommViewModel { CommType = deviceModel.CommType };
                    var autoView = new AutoView(daVm, ModelDisplayNames[typeof(OpcDaCommViewModel)]);
                    deviceModel.CommInfo = daVm;
                    gb_CommSet.Content = autoView;
                }
                else if (deviceModel.CommType?.FullName == "SCADA.Comm.HttpComm")
                {
                    // The HTTP link is recognized by its full type name rather than by a typeof
                    // comparison.
                    var tcVm = new SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.HttpCommConfigViewModel { CommType = deviceModel.CommType };
                    var autoView = new AutoView(tcVm, ModelDisplayNames[typeof(SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.HttpCommConfigViewModel)]);
                    deviceModel.CommInfo = tcVm;
                    gb_CommSet.Content = autoView;
                }
                // Only the first DefaultCommWayAttribute declared on the driver type itself is
                // used.
                if(isDefaultCommWay && deviceModel.CommType != typeof(BaseRpcComm))
                {
                    var dAttribute = deviceModel.DeviceType?.GetCustomAttributes(typeof(DefaultCommWayAttribute), false) as DefaultCommWayAttribute[];
                    if (dAttribute != null && dAttribute.Length > 0)
                    {
                        SetDefaultCommPara(dAttribute[0].CommPara);
                    }
                }
            }
            else if (e.PropertyName == "DeviceType")
            {
                // Setting Protocol raises the Protocol branch below, which gives the model a new
                // UID.
                deviceModel.Protocol = deviceModel.DeviceType?.FullName;
                // Inherited Description attributes count here (inherit: true); the first one found
                // becomes the device description.
                var descriptions = deviceModel.DeviceType?.GetCustomAttributes(typeof(DescriptionAttribute), true) as Attribute[];
                if (descriptions != null && descriptions.Length > 0)
                {
                    deviceModel.Description = ((DescriptionAttribute)descriptions[0]).Description;
                }
                var dAttribute = deviceModel.DeviceType?.GetCustomAttributes(typeof(DefaultCommWayAttribute), false) as DefaultCommWayAttribute[];
                if (dAttribute != null && dAttribute.Length > 0)
                {
                    // When the link type stays the same, the panel is kept and only the values
                    // change; otherwise setting CommType re-enters this handler, rebuilds the
                    // panel and then applies the defaults through the isDefaultCommWay path.
                    if (deviceModel.CommType == dAttribute[0].CommType)//通信方式没变，直接修改值
                    {
                        SetDefaultCommPara(dAttribute[0].CommPara);
                    }
                    else//通信方式变了，切换通信方式
                    {
                        deviceModel.CommType = dAttribute[0].CommType;
                    }
                }
            }
            else if (e.PropertyName == "Protocol")
            {
                // A new UID means a changed driver is saved as a separate history entry.
                deviceModel.UID = Guid.NewGuid().ToString();
            }
        }
        /// <summary>
        /// Copies a driver's default link values into the view model shown in gb_CommSet, which
        /// must hold an AutoView at this point. The TCP port is replaced only when it is 0: a panel
        /// port of 0 with a default of 5000 becomes 5000, while a port of 6000 stays 6000. Timeout
        /// and MinInterval are always overwritten, and the serial port name is never touched.
        /// </summary>
        void SetDefaultCommPara(object CommPara)
        {
            if(CommPara is SCADA.CommConfig.TCPCommConfig tconfig)
            {
                if(((AutoView)gb_CommSet.Content).DataContext is TcpCommConfigViewModel tVm)
                {
                    tVm.IPAddress = tconfig.IPAddress??"255.255.255.255";
                    tVm.Port = tVm.Port == 0 ? tconfig.Port : tVm.Port;
                    tVm.Timeout = tconfig.Timeout;
                    tVm.MinInterval = tconfig.MinInterval;
                }
            }
            else if(CommPara is SCADA.CommConfig.SerialCommConfig sconfig)
            {
                if (((AutoView)gb_CommSet.Content).DataContext is SerialCommConfigViewModel sVm)
                {
                    sVm.BaudRate = sconfig.BaudRate;
                    sVm.Parity = sconfig.Parity;
                    sVm.StopBits = sconfig.StopBits;
                    sVm.DataBits = sconfig.DataBits;
                    sVm.Timeout = sconfig.Timeout;
                    sVm.MinInterval = sconfig.MinInterval;
                }
            }
        }
        /// <summary>
        /// The sender is the RegInfo that changed. Registers without a Variable are always logged;
        /// those whose Variable starts with "Sys_" are never logged.
        /// </summary>
        private void BaseProtocol_RegReadValueChanged(object sender, RegReadValueChangedEventArgs e)
        {
            var reg = (RegInfo)sender;
            if (reg.Comment.Variable == null || !reg.Comment.Variable.StartsWith("Sys_"))
            {
                this.Log.Info($"{reg.RegName} value change {e.OldValue}->{e.NewValue}");
            }
        }
        /// <summary>
        /// Any change to an annotation saves the whole Config; a failed save only shows a toast
        /// with the error text.
        /// </summary>
        void AnnGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Config.Save(out var err))
            {
                (Application.Current as IApp).ShowToast("文件保存失败,\r\n" + err);
            }
        }

        /// <summary>
        /// States other than Connected are logged as errors and change nothing on screen. On
        /// connect, the grid is bound to the driver's listened registers through BeginInvoke, so a
        /// call from a non-UI thread can still touch DG_Listen; each reconnect sets the binding
        /// again.
        /// </summary>
        private void BaseProtocol_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            if (e.ConnectState != ConnectStates.Connected)
            {
                this.Log.Error($"连接状态改变{e.OldState}->{e.ConnectState}");
                return;
            }
            this.Log.Info($"连接状态改变{e.OldState}->{e.ConnectState}");
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.DG_Listen.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ListenReg.Values") { Source = baseProtocol });
            }));
        }

        /// <summary>
        /// Stops listening. It removes the device from MachineServer, disposes the driver, detaches
        /// its events, marks every listened register as stopped, and re-enables device selection.
        /// </summary>
        /// <summary>
        /// Starts listening: the current settings are saved to the history (SaveHistory); the driver
        /// is created on a link built from the comm panel, registered with MachineServer under its
        /// device ID and polls the listened registers. Device selection stays disabled until Stop.
        /// </summary>
        private void Btn_Listen_Click(object sender, RoutedEventArgs e)
        {
            // The device is saved before any driver is built, so a failed save means no listening
            // at all.
            if (!SaveHistory())
            {
                return;
            }
            try
            {
                // The driver type must have a constructor taking the link and the device address;
                // if it does not, or the link cannot be built, the exception is caught below and
                // the buttons stay enabled.
                baseProtocol = (BaseDevice)Activator.CreateInstance(deviceModel.DeviceType, CreateComm(), deviceModel.DeviceAddress);
                baseProtocol.DeviceID = deviceModel.DeviceID;
                baseProtocol.RegReadValueChanged += BaseProtocol_RegReadValueChanged;
                baseProtocol.ConnectStateChanged += BaseProtocol_ConnectStateChanged;
                // When MachineServer.GetInstance returns null, the driver is not registered but
                // still listens.
                MachineServer.GetInstance()?.AddDevice(deviceModel.DeviceID, baseProtocol);
                // ListenReg is the register list text as typed or picked in ShowDeviceRegInfo;
                // PollRate sets how often the driver polls.
                baseProtocol.BeginListen(deviceModel.ListenReg, deviceModel.PollRate);
                Btn_Listen.IsEnabled = false;
                lst_history.IsEnabled = false;
                Lst_Device.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ShowChildWindow(ex.Message, "警告");
            }
        }

        /// <summary>
        /// The current device, link and listen settings go to the history (history.json) and become
        /// the device restored next time (开始监听 and 保存). False, with a warning, when no driver or
        /// comm way is chosen or the save throws.
        /// </summary>
        private bool SaveHistory()
        {
            // Both a driver and a link type are required; without them nothing is saved and the
            // caller stops.
            if (deviceModel?.DeviceType == null || deviceModel.CommType == null)
            {
                ShowChildWindow("请选择设备驱动和通信方式!", "警告");
                return false;
            }
            try
            {
                // The history entry is matched by UID; if none matches, a new entry with this UID
                // goes to the top of the list.
                var history = HistoryDeviceList.FirstOrDefault(t => t.UID == deviceModel.UID);
                if (history == null)
                {
                    history = new DeviceConfigViewModel { UID = deviceModel.UID };
                    HistoryDeviceList.Insert(0, history);
                }
                history.DeviceID = deviceModel.DeviceID;
                history.Protocol = deviceModel.DeviceType.FullName;
                history.ListenReg = deviceModel.ListenReg;
                history.PollRate = deviceModel.PollRate;
                history.DeviceAddress = deviceModel.DeviceAddress;
                history.CommWay = deviceModel.CommType.FullName;
                history.ComInfo = deviceModel.CommInfo;
                // The edit time decides the order of the history list the next time the form
                // opens.
                history.LastEditTime = DateTime.Now;
                // The whole history list is written back to history.json on every save.
                Save(HistoryDeviceList);
                // Remembers this UID so that the next start restores this device in the
                // constructor.
                XmlUserConfig.SetUserCfg("ExTool.CurrentDeviceID", history.UID);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ShowChildWindow(ex.Message, "警告");
                return false;
            }
        }

        /// <summary>
        /// The link for the chosen comm way from the comm panel's settings; a TCP server link is
        /// kept in tcpServer so Stop and closing dispose it.
        /// </summary>
        private IComm CreateComm()
        {
            BaseComm comm;
            var info = deviceModel.CommInfo;
            if (info is TcpCommConfigViewModel tcp)
            {
                // Every TCP-style link takes its remote address and port from the panel; an empty
                // local address becomes 0.0.0.0.
                var net = new NetConfig { RemoteIPAddress = tcp.IPAddress, RemotePort = tcp.Port, LocalIPAddress = tcp.LocalIPAddress ?? "0.0.0.0", LocalPort = tcp.LocalPort };
                if (deviceModel.CommType == typeof(TcpServer))
                {
                    // The server link is also kept in tcpServer so Stop and closing can dispose
                    // it.
                    comm = tcpServer = new TcpServer(net);
                }
                else if (deviceModel.CommType == typeof(UdpComm))
                {
                    comm = new UdpComm(net);
                }
                else if (deviceModel.CommType == typeof(RpcComm))
                {
                    comm = new RpcComm(tcp.IPAddress, tcp.Port);
                }
                else if (deviceModel.CommType == typeof(MemoryComm))
                {
                    comm = new MemoryComm(tcp.IPAddress, tcp.Port);
                }
                else
                {
                    // Any other link type from the TCP panel falls back to a plain TCP client.
                    comm = new TcpComm(net);
                }
            }
            else if (info is SerialCommConfigViewModel serial)
            {
                // A serial port is opened on the panel's port name, baud rate, parity, data bits
                // and stop bits.
                comm = new SerialComm(new System.IO.Ports.SerialPort(serial.PortName, serial.BaudRate, serial.Parity, serial.DataBits, serial.StopBits));
            }
            else if (info is OpcUaCommViewModel ua)
            {
                // The panel's UaLoginModel value is cast directly to LoginMode, so the two
                // enumerations must keep the same numbering.
                comm = new OpcUaComm(new OpcUaConfig { UAUrl = ua.ServerAddress, LoginMode = (LoginMode)ua.UaLoginModel, UserName = ua.UserName, Password = ua.Password, CertKey = ua.CertKey, CertPath = ua.CertPath, Timeout = ua.Timeout });
            }
            else if (info is OpcDaCommViewModel da)
            {
                comm = new OpcDaComm(new OpcDaConfig { ServerHost = da.ServerAddress, Name = da.Name, CLSID = da.CLSID });
            }
            else
            {
                // Link types with other settings, including the HTTP view model, and a missing
                // CommInfo end here: the type is created with its parameterless constructor and
                // receives no address.
                comm = (BaseComm)Activator.CreateInstance(deviceModel.CommType);
            }
            // For any link built from settings, the panel's Timeout becomes the response timeout
            // and MinInterval the minimum interval.
            if (info != null)
            {
                comm.RespondTimeOut = info.Timeout;
                comm.MinInterval = info.MinInterval;
            }
            return comm;
        }

        /// <summary>
        /// Removes the device from MachineServer by the current model's DeviceID, disposes the
        /// driver, and shows every listened register as stopped and the link as unconnected. It
        /// then detaches and clears the annotation groups and re-enables device selection. Running
        /// it without an active listen is harmless for the driver part because of the null check.
        /// </summary>
        private void Btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            if (deviceModel.DeviceID != null)
            {
                MachineServer.GetInstance()?.RemoveDevice(deviceModel.DeviceID);
            }

            if (baseProtocol != null)
            {
                baseProtocol.Dispose();
                baseProtocol.RegReadValueChanged -= BaseProtocol_RegReadValueChanged;
                baseProtocol.ConnectStateChanged -= BaseProtocol_ConnectStateChanged;
                // Marking each register stopped and the link unconnected updates the grid, which
                // still shows the same RegInfo objects.
                foreach (var reg in baseProtocol.ListenReg.Values)
                {
                    reg.State = RegState.Stop;
                }
                baseProtocol.ConnectState = ConnectStates.UnConnected;
            }

            // Only the first annotation group's annotations are detached before all groups are
            // cleared.
            var annGroup = AnnotationGroups.FirstOrDefault()?.RegAnnotations;
            if (annGroup != null)
            {
                foreach (var regAnn in annGroup)
                {
                    regAnn.PropertyChanged -= AnnGroup_PropertyChanged;
                }
            }
            AnnotationGroups.Clear();
            tcpServer?.Dispose();
            Btn_Listen.IsEnabled = true;
            lst_history.IsEnabled = true;
            Lst_Device.IsEnabled = true;
        }

        /// <summary>
        /// Opens a write dialog for the register double-clicked in DG_Listen. The column under the
        /// mouse is found by walking up from the hit element to its DataGridCell, and the text
        /// column's binding path (ASCII, Int32, Float, Double, Int64 or any other) picks the
        /// dialog.
        /// </summary>
        private void DG_Listen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            var selectItem = DG_Listen.GetCurrentItem();
            if (!(selectItem is RegInfo reg))
            {
                return;
            }
            Point p = e.GetPosition((SmartGrid)sender);
            DependencyObject visualHit = ((SmartGrid)sender).InputHitTest(p) as DependencyObject;
            string viewType = string.Empty;
            while (visualHit != null)
            {
                if (visualHit is DataGridCell)
                {
                    var cell = visualHit as DataGridCell;
                    if (cell.Column.GetType() == typeof(DataGridTextColumn))
                    {
                        viewType = ((Binding)((DataGridTextColumn)cell.Column).Binding).Path.Path;
                        break;
                    }
                }
                // VisualTreeHelper.GetParent throws for elements that are not Visual, such as a
                // Run inside a TextBlock, so the walk first climbs logical parents to the nearest
                // Visual.
                visualHit = VisualTreeHelper.GetParent(FindVisualTreeRoot(visualHit));
            }


            // A register that has not been read yet has no value and cannot be edited here.
            if (!reg.Value.HasValue)
            {
                return;
            }

            // Bit registers always get the on/off dialog, whatever column was clicked.
            if (reg.RegArea.RegDataType == RegDataType.Bit)
            {
                //0或1
                ShowChildWindow(new UctBitOprate(reg));
                return;
            }


            if (viewType == "ASCII")//字符串
            {
                var win = new Window();
                var wm = new WriteStringModel() { RegName = reg.RegName, CurrentValue = reg.ASCII, NewValue = reg.ASCII };
                // The dialog starts from the current value; when the user confirms, the new value
                // is written and a failed write shows a message and returns false.
                ShowChildWindow(new AutoView(wm), true, true, $"写入{reg.RegName}", () =>
                {
                    if (!reg.WriteObject(null, wm.NewValue))
                    {
                        ShowWriteFail("写入失败");
                        return false;
                    }
                    return true;
                });
            }
            else if (viewType == "Int32")//整数
            {
                var wm = new WriteInt32Model() { RegName = reg.RegName, CurrentValue = reg.Int32, NewValue = reg.Int32 };
                ShowChildWindow(new AutoView(wm), true, true, $"写入{reg.RegName}", () =>
                {
                    if (!reg.WriteObject(null, wm.NewValue))
                    {
                        ShowWriteFail("写入失败");
                        return false;
                    }
                    return true;
                });
            }
            else if (viewType == "Float")//浮点数
            {
                var wm = new WriteFloatModel() { RegName = reg.RegName, CurrentValue = reg.Float, NewValue = reg.Float };
                ShowChildWindow(new AutoView(wm), true, true, $"写入{reg.RegName}", () =>
                {
                    if (!reg.WriteObject(null, wm.NewValue))
                    {
                        ShowWriteFail("写入失败");
                        return false;
                    }
                    return true;
                });
            }
            else if (viewType == "Double")//双精度浮点数
            {
                var wm = new WriteDoubleModel() { RegName = reg.RegName, CurrentValue = reg.Double, NewValue = reg.Double };
                ShowChildWindow(new AutoView(wm), true, true, $"写入{reg.RegName}", () =>
                {
                    if (!reg.WriteObject(null, wm.NewValue))
                    {
                        ShowWriteFail("写入失败");
                        return false;
                    }
                    return true;
                });
            }
            else if (viewType == "Int64")//长整数
            {
                var wm = new WriteInt64Model() { RegName = reg.RegName, CurrentValue = reg.Int64, NewValue = reg.Int64 };
                ShowChildWindow(new AutoView(wm), true, true, $"写入{reg.RegName}", () =>
                {
                    if (!reg.WriteObject(null, wm.NewValue))
                    {
                        ShowWriteFail("写入失败");
                        return false;
                    }
                    return true;
                });
            }
            else//16位
            {
                // Used for every other column, and when no text column was found: the raw 16-bit
                // word is written with WriteReg instead of WriteObject.
                var wm = new WriteWordModel() { RegName = reg.RegName, CurrentValue = reg.Value.Value, NewValue = reg.Value.Value };
                ShowChildWindow(new AutoView(wm), true, true, $"写入{reg.RegName}", () =>
                {
                    if (!reg.WriteReg(wm.NewValue))
                    {
                        ShowWriteFail("写入失败");
                        return false;
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// The driver's events are detached before the base class closes the form, so they no
        /// longer reach this form.
        /// </summary>
        protected override void CloseThis()
        {
            if (baseProtocol != null)
            {
                baseProtocol.RegReadValueChanged -= BaseProtocol_RegReadValueChanged;
                baseProtocol.ConnectStateChanged -= BaseProtocol_ConnectStateChanged;
            }
            base.CloseThis();
        }

        /// <summary>
        /// Dispatcher.Invoke lets write callbacks report a failure from any thread; the box is
        /// owned by the hosting window or, without one, by the main window.
        /// </summary>
        void ShowWriteFail(string msg)
        {
            this.Dispatcher.Invoke(() => MessageBox.Show(VisualHelper.GetParentObject<Window>(this) ?? Application.Current.MainWindow, msg));
        }

        /// <summary>
        /// Returns d when it is already a Visual, otherwise its nearest logical ancestor that is a
        /// Visual, or the topmost logical ancestor when none is. A Run inside a TextBlock, for
        /// example, yields the TextBlock.
        /// </summary>
        DependencyObject FindVisualTreeRoot(DependencyObject d)
        {
            var parent = d;
            var root = d;
            while (parent != null)
            {
                root = parent;
                if (parent is Visual)
                {
                    break;
                }
                parent = LogicalTreeHelper.GetParent(parent);
            }
            return root;
        }

        /// <summary>
        /// Builds the annotation editor for an expanded row and keeps the register's annotation in
        /// sync with it. The annotation is stored in the driver's RegAnnotations under its name,
        /// replacing any entry with that name. Each edit copies view type, encoding, byte order,
        /// length, scale, offset and annotation back, but not RegName.
        /// </summary>
        private void DG_Listen_LoadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
            if (e.DetailsElement != null)
            {
                var elem = e.DetailsElement.FindName("Content_RegComment") as ContentControl;
                var reg = (RegInfo)e.DetailsElement.DataContext;
                var regAnnotation = reg.Comment;
                var annVm = RegAnnToViewModel(regAnnotation);
                elem.Content = new AutoView(annVm,
                     new string[]
                     {
                        nameof(RegAnnotationExViewModel.RegName),
                        nameof(RegAnnotationExViewModel.ViewType),
                        nameof(RegAnnotationExViewModel.StringEncoding),
                        nameof(RegAnnotationExViewModel.ByteSequence),
                        nameof(RegAnnotationExViewModel.StringLength),
                        nameof(RegAnnotationExViewModel.Scale),
                        nameof(RegAnnotationExViewModel.Offset),
                        nameof(RegAnnotationExViewModel.Annotation),
                     }, 8) { ContentWidth = 100 };
                if (regAnnotation?.RegName != null)
                {
                    reg.Protocol.RegAnnotations[regAnnotation.RegName] = regAnnotation;
                }


                annVm.PropertyChanged += (object s, PropertyChangedEventArgs e1) =>
                {
                    regAnnotation.ViewType = annVm.ViewType;
                    regAnnotation.StringEncoding = annVm.StringEncoding;
                    regAnnotation.ByteSequence = annVm.ByteSequence;
                    regAnnotation.StringLength = annVm.StringLength;
                    regAnnotation.Scale = annVm.Scale;
                    regAnnotation.Offset = annVm.Offset;
                    regAnnotation.Annotation = annVm.Annotation;
                };
            }

        }

        /// <summary>
        /// Marks double-clicks inside the annotation editor as handled, so handlers that skip
        /// handled events ignore them.
        /// </summary>
        private void Content_RegComment_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its ListBoxItem and loads that
        /// history entry; a double-click outside any item does nothing.
        /// </summary>
        private void Lst_history_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition((ListBox)sender);
            DependencyObject visualHit = ((ListBox)sender).InputHitTest(p) as DependencyObject;
            while (visualHit != null)
            {
                if (visualHit is ListBoxItem)
                {
                    var item = (DeviceConfigViewModel)((ListBoxItem)visualHit).DataContext;

                    LoadDevice(item.UID);

                    break;
                }
                visualHit = VisualTreeHelper.GetParent(visualHit);
            }
        }

        /// <summary>
        /// 加载选中设备信息
        /// </summary>
        private void LoadDevice(string deviceUID)
        {
            try
            {
                // A new model is built on each load, with commands for the register table and the
                // default link values.
                deviceModel = new DeviceModel()
                {
                    ShowRegInfo = new DelegateCommand(o=> { ShowDeviceRegInfo(); }, o => true) { ButtonKind= ButtonKind.Listener,DisplayModel=DisplayModel.BeltAndImage },
                    CommWayTipCommand = new DelegateCommand(obj =>
                    {
                        ShowDefautlCommWayInfo();
                    }, obj => true) { ButtonKind = ButtonKind.Listener, DisplayModel = DisplayModel.BeltAndImage }
                };

                var device = HistoryDeviceList.Where(t => t.UID == deviceUID).FirstOrDefault();
                if (device != null)
                {
                    // Fields are copied before PropertyChanged is subscribed, so setting Protocol
                    // keeps the stored UID and setting DeviceType does not replace the stored link
                    // settings with defaults.
                    deviceModel.UID = device.UID;
                    deviceModel.DeviceID = device.DeviceID;
                    deviceModel.Protocol = device.Protocol;
                    // An unknown driver or link name throws here; the catch logs it, and the new,
                    // partly filled model has no panel of its own.
                    deviceModel.DeviceType = DeviceHelper.PlcDrives[device.Protocol];
                    deviceModel.ListenReg = device.ListenReg;
                    deviceModel.PollRate = device.PollRate;
                    deviceModel.DeviceAddress = device.DeviceAddress;
                    deviceModel.CommWay = device.CommWay;
                    deviceModel.CommType = DeviceHelper.CommWays[deviceModel.CommWay];
                    device.ComInfo.CommType = deviceModel.CommType;
                    deviceModel.CommInfo = device.ComInfo;
                    // The handler is called by hand so that the comm panel is built from the
                    // stored settings, which match CommType and so take the first branch.
                    DeviceModel_PropertyChanged(deviceModel, new PropertyChangedEventArgs("CommType"));
                }
                deviceModel.PropertyChanged += DeviceModel_PropertyChanged;
                var autoView = new AutoView(deviceModel, 1) { VerificationVisibility = Visibility.Collapsed };
                // The DeviceType picker lists every loaded driver by Name, with ClassType as the
                // value.
                autoView.SetDataContext("DeviceType", ClassDescription.GetClassDescriptions(DeviceHelper.PlcDrives.Values), "Name", "ClassType");
                gb_DeviceSet.Content = autoView;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// 显示设备寄存器信息
        /// </summary>
        private bool ShowDeviceRegInfo()
        {
            // Shows what the chosen driver can listen to. For OPC UA and OPC DA, a node browser
            // opens with the current '|'-separated list ticked, and the selected nodes are written
            // back to ListenReg with '|'. DL/T 645 drivers do the same with ';'. Any other driver
            // shows its register areas in a read-only table.
            if (deviceModel.DeviceType == null)
            {
                ShowChildWindow("请选择设备驱动!","警告");
                return false;
            }
            if (deviceModel.DeviceType == typeof(OpcUaDevice))
            {
                var uaInfo = (OpcUaCommViewModel)deviceModel.CommInfo;
                // Names are trimmed before they become keys; a name listed twice, as in "a|a",
                // makes ToDictionary throw.
                Dictionary<string, bool> lisentedList = deviceModel.ListenReg.Split('|').ToDictionary(t => t.Trim(), t => true);
                var browser = new UctUaBrowse(new OpcUaConfig
                {
                    UAUrl = uaInfo.ServerAddress,
                    LoginMode = (LoginMode)uaInfo.UaLoginModel,
                    UserName = uaInfo.UserName,
                    Password = uaInfo.Password,
                    CertKey = uaInfo.CertKey,
                    CertPath = uaInfo.CertPath,
                    Timeout = uaInfo.Timeout
                }, lisentedList)
                { Width = this.ActualWidth * 0.7, Height = this.ActualHeight * 0.7 };
                ShowChildWindow(browser, true, true, uaInfo.ServerAddress,new Action(() =>
                {
                    this.Dispatcher.Invoke(()=> {
                        deviceModel.ListenReg = string.Join("|", browser.SelectedNodes.Keys.Where(t => !string.IsNullOrEmpty(t)));
                    });
                }));
                return false;
            }
            else if (deviceModel.DeviceType == typeof(OpcDaDevice))
            {
                var daInfo = (OpcDaCommViewModel)deviceModel.CommInfo;
                Dictionary<string, bool> lisentedList = deviceModel.ListenReg.Split('|').ToDictionary(t => t.Trim(), t => true);
                var browser = new UctDaBrowse(new OpcDaConfig
                {
                    ServerHost = daInfo.ServerAddress,
                    Name = daInfo.Name,
                    CLSID = daInfo.CLSID
                }, lisentedList) { Width = this.ActualWidth * 0.7, Height = this.ActualHeight * 0.7 };
                ShowChildWindow(browser, true, true, $"{daInfo.ServerAddress}({daInfo.Name})", () =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        deviceModel.ListenReg = string.Join("|", browser.SelectedNodes.Keys.Where(t => !string.IsNullOrEmpty(t)));
                    });
                    return true;
                });
                return false;
            }
            else if (typeof(IDLT645).IsAssignableFrom(deviceModel.DeviceType))
            {
                Dictionary<string, bool> lisentedList = deviceModel.ListenReg.Split(';').ToDictionary(t => t.Trim(), t => true);
                // A throwaway driver instance, created with its parameterless constructor,
                // supplies the 645 browser's data items.
                var browser = new Uct645Browse((IDLT645)Activator.CreateInstance(deviceModel.DeviceType), lisentedList)
                { Width = this.ActualWidth * 0.7, Height = this.ActualHeight * 0.7 };
                ShowChildWindow(browser, true, true, $"", () =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        deviceModel.ListenReg = string.Join(";", browser.SelectedNodes.Keys.Where(t => !string.IsNullOrEmpty(t)));
                    });
                    return true;
                });
                return false;
            }
            else
            {
                var dataGrid = new SmartGrid();
                // The driver is created with no link and address "0" only to read its RegAreas for
                // the table.
                var protocal = (BaseDevice)Activator.CreateInstance(deviceModel.DeviceType,null,"0");
                if (protocal != null)
                {
                    dataGrid.ItemsSource = protocal.RegAreas;
                    dataGrid.AutoGenerateColumns = false;
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("AreaName"), Header = "寄存器名称" });
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("RegSample"), Header = "示例" });
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("AreaDescription"), Header = "描述" });
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("AddressWidth"), Header = "宽度" });
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("AddressType"), Header = "地址类型" });
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("RegDataType"), Header = "数据类型" });
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("IsReadOnly"), Header = "是否只读" });
                    dataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("OnceReadCnt"), Header = "单包长度" });
                    dataGrid.IsReadOnly = true;
                }
                ShowChildWindow(dataGrid, true, false, "寄存器表");
                return true;
            }
        }
        /// <summary>
        /// 显示设备通信默认参数
        /// </summary>
        private bool ShowDefautlCommWayInfo()
        {
            // Describes the driver's declared default link for serial, TCP client and OPC UA
            // links. Other link types show only the protocol line, and nothing is shown for a
            // BaseRpcComm link or a driver without DefaultCommWayAttribute.
            if (deviceModel.DeviceType == null)
            {
                ShowChildWindow("请选择设备驱动!","警告");
                return false;
            }
            if (deviceModel.CommType != typeof(BaseRpcComm))
            {
                // Unlike DeviceModel_PropertyChanged, this lookup also finds the attribute on base
                // classes (inherit: true).
                var dAttribute = deviceModel.DeviceType.GetCustomAttribute<DefaultCommWayAttribute>(true);
                if (dAttribute != null)
                {
                    var commPara = dAttribute;
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("协议:" + deviceModel.Protocol);
                    stringBuilder.AppendLine("");
                    if (commPara.CommType == typeof(SerialComm))
                    {
                        stringBuilder.AppendLine("端  口: " + commPara.PortName);
                        stringBuilder.AppendLine("波特率: " + $"{commPara.BaudRate}");
                        stringBuilder.AppendLine("校验位: " + $"{commPara.Parity}");
                        stringBuilder.AppendLine("数据位: " + $"{commPara.DataBits}");
                        stringBuilder.AppendLine("停止位: " + $"{commPara.StopBits}");
                    }
                    else if (commPara.CommType == typeof(TcpComm))
                    {
                        stringBuilder.AppendLine("方 式: TCP客户端");
                        stringBuilder.AppendLine("默认IP: " + $"{commPara.IPAddress}");
                        stringBuilder.AppendLine($"默认端口: {commPara.Port}");
                    }
                    else if (commPara.CommType == typeof(OpcUaComm))
                    {
                        stringBuilder.AppendLine("本地UA地址: opc.tcp:\\\\127.0.0.1:4820 ");
                        stringBuilder.AppendLine("默 认 端口: 4820");
                        stringBuilder.AppendLine("Kepware端口: 49320");
                    }
                    ShowChildWindow(stringBuilder.ToString(), true, false, "通信默认通信参数");
                }
            }
            return true;
        }

        /// <summary>
        /// The button's DataContext is the history entry to remove; the file is saved at once. The
        /// stored current device ID is left as it is, so if it pointed to this entry, the next
        /// start shows a blank device.
        /// </summary>
        private void btn_del_click(object sender, RoutedEventArgs e)
        {
            HistoryDeviceList.Remove((DeviceConfigViewModel)((ToolBarButton)sender).DataContext);
            Save(HistoryDeviceList);
        }

        /// <summary>
        /// Replaces Config.Devices with the whole list converted to DeviceConfig, then writes the
        /// file.
        /// </summary>
        void Save(ObservableCollection<DeviceConfigViewModel> historyDevice)
        {
            Config.Devices = HistoryDeviceList.Select(t => (DeviceConfig)t).ToList();
            Config.Save(out var err);
        }


        /// <summary>
        /// Shows the recent value changes (RegInfo.HistoryValues) of the selected listened registers,
        /// or of all of them when none is selected, as a chart.
        /// </summary>
        private void Btn_Chart_Click(object sender, RoutedEventArgs e)
        {
            // Needs a driver from an earlier listen, since the values come from its registers.
            if (baseProtocol == null)
            {
                ShowChildWindow("请先开始监听!", "警告");
                return;
            }
            // Uses the selected rows; with no selection, all listened registers are charted.
            var regs = DG_Listen.SelectedItems.OfType<RegInfo>().ToList();
            if (regs.Count == 0)
            {
                regs = baseProtocol.ListenReg.Values.ToList();
            }
            // Titles and value histories come from the same list in the same order, so series i is
            // named after register i.
            var chart = new UctRegChart { Width = this.ActualWidth * 0.7, Height = this.ActualHeight * 0.7, Titles = regs.Select(t => t.RegName).ToList() };
            chart.Regs = regs.Select(t => t.HistoryValues).ToList();
            ShowChildWindow(chart, "寄存器曲线");
        }

        private void SmartTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reruns DeviceFilter on every item each time the filter text changes.
            deviceCollectionView.Refresh();

        }

        /// <summary>
        /// Picking a driver from the list sets DeviceType, which runs the
        /// DeviceModel_PropertyChanged chain: description, new UID and default link settings.
        /// </summary>
        private void OnListViewItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.IsReadOnly)
                return;

            var listBoxItem = sender as ListBoxItem;
            var device = listBoxItem.DataContext as ClassInfo;
            deviceModel.DeviceType = device.ClassType;
        }

        /// <summary>
        /// Builds an editable view model from every annotation field; the row details editor shows
        /// only some of them and writes back only some.
        /// </summary>
        private RegAnnotationExViewModel RegAnnToViewModel(RegAnnotation regAnnotation)
        {
            return new RegAnnotationExViewModel
            {
                GroupName = regAnnotation.GroupName,
                Annotation = regAnnotation.Annotation,
                IsReadOnly = regAnnotation.IsReadOnly,
                Offset = regAnnotation.Offset,
                Scale = regAnnotation.Scale,
                RegName = regAnnotation.RegName,
                StringEncoding = regAnnotation.StringEncoding,
                StringLength = regAnnotation.StringLength,
                Unit = regAnnotation.Unit,
                ViewType = regAnnotation.ViewType,
                OutputLog = regAnnotation.OutputLog,
                Variable = regAnnotation.Variable,
                ByteSequence = regAnnotation.ByteSequence,
                StringFormat = regAnnotation.StringFormat,
                DataDictionaryName = regAnnotation.DataDictionaryName,
                RegKind = regAnnotation.RegKind
            };
        }

        /// <summary>
        /// Saves the current device to history without starting to listen; the same warnings as in
        /// SaveHistory apply.
        /// </summary>
        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            SaveHistory();
        }
    }
}
