/*
 * Lets a user browse an OPC UA server's address space as a tree, inspect node attributes in a
 * grid, and tick the nodes to pick. The constructor connects on a worker thread, then on the UI
 * thread loads the root nodes together with their direct children. Clicking a tree item lists that
 * item's children, fetching them first if it has none yet. It reads five attributes for them in
 * pages of 128 and links each grid row back to its tree node. Check-box changes on tree nodes keep
 * SelectedNodes and SelectedTags in step, and closing the control disconnects the client.
 */
using MahApps.Metro.IconPacks;
using Opc.Ua;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.OpcUa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA_DAQ.ExTool
{
    /// <summary>
    /// UctUaBrowse.xaml 的交互逻辑
    /// </summary>
    public partial class UctUaBrowse : BaseUctFrm,IOpcBrowse
    {
        /// <summary>
        /// Created in the constructor's background task and null until then. Every server call
        /// below goes through its Session.
        /// </summary>
        private OpcUaClient uaClient { get; set; }
        /// <summary>
        /// Holds the node id strings of the ticked nodes. It is assigned inside the constructor's
        /// background task from the caller's dictionary, or a new one when that is null, so it is
        /// null until that task runs.
        /// </summary>
        public Dictionary<string,bool> SelectedNodes { get; private set; }

        /// <summary>
        /// Ticked nodes keyed by node id string, holding address and name. An entry is added when a
        /// ticked node appears through GetChildNode or gets ticked, and removed when it is
        /// unticked.
        /// </summary>
        public Dictionary<string,TagViewModel> SelectedTags { get;private set; } = new Dictionary<string,TagViewModel>();

        private System.Collections.ObjectModel.ObservableCollection<MyTreeModel> TagTreeNodes = new System.Collections.ObjectModel.ObservableCollection<MyTreeModel>();
        public UctUaBrowse(OpcUaConfig config,Dictionary<string,bool> selectedNodes)
        {
            InitializeComponent();
            this.ToolBar.Visibility = Visibility.Collapsed;
            AnimationConfig.Show();
            Task.Factory.StartNew(() =>
            {
                //创建客户端
                this.uaClient = OpcUaDevice.CreateRunClient(config);
                SelectedNodes = selectedNodes ?? new Dictionary<string,bool>();
                // Without a session the tree stays empty: the busy indicator is hidden, a warning
                // is shown on the UI thread, and no tree is built.
                if (uaClient?.Session == null)
                {
                    AnimationConfig.Hide();
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "opcua 服务器连接失败", "警告", MessageBoxButton.OK);
                    });
                    return;
                }
                var rootNodes = OpcUaDevice.GetServerRootNode(uaClient.Session);
                // Dispatcher.Invoke takes this async lambda as a plain delegate, so it returns at
                // the first await, and the rest of the tree building continues on the UI thread.
                Dispatcher.Invoke(async () =>
                {
                    foreach (var node in rootNodes)
                    {
                        MyTreeModel model = new MyTreeModel() { Tag = node.NodeId, Id = node.NodeId.ToString(), Name = node.BrowseName.Name, ToolTip = node.NodeId.ToString(), IsChecked = SelectedNodes.ContainsKey(node.NodeId.ToString()) };
                        model.PropertyChanged += TreeModel_PropertyChanged;
                        // Each root's children are fetched one at a time, in order. A null result
                        // from GetChildNode counts as no children, which gives the root the leaf
                        // icon.
                        var childrenList = await GetChildNode(node.NodeId) ?? new List<MyTreeModel>();
                        model.CanChecked = true;
                        model.Icon = childrenList.Count > 0 ? new PackIconMaterial() { Kind = PackIconMaterialKind.Sitemap } : new PackIconMaterial() { Kind = PackIconMaterialKind.ClipboardText };
                        foreach (var item in childrenList)
                        {
                            model.AddChild(item);
                        }
                        TagTreeNodes.Add(model);
                    }
                    AnimationConfig.Hide();
                    // The items source and the click handler are attached only after every root
                    // has been loaded.
                    Tree_TagView.ItemsSource = TagTreeNodes;
                    Tree_TagView.ItemClicked += Tree_TagView_ItemClicked;
                });
            });
            this.Closed += UctUaBrowse_Closed;
        }
        /// <summary>
        /// 读取指定节点的五个属性
        /// </summary>
        /// <param name="nodeIds"></param>
        /// <returns></returns>
        public List<TagViewModel> ReadOneNodeFiveAttributes(List<NodeId> nodeIds)
        {
            try
            {
                // Results come back flat, with five entries per node, used here as data type,
                // value, access level, name and description. Node i uses entries i*5 to i*5+4; for
                // example, the third node (i = 2) reads entries 10 to 14.
                var values = OpcUaDevice.ReadOneNodeFiveAttributes(uaClient.Session, nodeIds);
                List<TagViewModel> tagViews = new List<TagViewModel>();
                for (int i = 0; i < nodeIds.Count; i++)
                {
                    // A node whose entries fail to convert gets a row holding only its address, so
                    // the returned list keeps one item per node id.
                    try
                    {
                        var accessLevel = values[i * 5 + 2].Value as Byte?;
                        tagViews.Add(new TagViewModel()
                        {
                            TagAddress = string.Format("{0}", nodeIds[i]),
                            CurrentValue = values[i * 5 + 1]?.Value,
                            TagName = string.Format("{0}", values[i * 5 + 3]?.Value),
                            Desc = string.Format("{0}", values[i * 5 + 4]?.Value),
                            ValueType = values[i * 5].Value != null ? TypeInfo.GetSystemType(values[i * 5].Value as NodeId, new Opc.Ua.EncodeableFactory()).Name : "",
                            ReadWrite = GetDiscriptionFromAccessLevel(values[i*5 +2])
                        });
                    }
                    catch (Exception)
                    {
                        tagViews.Add(new TagViewModel() { TagAddress = string.Format("{0}", nodeIds[i]) });
                    }
                }
                return tagViews;
            }
            catch (Exception ex)
            {
                // Any failure of the read itself is logged and yields null instead of a list, and
                // the click handler skips such a page.
                Log.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Parses each string with the NodeId string constructor, then reads through the overload
        /// above.
        /// </summary>
        public List<TagViewModel> ReadOneNodeFiveAttributes(List<string> nodeIds)
        {
            return ReadOneNodeFiveAttributes(nodeIds.Select(t => new NodeId(t)).ToList());
        }


        private void UctUaBrowse_Closed(object sender, System.ComponentModel.HandledEventArgs e)
        {
            // Ends the connection when the control closes; nothing happens when no client was
            // created.
            this.uaClient?.Disconnect();
        }

        /// <summary>
        /// 树形结构选择节点选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Tree_TagView_ItemClicked(object sender, MyTreeViewItemClickEventArgs e)
        {
            try
            {
                List<NodeId> selectedNodes = new List<NodeId>();
                List<MyTreeModel> selectedModels = new List<MyTreeModel>();

                // An item that already has children reuses them without a server call. Otherwise
                // its children are fetched, attached to it, and used as the rows to show.
                if (e.ClickedItem.Children.Count > 0)
                {
                    selectedNodes = e.ClickedItem.Children.Select(t => (NodeId)(ExpandedNodeId)t.Tag).ToList();
                    selectedModels = e.ClickedItem.Children.ToList();
                }
                else
                {
                    //获取子节点并添加
                    AnimationConfig.Show();
                    AnimationConfig.MsgContent = "获取子节点数量";
                    var childrenList = await GetChildNode((ExpandedNodeId)e.ClickedItem.Tag);
                    // Null means the browse failed, as distinct from an empty list. The item's
                    // icon and children stay unchanged, so clicking it again fetches again.
                    if (childrenList == null)
                    {
                        AnimationConfig.Hide();
                        MessageBox.Show(Application.Current.MainWindow, "获取子节点失败,请重新获取", "警告", MessageBoxButton.OK);
                        return;
                    }
                    e.ClickedItem.Icon = childrenList.Count > 0 ? new PackIconMaterial() { Kind = PackIconMaterialKind.Sitemap } : new PackIconMaterial() { Kind = PackIconMaterialKind.ClipboardText };
                    AnimationConfig.MsgContent = string.Format("子节点获取完成,共有{0}个子节点", childrenList.Count);
                    foreach (var item in childrenList)
                    {
                        e.ClickedItem.Children.Add(item);
                        selectedNodes.Add((NodeId)(ExpandedNodeId)item.Tag);
                        selectedModels.Add(item);
                    }
                }
                AnimationConfig.Show();
                //读取子节点的五个属性
                TagDataGrid.ItemsSource = await Task.Run<List<TagViewModel>>(() =>
                {
                    List<TagViewModel> result = new List<TagViewModel>();
                    // Attributes are read 128 nodes per call. With 300 nodes, totalPage = ceil(300
                    // / 128) = 3 and the pages cover 0–127, 128–255 and 256–299. A clicked item
                    // with no children gives zero pages and an empty grid.
                    int pageCount = 128;
                    double totalPage = Math.Ceiling((selectedNodes.Count * 1.0) / pageCount);
                    int currentPageIndex = 0;
                    for (int i = 0; i < selectedNodes.Count; i += pageCount)
                    {
                        Dispatcher.Invoke(()=>
                        {
                            // Invoke waits for the UI thread, so the page counter is raised before
                            // that page's read starts.
                            AnimationConfig.MsgContent = $"正在加载第{++currentPageIndex}页,共计{totalPage}页";
                        });
                        var currentNodes = selectedNodes.Skip(i).Take(pageCount).ToList();
                        var currentView = ReadOneNodeFiveAttributes(currentNodes);
                        if (currentView != null)
                        {
                            try
                            {
                                // Replaces each row's address and name with the tree node's own
                                // values and links the row to its node, which the select-all
                                // buttons rely on. If the row list is shorter than the page, this
                                // throws, and the rest of the page keeps the values as read.
                                for (int j = i; j < Math.Min(selectedNodes.Count, i+pageCount); j++)
                                {
                                    currentView[j - i].TagAddress = selectedModels[j].Id;
                                    currentView[j - i].TagName = selectedModels[j].Name;
                                    currentView[j - i].NodeModel = selectedModels[j];
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // A page whose read returned null adds no rows, so the grid can hold fewer
                        // rows than selected nodes.
                        if (currentView != null) result.AddRange(currentView);
                    }
                    return result;
                });
                 
                AnimationConfig.Hide();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        private async Task<List<MyTreeModel>> GetChildNode(ExpandedNodeId expandenodeId)
        {
            // Runs the browse on a worker thread. Returns null when OpcUaDevice.GetChildNode gives
            // null, and otherwise one tree model per child, ticked when its id is in
            // SelectedNodes.
            return await Task.Run<List<MyTreeModel>>(() =>
            {
                List<MyTreeModel> resList = null;
                // The expanded id is resolved against the session's namespace table before
                // browsing.
                var nodeId = ExpandedNodeId.ToNodeId(expandenodeId, uaClient.Session.NamespaceUris);
                var childNodes = OpcUaDevice.GetChildNode(uaClient.Session, nodeId);
                if (childNodes != null)
                {
                    resList = new List<MyTreeModel>();
                    foreach (var item in childNodes)
                    {
                        var model = new MyTreeModel() { Tag = item.NodeId, Id = item.NodeId.ToString(), Name = item.BrowseName.Name, CanChecked = true, IsChecked = SelectedNodes.ContainsKey(item.NodeId.ToString()) };
                        model.PropertyChanged += TreeModel_PropertyChanged;
                        resList.Add(model);
                        // Ticked children are recorded in SelectedTags as they appear. An existing
                        // entry keeps its name and has its address reset; a missing one is created
                        // from the child's id and browse name.
                        if (model.IsChecked == true)
                        {
                            TagViewModel viewModel;
                            if (SelectedTags.TryGetValue(model.Id, out viewModel))
                            {
                                viewModel.TagAddress = model.Id;
                            }
                            else
                            {
                                SelectedTags[model.Id] = new TagViewModel() { TagAddress = model.Id, TagName = model.Name };
                            }
                        }
                        //记录当前选择的节点
                    }
                }
                return resList;
            });
        }

        /// <summary>
        /// TreeViewItem属性改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TreeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MyTreeModel model = sender as MyTreeModel;
            // Expansion changes are ignored; only IsChecked updates the selection.
            if (e.PropertyName == "IsExpanded")
            {

            }
            else if (e.PropertyName == "IsChecked")
            {
                // Adds to both dictionaries only when the id is not yet in SelectedNodes. An id
                // passed in by the caller therefore gets its SelectedTags entry from GetChildNode
                // instead.
                if (model.IsChecked == true)
                {
                    if (!SelectedNodes.ContainsKey(model.Id))
                    {
                        SelectedNodes[model.Id] = true;
                        SelectedTags[model.Id] = new TagViewModel() { TagAddress = model.Id, TagName = model.Name };
                    }
                }
                else
                {
                    // Any state other than true, null included, removes the id from both
                    // dictionaries.
                    if (SelectedNodes.ContainsKey(model.Id))
                    {
                        SelectedNodes.Remove(model.Id);
                    }
                    if (SelectedTags.ContainsKey(model.Id))
                    {
                        SelectedTags.Remove(model.Id);
                    }
                }
            }
        }


        /// <summary>
        /// 全选节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the grid source is the List set by the click handler, and expects
            // every row's NodeModel to have been linked there. Ticking each row's NodeModel raises
            // TreeModel_PropertyChanged, which updates the selection dictionaries.
            var items = TagDataGrid.ItemsSource as List<TagViewModel>;
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.NodeModel.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// 全不选节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_UnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Unticking goes through the same property-change handler, which removes the ids from
            // SelectedNodes and SelectedTags.
            var items = TagDataGrid.ItemsSource as List<TagViewModel>;
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.NodeModel.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// 获取权限值对应的描述
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetDiscriptionFromAccessLevel(Opc.Ua.DataValue value)
        {
            // The cast unboxes, so the value must be a boxed byte. Only single flags and the
            // combinations 0x3 and 0x0C have names. Any other byte, such as 0x5 (CurrentRead plus
            // HistoryRead), returns "None", and a missing value returns the text "null".
            if (value.WrappedValue.Value != null)
            {
                switch ((byte)value.WrappedValue.Value)
                {
                    case 0X0:
                        return "None";
                    case 0x1:
                        return "CurrentRead";
                    case 0x2:
                        return "CurrentWrite";
                    case 0x3:
                        return "CurrentReadOrWrite";
                    case 0x4:
                        return "HistoryRead";
                    case 0x08:
                        return "HistoryWrite";
                    case 0x0C:
                        return "HistoryReadOrWrite";
                    case 0x10:
                        return "SemanticChange";
                    case 0x20:
                        return "StatusWrite";
                    case 0x40:
                        return "TimestampWrite";
                    default:
                        return "None";
                }
            }
            return "null";
        }
    }


    /// <summary>
    /// One grid row per node: name, address, current value, data type, access description and text
    /// description. It also holds NodeModel, which links the row to its tree node and, unlike the
    /// other properties, carries no AutoViewProperty attribute.
    /// </summary>
    public class TagViewModel : ObservableObject
    {
        MyTreeModel _NodeModel;
        public MyTreeModel NodeModel
        {
            get { return _NodeModel; }
            set
            {
                if (value != _NodeModel)
                {
                    _NodeModel = value;
                    OnPropertyChanged(nameof(NodeModel));
                }
            }
        }

        string _TagName;
        [AutoViewProperty("名称")]
        public string TagName
        {
            get { return _TagName; }
            set
            {
                if (value != _TagName)
                {
                    _TagName = value;
                    OnPropertyChanged(nameof(TagName));
                }
            }
        }

        string _TagAddress;
        [AutoViewProperty("地址")]
        public string TagAddress
        {
            get { return _TagAddress; }
            set
            {
                if (value != _TagAddress)
                {
                    _TagAddress = value;
                    OnPropertyChanged(nameof(TagAddress));
                }
            }
        }

        object _CurrentValue;
        [AutoViewProperty("当前值")]
        public object CurrentValue
        {
            get { return _CurrentValue; }
            set
            {
                // Values of type object are compared by reference, so a newly boxed value, such as
                // a second read of the same number, always counts as a change and raises the
                // notification.
                if (value != _CurrentValue)
                {
                    _CurrentValue = value;
                    OnPropertyChanged(nameof(CurrentValue));
                }
            }
        }

        string _ValueType;
        [AutoViewProperty("数据类型")]
        public string ValueType
        {
            get { return _ValueType; }
            set
            {
                if (value != _ValueType)
                {
                    _ValueType = value;
                    OnPropertyChanged(nameof(ValueType));
                }
            }
        }
        string _ReadWrite;
        [AutoViewProperty("读写模式")]
        public string ReadWrite
        {
            get { return _ReadWrite; }
            set
            {
                if (value != _ReadWrite)
                {
                    _ReadWrite = value;
                    OnPropertyChanged(nameof(ReadWrite));
                }
            }
        }
        string _Desc;
        [AutoViewProperty("描述")]
        public string Desc
        {
            get { return _Desc; }
            set
            {
                if (value != _Desc)
                {
                    _Desc = value;
                    OnPropertyChanged(nameof(Desc));
                }
            }
        }
    }
}
