/*
 * A side menu that can collapse into a column of icon buttons. The constructor plays the open or
 * close storyboard that matches MenuOpen, binds the view to itself and hands lbMain to the base
 * class as the item host. ReloadMenu rebuilds Sp_IconMenu from MenuSource. Entries that have an
 * Action become icon buttons that open on double-click, and entries without one become separator
 * bars. The text box handler refreshes lbMain's default view so its filter is applied again. The
 * open path makes lbMain visible before animating, and Storyboard_Completed collapses it again.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA_DAQ.Plugin.Core.MenuManage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    /// <summary>
    /// UctMenuView.xaml 的交互逻辑
    /// </summary>
    [UctMenu("系统设置", Icon = "Material.ApplicationCogOutline")]
    public partial class UctMenuView : BaseFilterMenu
    {
        public UctMenuView()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because FindResource throws when the
            // storyboard resources are not loaded yet. It sets the starting open or closed look
            // from the current MenuOpen value.
            OnMenuStateChanged();
            this.DataContext = this;
            MenuItemsHost = lbMain;
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ReloadMenu();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (lbMain.ItemsSource != null)
            {
                // Refresh makes the default view run its filter and sort again, so each keystroke
                // re-filters the items. It is skipped while no items source is set.
                System.Windows.Data.CollectionViewSource.GetDefaultView(lbMain.ItemsSource).Refresh();
            }
        }

        private void MenuItem_ExpandOpenClick(object sender, RoutedEventArgs e)
        {
            // Only items that are Expander instances are expanded. Data objects from a bound
            // source fail the cast and are skipped.
            foreach (var key in lbMain.Items)
            {
                Expander menu = key as Expander;
                if (menu != null)
                {
                    menu.IsExpanded = true;
                }
            }
        }
        private void MenuItem_ExpandCloseClick(object sender, RoutedEventArgs e)
        {
            foreach (var key in lbMain.Items)
            {
                Expander menu = key as Expander;
                if (menu != null)
                {
                    menu.IsExpanded = false;
                }
            }
        }
        private void MenuOpen_Click(object sender, RoutedEventArgs e)
        {
            // Toggling the MenuOpen property leads to OnMenuStateChanged, which plays the matching
            // animation.
            MenuOpen = !MenuOpen;
        }

        protected override void OnMenuStateChanged()
        {
            if (!MenuOpen)
            {
                Storyboard storyboard = (Storyboard)this.FindResource("CloseMenu");
                // Only the first animation in the storyboard is retargeted to this control. Any
                // other children keep the targets set in XAML.
                Storyboard.SetTarget(storyboard.Children.First(), this);
                storyboard?.Begin();
            }
            else
            {
                Storyboard storyboard = (Storyboard)this.FindResource("OpenMenu");
                Storyboard.SetTarget(storyboard.Children.First(), this);
                // The list is made visible before the animation starts, so it shows while the menu
                // widens.
                lbMain.Visibility = Visibility.Visible;
                storyboard?.Begin();
            }
        }
        #region 菜单处理
        /// <summary>
        /// 重新加载菜单内容
        /// </summary>
        public override void ReloadMenu()
        {
            // The base reload runs first, so MenuSource is current before the icon strip is built
            // from it.
            base.ReloadMenu();
            // Clearing first stops a repeated reload from adding the same buttons again.
            Sp_IconMenu.Children.Clear();
            foreach (var menu in MenuSource)
            {
                if (menu.Action != null)
                {
                   
                    // A copy is used because a WPF element can have only one visual parent, and
                    // the original icon may already be shown somewhere else.
                    FrameworkElement iconElemnet = VisualHelper.ControlCopy<FrameworkElement>(menu?.Icon);
                    if (iconElemnet == null)
                    {
                        iconElemnet = new PackIconMaterial
                        {
                            Kind = PackIconMaterialKind.MenuOpen,
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center,
                        };
                        iconElemnet.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.AccentBase");
                    }
                    ///初始化内置图标样式
                    if (iconElemnet is Viewbox viewBox && viewBox.Child is ContentControl contentCont)
                    {
                        contentCont.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.AccentBase");
                    }
                    iconElemnet.Width = 20;
                    iconElemnet.Height = 20;
                    var btn = new UctIconMenu()
                    {
                        DataContext = menu,
                        Icon = iconElemnet,
                        ToolTip = menu.MenuName,
                        Margin = new Thickness(0, 1, 0, 0)
                    };
                    btn.Foreground = System.Windows.Media.Brushes.Red;
                    btn.MouseDoubleClick += (s, e) =>
                    {
                        // The handler reads the button's DataContext, which holds the entry the
                        // button was made for.
                        ShowItem((MenuInfoModel)btn.DataContext);
                    };
                    Sp_IconMenu.Children.Add(btn);
                }
                else 
                {
                    if(Sp_IconMenu.Children.Count>0)
                    {
                        var line = new Grid() { Height = 4, HorizontalAlignment = HorizontalAlignment.Stretch };
                        line.SetResourceReference(Grid.BackgroundProperty, "MahApps.Brushes.Gray9");
                        Sp_IconMenu.Children.Add(line);
                    }
                    
                }
            }
        }
        #endregion
        private void Storyboard_Completed(object sender, System.EventArgs e)
        {
            // Collapsing the list after the animation ends leaves only the icon strip visible.
            lbMain.Visibility = Visibility.Collapsed;
        }

        private void re_button_Click(object sender, RoutedEventArgs e)
        {
            ReloadMenu();
        }
    }
}
