using MahApps.Metro.IconPacks;
using OPC.Data;
using SCADA.CommonCtrl.WpfControl;
using SCADA.OpcDa;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA_DAQ.ExTool
{
    /// <summary>
    /// OPC DA 点浏览: 连接服务器后列出其全部点, 勾选的点进入 SelectedNodes / SelectedTags(与 UctUaBrowse 相同的约定)
    /// </summary>
    public class UctDaBrowse : BaseUctFrm, IOpcBrowse
    {
        private readonly OPCServer daServer;
        private readonly MyTreeView tagTree = new MyTreeView();

        public Dictionary<string, bool> SelectedNodes { get; private set; }

        public Dictionary<string, TagViewModel> SelectedTags { get; private set; } = new Dictionary<string, TagViewModel>();

        public UctDaBrowse(OpcDaConfig config, Dictionary<string, bool> selectedNodes)
        {
            this.ToolBar.Visibility = Visibility.Collapsed;
            Content = tagTree;
            SelectedNodes = selectedNodes ?? new Dictionary<string, bool>();
            daServer = new OPCServer(config);
            AnimationConfig.Show();
            Task.Factory.StartNew(() =>
            {
                // A server that cannot be reached leaves the list empty after a warning.
                if (!daServer.Connect())
                {
                    AnimationConfig.Hide();
                    Dispatcher.Invoke(() => { MessageBox.Show(Application.Current.MainWindow, "opcda 服务器连接失败", "警告", MessageBoxButton.OK); });
                    return;
                }
                var itemIds = daServer.BrowseItemIds();
                Dispatcher.Invoke(() =>
                {
                    var nodes = new List<MyTreeModel>();
                    foreach (var itemId in itemIds)
                    {
                        // The saved selection is restored before the handler is attached.
                        var node = new MyTreeModel { Id = itemId, Name = itemId, CanChecked = true, IsChecked = SelectedNodes.ContainsKey(itemId), Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ClipboardText } };
                        if (node.IsChecked == true)
                        {
                            SelectedTags[itemId] = new TagViewModel { TagAddress = itemId, TagName = itemId };
                        }
                        node.PropertyChanged += Node_PropertyChanged;
                        nodes.Add(node);
                    }
                    tagTree.ItemsSource = nodes;
                    AnimationConfig.Hide();
                });
            });
            this.Closed += (s, e) => daServer.DisConnect();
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
                SelectedNodes[node.Id] = true;
                SelectedTags[node.Id] = new TagViewModel { TagAddress = node.Id, TagName = node.Name };
            }
            else
            {
                SelectedNodes.Remove(node.Id);
                SelectedTags.Remove(node.Id);
            }
        }
    }
}
