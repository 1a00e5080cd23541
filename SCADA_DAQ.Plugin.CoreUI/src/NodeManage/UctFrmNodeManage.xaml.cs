/*
 * Drives the node management screen. The constructor binds the grid and query form to
 * NodeQueryModel, adds toolbar buttons for save, import, copy, update-all and discovery, and
 * registers a background task that calls RefreshAll. Query loads rows into _nodes, the list that
 * save, refresh, update and discovery read, and binds an ObservableCollection built from it to the
 * grid. Discovery scans or broadcasts over the local subnets through LocalNodeService, merges the
 * answers into existing rows by ClientId, and appends unknown nodes as new items that
 * BtnSave_Click writes later. _nodes is assigned only in Query, so the handlers that read it
 * expect a query to have run.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core;
using SCADA_DAQ.Plugin.Core.NodeManage;
using SCADA_DAQ.Plugin.Core.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SCADA_DAQ.Plugin.CoreUI.NodeManage
{
    /// <summary>
    /// UctFrmNodeManage.xaml 的交互逻辑
    /// </summary>
    [UctMenu("节点管理", Icon = "Material.DotsGrid", DefaultAccess = AccessTypes.ReadWrite)]
    public partial class UctFrmNodeManage : BaseUctFrm<NodeQueryModel, NodeModel>
    {
        /// <summary>
        /// Holds the rows from the last Query plus nodes added by discovery; the grid's collection
        /// holds the same objects in a separate list.
        /// </summary>
        List<NodeModel> _nodes;
        /// <summary>
        /// Resolved from the application's service host at the end of the constructor; discovery
        /// uses it for the scan and for this app's ComputerId and ClientId.
        /// </summary>
        LocalNodeService localNodeService;
        public UctFrmNodeManage()
        {
            InitializeComponent();
            this.DAL = Env.DAL;
            // The import handlers pass this same name as the sheet to read.
            DG_NodeManage.ExportSheetName = "节点管理";
            DG_NodeManage.SourceTable = QueryModel.SourceTable;
            FrmQuery.QueryModel = QueryModel;
            OnNewItemCreated += UctFrmNodeManage_OnNewItemCreated;


            ToolBarButton btnSave = new ToolBarButton { ButtonKind = ButtonKind.SaveData, Title = "保存" };
            btnSave.Click += BtnSave_Click;
            ToolBar.Items.Add(btnSave);

            ToolBarOpenFile btnImport = new ToolBarOpenFile() { ButtonKind = ButtonKind.FileImport, Title = "导入" };
            btnImport.Click += BtnImport_Click;
            ToolBar.Items.Add(btnImport);

          
            // This button copies the selected row through CopyBtn_Click.
            ToolBarButton refreshBtn = new ToolBarButton
            {
                ButtonKind = ButtonKind.Copy,
                Title = "复制",
            };
            refreshBtn.Click += CopyBtn_Click;
            ToolBar.Items.Add(refreshBtn);


            ToolBarButton updateBtn = new ToolBarButton
            {
                ButtonKind = ButtonKind.Update,
                Title = "全部更新",
            };
            updateBtn.Click += UpdateBtn_Click;
            this.ToolBar.Items.Add(updateBtn);

            ToolBarButton radarBtn = new ToolBarButton
            {
                ButtonKind = ButtonKind.Search,
                Title = "发现",
                Icon = NormalIcon.CreateIcon("Material.Radar"),
            };
            radarBtn.Click += RadarBtn_Click;
            ToolBar.Items.Add(radarBtn);
            // Registers RefreshAll as a background task under the name given, so node status is
            // refreshed without a button press.
            this.CreateBackGroundTask(RefreshAll, 60000, 1000, true, "节点状态刷新");
            DG_NodeManage.FileDragDrop += DG_NodeManage_FileDragDrop;
            localNodeService = (Application.Current as IApp).ServiceHost.GetService<LocalNodeService>();
        }


        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Writes only rows flagged IsNewItem, which are those appended by discovery, because
            // Query clears the flag on loaded rows; the anonymous object holding NodeName and Host
            // is passed as the second argument. Query then reloads the grid and resets every flag.
            DAL.BatchUpdateOrInsert(_nodes.Where(t => t.IsNewItem), t => new { t.NodeName, t.Host });
            await Query();
        }
        private void RadarBtn_Click(object sender, RoutedEventArgs e)
        {

            // ToLookup followed by selecting the keys removes duplicate addresses, so IndexOf
            // below finds each address at a single position.
            List<string> NetworkInterfaceIPs = SystemHelper.GetPhysicsNetworkCardIP(true, false).ToLookup(t => t).Select(p => p.Key).ToList();
            string ipRangeStr = "";
            foreach (var item in NetworkInterfaceIPs)
            {
                UInt32 intIp = LocalNodeService.IPToInt(item);
                ipRangeStr += $"{LocalNodeService.IntToIP((intIp >> 8) << 8)}-{LocalNodeService.IntToIP(((intIp >> 8) << 8) + 255)}";
                if (NetworkInterfaceIPs.IndexOf(item) < NetworkInterfaceIPs.Count - 1)
                {
                    ipRangeStr += ";\r\n";
                }
            }
            // The mode defaults to "广播" (broadcast); choosing "扫描" makes isBroadcast false in the
            // callback.
            var isBroadcastProperty = new AutoViewProperty<string>()
            {
                Value = "广播",
                DisplayName = "模式",
                StringType = StringType.None,
                OptionItemsSource = new List<string>() { "广播", "扫描" }
            };

            var ipRangePropertyAutoViewProperty = new AutoViewProperty<string>()
            {
                Value = ipRangeStr,
                DisplayName = "IP范围"
            };
            // The port shown as the default; the user can change it before scanning.
            var portViewProperty = new AutoViewProperty<int>()
            {
                Value = 7888,
                DisplayName = "端口"
            };
            var ipRangeView = new AutoView(new List<AutoViewProperty>() { isBroadcastProperty, ipRangePropertyAutoViewProperty,portViewProperty }, 1, System.Windows.Controls.Orientation.Horizontal)
            {
                ContentWidth = 240
            };
      
            // The callback reads the values as edited in the dialog, then blocks on IpScan through
            // GetResult while the scan runs. The results are applied on the UI thread through
            // Dispatcher.Invoke.
            ShowChildWindow(ipRangeView, "扫描IP地址范围", () =>
            {
                bool isBroadcast = isBroadcastProperty.Value == "广播";
                ipRangeStr = ipRangePropertyAutoViewProperty.Value;
                int port = portViewProperty.Value;
                // Passes a request text and the reply text to match, along with the range, port
                // and mode.
                var clients= localNodeService.IpScan(ipRangeStr, port, isBroadcast, "Who is JALVEVIK node\r\n", "I'm JALVEVIK node").GetAwaiter().GetResult();
                Dispatcher.Invoke(async () =>
                {
                    // Merging happens only when the grid holds the ObservableCollection that Query
                    // sets.
                    if (DG_NodeManage.ItemsSource is ObservableCollection<NodeModel> all)
                    {
                        List<NodeModel> scans = new List<NodeModel>();
                        // newNodes is a lazy query, so each Where below builds its own NodeModel
                        // instances, and only those added to scans are used.
                        var newNodes = clients.Select(t => new NodeModel()
                        {
                            AppName = t.AppName,
                            AppVersion = t.UidVersion,
                            ComputerTag = t.ComputerTag,
                            StartTime = t.StartTime,
                            Host = t.IpAddress,
                            NodeName = t.ComputerTag,
                            ClientId = t.ClientId,
                            ComputerId = t.ComputerId,
                            ComputerUserName = t.OSLoginUserName,
                            WWWRoot = t.WWWRoot,
                        });
                        // Answers from this computer are grouped by ClientId so that each client
                        // is kept once. The one whose ClientId matches this app is marked "当前应用".
                        // Answers from other computers are added as they come, with no grouping.
                        var local = newNodes.Where(t => t.ComputerId == localNodeService.AppRuntime.RuntimeInfo.ComputerId);
                        foreach (var item in local.ToLookup(t => t.ClientId))
                        {
                            if (item.Key == localNodeService.AppRuntime.RuntimeInfo.ClientId)
                            {
                                var first = item.FirstOrDefault();
                                first.Remark = "当前应用";
                                scans.Add(first);
                            }
                            else
                            {
                                scans.Add(item.FirstOrDefault());
                            }
                        }
                        var exceptLocal= newNodes.Where(t => t.ComputerId != localNodeService.AppRuntime.RuntimeInfo.ComputerId);
                        scans.AddRange(exceptLocal);


                        foreach (var item in scans)
                        {
                            // A scanned node matches an existing row only by a non-empty ClientId,
                            // so a scanned node without one is always appended as new.
                            var find = all.FirstOrDefault(t => !string.IsNullOrEmpty(item.ClientId) && t.ClientId == item.ClientId);
                            if (find != null)
                            {
                                // Version, name, tag and start time are overwritten from the scan,
                                // while user name, web root and remark are filled only when the
                                // existing row has none.
                                find.AppVersion = item.AppVersion;
                                find.AppName=item.AppName;
                                find.ComputerTag = item.ComputerTag;
                                find.StartTime = item.StartTime;
                                if (string.IsNullOrEmpty(find.ComputerUserName))
                                {
                                    find.ComputerUserName = item.ComputerUserName;
                                }
                                if (string.IsNullOrEmpty(find.WWWRoot))
                                {
                                    find.WWWRoot = item.WWWRoot;
                                }
                                if (string.IsNullOrEmpty(find.Remark))
                                {
                                    find.Remark = item.Remark;
                                }
                                if (string.IsNullOrEmpty(find.ComputerTag))
                                {
                                    find.ComputerTag = item.ComputerTag;
                                }
                            }
                            else
                            {
                                // New rows get the same command icons that Query assigns. They are
                                // flagged IsNewItem so that save writes them, and they are added
                                // to both lists because the grid's collection is separate from
                                // _nodes.
                                item.UpdateCommand.Icon = NormalIcon.CreateIcon("Material.Cached", ControlStyle.Primary);
                                item.MstscCommand.Icon = NormalIcon.CreateIcon("Material.RemoteDesktop");
                                item.WebpageComamnd.Icon = NormalIcon.CreateIcon("Material.Web");
                                item.IsNewItem = true;
                                all.Add(item);
                                _nodes.Add(item);
                            }
                        }
                    }
                    // Refreshes status for all enabled nodes, including the ones just added.
                    await AsyncRefreshAll();
                });
                return true;
            });
        }


        private async void BtnImport_Click(object sender, ToolBarOpenFile.OpenFileButtonBouseEventArgs e)
        {
            // Import and drag-drop share ImportFile, and both read the sheet named like the
            // export.
            await ImportFile(e.OpenFileName,DG_NodeManage.ExportSheetName);
        }
        private async void DG_NodeManage_FileDragDrop(object sender, FileDragEventArgs e)
        {
            await ImportFile(e.FileName, DG_NodeManage.ExportSheetName);
        }
        private async void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            NodeModel download = DG_NodeManage.CurrentItem as NodeModel;
            if (download != null)
            {
                // Inserts the selected row as a new record through Env.DAL, passing "ID" as the
                // last argument, then reloads so the copy appears in the grid.
                Env.DAL.Insert(download, null, null, "ID");
                await Query();
            }
        }

        private  void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {

            RefreshAll();
        }
        /// <summary>
        /// Only enabled nodes with a host are handled. A host that equals one of this machine's
        /// card addresses or starts with "127" is renamed "本地". RefreshClientNodeInfo is started on
        /// the thread pool and not awaited, so RefreshAll returns before the node refreshes finish.
        /// </summary>
        private void RefreshAll()
        {
            var res = _nodes.Where(t => t.IsEnable);
            var netWorkCards = SystemHelper.GetPhysicsNetworkCardIP(true, true);
            foreach (NodeModel item in res)
            {
                if (!string.IsNullOrEmpty(item.Host))
                {
                    if (netWorkCards.Any(t => t == item.Host) || item.Host.StartsWith("127"))//本机
                    {
                        item.NodeName = "本地";
                    }
                    Task.Run(() =>
                    {
                        item.RefreshClientNodeInfo();
                    });
                }
            }
        }
        private async Task AsyncRefreshAll()
        {
            // Moves RefreshAll off the calling thread. The await covers only the launch of the
            // per-node tasks, not their completion.
            await Task.Run(() =>
            {
                RefreshAll();
            });
        }
        private async void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Updates enabled remote nodes one at a time, awaiting each SoftwareUpdate. Local
            // hosts are skipped by the same test RefreshAll uses to detect this machine.
            var res = _nodes.Where(t => t.IsEnable);
            var netWorkCards = SystemHelper.GetPhysicsNetworkCardIP(true, true);
            foreach (NodeModel item in res)
            {
                if (!string.IsNullOrEmpty(item.Host) && !item.Host.StartsWith("127")&& !netWorkCards.Any(t=>t==item?.Host))
                {
                    await item.SoftwareUpdate();
                }
            }

        }

        private void UctFrmNodeManage_OnNewItemCreated(object sender, CancelEventArgs e)
        {
            // Only NodeName, Host and Port of NewItem are offered in the add form.
            AutoView view = new AutoView(NewItem, new string[] { "NodeName", "Host", "Port" });
            this.ShowChildWindow(view, "添加" + view.Title, () =>
            {
                // Returning false after the warning is the outcome when no database is configured.
                if (DAL == null)
                {
                    MessageBox.Show("请配置要写入的数据库", "警告");
                    return false;
                }
                var res = DAL?.Insert(NewItem, null, null, "ID");
                // Query and MessageBox are run through the Dispatcher; the callback's return value
                // reports whether the insert succeeded.
                this.Dispatcher.Invoke(new Action(async () =>
                {
                    if (res.IsSucceed)
                    {
                        await Query();
                    }
                    else
                    {
                        MessageBox.Show(res.ErrorMessage.ToString(), "警告");
                    }
                }));
                return res.IsSucceed;
            });
            // Cancels the base class's own handling of the new item, since the record is inserted
            // by the dialog callback above.
            e.Cancel = true;
        }


        protected override async Task Query()
        {
            AnimationConfig.Show();
            // The loader animation is shown for the whole load and hidden only at the end.
            List<NodeModel> nodes = await QueryModel.Query<NodeModel>();
            _nodes = nodes;
            foreach (NodeModel item in nodes)
            {
                item.UpdateCommand.Icon = NormalIcon.CreateIcon("Material.Cached", ControlStyle.Primary);
                item.MstscCommand.Icon = NormalIcon.CreateIcon("Material.RemoteDesktop");
                item.WebpageComamnd.Icon = NormalIcon.CreateIcon("Material.Web");
                // Rows inherit the screen's read-only state, and their new and modified flags are
                // cleared so that save ignores loaded rows.
                item.IsReadOnly = IsReadOnly;
                item.IsNewItem = false;
                item.IsModified = false;
            }
            DG_NodeManage.ItemsSource = new ObservableCollection<NodeModel>(_nodes);
            await AsyncRefreshAll();
            // Flags are cleared a second time after AsyncRefreshAll, which can rename local rows;
            // the background RefreshClientNodeInfo calls may still be running at this point.
            foreach (NodeModel item in nodes)
            {
                item.IsNewItem = false;
                item.IsModified = false;
            }
            AnimationConfig.Hide();
        }

        private async void DG_NodeManage_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            // Only a committed edit in the "电脑标签" column is handled here, and other columns are
            // left to the grid.
            if (($"{e.Column.Header}") == "电脑标签" && e.EditAction == System.Windows.Controls.DataGridEditAction.Commit)
            {
                var textBox = e.Column.GetCellContent(e.Row) as System.Windows.Controls.TextBox;
                // If the cell content is not a TextBox, no tag update is sent.
                if (textBox != null)
                {
                    await (e.Row.DataContext as NodeModel).UpdateComputerTag(textBox.Text);
                }
                e.Cancel = true;
            }
        }
    }


}
