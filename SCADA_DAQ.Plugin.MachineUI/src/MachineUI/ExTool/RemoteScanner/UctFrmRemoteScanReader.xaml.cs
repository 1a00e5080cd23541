/*
 * PDA remote-scanning screen. It shows a config QR code carrying the server IP, port 7888 and an
 * optional bound scanner ID, a second QR code pointing at the app download page, and a grid
 * logging barcodes pushed by the remote scanning service. The two saved settings feed the config
 * QR code, which is regenerated whenever either one changes. A Discover toolbar button probes each
 * physical network card's 256-address range on port 7888 and lists the devices that answer in a
 * child grid. Only the parameterised constructor wires up the settings, the QR codes and the
 * service event; the parameterless constructor just builds the toolbar. CloseThis removes the
 * handlers that the parameterised constructor added.
 */
using SCADA.BarcodeReader;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core.NodeManage;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Device;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.RemoteScanner
{
    [UctMenu("PDA扫码", Icon = "Material.WifiArrowUpDown")]
    public partial class UctFrmRemoteScanReader : BaseUctFrm
    {
        /// <summary>
        /// Discovery request sent to each probed host; the trailing CRLF is part of the message.
        /// </summary>
        private const string appDiscoverMessage = "Who is JALVEVIK App\r\n";

        /// <summary>
        /// Reply text that IpScan is told to expect from a matching app.
        /// </summary>
        private const string appDiscoverRspMessage = "I'm JALVEVIK App";

        LocalNodeService localNodeService;

        RemoteScanerServer service { get; set; }

        /// <summary>
        /// Persisted under App.AppServerAddress with an empty default; its value becomes the IP in
        /// the config QR code.
        /// </summary>
        readonly AutoSaveParameterItem<string> serverSet = AutoSaveParameterItem.Create("App.AppServerAddress", "");

        /// <summary>
        /// Persisted scanner ID; an empty value is encoded as a null ScanId.
        /// </summary>
        readonly AutoSaveParameterItem<string> bindingScanreader = AutoSaveParameterItem.Create("App.BindingScanreader", "");

        /// <summary>
        /// Defaults to 8, the same as RemoteScanReaderParameter, and is overwritten by the
        /// parameterised constructor.
        /// </summary>
        private int urlIndex { get; set; } = 8;

        ObservableCollection<BarcodeModel> models { get; set; } = new ObservableCollection<BarcodeModel>();

        public UctFrmRemoteScanReader()
        {
            InitializeComponent();
            // Requires the running Application to implement IApp.
            localNodeService = (Application.Current as IApp).ServiceHost.GetService<LocalNodeService>();
            ToolBar.Items.Clear();

            var radarBtn = new ToolBarButton()
            {
                ButtonKind = ButtonKind.AutoCheck,
                Title = "发现",
                Icon = NormalIcon.CreateIcon("Material.Radar", null),
            };
            radarBtn.Click += RadarBtn_Click;
            ToolBar.Items.Add(radarBtn);
        }

        public UctFrmRemoteScanReader(RemoteScanReaderParameter actionParameter) : this()
        {
            Log.Info($"收到动作参数:{actionParameter.JsonSerialize()}\r\n");
            urlIndex = actionParameter.UrlIndex;


            serverSet.Icon = "Wifi";
            serverSet.DisplayName = "App访问IP";
            serverSet.StringType = StringType.IsIP;
            bindingScanreader.Icon = "BarcodeScan";
            bindingScanreader.DisplayName = "绑定扫码枪";
            bindingScanreader.StringType = StringType.IsLimited;
            // Offers every barcode-reader machine's DeviceID as both key and value. If GetInstance
            // returns null the list is null, and duplicate DeviceIDs make ToDictionary throw.
            bindingScanreader.ItemsSource = MachineServer.GetInstance()?.GetAllMachine().OfType<BaseBarcodeReaderMachine>().ToDictionary(t => t.DeviceID, t => t.DeviceID);
            GP_ParameterSetup.Content = new AutoView(new List<AutoSaveParameterItem>() { serverSet, bindingScanreader }, 2, System.Windows.Controls.Orientation.Vertical);

            // A change to either setting rebuilds the config QR code.
            serverSet.PropertyChanged += AppVistorIp_PropertyChanged;
            bindingScanreader.PropertyChanged += AppVistorIp_PropertyChanged;

            // Draws the config QR code once from the saved values, before any edit.
            UpdateQRCode();

            Imag_Phone.Source = VisualHelper.ImageToImageSource("Content//Img//服务器地址设置.jpg");

            IApp mainApp = Application.Current as IApp;
            // The download QR code points at the WebHost page for urlIndex; with the default that
            // is .../ActivityCode/Details/8.
            Img_DownLoad.Source = VisualHelper.ImageToImageSource(QRHelper.GetQRImage($"{mainApp.SystemConfig.WebHost}/ActivityCode/Details/{urlIndex}", 4));

            // Looked up by name; if no such service is registered, no barcodes are logged.
            service = mainApp.ServiceHost.GetService<RemoteScanerServer>("远程扫码服务");
            if (service != null)
            {
                service.BarCodeReceived += Service_BarCodeReceived;
            }

            DG_Log.ItemsSource = models;
        }

        private void Service_BarCodeReceived(object sender, BarcodeReceivedEventArgs e)
        {
            // Invoke moves the add onto the UI thread, which owns the collection bound to DG_Log.
            Dispatcher.Invoke(() =>
            {
                models.Add(new BarcodeModel()
                {
                    Barcode = e.Barcode,
                    DeviceId = e.DeviceId,
                    DateTime = e.TimeStamp,
                    User = e.User
                });
            });
        }

        protected override void CloseThis()
        {
            base.CloseThis();

            if (service != null)
            {
                // Unsubscribing stops the longer-lived service from keeping this closed form
                // referenced and updating it.
                service.BarCodeReceived -= Service_BarCodeReceived;
            }

            serverSet.PropertyChanged -= AppVistorIp_PropertyChanged;
            bindingScanreader.PropertyChanged -= AppVistorIp_PropertyChanged;
        }

        private void AppVistorIp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateQRCode();
        }

        private void UpdateQRCode()
        {
            // A null or empty scanner selection becomes a null ScanId rather than an empty string;
            // the JSON payload follows the "JalvevikConfig:" prefix.
            string url = $"JalvevikConfig:{new { IP = serverSet.Value, Port = 7888, ScanId = string.IsNullOrEmpty(bindingScanreader.Value) ? null : bindingScanreader.Value }.JsonSerialize()}";

            Img_Barcode.Source = VisualHelper.ImageToImageSource(QRHelper.GetQRImage(url, 2));
        }

        async void RadarBtn_Click(object sender, RoutedEventArgs e)
        {
            IList<string> netCardIPs = SystemHelper.GetPhysicsNetworkCardIP();
            string ipStrs = "";

            foreach (var ip in netCardIPs)
            {
                // Shifting right then left by 8 clears the low byte of the integer form; adding
                // 255 gives the top of the range, so each card yields one 256-address range.
                var ipInt = LocalNodeService.IPToInt(ip);
                ipStrs += $"{LocalNodeService.IntToIP(ipInt >> 8 << 8)}-{LocalNodeService.IntToIP((ipInt >> 8 << 8) + 255)}";

                // Puts ";\r\n" between ranges but not after the last one.
                if (netCardIPs.IndexOf(ip) < netCardIPs.Count - 1)
                {
                    ipStrs += ";\r\n";
                }
            }

            AnimationConfig.Show();
            AnimationConfig.MsgContent = "正在查找……";

            // Select is lazy, so devices is enumerated again by Count() and by the grid, building
            // new PDAModel objects each time.
            var devices = (await localNodeService.IpScan(ipStrs, 7888, isZipCompress: false, appDiscoverMessage, appDiscoverRspMessage))
                .Select(t => new PDAModel()
                {
                    AppName = t.AppName,
                    AppVersion = t.UidVersion,
                    ComputerTag = t.ComputerName,
                    OSVersion = t.OSVersion,
                    StartTime = t.StartTime,
                    Host = t.IpAddress,
                    IsNewItem = false,
                    IsModified = false
                });

            AnimationConfig.Hide();
            ShowChildWindow(new SmartGrid()
            {
                AutoGenerateColumns = true,
                ItemsSource = devices,
                IsReadOnly = true,
                MinHeight = 400,
                MaxHeight = 600
            }, $"共计发现【{devices.Count()}】个PDA");
        }
    }
}
