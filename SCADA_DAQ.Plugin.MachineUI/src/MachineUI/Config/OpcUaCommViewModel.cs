/*
 * Holds the editable OPC UA connection settings for the configuration form: the server address, a
 * login mode with user or certificate credentials, and logging options, next to the timeout,
 * interval and sharing values inherited from BaseCommViewModel. Changing UaLoginModel switches
 * ShowUser and ShowCert, and changing OutputLog raises ShowOutputLog; the AutoViewProperty
 * attributes use these flags to show or hide the related fields. The ServerTest command copies the
 * current values into an OpcUaConfig and reports the result of a connection attempt in a message
 * box. ToString and UpdatePropertyByStr convert the address, timeout, minimum interval and share
 * flag to and from one comma-separated string, and the explicit cast copies every setting into an
 * OpcUaCommConfig.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommConfig;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.OpcUa;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// OpcUa 通信配置窗体绑定数据类
    /// </summary>
    [XmlRoot("OpcUaComm")]
    public class OpcUaCommViewModel : BaseCommViewModel
    {
        private string _serverAddress;
        /// <summary>
        /// Stays null unless the constructor runs on an STA thread.
        /// </summary>
        private ICommand _ServerTest;
        private UaLoginModel _UaLoginModel;
        private string _UserName;
        private string _Password;
        private string _CertPath;
        private string _CertKey;
        private bool _OutputLog;
        private string _LogPath;
        /// <summary>
        /// Both start Collapsed. The UaLoginModel setter only changes them when the assigned mode
        /// differs from the current one, so assigning a mode equal to the field's default value
        /// leaves both hidden.
        /// </summary>
        private Visibility _ShowUser = Visibility.Collapsed;
        private Visibility _ShowCert =  Visibility.Collapsed;
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public OpcUaCommViewModel()
        {

            //仅wpf上下文才初始化。winform上下文初始化导致ui线程被锁死
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                // On any other thread ServerTest stays null, so the button bound to it through
                // CommandBindingPath has no command.
                ServerTest = new DelegateCommand((o)=> {
                    // Builds the test configuration from the values in the view model when the
                    // button is clicked, whether or not they have been saved. UaLoginModel is
                    // converted to LoginMode by its underlying numeric value.
                    OpcUaConfig uaConfig = new OpcUaConfig()
                    {
                        LoginMode = (LoginMode)UaLoginModel,
                        CertKey = CertKey,
                        CertPath = CertPath,
                        Password = Password,
                        UserName = UserName,
                        UAUrl = ServerAddress,
                        Timeout = Timeout,
                        LogPath = LogPath,
                        OutputLog = OutputLog
                    };
                    // OpcUaDevice.ServerTest is called synchronously inside the command handler,
                    // so the message box appears only after it returns: true shows success and
                    // false shows failure.
                    if (OpcUaDevice.ServerTest(uaConfig))
                    {
                        // Passing Application.Current.MainWindow as the owner makes the message
                        // box modal to the main window.
                        MessageBox.Show(Application.Current.MainWindow, "连接成功");
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow, "连接失败");
                    }
                }, 
                (o)=> {
                    // CanExecute enables the command only while the indexer returns null or empty
                    // for ServerAddress; any non-empty text from it disables the button.
                    if (!string.IsNullOrEmpty(this["ServerAddress"]))
                    {
                        return false;
                    }
                    return true;
                })
                {
                    ButtonStyle = ControlStyle.Default,
                    Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.ServerArrowRightOutline },
                    DisplayModel = DisplayModel.Icon,
                    ToolTip = "Ping"
                };

            }

        }

        /// <summary>
        /// OPC Server服务器地址
        /// </summary>
        [AutoViewProperty("服务地址", Icon = "Server", StringType = StringType.IsUrl, WaterMark = "opc.tcp://127.0.0.1:49320", CommandBindingPath = nameof(ServerTest))]
        [XmlAttribute]
        public string ServerAddress
        {
            get { return _serverAddress; }
            set
            {
                // Raises PropertyChanged only for a different value, so assigning the same string
                // again is silent. The other settings follow the same pattern.
                if (value != _serverAddress)
                {
                    _serverAddress = value;
                    OnPropertyChanged(nameof(ServerAddress));
                }

            }
        }

        /// <summary>
        /// Excluded from both XML and JSON so that only the settings are persisted, not the
        /// command.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ICommand ServerTest
        {
            get { return _ServerTest; }
            set
            {
                if (value != _ServerTest)
                {
                    _ServerTest = value;
                    OnPropertyChanged(nameof(ServerTest));
                }

            }
        }



        /// <summary>
        /// 登录方式
        /// </summary>
        [AutoViewProperty("登录方式", Icon = "FormatListBulletedType")]
        [XmlAttribute]
        public UaLoginModel UaLoginModel
        {
            get
            {

                return _UaLoginModel;
            }
            set
            {
                // The switch runs only when the mode actually changes. ShowUser and ShowCert are
                // updated before UaLoginModel raises its own change, so views reacting to that
                // change already see the new visibility.
                if (value != _UaLoginModel)
                {
                    _UaLoginModel = value;
                    switch (value)
                    {
                        case UaLoginModel.Anonymous:
                            ShowUser = Visibility.Collapsed;
                            ShowCert = Visibility.Collapsed;
                            break;
                        case UaLoginModel.User:
                            ShowUser = Visibility.Visible;
                            ShowCert = Visibility.Collapsed;
                            break;
                        case UaLoginModel.CertifiCate:
                            ShowUser = Visibility.Collapsed;
                            ShowCert = Visibility.Visible;
                            break;
                        // Any other mode leaves both visibility flags as they were.
                        default:
                            break;
                    }
                    

                    OnPropertyChanged(nameof(UaLoginModel));
                }

            }
        }

        /// <summary>
        /// UserName and Password use this as their VisibilityBinding. Within this class, only the
        /// UaLoginModel setter assigns it.
        /// </summary>
        public Visibility ShowUser
        {
            get
            {
                return _ShowUser;
            }
            set
            {
                if (value != _ShowUser)
                {
                    _ShowUser = value;
                    OnPropertyChanged(nameof(ShowUser));
                }
            }
        }

        /// <summary>
        /// CertPath and CertKey use this as their VisibilityBinding. Within this class, only the
        /// UaLoginModel setter assigns it.
        /// </summary>
        public Visibility ShowCert
        {
            get
            {
                return _ShowCert;
            }
            set
            {
                if (value != _ShowCert)
                {
                    _ShowCert = value;
                    OnPropertyChanged(nameof(ShowCert));
                }
            }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        [AutoViewProperty("用户名", VisibilityBinding = nameof(ShowUser), Icon = "AccountCircleOutline")]
        [XmlAttribute]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        /// <summary>
        /// 登录密码
        /// </summary>
        [AutoViewProperty("登录密码", VisibilityBinding = nameof(ShowUser), IsPassWord = true, Icon = "FormTextboxPassword")]
        [XmlAttribute]
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>
        /// 证书路径
        /// </summary>
        [AutoViewProperty("证书路径", VisibilityBinding = nameof(ShowCert), StringType = StringType.IsFilePath, Icon = "FolderNetworkOutline")]
        [XmlAttribute]
        public string CertPath
        {
            get
            {
                return _CertPath;
            }
            set
            {
                if (value != _CertPath)
                {
                    _CertPath = value;
                    OnPropertyChanged(nameof(CertPath));
                }
            }
        }

        /// <summary>
        /// 证书私钥
        /// </summary>
        [AutoViewProperty("证书私钥", VisibilityBinding = nameof(ShowCert), StringType = StringType.IsFilePath, Icon = "FileKeyOutline")]
        [XmlAttribute]
        public string CertKey
        {
            get
            {
                return _CertKey;
            }
            set
            {
                if (value != _CertKey)
                {
                    _CertKey = value;
                    OnPropertyChanged(nameof(CertKey));
                }
            }
        }
        /// <summary>
        /// Computed from OutputLog with no backing field. LogPath uses it as its visibility
        /// binding.
        /// </summary>
        public Visibility ShowOutputLog
        {
            get
            {
                if (OutputLog)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

        }
        /// <summary>
        /// 输出OPCUA日志
        /// </summary>
        [AutoViewProperty("输出日志", Icon = "Material.CheckboxMarkedOutline")]
        [XmlAttribute]
        public bool OutputLog
        {
            get
            {
                return _OutputLog;
            }
            set
            {
                if (value != _OutputLog)
                {
                    _OutputLog = value;
                    OnPropertyChanged(nameof(OutputLog));
                    // ShowOutputLog has no setter of its own to notify bindings, so its change is
                    // raised here.
                    OnPropertyChanged(nameof(ShowOutputLog));
                }
            }
        }

        /// <summary>
        /// 日志文件位置
        /// </summary>
        [AutoViewProperty("日志位置", StringType = StringType.IsFolder, VisibilityBinding = nameof(ShowOutputLog), Icon = "Material.FolderOutline")]
        [XmlAttribute]
        public string LogPath
        {
            get
            {
                return _LogPath;
            }
            set
            {
                if (value != _LogPath)
                {
                    _LogPath = value;
                    OnPropertyChanged(nameof(LogPath));
                }
            }
        }


        public override string ToString()
        {
            return $"{ServerAddress},T:{Timeout},MI:{MinInterval},S:{ShareComm}";
        }

        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                // Null or empty input changes nothing.
                if (string.IsNullOrEmpty(str)) return;
                string serverAddress="";
                int timeOut;
                int minInterval;
                bool shareComm;
                // This branch is only taken when the string has no comma, so the lookaheads
                // requiring a following comma cannot match; the current values are then kept.
                if (!str.EndsWith("]") && !str.Contains(","))
                {
                    // Without a comma, Split returns the whole string as the address.
                    serverAddress = str.Split(',')[0];
                    timeOut = int.TryParse(Regex.Match(str, @"(?<=(Timeout|T):)\d+?(?=,)").Value, out int t) ? t : Timeout;
                    minInterval = int.TryParse(Regex.Match(str, @"(?<=(MinInterval|MI):)\d+(?=,)").Value, out int mi) ? mi : MinInterval;
                    // This pattern has no comma lookahead, and the lazy \S+? captures a single
                    // character. A 1 there gives true, another digit gives false, and a non-digit
                    // keeps the current ShareComm.
                    shareComm = int.TryParse(Regex.Match(str, @"(?<=(Share|S):)\S+?").Value, out int s) ? s == 1 : ShareComm;
                }
                else
                {
                  serverAddress = Regex.Match(str, @"^opc\.tcp://[^,]+").Value;
                  timeOut =int.Parse(Regex.Match(str, @"(?<=(Timeout|T):)\d+(?=,|$)").Value);
                  minInterval=int.Parse( Regex.Match(str, @"(?<=(MinInterval|MI):)\d+(?=,|$)").Value);
                  shareComm=bool.Parse( Regex.Match(str, @"(?<=(Share|S):)\S+(?=,|$)").Value);

                }
                // The properties are assigned only after every value has parsed, so a string that
                // throws leaves all four properties unchanged.
                ServerAddress = serverAddress;
                Timeout = timeOut;
                MinInterval = minInterval;
                ShareComm = shareComm;
            }
            catch (Exception)
            {


            }


        }

        /// <summary>
        /// Copies every setting, including CanShare from the base class, into a new
        /// OpcUaCommConfig. The command and the visibility flags are not carried over.
        /// </summary>
        public static explicit operator OpcUaCommConfig(OpcUaCommViewModel viewModel)
        {
            return new OpcUaCommConfig()
            {
                ServerAddress = viewModel.ServerAddress,
                MinInterval = viewModel.MinInterval,
                Timeout = viewModel.Timeout,
                ShareComm = viewModel.ShareComm,
                CanShare = viewModel.CanShare,
                UaLoginModel = viewModel.UaLoginModel,
                CertPath = viewModel.CertPath,
                CertKey = viewModel.CertKey,
                UserName = viewModel.UserName,
                Password = viewModel.Password,
                LogPath = viewModel.LogPath,
                OutputLog = viewModel.OutputLog,
            };
        }



    }




}
