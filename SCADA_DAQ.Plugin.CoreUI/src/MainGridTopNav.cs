namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// 顶部菜单导航的主界面(模板见 Themes/Generic.xaml)
    /// </summary>
    public class MainGridTopNav : BaseMainGrid, IBaseWindowGrid
    {
        public MainGridTopNav(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            DefaultStyleKey = typeof(MainGridTopNav);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MainTabControl = (SCADA.CommonCtrl.WpfControl.MyTabControl)Template.FindName("MyTabControl", this);
        }
    }
}
