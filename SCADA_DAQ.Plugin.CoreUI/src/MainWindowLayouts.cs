/*
 * Defines the main-window layouts. Each is a borderless BaseMainWindow that shows a WelComePage
 * through AnimationConfig while it is constructed. On Loaded, it builds a main grid and puts a
 * navigation menu control into the view model's UserMenu, passing the current user's ID from Env.
 * The layouts differ in their grid class and menu control. The pad subclasses override a virtual
 * OnLoaded, call the base first, and then replace the menu. The tab layouts also wrap the menu in
 * a child window that the main view hosts.
 */
using System.Windows;
using System.Windows.Controls;
using SCADA.CommonCtrl.WpfControl;
using SCADA_DAQ.Plugin.CoreUI.Menu;

namespace SCADA_DAQ.Plugin.CoreUI
{
    public class MainWindowMOMNav : BaseMainWindow
    {
        public MainWindowMOMNav()
        {
            // Makes WPF look up this window's template under its own type key, so each layout gets
            // a separate style.
            DefaultStyleKey = typeof(MainWindowMOMNav);
            Loaded += MainWindow_Loaded;
            AnimationConfig.Content = new WelComePage();
            AnimationConfig.Show();
            WindowStyle = WindowStyle.None;
            // Unlike the other layouts, this one builds the grid in the constructor, so MainView
            // and Content already exist when MainWindow_Loaded runs.
            var mainGrid = new MainGridTabNav(MainWindowViewModel);
            MainView = mainGrid;
            Content = mainGrid;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = MainView as MainGridTabNav;
            // The cast expects MainView to still be a MainGridTabNav. If it were replaced,
            // mainWindow would be null and this line would throw.
            mainWindow.MainTabControl.HeaderMargin = new Thickness(152, 0, 0, 0);
            
            MainWindowViewModel.TitleBackground = new TitleBackground() { DataContext = MainWindowViewModel };
            // MenuOpen is read from the grid assigned to Content in the constructor. UserId is
            // null when no user is set.
            MainWindowViewModel.UserMenu = new UctTabNav() { Tag = this, UserId = Env.NewUser?.UserID, MenuOpen = (Content as BaseMainGrid).MenuOpen };
            var userMenu = new UctMonMenu()
            {
                Title = "首页-菜单",
                Content = MainWindowViewModel.UserMenu
            };
            // The menu's toolbar is hidden before the menu is added as a child window of the main
            // view.
            userMenu.ToolBar.Visibility = Visibility.Collapsed;
            this.MainView.AddChildWindow(userMenu,false);
        }

        #region Overrides of MainWindow

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #endregion

    }
    public class MainWindowPAD1Nav : MainWindowPADNav 
    {
        /// <summary>
        /// The base runs first, so MainView, Content and the title background exist. Then its
        /// UctPadMenuView is replaced with UctPad1MenuView.
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            MainWindowViewModel.UserMenu = new UctPad1MenuView() { Tag = this, UserId = Env.NewUser?.UserID };
        }
    }
    public class MainWindowPADNav : BaseMainWindow
    {

        public MainWindowPADNav()
        {
            DefaultStyleKey = typeof(MainWindowPADNav);
            Loaded += MainWindow_Loaded;
            AnimationConfig.Content = new WelComePage();
            AnimationConfig.Show();
            WindowStyle = WindowStyle.None;
        }

        /// <summary>
        /// Virtual hook called from the Loaded handler. The grid must be assigned before the menu,
        /// because subclasses rely on MainView existing.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            MainView = new MainGrid(MainWindowViewModel);
            Content = MainView;
            MainWindowViewModel.TitleBackground = new TitleBackground() { DataContext = MainWindowViewModel };
            MainWindowViewModel.UserMenu = new UctPadMenuView() { Tag = this, UserId = Env.NewUser?.UserID };
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded(sender,e);
        }
    }
    public class MainWindowTabNav : BaseMainWindow
    {

        public MainWindowTabNav()
        {
            DefaultStyleKey = typeof(MainWindowTabNav);
            Loaded += MainWindow_Loaded;
            AnimationConfig.Content = new WelComePage();
            AnimationConfig.Show();
            WindowStyle = WindowStyle.None;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainView = new MainGridTabNav(MainWindowViewModel);
            Content = MainView;
            MainWindowViewModel.TitleBackground = new TitleBackground() { DataContext = MainWindowViewModel };
            // This has to follow the Content assignment. Before that, `Content as BaseMainGrid`
            // would be null and reading MenuOpen would throw.
            MainWindowViewModel.UserMenu = new UctTabNav() { Tag = this, UserId = Env.NewUser?.UserID,MenuOpen=(Content as BaseMainGrid).MenuOpen };
            var userMenu = new BaseUctFrm
            {
                Title = "首页-菜单",
                Content = MainWindowViewModel.UserMenu
            };
            userMenu.ToolBar.Visibility = Visibility.Collapsed;
            // Hosts the wrapped menu inside the new main grid.
            this.MainView.AddChildWindow(userMenu,false);
        }
    }
    public class MainWindowTopNav : BaseMainWindow
    {

        public MainWindowTopNav()
        {
            DefaultStyleKey = typeof(MainWindowTopNav);
            Loaded += MainWindow_Loaded;
            AnimationConfig.Content = new WelComePage();
            AnimationConfig.Show();
            WindowStyle = WindowStyle.None;
        }

        /// <summary>
        /// Builds the top-navigation grid and menu. The MenuOpen lookup relies on Content having
        /// just been set to that grid.
        /// </summary>
        protected virtual void OnLoaded()
        {
            MainView = new MainGridTopNav(MainWindowViewModel);
            Content = MainView;
            MainWindowViewModel.TitleBackground = new TitleBackground() { DataContext = MainWindowViewModel };
            MainWindowViewModel.UserMenu = new UctTopNavMenu() { Tag = this, UserId = Env.NewUser?.UserID,MenuOpen = (Content as BaseMainGrid).MenuOpen };
            MainWindowViewModel.ShowNoClientButtons = false;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded();
        }
    }
    public class MainWindowTopPADNav : MainWindowTopNav
    {

        /// <summary>
        /// Calls the base first, so the grid exists and ShowNoClientButtons has been set to false.
        /// Then it swaps in the pad menu and sets the flag back to true. Reversing this order would
        /// leave the flag false.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            MainWindowViewModel.UserMenu = new UctTopPadMenu() { Tag = this, UserId = Env.NewUser?.UserID, MenuOpen = (Content as BaseMainGrid).MenuOpen };
            MainWindowViewModel.ShowNoClientButtons = true;

        }
    }
}
