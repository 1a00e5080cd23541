namespace SCADA.CommonLib.Runtime
{
    /// <summary>
    /// 看门狗监视设置
    /// </summary>
    public class MonitorConfig : ObservableObject
    {
        private bool _UseMonitor;
        private int _Interval = 60;
        private double _CpuLimit = 100;
        private double _MemoryLimit = 2000;

        [AutoViewProperty("启用看门狗", Icon = "Material.DogSide")]
        public bool UseMonitor
        {
            get => _UseMonitor;
            set
            {
                if (value != _UseMonitor)
                {
                    _UseMonitor = value;
                    OnPropertyChanged("UseMonitor");
                }
            }
        }

        /// <summary>
        /// 检查间隔(秒)
        /// </summary>
        [AutoViewProperty("检查间隔(秒)", Icon = "Material.TimerOutline")]
        public int Interval
        {
            get => _Interval;
            set
            {
                if (value != _Interval)
                {
                    _Interval = value;
                    OnPropertyChanged("Interval");
                }
            }
        }

        /// <summary>
        /// CPU阈值(%)
        /// </summary>
        [AutoViewProperty("CPU阈值(%)", Icon = "Material.Cpu64Bit")]
        public double CpuLimit
        {
            get => _CpuLimit;
            set
            {
                if (value != _CpuLimit)
                {
                    _CpuLimit = value;
                    OnPropertyChanged("CpuLimit");
                }
            }
        }

        /// <summary>
        /// 内存阈值(MB)
        /// </summary>
        [AutoViewProperty("内存阈值(MB)", Icon = "Material.Memory")]
        public double MemoryLimit
        {
            get => _MemoryLimit;
            set
            {
                if (value != _MemoryLimit)
                {
                    _MemoryLimit = value;
                    OnPropertyChanged("MemoryLimit");
                }
            }
        }
    }
}
