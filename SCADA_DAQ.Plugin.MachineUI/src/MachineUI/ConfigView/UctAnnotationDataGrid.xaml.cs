/*
 * Edits the register annotation rows of one annotation group for a device in a WPF data grid. The
 * full row list is the group's own collection, but the grid shows a filtered copy that
 * OnGroupFilterChange rebuilds, so inserts and removals are applied to both lists. The
 * parameterised constructor must run for the grid to work: it binds the rows, fills the column
 * choice lists, creates a driver instance for the device protocol and collects the machine's event
 * methods. The Loaded handler then loads the device's register map and recomputes each row's
 * IsDefined flag. Trigger parameters are edited on a copy in a child window, and OPC UA and DA
 * devices get node browsers that fill in or add rows.
 */
using SCADA;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using SCADA_DAQ.ExTool;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Plugin.MachineUI.Alarm;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Diagnostics;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctAnnotationDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctAnnotationDataGrid : BaseEditGrid
    {
        /// <summary>
        /// Full, unfiltered row list. It is the same collection instance as
        /// RegAnnGroup.RegAnnotations, so every add, remove or move here changes the group itself.
        /// </summary>
        private readonly ObservableCollection<RegAnnotationExViewModel> regAnnotations;

        /// <summary>
        /// Event handler methods of the device's machine type, used to fill the event choice list
        /// when an event trigger is edited. It stays null if the constructor returns early or
        /// throws before reaching the assignment.
        /// </summary>
        private List<MethodInfo> CustomerEvents;

        /// <summary>
        /// Runtime type of the protocol driver instance. CheckRegExists tests it for VirtualDevice;
        /// it is null until the constructor has created the driver.
        /// </summary>
        private Type baseDeviceType;

        /// <summary>
        /// Driver instance created from the device's protocol. In this grid it is used for type
        /// tests and, in the Loaded handler, to build the register map.
        /// </summary>
        private BaseDevice protocol;

        /// <summary>
        /// Machine class whose full name matches the device's DeviceType, found among the loaded
        /// BaseMachine types.
        /// </summary>
        private Type machineType;

        private DeviceConfigViewModel Device;

        /// <summary>
        /// Display label to .NET numeric format string for the format column. The grid shows the
        /// key and stores the value, for example "0.00" for two decimals or "X4" for four
        /// hexadecimal digits.
        /// </summary>
        private static readonly Dictionary<string, string> StringFormatSource = new Dictionary<string, string> { 
            { "不保留小数", "0" }, 
            { "保留1位数", "0.0" }, 
            { "保留2位数", "0.00" }, 
            { "保留3位数", "0.000" }, 
            { "保留4位数", "0.0000" },
            { "百分比", "P2" },
            { "BCD", "X" },
            { "4字节16进制", "X4" },
            { "8字节16进制", "X8" },
            { "补齐3位","D3"}
        };

        /// <summary>
        /// Unit choices for the unit column. Each key equals its value, and the first entry is an
        /// empty string so a row can have no unit.
        /// </summary>
        private static readonly Dictionary<string, string> UnitSource = new Dictionary<string, string> { 
            { "", "" }, 
            { "V", "V" }, 
            { "kV", "kV" }, 
            { "A", "A" }, 
            { "mA", "mA" }, 
            { "W", "W" }, 
            { "kW", "kW" },
            { "Wh", "Wh" },
            { "kWh", "kWh"},
            { "kVA", "kVA"},
            { "ml", "ml" }, 
            { "L", "L" }, 
            { "m³", "m³" }, 
            { "ml/S", "ml/S" }, 
            { "L/S", "L/S" }, 
            { "L/min", "L/min" }, 
            { "m³/S", "m³/S" }, 
            { "m³/min", "m³/min" }, 
            { "m³/H", "m³/H" }, 
            { "米/秒", "米/秒" }, 
            { "m/s", "m/s" },
            { "米/分", "米/分" },
            { "米/min", "米/min"},
            { "Km/h", "Km/h"},
            { "cm", "cm" }, 
            { "m", "m" }, 
            { "KM", "KM" }, 
            { "g", "g" }, 
            { "Kg", "Kg" }, 
            { "mg", "mg" }, 
            { "Ton", "Ton" }, 
            { "lb", "lb" }, 
            { "m²", "m²" }, 
            { "cm²", "cm²" }, 
            { "mm²", "mm²" }, 
            { "S", "S" }, 
            { "秒", "秒" }, 
            { "Min", "Min" }, 
            { "分", "分" }, 
            { "天", "天" }, 
            { "℃", "℃" },  
            { "℉", "℉" }, 
            { "Bar", "Bar" },
            { "Pa", "Pa" }, 
            { "MPa", "MPa" }, 
            { "kPa", "kPa" }, 
            { "Psi", "Psi" } 
        };

        /// <summary>
        /// Register map keyed by register name, used by CheckRegExists. It starts empty, so before
        /// Loaded replaces it, every non-virtual row with the default register kind counts as
        /// undefined.
        /// </summary>
        private Dictionary<string, RegInfo> RegDicSource = new Dictionary<string, RegInfo>();

        /// <summary>
        /// Rows currently shown, built by OnGroupFilterChange as a new collection on each call.
        /// Rows added to regAnnotations appear here only if they are also inserted here, or once
        /// the filter is applied again.
        /// </summary>
        private ObservableCollection<RegAnnotationExViewModel> DisplayRegAnnotations
        {
            get;
            set;
        }
        /// <summary>
        /// 数据库字典
        /// </summary>
        private ObservableCollection<DataDictionary.DictionaryItemViewModel> DataDictionary { get; set; }
        /// <summary>
        /// Annotation group being edited. Its RegAnnotations collection becomes regAnnotations, and
        /// it is set as the Parent of new blank rows.
        /// </summary>
        private AnnotationGroupViewModel RegAnnGroup { get; set; }

        /// <summary>
        ///     事件告警编码
        /// </summary>
        private ObservableCollection<Machine.AlarmConfig.AlarmCodeModel> AlarmCodes { get; set; }
        /// <summary>
        /// Base setup shared by both constructors. It creates the trigger edit command and binds
        /// the static format and unit lists to their columns.
        /// </summary>
        public UctAnnotationDataGrid()
        {
            InitializeComponent();
            HelpUrl = "33-注释";
            // The command's can-execute test only lets it run for a row view model whose
            // TriggerModel is not None, matching the early return in TriggerParameterEdit.
            TriggerParameterEditCommand = new DelegateCommand(obj =>
            {
                RegAnnotationExViewModel view = (RegAnnotationExViewModel)obj;
                TriggerParameterEdit(view);

            }, obj => obj is RegAnnotationExViewModel viewModel && viewModel.TriggerModel != Machine.AlarmConfig.TriggerModel.None);
            // A Dictionary used as ItemsSource yields KeyValuePair items, so DisplayMemberPath
            // "Key" shows the label and SelectedValuePath "Value" stores the format string in the
            // row.
            Col_StringFormat.ItemsSource = StringFormatSource;
            Col_StringFormat.DisplayMemberPath = "Key";
            Col_StringFormat.SelectedValuePath = "Value";
            Col_Unit.ItemsSource = UnitSource;
            Col_Unit.DisplayMemberPath = "Key";
            Col_Unit.SelectedValuePath = "Value";
            CopyingRowClipboardContent += UctAnnotationDataGrid_CopyingRowClipboardContent;
        }

        private void UctAnnotationDataGrid_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
        }


        /// <summary>
        /// Opens a child window that edits a copy of the row's trigger parameter. It assigns the
        /// copy back to the row only in the window's confirm callback, so cancelling leaves the row
        /// unchanged.
        /// </summary>
        private void TriggerParameterEdit(RegAnnotationExViewModel annotation)
        {
            TriggerParameterViewModel parameter;
            if (annotation.TriggerModel == Machine.AlarmConfig.TriggerModel.None)
            {
                return;
            }

            // The stored parameter is reused only if its model equals TriggerModel modulo 100;
            // otherwise a fresh one is made. For example, a TriggerModel of 103 needs parameter
            // model 3, so a stored parameter with any other model is discarded.
            if (annotation.TriggerParameter == null || annotation.TriggerParameter.TriggerParameterModel != (Machine.AlarmConfig.TriggerParameterModel)((int)annotation.TriggerModel % 100))
            {
                parameter = new TriggerParameterViewModel();
                int triggerModel = (int)annotation.TriggerModel;
                parameter.TriggerParameterModel = (Machine.AlarmConfig.TriggerParameterModel)(triggerModel % 100);
                // Trigger model values from 101 to 199 mark an event. Values 103 and 3 share
                // parameter model 3, but only 103 sets IsEvent.
                parameter.IsEvent = triggerModel > 100 && triggerModel < 200;
            }
            else
            {
                // JsonClone gives the dialog its own copy, so edits that are never confirmed do
                // not reach the row's existing TriggerParameter.
                parameter = annotation.TriggerParameter.JsonClone();
                int triggerModel = (int)annotation.TriggerModel;
                parameter.IsEvent = triggerModel > 100 && triggerModel < 200;
            }

            // Alarm triggers get a list of alarm types to choose from; event triggers get the list
            // of event methods instead.
            if (!parameter.IsEvent && AlarmCodes != null)
            {
                // ToLookup groups the alarm codes by AlarmType, so the keys are the distinct alarm
                // types in the order they first appear.
                parameter.TriggerTypeSrc = AlarmCodes.ToLookup(t => t.AlarmType, t => t).Select(t => t.Key).ToList();
            }
            else if (parameter.IsEvent)
            {
                // Maps each event method name to a label of the form "name (description)", with an
                // empty description when the method has no DescriptionAttribute. Two methods with
                // the same name would make ToDictionary throw.
                parameter.EventSource = CustomerEvents.ToDictionary(t => t.Name, t => t.Name + " (" + t.GetCustomAttribute<DescriptionAttribute>()?.Description + ")");
            }
            // Names of the parameter properties that AutoView shows. The list depends on whether
            // the trigger is an event and on the parameter model.
            List<string> displayProps = new List<string>();

            if (!parameter.IsEvent)
            {
                displayProps.Add(nameof(parameter.TriggerType));
            }

            // High shows only HighLimit, Low only LowLimit, and Range shows both limits.
            if (parameter.TriggerParameterModel == Machine.AlarmConfig.TriggerParameterModel.High || parameter.TriggerParameterModel == Machine.AlarmConfig.TriggerParameterModel.Range)
            {
                displayProps.Add(nameof(parameter.HighLimit));
            }

            if (parameter.TriggerParameterModel == Machine.AlarmConfig.TriggerParameterModel.Low || parameter.TriggerParameterModel == Machine.AlarmConfig.TriggerParameterModel.Range)
            {
                displayProps.Add(nameof(parameter.LowLimit));
            }

            if (parameter.TriggerParameterModel == Machine.AlarmConfig.TriggerParameterModel.ConstantValue)
            {
                displayProps.Add(nameof(parameter.ConstantValue));
            }
            if (parameter.IsEvent)
            {
                // Write-back targets are taken from the Variable of every row in the full list,
                // not only from the filtered rows.
                parameter.WriteBackRegNames = regAnnotations.Select(t => t.Variable).ToList();
                displayProps.Add(nameof(parameter.EventExcuteType));
                displayProps.Add(nameof(parameter.ResetModel));
                displayProps.Add(nameof(parameter.ExcuteDelay));
                displayProps.Add(nameof(parameter.Expression));
                displayProps.Add(nameof(parameter.EventHandle));
                displayProps.Add(nameof(parameter.WriteBack));
            }

            // AutoView builds an editor for the given object that shows only the listed
            // properties.
            AutoView view = new AutoView(parameter, displayProps.ToArray());
            var frm = this.GetParentObject<BaseUctFrm>();
            // The callback runs when the child window is confirmed. It assigns the edited copy on
            // the window's dispatcher and returns true.
            frm.ShowChildWindow(view, "修改触发参数", () =>
            {
                frm.Dispatcher.Invoke(() =>
                {
                    annotation.TriggerParameter = parameter;
                   
                });
                return true;
            });
        }
        /// <summary>
        /// 寄存器注释
        /// </summary>
        /// <param name="deviceCfgViewModel"></param>
        /// <param name="device"></param>
        /// <param name="regAnnGroup"></param>
        /// <param name="isReadOnly"></param>
        public UctAnnotationDataGrid(DeviceCfgViewModel deviceCfgViewModel, DeviceConfigViewModel device, AnnotationGroupViewModel regAnnGroup, bool isReadOnly) : this()
        {
            // All setup below is inside one try block, so any exception is only traced and leaves
            // the grid partly initialised from that point on.
            try
            {
                // Without a device the grid shows a message and returns before binding any rows,
                // so regAnnotations stays null.
                if (device == null)
                {
                    MessageBox.Show(Application.Current.MainWindow, "该注释的目标设备不存在,请到注释总览中绑定设备");
                    return;
                }
                DeviceCfgViewModel = deviceCfgViewModel;
                Device = device;
                RegAnnGroup = regAnnGroup;
                // The grid works on the group's own collection rather than a copy, so edits here
                // are visible through RegAnnGroup.
                this.regAnnotations = RegAnnGroup.RegAnnotations;
                ItemsSource = regAnnotations;
                // The register map can only be built from the driver created further down, so
                // loading it and rechecking the rows is deferred to the Loaded event.
                this.Loaded += UctAnnotationDataGrid_Loaded;
                // OnInitGroup builds the group filter and then sets ItemsSource to the filtered
                // list, replacing the full list that was just assigned.
                OnInitGroup();

                //注释显示必须加载字典
                this.DataDictionary = deviceCfgViewModel.DictionaryItems;
                // Alarm codes supply the alarm type choices in TriggerParameterEdit.
                AlarmCodes = deviceCfgViewModel.AlarmCodes;

                // EnumHelper builds a name/value dictionary from each enum for the data type and
                // register kind columns.
                Col_DataType.ItemsSource = SCADA.CommonLib.Helper.EnumHelper.ToDictionary(typeof(RegViewType));
                Col_RegKind.ItemsSource = SCADA.CommonLib.Helper.EnumHelper.ToDictionary(typeof(RegKind));

                var dic = SCADA.CommonLib.Helper.EnumHelper.ToDictionary(typeof(StringSeq));
                dic.Add("N/A", null);

                // Files dropped on the grid are passed to FileDrapImport, which replaces all rows
                // with the file's contents.
                FileDragDropHander = FileDrapImport;
                // Trigger model choices use the enum's display dictionary.
                Col_TriggerModel.ItemsSource = SCADA.CommonLib.Helper.EnumHelper.GetDisplayDictionary(typeof(Machine.AlarmConfig.TriggerModel));

                // BeginRowDelete replaces the grid's own deletion with the soft delete in
                // UctAnnotationDataGrid_BeginRowDelete.
                BeginRowDelete += UctAnnotationDataGrid_BeginRowDelete;
                MouseDoubleClick += DG_Grid_MouseDoubleClick;
                IsReadOnly = isReadOnly;
                // An "N/A" entry with a null value lets a row have no string encoding.
                var StringEncodings = SCADA.CommonLib.Helper.EnumHelper.ToDictionary(typeof(StringEncoding));
                StringEncodings.Add("N/A", null);
                Col_StringEncoding.ItemsSource = StringEncodings;
                // Trigger parameters are edited only through the command's dialog. Extended edit
                // follows the read-only flag, and the value cannot be cleared from the cell.
                Col_TriggerParameter.OperateCommand = TriggerParameterEditCommand;
                Col_TriggerParameter.CanExtendEdit = !isReadOnly;
                Col_TriggerParameter.IsReadOnly = false;
                Col_TriggerParameter.CanClear =false;

                // At this point baseDeviceType is still null and RegDicSource is empty, so
                // CheckRegExists returns true only for rows whose register kind is not the
                // default. The Loaded handler recomputes IsDefined once the register map exists.
                foreach (var reg in regAnnotations)
                {
                    reg.IsDefined = CheckRegExists(reg);
                    reg.PropertyChanged += Item_PropertyChanged;
                }
                // The driver type is looked up by the device's protocol and constructed with the
                // arguments null and "0". A lookup or constructor failure is caught by the outer
                // catch.
                protocol = (BaseDevice)Activator.CreateInstance(
                    DeviceHelper.GetInstance().PlcDrives[Device.Protocol],
                    new object[] { null, "0" });
                baseDeviceType = protocol.GetType();
                // If no machine type matches, the GetMethods call on the next line throws on null
                // and the catch traces it. CustomerEvents then stays null and no OPC browse button
                // is added.
                machineType = DeviceHelper.GetMachines<BaseMachine>().FirstOrDefault(t => t.FullName == Device.DeviceType);
                // Only methods named EV_ whose first parameter is CustomerEventTriggerEventArgs
                // count as events; a parameterless EV_ method is skipped.
                this.CustomerEvents = machineType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(t => t.Name.StartsWith("EV_") && t.GetParameters().FirstOrDefault()?.ParameterType == typeof(CustomerEventTriggerEventArgs)).ToList();

                //根据协议查看是否包含UA,DA
                if (protocol is SCADA.OpcUa.OpcUaDevice)
                {
                    //UA协议中发现包含UA头则重新生成头部控件
                    UAHeaderInit();
                    // On OPC UA devices the register name column gets an operate command that
                    // opens the node browser for that row. Its can-execute test always returns
                    // true.
                    Col_RegName.OperateCommand = new DelegateCommand((reg) =>
                    {
                        RegAnnotationExViewModel UaReg = (RegAnnotationExViewModel)reg;
                        this.ShowUaBrowser(UaReg);
                    }, (reg) =>
                    {
                        return true;
                    });
                }
                else if (protocol is SCADA.OpcDa.OpcDaDevice)
                {
                    // OPC DA devices get the matching DA browse button and a register name command
                    // that opens the DA browser for the row.
                    DAHeaderInit();
                    Col_RegName.OperateCommand = new DelegateCommand((reg) =>
                    {
                        RegAnnotationExViewModel DaReg = (RegAnnotationExViewModel)reg;
                        this.ShowDABrowse(DaReg);
                    }, (reg) =>
                    {
                        return true;
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors here are only written to the trace, without a message to the user.
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Builds the register map from the driver and rechecks every row, so changes to the
        /// device's listen registers made since the constructor are reflected each time the grid
        /// loads.
        /// </summary>
        private void UctAnnotationDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Dictionary items are grouped by DictionaryName, so the column lists one group per
            // dictionary.
            Col_DataDic.ItemsSource = DataDictionary.ToLookup(t => t.DictionaryName, t => t);

            try
            {
                // A virtual device already holds its register map in ListenReg; other drivers
                // parse the device's ListenReg setting through GetRegisters.
                if (protocol is SCADA.VirtualDevice)
                {
                    RegDicSource = protocol.ListenReg;
                }
                else
                {
                    RegDicSource = protocol.GetRegisters(Device.ListenReg);
                }
                // The register name column offers the RegInfo values of the map, not its keys.
                Col_RegName.ItemsSource = RegDicSource.Select(t => t.Value);
                //需要再次加载一次,有可能先修改listenreg,再打开注释界面
                foreach (var reg in regAnnotations)
                {
                    // IsDefined is true when the row's RegName is a key in the newly built map, or
                    // when the device is virtual or the row's register kind is not the default.
                    reg.IsDefined = CheckRegExists(reg);

                    // IsFirstLoad is cleared after the first pass, so IsModified is reset only the
                    // first time the grid loads. Later loads keep edits that users have marked as
                    // modified.
                    if (IsFirstLoad)
                    {
                        //首次加载不需要判断,只要在修改数据的时候才将注释标记为已经修改
                        reg.IsModified = false;
                    }

                }
                IsFirstLoad = false;
            }
            catch (Exception ex)
            {
                // A failure to build the register map is shown with the device ID, the protocol
                // and the exception text, and the rows keep their previous IsDefined values.
                MessageBox.Show("设备ID:" + Device.DeviceID + " 类型:" + Device.Protocol + " 寄存器加载错误 " + $"{Environment.NewLine} {ex}");
            }
        }
        /// <summary>
        /// Opens the OPC DA browser for one row, or with a null row for adding new rows. The row's
        /// current RegName, if any, is passed as a preselected tag.
        /// </summary>
        private UctDaBrowse ShowDABrowse(RegAnnotationExViewModel reg)
        {
            // The cast assumes the device's ComInfo is the DA view model, which holds on the path
            // that reaches this method, where the protocol is an OPC DA device.
            var comInfo = (OpcDaCommViewModel)Device.ComInfo;
            var SelectedTagIds = new Dictionary<string, bool>();
            if (!string.IsNullOrEmpty(reg?.RegName))
            {
                SelectedTagIds[reg.RegName] = true;
            }
            var browser = new UctDaBrowse(new SCADA.OpcDa.OpcDaConfig()
            {
                ServerHost = comInfo.ServerAddress,
                Name = comInfo.Name,
                CLSID = comInfo.CLSID
            }, SelectedTagIds);
            // The browser window is sized to 70% of the grid's current rendered width and height.
            browser.Width = this.ActualWidth * 0.7;
            browser.Height = this.ActualHeight * 0.7;
            // On confirmation the browser's selected tags are applied by OpcNodeSelect.
            this.GetParentObject<BaseUctFrm>().ShowChildWindow(browser, true, true, comInfo.ServerAddress + "(" + comInfo.Name + ")", () =>
                {
                    OpcNodeSelect(reg, browser);
                });
            return browser;
        }
        /// <summary>
        /// Opens the OPC UA browser with connection settings copied from the device's UA
        /// communication settings. As with DA, a null row means new rows are added.
        /// </summary>
        private UctUaBrowse ShowUaBrowser(RegAnnotationExViewModel reg)
        {
            var comInfo = (OpcUaCommViewModel)Device.ComInfo;
            var SelectedTagIds = new Dictionary<string, bool>();
            if (!string.IsNullOrEmpty(reg?.RegName))
            {
                SelectedTagIds[reg.RegName] = true;
            }
            // The login mode is converted from the communication settings' value by an enum cast,
            // so both enums must share numeric values.
            var browser = new UctUaBrowse(new SCADA.OpcUa.OpcUaConfig()
            {
                UAUrl = comInfo.ServerAddress,
                LoginMode = (SCADA.OpcUa.LoginMode)comInfo.UaLoginModel,
                UserName = comInfo.UserName,
                Password = comInfo.Password,
                CertKey = comInfo.CertKey,
                CertPath = comInfo.CertPath,
                Timeout = comInfo.Timeout
            }, SelectedTagIds);
            browser.Width = this.ActualWidth * 0.7;
            browser.Height = this.ActualHeight * 0.7;
            this.GetParentObject<BaseUctFrm>().ShowChildWindow(browser, true, true, comInfo.ServerAddress, () =>
                {
                    OpcNodeSelect(reg, browser);
                });
            return browser;
        }

        /// <summary>
        /// Applies the tags selected in a browser. With a row, it fills in only fields that are
        /// empty or still defaulted; with no row, it appends one new row per selected tag.
        /// </summary>
        private void OpcNodeSelect(RegAnnotationExViewModel reg, IOpcBrowse browser)
        {
            if (reg != null)
            {
                // The row is touched only if its Annotation is empty, its RegName is empty, or its
                // Variable still equals its RegName. A fully filled row is left as it is.
                if (string.IsNullOrEmpty(reg.Annotation) || string.IsNullOrEmpty(reg.RegName) || reg.Variable == reg.RegName)
                {
                    // The updates run on the grid's dispatcher because the rows are bound to the
                    // grid.
                    Dispatcher.Invoke(() =>
                    {
                        if (string.IsNullOrEmpty(reg.RegName))
                        {
                            // An empty RegName takes the first selected tag in the dictionary's
                            // enumeration order. With nothing selected, all three fields become
                            // null.
                            var tagInfo = browser.SelectedTags.Values.FirstOrDefault();
                            reg.Annotation = tagInfo?.Desc;
                            reg.Variable = tagInfo?.TagName;
                            reg.RegName = tagInfo?.TagAddress;
                        }
                        else
                        {
                            // For example, a row with RegName "T1", Variable "T1" and no
                            // annotation, with tag T1 selected, gets the tag's Desc as its
                            // annotation and the tag's TagName as its Variable. Its RegName stays
                            // "T1".
                            if (browser.SelectedTags.ContainsKey(reg.RegName))
                            {
                                var tagInfo = browser.SelectedTags[reg.RegName];
                                if (string.IsNullOrEmpty(reg.Annotation))
                                {
                                    reg.Annotation = tagInfo.Desc;
                                }
                                if (reg.Variable == reg.RegName)
                                {
                                    reg.Variable = tagInfo.TagName;
                                }
                            }
                        }
                    });
                }
                return;
            }

            // New rows are appended to the end of the full list and are marked as defined without
            // a register map check.
            foreach (var tagInfo in browser.SelectedTags.Values)
            {
                regAnnotations.Add(new RegAnnotationExViewModel
                {
                    Variable = tagInfo.TagName,
                    RegName = tagInfo.TagAddress,
                    Annotation = tagInfo.Desc,
                    IsDefined = true
                });
            }
            // The group filter is rebuilt and reapplied, so the appended rows appear in the
            // displayed list.
            var groups = regAnnotations.ToLookup(t => t.GroupName).Select(t => t.Key);
            InitGroupFilter(groups);
            OnGroupFilterChange(SelectedGroups);
        }

        /// <summary>
        /// Rebuilds the displayed list from the full list. A null selection shows all rows;
        /// otherwise a row is shown only if its GroupName equals one of the selected groups. For
        /// example, selecting {"A"} shows only the rows of group A.
        /// </summary>
        public override void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            base.OnGroupFilterChange(selectedGroups);
            if (selectedGroups == null)
            {
                DisplayRegAnnotations = new ObservableCollection<RegAnnotationExViewModel>(regAnnotations);
            }
            else
            {
                DisplayRegAnnotations = new ObservableCollection<RegAnnotationExViewModel>(regAnnotations.Where(t => selectedGroups.Any(p => p == t.GroupName)).ToList());
            }
            // ItemsSource is replaced with the new collection each time, so the displayed rows are
            // never the full list after this call.
            ItemsSource = DisplayRegAnnotations;
        }

        /// <summary>
        /// Before an expression cell is edited, its highlight list is rebuilt so that newly added
        /// or renamed variables are highlighted.
        /// </summary>
        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            if (e.Column == Col_Expression)
            {
                // Every row's Variable is a keyword, with null variables turned into empty
                // strings.
                var keyWords = regAnnotations.Select(t => t.Variable ?? "").ToList();
                // Fixed member names are added alongside the variable names, so expressions such
                // as a variable followed by ".Value" are highlighted.
                keyWords.AddRange(new[] { ".", "Value", "Short", "UShort", "Int32", "UInt32", "Float", "Double", "UpdateInterval", "UpdateCount" });
                Col_Expression.HighLightKeyWords = keyWords;
            }
            base.OnBeginningEdit(e);
        }

        #region Opc浏览
        /// <summary>
        /// Adds a header button that opens the UA browser with no row, so the chosen nodes are
        /// added as new rows.
        /// </summary>
        private void UAHeaderInit()
        {
            var opcUaButton = new IconButton()
            {
                Icon = NormalIcon.CreateIcon("Material.FileTreeOutline"),
                Title = "浏览UA节点",
                Margin = new Thickness(4)
            };
            opcUaButton.Click += IconButton_Click;
            DG_Header.Children.Add(opcUaButton);
        }
        /// <summary>
        /// Adds the DA counterpart of the UA browse button, also in add-rows mode.
        /// </summary>
        private void DAHeaderInit()
        {
            var opcDAButton = new IconButton()
            {
                Icon = NormalIcon.CreateIcon("Material.FileTreeOutline"),
                Title = "浏览DA节点",
                Margin = new Thickness(4)
            };
            opcDAButton.Click += DaBroeseButton_Click;
            DG_Header.Children.Add(opcDAButton);
        }
        private void DaBroeseButton_Click(object sender, RoutedEventArgs e)
        {
            ShowDABrowse(null);
        }

        private void IconButton_Click(object sender, RoutedEventArgs e)
        {
            ShowUaBrowser(null);
        }
        
        /// <summary>
        /// Only a change to RegName recomputes IsDefined; changes to other properties do not affect
        /// it.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RegAnnotationExViewModel.RegName))
            {
                if (sender is RegAnnotationExViewModel reg)
                {
                    reg.IsDefined = CheckRegExists(reg);
                }
            }
        }
        /// <summary>
        /// 检查寄存器列表中是否存在寄存器地址
        /// </summary>
        /// <param name="regAnn"></param>
        /// <returns></returns>
        private bool CheckRegExists(RegAnnotationExViewModel regAnn)
        {
            // Virtual devices, and rows whose register kind is not the default, skip the
            // address check and always count as defined (this build has no CIP drivers).
            if (typeof(VirtualDevice).IsAssignableFrom(baseDeviceType) || regAnn.RegKind != default(RegKind))
            {
                return true;
            }
            // A row with no register name is never defined for the default register kind on a
            // non-virtual device.
            if (string.IsNullOrEmpty(regAnn.RegName))
            {
                return false;
            }
            // The RegName must match a key of the register map built in the Loaded handler.
            return RegDicSource.ContainsKey(regAnn.RegName);
        }

        #endregion
        /// <summary>
        /// Cancels the grid's own row removal. Rows that are still new are dropped from both lists,
        /// while existing rows are only flagged IsDeleted and stay in the lists.
        /// </summary>
        private void UctAnnotationDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            e.Cancel = true;
            if (e.DeletedItems != null)
            {
                // The loop runs backwards over the deleted items, from the last index to the
                // first.
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    RegAnnotationExViewModel del = e.DeletedItems[i] as RegAnnotationExViewModel;
                    if (del != null)
                    {
                        if (del.IsNewItem)
                        {
                            regAnnotations.Remove(del);
                            DisplayRegAnnotations.Remove(del);
                        }
                        else
                        {
                            del.IsDeleted = true;
                        }

                        // The IsDefined handler is detached from every deleted row, including the
                        // flagged rows that remain in the list.
                        del.PropertyChanged -= Item_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// A double-click opens the trigger parameter editor only when it lands on a plain text
        /// column bound to TriggerParameter on a row whose TriggerModel is not None.
        /// </summary>
        private void DG_Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this);
            try
            {
                var cellContent = this.GetElementFromPoint<DataGridCell>(position);
                if (cellContent != null)
                {
                    // The exact type is compared, so columns derived from DataGridTextColumn are
                    // ignored.
                    if (cellContent.Column.GetType() == typeof(DataGridTextColumn))
                    {
                        RegAnnotationExViewModel annotation = (RegAnnotationExViewModel)cellContent.DataContext;
                        if (annotation.TriggerModel == Machine.AlarmConfig.TriggerModel.None)
                        {
                            return;
                        }
                        // The column is identified by its binding path rather than by the column
                        // object. Any exception, such as a failed cast of the cell's data context,
                        // is dropped by the catch below.
                        if (((Binding)((DataGridTextColumn)cellContent.Column).Binding).Path.Path == nameof(annotation.TriggerParameter))
                        {
                            TriggerParameterEdit(annotation);
                        }
                    }

                }
            }
            catch (Exception)
            {
                //中间有错误,直接不做任何操作
            }

        }
        /// <summary>
        /// Adds a blank row at the end of both lists and selects it. Any exception is ignored.
        /// </summary>
        public override void CreateNew()
        {
            try
            {
                 this.CreateAnnotation();
            }
            catch (Exception)
            {
                //ignore
            }
        }
        /// <summary>
        /// With more than one selected row, all of them are copied as a batch; otherwise only the
        /// current row is copied.
        /// </summary>
        public override void Copy()
        {
            if (this.SelectedItems.Count > 1)
            {
                CreateAnnotation(this.SelectedItems as ObservableCollection<object>);
                return;
            }
            RegAnnotationExViewModel currentAnnotation = this.GetCurrentItem() as RegAnnotationExViewModel;
            if (currentAnnotation != null)
            {
                CreateAnnotation(currentAnnotation);
            }
        }

        /// <summary>
        /// Clones each selected row and inserts the clones in selection order right after the last
        /// selected row, in both lists. For example, if the last selected row is at index 3 and two
        /// rows are copied, the clones go to indices 4 and 5.
        /// </summary>
        private void CreateAnnotation(ObservableCollection<object> annotations)
        {
            List<RegAnnotationExViewModel> newAnnotations = annotations.Select(t => GenerateAnnotation((RegAnnotationExViewModel)t)).ToList();
            var idx = regAnnotations.IndexOf(annotations.Last() as RegAnnotationExViewModel);
            var idxDis = DisplayRegAnnotations.IndexOf(annotations.Last() as RegAnnotationExViewModel);
            for (int i = 0; i < newAnnotations.Count; i++)
            {
                regAnnotations.Insert(idx + 1 + i, newAnnotations[i]);
                DisplayRegAnnotations.Insert(idxDis + 1 + i, newAnnotations[i]);
            }
            // The grid scrolls so that the source row sits about five rows below the top, or to
            // the top when it is near the start.
            if (idx > 5)
            {
                ScrollTo(idx - 5);
            }
            else
            {
                ScrollTo(0);
            }
            // The selection is replaced by the new clones so they can be copied or moved again at
            // once.
            this.SelectedItems.Clear();
            foreach (var newAnnotation in newAnnotations)
            {
                this.SelectedItems.Add(newAnnotation);
            }
        }
        /// <summary>
        /// Creates one row: a clone placed just after the given row in both lists, or a blank row
        /// appended to both when no row is given.
        /// </summary>
        private void CreateAnnotation(RegAnnotationExViewModel annotation = null)
        {
            RegAnnotationExViewModel newAnnotation = GenerateAnnotation(annotation);

            if (annotation != null)
            {
                var index = regAnnotations.IndexOf(annotation);
                regAnnotations.Insert(index + 1, newAnnotation);
                var indexDis = DisplayRegAnnotations.IndexOf(annotation);
                DisplayRegAnnotations.Insert(indexDis + 1, newAnnotation);
            }
            else
            {
                regAnnotations.Add(newAnnotation);
                DisplayRegAnnotations.Add(newAnnotation);
            }
            // The new row gets the RegName handler and its IsDefined flag is computed, as for rows
            // loaded in the constructor.
            newAnnotation.PropertyChanged += Item_PropertyChanged;
            newAnnotation.IsDefined = CheckRegExists(newAnnotation);
            SelectedItem = newAnnotation;
            // The scroll position is taken from the source row. With no source, IndexOf(null)
            // returns -1, so the grid scrolls to the top.
            var dis_index = DisplayRegAnnotations.IndexOf(annotation);
            if (dis_index > 5)
            {
                ScrollTo(dis_index - 5);
            }
            else
            {
                ScrollTo(0);
            }
        }

        /// <summary>
        /// Builds a new row without adding it. A clone keeps the source's Parent and gets an
        /// increased Variable, RegName and Annotation; with no source, a blank row is created under
        /// RegAnnGroup.
        /// </summary>
        private RegAnnotationExViewModel GenerateAnnotation(RegAnnotationExViewModel annotation = null)
        {
            RegAnnotationExViewModel newAnnotation;
            if (annotation != null)
            {
                newAnnotation = annotation.JsonClone();
                newAnnotation.Parent = annotation.Parent;
                var oldVariable = newAnnotation.Variable;
                var oldRegName = newAnnotation.RegName;
                var oldAnnotation = newAnnotation.Annotation;
                try
                {
                    // Only Variable's increase is given the existing variable names. RegName and
                    // Annotation get empty lists, so they are increased without checking existing
                    // values.
                    oldVariable = newAnnotation.Variable.Increase(regAnnotations.Select(t => t.Variable).ToList(), 1);
                    oldRegName = newAnnotation.RegName.Increase(new List<string>(), 1);
                    oldAnnotation = newAnnotation.Annotation.Increase(new List<string>(), 1);
                }
                catch (Exception ex)
                {
                    // If one increase throws, the fields computed before it keep their new values
                    // and the rest keep the source's. For example, a failure on RegName leaves a
                    // new Variable with the old RegName and Annotation.
                    MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, $"{ex}");
                }

                newAnnotation.Variable = oldVariable;
                newAnnotation.RegName = oldRegName;
                newAnnotation.Annotation = oldAnnotation;
                newAnnotation.IsDefined = CheckRegExists(newAnnotation);
            }
            else
            {
                newAnnotation = new RegAnnotationExViewModel { Parent = RegAnnGroup };
            }

            return newAnnotation;
        }

        /// <summary>
        /// Handler for dropped files; the import's true or false result is not used.
        /// </summary>
        public async void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }

        /// <summary>
        /// Reads the file's annotation sheet on a worker thread, then replaces all rows on the UI
        /// thread. It returns false if any step throws, and true otherwise, even when the sheet
        /// returned no data and nothing changed.
        /// </summary>
        public override async Task<bool> ImportData(string fileName)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var dt = ExcelHelper.GetImportData<RegAnnotationExViewModel>(fileName, ExportSheetName);
                    Dispatcher.Invoke(() =>
                    {
                        if (dt != null)
                        {
                            // The list is emptied item by item instead of being replaced, which
                            // keeps the collection instance that RegAnnGroup also holds.
                            while (regAnnotations.Count > 0)
                            {
                                regAnnotations.RemoveAt(0);
                            }

                            foreach (RegAnnotationExViewModel item in dt)
                            {
                                // Each imported row's IsDefined is computed against the current
                                // register map before it is added.
                                item.IsDefined = CheckRegExists(item);
                                regAnnotations.Add(item);
                            }

                            // The filter is reapplied so the displayed list shows the imported
                            // rows.
                            OnGroupFilterChange(SelectedGroups);
                        }
                    });

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            await ImportData(e.OpenFileName);
        }

        /// <summary>
        /// After the grid's own copy, the selected rows are also put on the clipboard as JSON under
        /// the custom format "regAnn".
        /// </summary>
        protected override void OnExecutedCopy(ExecutedRoutedEventArgs args)
        {
            base.OnExecutedCopy(args);

            if (SelectedItems.Count > 0)
            {
                Clipboard.SetData("regAnn", SelectedItems.JsonSerialize());
            }
        }

        /// <summary>
        /// 应用分组过滤
        /// </summary>
        public override void OnInitGroup()
        {
            // ToLookup on GroupName gives each distinct group once, including rows with no group.
            var groups = regAnnotations.ToLookup(t => t.GroupName).Select(t => t.Key);
            InitGroupFilter(groups);
            OnGroupFilterChange(SelectedGroups);
        }

        /// <summary>
        /// Moves the selected rows, or the current row when nothing is selected, one place down in
        /// the full list. No move happens unless there is a current row.
        /// </summary>
        public override void MoveDown()
        {
            if (regAnnotations != null)
            {
                var currentAnn = this.GetCurrentItem() as RegAnnotationExViewModel;
                if (currentAnn != null)
                {
                    int idx = regAnnotations.IndexOf(currentAnn);
                    if (SelectedItems.Count > 0)
                    {
                        // The selection is walked from its last entry, and a row moves only if the
                        // position after it is below the grid's Items count.
                        for (int i = this.SelectedItems.Count - 1; i >= 0; i--)
                        {
                            var item = this.SelectedItems[i];
                            var sidx = regAnnotations.IndexOf(item as RegAnnotationExViewModel);
                            if (sidx + 1 < this.Items.Count)
                            {
                                regAnnotations.Move(sidx, sidx + 1);
                            }
                        }
                    }
                    else
                    {
                        // Without a selection, a current row at the last index or not found in the
                        // list (-1) is not moved. For example, with 5 rows, index 2 moves to 3 and
                        // index 4 stays.
                        if (idx + 1 >= this.Items.Count || idx < 0)
                        {
                            return;
                        }
                        regAnnotations.Move(idx, idx + 1);
                    }
                }
            }
            // The base moves rows in ItemsSource; when that is the full list it was moved above already.
            if (!ReferenceEquals(ItemsSource, regAnnotations))
            {
                base.MoveDown();
            }
        }

        /// <summary>
        /// Moves the selected rows, or the current row when nothing is selected, one place up in
        /// the full list. Nothing moves if the current row is already first, even when other
        /// selected rows are lower.
        /// </summary>
        public override void MoveUp()
        {
            if (regAnnotations != null)
            {
                var currentAnn = this.GetCurrentItem() as RegAnnotationExViewModel;
                if (currentAnn != null)
                {
                    int idx = regAnnotations.IndexOf(currentAnn);

                    if (idx <= 0)
                    {
                        return;
                    }

                    if (SelectedItems.Count > 0 && idx > 0)
                    {
                        foreach (var item in this.SelectedItems)
                        {
                            // The position is taken from the full list; a row already at the top
                            // stays where it is.
                            int sidx = regAnnotations.IndexOf(item as RegAnnotationExViewModel);
                            if (sidx > 0)
                            {
                                regAnnotations.Move(sidx, sidx - 1);
                            }
                        }
                    }
                    else
                    {
                        regAnnotations.Move(idx, idx - 1);
                    }
                }
            }
            // The base moves rows in ItemsSource; when that is the full list it was moved above already.
            if (!ReferenceEquals(ItemsSource, regAnnotations))
            {
                base.MoveUp();
            }
        }

        /// <summary>
        /// Runs the device configuration's annotation check over every row of the full list. It
        /// shows the returned errors in a message box, or a success toast when the result is empty.
        /// </summary>
        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            var result = DeviceCfgViewModel.AnntationCheck(regAnnotations, "当前页面");
            if (!string.IsNullOrEmpty(result))
            {
                MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, result);
            }
            else
            {
                (Application.Current as IApp).ShowToast("当前页面无错误",
                              ControlStyle.Success);
            }
        }

        /// <summary>
        /// Detaches this grid's handlers and releases its references to the dictionary, alarm codes
        /// and register map.
        /// </summary>
        public override void Dispose()
        {
            // regAnnotations is the group's own collection, shared with RegAnnGroup, so only this
            // grid's handlers are detached from it.
            if (regAnnotations != null)
            {
                foreach (var reg in regAnnotations)
                {
                    reg.PropertyChanged -= Item_PropertyChanged;
                }
            }
            // Only the displayed copy is cleared; the group's rows are left in place.
            DisplayRegAnnotations?.Clear();
            DataDictionary = null;
            RegDicSource = new Dictionary<string, RegInfo>();
            AlarmCodes = null;
        }

        /// <summary>
        /// Dependency property holding the command that opens the trigger parameter editor, set by
        /// the base constructor and used as the trigger parameter column's operate command.
        /// </summary>
        public static readonly DependencyProperty TriggerParameterEditCommandProperty =
            DependencyProperty.Register(nameof(TriggerParameterEditCommand), typeof(ICommand), typeof(UctAnnotationDataGrid), new PropertyMetadata(null));

        public ICommand TriggerParameterEditCommand
        {
            get => (ICommand)GetValue(TriggerParameterEditCommandProperty);
            set => SetValue(TriggerParameterEditCommandProperty, value);
        }
    }
}
