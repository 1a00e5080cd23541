using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 侧栏: 顶部标题条, 其下为内容(样式见 Themes/Generic.xaml)
    /// </summary>
    public class Taskbar : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string), typeof(Taskbar), new PropertyMetadata(null));

        static Taskbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Taskbar), new FrameworkPropertyMetadata(typeof(Taskbar)));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
