using SCADA.CommonCtrl.SCADAUI.RegView;
using SCADA.CommonCtrl.WpfControl;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.MachineUI.ExTool.Uct;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.PlcDebug
{
    /// <summary>
    /// 设备调试(设备配置工具栏的"调试"): 机器服务中每台设备一个页签, 页签内是该设备的寄存器面板(RegViewPanelGroup)
    /// </summary>
    public class UctFrmHMIDebug : BaseUctFrm
    {
        private readonly MyTabControl tabMachines = new MyTabControl();

        public UctFrmHMIDebug()
        {
            Title = "设备调试";
            Content = tabMachines;
            foreach (var machine in MachineServer.GetInstance().GetAllMachine())
            {
                var group = new RegViewPanelGroup() { RegStyleModel = new RegStyleModel() };
                group.Init(machine);
                tabMachines.Items.Add(new CloseTabItem { Header = machine.DeviceConfig.DeviceID, CanClosed = false, Content = group });
            }
        }

        /// <summary>
        /// 关闭时关闭每台设备的寄存器面板(解除其绑定与日志)
        /// </summary>
        protected override void CloseThis()
        {
            foreach (var group in tabMachines.Items.OfType<CloseTabItem>().Select(t => t.Content).OfType<RegViewPanelGroup>())
            {
                group.Close();
            }
            tabMachines.Items.Clear();
            base.CloseThis();
        }
    }
}
