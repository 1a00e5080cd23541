using System.Windows;

namespace SCADA.CommonCtrl.WpfWindow
{
    /// <summary>
    /// 承载任意内容的普通窗口(弹出界面、子窗体)
    /// </summary>
    public class WrapWindow : Window
    {
        public WrapWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != this && owner.IsLoaded)
            {
                Owner = owner;
            }
        }
    }
}
