using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 带候选项的文本框: 右键菜单列出 SpareItems, 选中一项即填入文本
    /// </summary>
    public class SmartTextBox : TextBox
    {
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
