using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 分隔线: 占满宽度的一条细线(样式见 Themes/Generic.xaml)
    /// </summary>
    public class Divider : Control
    {
        static Divider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Divider), new FrameworkPropertyMetadata(typeof(Divider)));
        }
    }
}
