/*
 * Edits the historical data storage tasks of a device configuration in this grid, and shows the
 * column-to-register mappings of the selected task in the second grid, DG_Mapping. The task list,
 * database resources and device list are the same collection objects held by the
 * DeviceCfgViewModel passed in, so every add, remove or flag set here changes that view model
 * directly. The constructor wires the column commands; selection changes, table refreshes and
 * mapping imports rebind DG_Mapping. New tasks come from a child window or from cloning the
 * current row. Excel imports replace either the whole task list or the mappings of the selected
 * task.
 */
#nullable enable
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.HDA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctHDATaskDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctHDATaskDataGrid : TriggerTaskGrid
    {
        /// <summary>
        /// Assigned only by the constructor that takes a DeviceCfgViewModel; every other member
        /// reads it as the live task collection of that view model.
        /// </summary>
        private readonly ObservableCollection<HDATaskConfigViewModel> _hdaTasks = null!;
        /// <summary>
        /// Starts empty and is replaced by the view model's database resource collection, which new
        /// and copied tasks receive as a fresh copy.
        /// </summary>
        private readonly ObservableCollection<DatabaseResourceViewModel> _databaseResource = new();

        public UctHDATaskDataGrid()
        {
            InitializeComponent();
        }

        public UctHDATaskDataGrid(DeviceCfgViewModel deviceCfgViewModel)
            : this()
        {
            // All setup runs inside one try, so an exception part-way leaves the later columns
            // without commands or sources and is only traced.
            try
            {
                DeviceCfgViewModel = deviceCfgViewModel;
                ExportSheetName = "数据存储任务";
                Annotations = deviceCfgViewModel.AnnotationGroups;
                _databaseResource = deviceCfgViewModel.DataBaseResources;
                DeviceItems = deviceCfgViewModel.Devices;
                _hdaTasks = deviceCfgViewModel.HDATasks;
                // ItemsSource and _hdaTasks must be set before OnInitGroup, because the group
                // names are read from the task collection.
                ItemsSource = _hdaTasks;

                // 初始化主机分组
                OnInitGroup();

                BeginRowDelete += UctHDATaskDataGrid_BeginRowDelete;
                Col_LinkReg.OperateCommand = new SCADA.CommonCtrl.Wpf.DelegateCommand(obj => LinkRegEdit(obj), task => true);
                Col_LinkReg.CanExtendEdit = true;
                // Clearing empties MachineId and Variable on the existing LinkReg object instead
                // of replacing it, so any bindings to that object stay attached.
                Col_LinkReg.ClearCommand = new SCADA.CommonCtrl.Wpf.DelegateCommand(task =>
                {
                    var hdaTask = (HDAMappingItemViewModel)task;
                    var hdaLinkReg = hdaTask.LinkReg;
                    hdaLinkReg.MachineId = "";
                    hdaLinkReg.Variable = "";
                }, task => true);

                // Opens a one-field window that limits the choice to the Name values of the task's
                // Tables. On confirm it stores the name, waits for the mapping refresh, and
                // rebinds the mapping grid.
                Col_TableSelect.OperateCommand = new SCADA.CommonCtrl.Wpf.DelegateCommand(obj =>
                {
                    var task = (HDATaskConfigViewModel)obj;
                    _ = task.TriggerConfig.TriggerRegInfo.Clone();

                    BaseUctFrm? parent = VisualHelper.GetParentObject<BaseUctFrm>(this);

                    var dbTableProperty = new AutoViewProperty<string>()
                    {
                        DisplayName = "数据表",
                        Icon = "Table",
                        StringType = SCADA.CommonLib.StringType.IsLimited,
                        OptionItemsSource = task.Tables,
                        DisplayMemberPath = "Name",
                        SelectedValuePath = "Name",
                        Value = task.TableName
                    };

                    parent!.ShowChildWindow(new AutoView(
                            new List<AutoViewProperty> { dbTableProperty },
                            1,
                            System.Windows.Controls.Orientation.Horizontal),
                        true, true, "选择数据表",
                        async () =>
                        {
                            task.TableName = dbTableProperty.Value;
                            try
                            {
                                await task.MappingRefresh;
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError(ex.ToString());
                                return;
                            }
                            // The refresh is awaited, so the selection may have moved meanwhile.
                            // The grid is rebound only if this task is still current, so another
                            // task's mappings are not overwritten.
                            if (CurrentItem == task)
                            {
                                DG_Mapping.ItemsSource = task.Mapping.Values.ToList();
                            }
                        });
                }, task => true);

                Col_DataBase.ItemsSource = _databaseResource;
                // Only enabled devices are offered, and ToList takes the list once at
                // construction. A device enabled later does not appear in this column.
                Col_MainMachine.ItemsSource = DeviceItems.Where(t => t.IsEnable).ToList();

                // Only trigger models whose numeric value is below 200 are offered in the
                // drop-down.
                Col_TriggerModel.ItemsSource = EnumHelper.GetDisplayDictionary(typeof(TriggerModel)).Where(t => (int)t.Key < 200);
                Col_TriggerParameter.OperateCommand = new SCADA.CommonCtrl.Wpf.DelegateCommand(TriggerParameterEditHandle, task =>
                {
                    // Parameter editing is allowed only for a storage task whose trigger model is
                    // not the zero value.
                    return task is HDATaskConfigViewModel plcHdaTask && plcHdaTask.TriggerConfig.TriggerModel != 0;
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        public override void OnInitGroup()
        {
            // ToLookup keys give each group name once, in first-seen order; the current group
            // selection is then reapplied as the filter.
            var groups = _hdaTasks.ToLookup(t => t.GroupName).Select(t => t.Key);
            InitGroupFilter(groups);

            OnGroupFilterChange(SelectedGroups);
        }

        private void UctHDATaskDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // The grid's own delete is always cancelled and done here instead. Unsaved new tasks
            // leave the collection, while saved tasks are only flagged IsDeleted and stay listed.
            e.Cancel = true;

            if (e.DeletedItems != null)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    var task = e.DeletedItems[i] as HDATaskConfigViewModel;

                    if (task != null)
                    {
                        if (task.IsNewItem)
                        {
                            _hdaTasks.Remove(task);
                        }
                        else
                        {
                            task.IsDeleted = true;
                        }
                    }
                }
            }
        }

        public override void CreateNew()
        {
            CreateAnnotation();
        }

        public override void Copy()
        {
            var plcfproA = GetCurrentItem();

            if (plcfproA is HDATaskConfigViewModel hdaTask)
            {
                CreateAnnotation(hdaTask);
            }
        }

        /// <summary>
        /// With a source task, a JSON clone is added at once under an incremented name that avoids
        /// existing task names. Without one, a default task named from "HDA" is edited in a child
        /// window first.
        /// </summary>
        private void CreateAnnotation(HDATaskConfigViewModel? hdaTask = null)
        {
            HDATaskConfigViewModel newHDATask;
            if (hdaTask != null)
            {
                newHDATask = hdaTask.JsonClone();
                // The clone gets its own copy of the database resource list rather than the
                // serialized one.
                newHDATask.DataBaseResource = new ObservableCollection<DatabaseResourceViewModel>(_databaseResource);
                newHDATask.TaskName = SCADA.CommonLib.Helper.StringHelper.Increase(newHDATask.TaskName, _hdaTasks.Select(t => t.TaskName), 1);
                _hdaTasks.Add(newHDATask);
                return;
            }

            var hdaTaskDefult = new HDATaskConfigViewModel
            {
                TaskName = SCADA.CommonLib.Helper.StringHelper.Increase("HDA", _hdaTasks.Select(t => t.TaskName), 1)
            };
            hdaTaskDefult.DataBaseResource = new ObservableCollection<DatabaseResourceViewModel>(_databaseResource);

            var view = new AutoView(hdaTaskDefult)
            {
                Title = "添加数据存储任务",
            };
            // If no BaseUctFrm parent is found, no window opens and no task is added.
            VisualHelper.GetParentObject<BaseUctFrm>(this)?.ShowChildWindow(view, "添加数据存储任务", () =>
            {
                Dispatcher.Invoke(() =>
                {
                    // A clone of the edited default is stored, so the object bound to the form is
                    // not the one kept in the list.
                    var newItem = hdaTaskDefult.JsonClone();
                    newItem.DataBaseResource = new ObservableCollection<DatabaseResourceViewModel>(_databaseResource);
                    _hdaTasks.Add(newItem);
                });
                return true;
            });
        }

        /// <summary>
        /// Used for file drops; the success value returned by ImportData is discarded.
        /// </summary>
        public async void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }

        /// <summary>
        /// Reads the sheet named by ExportSheetName on a worker thread, then swaps the task list on
        /// the UI thread. A null read keeps the current tasks but still returns true; any
        /// exception, including one thrown during the swap, returns false.
        /// </summary>
        public override async Task<bool> ImportData(string fileName)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var dt = ExcelHelper.GetImportData<HDATaskConfigViewModel>(fileName,
                            ExportSheetName, 1, 1);

                    Dispatcher.Invoke(() =>
                    {
                        if (dt != null)
                        {
                            // Removing one item at a time raises a separate remove notification
                            // for each task, where Clear would raise a single reset.
                            while (_hdaTasks.Count > 0)
                            {
                                _hdaTasks.RemoveAt(0);
                            }

                            foreach (var data in dt)
                            {
                                _hdaTasks.Add(data);
                            }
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

        private void BaseEditGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Mappings reload only when the selected index differs from the one last loaded. For
            // example, reselecting row 2 when CurrentEditItemIndex is 2 does nothing.
            if (SelectedIndex != CurrentEditItemIndex)
            {
                if (SelectedItem is HDATaskConfigViewModel hdaTask)
                {
                    ReloadMappingItems(hdaTask);
                    return;
                }
            }

            // With no selection the first task is shown; ReloadMappingItems then records
            // CurrentEditItemIndex as -1.
            if (SelectedIndex == -1)
            {
                if (_hdaTasks.Count > 0)
                {
                    ReloadMappingItems(_hdaTasks.First());
                }
            }
        }

        /// <summary>
        /// Binds a list snapshot of the task's Mapping values, so later changes to Mapping show
        /// only after a rebind, as done after a table refresh or an import.
        /// </summary>
        private void ReloadMappingItems(HDATaskConfigViewModel hDATask)
        {
            CurrentEditItemIndex = SelectedIndex;
            DG_Mapping.IsReadOnly = IsReadOnly;
            DG_Mapping.ItemsSource = hDATask.Mapping.Values.ToList();
            // The task name becomes the mapping sheet name, which Btn_MappingImport_Click later
            // uses to find the matching sheet in an import file.
            DG_Mapping.ExportSheetName = hDATask.TaskName;
            // The device column offers the literal "this" followed by the IDs of enabled devices.
            Col_ChildMainMachine.ItemsSource = new List<string>() { "this" }.Concat(DeviceItems.Where(t => t.IsEnable).Select(t => t.DeviceID));
        }

        private async void Btn_ReloadItem_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem is HDATaskConfigViewModel hDATask)
            {
                var parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
                // The loading animation stays visible while the table is re-read, and the mapping
                // grid is rebound afterwards.
                parent?.AnimationConfig.Show();

                await hDATask.RefreshTable();

                DG_Mapping.ItemsSource = hDATask.Mapping.Values.ToList();

                parent?.AnimationConfig.Hide();
            }
        }

        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            await ImportData(e.OpenFileName);
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            ConfigVerification();
        }

        private async void Btn_MappingImport_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            try
            {
                await Task.Run(() =>
                {
                    // The sheet is looked up by the selected task's name; if the file has no such
                    // sheet, nothing changes.
                    var sheet = ExcelHelper.GetSheet(e.OpenFileName, DG_Mapping.ExportSheetName);
                    if (sheet == null)
                    {
                        return true;
                    }

                    var models = ExcelHelper.GetImportData<HDAMappingImportModel>(sheet);

                    Dispatcher.Invoke(() =>
                    {
                        if (SelectedItem is HDATaskConfigViewModel hdaTask)
                        {
                            // The import replaces all mappings of the selected task. Rows with an
                            // empty column name are skipped, and a repeated column name keeps its first row.
                            hdaTask.Mapping.Clear();

                            foreach (var model in models)
                            {
                                if (!string.IsNullOrEmpty(model.ColumnName) && !hdaTask.Mapping.ContainsKey(model.ColumnName))
                                {
                                    hdaTask.Mapping.Add(model.ColumnName, model.ToHDAMappingItem());
                                }
                            }

                            DG_Mapping.ItemsSource = hdaTask.Mapping.Values.ToList();
                        }

                        // The group filter is reapplied after every import, even when no storage
                        // task is selected.
                        OnGroupFilterChange(SelectedGroups);
                    });

                    return true;
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        #region BaseUctEditGridFrm 重写

        /// <summary>
        /// Only the bindings are detached; the collections belong to the DeviceCfgViewModel and are
        /// left unchanged.
        /// </summary>
        public override void Dispose()
        {
            ItemsSource = null;
            Col_DataBase.ItemsSource = null;
        }

        #endregion
    }

    /// <summary>
    /// Holds one row of a mapping sheet as read by ExcelHelper, with each property labelled through
    /// its AutoViewProperty attribute.
    /// </summary>
    class HDAMappingImportModel
    {
        [SCADA.CommonLib.AutoViewProperty("列名")]
        public string ColumnName { get; set; } = null!;

        [SCADA.CommonLib.AutoViewProperty("描述")]
        public string ColumnDesc { get; set; } = null!;

        [SCADA.CommonLib.AutoViewProperty("数据类型")]
        public string ColumDataType { get; set; } = null!;

        [SCADA.CommonLib.AutoViewProperty("是可空")]
        public bool Nullable { get; set; }

        [SCADA.CommonLib.AutoViewProperty("默认值")]
        public string DefaultValue { get; set; } = null!;

        [SCADA.CommonLib.AutoViewProperty("设备")]
        public string DeviceId { get; set; } = null!;

        [SCADA.CommonLib.AutoViewProperty("关联寄存器")]
        public string LinkReg { get; set; } = null!;

        /// <summary>
        /// Builds the column description from the row fields, then parses the register text into a
        /// new LinkRegViewModel.
        /// </summary>
        public HDAMappingItemViewModel ToHDAMappingItem()
        {
            var hDAMappingItem = new HDAMappingItemViewModel
            {
                ColumnInfo = new SCADA.CommonLib.Data.DIL.ColumnInfo()
                {
                    ColumnName = ColumnName,
                    ColumnDescription = ColumnDesc,
                    IsNullable = Nullable,
                    DataType = ColumDataType,
                    DefaultValue = DefaultValue
                },
                LinkReg = new LinkRegViewModel()
            };

            hDAMappingItem.LinkReg.UpdatePropertyByStr(LinkReg);
            // DeviceId is assigned after parsing, so the sheet's device column overrides any
            // machine id set by UpdatePropertyByStr. The item and its link always end with the
            // same device.
            hDAMappingItem.LinkReg.MachineId = DeviceId;

            hDAMappingItem.MachineId = DeviceId;

            return hDAMappingItem;
        }
    }
}
