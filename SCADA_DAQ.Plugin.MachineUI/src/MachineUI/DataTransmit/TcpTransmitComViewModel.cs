/*
 * Holds the settings of a TCP transmit channel: remote IP and port, local IP and port, and the
 * Timeout from the base view model. On an STA thread the constructor also builds two commands,
 * Ping and OpenPort, which test the remote side synchronously and report the result in a message
 * box. ToString writes a compact text form that UpdatePropertyByStr parses back, and that method
 * also accepts a second, bracketed form. Create and the explicit cast copy the fields to and from
 * TcpTransmitConfig.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.DataTransmit
{
    using SCADA.CommonCtrl;
    using SCADA.CommonCtrl.Wpf;
    using SCADA.CommonLib;
    using SCADA_DAQ.Plugin.Machine.DataTransmit;
    using DI = SCADA_DAQ.Plugin.Machine.DataTransmit;
    using DUI = SCADA_DAQ.Plugin.MachineUI.DataTransmit;
    public class TcpTransmitComViewModel : BaseTransmitComViewModel
    {
        public TcpTransmitComViewModel()
        {
            // The commands hold WPF icon objects, which need an STA thread, so an instance created
            // on another thread gets no commands and Ping and OpenPort stay null.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                // Sends one ICMP echo to IPAddress; the command is enabled only while the base
                // indexer returns null or empty for "IPAddress".
                this.Ping = new DelegateCommand(o =>
                {
                    try
                    {
                        var ping = new System.Net.NetworkInformation.Ping();
                        // Blocks the calling thread for up to 1000 ms while it waits for the echo
                        // reply.
                        var reply = ping.Send(this.IPAddress, 1000);
                        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            MessageBox.Show(string.Format("Ping 发送成功, 时间:{0}ms", reply.RoundtripTime));
                        }
                        else
                        {
                            MessageBox.Show(string.Format("Ping 发送失败, 时间:{0}", reply.Status), "警告");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors such as an unresolvable address arrive as an exception and are
                        // shown to the user rather than rethrown.
                        MessageBox.Show("Ping 发送失败 " + ex.Message);
                    }
                }, o => { return string.IsNullOrEmpty(this["IPAddress"]); })
                {
                    ButtonStyle = ControlStyle.Default,
                    Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Cellphone },
                    DisplayModel = DisplayModel.IconAndText,
                    ToolTip = "Ping"
                };
                // Opens and closes a TCP connection to IPAddress:Port to check that the port
                // accepts connections; it is enabled under the same condition as Ping, and only
                // when Port is above 0.
                this.OpenPort = new DelegateCommand(o =>
                {
                    try
                    {
                        using (Socket scanMachine = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))     //创建新Socket
                        {
                            scanMachine.ReceiveTimeout = 3000;
                            // Connect blocks until the connection succeeds or fails; a refused or
                            // unreachable port throws and ends in the catch below.
                            scanMachine.Connect(this.IPAddress, this.Port);
                            if (scanMachine.Connected)
                            {
                                MessageBox.Show(Application.Current.MainWindow, "端口打开成功", "提示");
                            }
                            else
                            {
                                MessageBox.Show(Application.Current.MainWindow, "端口打开失败", "警告");
                            }
                            scanMachine.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(Application.Current.MainWindow, "端口打开失败\r\n" + ex.Message, "警告");
                    }

                }, o => { return string.IsNullOrEmpty(this["IPAddress"]) && this.Port > 0; })
                {
                    ButtonStyle = ControlStyle.Default,
                    Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ServerNetwork },
                    DisplayModel = DisplayModel.IconAndText,
                    ToolTip = "端口测试"
                };
            }
        }

        string _IPAddress;
        [AutoViewProperty(DisplayName ="远端IP", Icon = "AccessPointNetwork", StringType = StringType.IsIP, CommandBindingPath = "Ping")]
        [StringType(StringType.IsIP)]
        [XmlAttribute]
        public string IPAddress
        {
            get { return this._IPAddress; }
            set
            {
                if (value != this._IPAddress)
                {
                    this._IPAddress = value;
                    this.OnPropertyChanged("IPAddress");
                }
            }
        }

        ICommand _OpenPort;
        /// <summary>
        /// Commands are excluded from XML and JSON serialization, so serializing the settings skips
        /// them.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ICommand OpenPort
        {
            get { return this._OpenPort; }
            set
            {
                if (value != this._OpenPort)
                {
                    this._OpenPort = value;
                    this.OnPropertyChanged("OpenPort");
                }
            }
        }

        ICommand _Ping;
        [XmlIgnore]
        [JsonIgnore]
        public ICommand Ping
        {
            get { return this._Ping; }
            set
            {
                if (value != this._Ping)
                {
                    this._Ping = value;
                    this.OnPropertyChanged("Ping");
                }
            }
        }


        /// <summary>
        /// Validated to the range 0 to 65535; a value of 0 leaves OpenPort disabled.
        /// </summary>
        int _Port;
        [AutoViewProperty(DisplayName ="远端端口", Icon = "Ethernet", CommandBindingPath = "OpenPort")]
        [Range(0, 65535)]
        [XmlAttribute]
        public int Port
        {
            get { return this._Port; }
            set
            {
                if (value != this._Port)
                {
                    this._Port = value;
                    this.OnPropertyChanged("Port");
                }
            }
        }

        string _LocalIPAddress = "127.0.0.1";
        [AutoViewProperty(DisplayName ="本地IP", Icon = "EthernetCable", StringType = StringType.IsLimited)]
        [RegularExpression("^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\." +
          "(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\." +
          "(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\\." +
          "(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])$")]
        [XmlAttribute]
        public string LocalIPAddress
        {
            get { return this._LocalIPAddress; }
            set
            {
                if (value != this._LocalIPAddress)
                {
                    this._LocalIPAddress = value;
                    this.OnPropertyChanged("LocalIPAddress");
                }
            }
        }

        int _LocalPort;
        [AutoViewProperty(DisplayName ="本地端口", Icon = "Ethernet")]
        [Range(0, 65535)]
        [XmlAttribute]
        public int LocalPort
        {
            get { return this._LocalPort; }
            set
            {
                if (value != this._LocalPort)
                {
                    this._LocalPort = value;
                    this.OnPropertyChanged("LocalPort");
                }
            }
        }

        public override string ToString()
        {
            return string.Format("R:{0}:{1},L:{2},T:{3}", this.IPAddress, this.Port, this.LocalPort, this.Timeout);
        }
        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                string ip;
                int port;
                int lPort = 0;
                int timeout;
                // The ToString form is recognised by its leading R and a comma; any other text is
                // read as the bracketed form.
                if (str.StartsWith("R") && str.Contains(","))
                {
                    var forMat1 = Regex.Match(str, @"(?<=R:)\S+?((?=(?:,|$)))").Value;
                    ip = Regex.Match(forMat1, @"\S+?(?=:)").Value;
                    port = int.Parse(Regex.Match(forMat1, @"(?<=:)\d+(?=(?:,|$))").Value);
                    lPort = int.Parse(Regex.Match(str, @"(?<=L:)\d+?((?=(?:,|$)))").Value);
                    timeout = int.Parse(Regex.Match(str, @"(?<=[Timeout|T]:)\d+?(?=(?:,|$))").Value);
                }
                else
                {
                    // The bracketed form expects an address and port before "[" and fields ending
                    // in whitespace; it carries no local port, so lPort stays 0 and LocalPort is
                    // reset to 0.
                    ip = Regex.Match(str, @"^\S+(?=:\d{1,}\[)").Value;
                    port = int.Parse(Regex.Match(str, @"(?<=:)\d+(?=\[)").Value);
                    timeout = int.Parse(Regex.Match(str, @"(?<=[Timeout|T]:)\d+(?=\s)").Value);
                    int miniInterval = int.Parse(Regex.Match(str, @"(?<=[MinInterval|MI]:)\d+(?=\s)").Value);
                    bool share = bool.Parse(Regex.Match(str, @"(?<=[Share|S]:)\S+(?=\s)").Value);
                }
                // The assignments come only after every parse has succeeded, so a malformed or
                // null string throws into the empty catch and leaves all four properties as they
                // were.
                this.IPAddress = ip;
                this.Port = port;
                this.LocalPort = lPort;
                this.Timeout = timeout;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Goes through the parameterless constructor, so the commands exist only when this is
        /// called on an STA thread; the result is typed as the base view model.
        /// </summary>
        public static BaseTransmitComViewModel Create(TcpTransmitConfig tcp)
        {
            return new TcpTransmitComViewModel
            {
                IPAddress = tcp.IPAddress,
                Port = tcp.Port,
                LocalIPAddress = tcp.LocalIPAddress,
                LocalPort = tcp.LocalPort,
                Timeout = tcp.Timeout,
            };
        }

        /// <summary>
        /// Copies the same five fields back into a new TcpTransmitConfig.
        /// </summary>
        public static explicit operator TcpTransmitConfig(TcpTransmitComViewModel viewModel)
        {
            return new DI.TcpTransmitConfig
            {
                IPAddress = viewModel.IPAddress,
                Port = viewModel.Port,
                LocalIPAddress = viewModel.LocalIPAddress,
                LocalPort = viewModel.LocalPort,
                Timeout = viewModel.Timeout
            };
        }
    }
}
