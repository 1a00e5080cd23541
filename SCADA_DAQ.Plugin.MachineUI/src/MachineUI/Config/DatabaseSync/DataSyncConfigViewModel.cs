/*
 * Edits a database-sync trigger task. It holds a source and a target database, picked by resource
 * Id from DataBaseResource, a table on each side, and a list of column mappings keyed by the
 * target column names. OnDatabaseConfigUpdated resolves the two Ids into SrcDataBaseConfig and
 * DstDataBaseConfig, which the lazy table lists, the column cache, the preview commands and
 * RefreshTable all read. Changing a selection clears the matching cache, so the next read goes
 * back to the database. DataBaseResource has to be set before the Ids can resolve. Create and
 * Restore load a stored DataSyncConfig, and the explicit conversion writes one back.
 */
using Newtonsoft.Json;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfWindow;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.Config.DatabaseSync
{
    public class DataSyncConfigViewModel : TriggerTaskConfigViewModel
    {
        /// <summary>
        /// One row per target column after RefreshTable. Restore replaces the whole collection,
        /// while RefreshTable clears it and refills it in place.
        /// </summary>
        public ObservableCollection<DatabaseSyncMappingItemViewModel> Mapping { get; set; } = new ObservableCollection<DatabaseSyncMappingItemViewModel>();

        public DataSyncConfigViewModel()
        {
            // Assigned through the property setter, so the change handler is attached from the
            // start.
            this.DatabaseSyncConfig = new DatabaseSyncConfigViewModel { Parent = this };

            // Preview: opens a modal window with a read-only grid that holds the first 10 rows of
            // the selected source table.
            this.SourceTablePre = new DelegateCommand(() =>
            {
                var testData = this.SrcDataBaseConfig.GetDB().CreateTable(this.SrcTableName).GetTopN(10);
                var grid = new SmartGrid
                {
                    AutoGenerateColumns = true,
                    DataSource = testData,
                    IsReadOnly = true,
                };
                var window = new WrapWindow
                {
                    Content = grid,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    FontSize = 14,
                };
                window.ShowDialog();
            }, () => SrcDataBaseConfig != null && !string.IsNullOrEmpty(this.SrcTableName))
            {
                ButtonKind = ButtonKind.IconOnly,
                DisplayModel = DisplayModel.Border,
            };

            // Same preview for the target side, gated on the target config and the target table
            // name.
            this.DstTablePre = new DelegateCommand(() =>
            {
                var testData = this.DstDataBaseConfig.GetDB().CreateTable(this.DstTableName).GetTopN(10);
                var grid = new SmartGrid
                {
                    AutoGenerateColumns = true,
                    DataSource = testData,
                    IsReadOnly = true,
                };
                var window = new WrapWindow
                {
                    Content = grid,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    FontSize = 14,
                };
                window.ShowDialog();
            }, () => DstDataBaseConfig != null && !string.IsNullOrEmpty(this.DstTableName))
            {
                ButtonKind = ButtonKind.IconOnly,
                DisplayModel = DisplayModel.Border,
            };
        }

        #region 属性
        private DatabaseSyncConfigViewModel _DatabasSyncConfig;

        public DatabaseSyncConfigViewModel DatabaseSyncConfig
        {
            get => _DatabasSyncConfig;
            set
            {
                // Precondition: value must not be null, because Parent and the handler are set on
                // it right after. The old instance is unhooked first, so it stops forwarding its
                // changes once it is replaced.
                if (value != _DatabasSyncConfig)
                {
                    if (_DatabasSyncConfig != null)
                    {
                        _DatabasSyncConfig.PropertyChanged -= _DatabasSyncConfig_PropertyChanged;
                    }
                    _DatabasSyncConfig = value;
                    OnPropertyChanged(nameof(DatabaseSyncConfig));

                    _DatabasSyncConfig.Parent = this;
                    _DatabasSyncConfig.PropertyChanged += _DatabasSyncConfig_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any change inside the nested sync settings is reported as a change of their string form,
        /// so bindings on DataBaseSyncConfigStr refresh.
        /// </summary>
        private void _DatabasSyncConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(DataBaseSyncConfigStr));
        }

        /// <summary>
        /// Reads and writes go through the nested view model's own ToString and
        /// UpdatePropertyByStr.
        /// </summary>
        public string DataBaseSyncConfigStr
        {
            get => DatabaseSyncConfig.ToString();
            set => this.DatabaseSyncConfig.UpdatePropertyByStr(value);
        }

        private string _SrcDatabaseResourceId;

        [AutoViewProperty("源数据库", Icon = "DatabaseArrowRightOutline", StringType = StringType.None, OptionItemsSource = nameof(DataBaseResource), DisplayMemberPath = "DataBaseConfig.ResourceName", SelectedValuePath = "Id", DisplayIndex = 5)]
        public string SrcDatabaseResourceId
        {
            get => _SrcDatabaseResourceId;
            set
            {
                if (value != _SrcDatabaseResourceId)
                {
                    _SrcDatabaseResourceId = value;

                    // The configs are resolved again before the caches are cleared, so the next
                    // read of SrcTables lists the newly chosen database. SrcTableName itself is
                    // not reset.
                    this.OnDatabaseConfigUpdated();

                    this._srctables = null;
                    this._srcColumns = null;
                    OnPropertyChanged(nameof(SrcDatabaseResourceId));
                    OnPropertyChanged(nameof(SrcTables));
                }
            }
        }


        private string _SrcTableName;

        [AutoViewProperty("源数据表", Icon = "TableArrowRight", OptionItemsSource = nameof(SrcTables), CommandBindingPath = nameof(SourceTablePre), DisplayMemberPath = "Name", SelectedValuePath = "Name", DisplayIndex = 6)]
        public string SrcTableName
        {
            get => _SrcTableName;
            set
            {
                // Clearing _srcColumns makes SrcCloumns read the columns of the new table. Before
                // DataBaseResource is set, as can happen during Restore, the source config is null
                // and no refresh runs.
                if (value != _SrcTableName)
                {
                    _SrcTableName = value;
                    OnPropertyChanged(nameof(SrcTableName));

                    this._srcColumns = null;

                    if (SrcDataBaseConfig == null)
                    {
                        return;
                    }
                    // RefreshTableColumn does not wait for the refresh, so the Mapping
                    // notification below fires before the rows are rebuilt. The later Clear and
                    // Add calls raise their own collection change events.
                    RefreshTableColumn();
                    OnPropertyChanged(nameof(Mapping));
                }
            }
        }

        private DelegateCommand _SourceTablePre;

        [JsonIgnore]
        public DelegateCommand SourceTablePre
        {
            get => _SourceTablePre;
            set
            {
                if (value != _SourceTablePre)
                {
                    _SourceTablePre = value;
                    OnPropertyChanged(nameof(SourceTablePre));
                }
            }
        }

        private DelegateCommand _DstTablePre;

        [JsonIgnore]
        public DelegateCommand DstTablePre
        {
            get => _DstTablePre;
            set
            {
                if (value != _DstTablePre)
                {
                    _DstTablePre = value;
                    OnPropertyChanged(nameof(DstTablePre));
                }
            }
        }

        private string _DstDatabaseResourceId;

        [AutoViewProperty("目标库", Icon = "DatabaseArrowLeftOutline", StringType = StringType.None, OptionItemsSource = nameof(DstDataBaseResource), DisplayMemberPath = "DataBaseConfig.ResourceName", SelectedValuePath = "Id", DisplayIndex = 7)]
        public string DstDatabaseResourceId
        {
            get => _DstDatabaseResourceId;
            set
            {
                if (value != _DstDatabaseResourceId)
                {
                    _DstDatabaseResourceId = value;
                    // Only the target table cache is cleared here; the cached source columns stay
                    // valid.
                    this.OnDatabaseConfigUpdated();

                    this._dsttables = null;

                    OnPropertyChanged(nameof(DstDatabaseResourceId));
                    OnPropertyChanged(nameof(DstTables));
                }
            }
        }


        private string _DstTableName;

        [AutoViewProperty("目标表", Icon = "TableArrowLeft", OptionItemsSource = nameof(DstTables), CommandBindingPath = nameof(DstTablePre), DisplayMemberPath = "Name", SelectedValuePath = "Name", DisplayIndex = 8)]
        public string DstTableName
        {
            get => _DstTableName;
            set
            {
                if (value != _DstTableName)
                {
                    _DstTableName = value;
                    OnPropertyChanged(nameof(DstTableName));

                    // The refresh is started only once a source database has resolved. A missing
                    // target database is handled inside RefreshTable, which then returns false.
                    if (SrcDataBaseConfig == null)
                    {
                        return;
                    }

                    RefreshTableColumn();

                    OnPropertyChanged(nameof(Mapping));
                }
            }
        }

        /// <summary>
        /// Runs RefreshTable from the property setters without awaiting it. The failure is caught
        /// here, because an exception leaving an async void method cannot be caught by the caller,
        /// and its message is shown in a message box.
        /// </summary>
        private async void RefreshTableColumn()
        {
            try
            {
                await this.RefreshTable();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Null until OnDatabaseConfigUpdated finds a resource whose Id matches
        /// SrcDatabaseResourceId.
        /// </summary>
        private DataBaseConfigViewModel SrcDataBaseConfig { get; set; }

        private DataBaseConfigViewModel DstDataBaseConfig { get; set; }

        /// <summary>
        /// A null value means not loaded yet. If GetSrcTables returns null, every later read
        /// queries the database again.
        /// </summary>
        private List<TableInfo> _srctables;

        public List<TableInfo> SrcTables =>
            _srctables ?? (_srctables = this.GetSrcTables());


        private List<TableInfo> _dsttables;

        public List<TableInfo> DstTables =>
            _dsttables ?? (_dsttables = this.GetDstTables());

        /// <summary>
        /// Builds one mapping row per target column. Existing rows with the same target column name
        /// are kept, so their edits survive. Rows without such a choice are then auto-matched by fuzzy name
        /// matching. Returns false and leaves Mapping untouched when there is no target database or
        /// the table has no columns.
        /// </summary>
        public async Task<bool> RefreshTable()
        {
            // A missing target config or database stops the refresh before any column is fetched.
            var dst = DstDataBaseConfig?.GetDB();
            if (dst == null) return await Task.FromResult(false);
            // The target columns are read on a worker thread. ToDictionary throws if two columns
            // share a name.
            var dic = await Task.Run(() =>
            {
                var dstcols = dst.GetTableColumns(_DstTableName);
                if (dstcols == null) return null;
                return dstcols.ToDictionary(t => t.ColumnName, t => new DatabaseSyncMappingItemViewModel { DstColumnInfo = t });
            });
            if (dic == null || dic.Count <= 0) return await Task.FromResult(false);
            DatabaseSyncConfig.SrcColumns = null;

            var keys = dic.Keys.ToList();
            // Every existing row must have a DstColumnInfo, and their target column names must be
            // distinct, or this line throws.
            var mapping = this.Mapping.ToDictionary(t => t.DstColumnInfo.ColumnName, t => t);
            // Example: target columns Id, Name and Temp, with an existing row for Name. The
            // existing Name row object replaces the fresh one in dic, and Id and Temp keep their
            // new rows. Every row gets the change handler and the current source column
            // dictionary.
            foreach (var key in keys)
            {
                if (mapping.ContainsKey(key))
                {
                    dic[key] = mapping[key];
                }
                dic[key].PropertyChanged += Value_PropertyChanged;
                dic[key].SrcColumns = SrcCloumns;
            }

            if (SrcCloumns != null)
            {
                var src = SrcCloumns.Keys.ToList();
                // Each result pairs a target column name (Key) with a source column name (Value),
                // which is then looked up in SrcCloumns.
                var sdata = StringHelper.FuzzyMatching(keys, src);
                foreach (var item in sdata)
                {
                    if (dic.ContainsKey(item.Key))
                    {
                        var x = dic[item.Key];
                        // Kept rows whose source choice is still a column of the current source table
                        // are left as they are, so an auto-match does not replace a manual pick.
                        if (mapping.ContainsKey(item.Key) && !string.IsNullOrEmpty(x.SrcColumnName) && SrcCloumns.ContainsKey(x.SrcColumnName)) continue;
                        // A row that has no source column info yet gets an empty one, which then
                        // receives the matched name and description.
                        if (x.SrcColumnInfo == null) x.SrcColumnInfo = new ColumnInfo();
                        x.SrcColumnName = item.Value;
                        x.SrcColumnInfo.ColumnName = SrcCloumns[item.Value].ColumnName;
                        x.SrcColumnInfo.ColumnDescription = SrcCloumns[item.Value].ColumnDescription;
                    }
                }
            }

            // The collection is refilled in place rather than replaced, so views bound to Mapping
            // see the new rows.
            Mapping.Clear();
            foreach (var item in dic.Values)
            {
                Mapping.Add(item);
            }

            return await Task.FromResult(true);
        }

        private Dictionary<string, ColumnInfo> _srcColumns;

        /// <summary>
        /// Reading this the first time, or after the cache is cleared, also pushes the new
        /// dictionary into every existing mapping row.
        /// </summary>
        public Dictionary<string, ColumnInfo> SrcCloumns =>
            _srcColumns ?? (_srcColumns = GetSrcColumns());

        #endregion 属性

        public void OnDatabaseConfigUpdated()
        {
            // Either config becomes null when DataBaseResource is unset or when no resource
            // matches the Id, including an Id that is null.
            SrcDataBaseConfig = this.DataBaseResource?.FirstOrDefault(t => t.Id == this.SrcDatabaseResourceId)?.DataBaseConfig;
            DstDataBaseConfig = this.DataBaseResource?.FirstOrDefault(t => t.Id == this.DstDatabaseResourceId)?.DataBaseConfig;
        }

        /// <summary>
        /// Returns null when there is no source database or no column list for the table. Otherwise
        /// every current mapping row gets the same dictionary, keyed by column name.
        /// </summary>
        public Dictionary<string, ColumnInfo> GetSrcColumns()
        {
            var src = SrcDataBaseConfig?.GetDB();
            if (src == null) return null;
            var srccols = src.GetTableColumns(_SrcTableName)?.ToDictionary(t => t.ColumnName, t => t);
            if (srccols == null) return null;
            foreach (var item in this.Mapping)
            {
                item.SrcColumns = srccols;
            }
            return srccols;
        }

        public async Task<List<TableInfo>> GetSrcTablesAsync()
        {
            // Does the same lookup as GetSrcTables on a worker thread, returning null when no
            // source database resolves.
            return await Task.Run<List<TableInfo>>(() =>
            {
                var src = SrcDataBaseConfig?.GetDB();
                if (src == null) return null;
                return src.GetTables();
            });
        }

        /// <summary>
        /// Runs on the calling thread; the SrcTables getter uses this synchronous form.
        /// </summary>
        private List<TableInfo> GetSrcTables()
        {
            var src = SrcDataBaseConfig?.GetDB();
            if (src == null) return null;
            return src.GetTables();
        }

        public async Task<List<TableInfo>> GetDstTablesAsync()
        {
            return await Task.Run<List<TableInfo>>(() =>
            {
                var src = DstDataBaseConfig?.GetDB();
                if (src == null) return null;
                return src.GetTables();
            });
        }

        /// <summary>
        /// Runs on the calling thread; the DstTables getter uses this synchronous form.
        /// </summary>
        private List<TableInfo> GetDstTables()
        {
            var src = DstDataBaseConfig?.GetDB();
            if (src == null) return null;
            return src.GetTables();
        }

        private ObservableCollection<DatabaseResourceViewModel> _DataBaseResource;

        [JsonIgnore]
        public ObservableCollection<DatabaseResourceViewModel> DataBaseResource
        {
            get => _DataBaseResource;
            set
            {
                // Assigning the resource list resolves both stored Ids again right away.
                if (value != _DataBaseResource)
                {
                    _DataBaseResource = value;
                    this.OnDatabaseConfigUpdated();
                }
            }
        }

        [JsonIgnore]
        public List<DatabaseResourceViewModel> DstDataBaseResource => this.DataBaseResource?.ToList();

        protected void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The bookkeeping flags IsModified and IsNewItem are ignored, so only real edits of a
            // mapping row are reported as a Mapping change.
            if (e.PropertyName != nameof(ObservableObject.IsModified) &&
                e.PropertyName != nameof(ObservableObject.IsNewItem))
            {
                OnPropertyChanged(nameof(Mapping));
            }
        }

        #region TriggerTask

        public static explicit operator DataSyncConfig(DataSyncConfigViewModel viewModel)
        {
            // The Ids, table names and sync settings are copied field by field, and each mapping
            // row goes through its own explicit conversion.
            var config = new DataSyncConfig()
            {
                SrcDatabaseResourceId = viewModel.SrcDatabaseResourceId,
                DstDatabaseResourceId = viewModel.DstDatabaseResourceId,
                SrcTableName = viewModel.SrcTableName,
                DstTableName = viewModel.DstTableName,
                DatabaseSyncConfig = new DatabaseSyncConfig()
                {
                    IdKey = viewModel.DatabaseSyncConfig.IdKey,
                    SyncFlagCloumn = viewModel.DatabaseSyncConfig.SyncFlagCloumn,
                    SyncFlagValue = viewModel.DatabaseSyncConfig.SyncFlagValue,
                    BatchSize = viewModel.DatabaseSyncConfig.BatchSize,
                    Order = viewModel.DatabaseSyncConfig.Order,
                    OrderCloumn = viewModel.DatabaseSyncConfig.OrderCloumn,
                    SyncType = viewModel.DatabaseSyncConfig.SyncType,
                    DstFilter = viewModel.DatabaseSyncConfig.DstFilter,
                    SrcFilter = viewModel.DatabaseSyncConfig.SrcFilter,
                    LastSyncTime = viewModel.DatabaseSyncConfig.LastSyncTime,
                    SyncTimeColumn = viewModel.DatabaseSyncConfig.SyncTimeColumn,
                },
                Mapping = viewModel.Mapping.Select(t => (DatabaseSyncMappingItem)t).ToList(),
            };


            // SaveToConfig from the base class writes the shared task fields. After that, each
            // row's column info is stamped with the current table names.
            viewModel.SaveToConfig(config);
            foreach (var item in config.Mapping)
            {
                if (item.DstColumnInfo != null) item.DstColumnInfo.TableName = viewModel.DstTableName;
                if (item.SrcColumnInfo != null) item.SrcColumnInfo.TableName = viewModel.SrcTableName;
            }
            return config;
        }

        public static DataSyncConfigViewModel Create(DataSyncConfig syncTask)
        {
            var viewModel = new DataSyncConfigViewModel();
            // A new view model is built, then every value is loaded through Restore.
            viewModel.Restore(syncTask);
            return viewModel;
        }

        public void Restore(DataSyncConfig syncTask)
        {
            // A null task leaves the view model unchanged.
            if (syncTask == null) return;
            base.Init(syncTask);
            // The Ids resolve only against an already set DataBaseResource. If it is unset, both
            // configs stay null and the table name setters below skip the column refresh.
            this.SrcDatabaseResourceId = syncTask.SrcDatabaseResourceId;
            this.DstDatabaseResourceId = syncTask.DstDatabaseResourceId;
            this.SrcTableName = syncTask.SrcTableName;
            this.DstTableName = syncTask.DstTableName;
            // Assigned through the setter, which attaches the change handler and the Parent link.
            this.DatabaseSyncConfig = new DatabaseSyncConfigViewModel()
            {
                IdKey = syncTask.DatabaseSyncConfig.IdKey,
                SyncFlagCloumn = syncTask.DatabaseSyncConfig.SyncFlagCloumn,
                SyncFlagValue = syncTask.DatabaseSyncConfig.SyncFlagValue,
                BatchSize = syncTask.DatabaseSyncConfig.BatchSize,
                Order = syncTask.DatabaseSyncConfig.Order,
                OrderCloumn = syncTask.DatabaseSyncConfig.OrderCloumn,
                SyncType = syncTask.DatabaseSyncConfig.SyncType,
                DstFilter = syncTask.DatabaseSyncConfig.DstFilter,
                SrcFilter = syncTask.DatabaseSyncConfig.SrcFilter,
                LastSyncTime = syncTask.DatabaseSyncConfig.LastSyncTime,
                SyncTimeColumn = syncTask.DatabaseSyncConfig.SyncTimeColumn,
            };
            // The stored rows replace the collection, and the table names are then copied onto
            // their column info.
            this.Mapping = new ObservableCollection<DatabaseSyncMappingItemViewModel>(syncTask.Mapping.Select(t => DatabaseSyncMappingItemViewModel.Create(t)));
            foreach (var item in this.Mapping)
            {
                if (item.SrcColumnInfo != null) item.SrcColumnInfo.TableName = syncTask.SrcTableName;
                if (item.DstColumnInfo != null) item.DstColumnInfo.TableName = syncTask.DstTableName;
            }
            this.IsEnable = syncTask.IsEnable;
            this.TaskName = syncTask.TaskName;

            // These flags are reset last, so the property changes made during the restore do not
            // leave the task marked as new or modified.
            IsNewItem = false;
            IsModified = false;
        }
        #endregion TriggerTask
    }
}
