/*
 * A board page that shows a web page in WebHome and hides the base toolbar. The URL constructor
 * chains to the parameterless one first, so WebHome exists before it navigates to the address.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using System.Windows;

namespace SCADA_DAQ.Plugin.CoreUI.Customer
{
    /// <summary>
    /// UctFrmStaticHtml.xaml 的交互逻辑
    /// </summary>
    [UctMenu("静态网页看板", Icon = "看板")]
    public partial class UctFrmStaticHtml : BaseUctFrm
    {
        public UctFrmStaticHtml()
        {
            InitializeComponent();
            base.ToolBar.Visibility =Visibility.Collapsed;
        }
        public UctFrmStaticHtml(string url) : this()
        {
            WebHome.Navigate(url);
        }
    }
}
