/*
 * Holds the application's settings as one observable object. Each setter stores a new value only
 * when it differs from the current one, then raises a change notification by name through
 * ObservableObject, so assigning the same value is silent. AutoViewProperty attributes attach a
 * label, icon, language key, tooltip or option source to each editable setting. XmlIgnore marks
 * the properties that XmlSerializer leaves out of the saved file. WebServer and WebServerPort,
 * together with the cached HttpScheme, make up WebHost.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SCADA.CommonLib.Enums;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.LoggerHelper;
using SCADA.CommonLib.Runtime;

namespace SCADA.CommonLib
{
    public class SystemConfig : ObservableObject
    {
        /// <summary>
        /// The initial values on these fields apply to a new instance. They also apply to any
        /// element missing from a loaded file, because XmlSerializer only sets the properties it
        /// finds.
        /// </summary>
        private string _ComputertTag;
        private bool _SingleModel = true;
        private bool _AutoCycle = false;
        private int _CycleTime = 5;
        private bool _AutomaticStart = false;
        private bool _CreateDesktopShortcut = false;
        private bool _ExitTip;
        private bool _AutoUpdate;
        private ExcuteModel _ExcuteModel;
        private StartupModel _StartupModel;
        private string _DeviceCfgFile = "DeviceCfg.json";
        private string _ProductTitle;
        private string _AuthorInfo;
        private string _BackgroundImage = @"Content\Img\SCADA2.png";
        private string _Icon = @"Content\Img\favicon.ico";
        private string _ProductName;
        private bool _ForceUser = true;
        private string _DefaultUser;
        private string _httpScheme;
        private string _WebServer;
        /// <summary>
        /// 0 means WebHost is built without a port suffix.
        /// </summary>
        private int _WebServerPort = 0;

        private bool _AllowClose = true;
        private string _ExitPassword;
        private bool _MenuIsExpanded = false;
        private bool _MsgIsExpanded = false;
        private bool _ShowShortCutBtn = true;
        private bool _IsFirstBoot = true;
        /// <summary>
        /// Defaults to LogLevel.All.
        /// </summary>
        private LogLevel _LogLevel = LogLevel.All;
        private WindowSize _WindowSize;

        /// <summary>
        /// IsReadOnly marks this setting as read-only for the editor. The setter itself still
        /// accepts values and notifies.
        /// </summary>
        [AutoViewProperty("电脑标签", Icon = "Material.DesktopClassic", LanguageSourceKey = "SysCfg_ComputerTag",
            IsReadOnly = true)]
        public string ComputerTag
        {
            get => _ComputertTag;
            set
            {
                // Every setter in this class follows the same steps: an unchanged value returns
                // early, and the name passed to OnPropertyChanged must match the property name, or
                // bindings will not refresh.
                if (value != _ComputertTag)
                {
                    _ComputertTag = value;
                    OnPropertyChanged("ComputerTag");
                }
            }
        }

        [AutoViewProperty("单例模式", Icon = "Material.HomeFloor1", LanguageSourceKey = "SysCfg_SignalModel")]
        public bool SingleModel
        {
            get => _SingleModel;
            set
            {
                if (value != _SingleModel)
                {
                    _SingleModel = value;
                    OnPropertyChanged("SingleModel");
                }
            }
        }

        /// <summary>
        /// Has no AutoViewProperty of its own. CycleTime refers to it through IsEnableBinding.
        /// </summary>
        public bool AutoCycle
        {
            get => _AutoCycle;
            set
            {
                if (value != _AutoCycle)
                {
                    _AutoCycle = value;
                    OnPropertyChanged("AutoCycle");
                }
            }
        }

        /// <summary>
        /// IsEnableBinding names AutoCycle, which ties whether this setting can be edited to that
        /// flag. It defaults to 5.
        /// </summary>
        [AutoViewProperty("循环周期(S)", IsEnableBinding = "AutoCycle", Icon = "Material.RecycleVariant",
            LanguageSourceKey = "SysCfg_CyclePlay")]
        public int CycleTime
        {
            get => _CycleTime;
            set
            {
                if (value != _CycleTime)
                {
                    _CycleTime = value;
                    OnPropertyChanged("CycleTime");
                }
            }
        }

        /// <summary>
        /// XmlIgnore keeps this out of the saved file, so after loading it is false until code sets
        /// it.
        /// </summary>
        [AutoViewProperty("开机自启动", Icon = "Material.Autorenew", LanguageSourceKey = "SysCfg_AutoStart")]
        [XmlIgnore]
        public bool AutomaticStart
        {
            get => _AutomaticStart;
            set
            {
                if (value != _AutomaticStart)
                {
                    _AutomaticStart = value;
                    OnPropertyChanged("AutomaticStart");
                }
            }
        }

        /// <summary>
        /// Also not persisted, so after loading it is false until code sets it.
        /// </summary>
        [AutoViewProperty("快捷方式", Icon = "Material.Redo", LanguageSourceKey = "SysCfg_ShortCut")]
        [XmlIgnore]
        public bool CreateDesktopShortcut
        {
            get => _CreateDesktopShortcut;
            set
            {
                if (value != _CreateDesktopShortcut)
                {
                    _CreateDesktopShortcut = value;
                    OnPropertyChanged("CreateDesktopShortcut");
                }
            }
        }

        [AutoViewProperty("退出时提示", Icon = "Material.InformationOutline", LanguageSourceKey = "SysCfg_ExitTip")]
        public bool ExitTip
        {
            get => _ExitTip;
            set
            {
                if (value != _ExitTip)
                {
                    _ExitTip = value;
                    OnPropertyChanged("ExitTip");
                }
            }
        }

        [AutoViewProperty("自动更新", Icon = "Material.AutoUpload", LanguageSourceKey = "SysCfg_AutoUpdate")]
        public bool AutoUpdate
        {
            get => _AutoUpdate;
            set
            {
                if (value != _AutoUpdate)
                {
                    _AutoUpdate = value;
                    OnPropertyChanged("AutoUpdate");
                }
            }
        }

        /// <summary>
        /// With no field initializer, this starts as the enum's zero value.
        /// </summary>
        [AutoViewProperty("运行方式", Icon = "Material.RunFast",
            ToolTip = "生产环境下,请勿使用调试模式,调试模式会有性能问题,切换至调试模式前请咨询开发者")]
        public ExcuteModel ExcuteModel
        {
            get => _ExcuteModel;
            set
            {
                if (value != _ExcuteModel)
                {
                    _ExcuteModel = value;
                    OnPropertyChanged("ExcuteModel");
                }
            }
        }

        /// <summary>
        /// Also starts as the enum's zero value, because its field has no initializer.
        /// </summary>
        [AutoViewProperty("启动方式", Icon = "Material.TrayArrowUp")]
        public StartupModel StartupModel
        {
            get => _StartupModel;
            set
            {
                if (value != _StartupModel)
                {
                    _StartupModel = value;
                    OnPropertyChanged("StartupModel");
                }
            }
        }

        /// <summary>
        /// Defaults to "DeviceCfg.json". StringType.IsFilePath marks the value as a file path for
        /// the editor.
        /// </summary>
        [AutoViewProperty("设备配置", StringType = StringType.IsFilePath, Icon = "Material.CardBulletedSettingsOutline", LanguageSourceKey = "SysCfg_DeviceConfig")]
        public string DeviceCfgFile
        {
            get => _DeviceCfgFile;
            set
            {
                if (value != _DeviceCfgFile)
                {
                    _DeviceCfgFile = value;
                    OnPropertyChanged("DeviceCfgFile");
                }
            }
        }

        [AutoViewProperty("窗口标题", Icon = "Material.WindowMaximize", LanguageSourceKey = "")]
        public string ProductTitle
        {
            get => _ProductTitle;
            set
            {
                if (value != _ProductTitle)
                {
                    _ProductTitle = value;
                    OnPropertyChanged("ProductTitle");
                }
            }
        }

        [AutoViewProperty("作者信息", Icon = "Material.Copyright")]
        public string AuthorInfo
        {
            get => _AuthorInfo;
            set
            {
                if (value != _AuthorInfo)
                {
                    _AuthorInfo = value;
                    OnPropertyChanged("AuthorInfo");
                }
            }
        }

        /// <summary>
        /// Marked as a file path twice: in AutoViewProperty and in a separate StringType attribute.
        /// The default is a relative path.
        /// </summary>
        [AutoViewProperty("标题图片", StringType = StringType.IsFilePath, Icon = "Material.FileImageOutline")]
        [StringType(StringType.IsFilePath)]
        public string BackgroundImage
        {
            get => _BackgroundImage;
            set
            {
                if (value != _BackgroundImage)
                {
                    _BackgroundImage = value;
                    OnPropertyChanged("BackgroundImage");
                }
            }
        }

        /// <summary>
        /// Marked as a file path in the same two ways as BackgroundImage, with its own relative
        /// default.
        /// </summary>
        [AutoViewProperty("软件图标", StringType = StringType.IsFilePath, Icon = "Material.ImageText")]
        [StringType(StringType.IsFilePath)]
        public string Icon
        {
            get => _Icon;
            set
            {
                if (value != _Icon)
                {
                    _Icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        [AutoViewProperty("产品名称", Icon = "", LanguageSourceKey = "")]
        public string ProductName
        {
            get => _ProductName;
            set
            {
                if (value != _ProductName)
                {
                    _ProductName = value;
                    OnPropertyChanged("ProductName");
                }
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        [AutoViewProperty("启用自动登录", Icon = "Material.AccountCheckOutline")]
        public bool ForceUser
        {
            get => _ForceUser;
            set
            {
                if (value != _ForceUser)
                {
                    _ForceUser = value;
                    OnPropertyChanged("ForceUser");
                }
            }
        }

        /// <summary>
        /// StringType.IsLimited with OptionItemsSource limits the choices to the strings in
        /// DefaultUserSource, a property on this same object.
        /// </summary>
        [AutoViewProperty("默认用户", StringType = StringType.IsLimited, OptionItemsSource = "DefaultUserSource",
            Icon = "Material.AccountCircleOutline")]
        public string DefaultUser
        {
            get => _DefaultUser;
            set
            {
                if (value != _DefaultUser)
                {
                    _DefaultUser = value;
                    OnPropertyChanged("DefaultUser");
                }
            }
        }

        /// <summary>
        /// Not persisted, so it is null after loading until it is filled at run time.
        /// </summary>
        [XmlIgnore]
        public List<string> DefaultUserSource { get; set; }

        public string WebHost
        {
            get
            {
                if (WebServerPort == 0)
                    return $"{HttpScheme}://{WebServer}";
                else
                {
                    return $"{HttpScheme}://{WebServer}:{WebServerPort}";
                }
            }
        }

        /// <summary>
        /// Never stored in the XML. It is worked out from WebServer on the first read: "http" when
        /// StringHelper.IsIP accepts it, otherwise "https". The result is then held in _httpScheme
        /// until WebServer changes.
        /// </summary>
        [XmlIgnore]
        public string HttpScheme
        {
            get
            {
                if (!string.IsNullOrEmpty(_httpScheme))
                    return _httpScheme;
                if (StringHelper.IsIP(WebServer))
                    _httpScheme = "http";
                else
                    _httpScheme = "https";
                return _httpScheme;
            }
        }

        [AutoViewProperty("服务器地址", Icon = "Material.Web")]
        public string WebServer
        {
            get => _WebServer;
            set
            {
                // Clearing _httpScheme makes the next HttpScheme read test the new server value
                // again. The extra notifications tell bindings that WebHost and HttpScheme depend
                // on this property.
                if (value != _WebServer)
                {
                    _WebServer = value;
                    _httpScheme = null;
                    OnPropertyChanged("WebServer");
                    OnPropertyChanged("WebHost");
                    OnPropertyChanged("HttpScheme");
                }
            }
        }

        [AutoViewProperty("服务器端口", Icon = "Material.LanPending", ToolTip = "默认端口填0即可")]
        public int WebServerPort
        {
            get => _WebServerPort;
            set
            {
                // A port change only alters the suffix of WebHost. HttpScheme is raised too, but
                // its cached value stays the same.
                if (value != _WebServerPort)
                {
                    _WebServerPort = value;
                    OnPropertyChanged("WebServerPort");
                    OnPropertyChanged("WebHost");
                    OnPropertyChanged("HttpScheme");
                }
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        [AutoViewProperty("允许关闭", Icon = "Material.WindowClose")]
        public bool AllowClose
        {
            get => _AllowClose;
            set
            {
                if (value != _AllowClose)
                {
                    _AllowClose = value;
                    OnPropertyChanged("AllowClose");
                }
            }
        }

        [AutoViewProperty("显示快捷按钮", Icon = "Material.ArrowULeftTop")]
        public bool ShowShortCutBtn
        {
            get => _ShowShortCutBtn;
            set
            {
                if (value != _ShowShortCutBtn)
                {
                    _ShowShortCutBtn = value;
                    OnPropertyChanged("ShowShortCutBtn");
                }
            }
        }

        /// <summary>
        /// Stored and serialized like the other string settings.
        /// </summary>
        [AutoViewProperty("退出密码", Icon = "Material.LockOutline", ToolTip = "退出时要求输入密码,密码为空则不需要密码")]
        public string ExitPassword
        {
            get => _ExitPassword;
            set
            {
                if (value != _ExitPassword)
                {
                    _ExitPassword = value;
                    OnPropertyChanged("ExitPassword");
                }
            }
        }

        /// <summary>
        /// MenuIsExpanded, MsgIsExpanded and IsFirstBoot carry no AutoViewProperty. They are still
        /// written to the file but have no editor metadata.
        /// </summary>
        public bool MenuIsExpanded
        {
            get => _MenuIsExpanded;
            set
            {
                if (value != _MenuIsExpanded)
                {
                    _MenuIsExpanded = value;
                    OnPropertyChanged("MenuIsExpanded");
                }
            }
        }

        public bool MsgIsExpanded
        {
            get => _MsgIsExpanded;
            set
            {
                if (value != _MsgIsExpanded)
                {
                    _MsgIsExpanded = value;
                    OnPropertyChanged("MsgIsExpanded");
                }
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool IsFirstBoot
        {
            get => _IsFirstBoot;
            set
            {
                if (value != _IsFirstBoot)
                {
                    _IsFirstBoot = value;
                    OnPropertyChanged("IsFirstBoot");
                }
            }
        }

        [AutoViewProperty("日志级别", Icon = "Material.MathLog", LanguageSourceKey = "SysCfg_LogLevel")]
        public LogLevel LogLevel
        {
            get => _LogLevel;
            set
            {
                if (value != _LogLevel)
                {
                    _LogLevel = value;
                    OnPropertyChanged("LogLevel");
                }
            }
        }

        /// <summary>
        /// With no field initializer, this starts as the enum's zero value.
        /// </summary>
        [AutoViewProperty("窗口大小", Icon = "Material.Resize", LanguageSourceKey = "SysCfg_WindowSize")]
        public WindowSize WindowSize
        {
            get => _WindowSize;
            set
            {
                if (value != _WindowSize)
                {
                    _WindowSize = value;
                    OnPropertyChanged("WindowSize");
                }
            }
        }
    }
}
