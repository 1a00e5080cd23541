/*
 * Holds one monitored station as a bindable row that is both a database record and a generated
 * view. The form fields (IP, Port, UserName, PassWord) and RemotePort are entered by a user. The
 * read-only table fields are filled by MellariaManagementServer.UpdateMellariaInfo from the values
 * the station returns, and are then written back to the table. Each setter follows the same
 * pattern: compare with the backing field, store, then notify under the property's own name. Only
 * RemotePort adds logic to its getter.
 */
using System;

using System.ComponentModel;
using SCADA.CommonLib;
using SCADA.CommonLib.Enums;

namespace SCADA_DAQ.Plugin.MellariaManagement
{
    /// <summary>
    /// Bindable record of one station, stored in the MELLARIA_Info table; every setter raises
    /// PropertyChanged only when the value actually differs, so rebinding the same value causes no
    /// UI refresh or dirty flag.
    /// </summary>
    [Table("MELLARIA_Info")]
    public class MellariaInfoModel : ObservableObject
    {
        /// <summary>
        /// Primary key column for the table created in MellariaManagementServer; an empty value or "0"
        /// is treated there as a new record rather than an edit.
        /// </summary>
        private string _ID;
        /// <summary>
        /// ID has no view or column attribute, unlike the other properties. DelMellariaInfo deletes
        /// the rows whose ID string equals this value.
        /// </summary>
        public string ID
        {
            get { return _ID; }
            set
            {
                // String != compares by value, so assigning an equal string from another instance,
                // or null over null, raises nothing.
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        private string _IP;
        /// <summary>
        /// IP(IP_Str)
        /// </summary>
        [AutoViewProperty("IP", PropertyKind = AutoViewPropertyKind.Form)]
        [StringType(StringType.IsIP)]
        [Column("IP_Str")]
        public string IP
        {
            get { return _IP; }
            set
            {
                if (value != _IP)
                {
                    _IP = value;
                    OnPropertyChanged("IP");
                }
            }
        }

        private int _Port = 7666;
        /// <summary>
        /// SMDC端口(Port_Int)
        /// </summary>
        [AutoViewProperty("SMDC端口", PropertyKind = AutoViewPropertyKind.Form)]
        [Column("Port_Int")]
        public int Port
        {
            get { return _Port; }
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// A newly constructed model starts at 3389. The getter below also reports 3389 whenever
        /// this field holds 0.
        /// </summary>
        private int _RemotePort = 3389;

        /// <summary>
        /// Win远程端口(RemotePort_Int)
        /// </summary>
        [AutoViewProperty("Win远程端口")]
        [Column("RemotePort_Int")]
        public int RemotePort
        {
            // A stored value of 0 reads back as 3389, so both the view and the RDP export see
            // 3389. Any other value, such as 13389, is returned unchanged.
            get { return _RemotePort == 0 ? 3389 : _RemotePort; }
            set
            {
                // The comparison uses the raw field, not the getter. Setting 3389 while the field
                // holds 0 stores it and notifies, even though the getter already returned 3389.
                // Setting 0 over 3389 also notifies, and the getter still reports 3389.
                if (value != _RemotePort)
                {
                    _RemotePort = value;
                    OnPropertyChanged("RemotePort");
                }
            }
        }

        private string _UserName;
        /// <summary>
        /// Win用户名(UserName_Str)
        /// </summary>
        [AutoViewProperty("Win用户名", PropertyKind = AutoViewPropertyKind.Form)]
        [Column("UserName_Str")]
        public string UserName
        {
            // UserName and PassWord are read only by DownLoadRemoteRdp, which passes them with IP
            // and RemotePort into the generated RDP content.
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Flagged IsPassWord in its view attribute. Like the other form fields, it is left out of
        /// the column list that the refresh writes back, so a refresh never overwrites it.
        /// </summary>
        private string _PassWord;
        /// <summary>
        /// Win密码(PassWord_Str)
        /// </summary>
        [AutoViewProperty("Win密码", PropertyKind = AutoViewPropertyKind.Form, IsPassWord = true)]
        [Column("PassWord_Str")]
        public string PassWord
        {
            get { return _PassWord; }
            set
            {
                if (value != _PassWord)
                {
                    _PassWord = value;
                    OnPropertyChanged("PassWord");
                }
            }
        }

        /// <summary>
        /// "未启动" holds until the first refresh of this object. After that the refresh sets "运行中" on
        /// a successful reply, or "未运行" on a failed reply or a parse error.
        /// </summary>
        private string _RunStatus = "未启动";
        /// <summary>
        /// 运行状态（RunStatus_Str）
        /// </summary>
        [AutoViewProperty("运行状态", PropertyKind = AutoViewPropertyKind.Table, DisplayIndex = 0)]
        [Column("RunStatus_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string RunStatus
        {
            get { return _RunStatus; }
            set
            {
                // The refresh assigns a status on every pass, so an unchanged status text raises
                // no notification.
                if (value != _RunStatus)
                {
                    _RunStatus = value;
                    OnPropertyChanged("RunStatus");
                }
            }
        }

        private string _MachineName;
        /// <summary>
        /// 机器名称(MachineName_Str)
        /// </summary>
        [AutoViewProperty("机器名称", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("MachineName_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string MachineName
        {
            // MachineName and ProjectName come from index 1 and index 0 of the reply, in that
            // swapped order relative to how they appear here.
            get { return _MachineName; }
            set
            {
                if (value != _MachineName)
                {
                    _MachineName = value;
                    OnPropertyChanged("MachineName");
                }
            }
        }

        private string _ProjectName;
        /// <summary>
        /// 工程名称(ProjectName_Str)
        /// </summary>
        [AutoViewProperty("工程名称", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("ProjectName_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string ProjectName
        {
            get { return _ProjectName; }
            set
            {
                if (value != _ProjectName)
                {
                    _ProjectName = value;
                    OnPropertyChanged("ProjectName");
                }
            }
        }

        /// <summary>
        /// Parsed with DateTime.Parse from the text of reply index 2. A model that has never had a
        /// successful read keeps default(DateTime).
        /// </summary>
        private DateTime _StartTime;
        /// <summary>
        /// 启动时间(StartTime_Dt)
        /// </summary>
        [AutoViewProperty("启动时间", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("StartTime_Dt")]
        [System.ComponentModel.ReadOnly(true)]
        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                if (value != _StartTime)
                {
                    _StartTime = value;
                    OnPropertyChanged("StartTime");
                }
            }
        }

        /// <summary>
        /// The text is built from reply index 3 in seconds. For example, 93784 seconds becomes
        /// "1天2小时3分4秒", because TimeSpan splits it into 1 day, 2 hours, 3 minutes and 4 seconds.
        /// </summary>
        private string _RunningTime;
        /// <summary>
        /// 运行时长(RunningTime_Str)
        /// </summary>
        [AutoViewProperty("运行时长", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("RunningTime_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string RunningTime
        {
            get { return _RunningTime; }
            set
            {
                if (value != _RunningTime)
                {
                    _RunningTime = value;
                    OnPropertyChanged("RunningTime");
                }
            }
        }

        /// <summary>
        /// IOCount, TagCount and DeviceCount are parsed with int.Parse from reply indexes 4, 5 and
        /// 6. Text that is not an integer throws, which sends that station to the failure branch.
        /// </summary>
        private int _IOCount;
        /// <summary>
        /// IO点数(IOCount_Int)
        /// </summary>
        [AutoViewProperty("IO点数", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("IOCount_Int")]
        [System.ComponentModel.ReadOnly(true)]
        public int IOCount
        {
            get { return _IOCount; }
            set
            {
                if (value != _IOCount)
                {
                    _IOCount = value;
                    OnPropertyChanged("IOCount");
                }
            }
        }

        private int _TagCount;
        /// <summary>
        /// Tag点数(TagCount_Int)
        /// </summary>
        [AutoViewProperty("Tag点数", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("TagCount_Int")]
        [System.ComponentModel.ReadOnly(true)]
        public int TagCount
        {
            get { return _TagCount; }
            set
            {
                if (value != _TagCount)
                {
                    _TagCount = value;
                    OnPropertyChanged("TagCount");
                }
            }
        }

        private int _DeviceCount;
        /// <summary>
        /// 设备数量(DeviceCount_Int)
        /// </summary>
        [AutoViewProperty("设备数量", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("DeviceCount_Int")]
        [System.ComponentModel.ReadOnly(true)]
        public int DeviceCount
        {
            get { return _DeviceCount; }
            set
            {
                if (value != _DeviceCount)
                {
                    _DeviceCount = value;
                    OnPropertyChanged("DeviceCount");
                }
            }
        }

        /// <summary>
        /// DeviceRunCount is not among the requested tags and is not assigned by the refresh. It is
        /// still part of the refresh's update column list.
        /// </summary>
        private int _DeviceRunCount;
        /// <summary>
        /// 运行中设备数量(DeviceRunCount_Int)
        /// </summary>
        [AutoViewProperty("运行中设备数量", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("DeviceRunCount_Int")]
        [System.ComponentModel.ReadOnly(true)]
        public int DeviceRunCount
        {
            get { return _DeviceRunCount; }
            set
            {
                if (value != _DeviceRunCount)
                {
                    _DeviceRunCount = value;
                    OnPropertyChanged("DeviceRunCount");
                }
            }
        }

        /// <summary>
        /// Rounded to 2 decimals before assignment, so a reply of 12.3456 is stored as 12.35.
        /// </summary>
        private decimal _CPULoad;
        /// <summary>
        /// CPU(CPULoad_Dec)
        /// </summary>
        [AutoViewProperty("CPU", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("CPULoad_Dec")]
        [System.ComponentModel.ReadOnly(true)]
        public decimal CPULoad
        {
            get { return _CPULoad; }
            set
            {
                // Decimal != compares numeric value, so 12.3 and 12.30 count as equal and raise no
                // notification.
                if (value != _CPULoad)
                {
                    _CPULoad = value;
                    OnPropertyChanged("CPULoad");
                }
            }
        }

        /// <summary>
        /// ServiceMemory is taken from reply index 8 with the same 2-decimal rounding as CPULoad.
        /// </summary>
        private decimal _ServiceMemory;
        /// <summary>
        /// 内存(ServiceMemory_Dec)
        /// </summary>
        [AutoViewProperty("内存", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("ServiceMemory_Dec")]
        [System.ComponentModel.ReadOnly(true)]
        public decimal ServiceMemory
        {
            get { return _ServiceMemory; }
            set
            {
                if (value != _ServiceMemory)
                {
                    _ServiceMemory = value;
                    OnPropertyChanged("ServiceMemory");
                }
            }
        }

        private string _OSVersion;
        /// <summary>
        /// 操作系统版本(OSVersion_Str)
        /// </summary>
        [AutoViewProperty("操作系统版本", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("OSVersion_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string OSVersion
        {
            get { return _OSVersion; }
            set
            {
                if (value != _OSVersion)
                {
                    _OSVersion = value;
                    OnPropertyChanged("OSVersion");
                }
            }
        }

        /// <summary>
        /// OSVersion and SN are read with a plain ToString on indexes 9 and 10. A null element
        /// there throws and marks the station not running.
        /// </summary>
        private string _SN;
        /// <summary>
        /// SN(SN_Str)
        /// </summary>
        [AutoViewProperty("SN", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("SN_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string SN
        {
            get { return _SN; }
            set
            {
                if (value != _SN)
                {
                    _SN = value;
                    OnPropertyChanged("SN");
                }
            }
        }

        /// <summary>
        /// Indexes 11 to 13 are read with ?. so a null element in the reply leaves
        /// AuthorizationStatus, Version or ProductType null instead of failing the read.
        /// </summary>
        private string _AuthorizationStatus;
        /// <summary>
        /// 授权状态(AuthorizationStatus_Str)
        /// </summary>
        [AutoViewProperty("授权状态", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("AuthorizationStatus_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string AuthorizationStatus
        {
            get { return _AuthorizationStatus; }
            set
            {
                if (value != _AuthorizationStatus)
                {
                    _AuthorizationStatus = value;
                    OnPropertyChanged("AuthorizationStatus");
                }
            }
        }

        private string _Version;
        /// <summary>
        /// 软件版本(Version_Str)
        /// </summary>
        [AutoViewProperty("软件版本", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("Version_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string Version
        {
            get { return _Version; }
            set
            {
                if (value != _Version)
                {
                    _Version = value;
                    OnPropertyChanged("Version");
                }
            }
        }

        private string _ProductType;
        /// <summary>
        /// 产品类型(ProductType_Str)
        /// </summary>
        [AutoViewProperty("产品类型", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("ProductType_Str")]
        [System.ComponentModel.ReadOnly(true)]
        public string ProductType
        {
            get { return _ProductType; }
            set
            {
                if (value != _ProductType)
                {
                    _ProductType = value;
                    OnPropertyChanged("ProductType");
                }
            }
        }

        /// <summary>
        /// Set with local DateTime.Now after a successful parse and in the refresh's catch blocks.
        /// A reply whose IsSucceed is false changes only RunStatus, so UpdateTime keeps its earlier
        /// value.
        /// </summary>
        private DateTime _UpdateTime;
        /// <summary>
        /// 最近更新时间(UpdateTime_Dt)
        /// </summary>
        [AutoViewProperty("最近更新时间", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("UpdateTime_Dt")]
        [System.ComponentModel.ReadOnly(true)]
        public DateTime UpdateTime
        {
            get { return _UpdateTime; }
            set
            {
                if (value != _UpdateTime)
                {
                    _UpdateTime = value;
                    OnPropertyChanged("UpdateTime");
                }
            }
        }
    }
}
