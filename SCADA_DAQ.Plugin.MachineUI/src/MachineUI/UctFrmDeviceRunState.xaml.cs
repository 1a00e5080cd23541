/*
 * Device run-state screen. It creates a table over Base_DeviceStateResume in the alarm database
 * and hands it to both the query model and an auto-updating grid whose headers come from
 * DeviceRunStateLogModel. Before every query it asks the machine server to update run-state
 * durations.
 */
using SCADA.CommonCtrl.WpfControl;
using System.Threading.Tasks;
using SCADA_DAQ.Plugin.Machine.DeviceStateResume;
using SCADA_DAQ.Plugin.Machine;
namespace SCADA_DAQ.Plugin.MachineUI
{
    /// <summary>
    /// UctFrmDeviceRunState.xaml 的交互逻辑
    /// </summary>
    [UctMenu("设备运行状态", Icon = "StateMachine")]
    public partial class UctFrmDeviceRunState : BaseUctFrm<DeviceRunStateQueryModel>
    {
        public UctFrmDeviceRunState()
        {
            InitializeComponent();
            FrmQuery.ResultGrid = DG_DeviceState;
            FrmQuery.QueryModel = QueryModel;
            QueryModel.SourceTable = Env.AlarmDB.CreateTable("ID", "Base_DeviceStateResume");
            this.DG_DeviceState.IsAutoUpdate = true;
            this.DG_DeviceState.SourceTable = QueryModel.SourceTable;
            this.DG_DeviceState.DataTableColumnLables = SmartGridHeaderMapping.CreateMapping<DeviceRunStateLogModel>();
            // Indexes the header mapping by StateCode_Int, so that column must be in the model's
            // mapping. Its cells take the StateCellStyle resource.
            this.DG_DeviceState.DataTableColumnLables["StateCode_Int"].CellStyle = this.FindResource("StateCellStyle") as System.Windows.Style;
        }

        protected override Task Query()
        {
            MachineServer.GetInstance().UpdateRunStateDuration();
            return base.Query();
        }
    }
}
