/*
 * Provides a WPF grid editor for the barcode reader configurations held by a device configuration
 * view model. The editor works with two collections. BarcodeReaders is the full list, taken from
 * deviceCfg.BarcodeReaders. DisplayBarcodeReaders is a separate filtered collection bound as the
 * grid's ItemsSource, and it is rebuilt whenever the group filter changes. Adding, copying or
 * deleting rows must therefore update both collections, while Excel import updates the full list
 * and then rebuilds the filtered one. The Loaded handler reads DeviceCfgViewModel, so the
 * constructor that takes deviceCfg must have set it before the control is shown.
 */
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.CommConfig;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brush = System.Windows.Media.Brush;
using rcGeometry= System.Windows.Media.Geometry;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctBarcodeReaderDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctBarcodeReaderDataGrid : BaseEditGrid
    {
        public UctBarcodeReaderDataGrid() : base()
        {
            InitializeComponent();

            // The reader types are sorted by Name, so the default DeviceType in CreateDevice is
            // the alphabetically first type.
            BarcodeReadDrivers = DeviceHelper.GetTypeDesc(DeviceHelper.BarcodeDrives.Values.ToList());
            BarcodeReaderInfo = DeviceHelper.GetTypeDesc(DeviceHelper.GetBarcodeReaderTypes().OrderBy(t=>t.Name).ToList());
        }

        /// <summary>
        /// Wires the grid to the shared reader list, builds the group filter and the initial
        /// filtered view, and sets up the column commands.
        /// </summary>
        public UctBarcodeReaderDataGrid(DeviceCfgViewModel deviceCfg,bool isReadOnly):this()
        {
            HelpUrl = "32-扫码枪";
            try
            {
                DeviceCfgViewModel = deviceCfg;
                BarcodeReaders = deviceCfg.BarcodeReaders;
                // ToLookup keys give one entry per distinct GroupName, so duplicate group names
                // appear only once in the filter.
                var gs = BarcodeReaders.ToLookup(t => t.GroupName).Select(t => t.Key);
                InitGroupFilter(gs);
                // DisplayBarcodeReaders does not exist until this call builds it from the current
                // group selection.
                OnGroupFilterChange(this.SelectedGroups);

                var copy = new CommandBinding(ApplicationCommands.Copy);
                copy.Executed += DeviceCopyCmd_Executed;
                copy.CanExecute += DeviceCopyCmd_CanExecute;
                BeginRowDelete += UctBarcodeReaderDataGrid_BeginRowDelete;
                this.CommandBindings.Add(copy);

                var paste = new CommandBinding(ApplicationCommands.Paste);
                paste.CanExecute += DevicePasteCmd_CanExecute;
                paste.Executed += DevicePasteCmd_Executed;
                this.CommandBindings.Add(paste);

                Col_Protocol.ItemsSource = BarcodeReadDrivers;
                Col_DeviceType.ItemsSource = BarcodeReaderInfo;

                // When read-only, the comm-info column's extended editor is also disabled.
                IsReadOnly = isReadOnly;

                Col_CommInfo.OperateCommand = CommInfoEditCommand;
                Col_CommInfo.CanExtendEdit = !isReadOnly;

                // The scan settings are edited on a JSON clone, so closing the child window
                // without confirming leaves the row's configuration untouched. Only the confirm
                // callback replaces the row's object.
                Col_ScanConfig.OperateCommand = new DelegateCommand((obj) => {

                    var deviceItem=(BarcodeReaderConfigViewModel)obj;
                    var config = JsonHelper.JsonClone(deviceItem.BarcodeReadConfig);
                    // If there is no BaseUctFrm ancestor, the null-conditional call shows nothing
                    // and the configuration is not changed.
                    VisualHelper.GetParentObject<BaseUctFrm>(this)?.ShowChildWindow(new AutoView(config), "修改扫码配置", () =>
                    {
                        Dispatcher.Invoke(()=> {
                            deviceItem.BarcodeReadConfig = config;
                        });

                        return true;
                    });

                }, (obj) => {
                    return true;
                });

                this.Loaded += UctBarcodeReaderDataGrid_Loaded;


            }
            catch (Exception ex)
            {
                // Setup errors are traced rather than rethrown, so a failure part-way leaves the
                // remaining bindings and commands unset.
                Trace.TraceError(ex.ToString());
            }
        }

        private void UctBarcodeReaderDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var col = Col_LinkMachineId;
            // The leading null gives a blank "no link" choice. Only enabled devices are offered.
            var devs = (new List<DeviceConfigViewModel> { null }).Concat(DeviceCfgViewModel.Devices.Where(t => t.IsEnable));
            // For example, a device with DeviceID "M1" and Desc "Press" becomes text "M1(Press)"
            // with id "M1". An empty Desc gives just "M1", and the null entry gives "" for both.
            col.ItemsSource = devs.Select(t => new { text = (t ==null?"": $"{t.DeviceID}{(!string.IsNullOrEmpty(t.Desc) ? $"({t.Desc})" : "")}"), id = (t == null ? "" : t.DeviceID) });
        }

        /// <summary>
        /// The default delete is cancelled. Rows never saved are removed from both collections at
        /// once. Saved rows are only flagged IsDeleted, so they stay in the list. Iterating from
        /// the end keeps the remaining indices valid if removing rows also shrinks DeletedItems.
        /// Entries of any other type are skipped.
        /// </summary>
        private void UctBarcodeReaderDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            //批量删除
            e.Cancel = true;

            if (e.DeletedItems != null)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    var item = e.DeletedItems[i] as BarcodeReaderConfigViewModel;
                    if (item != null)
                    {
                        if (item.IsNewItem)
                        {
                            //直接删除
                            BarcodeReaders.Remove(item);
                            DisplayBarcodeReaders.Remove(item);
                        }
                        else
                        {
                            item.IsDeleted = true;
                        }
                    }
                }
            }
        }


        private void DevicePasteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void DevicePasteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

            e.CanExecute = true;
        }

        private void DeviceCopyCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void DeviceCopyCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }



        /// <summary>
        /// Does nothing when no reader row is current. Otherwise it inserts a copy directly after
        /// the source row.
        /// </summary>
        public override void Copy()
        {
            var editItem = this.GetCurrentItem() as BarcodeReaderConfigViewModel;
            if (editItem!=null)
                this.CreateDevice(editItem);
        }

        public override void CreateNew()
        {
            CreateDevice(null);
        }

        /// <summary>
        /// Runs on a worker thread. A missing sheet yields true with nothing added. The method
        /// returns true whenever it completes.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> ImportData(string fileName)
        {
            return await System.Threading.Tasks.Task.Run(() => {
                //读取指定的sheet
                var sheet = ExcelHelper.GetSheet(fileName, "扫码枪");
                if (sheet == null)
                {
                    return true;
                }

                var newItems = ExcelHelper.GetImportData<BarcodeReaderConfigViewModel>(sheet);
                var dataTable = ExcelHelper.GetImportDataTable(sheet);
                // Imported items and DataTable rows are matched by index i, so both must come from
                // the same sheet rows in the same order.
                for (int i = 0; i < newItems.Count; i++)
                {
                    var item = newItems[i];
                    var commWayStr = dataTable.Rows[i]["通信参数"]?.ToString();
                    item.ComInfo.UpdatePropertyByStr(commWayStr);
                    var scanConfig = dataTable.Rows[i]["扫码设置"]?.ToString();
                    // Each imported item gets a fresh scan configuration, filled from the text in
                    // the scan-settings column. The comm parameters are parsed from the
                    // comm-parameter column.
                    item.BarcodeReadConfig = new BarcodeDecodeConfigViewModel();
                    item.BarcodeReadConfig.UpdatePropertyByStr(scanConfig);
                }

                // Collection changes are marshalled to the UI thread. Re-filtering afterwards is
                // what makes the imported items visible in the grid.
                Dispatcher.Invoke(() => {
                    foreach (var item in newItems)
                    {
                        this.BarcodeReaders.Add(item);
                    }
                    OnGroupFilterChange(this.SelectedGroups);
                });
                return true;
            });
        }

        /// <summary>
        /// With no source, this opens an add dialog and adds the row when the dialog confirms. With
        /// a source, it clones that row and inserts the clone right after it.
        /// </summary>
        private void CreateDevice(BarcodeReaderConfigViewModel copySource = null)
        {
            //初始化注册设备
            var deviceItem = new BarcodeReaderConfigViewModel()
            {
                DeviceID = "BarcodeReader1",
                DeviceType = BarcodeReaderInfo.FirstOrDefault()?.ClassType.FullName,
                Protocol = BarcodeReadDrivers.FirstOrDefault(t => t.ClassType.FullName == "SCADA.BarcodeReader.BarcodeReader")?.ClassType.FullName,
            };
            // The comm way defaults to the first entry of CommWays, which depends on the protocol
            // and type just assigned. It stays null if there are none.
            deviceItem.CommWay = deviceItem.CommWays?.FirstOrDefault()?.ClassType.FullName;

            if (BarcodeReaders.Count>0)
            {
                var deviceone = BarcodeReaders.LastOrDefault();
                var deviceID = deviceone.DeviceID;
                try
                {
                    // If the increment throws, the error is shown and the new row keeps the last
                    // row's DeviceID unchanged, which duplicates it.
                    deviceID = StringHelper.Increase(deviceone.DeviceID, BarcodeReaders.Select(t=>t.DeviceID),1);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(VisualHelper.GetParentObject<Window>(this) ?? Application.Current.MainWindow, $"{ex}");
                }

                deviceItem.DeviceID = deviceID;
            }


            //添加新设备
            if (copySource == null)
            {
                var lastItem = BarcodeReaders.LastOrDefault();
                // The dialog edits only the listed properties. Its combo boxes show Name and store
                // ClassType.FullName.
                var cw = new AutoView(deviceItem, new string[] { "DeviceID", "DeviceAddress", "DeviceType","Protocol","CommWay", "PollRate", "IsEnable", "Desc" });
                cw.SetDataContext("DeviceType", BarcodeReaderInfo, "Name", "ClassType.FullName");
                cw.SetDataContext("Protocol", BarcodeReadDrivers, "Name", "ClassType.FullName");
                cw.Title = "添加扫码枪";
                VisualHelper.GetParentObject<BaseUctFrm>(this).ShowChildWindow(cw, "添加扫码枪", () =>
                {
                    // Driver defaults from DefaultCommWayAttribute are applied only when the
                    // chosen comm way and the default are both TCP (Port is set) or both serial
                    // (baud, parity, data and stop bits are set). A mismatch leaves ComInfo as it
                    // is.
                    var type = DeviceHelper.BarcodeDrives[deviceItem.Protocol];
                    if (type != null)
                    {
                        var commWayType = DeviceHelper.CommWays[deviceItem.CommWay];
                        var defaultCommWay = type.GetCustomAttributes(typeof(SCADA.Attr.DefaultCommWayAttribute), false).FirstOrDefault() as SCADA.Attr.DefaultCommWayAttribute;
                        if (defaultCommWay != null)
                        {
                            if (DeviceHelper.CommWayIsTcp(commWayType) && DeviceHelper.CommWayIsTcp(defaultCommWay.CommType))
                            {
                                (deviceItem.ComInfo as TcpCommConfigViewModel).Port = defaultCommWay.Port;
                            }
                            else if (!DeviceHelper.CommWayIsTcp(commWayType) && !DeviceHelper.CommWayIsTcp(defaultCommWay.CommType))
                            {
                                (deviceItem.ComInfo as SerialCommConfigViewModel).BaudRate = defaultCommWay.BaudRate;
                                (deviceItem.ComInfo as SerialCommConfigViewModel).Parity = defaultCommWay.Parity;
                                (deviceItem.ComInfo as SerialCommConfigViewModel).DataBits = defaultCommWay.DataBits;
                                (deviceItem.ComInfo as SerialCommConfigViewModel).StopBits = defaultCommWay.StopBits;
                            }
                        }
                    }
                    Dispatcher.Invoke(() =>
                    {
                        if (copySource != null)
                        {
                            int insertPos = this.BarcodeReaders.IndexOf(copySource);
                            BarcodeReaders.Insert(insertPos + 1, deviceItem);
                            int insertPos2 = this.DisplayBarcodeReaders.IndexOf(copySource);
                            DisplayBarcodeReaders.Insert(insertPos2 + 1, deviceItem);
                        }
                        else
                        {
                            // The new row is appended to both collections, because the display
                            // list is a separate copy and not a view of BarcodeReaders.
                            BarcodeReaders.Add(deviceItem);
                            DisplayBarcodeReaders.Add(deviceItem);
                        }
                    });
                    return true;
                });
                // Returns right after showing the dialog. The row is added later in the callback,
                // so SelectedItem is not set on this path.
                return;
            }
            else
            {
                //复制节点
                var cloneProp = copySource;
                deviceItem = SCADA.CommonLib.Helper.ReflectionHelper.Clone(cloneProp);
                // The clone gets a new UID so it is a separate record from its source.
                deviceItem.UID = Guid.NewGuid().ToString();
                //第二个自动加1
                deviceItem.DeviceID = StringHelper.Increase(cloneProp.DeviceID, this.BarcodeReaders.Select(t => t.DeviceID),1);

                // Desc is incremented without checking for duplicates, because the list of
                // existing values is empty.
                deviceItem.Desc = StringHelper.Increase(cloneProp.Desc, new List<string>(), 1);

                // ToList gives the copy its own list, so editing one row's variable sources does
                // not change the other's.
                deviceItem.VariableSource = cloneProp.VariableSource.ToList();

                //第三个IP或端口自动加1,通信方式分类
                if (deviceItem.ComInfo is TcpCommConfigViewModel)
                {
                    var tcpConfig = deviceItem.ComInfo as TcpCommConfigViewModel;
                    // For TCP the IP address is incremented, and for serial the port name is.
                    // Other comm types keep the copied settings.
                    tcpConfig.IPAddress = StringHelper.Increase(tcpConfig.IPAddress, new List<string>(), 1);
                }
                else
                {
                    var copySerialConfig = deviceItem.ComInfo as SerialCommConfigViewModel;
                    if (copySerialConfig != null)
                    {
                        copySerialConfig.PortName = StringHelper.Increase(copySerialConfig.PortName, new List<string>(), 1);
                    }
                }

                //复制方式
                var insertPos = this.BarcodeReaders.IndexOf(copySource);
                // Positions are looked up separately, because the filtered list's order differs
                // from the full list. If the source is not in the display list, IndexOf returns -1
                // and the copy goes in at position 0.
                BarcodeReaders.Insert(insertPos + 1, deviceItem);
                int insertPos2 = this.DisplayBarcodeReaders.IndexOf(copySource);
                DisplayBarcodeReaders.Insert(insertPos2 + 1, deviceItem);
            }

            SelectedItem = deviceItem;

        }

        //导入
        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            // Async void handler. The import result is ignored.
            await ImportData(e.OpenFileName);
         
        }
        private void Btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Changes every reader, including rows hidden by the group filter.
            foreach (var item in BarcodeReaders)
            {
                item.IsEnable = true;
            }
        }

        private void Btn_UnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in BarcodeReaders)
            {
                item.IsEnable = false;
            }

        }


        /// <summary>
        /// A null selection shows all readers. Otherwise only readers whose GroupName matches a
        /// selected group are shown. A new collection is built on each call and reassigned as
        /// ItemsSource.
        /// </summary>
        public override void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            base.OnGroupFilterChange(selectedGroups);
            if (selectedGroups == null)
            {
                DisplayBarcodeReaders = new System.Collections.ObjectModel.ObservableCollection<BarcodeReaderConfigViewModel>(BarcodeReaders);
            }
            else
            {
                DisplayBarcodeReaders = new System.Collections.ObjectModel.ObservableCollection<BarcodeReaderConfigViewModel>(BarcodeReaders.Where(t => selectedGroups.Any(p => p == t.GroupName)).ToList());
            }
            base.ItemsSource = DisplayBarcodeReaders;
        }

        public override void OnSave()
        {
            // The group filter is rebuilt on save so that newly entered group names become
            // selectable.
            var gs = BarcodeReaders.ToLookup(t => t.GroupName).Select(t => t.Key);
            InitGroupFilter(gs);
            base.OnSave();
        }


        /// <summary>
        /// The full reader list shared with the device configuration. Validation and the enable
        /// buttons act on all of it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BarcodeReaderConfigViewModel> BarcodeReaders { get; set; }
    

        /// <summary>
        /// The filtered subset bound to the grid. It is replaced on each filter change.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BarcodeReaderConfigViewModel> DisplayBarcodeReaders { get; set; }

        /// <summary>
        /// Type descriptions for the DeviceType combo. Rows store ClassType.FullName.
        /// </summary>
        private List<ClassInfo> BarcodeReaderInfo { get; set; }

        private List<ClassInfo> BarcodeReadDrivers { get; set; }

		private DeviceHelper DeviceHelper { get; set; } = DeviceHelper.GetInstance();


        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Validates the full list. An empty result means no errors, and then a success toast
            // is shown.
            var result= DeviceCfgViewModel.DeviceConfigCheck(BarcodeReaders, "");
            if (!string.IsNullOrEmpty(result))
            {
                MessageBox.Show(VisualHelper.GetParentObject<Window>(this) ?? Application.Current.MainWindow, $"{result}");
                return;
            }
            (Application.Current as IApp).ShowToast("当前页面无错误",ControlStyle.Success, 1000);
        }

        public override void Dispose()
        {
            // Clears only the filtered collection. The full list belongs to the device
            // configuration and is left intact.
            DisplayBarcodeReaders.Clear();
        }
    }
}
