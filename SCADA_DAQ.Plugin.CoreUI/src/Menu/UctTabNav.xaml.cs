/*
 * A tab-style navigation menu that binds to itself and gives lbMain to the base class as the host
 * for its items. The refresh button reloads the menu.
 */
using SCADA_DAQ.Plugin.Core.MenuManage;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// UctTabNav.xaml 的交互逻辑
    /// </summary>
    public partial class UctTabNav : BaseFilterMenu
    {
        public UctTabNav()
        {
            InitializeComponent();
            this.DataContext = this;
            MenuItemsHost = lbMain;
        }
      
        private void re_button_Click(object sender, RoutedEventArgs e)
        {
            ReloadMenu();
        }
    }
}
