/*
 * Edits one database sync task. It covers the trigger settings from the base class, the source and
 * destination database resources and tables, the sync options in DatabaseSyncConfig, and the
 * column Mapping from destination to source. Picking a resource id resolves its
 * DataBaseConfigViewModel from DataBaseResource and drops the cached table and column lists, which
 * are read again from the database on next access. Picking a table rebuilds Mapping through
 * RefreshTable, which keeps rows already present and fuzzy-matches source columns by name. Restore
 * and the explicit conversion move the task between this view model and the persisted
 * DatabaseSyncTask.
 */
using Newtonsoft.Json;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.DatabaseSyncConfig;
using SCADA_DAQ.Plugin.Machine.DataSaveConfig;
using SCADA_DAQ.Plugin.MachineUI.Alarm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    public class DatabaseSyncTaskViewModel : BaseTriggerTaskViewModel
    {

        /// <summary>
        /// 同步视图配置
        /// </summary>
        public DatabaseSyncConfigViewModel DatabaseSyncConfig
        {
            get { return _DatabasSyncConfig; }
            set
            {
                if (value != _DatabasSyncConfig)
                {
                    // Detaches from the old config so its edits stop raising notifications here.
                    // The new value must be non-null, because its Parent and event are set right
                    // after. Parent lets the config read source columns through GetSrcColumns.
                    if (_DatabasSyncConfig != null)
                    {
                        _DatabasSyncConfig.PropertyChanged -= _DatabasSyncConfig_PropertyChanged;
                    }
                    _DatabasSyncConfig = value;
                    OnPropertyChanged("DatabaseSyncConfig");
                    _DatabasSyncConfig.Parent = this;
                    _DatabasSyncConfig.PropertyChanged += _DatabasSyncConfig_PropertyChanged;
                }
            }
        }
        private DatabaseSyncConfigViewModel _DatabasSyncConfig;

        private void _DatabasSyncConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to a sync option is announced again as a change of the combined string.
            OnPropertyChanged(nameof(DataBaseSyncConfigStr));
        }

        /// <summary>
        /// 同步配置的简化字符串表示
        /// </summary>
        public string DataBaseSyncConfigStr
        {
            // Reads and writes go through the config's comma-separated format. A string that fails
            // to parse is ignored and leaves the options unchanged.
            get { return DatabaseSyncConfig.ToString(); }
            set { DatabaseSyncConfig.UpdatePropertyByStr(value); }
        }
        /// <summary>
        /// 源数据库
        /// </summary>
        [AutoViewProperty("源数据库", Icon = "DatabaseArrowRightOutline", StringType = StringType.IsLimited,
                                    OptionItemsSource = nameof(DataBaseResource), DisplayMemberPath = "DataBaseConfig.ResourceName",
                                    SelectedValuePath = nameof(DatabaseResourceViewModel.Id), DisplayIndex = 5)]
        public string SrcDatabaseResourceId
        {
            get { return _SrcDatabaseResourceId; }
            set
            {
                if (value != _SrcDatabaseResourceId)
                {
                    _SrcDatabaseResourceId = value;
                    // Resolves the database configs first, then drops cached tables and columns.
                    // SrcTables and SrcCloumns therefore query the newly chosen database on their
                    // next read.
                    OnDatabaseConfigUpdated();
                    _srctables = null;
                    _srcColumns = null;
                    OnPropertyChanged("SrcDatabaseResourceId");
                    OnPropertyChanged("SrcTables");
                }
            }
        }
        private string _SrcDatabaseResourceId;

        /// <summary>
        /// 源数据表
        /// </summary>
        [AutoViewProperty("源数据表", Icon = "TableArrowRight", StringType = StringType.IsLimited,
                                    OptionItemsSource = nameof(SrcTables), DisplayMemberPath = "Name",
                                    SelectedValuePath = nameof(TableInfo.Name), DisplayIndex = 6)]
        public string SrcTableName
        {
            get { return _SrcTableName; }
            set
            {
                if (value != _SrcTableName)
                {
                    _SrcTableName = value;
                    OnPropertyChanged("SrcTableName");
                    // Cached source columns belong to the previous table and are dropped. Without
                    // a resolved source database config the setter stops here, after its
                    // notification, and Mapping is not rebuilt.
                    _srcColumns = null;
                    if (SrcDataBaseConfig == null)
                    {
                        return;
                    }

                    RefreshTable();
                    OnPropertyChanged(nameof(Mapping));
                }
            }
        }
        private string _SrcTableName;

        /// <summary>
        /// 目标库
        /// </summary>
        [AutoViewProperty("目标库", Icon = "DatabaseArrowLeftOutline", StringType = StringType.IsLimited,
                                    OptionItemsSource = nameof(DstDataBaseResource), DisplayMemberPath = "DataBaseConfig.ResourceName",
                                    SelectedValuePath = nameof(DatabaseResourceViewModel.Id), DisplayIndex = 7)]
        public string DstDatabaseResourceId
        {
            get { return _DstDatabaseResourceId; }
            set
            {
                if (value != _DstDatabaseResourceId)
                {
                    _DstDatabaseResourceId = value;
                    OnDatabaseConfigUpdated();
                    // Only destination tables are dropped. Cached source columns stay, since the
                    // source side did not change.
                    _dsttables = null;
                    OnPropertyChanged("DstDatabaseResourceId");
                    OnPropertyChanged("DstTables");
                }
            }
        }
        private string _DstDatabaseResourceId;

        /// <summary>
        /// 目标表选项
        /// </summary>
        [AutoViewProperty("目标表", Icon = "TableArrowLeft", StringType = StringType.IsLimited,
                                    OptionItemsSource = nameof(DstTables), DisplayMemberPath = "Name",
                                    SelectedValuePath = nameof(TableInfo.Name), DisplayIndex = 8)]
        public string DstTableName
        {
            get { return _DstTableName; }
            set
            {
                if (value != _DstTableName)
                {
                    _DstTableName = value;
                    OnPropertyChanged("DstTableName");


                    // The guard checks the source config. If the destination config is missing,
                    // RefreshTable returns without touching Mapping.
                    if (SrcDataBaseConfig == null)
                    {
                        return;
                    }
                    RefreshTable();
                    OnPropertyChanged(nameof(Mapping));
                }
            }
        }
        private string _DstTableName;

        /// <summary>
        /// 桥接逻辑
        /// </summary>
        public ObservableCollection<DatabaseSyncMappingItemViewModel> Mapping { get; set; } = new ObservableCollection<DatabaseSyncMappingItemViewModel>();

        public DatabaseSyncTaskViewModel()
        {
            // The setter also assigns Parent and subscribes to the config's changes.
            DatabaseSyncConfig = new DatabaseSyncConfigViewModel() { Parent = this };
        }

        #region 内部私有属性

        /// <summary>
        /// 如果源数据库ID和数据库信息，用于提供列，表信息
        /// </summary>
        DataBaseConfigViewModel SrcDataBaseConfig { get; set; }

        /// <summary>
        /// 如果目标数据保存ID和数据库信息，用于提供列，表信息
        /// </summary>
        DataBaseConfigViewModel DstDataBaseConfig { get; set; }

        /// <summary>
        /// 源表的数集合
        /// </summary>
        public List<TableInfo> SrcTables
        {
            get
            {
                // A null result from GetSrcTables leaves the field null, so the next read queries
                // again.
                if (_srctables == null)
                {
                    _srctables = GetSrcTables();
                }
                return _srctables;
            }
        }
        private List<TableInfo> _srctables;

        /// <summary>
        /// 目标表的数集合
        /// </summary>
        public List<TableInfo> DstTables
        {
            get
            {
                if (_dsttables == null)
                {
                    _dsttables = GetDstTables();
                }
                return _dsttables;
            }
        }
        private List<TableInfo> _dsttables;
        #endregion

        /// <summary>
        /// 刷新目标数据表的UI
        /// </summary>
        public void RefreshTable()
        {
            //解决屏蔽源列返回问题
            DatabaseSyncConfig.SrcColumns = null;
            // Rebuilds Mapping with one row per column of the chosen destination table; just
            // before this, the config's cached column list is cleared so its pickers reload. With
            // no destination database the method returns and Mapping stays as it was.
            var DstDBConfig = DstDataBaseConfig?.GetDB();
            if (DstDBConfig == null)
            {
                return;
            }
            // Creates a fresh row for each destination column, keyed by column name. Duplicate
            // column names in the table would make ToDictionary throw.
            var dstDic = DstDBConfig.GetTableColumns()
                .Where(t => t.TableName == _DstTableName)
                .ToDictionary(t => t.ColumnName, t => new DatabaseSyncMappingItemViewModel()
                {
                    DstColumnInfo = t,
                });
            var dstNames = dstDic.Keys.ToList();

            //已经被更改过的字段对应表项
            //这个时候是可以一直连带对象的，因为ColumnInfo信息实际上是没有改变的
            var modDic = Mapping.ToDictionary(t => t.DstColumnInfo.ColumnName, t => t);

            //将被更改过的字段对应的DstColumnInfo重置
            foreach (var name in dstNames)
            {
                // An existing Mapping row whose destination column still exists replaces the fresh
                // row and keeps its source choice. Existing Mapping rows must have distinct
                // destination names, or the ToDictionary above throws. Example: table columns ID
                // and Temp with Mapping rows Temp and Old give the reused Temp row plus a new ID
                // row, and Old is dropped when Mapping is refilled.
                if (modDic.ContainsKey(name))
                {
                    dstDic[name] = modDic[name];
                }
                // Every row, reused or new, gets the change handler and the current source-column
                // dictionary, so its SrcColumnName lookups work.
                dstDic[name].PropertyChanged += Value_PropertyChanged;
                dstDic[name].SrcColumns = SrcCloumns;
            }

            //对为对应上的字段进行模糊匹配
            if (SrcCloumns != null)
            {
                var srcNames = SrcCloumns.Keys.ToList();

                // FuzzyMatching pairs destination names (keys) with source names (values). Every
                // returned pair is applied, reused rows included, so a matched row's source is set
                // to the fuzzy match.
                var dic1 = StringHelper.FuzzyMatching(dstNames, srcNames);
                foreach (var item in dic1)
                {
                    if (dstDic.ContainsKey(item.Key))
                    {
                        var map = dstDic[item.Key];
                        if (map.SrcColumnInfo == null)
                        {
                            // Gives a row with no source yet an object to write into. When the
                            // name differs from the current one and is found, setting
                            // SrcColumnName next swaps in the dictionary's own ColumnInfo.
                            map.SrcColumnInfo = new ColumnInfo();
                        }

                        map.SrcColumnName = item.Value;
                        map.SrcColumnInfo.ColumnName = SrcCloumns[item.Value].ColumnName;

                        map.SrcColumnInfo.ColumnDescription = SrcCloumns[item.Value].ColumnDescription;
                    }

                }
            }


            // The collection is cleared and refilled in place rather than replaced, so bindings to
            // it see the new rows.
            Mapping.Clear();
            foreach (var item in dstDic.Values)
            {
                Mapping.Add(item);
            }

        }

        /// <summary>
        /// 源表字段视图选项
        /// </summary>
        public Dictionary<string, ColumnInfo> SrcCloumns
        {
            get
            {
                // Loaded lazily. GetSrcColumns also hands the dictionary to every current Mapping
                // row. A null result is retried on the next read.
                if (_srcColumns == null)
                {
                    _srcColumns = GetSrcColumns();
                }
                return _srcColumns;
            }
        }
        private Dictionary<string, ColumnInfo> _srcColumns;

        protected void OnDatabaseConfigUpdated()
        {
            // Each config is null when DataBaseResource is null or has no entry with the matching
            // id. This runs from both id setters and from the DataBaseResource setter, so ids set
            // before the resource list resolve once the list is assigned. That later assignment
            // does not clear the table caches or rebuild Mapping.
            SrcDataBaseConfig = DataBaseResource?.FirstOrDefault(t => t.Id == this.SrcDatabaseResourceId)?.DataBaseConfig;
            DstDataBaseConfig = DataBaseResource?.FirstOrDefault(t => t.Id == this.DstDatabaseResourceId)?.DataBaseConfig;
        }

        /// <summary>
        /// 获取源表的字段信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ColumnInfo> GetSrcColumns()
        {
            var DBCconfig = SrcDataBaseConfig?.GetDB();
            if (DBCconfig == null)
            {
                return null;
            }
            // Keeps only the columns of the selected source table, keyed by column name.
            var columns = DBCconfig.GetTableColumns()
                .Where(t => t.TableName == _SrcTableName).ToDictionary(t => t.ColumnName, t => t);

            // Every existing row receives the new dictionary, so source names already chosen can
            // be looked up again.
            foreach (var item in Mapping)
            {
                item.SrcColumns = columns;
            }
            return columns;
        }

        private List<TableInfo> GetSrcTables()
        {
            // Returns null when no source database is resolved, which SrcTables treats as not
            // loaded yet.
            var DBCconfig = SrcDataBaseConfig?.GetDB();
            if (DBCconfig == null)
            {
                return null;
            }
            return DBCconfig.GetTables();
        }
        private List<TableInfo> GetDstTables()
        {
            var DBCconfig = DstDataBaseConfig?.GetDB();
            if (DBCconfig == null)
            {
                return null;
            }
            return DBCconfig.GetTables();
        }
        /// <summary>
        /// 数据库资源，用于转换数据库URL实例的信息
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<DatabaseResourceViewModel> DataBaseResource
        {
            get { return _DataBaseResource; }
            set
            {
                if (value != _DataBaseResource)
                {
                    _DataBaseResource = value;
                    OnDatabaseConfigUpdated();
                }
            }
        }
        private ObservableCollection<DatabaseResourceViewModel> _DataBaseResource;

        [JsonIgnore]
        public List<DatabaseResourceViewModel> DstDataBaseResource => DataBaseResource?.ToList();

        public static explicit operator DatabaseSyncTask(DatabaseSyncTaskViewModel viewModel)
        {
            // Builds the persisted task from copies of the trigger settings, ids, table names and
            // sync options. Each Mapping row goes through its explicit conversion, so every row
            // needs a DstColumnInfo.
            return new DatabaseSyncTask
            {
                TriggerRegInfo = new TriggerReg()
                {
                    MachineId = viewModel.TriggerRegInfo.MachineId,
                    Variable = viewModel.TriggerRegInfo.Variable,
                    TriggerModel = viewModel.TriggerRegInfo.TriggerModel,
                    DelayTime = viewModel.TriggerRegInfo.DelayTime,
                    TriggerParameter = (TriggerParameter)viewModel.TriggerRegInfo.TriggerParameter,
                },
                CycleTime = viewModel.CycleTime,
                HDATriggerModel = viewModel.HDATriggerModel,
                IsEnable = viewModel.IsEnable,
                TaskName = viewModel.TaskName,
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
                },
                Mapping = (from t in viewModel.Mapping
                           select (DatabaseSyncMappingItem)t).ToList(),
            };
        }

        public static DatabaseSyncTaskViewModel Create(DatabaseSyncTask syncTask)
        {
            var dbSyncVM = new DatabaseSyncTaskViewModel();
            dbSyncVM.Restore(syncTask);
            return dbSyncVM;
        }

        public void Restore(DatabaseSyncTask syncTask)
        {
            // A null task leaves the view model unchanged.
            if (syncTask == null)
                return;
            // Ids are set before table names so that the table setters find resolved database
            // configs, provided DataBaseResource was already assigned. The table setters then run
            // RefreshTable against the current Mapping.
            SrcDatabaseResourceId = syncTask.SrcDatabaseResourceId;
            DstDatabaseResourceId = syncTask.DstDatabaseResourceId;
            SrcTableName = syncTask.SrcTableName;
            DstTableName = syncTask.DstTableName;
            // syncTask.DatabaseSyncConfig must be non-null. The new config replaces the old one
            // through the setter, which rewires Parent and the change handler.
            DatabaseSyncConfig = new DatabaseSyncConfigViewModel()
            {
                IdKey = syncTask.DatabaseSyncConfig.IdKey,
                SyncFlagCloumn = syncTask.DatabaseSyncConfig.SyncFlagCloumn,
                SyncFlagValue = syncTask.DatabaseSyncConfig.SyncFlagValue,
                BatchSize = syncTask.DatabaseSyncConfig.BatchSize,
                Order = syncTask.DatabaseSyncConfig.Order,
                OrderCloumn = syncTask.DatabaseSyncConfig.OrderCloumn
            };

            this.HDATriggerModel = syncTask.HDATriggerModel;
            CycleTime = syncTask.CycleTime;
            // Replaces the collection the table setters built with the persisted rows. These rows
            // have no SrcColumns until GetSrcColumns or RefreshTable runs.
            Mapping = new ObservableCollection<DatabaseSyncMappingItemViewModel>(
                from t in syncTask.Mapping
                select DatabaseSyncMappingItemViewModel.Create(t));
            IsEnable = syncTask.IsEnable;
            TaskName = syncTask.TaskName;
            // TaskId and the trigger fields are copied only when the persisted task has trigger
            // info. Otherwise the existing TriggerRegInfo and TaskId are left as they were.
            if (syncTask.TriggerRegInfo != null)
            {
                TaskId = syncTask.TaskId;
                TriggerRegInfo.MachineId = syncTask.TriggerRegInfo.MachineId;
                TriggerRegInfo.Variable = syncTask.TriggerRegInfo.Variable;
                TriggerRegInfo.DelayTime = syncTask.TriggerRegInfo.DelayTime;
                TriggerRegInfo.TriggerModel = syncTask.TriggerRegInfo.TriggerModel;
                TriggerRegInfo.TriggerParameter = TriggerParameterViewModel.Create(syncTask.TriggerRegInfo.TriggerParameter);
            }
            // Cleared last, after every assignment above, so the restored task starts as neither
            // new nor modified.
            IsNewItem = false;
            IsModified = false;
        }
    }
}
