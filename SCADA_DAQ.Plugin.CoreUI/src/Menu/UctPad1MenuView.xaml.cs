/*
 * A filtered menu view that binds to itself and gives lbMain to the base class as its item host.
 * The refresh button rebuilds the menu.
 */
using SCADA_DAQ.Plugin.Core.MenuManage;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// UctPad1MenuView.xaml 的交互逻辑
    /// </summary>
    public partial class UctPad1MenuView : BaseFilterMenu
    {
        public UctPad1MenuView()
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
