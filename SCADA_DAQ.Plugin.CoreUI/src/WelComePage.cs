using SCADA.CommonLib;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// 欢迎页:主窗体建立期间显示在加载动画中(产品标题与版权信息)
    /// </summary>
    public class WelComePage : UserControl
    {
        public WelComePage()
        {
            var app = Application.Current as IApp;
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = app?.SystemConfig?.ProductTitle, FontSize = 28, HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = "正在加载,请稍候...", Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = app?.SystemConfig?.AuthorInfo, HorizontalAlignment = HorizontalAlignment.Center });
            Content = panel;
        }
    }
}
