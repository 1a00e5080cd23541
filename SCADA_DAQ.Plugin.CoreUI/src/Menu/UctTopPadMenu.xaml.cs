/*
 * A filtered menu view for the top pad layout. It binds to itself, registers lbMain as the item
 * host and loads the title image from a relative content path.
 */
using System.Windows.Controls;
using SCADA.CommonCtrl.WpfHelper;
using SCADA_DAQ.Plugin.Core;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// UctTopPadMenu.xaml 的交互逻辑
    /// </summary>
    public partial class UctTopPadMenu : BaseFilterMenu
    {
        public UctTopPadMenu()
        {
            InitializeComponent();
            this.DataContext = this;
            MenuItemsHost = lbMain;
            Img_Title.Source = VisualHelper.ImageToImageSource(@"Content\Img\SCADA2.png");
        }
    }
}
