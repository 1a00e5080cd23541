/*
 * Edits a TCP endpoint (remote address and port, local address and port) as a bindable view model.
 * It offers two UI commands that test the remote side, one by ping and one by socket connect. The
 * commands are built in the constructor, only on an STA thread, and report their results in
 * message boxes. ToString writes an R:...,L:...,T:...,MI:...,S:... text, and UpdatePropertyByStr
 * reads that form or an older bracketed form. The explicit conversion builds a TCPCommConfig.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.CommConfig;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config.CommConfig
{
    /// <summary>
    /// Tcp通信配置
    /// </summary>
    [XmlRoot("TcpComm")]
    public class TcpCommConfigViewModel : BaseCommViewModel
    {
        #region 设备属性
        /// <summary>
        /// IP地址
        /// </summary>
        [AutoViewProperty("远端IP", Icon = "AccessPointNetwork", StringType = StringType.IsIP, CommandBindingPath = "Ping")]
        [StringTypeAttribute(StringType.IsIP)]
        [XmlAttribute]
        public string IPAddress
        {
            get { return _IPAddress; }
            set
            {
                if (value != _IPAddress)
                {
                    _IPAddress = value;
                    OnPropertyChanged("IPAddress");
                }
            }
        }
        /// <summary>
        /// No initializer, so it is null until set or parsed. The Ping and OpenPort commands both
        /// read it when run.
        /// </summary>
        private string _IPAddress;
        #region 命令
        /// <summary>
        /// 打开端口
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ICommand OpenPort
        {
            get { return _OpenPort; }
            set
            {
                if (value != _OpenPort)
                {
                    _OpenPort = value;
                    OnPropertyChanged("OpenPort");
                }
            }
        }

        /// <summary>
        /// Stays null when the constructor runs off an STA thread.
        /// </summary>
        private ICommand _OpenPort;
        /// <summary>
        /// Ping
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ICommand Ping
        {
            get { return _Ping; }
            set
            {
                if (value != _Ping)
                {
                    _Ping = value;
                    OnPropertyChanged("Ping");
                }
            }
        }

        /// <summary>
        /// Stays null when the constructor runs off an STA thread.
        /// </summary>
        private ICommand _Ping;
        #endregion

        /// <summary>
        /// 远端端口
        /// </summary>
        [AutoViewProperty("远端端口", Icon = "Ethernet", CommandBindingPath = "OpenPort")]

        [Range(0, 65535)]
        [XmlAttribute]
        public int Port
        {
            get { return _Port; }
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
        /// <summary>
        /// Starts at 0, which keeps the OpenPort command disabled until a positive port is entered.
        /// </summary>
        private int _Port;


        /// <summary>
        /// IP地址
        /// </summary>
        [AutoViewProperty("本地IP", Icon = "EthernetCable", StringType = StringType.IsIP)]

        [RegularExpression("^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])$")]
        [XmlAttribute]
        public string LocalIPAddress
        {
            get { return _LocalIPAddress; }
            set
            {
                if (value != _LocalIPAddress)
                {
                    _LocalIPAddress = value;
                    OnPropertyChanged("LocalIPAddress");
                }
            }
        }
        private string _LocalIPAddress = "127.0.0.1";
        /// <summary>
        /// 本机端口
        /// </summary>
        [AutoViewProperty("本地端口", Icon = "Ethernet")]

        [Range(0, 65535)]
        [XmlAttribute]
        public int LocalPort
        {
            get { return _LocalPort; }
            set
            {
                if (value != _LocalPort)
                {
                    _LocalPort = value;
                    OnPropertyChanged("LocalPort");
                }
            }
        }
        private int _LocalPort;
        #endregion

        public TcpCommConfigViewModel()
        {
            // The PackIconMaterial icons are WPF elements and need an STA thread. On other threads
            // both commands are left unset.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                #region ping
                Ping = new DelegateCommand((o) =>
                {
                    try
                    {
                        Ping ping = new Ping();
                        // Send is synchronous with a 1000 ms timeout, so the calling thread waits
                        // up to about a second for the reply.
                        PingReply rs = ping.Send(IPAddress, 1000);
                        if (rs.Status == IPStatus.Success)
                        {
                            MessageBox.Show($"Ping 发送成功, 时间:{rs.RoundtripTime}ms");

                        }
                        else
                        {
                            // Shows the IPStatus name, such as TimedOut, in place of a time.
                            MessageBox.Show($"Ping 发送失败, 时间:{rs.Status}", "警告");
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Ping 发送失败 " + e.Message);
                    }
                }, (o) =>
                {
                    // Enabled only while the indexer returns null or empty for IPAddress.
                    if (string.IsNullOrEmpty(this["IPAddress"]))
                    {
                        return true;
                    }
                    return false;
                })
                {
                    ButtonStyle = ControlStyle.Default,
                    Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.LanPending },
                    DisplayModel = DisplayModel.Icon,
                    ToolTip = "Ping"
                };
                #endregion


                #region 打开端口
                OpenPort = new DelegateCommand((o) =>
                {
                    try
                    {
                        // Connect below is synchronous and blocks the calling thread until it
                        // connects or throws. A refused or unreachable endpoint ends up in the
                        // catch.
                        Socket stream = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        stream.ReceiveTimeout = 3000;
                        // The using block disposes the socket even when Connect throws.
                        using (var socket = stream)
                        {
                            socket.Connect(IPAddress, Port);

                            if (socket.Connected)
                            {
                                MessageBox.Show(Application.Current.MainWindow, "端口打开成功", "提示");
                            }
                            else
                            {
                                MessageBox.Show(Application.Current.MainWindow, "端口打开失败", "警告");
                            }
                            socket.Close();
                        }

                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(Application.Current.MainWindow, "端口打开失败\r\n" + e.Message, "警告");
                    }
                }, (o) =>
                {
                    // Like Ping, this needs an empty indexer result for IPAddress, and it also
                    // needs Port above 0.
                    if (string.IsNullOrEmpty(this["IPAddress"]) && Port > 0)
                    {
                        return true;
                    }
                    return false;
                })
                {
                    ButtonStyle = ControlStyle.Default,
                    Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.LanConnect },
                    DisplayModel = DisplayModel.Icon,
                    ToolTip = "端口测试"
                };
                #endregion
            }
        }

        /// <summary>
        /// 转字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            //R:192.168.0.1:123,L:123,T:2000,MI:0,S:1
            return $"R:{IPAddress}:{Port},L:{LocalPort},T:{Timeout},MI:{MinInterval},S:{(ShareComm == true ? 1 : 0)}";
        }

        /// <summary>
        /// All values are parsed into locals and assigned only at the end, so a failed parse leaves
        /// the object unchanged. Null or empty text also changes nothing.
        /// </summary>
        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }
                string ip;
                int port;
                // The bracketed form has no local port, so LocalPort falls back to 0 for it.
                int lPort = 0, timeout, minTime;
                bool isShare;
                // Text starting with R and containing a comma is treated as the ToString form;
                // anything else takes the bracketed branch.
                if (str.StartsWith("R") && str.Contains(","))
                {
                    var remote = System.Text.RegularExpressions.Regex.Match(str, "(?<=R:)\\S+?(?=,)").Value;
                    ip = System.Text.RegularExpressions.Regex.Match(remote, "\\S+?(?=:)").Value;
                    port = int.Parse(System.Text.RegularExpressions.Regex.Match(remote, "(?<=:)\\d+").Value);
                    lPort = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=L:)\\d+?(?=,)").Value);
                    // The bracket is a character class, so one of its letters must stand right
                    // before the colon. The uppercase R and L labels do not match, and T:2000
                    // gives 2000.
                    timeout = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[Timeout|T]:)\\d+?(?=,)").Value);
                    // Matches on the I: of MI:, giving 0.
                    minTime = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[MinInterval|MI]:)\\d+(?=,)").Value);
                    // The lazy match takes one character after S:, and 1 means shared.
                    isShare = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[Share|S]:)\\S+?").Value) == 1;

                }
                else
                {
                    ip = System.Text.RegularExpressions.Regex.Match(str, "^\\S+(?=:\\d{1,}\\[)").Value;
                    port = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=:)\\d+(?=\\[)").Value);
                    timeout = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[Timeout|T]:)\\d+(?=\\s)").Value);
                    minTime = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[MinInterval|MI]:)\\d+(?=\\s)").Value);
                    // Needs whitespace after True or False, as in S:True followed by a space.
                    isShare = bool.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[Share|S]:)\\S+(?=\\s)").Value);
                }
                IPAddress = ip;
                Port = port;
                LocalPort = lPort;
                Timeout = timeout;
                MinInterval = minTime;
                ShareComm = isShare;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// LocalIPAddress is copied here even though the text form does not carry it.
        /// </summary>
        public static explicit operator TCPCommConfig(TcpCommConfigViewModel viewModel)
        {
            return new TCPCommConfig()
            {
                IPAddress = viewModel.IPAddress,
                Port = viewModel.Port,
                LocalIPAddress = viewModel.LocalIPAddress,
                LocalPort = viewModel.LocalPort,
                MinInterval = viewModel.MinInterval,
                Timeout = viewModel.Timeout,
                ShareComm = viewModel.ShareComm,
                CanShare = viewModel.CanShare
            };
        }
    }
}
