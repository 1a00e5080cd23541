/*
 * Holds the state shown by the main window: machine name and IP, database and status text, CPU,
 * memory and frame-rate figures, identifiers, the current user, title content and uptime clocks.
 * Each settable property keeps a backing field and raises PropertyChanged only when the new value
 * differs, so assigning an equal value again is silent. The two uptime properties are computed on
 * every read and announce no changes themselves, so RefreshRunTime has to be called repeatedly for
 * bound views to move. Setting ServerDate also updates Hour, and the constructor fixes the start
 * and power-on times once.
 */
using System;
using System.Runtime.InteropServices;
using SCADA.CommonLib;
using SCADA.CommonLib.Runtime;
using System.Windows;
using SCADA;

using SCADA_DAQ.Plugin.Core;
using System.Diagnostics;

namespace SCADA_DAQ.Plugin.CoreUI
{
    public class MainWindowViewModel : ObservableObject
    {
        private bool _isFullScreen = false;
        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                if (_isFullScreen != value)
                {
                    _isFullScreen = value;
                    OnPropertyChanged("IsFullScreen");
                }
            }
        }

        /// <summary>
        /// 本机IP
        /// </summary>
        private string _LocalIP;

        /// <summary>
        /// 本机名
        /// </summary>
        private string _LocalName;

        /// <summary>
        /// Supplies the StartTime that RunTime measures from; it must be non-null before RunTime is
        /// read.
        /// </summary>
        public RuntimeInfo RuntimeInfo { get;  set; }
        /// <summary>
        /// Windows API returning the milliseconds elapsed since the system started, as a 64-bit
        /// count that does not wrap after about 49.7 days as the 32-bit GetTickCount does.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetTickCount64")]
        private static extern Int64 GetTickCount64();

        /// <summary>
        /// Strings compare by value here, so assigning equal text raises nothing, while null and an
        /// empty string count as different.
        /// </summary>
        public string LocalIP
        {
            get { return _LocalIP; }
            set
            {
                if (value != _LocalIP)
                {
                    _LocalIP = value;
                    OnPropertyChanged("LocalIP");
                }
            }
        }

        public string LocalName
        {
            get { return _LocalName; }
            set
            {
                if (value != _LocalName)
                {
                    _LocalName = value;
                    OnPropertyChanged("LocalName");
                }
            }
        }

        private IBaseWindowMenu _UserMenu;
        public IBaseWindowMenu UserMenu
        {
            get { return _UserMenu; }
            set
            {
                if (value != _UserMenu)
                {
                    _UserMenu = value;
                    OnPropertyChanged("UserMenu");
                }
            }
        }

        private readonly System.Diagnostics.Stopwatch runTimeWatcher = new System.Diagnostics.Stopwatch();

        public MainWindowViewModel(RuntimeInfo runtime)
        {
            this.runTimeWatcher.Restart();
            // StartTime records when this view model was built; RunTime does not use it but reads
            // RuntimeInfo.StartTime instead.
            this.StartTime = DateTime.Now;
            // Power-on time is the current time minus the system uptime: at 10:00:00 with an
            // uptime of 3,600,000 ms it becomes 09:00:00. It is fixed here, so ComputerRunTime
            // later only subtracts it from the clock.
            PowerOnTime = this.StartTime.AddMilliseconds( -1 * GetTickCount64());
            RuntimeInfo = runtime;
        }

        private string _DatabaseInfo;
        public string DatabaseInfo
        {
            get { return _DatabaseInfo; }
            set
            {
                if (value != _DatabaseInfo)
                {
                    _DatabaseInfo = value;
                    OnPropertyChanged("DatabaseInfo");
                }
            }
        }

        private string _StatusMessage;
        public string StatusMessage
        {
            get { return _StatusMessage; }
            set
            {
                if (value != _StatusMessage)
                {
                    _StatusMessage = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }

        private string _ProgressInfo;
        public string ProgressInfo
        {
            get { return _ProgressInfo; }
            set
            {
                if (value != _ProgressInfo)
                {
                    _ProgressInfo = value;
                    OnPropertyChanged("ProgressInfo");
                }
            }
        }

        private SysManage.User.User _UserInfo;
        public SysManage.User.User UserInfo
        {
            get { return _UserInfo; }
            set
            {
                if (value != _UserInfo)
                {
                    _UserInfo = value;
                    OnPropertyChanged("UserInfo");
                }
            }
        }

        /// <summary>
        /// RunTime and ComputerRunTime have no backing fields or setters, and no other code here
        /// raises changes for them, so a caller must invoke this on a timer to keep the displayed
        /// uptimes moving.
        /// </summary>
        public void RefreshRunTime()
        {
            this.OnPropertyChanged(nameof(this.RunTime));
            this.OnPropertyChanged(nameof(this.ComputerRunTime));

        }
        /// <summary>
        /// Compared by reference, so only a different element instance raises a notification.
        /// </summary>
        private System.Windows.UIElement _TitleBackground;
        public System.Windows.UIElement TitleBackground
        {
            get { return _TitleBackground; }
            set
            {
                if (value != _TitleBackground)
                {
                    _TitleBackground = value;
                    OnPropertyChanged("TitleBackground");
                }
            }
        }

        public DateTime StartTime { get; set; }
        public DateTime PowerOnTime { get; set;}

        /// <summary>
        /// Recomputed from the clock on each read: with PowerOnTime 09:00:00 and the clock at
        /// 11:30:00 it returns 2 h 30 min. A change of the system clock shifts the result, because
        /// PowerOnTime is never recalculated.
        /// </summary>
        public TimeSpan ComputerRunTime { get {  return DateTime.Now - PowerOnTime; } }

        /// <summary>
        /// Measures from RuntimeInfo.StartTime rather than this class's StartTime, and throws if
        /// RuntimeInfo is null.
        /// </summary>
        public TimeSpan RunTime { get {  return DateTime.Now - RuntimeInfo.StartTime; } }



        private DateTime _ServerDate;
        public DateTime ServerDate
        {
            get { return _ServerDate; }
            set
            {
                if (value != _ServerDate)
                {
                    _ServerDate = value;
                    // Hour is set before ServerDate is announced and holds the hour on a 12-hour
                    // dial: 15:30 gives 3, and both 00:xx and 12:xx give 0. Hour notifies only
                    // when that number changes, not on every new date.
                    this.Hour = value.Hour % 12;
                    OnPropertyChanged("ServerDate");
                }
            }
        }

        private int _Hour;
        public int Hour
        {
            get { return _Hour; }
            set
            {
                if (value != _Hour)
                {
                    _Hour = value;
                    OnPropertyChanged("Hour");
                }
            }
        }

        /// <summary>
        /// Raises its notification only on a switch between connected and disconnected.
        /// </summary>
        private bool _DataBaseIsConnected;
        public bool DataBaseIsConnected
        {
            get { return _DataBaseIsConnected; }
            set
            {
                if (value != _DataBaseIsConnected)
                {
                    _DataBaseIsConnected = value;
                    OnPropertyChanged("DataBaseIsConnected");
                }
            }
        }

        private string _CopyRightInfo;
        public string CopyRightInfo
        {
            get { return _CopyRightInfo; }
            set
            {
                if (value != _CopyRightInfo)
                {
                    _CopyRightInfo = value;
                    OnPropertyChanged("CopyRightInfo");
                }
            }
        }

        /// <summary>
        /// Decimal values compare numerically, so changing 1.0 to 1.00 raises nothing even though
        /// the scale differs; the same holds for the other decimal properties.
        /// </summary>
        private decimal _CpuLoad;
        /// <summary>
        /// CPU负载
        /// </summary>
        public decimal CpuLoad
        {
            get { return _CpuLoad; }
            set
            {
                if (value != _CpuLoad)
                {
                    _CpuLoad = value;
                    OnPropertyChanged("CpuLoad");
                }
            }
        }


        private decimal _CpuTemp;

        /// <summary>
        /// CpuTemp
        /// </summary>
        public decimal CpuTemp
        {
            get { return _CpuTemp; }
            set
            {
                if (value != _CpuTemp)
                {
                    _CpuTemp = value;
                    OnPropertyChanged("CpuTemp");
                }
            }
        }

        /// <summary>
        /// Compared with != as a double, so NaN never equals itself and assigning NaN again raises
        /// a notification each time; the same applies to PhysicalMemory.
        /// </summary>
        private double _CpuPower;

        /// <summary>
        /// CpuPower
        /// </summary>
        public double CpuPower
        {
            get { return _CpuPower; }
            set
            {
                if (value != _CpuPower)
                {
                    _CpuPower = value;
                    OnPropertyChanged("CpuPower");
                }
            }
        }

        private double _PhysicalMemory;

        /// <summary>
        /// PhysicalMemory
        /// </summary>
        public double PhysicalMemory
        {
            get { return _PhysicalMemory; }
            set
            {
                if (value != _PhysicalMemory)
                {
                    _PhysicalMemory = value;
                    OnPropertyChanged("PhysicalMemory");
                }
            }
        }

        private decimal _Memory;

        /// <summary>
        /// Memory
        /// </summary>
        public decimal Memory
        {
            get { return _Memory; }
            set
            {
                if (value != _Memory)
                {
                    _Memory = value;
                    OnPropertyChanged("Memory");
                }
            }
        }

        private decimal _AvailableMemory;

        /// <summary>
        /// AvailableMemory
        /// </summary>
        public decimal AvailableMemory
        {
            get { return _AvailableMemory; }
            set
            {
                if (value != _AvailableMemory)
                {
                    _AvailableMemory = value;
                    OnPropertyChanged("AvailableMemory");
                }
            }
        }

        private string _ComputerId;
        /// <summary>
        /// 机器Id
        /// </summary>
        public string ComputerId
        {
            get { return _ComputerId; }
            set
            {
                if (value != _ComputerId)
                {
                    _ComputerId = value;
                    OnPropertyChanged("ComputerId");
                }
            }
        }

        private string _SofwareId;
        /// <summary>
        /// 软件Id
        /// </summary>
        public string SofwareId
        {
            get { return _SofwareId; }
            set
            {
                if (value != _SofwareId)
                {
                    _SofwareId = value;
                    OnPropertyChanged("SofwareId");
                }
            }
        }

        private int _FPS;

        /// <summary> 
        /// FPS
        /// </summary>
        public int FPS
        {
            get { return _FPS; }
            set
            {
                if (value != _FPS)
                {
                    _FPS = value;
                    OnPropertyChanged("FPS");
                }
            }
        }

        private ExcuteModel _ExcuteModel;

        /// <summary>
        /// 执行模式
        /// </summary>
        public ExcuteModel ExcuteModel
        {
            get { return _ExcuteModel; }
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
        /// Starts true, so the non-client buttons show until something sets this to false.
        /// </summary>
        private bool _ShowNoClientButtons = true;

        public bool ShowNoClientButtons
        {
            get { return _ShowNoClientButtons; }
            set
            {
                if (value != _ShowNoClientButtons)
                {
                    _ShowNoClientButtons = value;
                    OnPropertyChanged("ShowNoClientButtons");
                }
            }
        }

        /// <summary>
        /// Typed object, so != is reference equality: assigning a newly boxed value equal to the
        /// old one still notifies, while reassigning the same instance does not.
        /// </summary>
        private object _NonClientTitleContent;

        /// <summary>
        /// 标题内容
        /// </summary>
        public object NonClientTitleContent
        {
            get { return _NonClientTitleContent; }
            set
            {
                if (value != _NonClientTitleContent)
                {
                    _NonClientTitleContent = value;
                    OnPropertyChanged("NonClientTitleContent");
                }
            }
        }

    }
}
