using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 带候选项的文本框: 右键菜单列出 SpareItems, 选中一项即填入文本; 左侧可显示图标,
    /// 文本为空时显示 Watermark 提示(样式见 Themes/Generic.xaml)
    /// </summary>
    public class SmartTextBox : TextBox
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon),
            typeof(object), typeof(SmartTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(nameof(Watermark),
            typeof(string), typeof(SmartTextBox), new PropertyMetadata(null));

        static SmartTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SmartTextBox), new FrameworkPropertyMetadata(typeof(SmartTextBox)));
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        private IEnumerable<string> _SpareItems;

        public IEnumerable<string> SpareItems
        {
            get => _SpareItems;
            set
            {
                _SpareItems = value;
                if (value == null || !value.Any())
                {
                    ContextMenu = null;
                    return;
                }
                var menu = new ContextMenu();
                foreach (var text in value.Concat(new[] { "" }))
                {
                    var item = new MenuItem { Header = text == "" ? "(清除)" : text };
                    item.Click += (s, e) => Text = text;
                    menu.Items.Add(item);
                }
                ContextMenu = menu;
            }
        }
    }
}
