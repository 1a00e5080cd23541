namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// 标签页导航的主界面:首页标签放菜单,其余标签为子界面(模板见 Themes/Generic.xaml)
    /// </summary>
    public class MainGridTabNav : BaseMainGrid, IBaseWindowGrid
    {
        public MainGridTabNav(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            DefaultStyleKey = typeof(MainGridTabNav);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MainTabControl = (SCADA.CommonCtrl.WpfControl.MyTabControl)Template.FindName("MyTabControl", this);
        }
    }
}
