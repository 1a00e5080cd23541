/*
 * Builds the main window: the constructor shows a welcome page and drops the border, and the
 * Loaded handler fills the window with the main grid and gives the shared view model its title
 * background and user menu.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA_DAQ.Plugin.Core;
using System.Windows;


namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    ///  监控系统的主窗体，程序启动后加载的第一个窗体，一切功能的操作界面
    /// </summary>
    public class MainWindow : BaseMainWindow
    {
        public MainWindow()
        {
            DefaultStyleKey = typeof(MainWindow);
            Loaded += MainWindow_Loaded;
            AnimationConfig.Content = new WelComePage();
            AnimationConfig.Show();

            WindowStyle = WindowStyle.None;//窗口没有边框 
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainView = new MainGrid(MainWindowViewModel);
            Content = MainView;
            MainWindowViewModel.TitleBackground = new TitleBackground() { DataContext = MainWindowViewModel };
            // MenuOpen is read from the grid set as Content above, so this line must run after
            // that assignment.
            MainWindowViewModel.UserMenu = new Menu.UctMenuView() { Width = 236, Tag = this, UserId = Env.NewUser?.UserID, MenuOpen = (Content as MainGrid).MenuOpen };
        }
    }
}
