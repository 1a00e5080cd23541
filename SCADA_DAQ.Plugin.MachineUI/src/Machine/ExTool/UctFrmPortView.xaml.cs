/*
 * Lists the machine's network endpoints by running netstat on a background task and parsing its
 * text output. Each TCP or UDP line becomes a Port row, and the owning process name is found by
 * PID. Query shows the busy animation, awaits the list and binds it to the grid. Any failure is
 * logged, and the rows parsed so far are still returned.
 */
using SCADA.CommonCtrl.WpfControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Process = System.Diagnostics.Process;

namespace SCADA_DAQ.Plugin.Machine.ExTool
{
    [UctMenu("端口查看", Icon = "Material.LanPending")]
    public partial class UctFrmPortView : BaseUctFrm
    {
        ObservableCollection<Port> Ports { get; set; }

        public UctFrmPortView()
        {
            InitializeComponent();
            CreateBackGroundTask(() =>
            {

            }, 10000, 1000);
        }


        protected override async Task Query()
        {
            AnimationConfig.Show();
            var items = await GetNetStatPorts();
            DG_Ports.ItemsSource = items;
            AnimationConfig.Hide();
        }

        async Task<List<Port>> GetNetStatPorts()
        {
            return await Task.Run(()=> {
                List<Port> ports = new List<Port>();
                try
                {
                    using (Process p = new Process())
                    {
                        ProcessStartInfo ps = new ProcessStartInfo();
                        // -a includes listening endpoints, -n keeps addresses numeric, and -o adds
                        // the owning PID as the last column.
                        ps.Arguments = "-a -n -o";
                        ps.FileName = "netstat.exe";
                        ps.UseShellExecute = false;
                        ps.WindowStyle = ProcessWindowStyle.Hidden;
                        ps.RedirectStandardInput = true;
                        ps.RedirectStandardOutput = true;
                        ps.RedirectStandardError = true;
                        p.StartInfo = ps;
                        p.Start();

                        StreamReader stdOutput = p.StandardOutput;
                        StreamReader stdError = p.StandardError;

                        // Error text is appended to the output and passes through the same parser,
                        // where it is dropped unless it looks like a protocol row.
                        string content = stdOutput.ReadToEnd() + stdError.ReadToEnd();

                        p.WaitForExit();

                        var strs = Regex.Split(content, "\r\n");
                        // The process snapshot is taken once after netstat exits; a PID whose
                        // process has since ended gets "-".
                        var processIDDict = Process.GetProcesses().ToDictionary(t => t.Id);
                        foreach (var item in strs)
                        {
                            var vals = Regex.Split(item.Trim(), "\\s+");
                            // Blank lines, the title and the column header are skipped: they
                            // either have too few fields or do not start with TCP or UDP.
                            if (vals.Length >= 4)
                            {
                                if (vals[0].Equals("UDP") || vals[0].Equals("TCP"))
                                {
                                    string addr = vals[1];
                                    Port port = new Port() { Kind = vals[0], LocalPoint = addr, RemotePoint = vals[2], Status = vals[0] == "UDP" ? "" : vals[3], PID = int.Parse(vals[0] == "UDP" ? vals[3] : vals[4]) };
                                    if (processIDDict.ContainsKey(port.PID))
                                    {
                                        port.ProcessName = processIDDict[port.PID].ProcessName;
                                    }
                                    else
                                    {                          
                                        port.ProcessName = "-";
                                    }
                                    ports.Add(port);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                { Log.Error(ex); }
                return ports;
            });
        }

        protected override void OnSetup()
        {
            base.OnSetup();
        }
    }
}
