using SCADA.CommonLib;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Simulation
{
    /// <summary>
    /// 仿真执行参数: 执行设备(与方案目标设备同类型)、循环次数、循环间隔
    /// </summary>
    public class SimulationSetup : ObservableObject
    {
        private string _ExcuteDevice;
        private int _CycleCount = 1;
        private int _ExcuteInteral = 1000;
        private List<DeviceConfigViewModel> _DeviceConfigSrc;

        public List<DeviceConfigViewModel> DeviceConfigSrc
        {
            get { return _DeviceConfigSrc; }
            set { Set(ref _DeviceConfigSrc, value); }
        }

        [AutoViewProperty("执行设备", Icon = "Material.CellphoneLink", StringType = StringType.IsLimited, OptionItemsSource = nameof(DeviceConfigSrc),
            DisplayMemberPath = nameof(DeviceConfigViewModel.DeviceID), SelectedValuePath = nameof(DeviceConfigViewModel.DeviceID))]
        public string ExcuteDevice
        {
            get { return _ExcuteDevice; }
            set { Set(ref _ExcuteDevice, value); }
        }

        [AutoViewProperty("循环次数", Icon = "Material.Repeat")]
        public int CycleCount
        {
            get { return _CycleCount; }
            set { Set(ref _CycleCount, value); }
        }

        /// <summary>
        /// 每次循环之后的间隔(毫秒), 不能为负(Task.Delay)
        /// </summary>
        [AutoViewProperty("循环间隔(ms)", Icon = "Material.TimerOutline")]
        [Range(0, int.MaxValue)]
        public int ExcuteInteral
        {
            get { return _ExcuteInteral; }
            set { Set(ref _ExcuteInteral, value); }
        }
    }
}
