using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 等待/加载遮罩: 宿主模板把 Content 与 MsgContent 叠在界面上, Show/Hide 切换其可见性(可在任意线程调用)
    /// </summary>
    public class AnimationConfig : INotifyPropertyChanged
    {
        private object content;
        private string msgContent;
        private Visibility visibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Content
        {
            get { return content; }
            set { content = value; OnPropertyChanged(); }
        }

        public string MsgContent
        {
            get { return msgContent; }
            set { msgContent = value; OnPropertyChanged(); }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            private set { visibility = value; OnPropertyChanged(); }
        }

        public bool IsShow => Visibility == Visibility.Visible;

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
            MsgContent = null;
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
