/*
 * Edits TCP server transmit parameters and converts them to and from TcpServerTransmitConfig.
 * ToString and UpdatePropertyByStr share a labelled comma-separated text form with IP:, L:, T: and
 * K: fields. Create fills the view model from a config, and the explicit operator copies its
 * values back. On an STA thread the view model also offers a command that checks whether the local
 * port is already in use.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.IconPacks;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.Comm;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using Newtonsoft.Json;
using System.Threading;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.DataTransmit
{
    public class TcpServerTransmitComViewModel : BaseTransmitComViewModel
    {
        private ICommand _OpenPort;
        private string _IpAddress = "0.0.0.0";
        private int _LocalPort = 8080;
        private int _KeeeAlive = 10;

        public TcpServerTransmitComViewModel()
        {
            // The command carries a WPF icon and shows message boxes, so it is built only on an
            // STA thread; an instance created on any other thread keeps OpenPort null.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                OpenPort = new DelegateCommand(o =>
                {
                    // Calls SocketEx.PortIsUsed on LocalPort and shows a warning or an info box
                    // over the main window; CanExecute always returns true.
                    if (SocketEx.PortIsUsed(LocalPort))
                    {
                        MessageBox.Show(Application.Current.MainWindow, $"端口 {LocalPort} 已被占用", "警告");
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow, $"端口 {LocalPort} 空闲", "提示");
                    }
                }, o => true)
                {
                    ButtonStyle = ControlStyle.Primary,
                    Icon = new PackIconMaterial() {Kind = PackIconMaterialKind.Play},
                    DisplayModel = DisplayModel.IconOnly,
                    ToolTip = "端口测试"
                };
            }
        }

        [AutoViewProperty("本地IP", Icon = "Ethernet")]
        public string IpAddress
        {
            get { return _IpAddress; }
            set
            {
                if (value != _IpAddress)
                {
                    _IpAddress = value;
                    OnPropertyChanged(nameof(IpAddress));
                }
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public ICommand OpenPort
        {
            get { return _OpenPort; }
            set
            {
                if (value != _OpenPort)
                {
                    _OpenPort = value;
                    OnPropertyChanged(nameof(OpenPort));
                }
            }
        }

        /// <summary>
        /// The Range attribute is metadata only; the setter itself accepts any int.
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
                    OnPropertyChanged(nameof(LocalPort));
                }
            }
        }

        /// <summary>
        /// Starts at 10 seconds; as with LocalPort, the setter does not enforce the 1 to 600 range.
        /// </summary>
        [AutoViewProperty("KeepAlive(S)", Icon = "Material.TimerSand")]
        [Range(1, 600)]
        public int KeeeAlive
        {
            get { return _KeeeAlive; }
            set
            {
                if (value != _KeeeAlive)
                {
                    _KeeeAlive = value;
                    OnPropertyChanged(nameof(KeeeAlive));
                }
            }
        }

        public override string ToString()
        {
            return $"IP:{IpAddress},L:{LocalPort},T:{Timeout},K:{KeeeAlive}";
        }

        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                string ipStr;
                int localPort = 0;
                int timeout;
                int keepAlive = 10;
                // The IP is any non-space run after IP: within the first comma-separated piece.
                ipStr = Regex.Match(str.Split(',')[0], @"(?<=IP:)\S+").Value;
                // Each number is the digits after its label up to the next comma or the end of the
                // string. The lazy quantifier still takes the whole number, because the lookahead
                // allows stopping only there. For the example string, L gives 8080 and K gives 10.
                localPort = int.Parse(Regex.Match(str, @"(?<=L:)\d+?(?=(?:,|$))").Value);
                timeout = int.Parse(Regex.Match(str, @"(?<=T:)\d+?(?=(?:,|$))").Value);
                keepAlive = int.Parse(Regex.Match(str, @"(?<=K:)\d+(?=(?:,|$))").Value);
                // Properties change only after all four values parse, so a missing label or a
                // non-numeric value throws before any assignment. The exception is swallowed and
                // every field keeps its old value.
                IpAddress = ipStr;
                LocalPort = localPort;
                Timeout = timeout;
                KeeeAlive = keepAlive;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// The config's KeepAlive maps to the KeeeAlive property, and the explicit operator below
        /// maps it back.
        /// </summary>
        public static BaseTransmitComViewModel Create(TcpServerTransmitConfig tcp)
        {
            return new TcpServerTransmitComViewModel()
            {
                IpAddress = tcp.IpAddress,
                KeeeAlive = tcp.KeepAlive,
                LocalPort = tcp.LocalPort,
                Timeout = tcp.Timeout
            };
        }

        public static explicit operator TcpServerTransmitConfig(TcpServerTransmitComViewModel viewModel)
        {
            var config = new TcpServerTransmitConfig()
            {
                IpAddress = viewModel.IpAddress,
                KeepAlive = viewModel.KeeeAlive,
                LocalPort = viewModel.LocalPort,
            };
            config.Timeout = viewModel.Timeout;
            return config;
        }
    }
}
