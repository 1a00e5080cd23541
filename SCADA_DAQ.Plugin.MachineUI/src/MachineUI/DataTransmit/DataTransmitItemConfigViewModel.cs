/*
 * Edits one data-transmit task in the UI and converts it to and from the DataTransmitItemConfig
 * model. Create gives the source and destination sides their own copies of the available channel
 * types, then Restore loads a saved config. The explicit operator turns the edited state back into
 * a config. Each side pairs a channel type name with a parameter view model. Setting the channel
 * builds a default parameter object for that type, and the parameter object and its one-line text
 * form are kept in step through change notifications and UpdatePropertyByStr. The channel must be
 * set before the parameter object, because the change handler is attached only while a channel
 * name is present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Comm;
using SCADA.OpcUa;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using SCADA_DAQ.Plugin.MachineUI.Config.CommConfig;

namespace SCADA_DAQ.Plugin.MachineUI.DataTransmit
{
    public class DataTransmitItemConfigViewModel : ObservableObject
    {
        #region 字段

        private DelegateCommand _CommInfoEditCommand;
        private DelegateCommand _DstCommInfoEditCommand;
        private string _TransmitTask;
        private TransmitModel _TransmitModel;
        private string _SrcChannel;
        private List<ClassInfo> _SrcCommWays;
        private BaseTransmitComViewModel _SrcComInfo;
        private string _srcComInfoStr;
        private string _DstChannel;
        private List<ClassInfo> _DstCommWays;
        private BaseTransmitComViewModel _DstComInfo;
        private string _dstComInfoStr;
        private bool _OutputMessage;
        private string _Desc;
        /// <summary>
        /// Items start in a default group and enabled until Restore or the user changes them.
        /// </summary>
        private string _GroupName = "默认组";
        private bool _IsEnable = true;

        #endregion

        public DataTransmitItemConfigViewModel()
        {
        }

        /// <summary>
        /// Bound to the source parameter text field through CommandBindingPath on SrcComInfoStr;
        /// nothing in this class assigns it, so it stays null until set through the property.
        /// </summary>
        public DelegateCommand CommInfoEditCommand
        {
            get { return _CommInfoEditCommand; }
            set
            {
                if (value != _CommInfoEditCommand)
                {
                    _CommInfoEditCommand = value;
                    OnPropertyChanged(nameof(CommInfoEditCommand));
                }
            }
        }

        public DelegateCommand DstCommInfoEditCommand
        {
            get { return _DstCommInfoEditCommand; }
            set
            {
                if (value != _DstCommInfoEditCommand)
                {
                    _DstCommInfoEditCommand = value;
                    OnPropertyChanged(nameof(DstCommInfoEditCommand));
                }
            }
        }

        [AutoViewProperty("分组", Icon = "Material.FileTree")]
        public string GroupName
        {
            get { return _GroupName; }
            set
            {
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged(nameof(GroupName));
                }
            }
        }

        [AutoViewProperty("是否启用", Icon = "Material.CheckboxMarkedOutline")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged(nameof(IsEnable));
                }
            }
        }

        [AutoViewProperty("任务名称", Icon = "Material.CalendarCheckOutline")]
        public string TransmitTask
        {
            get { return _TransmitTask; }
            set
            {
                if (value != _TransmitTask)
                {
                    _TransmitTask = value;
                    OnPropertyChanged(nameof(TransmitTask));
                }
            }
        }

        [AutoViewProperty("传输模式", Icon = "Material.SwapHorizontal")]
        public TransmitModel TransmitModel
        {
            get { return _TransmitModel; }
            set
            {
                if (value != _TransmitModel)
                {
                    _TransmitModel = value;
                    OnPropertyChanged(nameof(TransmitModel));
                }
            }
        }

        /// <summary>
        /// Holds the full type name of the chosen source channel class, matched against
        /// ClassType.FullName of the entries in SrcCommWays.
        /// </summary>
        [AutoViewProperty("源通道", StringType = StringType.IsLimited, OptionItemsSource = "SrcCommWays",
            DisplayMemberPath = "Name", SelectedValuePath = "ClassType.FullName", Icon = "Material.SourceBranch")]
        public string SrcChannel
        {
            get => _SrcChannel;
            set
            {
                if (value != _SrcChannel)
                {
                    // The field is written before SrcComInfo is replaced, so SrcComInfo's setter
                    // sees a non-null channel and attaches its change handler. Any channel change
                    // discards the current parameters and starts from the type's defaults; for
                    // example, picking the serial type gives a new serial object with PortName
                    // COM1. If SrcCommWays is null or no entry matches, GetCommViewModel receives
                    // null and the parameter object is cleared.
                    _SrcChannel = value;
                    SrcComInfo =
                        GetCommViewModel(SrcCommWays?.FirstOrDefault(t => t.ClassType.FullName == value)?.ClassType);
                    OnPropertyChanged(nameof(SrcChannel));
                }
            }
        }

        /// <summary>
        /// Option list for the source channel picker, kept out of XML and JSON because Create
        /// supplies it each time an item is built.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public List<ClassInfo> SrcCommWays
        {
            get => _SrcCommWays;
            set
            {
                if (value != _SrcCommWays)
                {
                    _SrcCommWays = value;
                    OnPropertyChanged(nameof(SrcCommWays));
                }
            }
        }

        [JsonIgnore]
        [XmlElement("TcpComm", typeof(TcpCommConfigViewModel))]
        [XmlElement("SerialComm", typeof(SerialCommConfigViewModel))]
        public BaseTransmitComViewModel SrcComInfo
        {
            get { return _SrcComInfo; }
            set
            {
                if (value != _SrcComInfo)
                {
                    // Detaching from the old object first stops an abandoned parameter object from
                    // still driving this item's notifications.
                    if (_SrcComInfo != null)
                    {
                        _SrcComInfo.PropertyChanged -= SrcComInfo_PropertyChanged;
                    }

                    _SrcComInfo = value;
                    // The handler is attached only while a source channel is set; both Restore and
                    // the SrcChannel setter set the channel first, so this holds on those paths.
                    if (_SrcChannel != null && _SrcComInfo != null)
                    {
                        _SrcComInfo.PropertyChanged += SrcComInfo_PropertyChanged;
                    }

                    OnPropertyChanged(nameof(SrcComInfo));
                    // The cached text is written to the field directly; going through
                    // SrcComInfoStr's setter would parse it straight back into the object.
                    _srcComInfoStr = _SrcComInfo?.ToString();
                    OnPropertyChanged(nameof(SrcComInfoStr));
                }
            }
        }

        [JsonIgnore]
        [AutoViewProperty("源通道参数", Icon = "Material.AlphabeticalVariant", CommandBindingPath = nameof(CommInfoEditCommand))]
        public string SrcComInfoStr
        {
            get => _srcComInfoStr;
            set
            {
                if (_srcComInfoStr != value)
                {
                    // The typed text is stored as entered and then parsed into the parameter
                    // object. With a null SrcComInfo it is only stored. The serial and TCP server
                    // parsers leave their values unchanged on bad text, while this field keeps the
                    // typed text.
                    _srcComInfoStr = value;
                    SrcComInfo?.UpdatePropertyByStr(value);
                    OnPropertyChanged(nameof(SrcComInfoStr));
                }
            }
        }

        /// <summary>
        /// Runs when a field inside the source parameter object changes; it re-raises SrcComInfo
        /// and recomputes the cached text from the object's ToString.
        /// </summary>
        private void SrcComInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SrcComInfo));
            _srcComInfoStr = SrcComInfo?.ToString();
        }


        /// <summary>
        /// Mirrors SrcChannel for the destination side, with options drawn from DstCommWays.
        /// </summary>
        [AutoViewProperty("分发通道", StringType = StringType.IsLimited, OptionItemsSource = "DstCommWays",
            DisplayMemberPath = "Name", SelectedValuePath = "ClassType.FullName", Icon = "Material.SourceMerge")]
        public string DstChannel
        {
            get => _DstChannel;
            set
            {
                if (value != _DstChannel)
                {
                    // Assigned before DstComInfo so the DstComInfo setter attaches its handler; an
                    // unknown or unlisted type clears DstComInfo.
                    _DstChannel = value;
                    DstComInfo =
                        GetCommViewModel(DstCommWays?.FirstOrDefault(t => t.ClassType.FullName == value)?.ClassType);
                    OnPropertyChanged(nameof(DstChannel));
                }
            }
        }


        [XmlIgnore]
        [JsonIgnore]
        public List<ClassInfo> DstCommWays
        {
            get => _DstCommWays;
            set
            {
                if (value != _DstCommWays)
                {
                    _DstCommWays = value;
                    OnPropertyChanged(nameof(DstCommWays));
                }
            }
        }

        [JsonIgnore]
        [XmlElement("TcpComm", typeof(TcpCommConfigViewModel))]
        [XmlElement("SerialComm", typeof(SerialCommConfigViewModel))]
        public BaseTransmitComViewModel DstComInfo
        {
            get { return _DstComInfo; }
            set
            {
                if (value != _DstComInfo)
                {
                    if (_DstComInfo != null)
                    {
                        _DstComInfo.PropertyChanged -= DstComInfo_PropertyChanged;
                    }

                    _DstComInfo = value;
                    // Same rule as the source side: the handler is attached only when DstChannel
                    // is set.
                    if (_DstChannel != null && _DstComInfo != null)
                    {
                        _DstComInfo.PropertyChanged += DstComInfo_PropertyChanged;
                    }

                    OnPropertyChanged(nameof(DstComInfo));
                    _dstComInfoStr = _DstComInfo?.ToString();
                    OnPropertyChanged(nameof(DstComInfoStr));
                }
            }
        }

        [JsonIgnore]
        [AutoViewProperty("分发通道参数", Icon = "Material.AlphabeticalVariant", CommandBindingPath = nameof(DstCommInfoEditCommand))]
        public string DstComInfoStr
        {
            get => _dstComInfoStr;
            set
            {
                if (_dstComInfoStr != value)
                {
                    _dstComInfoStr = value;
                    DstComInfo?.UpdatePropertyByStr(value);
                    OnPropertyChanged(nameof(DstComInfoStr));
                }
            }
        }

        [AutoViewProperty("输出报文")]
        public bool OutputMessage
        {
            get { return _OutputMessage; }
            set
            {
                if (value != _OutputMessage)
                {
                    _OutputMessage = value;
                    OnPropertyChanged(nameof(OutputMessage));
                }
            }
        }

        [AutoViewProperty("描述")]
        public string Desc
        {
            get { return _Desc; }
            set
            {
                if (value != _Desc)
                {
                    _Desc = value;
                    OnPropertyChanged(nameof(Desc));
                }
            }
        }

        /// <summary>
        /// Plain auto-property without change notification; Restore copies it from the config.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Destination counterpart of SrcComInfo_PropertyChanged: re-raises DstComInfo and
        /// refreshes the cached text.
        /// </summary>
        private void DstComInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(DstComInfo));
            _dstComInfoStr = DstComInfo?.ToString();
        }


        /// <summary>
        /// Channel type names are copied into each CommType; GetComConfig returns null for an
        /// unrecognised or missing parameter object, and that side then gets no CommType.
        /// </summary>
        public static explicit operator DataTransmitItemConfig(DataTransmitItemConfigViewModel viewModel)
        {
            var config = new DataTransmitItemConfig();
            config.GroupName = viewModel.GroupName;
            config.IsEnable = viewModel.IsEnable;
            config.OutputMessage = viewModel.OutputMessage;
            config.TransmitTask = viewModel.TransmitTask;
            config.DstChannel = viewModel.DstChannel;
            config.SrcChannel = viewModel.SrcChannel;
            config.TransmitModel = viewModel.TransmitModel;
            config.Desc = viewModel.Desc;
            // Both parameter objects are converted before the CommType assignments below, because
            // those assignments need the converted objects.
            config.DstComInfo = GetComConfig(viewModel.DstComInfo);
            config.SrcComInfo = GetComConfig(viewModel.SrcComInfo);
            if (config.SrcComInfo != null) config.SrcComInfo.CommType = viewModel.SrcChannel;
            if (config.DstComInfo != null) config.DstComInfo.CommType = viewModel.DstChannel;
            return config;
        }

        /// <summary>
        /// Each side receives its own list through ToList, so the two option lists are separate; a
        /// null commWays throws from ToList before any view model is returned.
        /// </summary>
        public static DataTransmitItemConfigViewModel Create(DataTransmitItemConfig config,
            List<ClassInfo> commWays)
        {
            var transmitConfig = new DataTransmitItemConfigViewModel()
            {
                SrcCommWays = commWays.ToList(),
                DstCommWays = commWays.ToList(),
            };
            // Restore runs after the option lists are assigned, because the channel setters look
            // up types in them.
            transmitConfig.Restore(config);
            return transmitConfig;
        }

        public void Restore(DataTransmitItemConfig config)
        {
            // A null config leaves the view model untouched, including its edit flags.
            if (config == null) return;
            ID = config.ID;
            GroupName = config.GroupName;
            IsEnable = config.IsEnable;

            // Setting the channels first creates default parameter objects and lets the ComInfo
            // setters attach their handlers; the ComInfo assignments below then replace those
            // defaults with the saved parameters. For example, a saved SerialTransmitConfig ends
            // as a serial view model built from it, while a null saved parameter object leaves
            // that side's ComInfo null.
            DstChannel = config.DstChannel;
            SrcChannel = config.SrcChannel;
            TransmitTask = config.TransmitTask;
            TransmitModel = config.TransmitModel;
            OutputMessage = config.OutputMessage;
            Desc = config.Desc;
            DstComInfo = GetCommViewModel(config.DstComInfo);
            SrcComInfo = GetCommViewModel(config.SrcComInfo);
            // Clearing the inherited edit flags last leaves a freshly loaded item reported as
            // neither deleted, new nor modified, whatever the setters above raised.
            IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }

        private static BaseTransmitComViewModel GetCommViewModel(Type commType)
        {
            if (commType == typeof(SerialComm))
            {
                return new SerialTransmitComViewModel()
                {
                    PortName = "COM1"
                };
            }

            if (commType == typeof(TcpComm) || commType == typeof(UdpComm))
            {
                return new TcpTransmitComViewModel()
                {
                    IPAddress = "0.0.0.0"
                };
            }

            if (commType == typeof(TcpServer))
            {
                return new TcpServerTransmitComViewModel();
            }

            return null;
        }

        /// <summary>
        /// Converts a parameter view model to its config through the explicit operator of its
        /// class; the first matching type wins, and anything else, including null, yields null.
        /// </summary>
        private static BaseDataTransmitCom GetComConfig(BaseTransmitComViewModel commViewModel)
        {
            if (commViewModel is SerialTransmitComViewModel serialViewModel)
            {
                return (SerialTransmitConfig) serialViewModel;
            }

            if (commViewModel is TcpTransmitComViewModel tcpViewModel)
            {
                return (TcpTransmitConfig) tcpViewModel;
            }

            if (commViewModel is TcpServerTransmitComViewModel tcpServerViewModel)
            {
                return (TcpServerTransmitConfig) tcpServerViewModel;
            }

            return null;
        }

        /// <summary>
        /// Reverse of GetComConfig: builds a parameter view model from a saved config by its
        /// runtime type. TcpServerTransmitConfig is tested before TcpTransmitConfig, and a null or
        /// unknown config gives null.
        /// </summary>
        private BaseTransmitComViewModel GetCommViewModel(BaseDataTransmitCom comInfo)
        {
            if (comInfo is SerialTransmitConfig serial)
            {
                return SerialTransmitComViewModel.Create(serial);
            }

            if (comInfo is TcpServerTransmitConfig tcpServe)
            {
                return TcpServerTransmitComViewModel.Create(tcpServe);
            }

            if (comInfo is TcpTransmitConfig tcp)
            {
                return TcpTransmitComViewModel.Create(tcp);
            }

            return null;
        }
    }
}
