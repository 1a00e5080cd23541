/*
 * Holds the editable options of one database sync task: ID column, sync flag column and value,
 * batch size, sort column and sort direction, each raising change notification only on a real
 * change. The same options round-trip through one comma-separated string: ToString writes six
 * labelled fields and UpdatePropertyByStr reads them back by position. The column pickers get
 * their options lazily from the parent DatabaseSyncTaskViewModel, so Parent must be set before
 * SrcColumns or the two derived lists are read.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    public class DatabaseSyncConfigViewModel : ObservableObject
    {
        /// <summary>
        /// ID列的列名
        /// </summary>
        [AutoViewProperty("ID列", Icon = "KeyOutline", OptionItemsSource = nameof(IdKeySrcColumns), DisplayMemberPath = nameof(ColumnInfo.ColumnName),SelectedValuePath = nameof(ColumnInfo.ColumnName))]
        [StringType(StringType.None)]
        public string IdKey
        {
            get { return _IdKey; }
            set
            {
                // Notification fires only when the value differs, so assigning the current value
                // is a no-op. The other setters here follow the same pattern.
                if (value != _IdKey)
                {
                    _IdKey = value;
                    OnPropertyChanged("IdKey");
                }
            }
        }
        private string _IdKey = "ID";

        /// <summary>
        /// 作为同步列的列名
        /// </summary>
        [AutoViewProperty("同步标志列", Icon = "FlagOutline", OptionItemsSource = nameof(SycncColumnSrcColumns), DisplayMemberPath = nameof(ColumnInfo.ColumnName), SelectedValuePath = nameof(ColumnInfo.ColumnName))]
        [StringType(StringType.None)]
        public string SyncFlagCloumn
        {
            get { return _SyncFlagCloumn; }
            set
            {
                if (value != _SyncFlagCloumn)
                {
                    _SyncFlagCloumn = value;
                    OnPropertyChanged("SyncFlagCloumn");
                }
            }
        }
        private string _SyncFlagCloumn = "SyncFlag_Bit";

        /// <summary>
        /// 作为同步列的值，将未同步的数据查询作为同步源数据
        /// </summary>
        [AutoViewProperty("同步标志值", Icon = "Numeric1CircleOutline")]
        public int SyncFlagValue
        {
            get { return _SyncFlagValue; }
            set
            {
                if (value != _SyncFlagValue)
                {
                    _SyncFlagValue = value;
                    OnPropertyChanged("SyncFlagValue");
                }
            }
        }
        private int _SyncFlagValue = 1;

        /// <summary>
        /// 每次同步时请求的行数
        /// </summary>
        [AutoViewProperty("同步批大小",WaterMark = "每次同步时请求的行数", Icon = "Numeric10CircleOutline")]
        public int BatchSize
        {
            get { return _BatchSize; }
            set
            {
                if (value != _BatchSize)
                {
                    _BatchSize = value;
                    OnPropertyChanged("BatchSize");
                }
            }
        }
        /// <summary>
        /// No range check is applied, so zero or negative values are stored as given.
        /// </summary>
        private int _BatchSize = 10;

        /// <summary>
        /// 按那个列排序
        /// </summary>
        [AutoViewProperty("排序列", Icon = "OrderNumericAscending", OptionItemsSource = nameof(SrcColumns), DisplayMemberPath = nameof(ColumnInfo.ColumnName), SelectedValuePath = nameof(ColumnInfo.ColumnName))]
        public string OrderCloumn
        {
            get { return _OrderCloumn; }
            set
            {
                if (value != _OrderCloumn)
                {
                    _OrderCloumn = value;
                    OnPropertyChanged("OrderCloumn");
                }
            }
        }
        private string _OrderCloumn = "CreateTime_Dt";

        /// <summary>
        /// Shared by every instance. Keys are the labels shown in the picker, and values
        /// ("Asc"/"Desc") are what Order stores through SelectedValuePath.
        /// </summary>
        public static Dictionary<string, string> OrderRules { get; set; } = new Dictionary<string, string>()
        {
            { "升序", "Asc" },
            { "降序","Desc"}
        };
        /// <summary>
        /// 排序规则
        /// </summary>
        [AutoViewProperty("排序方式", Icon = "OrderAlphabeticalAscending",OptionItemsSource = nameof(OrderRules), DisplayMemberPath = "Key",SelectedValuePath = "Value", StringType = StringType.IsLimited)]
        public string Order
        {
            get { return _Order; }
            set
            {
                if (value != _Order)
                {
                    _Order = value;
                    OnPropertyChanged("Order");
                }
            }
        }
        /// <summary>
        /// Starts null, so ToString writes an empty sort-rule field until a direction is chosen.
        /// </summary>
        private string _Order;


        public override string ToString()
        {
            // Field order and labels must match UpdatePropertyByStr, which splits on commas and
            // strips these exact prefixes by position. With the defaults the result is
            // "ID列:ID,标志列:SyncFlag_Bit,标志值:1,批次大小:10,排序列:CreateTime_Dt,排序规则:".
            return $"ID列:{IdKey},标志列:{SyncFlagCloumn},标志值:{SyncFlagValue},批次大小:{BatchSize}," +
                $"排序列:{OrderCloumn},排序规则:{Order}";
        }
        public void UpdatePropertyByStr(string str)
        {
            try
            {
                // All six parts are parsed into locals before any property is assigned. A null
                // string, fewer than six parts, or a non-numeric flag or batch value throws inside
                // the try, and every property keeps its previous value.
                var strSpli = str.Split(',');
                var idKey = strSpli[0].Replace("ID列:", "");
                var syncFlagCloumn = strSpli[1].Replace("标志列:", "");
                var syncFlagValue = int.Parse(strSpli[2].Replace("标志值:", ""));
                var batchSize = int.Parse(strSpli[3].Replace("批次大小:", ""));
                var orderColumn = strSpli[4].Replace("排序列:", "");
                var order = strSpli[5].Replace("排序规则:", "");
                IdKey = idKey;
                SyncFlagCloumn = syncFlagCloumn;
                SyncFlagValue = syncFlagValue;
                BatchSize = batchSize;
                OrderCloumn = orderColumn;
                Order = order;
            }
            catch (Exception)
            {

            }
           

        }

        [JsonIgnore]
        public List<ColumnInfo> SrcColumns
        {
            get
            {
                if (_SrcColumns == null)
                {
                    // Converts the parent task's column dictionary into a list. If GetSrcColumns
                    // returns null, the field stays null and the next read tries again. The
                    // parent's RefreshTable nulls this field to force a reload.
                    _SrcColumns = ((DatabaseSyncTaskViewModel)Parent).GetSrcColumns()?.Values.ToList();
                }
                return _SrcColumns;
            }
            set
            {
                if (value != _SrcColumns)
                {
                    _SrcColumns = value;
                }

            }
        }
        private List<ColumnInfo> _SrcColumns;


        [JsonIgnore]
        public List<ColumnInfo> IdKeySrcColumns
        {
            // Each read returns a new list over the same ColumnInfo objects, so the ID picker and
            // the sync-flag picker get separate option lists.
            get => SrcColumns?.ToList();
        }

        [JsonIgnore]
        public List<ColumnInfo> SycncColumnSrcColumns
        {
            get => SrcColumns?.ToList();
        }

        public DatabaseSyncConfigViewModel()
		{
		}
    }
}
