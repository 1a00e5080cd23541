/*
 * Holds the editable settings of one database sync task and presents them through AutoViewProperty
 * attributes, each of which supplies a property's label, icon, display order, option list and
 * visibility binding. SyncType chooses between flag-based and time-based sync. Its setter also
 * raises change notices for the two Visibility properties, so only the fields of the chosen mode
 * are shown. Column pickers draw on SrcColumns, which asks the parent DataSyncConfigViewModel for
 * the source columns the first time it is read. ToString and UpdatePropertyByStr turn the settings
 * into comma-separated text and back, and both follow the current SyncType.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Core;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.Config.DatabaseSync
{
    public class DatabaseSyncConfigViewModel : ObservableObject
    {
        private string _IdKey = "ID";
        [AutoViewProperty("ID列", ToolTip = "ID列必须是唯一的,不管是目标表还是源表,ID列必须唯一"
            , Icon = "KeyOutline", StringType = StringType.IsLimited, OptionItemsSource = "IdKeySrcColumns", DisplayMemberPath = "ColumnName",SelectedValuePath ="ColumnName", DisplayIndex = 10)]
        [StringType(StringType.IsNumeric)]
        public string IdKey
        {
            get { return _IdKey; }
            // This setter, and the others in the class except LastSyncTime's, raises a change
            // notice only when the value differs, so assigning the same value is silent.
            set { if (value != _IdKey) { _IdKey = value; OnPropertyChanged(nameof(IdKey)); } }
        }

        private string _SyncFlagCloumn = "IsSynced_Bit";

        [AutoViewProperty("同步标志列", ToolTip = "当标志列的值不【同步标志值】,则表示此列已经同步", Icon = "FlagOutline", OptionItemsSource = "SycncColumnSrcColumns", DisplayMemberPath = "ColumnName",SelectedValuePath ="ColumnName", VisibilityBinding = "FlagSyncVisibility", DisplayIndex = 20)]
        [StringType(StringType.IsNumeric)]
        public string SyncFlagCloumn
        {
            get { return _SyncFlagCloumn; }
            set { if (value != _SyncFlagCloumn) { _SyncFlagCloumn = value; OnPropertyChanged(nameof(SyncFlagCloumn)); } }
        }

        private int _SyncFlagValue = 1;

        [AutoViewProperty("同步标志值", ToolTip = "采用标志列同步时,数据同步成功后会将源表的【同步标志列】修改为此值,要求为值类型,不能用字符串", Icon = "Numeric1CircleOutline", VisibilityBinding = "FlagSyncVisibility", DisplayIndex = 30)]

        public int SyncFlagValue
        {
            get { return _SyncFlagValue; }
            set { if (value != _SyncFlagValue) { _SyncFlagValue = value; OnPropertyChanged(nameof(SyncFlagValue)); } }
        }

        /// <summary>
        /// Nothing here limits the value, so the range in the tooltip is advice only.
        /// </summary>
        private int _BatchSize = 1000;
        [AutoViewProperty("同步批大小", ToolTip = "当任务触发后,单次执行的行数,建议设置为10~1000", WaterMark = "每次同步时请求的行数", Icon = "Numeric10CircleOutline", DisplayIndex = 40)]

        public int BatchSize
        {
            get { return _BatchSize; }
            set { if (value != _BatchSize) { _BatchSize = value; OnPropertyChanged(nameof(BatchSize)); } }
        }

        private string _OrderCloumn = "CreateTime_Dt";
        [AutoViewProperty("排序列", ToolTip = "同步时的排序规则,没有设置时会自动按照ID的排序", Icon = "OrderNumericAscending", OptionItemsSource = "SrcColumns", DisplayMemberPath = "ColumnName", SelectedValuePath = "ColumnName", VisibilityBinding = "FlagSyncVisibility", DisplayIndex = 50)]
        public string OrderCloumn
        {
            get { return _OrderCloumn; }
            set { if (value != _OrderCloumn) { _OrderCloumn = value; OnPropertyChanged(nameof(OrderCloumn)); } }
        }

        /// <summary>
        /// Starts null, so until a rule is picked ToString writes an empty 排序规则 field.
        /// </summary>
        private string _Order;
        /// <summary>
        /// The form shows each Key and stores its Value, so Order holds "Asc" or "Desc". Because
        /// the dictionary is static, every instance shares it.
        /// </summary>
        public static Dictionary<string, string> OrderRules { get; set; } = new Dictionary<string, string>() { { "升序", "Asc" }, { "降序", "Desc" } };
        [AutoViewProperty("排序方式", ToolTip = "同步时按照升序或这降序对数据排序", Icon = "OrderAlphabeticalAscending", StringType = StringType.IsLimited, OptionItemsSource = "OrderRules", DisplayMemberPath = "Key", SelectedValuePath= "Value",VisibilityBinding = "FlagSyncVisibility", DisplayIndex = 60)]
        public string Order
        {
            get { return _Order; }
            set { if (value != _Order) { _Order = value; OnPropertyChanged(nameof(Order)); } }
        }
        /// <summary>
        /// The text depends on SyncType. The flag mode writes seven comma-separated fields and the
        /// time mode writes four, with a trailing comma.
        /// </summary>
        public override string ToString()
        {
            // With the defaults and Order set to "Asc", this gives
            // ID列:ID,同步模式:按标志位,标志列:IsSynced_Bit,标志值:1,批次大小:1000,排序列:CreateTime_Dt,排序规则:Asc.
            if (SyncType == SyncType.Flag)
            {
                return $"ID列:{IdKey},同步模式:按标志位,标志列:{SyncFlagCloumn},标志值:{SyncFlagValue},批次大小:{BatchSize},排序列:{OrderCloumn},排序规则:{Order}";
            }
            else
            {
                return $"ID列:{IdKey},同步模式:按时间,同步时间列:{SyncTimeColumn},批次大小:{BatchSize},";
            }

        }
        /// <summary>
        /// Reads ToString's text by position and strips each field's label prefix. The mode text in
        /// field 1 is not read; the current SyncType decides the layout, so it must match the mode
        /// the text was written in. A value that contains a comma would shift every later field.
        /// </summary>
        public void UpdatePropertyByStr(string str)
        {
            // Every parse runs before any assignment. A null str, too few fields or a non-numeric
            // number throws, is caught below, and leaves all properties unchanged.
            try
            {
                var strs = str.Split(',');
                var idKey = strs[0].Replace("ID列:", "");
                if (SyncType == SyncType.Flag)
                {

                    var syncFlagCloumn = strs[2].Replace("标志列:", "");
                    var syncFlagValue = int.Parse(strs[3].Replace("标志值:", ""));
                    var batchSize = int.Parse(strs[4].Replace("批次大小:", ""));
                    var orderCloumn = strs[5].Replace("排序列:", "");
                    var order = strs[6].Replace("排序规则:", "");

                    IdKey = idKey;
                    SyncFlagCloumn = syncFlagCloumn;
                    SyncFlagValue = syncFlagValue;
                    BatchSize = batchSize;
                    OrderCloumn = orderCloumn;
                    Order = order;
                }
                else
                {
                    // Splitting the time text gives five parts, the last one empty because of the
                    // trailing comma, and only parts 0, 2 and 3 are read.
                    var syncTimeColumn = strs[2].Replace("同步时间列:", "");
                    var batchSize = int.Parse(strs[3].Replace("批次大小:", ""));
                    IdKey = idKey;
                    SyncTimeColumn = syncTimeColumn;
                    BatchSize = batchSize;
                }
            }
            catch (Exception)
            {

            }
        }

        private List<SCADA.CommonLib.Data.DIL.ColumnInfo> _SrcColumns;
        [Newtonsoft.Json.JsonIgnore]
        public List<SCADA.CommonLib.Data.DIL.ColumnInfo> SrcColumns
        {
            get
            {
                // Loaded on first read and cached after that. Parent must then be a non-null
                // DataSyncConfigViewModel, or the cast or the call throws.
                if (_SrcColumns == null)
                {

                    _SrcColumns = ((DataSyncConfigViewModel)Parent).GetSrcColumns().Values.ToList();
                }

                return _SrcColumns;
            }
            set
            {
                // Replacing the cache raises no change notice, so option lists already bound to it
                // are not refreshed.
                if (value != _SrcColumns)
                {
                    _SrcColumns = value;

                }
            }
        }

        /// <summary>
        /// Each read builds a new list from SrcColumns, so each picker gets its own list holding
        /// the same ColumnInfo objects.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<SCADA.CommonLib.Data.DIL.ColumnInfo> IdKeySrcColumns { get => SrcColumns?.ToList(); }
        [Newtonsoft.Json.JsonIgnore]
        public List<SCADA.CommonLib.Data.DIL.ColumnInfo> SycncColumnSrcColumns { get => SrcColumns?.ToList(); }


        private SyncType _SyncType = SyncType.Flag;
        [AutoViewProperty("同步模式", Icon = "OrderNumericAscending", DisplayIndex = 11)]
        public SyncType SyncType
        {
            get { return _SyncType; }
            set { if (value != _SyncType) { _SyncType = value; OnPropertyChanged(nameof(SyncType)); OnPropertyChanged(nameof(TimeSyncVisibility)); OnPropertyChanged(nameof(FlagSyncVisibility)); } }
        }
        private string _SyncTimeColumn = "";
        [AutoViewProperty("时间列", Icon = "FlagOutline", OptionItemsSource = "SycncColumnSrcColumns", DisplayMemberPath = "ColumnName", SelectedValuePath = "ColumnName", VisibilityBinding = "TimeSyncVisibility", DisplayIndex = 14)]
        public string SyncTimeColumn
        {
            get { return _SyncTimeColumn; }
            set { if (value != _SyncTimeColumn) { _SyncTimeColumn = value; OnPropertyChanged(nameof(SyncTimeColumn)); } }
        }

        /// <summary>
        /// Collapsed, unlike Hidden, makes the other mode's fields take up no space.
        /// </summary>
        public System.Windows.Visibility TimeSyncVisibility => SyncType == SyncType.Time ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility FlagSyncVisibility => SyncType == SyncType.Flag ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;


        private DateTime _LastSyncTime = new DateTime(1970, 1, 1);
        [AutoViewProperty("初始时间", VisibilityBinding = "TimeSyncVisibility", DisplayIndex = 15, Icon = "Material.ClockTimeSevenOutline")]
        public DateTime LastSyncTime
        {
            get { return _LastSyncTime; }
            // There is no equality check, so every assignment raises a change notice.
            set { _LastSyncTime = value; OnPropertyChanged(nameof(LastSyncTime)); }
        }

        /// <summary>
        /// Read as a condition, the default "1=1" holds for every row.
        /// </summary>
        private string _SrcFilter = "1=1";
        [AutoViewProperty("源表过滤", DisplayIndex = 21, Icon = "Material.FilterPlusOutline")]
        public string SrcFilter
        {
            get { return _SrcFilter; }
            set { if (value != _SrcFilter) { _SrcFilter = value; OnPropertyChanged(nameof(SrcFilter)); } }
        }
        private string _DstFilter = "1=1";
        [AutoViewProperty("目标表过滤", DisplayIndex = 20, Icon = "Material.FilterPlusOutline")]
        public string DstFilter
        {
            get { return _DstFilter; }
            set { if (value != _DstFilter) { _DstFilter = value; OnPropertyChanged(nameof(DstFilter)); } }
        }
    }
}
