/*
 * Holds the settings for a TCP endpoint: the remote address and port, plus a local address and
 * port. On a single-threaded-apartment thread it also builds two button commands that test the
 * remote end, one pinging the address and one opening a connection to the port. ToString writes a
 * compact R:…,L:…,T:…,MI:…,S:… line. UpdatePropertyByStr reads either that line or a bracketed
 * form back into the properties, and the explicit conversion copies everything into TcpCommConfig.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.CommConfig;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    [XmlRoot("TcpComm")]
    public class TCPViewModel : BaseCommViewModel
    {
        private string _IPAddress;

        [AutoViewProperty("远端IP", Icon = "AccessPointNetwork", StringType = StringType.IsIP, CommandBindingPath = "Ping")]
        [XmlAttribute, StringType(StringType.IsIP)]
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

        private ICommand _OpenPort;
        [XmlIgnore, JsonIgnore]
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

        private ICommand _Ping;
        [XmlIgnore, JsonIgnore]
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

        private int _Port;

        /// <summary>
        /// Range limits validation to 0–65535, and the OpenPort command additionally requires a
        /// value above zero.
        /// </summary>
        [AutoViewProperty("远端端口",Icon ="Ethernet",CommandBindingPath ="OpenPort")]
        [Range(0, 65535),XmlAttribute]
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

        private int _LocalPort;

        [AutoViewProperty("本地端口", Icon = "Ethernet")]
        [Range(0, 65535), XmlAttribute]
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

        /// <summary>
        /// Defaults to the loopback address.
        /// </summary>
        private string _LocalIPAddress = "127.0.0.1";

        [AutoViewProperty("本地IP",Icon ="EthernetCable", StringType = StringType.IsIP)]
        [RegularExpression(@"^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])$")]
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

        public TCPViewModel()
        {
            // Both commands create WPF icon objects, which need a single-threaded apartment
            // thread; on any other thread Ping and OpenPort stay null.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                // Enabled only while the indexer lookup this["IPAddress"] returns null or empty.
                Ping = new DelegateCommand((o) =>
                {
                    try
                    {
                        Ping pingSender = new Ping();
                        // Blocks the calling thread for up to 500 ms while waiting for a reply.
                        var res = pingSender.Send(IPAddress, 500);
                        if (res.Status == IPStatus.Success)
                        {
                            MessageBox.Show($"Ping 发送成功, 时间:{res.RoundtripTime}ms");
                        }
                        else
                        {
                            MessageBox.Show($"Ping 发送失败, 时间:{res.Status}", "警告");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ping 发送失败 " + ex.Message);
                    }
                }, (o) => { if (!string.IsNullOrEmpty(this["IPAddress"])) { return false; } return true; })
                {
                    ButtonStyle = ControlStyle.Default,
                    Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ServerNetwork },
                    DisplayModel = DisplayModel.OnlyImage,
                    ToolTip = "Ping"                    
                };
                // Enabled under the same IPAddress condition as Ping, and only when Port is above
                // zero.
                OpenPort = new DelegateCommand((o) =>
                {
                    try
                    {
                        using (TcpClient client = new TcpClient())
                        {
                            // Connect blocks until it connects or throws. A refused or unreachable
                            // port arrives as an exception and shows the same failure message as
                            // the else branch.
                            client.Connect(IPAddress, Port);
                            if (client.Connected)
                            {
                                MessageBox.Show("端口打开成功", "提示");
                            }
                            else
                            {
                                MessageBox.Show("端口打开失败", "警告");
                            }
                            client.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("端口打开失败", "警告");
                    }


                }, (o) => { if (!string.IsNullOrEmpty(this["IPAddress"]) || Port <= 0) { return false; } return true; })
                {
                    ButtonStyle = ControlStyle.Default,
                    Icon = new PackIconMaterial { Kind = PackIconMaterialKind.LanConnect },
                    DisplayModel = DisplayModel.OnlyImage,
                    ToolTip = "端口测试"
                };
            }
        }

        public override string ToString()
        {
            return $"R:{IPAddress}:{Port},L:{LocalPort},T:{Timeout},MI:{MinInterval},S:{Convert.ToInt32(ShareComm)}";
        }

        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                string ip;
                int port;
                // Seeded with the current value because only the compact form carries a local
                // port; the bracketed form leaves it unchanged.
                int localPort = LocalPort;
                int time_out_100;
                int minInterval;
                bool shareComm;
                // A leading R plus a comma selects the compact form that ToString writes; anything
                // else is read as the bracketed form.
                if (str.StartsWith("R") && str.Contains(","))
                {
                    var strs = str.Split(',');  
                    var pStr=Regex.Match(str, @"(?<=R:)\S+?(?=,)").Value;
                    ip = Regex.Match(pStr, @"\S+?(?=:)").Value;
                    port = int.Parse(Regex.Match(pStr, @"(?<=:)\d+").Value);
                    localPort=int.Parse(Regex.Match(str, @"(?<=L:)\d+?(?=,)").Value);
                    // Each lookbehind is a character class matching one letter before a colon. In
                    // the compact line they pick out T:, MI: and S: respectively, giving 1000 and
                    // 0 for the example.
                    time_out_100 = int.Parse(Regex.Match(str, @"(?<=[Timeout|T]:)\d+?(?=,)").Value);
                    minInterval = int.Parse(Regex.Match(str, @"(?<=[MinInterval|MI]:)\d+(?=,)").Value);
                    // The lazy \S+? has nothing after it, so only the first character after S: is
                    // read, and 1 means shared.
                    shareComm = int.Parse(Regex.Match(str, @"(?<=[Share|S]:)\S+?").Value)==1;
                }
                else
                {
                    ip = Regex.Match(str, @"^\S+(?=:\d{1,}\[)").Value;
                    port = int.Parse(Regex.Match(str, @"(?<=:)\d+(?=\[)").Value);
                    time_out_100 = int.Parse(Regex.Match(str, @"(?<=[Timeout|T]:)\d+(?=\s)").Value);
                    minInterval = int.Parse(Regex.Match(str, @"(?<=(MinInterval|MI):)\d+(?=\s)").Value);
                    shareComm = bool.Parse(Regex.Match(str, @"(?<=[Share|S]:)\S+(?=\s)").Value);
                }
                // Parsing finishes before any property changes, so a malformed string leaves every
                // setting as it was. The exception is discarded.
                IPAddress = ip;
                Port = port;
                LocalPort = localPort;
                Timeout = time_out_100;
                MinInterval = minInterval;
                ShareComm = shareComm;
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Copies every setting, including LocalIPAddress, which the string form does not carry.
        /// </summary>
        public static explicit operator TcpCommConfig(TCPViewModel viewModel)
        {
            return new TcpCommConfig()
            {
                IPAddress = viewModel.IPAddress,
                MinInterval = viewModel.MinInterval,
                Port = viewModel.Port,
                Timeout = viewModel.Timeout,
                ShareComm = viewModel.ShareComm,
                CanShare = viewModel.CanShare,
                LocalIPAddress =viewModel.LocalIPAddress,
                LocalPort =viewModel.LocalPort
            };
        }
    }
}
