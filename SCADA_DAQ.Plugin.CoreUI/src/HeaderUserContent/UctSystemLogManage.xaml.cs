/*
 * Lists Application event log entries whose message starts with a fixed label plus the product
 * name. It also rebuilds power sessions from System log events 6005 (start) and 6006 (stop). Both
 * logs are read on background tasks, and Query binds the two grids. The toolbar item at index 1 is
 * replaced by a button that opens Event Viewer. Selecting a log row shows its details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonCtrl.WpfHelper;

namespace SCADA_DAQ.Plugin.CoreUI.HeaderUserContent
{
    /// <summary>
    /// UctSystemLogManage.xaml 的交互逻辑
    /// </summary>
    [UctMenu("查看系统日志")]
    public partial class UctSystemLogManage : BaseUctFrm
    {
        public UctSystemLogManage()
        {
            InitializeComponent();
            this.DG_SystemLog.SelectedCellsChanged += DG_SystemLog_SelectedCellsChanged;
            // Removes the toolbar item at index 1, which throws if the toolbar holds fewer than
            // two items.
            this.ToolBar.Items.RemoveAt(1);
            ToolBarButton logButton = new ToolBarButton();
            logButton.Icon = NormalIcon.CreateIcon("Material.NotebookOutline");
            logButton.Title = "系统日志";
            this.ToolBar.Items.Add(logButton);
            logButton.Click += EventButton_Click;
        }
        private void EventButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("eventvwr.exe");
        }
        private void DG_SystemLog_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            this.Txt_LogDetail.DataContext = this.DG_SystemLog.GetCurrentItem();
        }
        protected override async Task Query()
        {
            // The product name is appended as pattern text to the regex in GetSystemLog.
            string prefix = ((Application.Current) as IApp).RuntimeInfo.ProductName;
            this.AnimationConfig?.Show();
            SmartGrid grid = DG_SystemLog;
            var datas = await this.GetSystemLog(prefix);
            grid.ItemsSource = datas;
            grid = null;
            var compterInfo = await this.GetComputerRunTime();
            // Walks the events oldest first. A leading 6006 gives an off-only row, and each 6005
            // opens a row. Any other event fills the last row's off time if it is empty, or else
            // starts an off-only row. Example: 6005 at 08:00, 6006 at 17:00 and 6006 at 18:00 give
            // rows (08:00, 17:00) and (none, 18:00).
            List<ComputerRunInfo> brankDowites = new List<ComputerRunInfo>();
            for (int i = 0; i < compterInfo.Count; i++)
            {
                var item = compterInfo[i];
                if (i == 0 && item.EventID == 6006) //日志中第一个事件为关闭时间
                {
                    brankDowites.Add(new ComputerRunInfo() { PowerOfTime = item.TimeGenerated });
                }
                else if (item.EventID == 6005) //日志事件
                {
                    brankDowites.Add(new ComputerRunInfo() { PowerOnTime = item.TimeGenerated });
                }
                else
                {
                    var lastWitout = brankDowites?.LastOrDefault();
                    if (lastWitout != null)
                    {
                        if (lastWitout == null || lastWitout.PowerOfTime == null)
                        {
                            lastWitout.PowerOfTime = item.TimeGenerated;
                        }
                        else
                        {
                            brankDowites.Add(new ComputerRunInfo() { PowerOfTime = item.TimeGenerated });
                        }
                    }
                }
            }
            foreach (var item in brankDowites)
            {
                if (item.PowerOfTime != null && item.PowerOnTime != null)
                {
                    // Only rows with both ends get a run time; 08:00 to 17:00 gives 9 hours.
                    item.RunTime = item.PowerOfTime - item.PowerOnTime;
                }
            }
            // Newest session first. Rows without an on time compare as smallest, so they sort
            // last.
            this.DG_SystemRunInfo.ItemsSource = brankDowites.OrderByDescending(t => t.PowerOnTime);
            this.AnimationConfig?.Hide();
        }
        /// <summary>
        /// Copies the Application log entries to an array and keeps those whose message matches the
        /// label followed by the filter. Returns them newest first.
        /// </summary>
        async Task<List<EventLogEntry>> GetSystemLog(string filter)
        {
            return await Task.Factory.StartNew(() =>
            {
                EventLog eventLog = new EventLog()
                {
                    Log = "Application"
                };
                var entrys = eventLog.Entries;
                EventLogEntry[] newEntrys = new EventLogEntry[entrys.Count];
                entrys.CopyTo(newEntrys, 0);
                return newEntrys.AsParallel().Where(t => Regex.IsMatch(t.Message, @"^应用程序: " + filter)).OrderByDescending(entry => entry.TimeGenerated).ToList();
            });

        }
        /// <summary>
        /// Keeps only events 6005 and 6006, sorted oldest first as the pairing loop in Query
        /// expects.
        /// </summary>
        async Task<List<EventLogEntry>> GetComputerRunTime()
        {
            return await Task.Factory.StartNew(() =>
            {
                EventLog eventLog = new EventLog()
                {
                    Log = "System"
                };
                var entrys = eventLog.Entries;
                EventLogEntry[] newEntrys = new EventLogEntry[entrys.Count];
                entrys.CopyTo(newEntrys, 0);
                //1001：Windows已从物理内存损坏中恢复
                //1074：正常的系统关闭
                //6005：事件日志服务已启动；通常意味着系统已经“开机”了；
                //6006：事件日志服务已停止；通常意味着系统已经“关机”了；
                //6008：事件日志服务已停止是否成功（在说一次上个会话为非预期关机）；通常意味着系统发生了“非正常关机”（可能是突然断电）；
                return newEntrys.AsParallel().Where(t => t.EventID == 6005 || t.EventID == 6006).OrderBy(entry => entry.TimeGenerated).ToList();
            });

        }


    }
    /// <summary>
    /// One power session. Either end may be null when the log lacks it, and RunTime is set only
    /// when both are present.
    /// </summary>
    class ComputerRunInfo
    {
        public DateTime? PowerOnTime { get; set; }
        public DateTime? PowerOfTime { get; set; }
        public TimeSpan? RunTime { get; set; }
    }
}
