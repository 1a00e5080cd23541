/*
 * Shows instrument device configurations in an editable grid bound to a collection the caller
 * supplies. The parameterless constructor builds lookup lists of comm ways, instrument drivers and
 * instrument types from DeviceHelper. The main constructor binds those lists to the grid's combo
 * columns, wires copy/paste commands and row deletion, and applies read-only mode. CreateDevice
 * either opens an AutoView for a new device or clones the current one. For a new device it applies
 * the driver's DefaultCommWayAttribute settings when the chosen comm way and the default are both
 * TCP or both non-TCP.
 */
using SCADA.Attr;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.CommConfig;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctInstrumentDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctInstrumentDataGrid : BaseEditGrid
    {
        /// <summary>
        /// Holds the same instance passed to the constructor; row deletion and Dispose change the
        /// caller's collection.
        /// </summary>
        private ObservableCollection<InstrumentConfigViewModel> Devices { get; set; }

        public List<ClassInfo> CommWayInfo { get; set; }

        public List<ClassInfo> InstrumentInfo { get; set; }
        public List<ClassInfo> InstrumentDrivers { get; set; }



        public UctInstrumentDataGrid()
        {
            InitializeComponent();

            // Each list is built from DeviceHelper's registered types when the control is created.
            // Instrument types are sorted by Name first.
            CommWayInfo = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.ToList());

            InstrumentDrivers = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().InstrumentDrivers.Values.ToList());


            InstrumentInfo = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstruments().OrderBy(t => t.Name).ToList());
        }

        /// <summary>
        /// Chains to this() so the lookup lists exist before they are assigned to the column
        /// ItemsSource properties below.
        /// </summary>
        public UctInstrumentDataGrid(ObservableCollection<InstrumentConfigViewModel> devices, ObservableCollection<AnnotationGroupViewModel> annotationGroups, bool isReadOnly)
            : this()
        {
            Devices = devices;
            ItemsSource = devices;

            // The Copy and Paste bindings always report CanExecute as true.
            CommandBinding cmdCopy = new CommandBinding(ApplicationCommands.Copy);
            cmdCopy.Executed += DeviceCopyCmd_Executed;
            cmdCopy.CanExecute += DeviceCopyCmd_CanExecute;
            RowDeleted += DG_Grid_RowDeleted;
            this.CommandBindings.Add(cmdCopy);


            CommandBinding cmdPaste = new CommandBinding(ApplicationCommands.Paste);
            cmdPaste.CanExecute += DevicePasteCmd_CanExecute;
            cmdPaste.Executed += DevicePasteCmd_Executed;
            this.CommandBindings.Add(cmdPaste);

            this.IsReadOnly = isReadOnly;
            Col_Protocol.ItemsSource = this.InstrumentDrivers;
            Col_DeviceType.ItemsSource = this.InstrumentInfo;

            // The comm info column's edit action uses CommInfoEditCommand, and extended editing is
            // turned off in read-only mode.
            Col_CommInfo.OperateCommand = CommInfoEditCommand;
            Col_CommInfo.CanExtendEdit = !isReadOnly;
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

        private void DG_Grid_RowDeleted(object sender, DataGridRowDeletedEventArgsEx e)
        {
            if (e.DeletedItems != null)
            {
                // Entries that are not InstrumentConfigViewModel are skipped. Each matching item
                // is removed from Devices.
                for (var i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    var item = e.DeletedItems[i] as InstrumentConfigViewModel;
                    if (item != null)
                    {
                        Devices.Remove(item);
                    }
                }
            }
        }
        /// <summary>
        /// Passing null makes CreateDevice open the new-device dialog.
        /// </summary>
        public override void CreateNew()
        {
            CreateDevice(null);
        }

        /// <summary>
        /// Does nothing when no row is current.
        /// </summary>
        public override void Copy()
        {
            var item = this.GetCurrentItem() as InstrumentConfigViewModel;
            if (item != null)
            {
                CreateDevice(item);
            }
        }

        public override async Task<bool> ImportData(string filePath)
        {
            return await Task.Run(() =>
            {
                return true;
            });
        }

        private void CreateDevice(InstrumentConfigViewModel copySource = null)
        {
            // "Instrument1" is kept only when Devices is empty.
            InstrumentConfigViewModel deviceItem = new InstrumentConfigViewModel()
            {
                DeviceID = "Instrument1",
            };

            if (Devices.Count > 0)
            {
                // Otherwise the ID is derived from the last device's ID through Increase, checked
                // against all current IDs.
                var lastDevice = Devices.LastOrDefault();
                deviceItem.DeviceID = lastDevice.DeviceID.Increase(Devices.Select(t => t.DeviceID), 1);
            }

            if (copySource == null)
            {
                // The dialog shows only these eight properties.
                AutoView itemView = new AutoView(deviceItem, new string[] { "DeviceID", "DeviceAddress", "DeviceType", "Protocol", "CommWay", "PollRate", "IsEnable", "Desc" });
                // Each combo shows Name and stores ClassType.FullName. That stored value is what
                // the callback uses as the key into InstrumentDrivers and CommWays.
                itemView.SetDataContext("Protocol", this.InstrumentDrivers, "Name", "ClassType.FullName");
                itemView.SetDataContext("CommWay", this.CommWayInfo, "Name", "ClassType.FullName");
                itemView.SetDataContext("DeviceType", this.InstrumentInfo, "Name", "ClassType.FullName");
                itemView.Title = "添加设备";

                this.GetParentObject<BaseUctFrm>().ShowChildWindow(itemView, "添加扫码枪", () =>
                {
                    var protocol = DeviceHelper.GetInstance().InstrumentDrivers[deviceItem.Protocol];
                    if (protocol != null)
                    {
                        var commType = DeviceHelper.GetInstance().CommWays[deviceItem.CommWay];
                        // Reads the first DefaultCommWayAttribute declared on the driver type
                        // itself, since inherit is false.
                        var defaultComm = protocol.GetCustomAttributes(typeof(DefaultCommWayAttribute), false).FirstOrDefault() as DefaultCommWayAttribute;

                        if (defaultComm != null)
                        {
                            // Defaults are copied only when both the selected comm way and the
                            // attribute's type are TCP, or both are not. A mixed pair leaves
                            // ComInfo as it is.
                            if (DeviceHelper.CommWayIsTcp(commType) && DeviceHelper.CommWayIsTcp(defaultComm.CommType))
                            {
                                (deviceItem.ComInfo as TcpCommConfigViewModel).Port = defaultComm.Port;
                                (deviceItem.ComInfo as TcpCommConfigViewModel).CanShare = defaultComm.CanShare;
                            }
                            else if (!DeviceHelper.CommWayIsTcp(commType) && !DeviceHelper.CommWayIsTcp(defaultComm.CommType))
                            {
                                // The serial branch copies baud rate, parity, data bits, stop bits
                                // and CanShare from the attribute.
                                var serialConfig = (deviceItem.ComInfo as SerialCommConfigViewModel);
                                serialConfig.BaudRate = defaultComm.BaudRate;
                                serialConfig.Parity = defaultComm.Parity;
                                serialConfig.DataBits = defaultComm.DataBits;
                                serialConfig.StopBits = defaultComm.StopBits;
                                serialConfig.CanShare = defaultComm.CanShare;
                            }
                        }
                    }
                    // The device is added on the UI thread through the Dispatcher.
                    this.Dispatcher.Invoke(() =>
                    {
                        Devices.Add(deviceItem);
                    });
                    return true;
                });
            }
            else
            {
                var source = copySource;
                // The copy starts as a JsonClone of the source.
                deviceItem = source.JsonClone();
                deviceItem.DeviceID = deviceItem.DeviceID;
                // ComInfo is cloned separately, passing its runtime type, so the concrete comm
                // config subclass is requested.
                deviceItem.ComInfo = (BaseCommViewModel)source.ComInfo.JsonClone(source.ComInfo.GetType());
                // A fresh Guid gives the copy its own UID instead of the source's.
                deviceItem.UID = Guid.NewGuid().ToString();
                // The new ID is the source's ID passed through Increase against all existing IDs.
                deviceItem.DeviceID = source.DeviceID.Increase(Devices.Select(t => t.DeviceID), 1);
                Devices.Add(deviceItem);
            }
        }

        /// <summary>
        /// Clears the caller's collection, not a private copy.
        /// </summary>
        public override void Dispose()
        {
            Devices.Clear();
        }
    }
}
