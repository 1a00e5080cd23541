/*
 * Pings every host of a three-octet subnet and shows the results. The constructor builds 255
 * numbered status labels and offers the subnet prefixes of local network card addresses as
 * suggestions. Btn_Start_Click validates the prefix and builds 255 PingModel rows for hosts .1 to
 * .255. It binds row n-1 to label n-1 and to the grid, resets the counters and awaits PingIps.
 * PingIps pings in parallel blocks of eight off the UI thread, updates each row in place, and then
 * totals the rows into SuccessCount and FailCount. Labels must exist before a click, since rows
 * are paired with them by position.
 */
namespace SCADA_DAQ.Plugin.Machine.ExTool
{
    using SCADA.CommonCtrl.WpfControl;
    using SCADA.CommonLib;
    using SCADA.CommonLib.Helper;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    [UctMenu("IP扫描", Icon = "Material.IpNetworkOutline")]
    public partial class UctFrmIPScan : BaseUctFrm
    {
        private int _SuccessCount;
        private int _FailCount;

        public UctFrmIPScan()
        {
            InitializeComponent();

            ToolBar.Visibility = System.Windows.Visibility.Collapsed;
            // One label per host number 1 to 255; Btn_Start_Click reaches them as Children[i - 1],
            // so this count must match the 255 rows it builds.
            for (int i = 0; i < 255; i++)
            {
                var label = new System.Windows.Controls.Label()
                {
                    Content = $"{i + 1}",
                    Width = 40,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(4),
                    BorderBrush = System.Windows.Media.Brushes.Black,
                    BorderThickness = new System.Windows.Thickness(1)
                };
                Grid_Status.Children.Add(label);
            }
            this.Txt_IPSpan.SpareItems = SystemHelper.GetPhysicsNetworkCardIP(true).Where(t => !t.StartsWith("127") && !t.StartsWith("0")).Select(t=>Regex.Replace(t, ".\\d{1,3}$", "")).ToList();
        }
        /// <summary>
        /// 成功总数
        /// </summary>
        public int SuccessCount
        {
            get => _SuccessCount;
            set
            {
                if (value != _SuccessCount)
                {
                    _SuccessCount = value;
                    OnPropertyChanged(nameof(SuccessCount));
                }
            }
        }

        /// <summary>
        /// 失败总数
        /// </summary>
        public int FailCount
        {
            get => _FailCount;
            set
            {
                if (value != _FailCount)
                {
                    _FailCount = value;
                    OnPropertyChanged(nameof(FailCount));
                }
            }
        }


        ObservableCollection<Port> Ports { get; set; }
        async Task PingIps(List<PingModel> ports)
        {
            await Task.Run(() =>
            {
                try
                {
                    System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions()
                    {
                        DontFragment = true
                    };

                    // The 15 ASCII bytes are sent as the echo payload with every ping.
                    string data = "1234567890ABCDE";
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                    Log.Info("开始搜索IP");
                    var blockSize = 8;
                    // 256 / 8 gives 32 blocks covering indexes 0 to 255; index 255 has no row and
                    // is skipped by the Count check.
                    var tasks = new Task[256 / blockSize];
                    for (int i = 0; i < 256 / blockSize; i++)
                    {
                        // The block number is passed as task state rather than captured, because
                        // every iteration shares the one for-loop variable i and would race.
                        var task = new Task(new Action<object>((object idx) =>
                        {
                            var iidx = (int)idx;
                            for (int k = 0; k < blockSize; k++)
                            {
                                int index = iidx * blockSize + k;
                                if (index < ports.Count)
                                {
                                    var item = ports[index];
                                    Ping ping = new Ping();
                                    // The synchronous Send blocks with a 500 ms timeout, so the
                                    // eight hosts of a block run one after another while the
                                    // blocks run in parallel.
                                    PingReply ret = ping.Send(item.IpAddress, 500, buffer, options);
                                    if (ret.Status == IPStatus.Success)
                                    {
                                        item.IsConnectOK = true;
                                        item.Time = (int)ret.RoundtripTime;
                                        item.TTL = ret.Options.Ttl;
                                    }
                                    else
                                    {
                                        item.IsConnectOK = false;
                                    }
                                }
                            }
                        }), i);
                        task.Start();
                        tasks[i] = task;
                    }
                    // Counting must wait for all blocks; rows not yet answered are still null and
                    // would fall into neither total.
                    Task.WaitAll(tasks);
                    SuccessCount = ports.Count(t => t.IsConnectOK == true);
                    FailCount = ports.Count(t => t.IsConnectOK == false);
                    Log.Info($"搜索完成,正常IP:{SuccessCount},不通IP:{FailCount}");
                }
                catch (Exception e)
                {
                    // An exception from any block reaches here as an AggregateException through
                    // WaitAll, so the counters are not updated for that run.
                    Console.WriteLine(e.Message);
                }
            });
        }

        protected override void OnSetup()
        {
            base.OnSetup();
        }


        private async void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            var ipSpan = Txt_IPSpan.Text;
            AnimationConfig.Show();
            // The pattern takes exactly three octets with an optional trailing dot, so
            // "192.168.1." is accepted and then trimmed to "192.168.1" before host numbers are
            // appended.
            if (IPSpanMatch.IsMatch(ipSpan))
            {
                ipSpan = ipSpan.Trim('.');
                List<PingModel> ports = new List<PingModel>();
                for (int i = 1; i < 256; i++)
                {
                   ports.Add(new PingModel() { IpAddress = $"{ipSpan}.{i}", HostName = "", IsConnectOK = null });
                    (Grid_Status.Children[i - 1] as System.Windows.Controls.Label).DataContext = ports[i - 1];
                }
                DG_Ports.ItemsSource = ports;
              
                SuccessCount = FailCount = 0;
                await PingIps(ports);
            }
            else
            {
                System.Windows.MessageBox.Show("IP段格式不正确请重新输入");
            }
            // The busy animation is hidden on both the scan path and the invalid-input path.
            AnimationConfig.Hide();
        }

        /// <summary>
        /// Each octet allows 0–255 without leading zeros; "10.0.5" matches, while "256.1.1" and
        /// four-octet input are rejected.
        /// </summary>
        Regex IPSpanMatch = new Regex(
        "^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\." +
        "(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\." +
        "(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\.{0,1}$");

        private void UniformGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each label takes 48 px (40 wide plus a 4 px margin on each side), so one column is
            // allowed per 50 px; for example, 520 px gives 10 columns.
            Grid_Status.Columns =(int)Math.Floor(Grid_Status.ActualWidth  / 50);
        }
    }
}
