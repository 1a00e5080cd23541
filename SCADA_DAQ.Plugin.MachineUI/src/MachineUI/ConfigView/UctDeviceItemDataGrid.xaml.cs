/*
 * Shows the devices of a DeviceCfgViewModel in an editable grid where the user can add, clone,
 * import, reorder, filter by group and delete them. Devices is the config's own list, and
 * DisplayDevices is the filtered subset bound to the grid; each add, insert or removal updates
 * both so they stay in the same relative order. When the user selects a device, a second grid is
 * filled with memory-register start values built from that device's annotation group, and edits
 * are written back into the device. Only the second constructor sets Devices, so most members need
 * that constructor to have run.
 */
using SCADA.Attr;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctDeviceItemDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctDeviceItemDataGrid : BaseEditGrid
    {
        #region Property
        /// <summary>
        /// Holds the same collection object as DeviceCfgViewModel.Devices, so adds, inserts, moves
        /// and removals here change the config's list directly.
        /// </summary>
        private ObservableCollection<DeviceConfigViewModel> Devices { get; set; }
        /// <summary>
        /// Holds the devices whose group is selected and is the grid's ItemsSource;
        /// OnGroupFilterChange rebuilds it and Dispose sets it to null.
        /// </summary>
        private ObservableCollection<DeviceConfigViewModel> DisplayDevices { get; set; } = new ObservableCollection<DeviceConfigViewModel>();
        /// <summary>
        /// Describes the machine types listed in the device-type column and the add dialog, where
        /// Name is shown and the class full name is stored.
        /// </summary>
        public List<ClassInfo> PLCMachineInfo { get; set; }
        /// <summary>
        /// Describes the registered drivers listed in the protocol column and the add dialog; the
        /// stored value is later used as the key into PlcDrives.
        /// </summary>
        public List<ClassInfo> PlcDrivers { get; set; }



        #endregion
        #region Constructor

        public UctDeviceItemDataGrid()
        {
            InitializeComponent();
            // Both lists are filled here, before the other constructor assigns them as column item
            // sources.
            PlcDrivers = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().PlcDrives.Values.ToList());
            PLCMachineInfo = DeviceHelper.GetTypeDesc(DeviceHelper.GetPLCMachineTypes().ToList());
        }
        public UctDeviceItemDataGrid(DeviceCfgViewModel deviceConfig, bool isReadOnly) : this()
        {
            try
            {
                DeviceCfgViewModel = deviceConfig;
                // Devices is a shared reference, not a copy, so every edit made through this grid
                // lands in the config.
                Devices = DeviceCfgViewModel.Devices;

                // Copy and Paste bindings let this control handle those commands, and both report
                // that they can always run.
                CommandBinding DeviceCopyCmd = new CommandBinding(ApplicationCommands.Copy);
                DeviceCopyCmd.Executed += DeviceCopyCmd_Executed;
                DeviceCopyCmd.CanExecute += DeviceCopyCmd_CanExecute;
                this.BeginRowDelete += UctDeviceItemDataGrid_BeginRowDelete;
                this.CommandBindings.Add(DeviceCopyCmd);

                CommandBinding DevicePasteCmd = new CommandBinding(ApplicationCommands.Paste);
                DevicePasteCmd.CanExecute += DevicePasteCmd_CanExecute;
                DevicePasteCmd.Executed += DevicePasteCmd_Executed;
                this.CommandBindings.Add(DevicePasteCmd);

                // These deferred LINQ projections are enumerated only when the columns read them.
                Col_Protocol.ItemsSource = from t in this.PlcDrivers
                                           select t;
                Col_DeviceType.ItemsSource = from t in this.PLCMachineInfo
                                             select t;
                Col_Annotation.ItemsSource = deviceConfig.AnnotationGroups;
                // This must run after Devices is set, because it reads Devices for group names and
                // then applies the filter, which fills DisplayDevices and sets ItemsSource.
                OnInitGroup();

                IsReadOnly = isReadOnly;
                // The communication column keeps its own cell editable, but its extended editor,
                // and the listen-register one, are enabled only when the grid is writable.
                Col_CommInfo.OperateCommand = this.CommInfoEditCommand;
                Col_CommInfo.CanExtendEdit = !isReadOnly;
                Col_CommInfo.IsReadOnly = false;
                Col_CommInfo.CanClear = false;
                Col_ListenReg.CanExtendEdit = !isReadOnly;
                ExportSheetName = "设备列表";
                FileDragDrop += UctDeviceItemDataGrid_FileDragDrop;
                this.CurrentCellChanged += UctDeviceItemDataGrid_CurrentCellChanged;
                Col_DataType.ItemsSource = SCADA.CommonLib.Helper.EnumHelper.ToDictionary(typeof(RegViewType));
                Col_RegKind.ItemsSource = SCADA.CommonLib.Helper.EnumHelper.ToDictionary(typeof(RegKind));
                // Marks each device as defined or not, and as a base device when any annotation
                // group targets its UID. IsModified is saved and restored around the IsDefined
                // assignment so this load-time update leaves the device's modified state as it
                // was.
                foreach (var item in Devices)
                {
                    var IsModified = item.IsModified;
                    item.IsDefined = CheckDeviceDefine(item.DeviceType);
                    item.IsModified = IsModified;
                    item.IsBaseDevice = deviceConfig.AnnotationGroups.Any(t => t.TargetDeviceID == item.UID);
                }

            }
            catch (Exception ex)
            {
                // A failure during setup is only traced; the control is still created, possibly
                // without some commands or column sources.
                Trace.TraceError(ex.ToString());
            }
           
        }

        /// <summary>
        /// Rebuilds the start-value tab for the newly current device. Handlers on that device's
        /// earlier register list are removed first, so those old clones stop updating the device
        /// once a new list replaces them.
        /// </summary>
        private void UctDeviceItemDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            var item = this.CurrentItem;
            if (item is DeviceConfigViewModel device)
            {
                Tab_DefaultReg.Header = device.DeviceID + "-内存初始值";
                if (device.MemonryRegs != null)
                {
                    foreach (var annotation in device.MemonryRegs)
                    {
                        annotation.PropertyChanged -= Item_DefaultValuePropertyChanged;
                    }
                }
                // AnnotationGroup holds a group ID; if no group matches, the code falls through to
                // an empty list and the plain tab title.
                var group = DeviceCfgViewModel.AnnotationGroups.FirstOrDefault(t => t.ID == device.AnnotationGroup);
                if (group != null)
                {
                    // Only Memnory and Memory16 registers are listed. They are clones, so editing a
                    // start value never changes the shared annotation group itself.
                    var annotations = group.RegAnnotations.Where(t => t.RegKind == RegKind.Memnory || t.RegKind == RegKind.Memory16).Select(t => t.Clone<RegAnnotationExViewModel>()).ToList();
                    foreach (var item1 in annotations)
                    {
                        // Stored start values are keyed by variable name; a register with no entry
                        // keeps the value it had in the clone.
                        if (device.MemonryDefaultValue != null && device.MemonryDefaultValue.TryGetValue(item1.Variable, out string defValue))
                        {
                            item1.DefaultValue = defValue;
                        }
                        // The flags are reset after the value is copied, so freshly loaded rows do
                        // not look new or edited.
                        item1.IsNewItem = false;
                        item1.IsModified = false;
                        item1.PropertyChanged += Item_DefaultValuePropertyChanged;
                    }
                    // The same list is stored on the device and bound to the grid, which lets
                    // Item_DefaultValuePropertyChanged rebuild the dictionary from exactly the
                    // rows being edited.
                    device.MemonryRegs = annotations;
                    DG_RegDefault.ItemsSource = annotations;
                    return;
                }
            }
            else if (this.DG_RegDefault.ItemsSource is List<RegAnnotationExViewModel> registList)
            {
                foreach (var annotation in registList)
                {
                    annotation.PropertyChanged -= Item_DefaultValuePropertyChanged;
                }
            }
            Tab_DefaultReg.Header = "内存初始值";
            this.DG_RegDefault.ItemsSource = new List<RegAnnotationExViewModel>();
        }

        /// <summary>
        /// On any DefaultValue change, rebuilds the current device's whole start-value dictionary
        /// from MemonryRegs, keeping only non-empty values. Example: A='5', B='' gives {A:'5'}, so
        /// clearing a value removes its key. Two registers with the same Variable would make
        /// ToDictionary throw.
        /// </summary>
        private void Item_DefaultValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RegAnnotationExViewModel.DefaultValue))
            {
                if (CurrentItem is DeviceConfigViewModel device)
                {
                    device.MemonryDefaultValue = device.MemonryRegs.Where(t => !string.IsNullOrEmpty(t.DefaultValue)).ToDictionary(t => t.Variable, t => t.DefaultValue);
                    device.IsModified = true;
                }
            }

        }

        /// <summary>
        /// A device type counts as defined only when a loaded machine class has exactly that full
        /// name; a null or unknown name returns false.
        /// </summary>
        private bool CheckDeviceDefine(string deviceFullName)
        {
            if (DeviceHelper.GetMachines<BaseMachine>().Any(t => t.FullName == deviceFullName))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Method



        /// <summary>
        /// Refills DisplayDevices from Devices in the original order. With groups selected, only
        /// devices whose GroupName is in the selection are added; with a null or empty selection,
        /// all devices are added.
        /// </summary>
        public override void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            base.OnGroupFilterChange(selectedGroups);
            this.DisplayDevices.Clear();
            if (selectedGroups?.Count() > 0)
            {
                // ToList takes a snapshot of the matching devices before DisplayDevices is filled.
                foreach (var device in Devices.Where(t => selectedGroups.Any(p => p == t.GroupName)).ToList())
                {
                    this.DisplayDevices.Add(device);
                }
            }
            else
            {
                foreach (var device in Devices)
                {
                    this.DisplayDevices.Add(device);
                }
            }
            this.ItemsSource = this.DisplayDevices;
        }

        /// <summary>
        /// The grid never removes rows itself, because e.Cancel is always set. A device flagged
        /// IsNewItem is taken out of both lists, while any other device stays in the list and is
        /// only flagged IsDeleted.
        /// </summary>
        private void UctDeviceItemDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            if (null != e.DeletedItems)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    if (e.DeletedItems[i] is DeviceConfigViewModel deviceItem)
                    {
                        if (deviceItem.IsNewItem)
                        {
                            this.Devices.Remove(deviceItem);
                            this.DisplayDevices.Remove(deviceItem);
                        }
                        else
                        {
                            deviceItem.IsDeleted = true;
                        }
                    }
                }
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Imports a dropped file while the parent form's busy animation is shown. Errors are
        /// traced, not shown to the user, and the finally block hides the animation even if the
        /// import throws.
        /// </summary>
        private async void UctDeviceItemDataGrid_FileDragDrop(object sender, FileDragEventArgs e)
        {
            var container = this.GetParentObject<BaseUctFrm>();
            container?.AnimationConfig?.Show();
            try
            {
                await ImportData(e.FileName);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            finally
            {
                container?.AnimationConfig?.Hide();
            }

        }
        /// <summary>
        /// After a cell edit, a device already marked modified gets LastEditTime set to the local
        /// time.
        /// </summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (e.Row.DataContext is DeviceConfigViewModel item)
            {
                if (item.IsModified)
                {
                    (e.Row.DataContext as DeviceConfigViewModel).LastEditTime = DateTime.Now;
                }
            }
        }

        public override void EndInit()
        {
            base.EndInit();
        }
        #endregion

        #region Event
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
        private void DG_Grid_RowDeleted(object sender, DataGridRowDeletedEventArgsEx e)
        {
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        public override void CreateNew()
        {
            // Opens the add-device dialog with no copy source.
            CreateDevice();
        }
        /// <summary>
        /// 复制
        /// </summary>
        public override void Copy()
        {
            // Clones the current device straight into the list, without a dialog.
            if (this.GetCurrentItem() is DeviceConfigViewModel deviceItem)
            {
                CreateDevice(deviceItem);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It reads the device sheet, maps its rows to models, then
        /// completes each model from the raw table by index, so row i must correspond to model i.
        /// If the sheet is missing, the method returns true and imports nothing.
        /// </summary>
        public override async Task<bool> ImportData(string fileName)
        {
            return await Task.Run(() =>
            {
                var sheet = ExcelHelper.GetSheet(fileName, "设备列表");
                if (sheet == null)
                {
                    return true;
                }
                var models = ExcelHelper.GetImportData<DeviceConfigViewModel>(sheet);
                var dt = ExcelHelper.GetImportDataTable(sheet);
                for (int i = 0; i < models.Count; i++)
                {
                    var model = models[i];
                    var infoStr = dt.Rows[i]["通信参数"]?.ToString();
                    // If the annotation cell holds an integer, that value becomes the group ID;
                    // text that is not a number leaves AnnotationGroup unchanged.
                    if (dt.Rows[i]["注释"] != null && int.TryParse(dt.Rows[i]["注释"].ToString(), out int id))
                    {
                        model.AnnotationGroup = id;
                    }
                    model.ComInfo.UpdatePropertyByStr(infoStr);
                }
                // Devices is changed and the filter reapplied on the UI thread because both
                // collections are bound to the grid; imported rows are always appended.
                Dispatcher.Invoke(() =>
                {
                    foreach (var model in models)
                    {
                        model.IsDefined = CheckDeviceDefine(model.DeviceType);
                        Devices.Add(model);
                    }
                    OnGroupFilterChange(this.SelectedGroups);
                });
                return true;
            });
        }

        /// <summary>
        /// Builds a device either through a dialog or as a clone of copySource. The ID defaults to
        /// Device1; when devices exist, it is derived from the last device's ID by
        /// StringHelper.Increase against all current IDs. If that throws, the error is shown and
        /// the last ID itself is reused.
        /// </summary>
        private void CreateDevice(DeviceConfigViewModel copySource = null)
        {
            var deviceItem = new DeviceConfigViewModel() { DeviceID = "Device1" };
            if (Devices.Count > 0)
            {
                var lastItem = Devices.LastOrDefault();
                var deviceID = lastItem.DeviceID;
                try
                {
                    deviceID = StringHelper.Increase(lastItem.DeviceID, Devices.Select(t => t.DeviceID), 1);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, $"{ex}");
                }
                deviceItem.DeviceID = deviceID;
            }
            if (copySource == null)
            {
                // The dialog edits only the listed properties, and the protocol and device-type
                // fields show names but store class full names.
                var editView = new SCADA.CommonCtrl.WpfControl.AutoView(deviceItem, new string[] { "DeviceID", "DeviceAddress", "DeviceType", "Protocol", "ListenReg", "HeartHeatReg", "CommWay", "PollRate", "IsEnable", "Desc" });
                editView.SetDataContext("Protocol", PlcDrivers, "Name", "ClassType.FullName");
                editView.SetDataContext("DeviceType", PLCMachineInfo, "Name", "ClassType.FullName");
                editView.Title = "添加设备";
                this.GetParentObject<BaseUctFrm>().ShowChildWindow(editView, "添加设备", () =>
                {
                    Type driverType = DeviceHelper.GetInstance().PlcDrives[deviceItem.Protocol];
                    // For drivers other than the OPC UA and OPC DA devices, a DefaultCommWay
                    // attribute supplies defaults. The TCP port is copied when both the chosen and
                    // the default comm way are TCP, serial settings when neither is, and nothing
                    // when they differ. Sharing flags and IsDefined are set only when the
                    // attribute is present.
                    if (driverType != null && driverType != typeof(SCADA.OpcUa.OpcUaDevice) && driverType != typeof(SCADA.OpcDa.OpcDaDevice))
                    {
                        Type commType = DeviceHelper.GetInstance().CommWays[deviceItem.CommWay];
                        if (driverType.GetCustomAttributes(typeof(DefaultCommWayAttribute), false).FirstOrDefault() is DefaultCommWayAttribute t)
                        {
                            if (DeviceHelper.CommWayIsTcp(commType) && DeviceHelper.CommWayIsTcp(t.CommType))
                            {
                                ((SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.TcpCommConfigViewModel)deviceItem.ComInfo).Port = t.Port;
                            }
                            else if (!DeviceHelper.CommWayIsTcp(commType) && !DeviceHelper.CommWayIsTcp(t.CommType))
                            {
                                ((SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel)deviceItem.ComInfo).BaudRate = t.BaudRate;
                                ((SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel)deviceItem.ComInfo).Parity = t.Parity;
                                ((SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel)deviceItem.ComInfo).DataBits = t.DataBits;
                                ((SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel)deviceItem.ComInfo).StopBits = t.StopBits;
                            }
                            deviceItem.ComInfo.CanShare = t.CanShare;
                            deviceItem.ComInfo.ShareComm = t.CanShare;
                            deviceItem.IsDefined = CheckDeviceDefine(deviceItem.DeviceType);
                        }
                    }
                    // The lists are changed through the dispatcher so the bound collections are
                    // updated on the UI thread; the callback then returns true.
                    Dispatcher.Invoke(() =>
                    {
                        if (null != copySource)
                        {
                            var index = Devices.IndexOf(copySource);
                            Devices.Insert(index + 1, deviceItem);
                            var displayIndex = this.DisplayDevices.IndexOf(copySource);
                            this.DisplayDevices.Insert(displayIndex + 1, deviceItem);
                        }
                        else
                        {
                            Devices.Add(deviceItem);
                            this.DisplayDevices.Add(deviceItem);
                        }
                    });
                    return true;
                });
            }
            else
            {
                // The clone gets a fresh UID and the next DeviceID not already used. Its
                // description and its IP address or port name are incremented with an empty list
                // of taken values, so they are not compared with other devices.
                var srcDeviceItem = copySource;
                var cloneItem = copySource.Clone<DeviceConfigViewModel>();
                cloneItem.ComInfoStr = srcDeviceItem.ComInfoStr;
                cloneItem.UID = Guid.NewGuid().ToString();
                cloneItem.DeviceID = StringHelper.Increase(srcDeviceItem.DeviceID, Devices.Select(t => t.DeviceID), 1);
                cloneItem.Desc = StringHelper.Increase(srcDeviceItem.Desc, new List<string>());
                if (cloneItem.ComInfo is SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.TcpCommConfigViewModel tcpConfig)
                {
                    tcpConfig.IPAddress = StringHelper.Increase(tcpConfig.IPAddress, new List<string>());
                    tcpConfig.CanShare = srcDeviceItem.ComInfo.CanShare;
                }
                else if (cloneItem.ComInfo is SCADA_DAQ.Plugin.MachineUI.Config.CommConfig.SerialCommConfigViewModel serialConfig)
                {
                    serialConfig.PortName = StringHelper.Increase(serialConfig.PortName, new List<string>());
                    serialConfig.CanShare = srcDeviceItem.ComInfo.CanShare;
                }

                cloneItem.IsDefined = CheckDeviceDefine(cloneItem.DeviceType);
                // The clone is inserted right after its source in both lists, so it appears next
                // to the source whether or not a filter is active.
                var srcIndex = Devices.IndexOf(copySource);
                Devices.Insert(srcIndex + 1, cloneItem);
                var displayIndex = this.DisplayDevices.IndexOf(copySource);
                this.DisplayDevices.Insert(displayIndex + 1, cloneItem);

                this.SelectedItem = cloneItem;
                var index = Devices.IndexOf(cloneItem);
                // The clone is marked unmodified after it is inserted into the lists.
                cloneItem.IsModified = false;
                // Scrolls so the clone appears about five rows down. Example: a clone at index 12
                // scrolls to row 7, and one at index 3 scrolls to row 0.
                if (index < 5)
                {
                    this.ScrollTo(0);
                }
                else
                {
                    this.ScrollTo(index - 5);
                }
                this.SelectedItem = cloneItem;
            }
        }

        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            try
            {
                await ImportData(e.OpenFileName);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        private void Btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Enables every device in Devices, including those hidden by the group filter.
            foreach (var device in Devices)
            {
                device.IsEnable = true;
            }
        }

        private void Btn_UnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Disables every device in Devices, including those hidden by the group filter.
            foreach (var device in Devices)
            {
                device.IsEnable = false;
            }
        }
        /// <summary>
        /// 初始化group
        /// </summary>
        public override void OnInitGroup()
        {
            // Collects the distinct group names in the order each first appears, then applies the
            // current selection.
            var groups = Devices.ToLookup(t => t.GroupName).Select(t => t.Key);
            InitGroupFilter(groups);
            this.OnGroupFilterChange(this.SelectedGroups);
        }

        /// <summary>
        /// 向下移动
        /// </summary>
        public override void MoveDown()
        {
            if (null != Devices)
            {
                if (this.GetCurrentItem() is DeviceConfigViewModel item)
                {
                    // A selected device is processed in reverse SelectedItems order and moves down
                    // one place only if the next index is below the grid's item count. With no
                    // selection, the method returns before base.MoveDown when the current device
                    // is last or not found.
                    var moveIndex = Devices.IndexOf(item);
                    if (this.SelectedItems.Count > 0)
                    {

                        for (int i = this.SelectedItems.Count - 1; i >= 0; i--)
                        {
                            var selectedItem = this.SelectedItems[i] as DeviceConfigViewModel;
                            var index = Devices.IndexOf(selectedItem);
                            if (index + 1 < Items.Count)
                            {
                                Devices.Move(index, index + 1);
                            }
                        }
                    }
                    else
                    {
                        if (moveIndex + 1 >= Items.Count || moveIndex < 0) return;
                        Devices.Move(moveIndex, moveIndex + 1);
                    }
                }
            }
            base.MoveDown();
        }
        /// <summary>
        /// 上移动
        /// </summary>
        public override void MoveUp()
        {
            if (null != Devices)
            {
                if (this.GetCurrentItem() is DeviceConfigViewModel item)
                {
                    // Returns before base.MoveUp when the current device is first or not in
                    // Devices. Otherwise each selected device above index 0 moves up one place, in
                    // SelectedItems order.
                    var moveIndex = Devices.IndexOf(item);
                    if (moveIndex <= 0) return;
                    if (this.SelectedItems.Count > 0 && moveIndex > 0)
                    {
                        foreach (var selectedItem in this.SelectedItems)
                        {
                            // The index is looked up in Devices, the same list the move acts on.
                            var index = Devices.IndexOf(selectedItem as DeviceConfigViewModel);
                            if (index > 0)
                            {
                                Devices.Move(index, index - 1);
                            }
                        }
                    }
                    else
                    {
                        Devices.Move(moveIndex, moveIndex - 1);
                    }
                }
            }
            base.MoveUp();
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Checks the whole Devices list, not just the filtered rows. A non-empty message is
            // shown in a box; otherwise a success toast appears with a duration argument of 1000.
            var errorResult = this.DeviceCfgViewModel.DeviceConfigCheck(Devices, "");
            if (!string.IsNullOrEmpty(errorResult))
            {
                MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, errorResult);
            }
            else
            {
                (System.Windows.Application.Current as IApp).ShowToast("当前页面无错误", ControlStyle.Success, 1000);
            }

        }

        public override void OnSave()
        {
            // Clears the modified flags of the shown start-value rows before the base save, so
            // they no longer count as edited afterwards.
            if (this.DG_RegDefault.ItemsSource is List<RegAnnotationExViewModel> registList)
            {
                foreach (var item in registList)
                {
                    item.IsModified = false;
                }
            }
            base.OnSave();
        }

        public override void Dispose()
        {
            // Empties and drops the display list; Devices, which belongs to the config, is left
            // intact.
            DisplayDevices.Clear();
            DisplayDevices = null;
        }

        #endregion


    }
}
