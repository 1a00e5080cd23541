/*
 * A board page that fills the frame with one image and hides the base toolbar. The string
 * constructor chains to the parameterless one, so the XAML controls exist before the image path is
 * turned into an image source and assigned to Img.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using System.Windows;

namespace SCADA_DAQ.Plugin.CoreUI.Customer
{
    /// <summary>
    /// UctFrmCustomerBoard.xaml 的交互逻辑
    /// </summary>
    [UctMenu("用户看板", Icon = "看板")]
    public partial class UctFrmCustomerBoard : BaseUctFrm
    {
        public UctFrmCustomerBoard()
        {
            InitializeComponent();
            base.ToolBar.Visibility =Visibility.Collapsed;
        }
        public UctFrmCustomerBoard(string imagePath):this()
        {

            Img.Source = imagePath.ImageToImageSource();
        }
    }
}
