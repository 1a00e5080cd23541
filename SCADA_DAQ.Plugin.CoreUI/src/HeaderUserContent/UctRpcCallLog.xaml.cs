/*
 * Shows the RPC call history in a grid and, when a row becomes current, puts its request and
 * response as formatted JSON into two text boxes. A background task calls Query every 10000 ms
 * through the dispatcher. Each call appends only entries past the last index already shown, so the
 * grid grows instead of being rebuilt.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA.CommonCtrl.WpfHelper;

namespace SCADA_DAQ.Plugin.CoreUI.HeaderUserContent
{
    /// <summary>
    /// UctRpcCallLog.xaml 的交互逻辑
    /// </summary>
    public partial class UctRpcCallLog : BaseUctFrm
    {
        ObservableCollection<RpcCallInfo> callLog = new ObservableCollection<RpcCallInfo>();
        /// <summary>
        /// Starts at 0, so the first poll skips only a leading run of entries whose Index is 0 or
        /// below.
        /// </summary>
        int lastIndex = 0; //保存上次的显示到最后的RpcCallInfoIndex
        public UctRpcCallLog()
        {
            InitializeComponent();
            this.smartGrid.ItemsSource = callLog;
            this.smartGrid.CurrentItemChanged += SmartGrid_CurrentItemChanged;
            this.CreateBackGroundTask(() =>
            {
                // Query runs on the UI thread because it adds to the collection bound to the grid.
                this.Dispatcher.Invoke(Query);
            }, 10000);
        }

        private void SmartGrid_CurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {

            var request = (e.CurrentItem as RpcCallInfo).CallInfo;
            var rsp = (e.CurrentItem as RpcCallInfo).ResponseInfo;
            this.ReqText.Text = request.FormatJsonSerialize();
            this.RspText.Text = rsp.FormatJsonSerialize();

        }
        protected override void CloseThis()
        {
            base.CloseThis();
            // Detaches the row handler so a closed form no longer reacts to grid changes.
            this.smartGrid.CurrentItemChanged -= SmartGrid_CurrentItemChanged;
        }
        protected override async Task Query()
        {
            await base.Query();
            // SkipWhile drops only the leading run with Index at or below lastIndex. Every entry
            // after the first newer one is appended.
            var logs = RpcService.GetInstance().GetRpcCallHistoryInfo().SkipWhile(t => t.Index <= lastIndex);
            foreach (var item in logs)
            {
                this.callLog.Add(item);
                // Advancing per item lets the next poll resume after the last appended entry.
                this.lastIndex = item.Index;
            }

        }
    }
}
