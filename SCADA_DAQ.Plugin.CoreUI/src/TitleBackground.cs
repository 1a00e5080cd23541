using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// 标题背景:标题图片(默认 SystemConfig.BackgroundImage)与产品标题、版权信息
    /// </summary>
    public class TitleBackground : UserControl
    {
        public TitleBackground() : this((Application.Current as IApp)?.SystemConfig?.BackgroundImage)
        {
        }

        public TitleBackground(string image)
        {
            var grid = new Grid();
            // 图片不存在时只显示文字
            grid.Children.Add(new Image { Source = image.ImageToImageSource(), Stretch = Stretch.UniformToFill });
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            var title = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1) });
            var copyRight = new TextBlock { FontSize = 11 };
            // DataContext 为主窗体视图模型
            copyRight.SetBinding(TextBlock.TextProperty, new Binding("CopyRightInfo"));
            panel.Children.Add(title);
            panel.Children.Add(copyRight);
            grid.Children.Add(panel);
            Content = grid;
        }
    }
}
