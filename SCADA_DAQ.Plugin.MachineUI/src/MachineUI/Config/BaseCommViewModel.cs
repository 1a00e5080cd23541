/*
 * Base class for communication-settings view models, holding the timeout, polling interval and
 * channel-sharing flags with change notification, XML attribute mapping and AutoViewProperty
 * display metadata. Each concrete subclass supplies UpdatePropertyByStr to load its settings from
 * text. The static Create turns a BaseCommConfig model into the matching concrete view model by
 * checking its runtime type and copying the fields that type carries, and returns null when no
 * type matches. Equality between instances compares their ToString text.
 */
using SCADA.CommConfig;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    [XmlRoot("TcpComm")]
    public abstract class BaseCommViewModel:ObservableObject
    {
        /// <summary>
        /// Implemented by each subclass to set its properties from a settings string.
        /// </summary>
        public abstract void UpdatePropertyByStr(string str);
        /// <summary>
        /// Defaults to 5000; the Range attribute limits entries to 10 through 1000000.
        /// </summary>
        int _TimeOut = 5000;
        [AutoViewProperty("通信超时", Icon = "ClockOutline")]
        [XmlAttribute]
        [Range(10, 1000000)]
        public int Timeout
        {
            set
            {
                if(value!= _TimeOut)
                {
                    _TimeOut=value;
                    OnPropertyChanged(nameof(Timeout));
                }
            }
            get
            {
                return _TimeOut;
            }
        }
        int _MinInterval;
        [AutoViewProperty("通信间隔", Icon = "TrayFull")]
        [XmlAttribute]
        public int MinInterval
        {
            set
            {
                if (value != _MinInterval)
                {
                    _MinInterval = value;
                    OnPropertyChanged(nameof(MinInterval));
                }
            }
            get { return _MinInterval; }
        }

        /// <summary>
        /// The checkbox is enabled only while CanShare is true, through the IsEnableBinding name.
        /// </summary>
        [AutoViewProperty("通道共享",Icon ="ShareOutline",AutoViewTitleKind = AutoViewTitleKind.CheckBox,IsEnableBinding = "CanShare")]
        [XmlAttribute]
        public bool ShareComm
        {
            set
            {
                if(value!=_ShareComm)
                {
                    _ShareComm=value;
                    OnPropertyChanged(nameof(ShareComm));
                }
            }
            get
            {
                return _ShareComm;
            }
        }
        /// <summary>
        /// Both sharing flags start true, which is what remains for types whose Create branch does
        /// not copy them.
        /// </summary>
        bool _ShareComm=true;
        [XmlAttribute]
        public bool CanShare
        {
            set
            {
                if (value != _CanShare)
                {
                    _CanShare = value;
                    OnPropertyChanged(nameof(CanShare));
                }
            }
            get
            {
                return _CanShare;
            }
        }
        bool _CanShare = true;
        /// <summary>
        /// Backing field for CommType, which is excluded from XML.
        /// </summary>
        Type _CommConfigModelType;
        [XmlIgnore]
        public Type CommType
        {
            set
            {
                if (value != _CommConfigModelType)
                {
                    _CommConfigModelType = value;
                    OnPropertyChanged(nameof(CommType));
                }
            }
            get
            {
                return _CommConfigModelType;
            }
        }


        /// <summary>
        /// Compared by ToString text, so two null references are equal.
        /// </summary>
        public static bool operator ==(BaseCommViewModel a, BaseCommViewModel b)
        {
            return a?.ToString() ==b?.ToString() ;
        }
        public static bool operator !=(BaseCommViewModel a, BaseCommViewModel b)
        {
            return a?.ToString() != b?.ToString();
        }

        /// <summary>
        /// The type tests run in order and the first match wins; a null argument matches none and
        /// yields null.
        /// </summary>
        internal static BaseCommViewModel Create(BaseCommConfig comInfo)
        {
            if(comInfo is SerialCommConfig serialCommConfig)
            {
                return new Config.CommConfig.SerialCommConfigViewModel()
                {
                    BaudRate= serialCommConfig.BaudRate,
                    Timeout= serialCommConfig.Timeout,
                    DataBits= serialCommConfig.DataBits,
                    StopBits= serialCommConfig.StopBits,
                    MinInterval = serialCommConfig.MinInterval,
                    PortName= serialCommConfig.PortName,
                    Parity= serialCommConfig.Parity,
                    CanShare = serialCommConfig.CanShare,
                    ShareComm = serialCommConfig.CanShare? serialCommConfig.ShareComm:false


                };
            }
            else if(comInfo is TCPCommConfig tcpCommConfig)
            {
                return new Config.CommConfig.TcpCommConfigViewModel()
                {
                    Timeout= tcpCommConfig.Timeout,
                    MinInterval = tcpCommConfig.MinInterval,
                    CanShare = tcpCommConfig.CanShare,
                    ShareComm = tcpCommConfig.CanShare ? tcpCommConfig.ShareComm : false,
                    IPAddress= tcpCommConfig.IPAddress,
                    Port= tcpCommConfig.Port,
                    LocalIPAddress= tcpCommConfig.LocalIPAddress,
                    LocalPort= tcpCommConfig.LocalPort,
                };

            }
            else if (comInfo is OpcUaCommConfig opcUaCommConfig)
            {
                return new OpcUaCommViewModel()
                {
                    Timeout = opcUaCommConfig.Timeout,
                    MinInterval = opcUaCommConfig.MinInterval,
                    CanShare = opcUaCommConfig.CanShare,
                    ShareComm = opcUaCommConfig.CanShare ? opcUaCommConfig.ShareComm : false,
                    ServerAddress = opcUaCommConfig.ServerAddress,         
                    UserName = opcUaCommConfig.UserName,
                    Password = opcUaCommConfig.Password,
                    UaLoginModel = opcUaCommConfig.UaLoginModel,
                    CertKey = opcUaCommConfig.CertKey,
                    CertPath = opcUaCommConfig.CertPath,
                    
                };
            }
            else if (comInfo is OpcDaCommConfig opcDaCommConfig)
            {
                // Guid.Parse throws when CLSID is null or not in GUID format, so a bad value stops
                // the conversion.
                return new OpcDaCommViewModel()
                {
                    Timeout = opcDaCommConfig.Timeout,
                    MinInterval = opcDaCommConfig.MinInterval,
                    CanShare = opcDaCommConfig.CanShare,
                    ShareComm = opcDaCommConfig.CanShare ? opcDaCommConfig.ShareComm : false,
                    ServerAddress = opcDaCommConfig.ServerAddress,
                    Name = opcDaCommConfig.Name,
                    CLSID = System.Guid.Parse(opcDaCommConfig.CLSID),
                };
            }
            else if (comInfo is HttpCommConfig httpCommConfig)
            {
                // Only Timeout, ServerUrl and Method are copied; MinInterval stays 0 and both
                // sharing flags stay true.
                return new Config.CommConfig.HttpCommConfigViewModel()
                {
                    Timeout = httpCommConfig.Timeout,
                    ServerUrl = httpCommConfig.ServerUrl,
                    Method = httpCommConfig.Method,
                };
            }
            else if (comInfo is FolderCommConfig folderCommConfig)
            {
                // Like the HTTP branch, no interval or sharing value is copied; only the timeout,
                // directory, sharing mode and credentials are.
                return new Config.CommConfig.FolderCommConfigViewModel()
                {
                    Timeout = folderCommConfig.Timeout,
                    Directory = folderCommConfig.Directory,
                    IsShared=folderCommConfig.IsShared,
                    UserName = folderCommConfig.UserName,
                    Password = folderCommConfig.Password,
                };
            }
            // Reached for null input and for any model type not tested above.
            return null;
        }
    }
}
