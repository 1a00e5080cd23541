/*
 * A top menu bar that groups menu entries under their ParentMenuName. The constructor binds the
 * NonClient area to NonClientTitleContent on the inherited DataContext. ReloadMenu builds one bold
 * top-level item for each parent name, with each entry as a child that opens through ShowItem. The
 * menu item handler triggers the same rebuild.
 */
using SCADA_DAQ.Plugin.Core.MenuManage;
using SCADA.CommonCtrl.WpfHelper;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// UctTopNavMenu.xaml 的交互逻辑
    /// </summary>
    public partial class UctTopNavMenu : BaseUctMenu
    {
        public UctTopNavMenu()
        {
            InitializeComponent();
            NonClient.SetBinding(
                ContentControl.ContentProperty,
                new System.Windows.Data.Binding("NonClientTitleContent")
                );
        }
        public override void ReloadMenu()
        {
            base.ReloadMenu();
            // The items are cleared so that a reload does not stack duplicate groups.
            MainMenu.Items.Clear();
            // Entries with no parent name are left out. The groups keep the order of first
            // appearance. For example, X(P1), Y(P2), Z(P1) and W("") give P1[X, Z] and P2[Y].
            var lookUp = GetAllMenu().Where(t => !string.IsNullOrEmpty(t.ParentMenuName)).ToLookup(t => t.ParentMenuName);
            foreach (var item in lookUp)
            {
                // The group's icon is a copy of its first child's icon, so the child item can
                // still keep the original.
                var mitem = new MenuItem()
                { Header = item.Key, Padding = new Thickness(4), Icon = item.First().Icon.ControlCopy<FrameworkElement>(), FontWeight = FontWeights.Bold };
                this.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.Text");
                foreach (var cItem in item)
                {
                    // Tag stores the menu entry so that ChildItem_Click can pass it to ShowItem.
                    var citem = new MenuItem() { Header = cItem.MenuName, Padding = new Thickness(4), Tag = cItem, Icon = cItem.Icon, FontWeight = FontWeights.Normal };
                    citem.Click += ChildItem_Click;
                    mitem.Items.Add(citem);
                }
                MainMenu.Items.Add(mitem);
            }
        }

        private void ChildItem_Click(object sender, RoutedEventArgs e)
        {
            ShowItem(((MenuItem)sender).Tag as MenuInfoModel);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ReloadMenu();
        }
    }
}
