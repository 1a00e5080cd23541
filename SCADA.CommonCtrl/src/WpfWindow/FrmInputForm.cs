using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfWindow
{
    /// <summary>
    /// 输入对话框: Content 放在 "确定"/"取消" 按钮之上; 确定时内容(IDataErrorInfo)没有错误才返回 true
    /// </summary>
    public class FrmInputForm : Window
    {
        private readonly ContentControl host = new ContentControl();
        private readonly DockPanel wrapper = new DockPanel { Margin = new Thickness(8) };

        public FrmInputForm()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (Application.Current?.MainWindow is Window owner && owner != this && owner.IsVisible)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            var ok = new Button { Content = "确定", MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            var cancel = new Button { Content = "取消", MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
            ok.Click += Ok_Click;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel.SetDock(buttons, Dock.Bottom);
            wrapper.Children.Add(buttons);
            wrapper.Children.Add(host);
            Content = wrapper;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // 调用者设置的 Content 放进按钮上方
            if (newContent != wrapper)
            {
                host.Content = newContent;
                Content = wrapper;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            string error = (host.Content as IDataErrorInfo)?.Error;
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(this, error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }
}
