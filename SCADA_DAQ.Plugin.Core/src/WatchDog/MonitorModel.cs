/*
 * Describes one program under watchdog supervision: its executable path, check interval, CPU and
 * memory limits, heartbeat timeout, and its latest measured values and timestamps. WatchDogHelper
 * posts an instance to the local watchdog to register or unregister it, uses TargetPath as the
 * heartbeat identity, and reads lists of these models back. ProcessName and Runtime are computed
 * from TargetPath and StartTime, so those two setters also announce the derived values. The
 * constructor stamps the id of the process that creates the instance.
 */
using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SCADA_DAQ.Plugin.Core.WatchDog
{
    /// <summary>
    /// 监视模型，每个监视的程序应该包含此类信息
    /// </summary>
    public class MonitorModel:ObservableObject
    {
        private string _TargetPath;
        /// <summary>
        /// 目标程序路径
        /// </summary>
        [AutoViewProperty("目标程序路径")]
        public string TargetPath
        {
            get
            {
                return _TargetPath;
            }
            set
            {
                if (value != _TargetPath)
                {
                    _TargetPath = value;
                    OnPropertyChanged("TargetPath");
                    // ProcessName is derived from TargetPath and has no setter, so its change must
                    // be announced here or bound views keep showing the old name.
                    OnPropertyChanged("ProcessName");
                }
            }
        }

        private int _Interval;
        /// <summary>
        /// 目标程序启动后的间隔时间
        /// </summary>
        [AutoViewProperty("监控间隔(秒)")]
        public int Interval
        {
            get
            {
                return _Interval;
            }
            set
            {
                if (value != _Interval)
                {
                    _Interval = value;
                    OnPropertyChanged("Interval");
                }
            }
        }

        private decimal _CPULimit;
        /// <summary>
        /// 当前CPU限制，如果超过此限制，一个周期后进行检查，任然超过的话，则重启目标程序
        /// </summary>
        [AutoViewProperty("CPU限制(%)")]
        public decimal CPULimit
        {

            get
            {
                return _CPULimit;
            }
            set
            {
                if (value != _CPULimit)
                {
                    _CPULimit = value;
                    OnPropertyChanged("CPULimit");
                }
            }
        }

        /// <summary>
        /// The memory limit defaults to 1500, while the other limits default to 0. Unlike its
        /// neighbours it has no AutoViewProperty attribute, and the code states no unit for it.
        /// </summary>
        private decimal _MemoryLimit = 1500;
        /// <summary>
        /// 当前内存限制，如果超过此限制，任然超过的话，则重启目标程序
        /// </summary>
        public decimal MemoryLimit
        {

            get
            {
                return _MemoryLimit;
            }
            set
            {
                if (value != _MemoryLimit)
                {
                    _MemoryLimit = value;
                    OnPropertyChanged("MemoryLimit");
                }
            }
        }

        private int _HeartbeatTimeout;
        /// <summary>
        /// 目标程序无心跳时的超时时间，超过此时间，则目标程序假死，需要重启
        /// </summary>
        [AutoViewProperty("心跳超时")]
        public int HeartbeatTimeout
        {
            get
            {
                return _HeartbeatTimeout;
            }
            set
            {
                if (value != _HeartbeatTimeout)
                {
                    _HeartbeatTimeout = value;
                    OnPropertyChanged("HeartbeatTimeout");
                }
            }
        }

        /// <summary>
        /// Nothing in this class updates LastHeartBeatTime or LastCheckTime; they hold whatever the
        /// filler of the model assigns.
        /// </summary>
        private DateTime _LastHeartBeatTime;
        /// <summary>
        /// 最近一次心跳时间
        /// </summary>
        [AutoViewProperty("最近一次心跳时间")]
        public DateTime LastHeartBeatTime
        {
            get
            {
                return _LastHeartBeatTime;
            }
            set
            {
                if (value != _LastHeartBeatTime)
                {
                    _LastHeartBeatTime = value;
                    OnPropertyChanged("LastHeartBeatTime");
                }
            }
        }

        private DateTime _LastCheckTime;
        /// <summary>
        /// 最近一次检查时间
        /// </summary>
        [AutoViewProperty("最近检查时间")]
        public DateTime LastCheckTime
        {
            get
            {
                return _LastCheckTime;
            }
            set
            {
                if (value != _LastCheckTime)
                {
                    _LastCheckTime = value;
                    OnPropertyChanged("LastCheckTime");
                }
            }
        }

        /// <summary>
        /// 队列
        /// </summary>
        public List<string> cacheQueue { get; set; }

        private decimal _CurCpuUsage;
        /// <summary>
        /// 当前CPU使用率
        /// </summary>
        [AutoViewProperty("当前CPU使用率")]
        public decimal CurCpuUsage
        {
            get
            {
                return _CurCpuUsage;
            }
            set
            {
                if (value != _CurCpuUsage)
                {
                    _CurCpuUsage = value;
                    OnPropertyChanged("CurCpuUsage");
                }
            }
        }

        private decimal _CurMemoryUsage;
        /// <summary>
        /// 内存用量(兆)
        /// </summary>
        [AutoViewProperty("内存用量(MB)")]
        public decimal CurMemoryUsage
        {
            get
            {
                return _CurMemoryUsage;
            }
            set
            {
                if (value != _CurMemoryUsage)
                {
                    _CurMemoryUsage = value;
                    OnPropertyChanged("CurMemoryUsage");
                }
            }
        }

        private DateTime _StartTime;
        /// <summary>
        /// 启动时间
        /// </summary>
        [AutoViewProperty("启动时间")]
        public DateTime StartTime 
        { 
            get
            {
                return _StartTime;
            }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment raises
                // both notifications. Runtime depends on StartTime, and it is refreshed only
                // through this setter.
                _StartTime = value;
                OnPropertyChanged("StartTime");
                OnPropertyChanged("Runtime");
            }
        }
        /// <summary>
        /// 运行时间
        /// </summary>
        [AutoViewProperty("运行时间")]
        public string Runtime
        {
            get
            {
                // DateTime.MinValue marks a target that has not been started, which gives zero
                // days, hours and minutes.
                if (StartTime == DateTime.MinValue)
                {
                    return "0天0小时0分钟";
                }
                // Elapsed time is rounded to whole seconds and then split into days, hours and
                // minutes, and leftover seconds are dropped. For 93784 seconds: day =
                // 93784/3600/24 = 1, omitSec = 93784 - 86400 = 7384, hor = 7384/3600 = 2, omitSec
                // = 7384 - 7200 = 184, and min = 184/60 = 3, giving 1天2小时3分钟.
                int useSeconds = int.Parse(Math.Round((DateTime.Now - StartTime).TotalSeconds).ToString());
                int day = useSeconds / 3600 / 24;
                int omitSec = useSeconds - day * 3600 * 24;
                int hor = omitSec / 3600;
                omitSec = useSeconds - day * 3600 * 24 - hor * 3600;
                int min = omitSec / 60;
                return string.Format("{0}天{1}小时{2}分钟", day, hor, min);
            }
        }
        /// <summary>
        /// ProcessName is read-only and returns an empty string rather than null when TargetPath is
        /// null or empty.
        /// </summary>
        public string ProcessName
        {

            get
            {
                string pName = "";
                if (string.IsNullOrEmpty(TargetPath))
                {
                    return "";
                }
                else
                {
                    // Strips the final extension, so "C:\a\App.v2.exe" gives "App.v2". A file name
                    // with no dot is returned whole.
                    pName = System.IO.Path.GetFileNameWithoutExtension(TargetPath);
                }
                return pName;
            }
        }

        /// <summary>
        /// 当前监控程序的ID
        /// </summary>
        public int CurProcessId { get; set; }

        public MonitorModel()
        {
            // This records the id of the process that constructs the model, normally the program
            // registering itself, not of any process started from TargetPath.
            CurProcessId = Process.GetCurrentProcess().Id;
        }


    }
}
