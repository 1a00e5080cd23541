/*
 * Data models for alarm and event settings and alarm logs. TriggerParameter holds the limits and
 * options of one trigger and renders them as a short summary in ToString; its serialization
 * attributes drop null and default values, so stored JSON carries only the settings in use.
 * AlarmCodeModel maps to the Base_AlarmCode table through Column attributes. Its setters raise
 * change notifications only when a value really changes. V_Base_AlarmLog is a flat row of one
 * logged alarm. AlarmLogQueryModel carries filters that Query attributes tie to log columns,
 * sorted newest first by default.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SCADA.CommonLib;
using CommonModel = SCADA.CommonLib.CommonModel;
using System.Collections.Concurrent;
using SCADA.CommonLib.Helper;
using System.Text.RegularExpressions;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.AlarmConfig
{
    /// <summary>
    /// Pairs a trigger mode with its parameters, plus a Tag of any type.
    /// </summary>
    public class EventAlarmModel
    {
        public object Tag { get; set; }
        public TriggerModel TriggerModel { get; set; }

        public TriggerParameter TriggerParameter { get; set; }
    }

    /// <summary>
    /// ItemNullValueHandling.Ignore leaves null members, such as an unset Expression or WriteBack,
    /// out of the JSON.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TriggerParameter : SCADA.CommonLib.ObservableObject
    {
        public string TriggerType { get; set; }
        [XmlAttribute, DefaultValue(0d)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public decimal HighLimit { get; set; }
        [XmlAttribute]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ConstantValue { get; set; }

        [XmlAttribute, DefaultValue(0d)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public decimal LowLimit { get; set; }
        [XmlAttribute]
        public string ResetValue { get; set; }
        [XmlAttribute, DefaultValue(0d)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public decimal Timeout { get; set; }
        /// <summary>
        /// Ignored by XmlSerializer but still written to JSON. ToString chooses its text by this
        /// value.
        /// </summary>
        [XmlIgnore]
        public TriggerParameterModel TriggerParameterModel { get; set; }
        /// <summary>
        /// Skipped by both serializers, so a loaded parameter has IsEvent false until code sets it.
        /// While false, ToString leaves out Expression, WriteBack and EventHandle.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool IsEvent { get; set; }

        /// <summary>
        /// XmlIgnore means only JSON keeps this value, and JSON omits it while it equals None.
        /// </summary>
        [XmlIgnore, DefaultValue(EventExcuteType.None)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public EventExcuteType EventExcuteType { get; set; }
        [XmlAttribute]
        public string Expression { get; set; }
        [XmlAttribute]
        public string WriteBack { get; set; }
        [XmlAttribute, DefaultValue(ResetModel.None)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ResetModel ResetModel { get; set; }
        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ExcuteDelay { get; set; }

        [XmlAttribute]
        public string EventHandle { get; set; }

        /// <summary>
        /// Builds the text from the trigger mode, then appends event details. Example: mode Range
        /// with HighLimit 80 and LowLimit 20 gives "上限:80;下限:20". A mode that matches none of the
        /// branches leaves the text empty.
        /// </summary>
        public override string ToString()
        {
            string address = "";
            if (TriggerParameterModel == TriggerParameterModel.None)
            {
                address = "None";
            }
            else if (TriggerParameterModel == TriggerParameterModel.High)
            {
                address = $"上限:{HighLimit}";
            }
            else if (TriggerParameterModel == TriggerParameterModel.Low)
            {
                address = $"下限:{LowLimit}";
            }
            else if (TriggerParameterModel == TriggerParameterModel.Range)
            {
                address = $"上限:{HighLimit};下限:{LowLimit}";
            }
            else if (TriggerParameterModel == TriggerParameterModel.TimeOut)
            {
                address = $"超时:{Timeout}";
            }
            else if (TriggerParameterModel == TriggerParameterModel.ConstantValue)
            {
                address = $"定值:{ConstantValue}";
            }
            else if (TriggerParameterModel == TriggerParameterModel.ValueChanged)
            {
                address = $"复位值:{ResetValue}";
            }
            // Each part starts with ';' so it can follow the mode text.
            if (IsEvent)
            {
                if (!string.IsNullOrWhiteSpace(Expression))
                {
                    address += $";表达式:{Expression}";
                }
                if (!string.IsNullOrWhiteSpace(WriteBack))
                {
                    address += $";回写地址:{WriteBack}";
                }
                if (!string.IsNullOrWhiteSpace(EventHandle))
                {
                    address += $";委托:{EventHandle}";
                }
            }
            // Trim removes the leading ';' when the mode text is empty. Example: an unmatched mode
            // with Expression "a>1" returns "表达式:a>1".
            return address.Trim(';');
        }
    }

    [Table("Base_AlarmCode")]
    public class AlarmCodeModel : ObservableObject
    {

        /// <summary>
        /// New alarm codes start enabled.
        /// </summary>
        private bool _IsEnable = true;
        [AutoViewProperty("启用", Icon = "Material.CheckboxMarkedOutline")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            // Compares before assigning, so setting the same value raises no PropertyChanged. The
            // other setters in this file follow the same pattern.
            set { if (value != _IsEnable) { _IsEnable = value; OnPropertyChanged(nameof(IsEnable)); } }
        }

        /// <summary>
        /// Newtonsoft skips this property, so each JSON load gets a fresh GUID rather than the
        /// stored one.
        /// </summary>
        [JsonIgnore]
        public string ID { get; set; } = Guid.NewGuid().ToString();
        private string _AlarmCode;
        /// <summary>
        /// Required and 1 to 50 characters long, stored in column AlarmCode_Str.
        /// </summary>
        [AutoViewProperty("报警码", Icon = "AlarmPanelOutline")]
        [Column("AlarmCode_Str")]
        [StringLength(50, MinimumLength = 1), Required]
        public string AlarmCode
        {
            get { return _AlarmCode; }
            set { if (value != _AlarmCode) { _AlarmCode = value; OnPropertyChanged(nameof(AlarmCode)); } }
        }

        private string _AlarmType;
        [AutoViewProperty("报警类型", Icon = "AlarmLightOutline")]
        [Column("AlarmType_Str")]
        public string AlarmType
        {
            get { return _AlarmType; }
            set { if (value != _AlarmType) { _AlarmType = value; OnPropertyChanged(nameof(AlarmType)); } }
        }

        private string _AlarmDesc;
        [AutoViewProperty("报警描述", Icon = "CommentOutline")]
        [Column("AlarmDesc_Str")]
        public string AlarmDesc
        {
            get { return _AlarmDesc; }
            set { if (value != _AlarmDesc) { _AlarmDesc = value; OnPropertyChanged(nameof(AlarmDesc)); } }
        }

        private string _Help;
        [AutoViewProperty("帮助文件", Icon = "HelpCircleOutline")]
        [Column("Help_Str")]
        public string Help
        {
            get { return _Help; }
            set { if (value != _Help) { _Help = value; OnPropertyChanged(nameof(Help)); } }
        }

    }

    /// <summary>
    /// Property names are the column names themselves (suffixes _Str, _Dt, _Int, _Bit). The
    /// duration is kept both as a number and as text.
    /// </summary>
    public class V_Base_AlarmLog : ObservableObject
    {
        [AutoViewProperty("ID")]
        public long ID { get; set; }
        public int OrgID_Int { get; set; }
        [AutoViewProperty("报警码")]
        public string AlarmCode_Str { get; set; }

        [AutoViewProperty("报警类型")]
        public string AlarmType_Str { get; set; }
        [AutoViewProperty("报警描述")]
        public string AlarmDesc_Str { get; set; }
        public string Help_Str { get; set; }
        public string Helper_Str { get; set; }
        public string Remark_Str { get; set; }
        [AutoViewProperty("触发时间")]
        public DateTime TriggedTime_Dt { get; set; }
        [AutoViewProperty("恢复时间")]
        public DateTime RecoverTime_Dt { get; set; }
        [AutoViewProperty("设备ID")]
        public string DeviceId_Str { get; set; }
        [AutoViewProperty("变量名称")]
        public string Variable_Str { get; set; }
        public string AlarmId_Str { get; set; }
        public long Duration_Int { get; set; }
        [AutoViewProperty("已恢复")]
        public bool IsClosed_Bit { get; set; }
        [AutoViewProperty("持续时间")]
        public string Duration_Str { get; set; }
        public string CreateUser_Str { get; set; }
        [AutoViewProperty("创建时间")]
        public DateTime CreateTime_Dt { get; set; }
        public DateTime ModifyTime_Dt { get; set; }
        public string ModifyUser_Str { get; set; }
    }
    [Table("Base_AlarmCode")]
    public class AlarmLogQueryModel : CommonModel.CommonQuery
    {
        public AlarmLogQueryModel()
        {
            // A raw ORDER BY fragment that puts the newest created rows first.
            OrderBy = " Order by CreateTime_Dt desc ";
        }
        /// <summary>
        /// Starts as a range covering the last hour.
        /// </summary>
        [AutoViewProperty("报警时间", Icon = "CalendarRange")]
        [Query("TriggedTime_Dt", QueryOperator.Like)]
        public CommonModel.DateRange AlarmTime { get; set; } = new CommonModel.DateRange(SCADA.CommonLib.Schedual.Instance) { TimeInterval = DateRangeInterval.LastHour };
        private string _DeviceId;
        [AutoViewProperty("设备ID", Icon = "TabletCellphone")]
        [Query("DeviceId_Str", QueryOperator.Like)]
        public string DeviceId
        {
            get { return _DeviceId; }
            set { if (value != _DeviceId) { _DeviceId = value; OnPropertyChanged(nameof(DeviceId)); } }
        }

        private string _Variable;
        [AutoViewProperty("触发变量", Icon = "Material.TagMultipleOutline")]
        [Query("Variable_Str", QueryOperator.Like)]
        public string Variable
        {
            get { return _Variable; }
            set { if (value != _Variable) { _Variable = value; OnPropertyChanged(nameof(Variable)); } }
        }

        /// <summary>
        /// Matched with Equal, while the other text filters here use Like, so the alarm code must
        /// match exactly.
        /// </summary>
        private string _AlarmCode;
        [AutoViewProperty("报警码", Icon = "CodeTags")]
        [Query("AlarmCode_Str", QueryOperator.Equal)]
        public string AlarmCode
        {
            get { return _AlarmCode; }
            set { if (value != _AlarmCode) { _AlarmCode = value; OnPropertyChanged(nameof(AlarmCode)); } }
        }

        private string _AlarmType;
        [AutoViewProperty("报警类型", Icon = "Group")]
        [Query("AlarmType_Str", QueryOperator.Like)]
        public string AlarmType
        {
            get { return _AlarmType; }
            set { if (value != _AlarmType) { _AlarmType = value; OnPropertyChanged(nameof(AlarmType)); } }
        }

        private string _AlarmDesc;
        [AutoViewProperty("报警描述", Icon = "CommentOutline")]
        [Query("AlarmDesc_Str", QueryOperator.Like)]
        public string AlarmDesc
        {
            get { return _AlarmDesc; }
            set { if (value != _AlarmDesc) { _AlarmDesc = value; OnPropertyChanged(nameof(AlarmDesc)); } }
        }

        /// <summary>
        /// Nullable, so besides true and false this filter can hold no value at all.
        /// </summary>
        private bool? _IsClosed_Bit;
        [AutoViewProperty("已恢复", Icon = "HelpCircleOutline")]
        [Query("IsClosed_Bit", QueryOperator.Equal)]
        public bool? IsClosed_Bit
        {
            get { return _IsClosed_Bit; }
            set { if (value != _IsClosed_Bit) { _IsClosed_Bit = value; OnPropertyChanged(nameof(IsClosed_Bit)); } }
        }

    }
}
