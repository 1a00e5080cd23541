using SCADA.CommonCtrl.WpfControl;
using SCADA.Drive;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace SCADA_DAQ.ExTool
{
    /// <summary>
    /// DL/T645 测点选择: 驱动的 FuntionCode 按分组列出, 勾选的测点名称即监听寄存器(SelectedNodes)
    /// </summary>
    public class Uct645Browse : BaseUctFrm
    {
        public Dictionary<string, bool> SelectedNodes { get; private set; }

        public Uct645Browse(IDLT645 device, Dictionary<string, bool> selectedNodes)
        {
            SelectedNodes = selectedNodes ?? new Dictionary<string, bool>();
            this.ToolBar.Visibility = Visibility.Collapsed;
            var groups = new List<MyTreeModel>();
            foreach (var group in device.FuntionCode.GroupBy(t => t.Value.GroupName))
            {
                var groupNode = new MyTreeModel { Name = group.Key };
                foreach (var item in group)
                {
                    var node = new MyTreeModel { Name = item.Key, Item = item.Value, CanChecked = true, IsChecked = SelectedNodes.ContainsKey(item.Key) };
                    node.PropertyChanged += Node_PropertyChanged;
                    groupNode.Children.Add(node);
                }
                groups.Add(groupNode);
            }
            Content = new MyTreeView { ItemsSource = groups };
        }

        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var node = (MyTreeModel)sender;
            if (e.PropertyName != nameof(MyTreeModel.IsChecked))
            {
                return;
            }
            if (node.IsChecked == true)
            {
                SelectedNodes[node.Name] = true;
            }
            else
            {
                SelectedNodes.Remove(node.Name);
            }
        }
    }
}
