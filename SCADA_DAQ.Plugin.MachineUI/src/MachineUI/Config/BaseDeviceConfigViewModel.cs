/*
 * Holds the editable settings of one device for the configuration UI, and most setters raise a
 * change event only when the value really changes. Assigning Protocol narrows CommWays, the list
 * of connection kinds the UI offers. Assigning CommWay swaps ComInfo for a default connection
 * object of the matching kind, and GetCommInfo later turns ComInfo into the plain config for that
 * CommWay. ComInfo and ComInfoStr are two views of one connection: ToString produces the text form
 * and UpdatePropertyByStr reads it back. The string in CommWay picks the connection kind, so it
 * has to agree with ComInfo's runtime type.
 */
using Newtonsoft.Json;
using SCADA.Attr;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Comm;
using SCADA.CommConfig;
using SCADA.OpcDa;
using SCADA.OpcUa;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.MachineUI.Config.CommConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// 设备配置
    /// </summary>
    public class BaseDeviceConfigViewModel : ObservableObject
    {
        #region ==================== 【 基础 】 设备 ====================

        [XmlAttribute]
        public string UID
        {
            get => _UID;
            set
            {
                if (value != _UID)
                {
                    _UID = value;
                    OnPropertyChanged("UID");
                }
            }
        }

        /// <summary>
        /// Each instance starts with a fresh GUID, so new devices get distinct identifiers; a UID
        /// attribute loaded from XML replaces it.
        /// </summary>
        private string _UID = Guid.NewGuid().ToString();
        /// <summary>
        /// 分组名
        /// </summary>
        [AutoViewProperty("分组", Icon = "Material.TagMultiple")]
        [XmlAttribute]
        public string GroupName
        {
            get => _GroupName;
            set
            {
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged("GroupName");
                }
            }
        }

        private string _GroupName = "默认组";

        [AutoViewProperty("设备地址", Icon = "OrderNumericAscending")]
        [XmlAttribute]
        public string DeviceAddress
        {
            // A null value reads back as an empty string, so bindings and comparisons never see
            // null; DeviceID, DeviceType, Protocol and Desc follow the same rule.
            get => _DeviceAddress ?? "";
            set
            {
                if (value != _DeviceAddress)
                {
                    _DeviceAddress = value;
                    OnPropertyChanged("DeviceAddress");
                }
            }
        }

        /// <summary>
        /// New devices start at address "1".
        /// </summary>
        private string _DeviceAddress = 1.ToString();

        [AutoViewProperty("设备ID", Icon = "CardAccountDetailsOutline")]
        [XmlAttribute]
        [StringLength(256, MinimumLength = 2)]
        public string DeviceID
        {
            // Validation requires 2 to 256 characters, so a one-character ID is reported as
            // invalid even though the setter stores it.
            get => _DeviceID ?? "";
            set
            {
                if (value != _DeviceID)
                {
                    _DeviceID = value;
                    OnPropertyChanged("DeviceID");
                }
            }
        }
        private string _DeviceID;

        [AutoViewProperty("设备类型", Icon = "CellphoneLink", StringType = StringType.IsLimited)]
        [XmlAttribute]
        [Required]
        [StringLength(256, MinimumLength = 1)]
        public string DeviceType
        {
            get => _DeviceType ?? "";
            set
            {
                if (value != _DeviceType)
                {
                    _DeviceType = value;
                    OnPropertyChanged("DeviceType");
                }
            }
        }
        private string _DeviceType;

        /// <summary>
        /// 协议
        /// </summary>
        [AutoViewProperty("通信协议", Icon = "LanConnect", StringType = StringType.IsLimited)]
        [XmlAttribute]
        [Required]
        [StringLength(256, MinimumLength = 1)]
        public string Protocol
        {
            get => _Protocol ?? "";
            set
            {
                if (value != _Protocol)
                {
                    // On every protocol change the candidate list is rebuilt from the registered
                    // communication types. An OPC UA device is offered only OpcUaComm, an OPC DA
                    // device only OpcDaComm, and any other protocol gets every registered type
                    // except those two.
                    _Protocol = value;
                    List<ClassInfo> TypeDesc;
                    if (_Protocol == typeof(OpcUaDevice).FullName)
                    {
                        TypeDesc = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t == typeof(OpcUaComm)).ToList());
                    }
                    else if (_Protocol == typeof(OpcDaDevice).FullName)
                    {
                        TypeDesc = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t == typeof(OpcDaComm)).ToList());
                    }
                    else if (_Protocol!=null&&_Protocol.StartsWith("SCADA.Drive.Mitsubishi.FX.FX"))
                    {
                        TypeDesc = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t != typeof(OpcUaComm) && t != typeof(OpcDaComm)).ToList());
                    }
                    else
                    {
                        TypeDesc = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t != typeof(OpcUaComm) && t != typeof(OpcDaComm)).ToList());
                    }

                    // CommWays is replaced only when the new list differs in length or in the
                    // class type at any position. An unchanged list therefore keeps its instance
                    // and raises no change event; for example, two protocols that yield the same
                    // types in the same order leave CommWays untouched.
                    if (CommWays == null || CommWays.Count != TypeDesc.Count)
                    {
                        CommWays = TypeDesc;
                    }
                    else
                    {
                        for (int i = 0; i < CommWays.Count; i++)
                        {
                            if (CommWays[i].ClassType.FullName != TypeDesc[i].ClassType.FullName)
                            {
                                CommWays = TypeDesc;
                                break;
                            }
                        }
                    }                    
                    //切换不同的协议时，切换不同的连接方式
                    if (DeviceHelper.GetInstance().PlcDrives.TryGetValue(_Protocol, out Type plcDrive))
                    {
                        DefaultCommWayAttribute attribute = plcDrive.GetCustomAttribute<DefaultCommWayAttribute>();
                        if (attribute != null)
                        {
                            if (ComInfo != null)
                            {
                                ComInfo.CanShare = attribute.CanShare;
                            }
                        }
                    }
                    // The event is raised last, so listeners that react to Protocol already see
                    // the narrowed CommWays and the updated CanShare.
                    OnPropertyChanged("Protocol");
                }
            }
        }
        private string _Protocol;

        [AutoViewProperty("设备描述", Icon = "OrderBoolDescending")]
        [XmlAttribute]
        public string Desc
        {
            get => _Desc ?? "";
            set
            {
                if (value != _Desc)
                {
                    _Desc = value;
                    OnPropertyChanged("Desc");
                }
            }
        }
        private string _Desc;

        [AutoViewProperty("启用", Icon = "CheckboxMarkedOutline")]
        [XmlAttribute]
        public bool IsEnable
        {
            get => _IsEnable;
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }
        private bool _IsEnable = true;

        [AutoViewProperty("模拟", Icon = "CheckboxMarkedOutline")]
        [XmlAttribute]

        public bool Simulated
        {
            get => _Simulated;

            set
            {
                if (value != _Simulated)
                {
                    _Simulated = value;
                    OnPropertyChanged("Simulated");
                }
            }
        }
        private bool _Simulated;

        [XmlAttribute]
        public DateTime LastEditTime
        {
            get => _LastEditTime;
            set
            {
                if (value != _LastEditTime)
                {
                    _LastEditTime = value;
                    OnPropertyChanged("LastEditTime");
                }
            }
        }
        private DateTime _LastEditTime;

        /// <summary>
        /// The XML element name records the concrete connection type, so ComInfo comes back from
        /// XML as the matching view model; JSON skips it entirely.
        /// </summary>
        [JsonIgnore]
        [XmlElement("TcpComm", Type = typeof(TcpCommConfigViewModel))]
        [XmlElement("SerialComm", Type = typeof(SerialCommConfigViewModel))]
        [XmlElement("OpcUaComm", Type = typeof(OpcUaCommViewModel))]
        [XmlElement("OpcDaComm", Type = typeof(OpcDaCommViewModel))]
        [XmlElement("HttpComm", Type = typeof(HttpCommConfigViewModel))]
        [XmlElement("FolderComm", Type = typeof(FolderCommConfigViewModel))]
        public BaseCommViewModel ComInfo
        {
            get => _ComInfo;
            set
            {
                if (value != _ComInfo)
                {
                    if (_ComInfo != null)
                    {
                        // The old connection is unsubscribed before it is replaced, so later edits
                        // to it no longer refresh this device.
                        _ComInfo.PropertyChanged -= ComInfo_PropertyChanged;
                    }
                    _ComInfo = value;
                    // The listener is attached only once a CommWay is set. The CommWay setter
                    // stores its value before it assigns a default ComInfo, so connections created
                    // there are tracked, while a connection assigned while CommWay is still null
                    // is not.
                    if (_CommWay != null && _ComInfo != null)
                    {
                        _ComInfo.PropertyChanged += ComInfo_PropertyChanged;
                    }
                    OnPropertyChanged("ComInfo");
                    // Going through the ComInfoStr setter hands the new connection's own text back
                    // to its UpdatePropertyByStr, and that setter raises ComInfoStr's event before
                    // the line below raises it again.
                    ComInfoStr = _ComInfo?.ToString();
                    OnPropertyChanged("ComInfoStr");
                }
            }
        }
        private BaseCommViewModel _ComInfo;

        [JsonIgnore]
        public string ComInfoStr
        {
            get => _comInfoStr;
            set
            {
                if (_comInfoStr != value)
                {
                    _comInfoStr = value;
                    // Typed text is parsed into the current connection; when there is no
                    // connection, the text is only stored.
                    ComInfo?.UpdatePropertyByStr(value);
                    OnPropertyChanged("ComInfoStr");
                }
            }
        }
        private string _comInfoStr;

        private void ComInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("ComInfo");
            // The backing field is refreshed directly, bypassing the setter, so a change coming
            // from the connection does not feed its own text back into UpdatePropertyByStr.
            _comInfoStr = ComInfo?.ToString();
        }

        /// <summary>
        /// 通信方式  使用时赋值 GetInstance().CommWays[CommWay];
        /// </summary>
        [AutoViewProperty("通信方式", WaterMark = "", Icon = "Material.VideoInputComponent", StringType = StringType.IsLimited, 
            OptionItemsSource = "CommWays", DisplayMemberPath = "Name", SelectedValuePath = "ClassType.FullName")]
        [XmlAttribute]
        [Required]
        [StringLength(10000, MinimumLength = 1, ErrorMessage = "通信方式不能为空")]
        public string CommWay
        {
            get => _CommWay;
            set
            {
                if (value != _CommWay)
                {                    
                    // The value is stored before the branches below so that the ComInfo setter
                    // sees a non-null CommWay and subscribes to the new connection.
                    _CommWay = value;
                    //切换通信方式后 切换为默认的配置
                    if (value == typeof(OpcUaComm).FullName)
                    {
                        // Each branch replaces ComInfo only when it is not already the matching
                        // view model, and an unrecognised CommWay leaves ComInfo as it is.
                        // Example: switching between two CommWays that both count as TCP keeps the
                        // existing TcpCommConfigViewModel, with its IP and port.
                        if (!(ComInfo is OpcUaCommViewModel))
                        {
                            ComInfo = new OpcUaCommViewModel()
                            {
                                ServerAddress = "opc.tcp://127.0.0.1:7883"
                            };
                        }
                    }
                    else if (value == typeof(OpcDaComm).FullName)
                    {
                        if (!(ComInfo is OpcDaCommViewModel))
                        {
                            ComInfo = new OpcDaCommViewModel()
                            {
                                ServerAddress = "127.0.0.1"
                            };
                        }
                    }
                    else if (!string.IsNullOrEmpty(value)&&DeviceHelper.GetInstance().CommWays.ContainsKey(value) && DeviceHelper.CommWayIsTcp(DeviceHelper.GetInstance().CommWays[value]))
                    {
                        // The TCP test is reached only after both OPC names fail to match, and it
                        // applies to any registered type that DeviceHelper.CommWayIsTcp accepts,
                        // so every such type shares TcpCommConfigViewModel.
                        if (!(ComInfo is TcpCommConfigViewModel))
                        {
                            ComInfo = new TcpCommConfigViewModel()
                            {
                                IPAddress = "127.0.0.1",
                                Port = 0,
                                Timeout = 500
                            };
                        }
                    }
                    else if (_CommWay == typeof(SerialComm).FullName)
                    {
                        if (!(_ComInfo is SerialCommConfigViewModel))
                        {
                            ComInfo = new SerialCommConfigViewModel()
                            {
                                PortName = "COM1",
                                BaudRate = 9600,
                                DataBits = 8,
                                StopBits = StopBits.One,
                                Parity = Parity.None,
                                Timeout = 500
                            };
                        }
                    }
                    else if (_CommWay == "SCADA.Comm.HttpComm")
                    {
                        // HTTP is matched by its full type name written as a string, while the
                        // other branches compare against typeof names.
                        if (!(ComInfo is HttpCommConfigViewModel))
                        {
                            ComInfo = new HttpCommConfigViewModel() { ServerUrl = "http://127.0.0.1" };
                        }
                    }
                    else if (_CommWay == typeof(FolderComm).FullName)
                    {
                        if (!(ComInfo is FolderCommConfigViewModel))
                        {
                            ComInfo = new FolderCommConfigViewModel();
                        }
                    }
                    OnPropertyChanged("CommWay");
                }
            }
        }
        private string _CommWay;

        /// <summary>
        /// 轮询周期
        /// </summary>
        [AutoViewProperty("轮询周期", Icon = "Material.TimerSand")]
        [XmlAttribute]
        [Range(10, 7200000)]
        public int PollRate
        {
            get => _PollRate;
            set
            {
                if (value != _PollRate)
                {
                    _PollRate = value;
                    OnPropertyChanged("PollRate");
                }
            }
        }
        /// <summary>
        /// Defaults to 500, which lies inside the validated range of 10 to 7200000.
        /// </summary>
        private int _PollRate = 500;

        /// <summary>
        /// 已经定义
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [ModifyIgnore]
        public bool IsDefined
        {
            // Kept out of XML, JSON and modification tracking, so the flag lives only in memory.
            get => _IsDefined;
            set
            {
                if (value != _IsDefined)
                {
                    _IsDefined = value;
                    OnPropertyChanged("IsDefined");
                }
            }
        }
        private bool _IsDefined;
        /// <summary>
        /// 可选通信方式
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public List<ClassInfo> CommWays
        {
            // Neither serializer stores this list, and only the Protocol setter rebuilds it, so a
            // loaded device gets its choices only once Protocol is assigned.
            get => _CommWays;
            set
            {
                if (value != _CommWays)
                {
                    _CommWays = value;
                    OnPropertyChanged("CommWays");
                }
            }
        }
        private List<ClassInfo> _CommWays;
        /// <summary>
        /// 通信参数
        /// </summary>
        /// <returns></returns>
        protected BaseCommConfig GetCommInfo()
        {
            // The branches follow the same order as the CommWay setter and convert the view model
            // with its explicit operator. The cast to the view-model type throws
            // InvalidCastException if ComInfo holds another kind, and an unmatched CommWay returns
            // null.
            if (CommWay == typeof(OpcUaComm).FullName)
            {
                return (OpcUaCommConfig)(OpcUaCommViewModel)ComInfo;
            }
            else if (CommWay == typeof(OpcDaComm).FullName)
            {
                return (OpcDaCommConfig)(OpcDaCommViewModel)ComInfo;
            }
            else if (!string.IsNullOrEmpty(CommWay) && DeviceHelper.GetInstance().CommWays.ContainsKey(CommWay) && DeviceHelper.CommWayIsTcp(DeviceHelper.GetInstance().CommWays[CommWay]))
            {
                return (TCPCommConfig)(TcpCommConfigViewModel)ComInfo;
            }
            else if (CommWay == typeof(SerialComm).FullName)
            {
                return (SerialCommConfig)(SerialCommConfigViewModel)ComInfo;
            }
            else if (CommWay == "SCADA.Comm.HttpComm")
            {
                return (HttpCommConfig)(HttpCommConfigViewModel)ComInfo;
            }
            else if (CommWay == typeof(FolderComm).FullName)
            {
                return (FolderCommConfig)(FolderCommConfigViewModel)ComInfo;
            }
            return null;
        }
        #endregion

        //自定义
        public List<RegAnnotationExViewModel> MemonryRegs { get; set; }
        /// <summary>
        /// This is a field rather than a property, so it raises no change events; each instance
        /// starts with an empty dictionary.
        /// </summary>
        public Dictionary<string, string> MemonryDefaultValue = new Dictionary<string, string>();
    }
}
