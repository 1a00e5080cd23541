using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.Core.WatchDog
{
    /// <summary>
    /// 看门狗服务信息
    /// </summary>
    public class WatchDogInfo : ObservableObject
    {
        /// <summary>
        /// AutoViewProperty asks for this path to span two columns in the generated view, since
        /// paths are long.
        /// </summary>
        private string _AppPath;
        /// <summary>
        /// 程序启动目录
        /// </summary>
        [AutoViewProperty("程序路径",ColumnSpan = 2, IsReadOnly = true)]
        public string AppPath
        {
            get
            {
                return _AppPath;
            }
            set
            {
                _AppPath = value;
                OnPropertyChanged("AppPath");
            }
        }
        private string _watchDogVersion;
        /// <summary>
        /// 当前程序版本
        /// </summary>
        [AutoViewProperty("版本", IsReadOnly = true)]
        public string WatchDogVersion
        {
            get
            {
                return _watchDogVersion;
            }
            set
            {
                _watchDogVersion = value;
                OnPropertyChanged("WatchDogVersion");
            }
        }

        /// <summary>
        /// The start time stays DateTime.MinValue until it is filled from the service's reply.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// 程序启动时间
        /// </summary>
        [AutoViewProperty("启动时间", IsReadOnly = true)]
        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                OnPropertyChanged("StartTime");
            }
        }
        /// <summary>
        /// This is the port the service reports about itself. WatchDogHelper does not read it; it
        /// reaches the service through the port given to Init.
        /// </summary>
        private int _port;
        /// <summary>
        /// 端口
        /// </summary>
        [AutoViewProperty("端口", IsReadOnly = true)]
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }
        private int _logKeepDays;
        /// <summary>
        /// 日志保留时间
        /// </summary>
        [AutoViewProperty("日志保留天数", IsReadOnly = true)]
        public int LogKeepDays
        {
            get
            {
                return _logKeepDays;
            }
            set
            {
                _logKeepDays = value;
                OnPropertyChanged("LogKeepDays");
            }
        }

        /// <summary>
        /// The view labels this value as a cached log count, not as a size in bytes.
        /// </summary>
        private int _logMaxSize;
        /// <summary>
        /// 日志最大数量
        /// </summary>
        [AutoViewProperty("日志缓存数量", IsReadOnly = true)]
        public int LogMaxSize
        {
            get
            {
                return _logMaxSize;
            }
            set
            {
                _logMaxSize = value;
                OnPropertyChanged("LogMaxSize");
            }
        }

        /// <summary>
        /// The status starts as the stopped label, so an instance that was never filled from the
        /// service shows stopped.
        /// </summary>
        private string _runStatus = "停止";
        /// <summary>
        /// 运行状态
        /// </summary>
        [AutoViewProperty("运行状态", IsReadOnly = true)]
        public string RunStatus
        {
            get
            {
                return _runStatus;
            }
            set
            {
                _runStatus = value;
                OnPropertyChanged("RunStatus");
            }
        }
        private bool _EnableSwagger;
        /// <summary>
        /// Swagger启用
        /// </summary>
        [AutoViewProperty("Swagger启用")]
        public bool EnableSwagger
        {
            get
            {
                return _EnableSwagger;
            }
            set
            {
                // This is the only setter here that skips an unchanged value.
                if (value != _EnableSwagger)
                {
                    _EnableSwagger = value;
                    OnPropertyChanged("EnableSwagger");
                }
            }
        }
    }
}
