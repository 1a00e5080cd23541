using System.Windows;

namespace SCADA.CommonCtrl.WpfWindow
{
    /// <summary>
    /// 承载任意内容的普通窗口(弹出界面、子窗体), 按内容定大小
    /// </summary>
    public class WrapWindow : Window
    {
        public WrapWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
