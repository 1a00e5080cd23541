/*
 * Shows the alarm log in a query form and a result grid that both read the same table, and adds a
 * toolbar button that acknowledges the selected alarm. The acknowledgement lets the user edit the
 * row in a child dialog, writes the recovery time, duration, remark and a closed flag back by ID,
 * and re-runs the query on success.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.MachineUI.Models;
using System.Windows;
using System.Windows.Controls;
using AlarmLogQueryModel = SCADA_DAQ.Plugin.Machine.AlarmConfig.AlarmLogQueryModel;

namespace SCADA_DAQ.Plugin.MachineUI
{
    /// <summary>
    /// UctFrmAlarmLog.xaml 的交互逻辑
    /// </summary>
    [UctMenu("报警记录", Icon = "AlarmLightOutline")]
    public partial class UctFrmAlarmLog : BaseUctFrm<AlarmLogQueryModel>
    {
        public UctFrmAlarmLog()
        {
            InitializeComponent();
            // The query model, the result grid and the export all point at the alarm log table, so
            // the query and the grid use one source.
            FrmQuery.QueryModel = QueryModel;
            FrmQuery.ResultGrid = DG_AlarmCode;
            DG_AlarmCode.ExportSheetName = "报警记录";
            DG_AlarmCode.SourceTable = Env.Base_AlarmLog;
            QueryModel.SourceTable = Env.Base_AlarmLog;
            ToolBarButton modify = new ToolBarButton()
            {
                ButtonKind = SCADA.CommonCtrl.ButtonKind.Check,
                Title = "应答"
            };
            ToolBar.Items.Add(modify);
            modify.Click += CheckBtn_Click;
        }

        private void CheckBtn_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the grid's current item is a data row.
            if (!(this.DG_AlarmCode.CurrentItem is System.Data.DataRowView drv))
                return;
            var alarm = DataTableHelper.RowToT<AlarmAckedModel>(drv.Row, true);
            ShowChildWindow(new AutoView(alarm), "应答报警", () =>
            {
                // Runs when the dialog confirms and updates the row with the alarm's ID. The
                // duration is stored as text and as seconds, so 1 day 2 h 3 min 4.5 s gives
                // "01.02:03:04.500" and 93784.5.
                var res = Env.Base_AlarmLog.Update($"{nameof(AlarmAckedModel.ID)}={alarm.ID}",
              new UpdateItem("RecoverTime_Dt", alarm.RecoverTime),
              new UpdateItem("Duration_Str", (alarm.RecoverTime - alarm.TriggerdTime).ToString(@"dd\.hh\:mm\:ss\.fff")),
              new UpdateItem("Duration_Int", (alarm.RecoverTime - alarm.TriggerdTime).TotalSeconds),
              new UpdateItem("Remark_Str", alarm.Remark),
              new UpdateItem("IsClosed_Bit", true));
                // The result is reported on the UI thread: an error box on failure, otherwise a
                // fresh query so the grid shows the closed alarm.
                this.Dispatcher.Invoke(async () =>
                {
                    if (!res.IsSucceed)
                    {
                        _ = MessageBox.Show(Application.Current.MainWindow, $"{res.ErrorMessage}");
                    }
                    else
                    {
                        await Query();
                    }
                });
                // The update's success flag is returned to ShowChildWindow as the callback's
                // result.
                return res.IsSucceed;
            });
        }
    }
}
