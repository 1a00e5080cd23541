using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 卡片: 带标题的分组容器(模板见 Themes/Generic.xaml), Close 时释放内容
    /// </summary>
    public class Card : HeaderedContentControl
    {
        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// 关闭卡片, 返回是否已关闭
        /// </summary>
        public bool Close()
        {
            if (!IsClosed)
            {
                CloseThis();
            }
            return true;
        }

        /// <summary>
        /// 释放内容; 子类在此释放自身资源后调用 base
        /// </summary>
        protected virtual void CloseThis()
        {
            IsClosed = true;
            Content = null;
        }
    }
}
