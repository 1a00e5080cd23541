using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Uct
{
    /// <summary>
    /// 运行中设备的临时修改(仅本次有效): 模拟模式与轮询周期
    /// </summary>
    public class DeviceConfigUpdateModel : ObservableObject
    {
        private bool _Simulated;
        private int _PollRate;

        [AutoViewProperty("模拟模式", Icon = "Material.TestTube")]
        public bool Simulated
        {
            get { return _Simulated; }
            set { Set(ref _Simulated, value); }
        }

        [AutoViewProperty("轮询周期(ms)", Icon = "Material.TimerOutline")]
        public int PollRate
        {
            get { return _PollRate; }
            set { Set(ref _PollRate, value); }
        }
    }
}
