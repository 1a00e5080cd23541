/*
 * Edits a task that pairs the columns of a chosen database table with linked registers, and
 * converts it to and from the stored HDATask and HDAMappingItem types. The task resolves its
 * database config by matching DataBaseResourceId against the DataBaseResource list. It lists that
 * database's tables lazily. When a table is chosen, it rebuilds the column mapping from the
 * table's columns while keeping items the user already linked. Restore assigns the mapping before
 * the table name, so the rebuild merges the restored links into the table's current columns.
 */
using Newtonsoft.Json;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.HDAConfig;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// One table column paired with a linked register, shown to the editor as a single text value.
    /// </summary>
    public class HDAMappingItemViewModel:ObservableObject
    {
        /// <summary>
        /// Created eagerly so the constructor can subscribe to it. Create fills this same instance
        /// through a nested initializer instead of replacing it, which keeps that subscription
        /// attached.
        /// </summary>
        public LinkRegViewModel LinkReg { get; set; } = new LinkRegViewModel();
        public HDAMappingItemViewModel()
        {
            // Any property change inside the linked register re-announces LinkRegStr, so a bound
            // text box refreshes when MachineId or Variable change.
            LinkReg.PropertyChanged += LinkReg_PropertyChanged;
        }
        private void LinkReg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("LinkRegStr");
        }

        public string LinkRegStr
        {
            get
            {
                // Returns null rather than a partial string while either MachineId or Variable is
                // empty, so an incomplete link shows as blank.
                if (string.IsNullOrEmpty(LinkReg?.MachineId) || string.IsNullOrEmpty(LinkReg?.Variable))
                {
                    return null;
                }
                return LinkReg.ToString();
            }
            set
            {
                // Parsing is left to the register view-model; when LinkReg is null the value is
                // dropped.
                LinkReg?.UpdatePropertyByStr(value);
            }
        }
        public ColumnInfo ColumnInfo { get; set; }

        /// <summary>
        /// Copies ColumnInfo field by field so the stored item does not share the view-model's
        /// instance; ColumnInfo and LinkReg must not be null here.
        /// </summary>
        public static explicit operator HDAMappingItem(HDAMappingItemViewModel model)
        {
            return new HDAMappingItem()
            {
                ColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = model.ColumnInfo.ColumnDescription,
                    ColumnName = model.ColumnInfo.ColumnName,
                    DataType = model.ColumnInfo.DataType,
                    IsNullable = model.ColumnInfo.IsNullable,
                    TableName = model.ColumnInfo.TableName
                },
                LinkReg = new LinkReg()
                {
                    Length = model.LinkReg.Length,
                    MachineId = model.LinkReg?.MachineId,
                    Variable = model.LinkReg?.Variable,
                    LinkProperty = model.LinkReg.LinkProperty
                }
            };
        }

        /// <summary>
        /// Builds an editor item from a stored one, copying ColumnInfo into a new instance and
        /// marking the result as neither new nor modified.
        /// </summary>
        public static HDAMappingItemViewModel Create(HDAMappingItem mappingItem)
        {
            return new HDAMappingItemViewModel()
            {
                ColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = mappingItem.ColumnInfo.ColumnDescription,
                    ColumnName = mappingItem.ColumnInfo.ColumnName,
                    DataType = mappingItem.ColumnInfo.DataType,
                    IsNullable = mappingItem.ColumnInfo.IsNullable,
                    TableName = mappingItem.ColumnInfo.TableName
                },
                LinkReg =
                {
                    Length = mappingItem.LinkReg.Length,
                    MachineId = mappingItem.LinkReg.MachineId,
                    Variable = mappingItem.LinkReg.Variable,
                    LinkProperty = mappingItem.LinkReg.LinkProperty
                },
                IsNewItem = false,
                IsModified = false

            };
        }
    }

    /// <summary>
    /// Trigger fields come from the base class; this type adds the target database, the table and
    /// the per-column mapping.
    /// </summary>
    public class HDATaskViewModel : BaseTriggerTaskViewModel
    {
        /// <summary>
        /// Keyed by column name, since RefreshTable keys by ColumnInfo.ColumnName and Restore keeps
        /// the stored keys. Both replace the dictionary wholesale rather than editing it.
        /// </summary>
        public Dictionary<string, HDAMappingItemViewModel> Mapping { get; set; } = new Dictionary<string, HDAMappingItemViewModel>();


        private ObservableCollection<DatabaseResourceViewModel> _DataBaseResource;
        [JsonIgnore]
        public ObservableCollection<DatabaseResourceViewModel> DataBaseResource
        {
            get { return _DataBaseResource; }
            set
            {
                if (value != _DataBaseResource)
                {
                    _DataBaseResource = value;
                    // Re-resolves DataBaseConfig against the new list, so an Id chosen before the
                    // list arrived gets its config once the list does. No change notification is
                    // raised for the list itself.
                    OnDatabaseConfigUpdated();
                }
            }
        }

        /// <summary>
        /// A fresh list copy of the resources, or null when the collection is null.
        /// </summary>
        [JsonIgnore]
        public List<DatabaseResourceViewModel> DstDataBaseResource => DataBaseResource?.ToList();

        private string _DataBaseResourceId;

        [AutoViewProperty("数据库连接", Icon = IconType.DatabaseOutline, StringType = StringType.IsLimited, DisplayIndex = 4, OptionItemsSource = "DataBaseResource", DisplayMemberPath = "DataBaseConfig.ResourceName", SelectedValuePath = "Id")]
        [Required]
        public string DataBaseResourceId
        {
            get { return _DataBaseResourceId; }
            set
            {
                if (value != _DataBaseResourceId)
                {
                    _DataBaseResourceId = value;
                    // Resolves the config first, then drops the cached table list so the next read
                    // of Tables queries the newly selected database.
                    OnDatabaseConfigUpdated();
                    _tables = null;
                    OnPropertyChanged("DataBaseResourceId");
                    OnPropertyChanged("Tables");
                }
            }
        }

        private string _TableName;

        [AutoViewProperty("数据表", Icon = IconType.Table, StringType = StringType.IsLimited, DisplayIndex = 5, OptionItemsSource = "Tables", SelectedValuePath = "Name", DisplayMemberPath = "Name")]
        public string TableName
        {
            get { return _TableName; }
            set
            {
                if (value != _TableName)
                {
                    _TableName = value;
                    OnPropertyChanged("TableName");
                    // Without a resolved database the mapping is left as it is. This lets Restore
                    // assign a stored mapping while no resource list has been supplied yet.
                    if (DataBaseConfig==null)
                    {
                        return;
                    }
                    RefreshTable();
                    OnPropertyChanged("Mapping");
                }
            }
        }

        public void RefreshTable()
        {
            // Reads the database's columns, keeps those of the selected table and gives each a
            // fresh mapping item. ToDictionary throws if the table reports the same column name
            // twice.
            var tmDict = DataBaseConfig?.GetDB().GetTableColumns().Where(t => t.TableName == _TableName).ToDictionary(t => t.ColumnName, t => new HDAMappingItemViewModel() { ColumnInfo = t });
            // Columns already in Mapping keep their existing item and link, new columns keep the
            // fresh item, and Mapping entries for columns not in the table are dropped. Example:
            // Mapping {A, X} with table columns {A, B} gives {A (old item), B (new item)}.
            foreach (var k in tmDict.Keys.ToList())
            {
                if (Mapping.ContainsKey(k))
                {
                    tmDict[k] = Mapping[k];
                }
                // Each surviving item is wired to Value_PropertyChanged, whether it was reused or
                // new.
                tmDict[k].PropertyChanged += Value_PropertyChanged;             
            }
            Mapping = tmDict;
        }

        /// <summary>
        /// Holds the config of the resource whose Id equals DataBaseResourceId, or null. Only
        /// OnDatabaseConfigUpdated sets it.
        /// </summary>
        private DataBaseConfigViewModel DataBaseConfig { get; set; }

        private List<TableInfo> _tables;

        public List<TableInfo> Tables
        {
            // Caches a non-null result only. A null result, when no database is resolved, is not
            // cached, so the next read tries again.
            get => _tables ?? (_tables = GetTables());
        }

        private List<TableInfo> GetTables()
        {
            return DataBaseConfig?.GetDB()?.GetTables();
        }

        protected void OnDatabaseConfigUpdated()
        {
            // FirstOrDefault gives null when no resource has the selected Id, and the
            // null-conditionals give null when the list itself is null.
            DataBaseConfig = DataBaseResource?.FirstOrDefault(t => t.Id == _DataBaseResourceId)?.DataBaseConfig;
        }

        /// <summary>
        /// Flattens the editor state into a stored HDATask: the trigger register is copied field by
        /// field, and each mapping item goes through its own explicit conversion.
        /// </summary>
        public static explicit operator HDATask(HDATaskViewModel viewModel)
        {
            return new HDATask()
            {
                TriggerRegInfo = new TriggerReg()
                {
                    MachineId = viewModel.TriggerRegInfo.MachineId,
                    Variable = viewModel.TriggerRegInfo.Variable,
                    TriggerModel = viewModel.TriggerRegInfo.TriggerModel,
                    DelayTime = viewModel.TriggerRegInfo.DelayTime,
                    TriggerParameter = (TriggerParameter)viewModel.TriggerRegInfo.TriggerParameter
                },
                Mapping = viewModel.Mapping.ToDictionary(t => t.Key, t => (HDAMappingItem)t.Value),
                TableName = viewModel.TableName,
                DataBaseResourceId = viewModel.DataBaseResourceId,
                CycleTime = viewModel.CycleTime,
                HDATriggerModel = viewModel.HDATriggerModel,
                IsEnable = viewModel.IsEnable,
                TaskName = viewModel.TaskName
            };
        }

        /// <summary>
        /// Starts from an empty view-model and fills it through Restore; a null hdaTask yields an
        /// empty view-model.
        /// </summary>
        public static HDATaskViewModel Create(HDATask hdaTask)
        {
            var taskVM = new HDATaskViewModel();
            taskVM.Restore(hdaTask);           
            return taskVM;
        }

        public void Restore(HDATask hdaTask)
        {
            if (hdaTask == null)
            {
                return;
            }
            // Assigned first so DataBaseConfig is resolved, if a resource list is already present,
            // before the TableName setter needs it.
            DataBaseResourceId = hdaTask.DataBaseResourceId;
            HDATriggerModel = hdaTask.HDATriggerModel;
            CycleTime = hdaTask.CycleTime;
            // Must come before TableName. When a database is resolved, the TableName setter calls
            // RefreshTable, which merges these restored items into the table's columns. In the
            // reverse order, the refresh would run against an empty Mapping, and this assignment
            // would then replace the refreshed, subscribed items.
            Mapping = hdaTask.Mapping.ToDictionary(t => t.Key, t => HDAMappingItemViewModel.Create(t.Value));
            TableName = hdaTask.TableName;
            IsEnable = hdaTask.IsEnable;
            TaskName = hdaTask.TaskName;
            TriggerRegInfo.MachineId = hdaTask.TriggerRegInfo.MachineId;
            TriggerRegInfo.Variable = hdaTask.TriggerRegInfo.Variable;
            TriggerRegInfo.DelayTime = hdaTask.TriggerRegInfo.DelayTime;
            TriggerRegInfo.TriggerModel = hdaTask.TriggerRegInfo.TriggerModel;
            // TriggerParameter is converted into its view-model type rather than copied like the
            // plain fields above.
            TriggerRegInfo.TriggerParameter = Alarm.TriggerParameterViewModel.Create(hdaTask.TriggerRegInfo.TriggerParameter);
            // The flags are reset last so that no earlier assignment in this method runs after
            // them.
            IsNewItem = false;
            IsModified = false;
        }
    }
}
