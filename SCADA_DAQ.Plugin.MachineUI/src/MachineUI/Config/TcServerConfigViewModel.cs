/*
 * Holds the settings of a local TCP server endpoint for the configuration UI: bind address, port,
 * keep-alive and the inherited timeout. ToString packs these values into a short text that
 * UpdatePropertyByStr parses back, and an explicit operator copies them into a
 * TcpServerTransmitConfig. The port-test command is built only when the object is created on an
 * STA thread.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.Comm;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// TCP服务器配置类
    /// </summary>
    [XmlRoot("TcpServer")]
    public class TcServerConfigViewModel : BaseCommViewModel
    {
        /// <summary>
        /// The defaults listen on all IPv4 interfaces at port 8080, with keep-alive set to 10.
        /// </summary>
        private string _IpAddress = "0.0.0.0";
        //本地端口
        private int _LocalPort = 8080;
        //keepalive
        private int _KeeeAlive = 10;

        public TcServerConfigViewModel()
        {
            //【查找功能只能在STA线程上进行】
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                // The command reads LocalPort when it runs, so it tests the port currently
                // entered. When the object is built on a non-STA thread, OpenPort stays null.
                OpenPort = new DelegateCommand(o =>
                {
                    // The message branches follow the result of SocketEx.PortIsUsed:
                    // false shows the "free" message and true shows the "in use" message.
                    if (!SocketEx.PortIsUsed(LocalPort))
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, $"端口 {LocalPort} 空闲", "提示");
                    }
                    else
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, $"端口 {LocalPort} 已被占用", "警告");
                    }
                },
                                    o => true)
                {
                    ButtonStyle = ControlStyle.Primary,
                    Icon = new PackIconMaterial() { Kind = (PackIconMaterialKind)2408 },
                    DisplayModel = DisplayModel.Image,
                    ToolTip = "端口测试"
                };
            }
        }

        /// <summary>
        /// No validation attribute limits the address format.
        /// </summary>
        [AutoViewProperty("本地IP",Icon ="Ethernet")]
        public string IpAddress
        {
            get => _IpAddress;
            set
            {
                if (value != _IpAddress)
                {
                    _IpAddress = value;
                    OnPropertyChanged("IpAddress");
                }
            }
        }

        ///<summary>
        ///端口测试
        ///</summary>
        [XmlIgnore]
        [JsonIgnore]
        public ICommand OpenPort
        {
            get => _OpenPort;
            set
            {
                if (value != _OpenPort)
                {
                    _OpenPort = value;
                    OnPropertyChanged("OpenPort");
                }
            }
        }
        private ICommand _OpenPort;

        /// <summary>
        /// LocalPort is written as an XML attribute, unlike IpAddress and KeepAlive above and
        /// below.
        /// </summary>
        [AutoViewProperty("本地端口",Icon = "Ethernet")]
        [XmlAttribute]
        [Range(0,65535)]
        public int LocalPort { 
            get=> _LocalPort; 
            set
            { 
                if(value != _LocalPort)
                {
                    _LocalPort = value;
                    OnPropertyChanged("LocalPort");
                }
            }
        }

        [AutoViewProperty("KeepAlive(S)", Icon = "Material.TimerSand")]
        [Range(1,600)]
        public int KeepAlive
        {
            get => _KeeeAlive;
            set
            {
                if (value != _KeeeAlive)
                {
                    _KeeeAlive = value;
                    OnPropertyChanged("KeepAlive");
                }
            }
        }
        public override string ToString()
        {
            return $"IP:{IpAddress},L:{LocalPort},T:{Timeout},K:{KeepAlive}";
        }

        /// <summary>
        /// 通过连接字符窜更新配置信息
        /// </summary>
        /// <param name="str"></param>
        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }
                string ip;
                var port = 0;
                var timeout = 10;
                var keepAlive = 10;
                ip = Regex.Match(str.Split(',')[0], "(?<=IP:)\\S+").Value;
                port = int.Parse(Regex.Match(str, "(?<=L:)\\d+?(?=,)").Value);
                timeout = int.Parse(Regex.Match(str, "(?<=T:)\\d+?(?=,)").Value);
                keepAlive = int.Parse(Regex.Match(str, "(?<=K:)\\d+").Value);


                // All assignments come after every parse, so a missing or non-numeric field makes
                // int.Parse throw first, and the catch leaves all four properties unchanged.
                IpAddress = ip;
                LocalPort = port;
                Timeout = timeout;
                KeepAlive = keepAlive;
            }
            catch (Exception) { }
        }     
        public static explicit operator TcpServerTransmitConfig(TcServerConfigViewModel viewModel)
        {
            TcpServerTransmitConfig plcConfig = new TcpServerTransmitConfig()
            {
                IpAddress = viewModel.IpAddress,
                KeepAlive = viewModel.KeepAlive,
                LocalPort = viewModel.LocalPort,
            };
            // Timeout comes from the BaseCommViewModel base and completes the four values that
            // ToString shows.
            plcConfig.Timeout = viewModel.Timeout;
            return plcConfig;
        }
    }
}
