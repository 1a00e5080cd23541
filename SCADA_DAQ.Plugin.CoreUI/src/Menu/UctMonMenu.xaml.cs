/*
 * The home-page menu form, with the base form's ToolBar collapsed so that only this control's own
 * XAML content is shown.
 */
using SCADA.CommonCtrl.WpfControl;
using System.Windows;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// UctMonMenu.xaml
    /// </summary>
    [UctMenu("首页-菜单", Icon = "Material.Menu")]
    public partial class UctMonMenu : BaseUctFrm
    {


        public UctMonMenu()
        {
            InitializeComponent();
            ToolBar.Visibility = Visibility.Collapsed;
        }
    }
}
