/*
 * Code-behind for the alarm-code management page. It wires the base page's query model and result
 * grid to the alarm database and adds a toolbar button that imports alarm codes from a chosen
 * file.
 */
using SCADA.CommonCtrl.WpfControl;
using AlarmCodeModel = SCADA_DAQ.Plugin.Machine.AlarmConfig.AlarmCodeModel;
using QueryModel = SCADA_DAQ.Plugin.MachineUI.Models.AlarmCodeQueryModel;

namespace SCADA_DAQ.Plugin.MachineUI
{
    /// <summary>
    /// UctFrmAlarmCode.xaml 的交互逻辑
    /// 报警码页面
    /// </summary>
    [UctMenu("报警码管理", Icon = "AlarmPanelOutline")]
    public partial class UctFrmAlarmCode : BaseUctFrm<QueryModel, AlarmCodeModel>
    {
        public UctFrmAlarmCode()
        {
            // Must run first, because it creates the named controls used below.
            InitializeComponent();
            FrmQuery.QueryModel = QueryModel;
            FrmQuery.ResultGrid = DG_AlarmCode;
            DAL = Env.AlarmDB;

            DG_AlarmCode.ExportSheetName = "报警码";
            DG_AlarmCode.SourceTable = Env.Base_AlarmCode;
            var btnImport = new ToolBarOpenFile();
            btnImport.Click += BtnImport_Click;
            ToolBar.Items.Add(btnImport);
        }

        private async void BtnImport_Click(object sender, ToolBarOpenFile.OpenFileButtonBouseEventArgs e)
        {
            // Imports using the export sheet name, so a file exported from this grid can be read
            // back in.
            await ImportFile(e.OpenFileName, DG_AlarmCode.ExportSheetName);
        }
    }
}
