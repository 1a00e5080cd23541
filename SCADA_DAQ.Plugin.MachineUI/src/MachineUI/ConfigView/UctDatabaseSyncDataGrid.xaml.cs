/*
 * Edits the database sync tasks of a device configuration in a WPF grid that is bound directly to
 * the device config's DatabaseSyncTasks collection, so adding, removing or flagging rows changes
 * that shared collection. Column commands open child windows on the enclosing BaseUctFrm to pick
 * source and destination tables, which are loaded asynchronously, and to edit sync and trigger
 * parameters. Selecting a task binds a second grid, DG_Mapping, to that task's column mappings and
 * fills the source column choices. Tasks can be created, copied, or replaced wholesale from an
 * Excel sheet named by ExportSheetName, and row deletes either drop new rows or mark saved ones
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.DatabaseSync;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctDatabaseSyncDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctDatabaseSyncDataGrid : TriggerTaskGrid
    {
        /// <summary>
        /// Assigned only by the device-config constructor. It is the same instance as ItemsSource
        /// and as the device config's collection, so every add or remove here shows in both.
        /// </summary>
        private readonly ObservableCollection<DataSyncConfigViewModel> _syncTasks;

        /// <summary>
        /// Starts empty but is replaced in the constructor by the device config's database list.
        /// That list is handed by reference to each task's DataBaseResource.
        /// </summary>
        private readonly ObservableCollection<DatabaseResourceViewModel> _databaseResource = new ObservableCollection<DatabaseResourceViewModel>();

        public UctDatabaseSyncDataGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so InitializeComponent has created the named columns before they are
        /// configured. Any exception is traced and swallowed, which can leave the grid partly
        /// configured.
        /// </summary>
        public UctDatabaseSyncDataGrid(DeviceCfgViewModel deviceCfgViewModel) : this()
        {
            try
            {
                DeviceCfgViewModel = deviceCfgViewModel;
                ExportSheetName = "数据库同步任务";
                Annotations = deviceCfgViewModel.AnnotationGroups;
                DeviceItems = deviceCfgViewModel.Devices;
                _databaseResource = deviceCfgViewModel.DataBaseResources;
                _syncTasks = deviceCfgViewModel.DatabaseSyncTasks;
                ItemsSource = _syncTasks;
                BeginRowDelete += UctDatabaseSyncDataGrid_BeginRowDelete;
                Col_SrcTableSelect.OperateCommand = new DelegateCommand(
                    async task =>
                    {
                        // The command parameter is the row's task object.
                        var con = (DataSyncConfigViewModel)task;
                        var parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
                        // The task is given the shared database list before its source tables are
                        // requested.
                        con.DataBaseResource = _databaseResource;
                        var prop = new AutoViewProperty<string>
                        {
                            DisplayName = "源数据表",
                            Icon = "Table",
                            StringType = StringType.None,
                            OptionItemsSource = await con.GetSrcTablesAsync(),
                            DisplayMemberPath = "Name",
                            SelectedValuePath = "Name",
                            Value = con.SrcTableName
                        };
                        // A null list stands for a failed table fetch, so a warning replaces the
                        // picker. The picker's closing action copies the chosen name into
                        // SrcTableName.
                        if (prop.OptionItemsSource != null)
                        {
                            parent.ShowChildWindow(new AutoView(new List<AutoViewProperty> { prop }, 1, System.Windows.Controls.Orientation.Horizontal), true, true, "选择源数据表", () => { con.SrcTableName = prop.Value; });
                        }
                        else
                        {
                            parent.ShowChildWindow("源数据库表信息获取失败", "警告");
                        }
                    }, task => true);
                Col_SrcDataBase.ItemsSource = _databaseResource;

                Col_DstTableSelect.OperateCommand = new DelegateCommand(
                    async task =>
                    {
                        var con = (DataSyncConfigViewModel)task;
                        con.TriggerConfig.TriggerRegInfo.Clone();
                        var parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
                        // The busy animation covers the destination table load and is hidden
                        // before either the picker or the warning opens.
                        parent.AnimationConfig.Show();
                        con.DataBaseResource = _databaseResource;
                        var prop = new AutoViewProperty<string>
                        {
                            DisplayName = "目标表",
                            Icon = "Table",
                            StringType = StringType.None,
                            OptionItemsSource = await con.GetDstTablesAsync(),
                            DisplayMemberPath = "Name",
                            SelectedValuePath = "Name",
                            Value = con.DstTableName
                        };
                        parent.AnimationConfig.Hide();
                        if (prop.OptionItemsSource != null)

                        {
                            parent.ShowChildWindow(new AutoView(new List<AutoViewProperty> { prop }, 1, System.Windows.Controls.Orientation.Horizontal), true, true, "选择目标数据表", () => { con.DstTableName = prop.Value; });
                        }
                        else
                        {
                            parent.ShowChildWindow("源数据库表信息获取失败", "警告");
                        }
                    }, task => true);
                // ToList gives this combo a snapshot, so databases added later do not appear here,
                // unlike Col_SrcDataBase, which is bound to the live collection.
                Col_DstDataBase.ItemsSource = _databaseResource.ToList();
                Col_SyncConfig.OperateCommand = new DelegateCommand(obj =>
                {
                    var task = (DataSyncConfigViewModel)obj;
                    VisualHelper.GetParentObject<BaseUctFrm>(this).ShowChildWindow(new AutoView(task.DatabaseSyncConfig), true, true, "同步参数配置");
                }, task => true);
                // Every task trigger mode (None to Cron) is offered for sync tasks.
                Col_TriggerModel.ItemsSource = EnumHelper.GetDisplayDictionary(typeof(TriggerModel)).Where(t => (TriggerModel)t.Key <= TriggerModel.Cron);
                // Trigger parameters can be edited only for a task whose trigger mode is not None.
                // Any other parameter makes the command unavailable.
                Col_TriggerParameter.OperateCommand = new DelegateCommand(TriggerParameterEditHandle, task =>
                {
                    var config = task as DataSyncConfigViewModel;
                    return config != null && config.TriggerConfig.TriggerModel != TriggerModel.None;
                });
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Cancelling stops the grid's own delete, so removal is done here instead. Items are
        /// walked from last to first, and entries that are not sync tasks are skipped. Never-saved
        /// rows leave the collection, while saved ones stay and are only flagged IsDeleted.
        /// </summary>
        private void UctDatabaseSyncDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            e.Cancel = true;
            if (e.DeletedItems == null) return;
            for (var i = e.DeletedItems.Count - 1; i >= 0; i--)
            {
                if (!(e.DeletedItems[i] is DataSyncConfigViewModel row)) continue;
                if (row.IsNewItem)
                {
                    _syncTasks.Remove(row);
                }
                else
                {
                    row.IsDeleted = true;
                }
            }
        }


        /// <summary>
        /// Opens the add-task dialog rather than adding a row at once.
        /// </summary>
        public override void CreateNew()
        {
            CreateAnnotation();
        }

        /// <summary>
        /// Does nothing unless the current item is a sync task.
        /// </summary>
        public override void Copy()
        {
            if (GetCurrentItem() is DataSyncConfigViewModel task)
            {
                CreateAnnotation(task);
            }
        }

        /// <summary>
        /// With a task it adds a copy at once. Without one it shows a dialog and adds the task only
        /// from the dialog's confirm action.
        /// </summary>
        private void CreateAnnotation(DataSyncConfigViewModel syncTask = null)
        {
            if (syncTask != null)
            {
                //Clone
                var added = syncTask.JsonClone();
                // The copy gets its own collection holding the same databases, not the shared
                // instance that the new-task path assigns.
                added.DataBaseResource = new ObservableCollection<DatabaseResourceViewModel>(_databaseResource);
                // The name is built by Increase from the source's name and every existing task
                // name.
                added.TaskName = syncTask.TaskName.Increase(_syncTasks.Select(t => t.TaskName));
                _syncTasks.Add(added);
            }
            else
            {
                //New
                DataSyncConfigViewModel newTask = new DataSyncConfigViewModel()
                {
                    TaskName = "数据库同步".Increase(_syncTasks.Select(t => t.TaskName)),
                    DataBaseResource = _databaseResource
                };
                var autoView = new AutoView(newTask) { Title = "添加同步任务" };
                var parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
                // With no BaseUctFrm ancestor nothing is shown and nothing is added.
                parent?.ShowChildWindow(autoView, "添加数据存储任务", () =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // The dialog-bound object is cloned, so the added row is a separate object
                        // from the one the form edited.
                        var newTask1 = newTask.JsonClone();
                        newTask1.DataBaseResource = _databaseResource;
                        _syncTasks.Add(newTask1);
                    });
                    return true;
                });
            }
        }


        /// <summary>
        /// Fire-and-forget: the success flag from ImportData is dropped.
        /// </summary>
        public async void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }

        public override async Task<bool> ImportData(string fileName)
        {
            // The Excel read runs on a thread-pool thread, and changes to the grid-bound
            // collection are sent back to the UI thread through Dispatcher.Invoke.
            return await Task.Run(() =>
            {
                try
                {
                    var dt = ExcelHelper.GetImportData<DataSyncConfigViewModel>(fileName, ExportSheetName);
                    Dispatcher.Invoke(() =>
                    {
                        // A null read leaves the existing tasks untouched, yet the method still
                        // returns true.
                        if (dt != null)
                        {
                            // Existing tasks are removed one at a time, then the imported tasks
                            // are appended in the order they were read.
                            while (_syncTasks.Count > 0)
                            {
                                _syncTasks.RemoveAt(0);
                            }

                            foreach (var t in dt)
                            {
                                _syncTasks.Add(t);
                            }
                        }
                    });
                    return true;
                }
                catch (Exception)
                {
                    // Any exception, from the read or from the UI update, gives false.
                    return false;
                }
            });
        }


        /// <summary>
        /// Reacts only when the selection moves to a different task row. CurrentEditItemIndex
        /// remembers which row the mapping grid currently shows.
        /// </summary>
        private async void BaseEditGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (SelectedIndex != CurrentEditItemIndex && SelectedItem is DataSyncConfigViewModel syncTask)
            {
                CurrentEditItemIndex = SelectedIndex;
                syncTask.DataBaseResource = _databaseResource;
                DG_Mapping.ItemsSource = syncTask.Mapping;
                var parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
                parent?.AnimationConfig.Show();
                // SrcCloumns is read off the UI thread while the busy animation is shown.
                var dst = await Task.Run(() =>
                {
                    return syncTask.SrcCloumns;
                });
                // When the source columns cannot be read, the combo falls back to the source names
                // already mapped. Mappings that share a SrcColumnName appear once.
                dst = dst ?? syncTask.Mapping.Where(t => !string.IsNullOrWhiteSpace(t.DstColumnInfo.ColumnName) && !string.IsNullOrEmpty(t.SrcColumnInfo.ColumnName)).GroupBy(t => t.SrcColumnName).ToDictionary(g => g.Key, g => new ColumnInfo());
                Col_SrcColumn.ItemsSource = dst;
                parent?.AnimationConfig.Hide();
                // The mapping grid follows this grid's read-only state.
                DG_Mapping.IsReadOnly = IsReadOnly;
            }
            else if (SelectedIndex == -1)
            {
                // Resetting to -1 makes the next selection of any row reload its mappings.
                CurrentEditItemIndex = SelectedIndex;
                DG_Mapping.ItemsSource = null;
            }
        }

        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            await ImportData(e.OpenFileName);
        }

        private async void Btn_ReloadItem_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem is DataSyncConfigViewModel syncTask)
            {
                var parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
                parent?.AnimationConfig.Show();
                // RefreshTable reports success as a bool, which chooses the toast. The mapping
                // grid is rebound afterwards so it shows Mapping as it stands after the refresh.
                var has = await syncTask.RefreshTable();
                if (!has)
                {
                    (System.Windows.Application.Current as IApp).ShowToast("加载失败");
                }
                else
                {
                    (System.Windows.Application.Current as IApp).ShowToast("加载成功", ControlStyle.Success);
                }

                parent?.AnimationConfig.Hide();
                DG_Mapping.ItemsSource = syncTask.Mapping;
            }
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Runs ConfigVerification on the grid.
            ConfigVerification();
        }

        public override void Dispose()
        {
            // Both collections belong to the device config by reference, so clearing them here
            // empties them there too.
            _syncTasks.Clear();
            _databaseResource.Clear();
        }
    }
}
