/*
 * Shows an editor for the device configuration file. It loads the file into an editable view
 * model, shows a tree of configuration sections, and places an editing grid in the main area for
 * whichever section is picked. Reload reads DeviceCfg from disk, builds DeviceCfgViewModel plus an
 * OriginalDevcieCfg snapshot, hooks the change handlers and builds the tree; each tree click sets
 * CurrentSelectedItem, which picks or reuses a grid from gridBuff. Edits raise PropertyChanged and
 * CollectionChanged events that set IsValueChanged and mark devices new or modified against the
 * snapshot. Save checks the model off the UI thread, then SaveChecked removes deleted items and
 * writes the file; the toolbar adds restart, import, remote upload and comparison, and a read-only
 * lock on the file.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SCADA.Attr;
using SCADA.BarcodeReader;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonCtrl.WpfWindow;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Consts;
using SCADA.DataDictionary;
using SCADA_DAQ.Plugin.Core.RemoteFileManage;
using SCADA_DAQ.Plugin.CoreUI;
using SCADA_DAQ.Plugin.CoreUI.RemoteFileManage;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.BarcodeConfig;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Plugin.Machine.ExTool;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using SCADA_DAQ.Plugin.MachineUI.AccountManagement;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.DatabaseSync;
using SCADA_DAQ.Plugin.MachineUI.Config.HDA;
using SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard;
using SCADA_DAQ.Plugin.MachineUI.Config.WebHook;
using SCADA_DAQ.Plugin.MachineUI.DataDictionary;
using SCADA_DAQ.Plugin.MachineUI.DataTransmit;
using SCADA_DAQ.Plugin.MachineUI.PlcDebug;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctFrmDeviceConfig.xaml 的交互逻辑
    /// </summary>
    [UctMenu("设备配置", Icon = "设备")]
    public partial class UctFrmDeviceConfig :
        BaseUctFrm
    {
        /// <summary>
        /// Keys into gridBuff for the alarm-code, data-transmit, annotation-group list and
        /// mini-board grids; the other sections use string keys written inline in the
        /// CurrentSelectedItem setter.
        /// </summary>
        private const string ALARMCODE = "AlarmCode";
        private const string DATATRANSMITTASKS = "TataTransmitTasks";
        private const string ANNOTATIONGROUP = "AnnotationGroup";
        private const string MINIBOARD = "MiniBoard";
        /// <summary>
        /// Remote-file preview opened by PerConfig_Click, kept in a field so
        /// Vm_DownloadFileCompleted can close it after a downloaded configuration is accepted.
        /// </summary>
        private UctRemoteFilePerview filesPerview;
        /// <summary>
        /// Running application, taken from Application.Current in the constructor; its
        /// SystemConfig.DeviceCfgFile is the one configuration path this screen reads, writes,
        /// locks, uploads and compares.
        /// </summary>
        private IApp app;
        /// <summary>
        /// Default view over the device-type list Lst_Device; it groups by CompanyName, filters
        /// through DeviceFilter and is refreshed on each change to the filter text.
        /// </summary>
        private ICollectionView deviceCollectionView;
        /// <summary>
        /// Backing field for CurrentSelectedItem: the collection or view model of the section
        /// picked in the tree.
        /// </summary>
        private object _CurrentSelectedItem;
        private object updateFileInfo;
        /// <summary>
        /// Backing field for DG_Grid; it is written through the property so the
        /// SelectedCellsChanged handler moves with the visible grid.
        /// </summary>
        private SmartGrid _dg_Grid;

        public static readonly ICommand SaveCommand = ApplicationCommands.Save;

        private ToolBarButton configLockBtn { get; set; } = new ToolBarButton();

        /// <summary>
        /// The section shown in the main area. Setting a different object picks a grid by that
        /// object's runtime type, then wires the grid's Restore callback, raises PropertyChanged
        /// and shows the grid's group filter. The comparison is by reference, so assigning the same
        /// collection again does nothing. The account nodes pass a fresh AccountGroupViewModel or
        /// AccountViewModel on each click, so every click goes through and only the type matters
        /// there.
        /// </summary>
        public object CurrentSelectedItem
        {
            get
            {
                return _CurrentSelectedItem;
            }
            set
            {
                if (value != _CurrentSelectedItem)
                {
                    _CurrentSelectedItem = value;

                    // Each branch builds its grid on first use and stores it under a fixed key, so
                    // returning to a section shows the same grid instance; the instrument and
                    // database-sync branches build a new grid on every selection instead.
                    if (_CurrentSelectedItem is ObservableCollection<DeviceConfigViewModel>)
                    {
                        if (!gridBuff.TryGetValue("Device", out var grid))
                        {
                            grid = new UctDeviceItemDataGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff["Device"] = grid;
                        }

                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<InstrumentConfigViewModel>)
                    {
                        // Not cached: the grid wraps whichever instrument collection was assigned
                        // and receives the annotation groups alongside it.
                        DG_Grid =
                            new UctInstrumentDataGrid(
                                (ObservableCollection<InstrumentConfigViewModel>)_CurrentSelectedItem,
                                DeviceCfgViewModel.AnnotationGroups,
                                IsReadOnly);
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<AnnotationGroupViewModel>)
                    {
                        if (!gridBuff.TryGetValue(ANNOTATIONGROUP, out var grid))
                        {
                            grid = new UctAnnotationGroupDataGrid(
                               DeviceCfgViewModel.Devices,
                               ((ObservableCollection<AnnotationGroupViewModel>)_CurrentSelectedItem),
                               IsReadOnly);

                            gridBuff[ANNOTATIONGROUP] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is AnnotationGroupViewModel annotation)
                    {
                        // An annotation group edits registers of the device whose UID equals
                        // TargetDeviceID; when no device matches, the message below is shown and
                        // DG_Grid keeps the previous grid.
                        var targetDevice = DeviceCfgViewModel.Devices
                                                             .OfType<DeviceConfigViewModel>()
                                                             .FirstOrDefault(t => t.UID == annotation.TargetDeviceID);
                        if (targetDevice != null)
                        {
                            // Cached per group name; a group named "Line1" is stored as
                            // "AnnotationGroup_Line1", so a renamed group gets a new grid the next
                            // time it is selected.
                            var id = $"AnnotationGroup_{annotation.GroupName}";
                            
                            if (!gridBuff.TryGetValue(id, out var grid))
                            {
                                grid = new UctAnnotationDataGrid(DeviceCfgViewModel, targetDevice, annotation, IsReadOnly)
                                {
                                    ExportSheetName = annotation.GroupName,
                                };
                                gridBuff[id] = grid;
                            }
                            DG_Grid = grid;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, $"注释【{annotation.GroupName}】的目标设备不存在,请绑定目标设备");
                        }
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<BarcodeReaderConfigViewModel>)
                    {
                        if (!gridBuff.TryGetValue("BarcodeReader", out var grid))
                        {
                            grid = new UctBarcodeReaderDataGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff["BarcodeReader"] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<DatabaseResourceViewModel>)
                    {
                        if (!gridBuff.TryGetValue("DatabaseResource", out var grid))
                        {
                            grid = new UctDataBaseResourceDataGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff["DatabaseResource"] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<HDATaskConfigViewModel>)
                    {
                        if (!gridBuff.TryGetValue("HDATask", out var grid))
                        {
                            grid = new UctHDATaskDataGrid(DeviceCfgViewModel);

                            gridBuff["HDATask"] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<DataSyncConfigViewModel>)
                    {
                        DG_Grid = new UctDatabaseSyncDataGrid(DeviceCfgViewModel);
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<WebHookTaskConfigViewModel>)
                    {
                        if (!gridBuff.TryGetValue("WebHookTask", out var grid))
                        {
                            grid = new UctWebHookTaskDataGrid(DeviceCfgViewModel);

                            gridBuff["WebHookTask"] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<DictionaryItemViewModel>)
                    {
                        if (!gridBuff.TryGetValue("Dictionary", out var grid))
                        {
                            grid = new UctDataDicGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff["Dictionary"] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<AlarmCodeModel>)
                    {
                        if (!gridBuff.TryGetValue(ALARMCODE, out var grid))
                        {
                            grid = new UctAlarmCodeGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff[ALARMCODE] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<DataTransmitItemConfigViewModel>)
                    {
                        if (!gridBuff.TryGetValue(DATATRANSMITTASKS, out var grid))
                        {
                            grid = new UctDataTransmitDataGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff[DATATRANSMITTASKS] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<RobotConfigViewModel>)
                    {
                        if (!gridBuff.TryGetValue("robots", out var grid))
                        {
                            grid = new MachineUI.ConfigView.MsgRobotView.UctMsgRobot(DeviceCfgViewModel, IsReadOnly);

                            gridBuff["robots"] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is AccountGroupViewModel)
                    {
                        // The clicked object is an empty view model, so the grid is built from
                        // DeviceCfgViewModel and only the type chooses the branch.
                        var key = "AccountGroup";
                        if (!gridBuff.TryGetValue(key, out var grid))
                        {
                            grid = new UctAccountGroupDataGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff["AccountGroup"] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is AccountViewModel)
                    {
                        var key = "AccountData";
                        if (!gridBuff.TryGetValue(key, out var grid))
                        {
                            grid = new UctAccountDataGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff[key] = grid;
                        }
                        DG_Grid = grid;
                    }
                    else if (_CurrentSelectedItem is ObservableCollection<MiniBoardConfigViewModel>)
                    {
                        var key = MINIBOARD;
                        if (!gridBuff.TryGetValue(key, out var grid))
                        {
                            grid = new MachineUI.ConfigView.MiniBoard.UctMiniBoardDataGrid(DeviceCfgViewModel, IsReadOnly);

                            gridBuff[key] = grid;
                        }
                        DG_Grid = grid;
                    }

                    (DG_Grid as BaseEditGrid).Restore = RestoreItem;


                    // Raised only after DG_Grid has been replaced, so listeners already find the
                    // new grid in MainContent.
                    OnPropertyChanged("CurrentSelectedItem");

                    // The current IsReadOnly is pushed to the grid on each selection, because a
                    // cached grid was built under whatever read-only state held when it was first
                    // created.
                    var grid1 = DG_Grid as BaseEditGrid;
                    if (grid1 != null)
                    {
                        this.Sp_GroupFilter.Content = grid1.GroupFilter;
                        grid1.IsReadOnly = IsReadOnly;
                    }
                    else
                    {
                        this.Sp_GroupFilter.Content = null;
                    }

                }
            }
        }

        /// <summary>
        /// The grid shown in MainContent. Setting it moves the SelectedCellsChanged subscription
        /// from the old grid to the new one, so a cached grid that is hidden no longer restarts the
        /// debounce timer and only the visible grid drives the up/down enablement.
        /// </summary>
        private SmartGrid DG_Grid
        {
            get { return _dg_Grid; }
            set
            {
                if (value != DG_Grid)
                {
                    if (_dg_Grid != null)
                    {
                        _dg_Grid.SelectedCellsChanged -= DG_Grid_SelectedCellsChanged;
                    }

                    // Replacing MainContent's content is what actually swaps the grid on screen.
                    _dg_Grid = value;

                    MainContent.Content = _dg_Grid;


                    _dg_Grid.SelectedCellsChanged += DG_Grid_SelectedCellsChanged;
                }

            }
        }

        /// <summary>
        /// Set by CheckIsCanMove and read by the CanExecute of the down and up toolbar commands;
        /// both start false, so the arrows stay disabled until a row is current.
        /// </summary>
        private bool CanMoveToNext { get; set; } = false;
        private bool CanMoveToPer { get; set; } = false;

        /// <summary>
        /// Configuration model read from DeviceCfgFile by Reload; both view models are loaded from
        /// it, and RestoreItem copies original values back out of it.
        /// </summary>
        private DeviceCfg DeviceCfg = new DeviceCfg();//PLC  配置

        /// <summary>
        /// Grids already built, keyed by section; filled by the CurrentSelectedItem setter, cleared
        /// by Reload and disposed by CloseThis.
        /// </summary>
        private Dictionary<string, BaseEditGrid> gridBuff = new Dictionary<string, BaseEditGrid>();
        /// <summary>
        /// Editable model bound to the grids; replaced on every Reload and set to null by
        /// CloseThis.
        /// </summary>
        private DeviceCfgViewModel DeviceCfgViewModel { get; set; }
        /// <summary>
        /// Second view model loaded from the same DeviceCfg, used only for comparison:
        /// Item_PropertyChanged matches devices and barcode readers against it by UID, and
        /// SaveChecked reloads it after a successful write.
        /// </summary>
        private DeviceCfgViewModel OriginalDevcieCfg { get; set; }

        public DelegateCommand UpCommand { get; set; }
        /// <summary>
        /// Debounce for selection changes: each SelectedCellsChanged restarts this 50 ms one-shot
        /// timer, so a burst of changes yields one CheckIsCanMove call 50 ms after the last.
        /// Elapsed runs on a thread-pool thread, hence the Dispatcher call in its handler.
        /// </summary>
        System.Timers.Timer cellChangeDelayTimer = new System.Timers.Timer(50) { AutoReset = false };
        /// <summary>
        /// The check-and-save work started by the latest Save call.
        /// </summary>
        private Task savingTask = Task.CompletedTask;


        /// <summary>
        /// Builds the toolbar, starts loading the configuration, then fills the device-type list
        /// and the lock button. Reload is async void, so it returns at its first await and the rest
        /// of this constructor runs while the file is still loading. After whatever the base adds,
        /// the toolbar holds copy, up, down, import, save, compare, restart, debug, upload, remote
        /// view and lock, in that order.
        /// </summary>
        public UctFrmDeviceConfig()
        {
            InitializeComponent();
            // The cast yields null when the application does not implement IApp; later members
            // reach SystemConfig through this field.
            app = System.Windows.Application.Current as IApp;
            this.Closed += UctFrmDeviceConfig_Closed;
            // The base Add action creates a new row in whichever grid is current.
            OnAdd = o =>
             {
                 ((BaseEditGrid)DG_Grid).CreateNew();
             };
            // * 这个是增加的按钮
            ToolBarButton bt1 = new ToolBarButton { ButtonKind = ButtonKind.复制, Command = new DelegateCommand(o1 => { ((BaseEditGrid)DG_Grid).Copy(); }, o => { return DG_Grid?.GetCurrentItem() != null && (int)AccessType >= (int)AccessTypes.ReadWrite; }) };
            // Copy, up and down require AccessType at least ReadWrite, compared as integer values
            // of AccessTypes; copy also needs a current row, and up/down need the flags kept by
            // CheckIsCanMove.
            this.ToolBar.Items.Add(bt1);
            // * 这个是上移
            ToolBarButton btnUp = new ToolBarButton { ButtonKind = ButtonKind.上移, Command = new DelegateCommand(o1 => { MoveUp(); }, o => { return this.CanMoveToPer && (int)AccessType >= (int)AccessTypes.ReadWrite; }) };
            // * 这个是下移
            ToolBarButton btnDown = new ToolBarButton { ButtonKind = ButtonKind.下移, Command = new DelegateCommand(o1 => { MoveDown(); }, o => { return this.CanMoveToNext && (int)AccessType >= (int)AccessTypes.ReadWrite; }) };
            // Compare: writes the running service's configuration to a temp file with
            // SaveRunConfig and opens it beside the configuration file on disk.
            ToolBarButton bt6 = new ToolBarButton
            {
                ButtonKind = ButtonKind.下移,
                Command = new DelegateCommand
                ( o =>
                {
                    var s1 = SaveRunConfig();
                    CompareHelper.CompareFile("运行值", s1, "配置值", this.app.SystemConfig.DeviceCfgFile);
                },o => { return true; }),
                Icon = NormalIcon.CreateIcon("Material.FileCompare"),
                Title="比较"
            };
            // * 这个是保存的按钮
            ToolBarButton bt2 = new ToolBarButton { ButtonKind = ButtonKind.保存, Command = System.Windows.Input.ApplicationCommands.Save };
            // Save, import and restart take IsEnabled from the element at index 1 of the toolbar
            // as it stands now, so they follow that element's enabled state.
            bt2.SetBinding(ToolBarButton.IsEnabledProperty, new Binding("IsEnabled") { Source = this.ToolBar.Items[1] });
            // * 这个是导入的按钮;
            ToolBarOpenFile bt3 = new ToolBarOpenFile { FileType = SCADA.CommonLib.FileType.Excel07 };
            bt3.SetBinding(ToolBarOpenFile.IsEnabledProperty, new Binding("IsEnabled") { Source = this.ToolBar.Items[1] });
            // The import result goes into whichever grid is current when the file is chosen.
            bt3.Click += ImportButton_Click;


            this.ToolBar.Items.Add(btnUp);
            this.ToolBar.Items.Add(btnDown);
            this.ToolBar.Items.Add(bt3);
            this.ToolBar.Items.Add(bt2);
            this.ToolBar.Items.Add(bt6);
            // Routes ApplicationCommands.Save, which the save button uses, to Save(), and enables
            // it only with ReadWrite access or above.
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Save, (s, e) => { Save(); },
                                             (s, e) => { e.CanExecute = (int)AccessType >= (int)AccessTypes.ReadWrite; }));

            ToolBarButton btn1 = new ToolBarButton { ButtonKind = ButtonKind.重启, Title = "重启服务" };
            btn1.SetBinding(ToolBarButton.IsEnabledProperty, new Binding("IsEnabled") { Source = this.ToolBar.Items[1] });
            // Only a full restart is offered from this button; the flag chooses between it and a
            // hot reload.
            btn1.Click += (s, e) => { Restart(false); };
            this.ToolBar.Items.Add(btn1);

            ToolBarButton btn2 = new ToolBarButton { ButtonKind = ButtonKind.下载, Title = "调试", Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Bandage } };
            // Opens the HMI debug screen in its own window with this screen's access level and
            // closes the debug form when that window closes.
            btn2.Click += (s, e) =>
            {
                WrapWindow wrap = new WrapWindow();
                var debugFrm = new UctFrmHMIDebug() { AccessType = this.AccessType };
                wrap.Content = debugFrm;
                wrap.Closed += (s1, e1) => { debugFrm.Close(); };
                wrap.Show();
            };
            this.ToolBar.Items.Add(btn2);

            Reload();

            // Hooked after Reload has started; the timer only fires once a grid raises
            // SelectedCellsChanged.
            this.cellChangeDelayTimer.Elapsed += CellChangeDelayTimer_Elapsed;

            ToolBarButton btn3 = new ToolBarButton { ButtonKind = ButtonKind.上传, Title = "上传" };
            btn3.Click += UploadConfig_Click;
            this.ToolBar.Items.Add(btn3);

            ToolBarButton btn4 = new ToolBarButton { ButtonKind = ButtonKind.查询, Title = "查看云配置" };
            btn4.Click += PerConfig_Click;
            this.ToolBar.Items.Add(btn4);

            // Device types are ordered by their company's rank in CompanySortDic; companies
            // missing from it get int.MaxValue and sort after every ranked company, so ranks 1 and
            // 2 come first and an unlisted company last.
            var plcTypes = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().PlcDrives.Values.ToList());

            Lst_Device.ItemsSource = plcTypes.OrderBy(t =>
            {
                if (SCADA.Consts.CompanyNames.CompanySortDic.TryGetValue(t.CompanyName, out var sort))
                {
                    return sort;
                }
                return int.MaxValue;
            });
            // Grouping and filtering are set on the default view of this ItemsSource, which is the
            // view the list displays.
            deviceCollectionView = CollectionViewSource.GetDefaultView(Lst_Device.ItemsSource);
            deviceCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("CompanyName"));
            deviceCollectionView.Filter = DeviceFilter;


            configLockBtn.Click += ConfigLockBtn_Click;
            this.ToolBar.Items.Add(configLockBtn);
            // Sets the lock button's look from the file's current read-only attribute.
            LockStatusUpdate();
        }

        private void ConfigLockBtn_Click(object sender, RoutedEventArgs e)
        {
            UpdateConfigState();
        }

        /// <summary>
        /// Mirrors the configuration file's read-only attribute on the lock button: read-only shows
        /// the warning style and lock icon, writable shows the open lock. When the file does not
        /// exist the button is left as it is.
        /// </summary>
        private void LockStatusUpdate()
        {
            if (File.Exists(app.SystemConfig.DeviceCfgFile))
            {
                FileInfo fileinfo = new FileInfo(app.SystemConfig.DeviceCfgFile);
                if (fileinfo.IsReadOnly)
                {
                    this.configLockBtn.Icon = new PackIconMaterial { Kind = PackIconMaterialKind.LockAlert };
                    this.configLockBtn.ButtonStyle = ControlStyle.Warning;
                    this.configLockBtn.Title = "锁定";
                }
                else
                {
                    this.configLockBtn.Icon = new PackIconMaterial { Kind = PackIconMaterialKind.LockOpenVariant };
                    this.configLockBtn.Title = "解锁";
                }
            }
        }

        /// <summary>
        /// Flips the read-only attribute of the configuration file on disk and redraws the lock
        /// button; nothing happens if the file is missing. The attribute lives on the file itself,
        /// so it outlasts this screen.
        /// </summary>
        private void UpdateConfigState()
        {
            if (File.Exists(app.SystemConfig.DeviceCfgFile))
            {
                FileInfo fileinfo = new FileInfo(app.SystemConfig.DeviceCfgFile);
                fileinfo.IsReadOnly = !fileinfo.IsReadOnly;
                this.LockStatusUpdate();
            }
        }

        /// <summary>
        /// Keeps a device type when its Name, Description or CompanyName contains the filter text,
        /// using ordinal, case-sensitive string.Contains. An empty filter matches every type with
        /// at least one non-null field; a null field counts as no match, and objects that are not
        /// ClassInfo are hidden.
        /// </summary>
        private bool DeviceFilter(object obj)
        {
            if (obj is ClassInfo classDesc
                && (classDesc.Name?.Contains(Txt_DeviceFilter.Text) == true
                    || classDesc.Description?.Contains(Txt_DeviceFilter.Text) == true
                    || classDesc.CompanyName?.Contains(Txt_DeviceFilter.Text) == true))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 重启
        /// </summary>
        private async void Restart(bool isHotRestart)
        {
            // Yes saves and then restarts; a failed save leaves the service running. No drops the
            // edits and restarts. Cancel, or closing the box, leaves the service running.
            if (this.IsValueChanged)
            {
                var result = System.Windows.MessageBox.Show("数据已经修改,是否保存后重启服务。\r\n 是  将保存数据并重启服务\r\n 否 将放弃数据并重启服务 \r\n 取消将不重启服务", "警告", MessageBoxButton.YesNoCancel);
                // Yes and No both lead to the restart; only Yes saves first.
                if (result == MessageBoxResult.Yes || result == MessageBoxResult.No)
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // Save is async void but assigns savingTask before its first await, so
                        // awaiting it waits for the check and the write. If Save returned early
                        // because a cell was still being edited, savingTask is the earlier
                        // completed task and IsValueChanged is still set, so the restart is
                        // abandoned.
                        Save();
                        await savingTask;
                        if (this.IsValueChanged)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            // The restart runs on a background task so the busy animation keeps drawing; hiding it
            // afterwards goes through the Dispatcher because the task is off the UI thread.
            this.AnimationConfig.Show();
            this.AnimationConfig.MsgContent = "正在重启,请稍后";
            Task.Factory.StartNew(() =>
            {
                if (isHotRestart)
                {
                    MachineServer.GetInstance().HotReload();
                }
                else
                {
                    MachineServer.GetInstance().Restart();
                }

                this.Dispatcher.Invoke(() =>
                {
                    this.AnimationConfig.Hide();
                });
            });
        }

        /// <summary>
        /// After a move the current row has a new index, so the flags are recomputed at once
        /// instead of waiting for the debounce timer.
        /// </summary>
        private void MoveUp()
        {
            DG_Grid?.MoveUp();
            CheckIsCanMove();
        }
        private void MoveDown()
        {
            DG_Grid?.MoveDown();
            CheckIsCanMove();
        }

        /// <summary>
        /// Lists configuration files stored remotely for this product and shows them in a preview
        /// window. Each entry downloads straight over the local configuration path and gets a
        /// compare command; the download handlers are removed when the preview closes. A null
        /// result from the query ends here with nothing shown.
        /// </summary>
        private async void PerConfig_Click(object sender, RoutedEventArgs e)
        {
            this.AnimationConfig.Show();
            RemoteFileManageHelper remoteFileHelper = new RemoteFileManageHelper()
            {
                RuntimeApp = this.app
            };
            var files = await remoteFileHelper.QueryFileList(new FileManageQuery()
            {
                FileKind = Core.RemoteFileManage.RemoteFileKind.设备配置文件,
                AppName = this.app.RuntimeInfo.ProductId
            });
            this.AnimationConfig.Hide();
            if (files == null)
            {
                return;
            }
            List<FileManageViewModel> fileViewModels = new List<FileManageViewModel>();
            foreach (var file in files)
            {
                FileManageViewModel vm = new FileManageViewModel(app);
                vm.Load(file);
                // Stored as a full path so Vm_DownloadFileCompleted can recognise this download by
                // comparing its UserState with the same full path.
                vm.DownLoadSavePath = Path.GetFullPath(this.app.SystemConfig.DeviceCfgFile);
                fileViewModels.Add(vm);
                vm.BeginDownLoad += Vm_BeginDownLoad;
                vm.DownloadProgressChanged += Vm_DownloadProgressChanged;
                vm.DownloadFileCompleted += Vm_DownloadFileCompleted;
                // Each entry's compare command runs a three-way comparison against that entry's
                // remote file.
                vm.CompareCommand = new DelegateCommand(o =>
                 {
                     CloudCompare(vm);
                 }, o => { return true; })
                {
                    Title = "比较"
                };
            }
            filesPerview = new UctRemoteFilePerview() { DataContext = fileViewModels };
            // Detaching here ends the subscriptions each entry holds to this screen's handlers
            // once the preview is gone.
            filesPerview.Closed += (e1, s1) =>
            {
                foreach (var file in fileViewModels)
                {
                    file.BeginDownLoad -= Vm_BeginDownLoad;
                    file.DownloadProgressChanged -= Vm_DownloadProgressChanged;
                    file.DownloadFileCompleted -= Vm_DownloadFileCompleted;
                }
            };
            this.ShowChildWindow(filesPerview, "服务器文件");
        }

        /// <summary>
        /// Only a finished download to the configuration path offers to reload. Closing this screen is how
        /// the new file gets loaded, because it is read again when the screen reopens.
        /// </summary>
        private void Vm_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var vm = (FileManageViewModel)sender;
            // Interpolation turns a null UserState into an empty string, which never equals the
            // configuration path, so such a completion only hides the animation.
            var path = $"{e.UserState}";
            this.Dispatcher.Invoke(() =>
            {
                this.AnimationConfig.Hide();
                // The reload offer needs a download that neither failed nor was cancelled and that
                // targeted the configuration path; the screen is not reloaded in place.
                if (e.Error == null && !e.Cancelled && path == Path.GetFullPath(this.app.SystemConfig.DeviceCfgFile)
                    && System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "配置下载完成,是否重新加载配置?点击\"是\"页面将关闭,关闭后重新打开加载配置,点击\"否\"不加载配置,等重启时加载", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The preview is closed first, then this screen is closed through the main
                    // window.
                    filesPerview.OnClose.Invoke();
                    (System.Windows.Application.Current.MainWindow as BaseMainWindow).CloseChild(this);
                }
            });
        }

        private void Vm_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Fraction of bytes received shown as a percentage: 512 of 2048 bytes gives 0.25,
            // which "P" formats as 25 % with two decimals in the current culture.
            this.AnimationConfig.MsgContent = "正在下载 " + (e.BytesReceived * 1.0 / e.TotalBytesToReceive).ToString("P");
        }

        private void Vm_BeginDownLoad(object sender, EventArgs e)
        {
            this.AnimationConfig.Show();
        }

        /// <summary>
        /// Uploads the saved configuration file. It refuses while edits are unsaved, asks before
        /// uploading a configuration that has simulated devices or barcode readers, and skips the
        /// upload when the newest remote file has the same MD5 as the local file. Otherwise it asks
        /// for a file group and a remark, saves again with that remark and starts the upload.
        /// </summary>
        private async void UploadConfig_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValueChanged)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, "修改尚未保存,请保存后上传", "警告", MessageBoxButton.OK);
                return;
            }

            // Checked on DeviceCfg, the loaded model; with no unsaved edits it holds the same
            // devices as the edited view model.
            if (this.DeviceCfg.Devices.Any(t => t.Simulated) || this.DeviceCfg.BarcodeReaders.Any(t => t.Simulated))
            {
                if (MessageBox.Show(System.Windows.Application.Current.MainWindow, "当前配置中有模拟设备,是否继续上传?", "提醒", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }

            this.AnimationConfig.Show();
            RemoteFileManageHelper remoteFileHelper = new RemoteFileManageHelper()
            {
                RuntimeApp = this.app
            };
            // The busy animation stays up during this query and the local MD5 calculation below.
            var files = await remoteFileHelper.QueryFileList(new FileManageQuery()
            {
                FileKind = Core.RemoteFileManage.RemoteFileKind.设备配置文件,
                AppName = this.app.RuntimeInfo.ProductId
            });
            var filePath = this.app.SystemConfig.DeviceCfgFile;
            var localFileMd5 = MD5Helper.GetFileMD5(filePath);
            this.AnimationConfig.Hide();
            // Only the last entry of the returned list is compared; a null or empty list gives
            // null here, which differs from a real hash, so the upload goes on.
            if (files?.LastOrDefault()?.MD5 == localFileMd5)
            {
                this.app?.ShowToast("当前文件已上传请勿重复上传");
                return;
            }
            // The group starts from a fixed default name and the remark from the project's current
            // remark.
            AutoViewProperty<string> filegropuProperty = new AutoViewProperty<string>()
            {
                Value = "默认组",
                DisplayName = "文件组"
            };
            AutoViewProperty<string> fileRemark = new AutoViewProperty<string>()
            {
                Value = this.DeviceCfgViewModel.ProjectInfo.Remark,
                DisplayName = "文件备注"
            };
            var view = new AutoView(new List<AutoViewProperty> { filegropuProperty, fileRemark });
            // The callback returns true only once the upload has started. The configuration is
            // saved with the new remark before the remark is checked, so an empty remark still
            // writes the file but starts no upload.
            this.ShowChildWindow(view, "准备上传文件", () =>
            {
                this.DeviceCfgViewModel.ProjectInfo.Remark = fileRemark.Value;
                if (DeviceCfgViewModel.Save(out var msg))
                {
                    if (!string.IsNullOrEmpty(fileRemark.Value))
                    {
                        // These handlers are attached to the helper created for this upload only.
                        remoteFileHelper.UploadFileCompleted += RemoteFileHelper_UploadFileCompleted;
                        remoteFileHelper.UploadProgressChanged += RemoteFileHelper_UploadProgressChanged;
                        // Uploads the file just written by the Save call above, so the remote copy
                        // carries the new remark.
                        remoteFileHelper.UpLoadFile(filePath, Core.RemoteFileManage.RemoteFileKind.设备配置文件, fileRemark.Value, filegropuProperty.Value);

                        this.AnimationConfig.Show();
                        return true;
                    }
                    this.app?.ShowToast("文件备注不能为空");
                    return false;
                }
                this.app?.ShowToast("设备配置保存失败 \r\n " + msg);
                return false;
            });
        }

        /// <summary>
        /// Same percentage as the download: bytes sent over bytes to send, so 300 of 1200 shows 25
        /// %.
        /// </summary>
        private void RemoteFileHelper_UploadProgressChanged(object sender, System.Net.UploadProgressChangedEventArgs e)
        {
            this.AnimationConfig.MsgContent = "正在上传 " + (e.BytesSent * 1.0 / e.TotalBytesToSend).ToString("P");
        }

        /// <summary>
        /// Completion is handled through the Dispatcher, and only hides the animation; the upload's
        /// result is not examined here.
        /// </summary>
        private void RemoteFileHelper_UploadFileCompleted(object sender, System.Net.UploadFileCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.AnimationConfig.Hide();
            });
        }

        /// <summary>
        /// Imports the chosen Excel file into the grid now on screen; any exception is shown in a
        /// message box, and the animation is hidden in finally whether or not the import failed.
        /// </summary>
        private async void ImportButton_Click(object sender, ToolBarOpenFile.OpenFileButtonBouseEventArgs e)
        {
            this.AnimationConfig.Show();
            try
            {
                await ((BaseEditGrid)DG_Grid).ImportData(e.OpenFileName);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                this.AnimationConfig.Hide();
            }
        }

        /// <summary>
        /// Runs on a timer thread; CheckIsCanMove reads the grid, so it is sent to the UI thread.
        /// </summary>
        private void CellChangeDelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() => CheckIsCanMove());
        }

        /// <summary>
        /// Disabling and then starting again resets the 50 ms interval, so a check runs only after
        /// 50 ms pass without another change.
        /// </summary>
        private void DG_Grid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            cellChangeDelayTimer.Enabled = false;
            cellChangeDelayTimer.Start();
        }



        /// <summary>
        /// Starts a save: refuses while a cell is in edit mode, shows the busy animation, runs
        /// DeviceCfgViewModel.Check on a worker thread and hands its result to SaveChecked on the
        /// UI thread. The task is stored in savingTask before the await, so Restart and Query,
        /// which call Save and then await savingTask, wait for the whole check-and-save.
        /// </summary>
        private async void Save()
        {
            if (this.DG_Grid.IsEditing)
            {
                System.Windows.MessageBox.Show("当前表格中有正在编辑的数据,请先按[Enter]键提交数据,或按[Esc]键取消编辑");
                return;
            }
            this.AnimationConfig.MsgContent = "正在保存请稍后……";
            this.AnimationConfig?.Show();
            await (savingTask = Task.Run(() =>
            {
                var e = DeviceCfgViewModel.Check();

                // Invoke blocks the worker until SaveChecked returns, so savingTask completes only
                // after the file is written or the save has stopped.
                this.Dispatcher.Invoke(() => SaveChecked(e));
            }));

            this.AnimationConfig?.Hide();
        }

        /// <summary>
        /// Does the save on the UI thread, with e the result of DeviceCfgViewModel.Check (empty when
        /// the data are valid). IsValueChanged is cleared only when the file was written.
        /// </summary>
        private void SaveChecked(string e)
        {
            if (string.IsNullOrEmpty(e))
            {
                // The edit time and editor are stamped only when there are edits, so saving an
                // unchanged configuration keeps the earlier stamp.
                if (IsValueChanged)
                {
                    DeviceCfgViewModel.ProjectInfo.LastEditTime = DateTime.Now;
                    DeviceCfgViewModel.ProjectInfo.ModifyBy = this.app.SystemConfig.ComputerTag;
                }
                //删除列表中要删除的项
                DeviceCfgViewModel.Devices.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.Devices.Remove(t));
                // Each ToList copies the matches before any removal, so removing from the
                // collection does not disturb the enumeration. Every removal raises
                // CollectionChanged, which sets IsValueChanged again; the flag is cleared only if
                // the write below succeeds.
                DeviceCfgViewModel.BarcodeReaders.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.BarcodeReaders.Remove(t));
                DeviceCfgViewModel.AnnotationGroups.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.AnnotationGroups.Remove(t));
                foreach (var item in DeviceCfgViewModel.AnnotationGroups)
                {
                    // Registers are removed by index from last to first so the remaining indices
                    // stay valid. With five entries and 1 and 3 deleted, index 3 goes first and
                    // index 1 still names the right entry; removing 1 first would shift the old
                    // entry 3 to index 2.
                    var anns = item.RegAnnotations.Select((ann, index) => new { Index = index, Reg = ann })
                                         .OrderByDescending(t => t.Index)
                                         .ToList();
                    for (int i = 0; i < anns.Count; i++)
                    {
                        if (anns[i].Reg.IsDeleted)
                        {
                            item.RegAnnotations.RemoveAt(anns[i].Index);
                        }
                    }
                }
                DeviceCfgViewModel.DataBaseResources.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.DataBaseResources.Remove(t));
                DeviceCfgViewModel.DatabaseSyncTasks.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.DatabaseSyncTasks.Remove(t));
                DeviceCfgViewModel.HDATasks.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.HDATasks.Remove(t));
                DeviceCfgViewModel.WebHookTasks.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.WebHookTasks.Remove(t));
                DeviceCfgViewModel.DictionaryItems.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.DictionaryItems.Remove(t));
                DeviceCfgViewModel.AlarmCodes.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.AlarmCodes.Remove(t));
                DeviceCfgViewModel.DataTransmitItems.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.DataTransmitItems.Remove(t));
                DeviceCfgViewModel.Robots.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.Robots.Remove(t));
                DeviceCfgViewModel.AccountGroups.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.AccountGroups.Remove(t));
                DeviceCfgViewModel.MiniBoards.Where(t => t.IsDeleted).ToList().ForEach(t => DeviceCfgViewModel.MiniBoards.Remove(t));
                (DG_Grid as BaseEditGrid).OnSave();
                // The visible grid runs its own save step; if it then reports error data, the save
                // stops before anything is written and IsValueChanged stays set.
                if ((DG_Grid as BaseEditGrid).HasErrorData)
                {
                    return;
                }
                if (DeviceCfgViewModel.Save(out var msg))
                {
                    // The snapshot is reloaded from DeviceCfg so later comparisons in
                    // Item_PropertyChanged start from this saved state.
                    OriginalDevcieCfg.Load(DeviceCfg);
                    this.IsValueChanged = false;
                }
                else
                {
                    this.app.ShowLongToast("设备配置保存失败 \r\n" + msg);
                }
            }
            else
            {
                // A non-empty Check result is the warning text itself; nothing is removed or
                // written.
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, e, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Sets the up/down flags from the current row's position. The index comes from calling
        /// IndexOf on the grid's ItemsSource through reflection, so any collection type with
        /// IndexOf works, and it is compared with the grid's row count. With three rows, index 0
        /// allows only down, index 2 only up and index 1 both; no current row disables both.
        /// </summary>
        private void CheckIsCanMove()
        {
            var item = DG_Grid?.GetCurrentItem();
            if (item != null)
            {
                var index = ReflectionHelper.InvokeByPath<int>(DG_Grid.ItemsSource, "IndexOf", new object[] { item });
                if (index > 0)
                {
                    this.CanMoveToPer = true;
                }
                else
                {
                    this.CanMoveToPer = false;
                }

                if (index < DG_Grid.Items.Count - 1)
                {
                    this.CanMoveToNext = true;
                }
                else
                {
                    this.CanMoveToNext = false;
                }
            }
            else
            {
                this.CanMoveToPer = false;
                this.CanMoveToNext = false;
            }
        }

        /// <summary>
        /// On close with unsaved edits, asks whether to save; Save runs asynchronously, so this
        /// handler returns before the save has finished.
        /// </summary>
        private void UctFrmDeviceConfig_Closed(object sender, HandledEventArgs e)
        {
            if (this.IsValueChanged)
            {
                if (System.Windows.MessageBox.Show("是否保存?", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Save();
                }
            }
        }

        public override bool OnSave()
        {
            // Closing goes on as soon as this returns, so the save runs here and now.
            if (this.DG_Grid.IsEditing)
            {
                System.Windows.MessageBox.Show("当前表格中有正在编辑的数据,请先按[Enter]键提交数据,或按[Esc]键取消编辑");
                return false;
            }
            // SaveChecked is called directly on this thread, without Save or savingTask; a failed
            // check, grid error or failed write leaves IsValueChanged set, so the method returns
            // false.
            SaveChecked(DeviceCfgViewModel.Check());
            return !this.IsValueChanged;
        }
        /// <summary>
        /// Clears IsValueChanged without touching the edited values, so the Closed handler does not
        /// ask again.
        /// </summary>
        public override void OnCancleSave()
        {
            base.OnCancleSave();
            this.IsValueChanged = false;
        }

        /// <summary>
        /// Saves and then reloads, only when there are unsaved edits and the user agrees. A failed
        /// save skips the reload. If nothing changed, this does nothing.
        /// </summary>
        protected override async Task Query()
        {
            if (this.IsValueChanged)
            {
                if (System.Windows.MessageBox.Show("您的数据已修改是否保存后重新加载?", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Save();
                    await savingTask;
                    if (!this.IsValueChanged)
                    {
                        Reload();
                    }
                }
            }
        }

        /// <summary>
        /// 重新加载文件
        /// </summary>
        private async void Reload()
        {
            // Builds a fresh model on every call; the file is parsed on a worker thread and the
            // rest of this method runs on the UI thread.
            this.AnimationConfig.Show();
            DeviceCfgViewModel = new DeviceCfgViewModel();
            await Task.Run(() =>
             {
                 DeviceCfg.Load(app.SystemConfig.DeviceCfgFile);
             });

            DeviceCfgViewModel.Load(DeviceCfg);
            DeviceCfgViewModel.ProjectInfo.ParentWindow = this;
            // The snapshot is a second view model loaded from the same DeviceCfg, used only for
            // comparisons.
            OriginalDevcieCfg = new DeviceCfgViewModel();
            OriginalDevcieCfg.Load(DeviceCfg);
            // A file with no creator gets this machine's ComputerTag as creator, set on the
            // snapshot only.
            if (String.IsNullOrEmpty(this.OriginalDevcieCfg.ProjectInfo.CreateBy))
            {
                this.OriginalDevcieCfg.ProjectInfo.CreateBy = this.app.SystemConfig.ComputerTag;
            }

            // Property edits in these sections reach Item_PropertyChanged; only devices and
            // barcode readers also get their new and modified marks there.
            foreach (var item in DeviceCfgViewModel.Devices.OfType<BaseDeviceConfigViewModel>().Concat((DeviceCfgViewModel.BarcodeReaders)))
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            foreach (var item in DeviceCfgViewModel.DataBaseResources)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            foreach (var item in DeviceCfgViewModel.HDATasks)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            foreach (var item in DeviceCfgViewModel.DatabaseSyncTasks)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            foreach (var item in DeviceCfgViewModel.WebHookTasks)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            foreach (var item in DeviceCfgViewModel.DictionaryItems)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            foreach (var item in DeviceCfgViewModel.AlarmCodes)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }
            foreach (var group in DeviceCfgViewModel.AccountGroups)
            {
                group.PropertyChanged += Item_PropertyChanged;
            }
            foreach (var group in DeviceCfgViewModel.MiniBoards)
            {
                group.PropertyChanged += Item_PropertyChanged;
            }

            // Adds, removals and moves in these lists set IsValueChanged through
            // Item_CollectionChanged, which also hooks or unhooks the affected items.
            DeviceCfgViewModel.Devices.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.BarcodeReaders.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.AnnotationGroups.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.DataBaseResources.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.HDATasks.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.AlarmCodes.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.DictionaryItems.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.AccountGroups.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.MiniBoards.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.DatabaseSyncTasks.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.WebHookTasks.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.DataTransmitItems.CollectionChanged += Item_CollectionChanged;
            DeviceCfgViewModel.Robots.CollectionChanged += Item_CollectionChanged;
            // Commits any row still being edited in the current grid before the grids are rebuilt.
            DG_Grid?.CommitEdit(DataGridEditingUnit.Row, true);
            // The rest is queued to the Dispatcher from a worker, so it runs on the UI thread
            // after this method has yielded; annotation groups, their register lists and each
            // register are hooked here.
            await Task.Factory.StartNew(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    foreach (var item in DeviceCfgViewModel.AnnotationGroups)
                    {
                        item.PropertyChanged += Item_PropertyChanged;

                        if (item.RegAnnotations != null)
                        {
                            item.RegAnnotations.CollectionChanged += Item_CollectionChanged;
                            foreach (var reg in item.RegAnnotations)
                            {
                                reg.PropertyChanged += Item_PropertyChanged;
                            }
                        }
                    }

                    // The machine types come from 008 (DeviceHelper), not from this assembly. ToDictionary throws if
                    // two matching types share a simple name.
                    var types = DeviceHelper.GetPLCMachineTypes().Concat(DeviceHelper.GetInstruments())
                                                                  .OrderBy(t => t.Name)
                                                                  .ToDictionary(t => t.Name,
                                                                                t => t);



                    //参数treeview初始化
                    ObservableCollection<MyTreeModel> treeViewItems = new ObservableCollection<MyTreeModel>()
                    {
                        new MyTreeModel
                        {
                            Name = "PLC设备",
                            Icon =new PackIconMaterial { Kind = PackIconMaterialKind.DeveloperBoard, RotationAngle = 270d},//添加PLC设备
                            ClickCommand = new DelegateCommand(s =>
                            {
                                Txt_Title.Text = "PLC设备";
                                // Each section node shows its collection by assigning it to
                                // CurrentSelectedItem, which picks the grid; the title text is set
                                // alongside.
                                this.CurrentSelectedItem = DeviceCfgViewModel.Devices;
                            }, s => { return true; })
                        },
                        new MyTreeModel
                        {
                            Name = "扫码枪",
                            Icon = new PackIconMaterial { Kind = PackIconMaterialKind.BarcodeScan, RotationAngle = 320d},
                            Remark = $" ({DeviceCfgViewModel.BarcodeReaders.Count})",
                            ClickCommand = new DelegateCommand(s =>
                            {
                                Txt_Title.Text = "扫码枪";
                                this.CurrentSelectedItem = DeviceCfgViewModel.BarcodeReaders;
                                DeviceCfgViewModel.Devices.ToLookup(t => t.GroupName).Select(t => t.Key);
                            }, s => { return true; })
                        }//添加扫码枪
                    };

                    // The tree starts with the device and barcode-reader nodes; the annotation
                    // node with its groups is appended next, then the fixed sections, the account
                    // node and the mini-board node, in that order.
                    MainTree.ItemsSource = treeViewItems;

                    UpdateAnnotationGroupTreeView();


                    // Fixed section nodes carry no count when created; UpdateChildCount fills
                    // their suffixes once all nodes exist.
                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "数据库资源",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Database },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "数据库资源";
                            this.CurrentSelectedItem = DeviceCfgViewModel.DataBaseResources;
                        }, s => { return true; })

                    });


                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "数据存储",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Table },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "数据存储";
                            this.CurrentSelectedItem = DeviceCfgViewModel.HDATasks;
                        }, s => { return true; })
                    }
                    );

                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "数据库同步",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.DatabaseSync },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "数据库同步";
                            this.CurrentSelectedItem = DeviceCfgViewModel.DatabaseSyncTasks;
                        }, s => { return true; })
                    }
                    );

                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "端口转发",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.BankTransfer },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "端口转发";
                            this.CurrentSelectedItem = DeviceCfgViewModel.DataTransmitItems;
                        }, s => { return true; })
                    }
                    );

                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "WebHooks",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Webhook },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "WebHooks";
                            this.CurrentSelectedItem = DeviceCfgViewModel.WebHookTasks;
                        }, s => { return true; })
                    }
                    );

                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "数据字典",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.BookOpenVariant },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "数据字典";
                            this.CurrentSelectedItem = DeviceCfgViewModel.DictionaryItems;
                        }, s => { return true; })
                    }
                    );
                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "报警码",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Alert },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "报警码";
                            this.CurrentSelectedItem = DeviceCfgViewModel.AlarmCodes;
                        }, s => { return true; })
                    });
                    treeViewItems.Add(new MyTreeModel()
                    {
                        Name = "消息机器人",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Robot },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "消息机器人";
                            this.CurrentSelectedItem = DeviceCfgViewModel.Robots;
                        }, s => { return true; })
                    });
                    UpdateAccountGroupTreeView();
                    treeViewItems.Add(new MyTreeModel
                    {
                        Name = "简易看板",
                        Icon = new PackIconMaterial { Kind = PackIconMaterialKind.ViewDashboard },
                        ClickCommand = new DelegateCommand(s =>
                        {
                            Txt_Title.Text = "简易看板";
                            this.CurrentSelectedItem = DeviceCfgViewModel.MiniBoards;
                        }, s => { return true; })

                    });

                    // UpdateChildCount finds nodes by exact Name, so a node whose name differs
                    // from its list there keeps no count.
                    UpdateChildCount();

                    // First load and every reload open the PLC devices on the loaded data. Grids
                    // built for earlier data are dropped without Dispose: several Dispose methods
                    // empty the earlier data's lists, which still carry Item_CollectionChanged.
                    gridBuff.Clear();
                    _CurrentSelectedItem = null;
                    // Clearing the field first makes this check always true, so the setter runs
                    // even if the same object was selected, and the device grid is built anew on
                    // the fresh model.
                    if (this.CurrentSelectedItem == null)
                    {
                        this.CurrentSelectedItem = DeviceCfgViewModel.Devices;
                        Txt_Title.Text = "PLC设备";
                    }

                    // Shows the absolute configuration path and an editor for the project
                    // information.
                    this.Txt_CfgPath.Text = Path.GetFullPath(this.app.SystemConfig.DeviceCfgFile);
                    this.Card_ProjectInfo.Content = new AutoView(DeviceCfgViewModel.ProjectInfo, 7, Orientation.Horizontal, Orientation.Horizontal) { ContentWidth = 130 };

                    this.AnimationConfig?.Hide();
                });

            });
        }

        /// <summary>
        /// Counts an edit only for AdvPropertyChangedEventArgs that name a property and are not
        /// marked IsModifyIgnore; plain PropertyChangedEventArgs never set IsValueChanged. Devices
        /// and barcode readers are then compared with the snapshot by UID: no match marks
        /// IsNewItem, an equal snapshot entry clears IsModified, and otherwise the item is marked
        /// modified and not new. A device added after loading has no snapshot entry, so it stays
        /// new however it is edited.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName))
            {
                if (e is AdvPropertyChangedEventArgs adv && !adv.IsModifyIgnore)
                {
                    this.IsValueChanged = true;
                    if (sender is DeviceConfigViewModel devcieConfig)
                    {
                        var deviceOld = OriginalDevcieCfg.Devices.FirstOrDefault(t => t.UID == devcieConfig.UID);
                        if (deviceOld == null)
                        {
                            devcieConfig.IsNewItem = true;
                        }
                        else
                        {
                            if (devcieConfig.Equals(deviceOld))
                            {
                                devcieConfig.IsModified = false;
                            }
                            else
                            {
                                devcieConfig.IsNewItem = false;
                                devcieConfig.IsModified = true;
                            }
                        }
                    }
                    if (sender is BarcodeReaderConfigViewModel barcodeConfig)
                    {
                        var barcodeOld = OriginalDevcieCfg.BarcodeReaders.FirstOrDefault(t => t.UID == barcodeConfig.UID);
                        if (barcodeOld == null)
                        {
                            barcodeConfig.IsNewItem = true;
                        }
                        else
                        {
                            if (barcodeConfig.Equals(barcodeOld))
                            {
                                barcodeConfig.IsModified = false;
                            }
                            else
                            {
                                barcodeConfig.IsNewItem = false;
                                barcodeConfig.IsModified = true;
                            }
                        }
                    }
                }
            }
        }

        private void UpdateAccountGroupTreeView()
        {
            var treeViewItems = (ObservableCollection<MyTreeModel>)MainTree.ItemsSource;
            // Matched by name prefix, so the node is created once per tree and reused on later
            // calls.
            var group = treeViewItems.FirstOrDefault(t => t.Name.StartsWith("账号管理"));
            if (group == null)
            {
                group = new MyTreeModel()
                {
                    Name = $"账号管理",
                    Item = DeviceCfgViewModel.AccountGroups,
                    IsEnable = true,
                    IsExpanded = true,
                    Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Account },
                    ClickCommand = new DelegateCommand(s =>
                    {
                        this.CurrentSelectedItem = DeviceCfgViewModel.AccountGroups;
                    }, s => { return true; })
                };
                treeViewItems.Add(group);
            }
            // The two children are rebuilt on every call with fresh GUID Ids and the current group
            // and account counts.
            var children = new ObservableCollection<MyTreeModel>();
            children.Add(new MyTreeModel()
            {
                Id = Guid.NewGuid().ToString("N"),
                Remark = $" ({DeviceCfgViewModel.AccountGroups.Count()})",
                Item = new AccountGroupViewModel(),
                IsEnable = true,
                ToolTip = "分组管理",
                Name = "分组管理",
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Group },
                ClickCommand = new DelegateCommand(s =>
                {
                    Txt_Title.Text = "账号管理/分组管理";
                    this.CurrentSelectedItem = new AccountGroupViewModel();
                }, s => { return true; })
            });
            children.Add(new MyTreeModel()
            {
                Id = Guid.NewGuid().ToString("N"),
                Remark = $" ({DeviceCfgViewModel.AccountInfos.Count()})",
                Item = new AccountViewModel(),
                IsEnable = true,
                ToolTip = "账号信息",
                Name = "账号信息",
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Human },
                ClickCommand = new DelegateCommand(s =>
                {
                    Txt_Title.Text = "账号管理/账号信息";
                    this.CurrentSelectedItem = new AccountViewModel();
                }, s => { return true; })
            });
            group.Children = new ObservableCollection<MyTreeModel>(children);
        }

        /// <summary>
        /// Writes count suffixes such as " (3)" for three devices onto top-level nodes whose Name
        /// matches exactly; the account node is not listed, as its counts are on its children.
        /// </summary>
        private void UpdateChildCount()
        {
            var treeViewItems = (ObservableCollection<MyTreeModel>)MainTree.ItemsSource;
            foreach (var item in treeViewItems)
            {
                if (item.Name == "PLC设备")
                {
                    item.Remark = $" ({DeviceCfgViewModel.Devices.Count})";
                }
                if (item.Name == "扫码枪")
                {
                    item.Remark = $" ({DeviceCfgViewModel.BarcodeReaders.Count})";
                }
                if (item.Name == "注释")
                {
                    item.Remark = $" ({DeviceCfgViewModel.AnnotationGroups.Count})";
                }
                if (item.Name == "数据库资源")
                {
                    item.Remark = $" ({DeviceCfgViewModel.DataBaseResources.Count})";
                }
                if (item.Name == "数据存储")
                {
                    item.Remark = $" ({DeviceCfgViewModel.HDATasks.Count})";
                }
                if (item.Name == "数据库同步")
                {
                    item.Remark = $" ({DeviceCfgViewModel.DatabaseSyncTasks.Count})";
                }
                if (item.Name == "端口转发")
                {
                    item.Remark = $" ({DeviceCfgViewModel.DataTransmitItems.Count})";
                }
                if (item.Name == "WebHooks")
                {
                    item.Remark = $" ({DeviceCfgViewModel.WebHookTasks.Count})";
                }
                if (item.Name == "数据字典")
                {
                    item.Remark = $" ({DeviceCfgViewModel.DictionaryItems.Count})";
                }
                if (item.Name == "报警码")
                {
                    item.Remark = $" ({DeviceCfgViewModel.AlarmCodes.Count})";
                }
                if (item.Name == "消息机器人")
                {
                    item.Remark = $" ({DeviceCfgViewModel.Robots.Count})";
                }
                if (item.Name == "简易看板")
                {
                    item.Remark = $" ({DeviceCfgViewModel.MiniBoards.Count})";
                }
            }
        }

        /// <summary>
        /// Finds or appends the annotation node, then rebuilds one child per group with its
        /// register count, description tooltip and click command. The click looks up the target
        /// device and the machine class whose FullName equals its DeviceType to show the device ID
        /// and the class's DisplayName in the title; missing pieces come out blank through the
        /// null-conditional calls.
        /// </summary>
        private void UpdateAnnotationGroupTreeView()
        {
            var treeViewItems = (ObservableCollection<MyTreeModel>)MainTree.ItemsSource;
            var group = treeViewItems.FirstOrDefault(t => t.Name.StartsWith("注释"));
            if (group == null)
            {
                group = new MyTreeModel()
                {
                    Name = $"注释",
                    Item = DeviceCfgViewModel.AnnotationGroups,
                    Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Comment },
                    ClickCommand = new DelegateCommand(s =>
                    {
                        Txt_Title.Text = "注释";
                        this.CurrentSelectedItem = DeviceCfgViewModel.AnnotationGroups;
                    }, s => { return true; })
                };
                treeViewItems.Add(group);
            }


            group.Children = new ObservableCollection<MyTreeModel>(DeviceCfgViewModel.AnnotationGroups.Select(t => new MyTreeModel
            {
                Id = t.ID.ToString(),
                Name = t.GroupName,
                Remark = $" ({t.RegAnnotations.Count})",
                Item = t,
                IsEnable = true,
                ToolTip = t.Desc,
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.CommentBookmark },
                ClickCommand = new DelegateCommand(s =>
                {
                    var device = DeviceCfgViewModel.Devices.FirstOrDefault(d => d.UID == t.TargetDeviceID);

                    var deviceProtocol = DeviceHelper.GetMachines<Machine.BaseMachine>().FirstOrDefault(P => P.FullName == device?.DeviceType);


                    Txt_Title.Text = $"注释/" + t.GroupName + $" 【{device?.DeviceID} ( {deviceProtocol?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName} ) 】";
                    // Selecting the group goes through the setter, which shows the missing-device
                    // message when the target device is gone.
                    this.CurrentSelectedItem = t;

                    t.RegAnnotations.ToLookup(p => p.GroupName)
                                .Select(p => p.Key)
                                .ToList();
                }, s => { return true; })
            }).ToList());
        }

        /// <summary>
        /// Any change to a hooked list marks the screen changed. Added items get
        /// Item_PropertyChanged, and so do the registers of an added annotation group; removed or
        /// replaced items lose it. Tree labels and counts are rebuilt after adds, removes and
        /// replaces, and the up/down flags are recomputed in every case. A Reset, as raised by
        /// Clear, carries no item lists, so only the flag and the move state change.
        /// </summary>
        private void Item_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsValueChanged = true;
            var updateTree = false;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var inpc = item as INotifyPropertyChanged;
                    if (inpc != null)
                    {
                        inpc.PropertyChanged += Item_PropertyChanged;
                    }

                    if (item is AnnotationGroupViewModel itme)
                    {
                        foreach (var reg in itme.RegAnnotations)
                        {
                            reg.PropertyChanged += Item_PropertyChanged;
                        }
                    }
                    updateTree = true;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var inpc = item as INotifyPropertyChanged;
                    if (inpc != null)
                    {
                        inpc.PropertyChanged -= Item_PropertyChanged;
                    }
                    if (item is AnnotationGroupViewModel itme)
                    {
                        foreach (var reg in itme.RegAnnotations)
                        {
                            reg.PropertyChanged -= Item_PropertyChanged;
                        }
                        updateTree = true;
                    }
                    updateTree = true;
                }
            }

            if (updateTree)
            {
                UpdateAnnotationGroupTreeView();
                UpdateAccountGroupTreeView();
                UpdateChildCount();
            }
            CheckIsCanMove();
        }

        /// <summary>
        /// Re-applies DeviceFilter to the device-type list after each change to the filter text.
        /// </summary>
        private void SmartTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            deviceCollectionView.Refresh();
        }

        /// <summary>
        /// Double-clicking a device type adds an entry of that type, only when the screen is not
        /// read-only and the matching section is on screen. A barcode reader type asks the barcode
        /// grid for a new row; any other type adds a device to the device list, which then goes
        /// through Item_CollectionChanged.
        /// </summary>
        private void OnListViewItemDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.IsReadOnly)
                return;
            var device = (sender as ListBoxItem).DataContext as ClassInfo;
            if (typeof(BarcodeReader).IsAssignableFrom(device.ClassType))
            {
                if (CurrentSelectedItem is ObservableCollection<BarcodeReaderConfigViewModel> list)
                {
                    ((BaseEditGrid)DG_Grid).CreateNew();
                }
            }
            else if (CurrentSelectedItem is ObservableCollection<DeviceConfigViewModel> list)
            {
                var protocalMappings = list;
                // Existing device IDs are passed with the base name "Device" so
                // StringHelper.Increase can derive the new ID from them.
                var backList = protocalMappings.Select(t => t.DeviceID).ToList();
                var model = CreateDevice(device.ClassType, "Device", backList);
                list.Add(model);
            }
        }


        /// <summary>
        /// Makes a device view model whose Protocol is the full name of the chosen type and whose
        /// DeviceID comes from StringHelper.Increase on the given name and the list of existing
        /// IDs.
        /// </summary>
        private DeviceConfigViewModel CreateDevice(Type protocol, string devcieName, List<string> backList)
        {
            DeviceConfigViewModel devicemodel = new DeviceConfigViewModel
            {
                Protocol = protocol.FullName,
            };

            var deviceid = StringHelper.Increase(devcieName, backList);
            devicemodel.DeviceID = deviceid;

            return devicemodel;
        }

        /// <summary>
        /// Asks the running service to write its live configuration to a new temp file and returns
        /// that path. On failure a toast shows the message and the path is still returned, so
        /// callers compare whatever the temp file holds.
        /// </summary>
        private string SaveRunConfig()
        {
            var rumTimeTempFile = Path.GetTempFileName();

            if (!MachineServer.GetInstance().SaveConfig(rumTimeTempFile, out var msg))
            {
                this.app?.ShowToast("设备配置保存失败,\r\n" + msg);
            }

            return rumTimeTempFile;
        }

        /// <summary>
        /// Three-way comparison for one remote file: the running configuration, the local file and
        /// the remote copy downloaded to a temp file. The download is awaited before the comparison
        /// opens.
        /// </summary>
        private async void CloudCompare(FileManageViewModel obj)
        {
            this.AnimationConfig.Show();
            this.AnimationConfig.MsgContent = "请稍候……";
            var runCfg = SaveRunConfig();
            var cloundPath = Path.GetTempFileName();
            await obj.AsyncDown(cloundPath);
            CompareHelper.CompareFile("运行值", runCfg, "本地值", this.app.SystemConfig.DeviceCfgFile, "云端值", cloundPath);
            this.AnimationConfig.Hide();
        }

        /// <summary>
        /// Rebuilds the annotation and account nodes and the counts on demand.
        /// </summary>
        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            UpdateAnnotationGroupTreeView();
            UpdateAccountGroupTreeView();
            UpdateChildCount();
        }

        /// <summary>
        /// Tears the screen down after the base close: clears events on items, empties the tree,
        /// unhooks the collection handlers, clears both view models and disposes cached grids.
        /// Handlers on devices, barcode readers and annotation groups are removed before those
        /// lists are cleared, so the Reset from Clear does not mark edits through
        /// Item_CollectionChanged.
        /// </summary>
        protected override void CloseThis()
        {
            base.CloseThis();
            foreach (var item in DeviceCfgViewModel.Devices.OfType<BaseDeviceConfigViewModel>().Concat((DeviceCfgViewModel.BarcodeReaders)))
            {
                item.ClearAllEvent();
            }

            var treeViewItems = MainTree.ItemsSource as ObservableCollection<MyTreeModel>;
            if (treeViewItems != null)
            {
                // The tree's items are cleared before ItemsSource is detached, which drops the
                // node commands holding this screen.
                treeViewItems.Clear();
                MainTree.ItemsSource = null;
            }

            foreach (var item in DeviceCfgViewModel.AnnotationGroups)
            {
                item.PropertyChanged -= Item_PropertyChanged;
                foreach (var reg in item.RegAnnotations)
                {
                    reg?.ClearAllEvent();
                }
                item.RegAnnotations.Clear();

                item?.ClearAllEvent();


                item.RegAnnotations.CollectionChanged -= Item_CollectionChanged;
            }
            foreach (var item in DeviceCfgViewModel.DataBaseResources)
            {
                item?.ClearAllEvent();
            }
            foreach (var item in DeviceCfgViewModel.HDATasks)
            {
                item?.ClearAllEvent();
            }
            foreach (var item in DeviceCfgViewModel.DatabaseSyncTasks)
            {
                item?.ClearAllEvent();
            }
            foreach (var item in DeviceCfgViewModel.WebHookTasks)
            {
                item?.ClearAllEvent();
            }
            foreach (var item in DeviceCfgViewModel.DictionaryItems)
            {
                item?.ClearAllEvent();
            }
            foreach (var item in DeviceCfgViewModel.AlarmCodes)
            {
                item?.ClearAllEvent();
            }
            foreach (var item in DeviceCfgViewModel.AccountGroups)
            {
                item?.ClearAllEvent();
            }

            DeviceCfgViewModel.Devices.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.Devices.Clear();
            DeviceCfgViewModel.BarcodeReaders.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.BarcodeReaders.Clear();
            DeviceCfgViewModel.AnnotationGroups.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.AnnotationGroups.Clear();
            DeviceCfgViewModel.DataBaseResources.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.HDATasks.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.AlarmCodes.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.DictionaryItems.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.AccountGroups.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.DatabaseSyncTasks.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.WebHookTasks.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.DataTransmitItems.CollectionChanged -= Item_CollectionChanged;
            DeviceCfgViewModel.Robots.CollectionChanged -= Item_CollectionChanged;

            // DeviceCfgViewModel is cleared and dropped after its lists are unhooked; the snapshot
            // is cleared the same way.
            DeviceCfgViewModel.Clear();
            DeviceCfgViewModel = null;
            OriginalDevcieCfg.Clear();
            OriginalDevcieCfg = null;

            // Grids are disposed after the model lists are emptied; their bindings are then
            // cleared, followed by this screen's own bindings.
            foreach (var item in gridBuff)
            {
                item.Value.Dispose();
                BindingOperations.ClearAllBindings(item.Value);
            }

            BindingOperations.ClearAllBindings(this);
        }

        /// <summary>
        /// 恢复选中项为已加载配置中的值
        /// </summary>
        private void RestoreItem(object obj)
        {
            // Each type is matched with its loaded entry in DeviceCfg by its own key (UID, ID, Id
            // or TaskId); an item with no loaded entry passes null to Restore.
            if (obj is DeviceConfigViewModel deviceConfig)
            {
                deviceConfig.Restore(DeviceCfg.Devices.FirstOrDefault(t => t.UID == deviceConfig.UID));
            }
            else if (obj is BarcodeReaderConfigViewModel barcodeReader)
            {
                barcodeReader.Restore(DeviceCfg.BarcodeReaders.FirstOrDefault(t => t.UID == barcodeReader.UID));
            }
            else if (obj is AnnotationGroupViewModel annotationGroup)
            {
                annotationGroup.Restore(DeviceCfg.AnnotationGroups.FirstOrDefault(t => t.ID == annotationGroup.ID));
            }
            else if (obj is RegAnnotationExViewModel regAnnotation)
            {
                // A register is looked up inside the loaded group whose ID matches its parent
                // group's ID.
                var group = DeviceCfg.AnnotationGroups.FirstOrDefault(t => t.ID == ((AnnotationGroupViewModel)regAnnotation.Parent)?.ID);
                regAnnotation.Restore(group?.RegAnnotations.FirstOrDefault(t => t.ID == regAnnotation.ID));
            }
            else if (obj is DatabaseResourceViewModel dbResource)
            {
                dbResource.Restore(DeviceCfg.DataBaseResources.FirstOrDefault(t => t.Id == dbResource.Id));
            }
            else if (obj is HDATaskConfigViewModel hdaTask)
            {
                hdaTask.Restore(DeviceCfg.HDATasks.FirstOrDefault(t => t.TaskId == hdaTask.TaskId));
            }
            else if (obj is DataSyncConfigViewModel databaseSync)
            {
                databaseSync.Restore(DeviceCfg.DatabseSyncTasks.FirstOrDefault(t => t.TaskId == databaseSync.TaskId));
            }
            else if (obj is WebHookTaskConfigViewModel webHookTask)
            {
                webHookTask.Restore(DeviceCfg.WebHookTasks.FirstOrDefault(t => t.TaskId == webHookTask.TaskId));
            }
            else if (obj is DictionaryItemViewModel dictionaryItem)
            {
                dictionaryItem.Restore(DeviceCfg.DictionaryItems.FirstOrDefault(t => t.ID == dictionaryItem.ID));
            }
            else if (obj is AlarmCodeModel alarmCode)
            {
                // Alarm codes are restored by copying the loaded entry's values with
                // ReflectionHelper.Update.
                ReflectionHelper.Update(alarmCode, DeviceCfg.AlarmCodes.FirstOrDefault(t => t.ID == alarmCode.ID));
            }
            else if (obj is DataTransmitItemConfigViewModel dataTransmitItem)
            {
                dataTransmitItem.Restore(DeviceCfg.DataTransmitItems.FirstOrDefault(t => t.ID == dataTransmitItem.ID));
            }
            else if (obj is RobotConfigViewModel robot)
            {
                robot.Restore(DeviceCfg.Robots.FirstOrDefault(t => t.ID == robot.ID));
            }
            else if (obj is AccountViewModel account)
            {
                account.Restore(DeviceCfg.AccountInfos.FirstOrDefault(t => t.ID == account.ID));
            }
            else if (obj is AccountGroupViewModel accountGroup)
            {
                accountGroup.Restore(DeviceCfg.AccountGroups.FirstOrDefault(t => t.ID == accountGroup.ID));
            }
            else if (obj is MiniBoardConfigViewModel miniBoard)
            {
                miniBoard.Restore(DeviceCfg.MiniBoards.FirstOrDefault(t => t.ID == miniBoard.ID));
            }

            // After a restore, IsValueChanged is cleared only when no item in any section,
            // including annotation registers and the HDA, sync and webhook mappings, is still
            // modified; this path never sets the flag.
            var anyModified = DeviceCfgViewModel.Devices.Any(t => t.IsModified)
                              || DeviceCfgViewModel.BarcodeReaders.Any(t => t.IsModified)
                              || DeviceCfgViewModel.AnnotationGroups.Any(t => t.IsModified || t.RegAnnotations.Any(p => p.IsModified))
                              || DeviceCfgViewModel.DataBaseResources.Any(t => t.IsModified)
                              || DeviceCfgViewModel.HDATasks.Any(t => t.IsModified || t.Mapping.Any(p => p.Value.IsModified))
                              || DeviceCfgViewModel.DatabaseSyncTasks.Any(t => t.IsModified || t.Mapping.Any(p => p.IsModified))
                              || DeviceCfgViewModel.DataTransmitItems.Any(t => t.IsModified)
                              || DeviceCfgViewModel.WebHookTasks.Any(t => t.IsModified || t.Mapping.Any(p => p.IsModified))
                              || DeviceCfgViewModel.DictionaryItems.Any(t => t.IsModified)
                              || DeviceCfgViewModel.AlarmCodes.Any(t => t.IsModified)
                              || DeviceCfgViewModel.Robots.Any(t => t.IsModified)
                              || DeviceCfgViewModel.AccountInfos.Any(t => t.IsModified)
                              || DeviceCfgViewModel.AccountGroups.Any(t => t.IsModified);
            if (!anyModified)
            {
                this.IsValueChanged = false;
            }
        }
    }
}
