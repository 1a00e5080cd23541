/*
 * Edits a task configuration that pairs each column of a database table with a machine register or
 * a constant value, keyed by column name in Mapping. The task view model finds its database by
 * matching DataBaseResourceId against DataBaseResource and lists that database's tables on demand.
 * Picking a table loads its columns in the background and rebuilds Mapping, keeping items for
 * columns that were already mapped. Explicit operators, Create and Restore convert between these
 * view models and the stored HDATaskConfig and HDAMappingItem objects.
 */
using Newtonsoft.Json;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.HDA;
using SCADA_DAQ.Plugin.Machine.HDAConfig;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.ConfigView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.MachineUI.Config.HDA
{
    /// <summary>
    /// One table column in the mapping: its schema in ColumnInfo plus the LinkReg, ConstValue and
    /// MachineId it inherits.
    /// </summary>
    public class HDAMappingItemViewModel : TranItemViewModel
    {
        public HDAMappingItemViewModel()
        {
            // LinkReg is dereferenced here, so it must already exist when this body runs; edits
            // inside the register link then surface as a LinkRegStr change for bindings.
            LinkReg.PropertyChanged += LinkReg_PropertyChanged;
        }
   
        private void LinkReg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("LinkRegStr");
        }

        public ColumnInfo ColumnInfo { get; set; }

        /// <summary>
        /// Builds the stored item from new ColumnInfo and LinkReg objects, so it does not share
        /// those instances with the editor; ColumnInfo and LinkReg must be non-null on the model.
        /// </summary>
        public static explicit operator HDAMappingItem(HDAMappingItemViewModel model)
        {
            var _boardItem = new HDAMappingItem()
            {
                ColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = model.ColumnInfo.ColumnDescription,
                    ColumnName = model.ColumnInfo.ColumnName,
                    DataType = model.ColumnInfo.DataType,
                    IsNullable = model.ColumnInfo.IsNullable,
                    TableName = model.ColumnInfo.TableName,

                },
                LinkReg = new Machine.LinkReg()
                {
                    MachineId = model.LinkReg?.MachineId,
                    Variable = model.LinkReg?.Variable,
                    LinkProperty = model.LinkReg.LinkProperty
                },
                ConstValue=model.ConstValue,
                MachineId=model.MachineId
            };


            return _boardItem;

        }

        /// <summary>
        /// The register's machine id is taken from the item's own MachineId, and the flags are
        /// cleared last so the loaded item starts as neither new nor modified.
        /// </summary>
        public static HDAMappingItemViewModel Create(HDAMappingItem mappingItem)
        {
            var boardItemModel = new HDAMappingItemViewModel()
            {
                ColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = mappingItem.ColumnInfo.ColumnDescription,
                    ColumnName = mappingItem.ColumnInfo.ColumnName,
                    DataType = mappingItem.ColumnInfo.DataType,
                    IsNullable = mappingItem.ColumnInfo.IsNullable,
                    TableName = mappingItem.ColumnInfo.TableName,
                },
                MachineId = mappingItem.MachineId,
            };

            boardItemModel.ConstValue = mappingItem.ConstValue;
            boardItemModel.LinkReg.MachineId = mappingItem.MachineId;
            boardItemModel.LinkReg.Variable = mappingItem.LinkReg.Variable;
            boardItemModel.LinkReg.LinkProperty = mappingItem.LinkReg.LinkProperty;
            boardItemModel.ConstValue = mappingItem.ConstValue;
            boardItemModel.IsNewItem = false;
            boardItemModel.IsModified = false;
            return boardItemModel;
        }
    }


    public class HDATaskConfigViewModel : TriggerTaskConfigViewModel
    {
        private DataBaseConfigViewModel DataBaseConfig
        {
            get;
            set;
        }
        public Dictionary<string,HDAMappingItemViewModel> Mapping
        {
            get;set;
        }= new Dictionary<string,HDAMappingItemViewModel> ();

        public HDATaskConfigViewModel()
        {
            // Passes a new task machine id on to every current mapping item as its
            // ParentMachineId.
            MachineIdChange = new Action<string>(id =>
            {
                foreach (var map in Mapping.Values)
                {
                    map.ParentMachineId = id;
                }
            });
        }

        private ObservableCollection<DatabaseResourceViewModel> _DataBaseResource;
        private string _DataBaseResourceId;
        private string _TableName;
        private List<TableInfo> _tables;

        [JsonIgnore]
        public ObservableCollection<DatabaseResourceViewModel> DataBaseResource
        {
            get => _DataBaseResource;
            set
            {
                if (value != _DataBaseResource)
                {
                    _DataBaseResource = value;
                    // Re-resolves DataBaseConfig against the current id; a null list leaves it
                    // null.
                    OnDatabaseConfigUpdated();
                }
            }
        }

        [JsonIgnore]
        public List<DatabaseResourceViewModel> DstDataBaseResource
        {
            // A new list of the current resources on each read, or null when there is no list.
            get => DataBaseResource?.ToList();
        }

        [AutoViewProperty("数据库连接", Icon = "DatabaseOutline", StringType = StringType.IsLimited, OptionItemsSource = nameof(DataBaseResource), DisplayMemberPath = "DataBaseConfig.ResourceName", SelectedValuePath = nameof(DatabaseResourceViewModel.Id), DisplayIndex = 4)]
        [Required]
        public string DataBaseResourceId
        {
            get => _DataBaseResourceId;
            set
            {
                if (value != _DataBaseResourceId)
                {
                    _DataBaseResourceId = value;
                    // The config is resolved before the table cache is cleared and Tables is
                    // announced, so the next read of Tables queries the newly selected database.
                    OnDatabaseConfigUpdated();
                    _tables=null;
             
                    OnPropertyChanged(nameof(DataBaseResourceId));
                    OnPropertyChanged(nameof(Tables));
                }
            }
        }

        [AutoViewProperty("数据表", Icon = "Table", StringType = StringType.IsLimited, OptionItemsSource = nameof(Tables), DisplayMemberPath = nameof(TableInfo.Name), SelectedValuePath = nameof(TableInfo.Name), DisplayIndex = 5)]
        public string TableName
        {
            get=> _TableName;
            set
            {
                if (value != _TableName)
                {
                   
                    _TableName = value;
                    OnPropertyChanged(nameof(TableName));
                    // Without a resolved database no columns can be loaded, so only the name is
                    // kept; Restore sets DataBaseResourceId first so this is not hit.
                    if (DataBaseConfig ==null) return;

                    // Not awaited, so Mapping is replaced later on completion. The Mapping
                    // notification raised just after may still show the old map. RefreshTable raises it
                    // again once the new map is in place.
                    MappingRefresh = RefreshTable();
                    OnPropertyChanged(nameof(Mapping));
                }
            }
        }

        /// <summary>
        /// The latest column reload started by TableName, so callers can await the rebuilt Mapping;
        /// not serialized.
        /// </summary>
        [JsonIgnore]
        public Task MappingRefresh { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Reads the columns of _TableName on a worker thread, builds one new item per column name
        /// and swaps the result in for Mapping; a null or empty column list leaves Mapping
        /// untouched, and a repeated column name makes ToDictionary throw, faulting the task.
        /// </summary>
        public async Task RefreshTable()
        {
            var db = DataBaseConfig?.GetDB();

            var mp = await Task.Run(()=> {
                var _columns = db.GetTableColumns(_TableName);
                if (_columns == null) return null;
                return _columns.ToDictionary(t => t.ColumnName, t => new HDAMappingItemViewModel() { ColumnInfo = t });
            });
            if (mp?.Count > 0)
            {
                //重新刷新的时候如果存在之前映射的数据，则使用之前的数据
                foreach(var key in mp.Keys.ToList())
                {
                    if(Mapping.ContainsKey(key))
                    {
                        mp[key]=(Mapping[key]);
                    }
                    mp[key].PropertyChanged += Value_PropertyChanged;
                }
                Mapping = mp;
                OnPropertyChanged(nameof(Mapping));
            }
        }

        protected void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // 检查发生更改的属性名称
            if (e.PropertyName != nameof(IsModified) && e.PropertyName != nameof(IsNewItem))
            {
                // Edits inside any item are announced as a change of Mapping, so views bound to
                // the whole dictionary refresh.
                OnPropertyChanged(nameof(Mapping));
            }
        }

        public List<TableInfo> Tables
        {
            get
            {
                // Cached lazily in _tables; null is not cached, so each read retries the database
                // until a list is obtained.
                return   _tables ?? (_tables = GetTables());
            }

        }
        private List<TableInfo> GetTables() 
        {
            var DB = DataBaseConfig?.GetDB();
            if (DB == null) return null;
            return DB.GetTables();
        }

        protected void OnDatabaseConfigUpdated()
        {
            // No list or no matching Id gives null, which leaves Tables null and stops table
            // reloads.
            DataBaseConfig=DataBaseResource?.FirstOrDefault(t => t.Id == _DataBaseResourceId)?.DataBaseConfig;
        }

        public static explicit operator HDATaskConfig(HDATaskConfigViewModel viewModel)
        {
            HDATaskConfig config = new HDATaskConfig()
            {
                MachineId = viewModel.MachineId,
                Mapping=viewModel.Mapping.ToDictionary(t=>t.Key,t=>(HDAMappingItem)t.Value),
                TableName=viewModel.TableName,
                DataBaseResourceId=viewModel.DataBaseResourceId,
            };
            // Each item was converted by its own explicit operator above; SaveToConfig then fills
            // the same config with the settings the base class holds.
            viewModel.SaveToConfig(config);

            return config;
        }

        public static HDATaskConfigViewModel Create(HDATaskConfig hdaTask)
        {
            var viewModel = new HDATaskConfigViewModel();
            viewModel.Restore(hdaTask);
            return viewModel;
        }

        /// <summary>
        /// Order matters: DataBaseResourceId first so DataBaseConfig is resolved, then Mapping, and
        /// TableName last, so the reload it starts reaches the database and reuses the restored
        /// items for matching columns.
        /// </summary>
        public void Restore(HDATaskConfig hdaTask)
        {
            if (hdaTask == null) return;
            Init(hdaTask);
            MachineId= hdaTask.MachineId;  
            DataBaseResourceId = hdaTask.DataBaseResourceId;   
            Mapping = hdaTask.Mapping.ToDictionary(t => t.Key, t => HDAMappingItemViewModel.Create(t.Value));
            foreach (var map in Mapping.Values)
            {
                map.ParentMachineId = MachineId;
                // An empty machine id or "this" ties the item to the task's own machine, so its
                // register gets the task machine id.
                if (string.IsNullOrEmpty(map.MachineId) || map.MachineId == "this")
                {
                    map.LinkReg.MachineId = hdaTask.MachineId;
                    map.IsDeleted = false;
                    map.IsNewItem = false;
                    map.IsModified = false;
                }
            }
            TableName = hdaTask.TableName;          

            // Cleared last so a freshly restored task reports no pending edits.
            IsNewItem = false;
            IsModified = false;
        }
    }
}
