/*
 * A filtered menu view that binds to itself and registers lbMain as the item host. The menu item
 * and the refresh button both call ReloadMenu to rebuild the entries.
 */
using SCADA_DAQ.Plugin.Core.MenuManage;
using System.Windows;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// UctPadMenuView.xaml 的交互逻辑
    /// </summary>
    public partial class UctPadMenuView : BaseFilterMenu
    {

        public UctPadMenuView()
        {
            InitializeComponent();
            this.DataContext = this;
            MenuItemsHost = lbMain;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ReloadMenu();
        }

        private void re_button_Click(object sender, RoutedEventArgs e)
        {
            ReloadMenu();
        }
    }
}
