using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 标签: 标题 + 内容, 如 "通信: COM1"(样式见 Themes/Generic.xaml)
    /// </summary>
    public class SmartLabel : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string), typeof(SmartLabel), new PropertyMetadata(null));

        static SmartLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SmartLabel), new FrameworkPropertyMetadata(typeof(SmartLabel)));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
