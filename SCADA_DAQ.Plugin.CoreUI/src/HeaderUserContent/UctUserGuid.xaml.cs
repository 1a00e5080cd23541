/*
 * The help panel. It builds the help-document address from the configured web host and the
 * application name, then shows it as a hyperlink and as a QR code image. Clicking the link opens
 * the same address through the shell.
 */
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonCtrl;
using SCADA.CommonLib;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.HeaderUserContent
{
    /// <summary>
    /// UctUserGuid.xaml 的交互逻辑
    /// </summary>
    public partial class UctUserGuid : UserControl
    {
        ComputerViewModel computerInfo;
        Uri url;

        public UctUserGuid()
        {
            InitializeComponent();
            computerInfo = new ComputerViewModel(Application.Current as IApp);
            // The Uri constructor throws UriFormatException if WebHost does not give an absolute
            // address.
            url = new Uri((Application.Current as IApp).SystemConfig.WebHost + "/Content/Updates/" + computerInfo.AppName + "/Doc/Help/");
            HLink.NavigateUri = url;
            Img.Source = url.AbsoluteUri.GetQRImage().ImageToImageSource();
        }
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The shell opens the address with the system's default handler for it.
            Process.Start(new ProcessStartInfo(url.AbsoluteUri));
        }
    }
}
