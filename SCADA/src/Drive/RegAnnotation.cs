using SCADA.DataDictionary;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SCADA.Drive
{
    /// <summary>
    /// Per-register settings saved as XML attributes or JSON; JSON leaves out nulls and values
    /// equal to their DefaultValue.
    /// </summary>
    [XmlRoot("Annotation")]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class RegAnnotation : BaseNotifyPropertyChanged
    {
        public RegAnnotation() { }
        /// <summary>
        /// Used only by Clone so the copy keeps the resolved Encoding without going through the
        /// StringEncoding setter.
        /// </summary>
        private RegAnnotation(StringEncoding stringencoding, Encoding encoding)
        {
            _StringEncoding = stringencoding;
            _encoding = encoding;
        }

        #region 分组
        private string _GroupName = "默认组";
        [DisplayName("分组")]
        [XmlAttribute(nameof(GroupName))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("默认组")]
        public string GroupName
        {
            get
            {
                return _GroupName;
            }
            set
            {
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged(nameof(GroupName));
                }
            }
        }
        #endregion
        #region 寄存器名称
        private string _RegName;
        [DisplayName("寄存器名称")]
        [XmlAttribute("RegName")]
        public string RegName
        {
            get
            {
                // Only IO registers expose a name; for every other kind this reads null even when
                // a name was stored.
                if (RegKind != RegKind.IO) return null;
                return _RegName;
            }
            set
            {
                if (value != _RegName)
                {
                    _RegName = value;
                    OnPropertyChanged(nameof(RegName));
                }
            }
        }
        #endregion
        #region 寄存器内存类型
        private RegKind _RegKind = RegKind.IO;
        [DisplayName("寄存器类型")]
        [XmlAttribute("RegKind")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(RegKind.IO)]
        public RegKind RegKind
        {
            get
            {
                return _RegKind;
            }
            set
            {
                if (value != _RegKind)
                {
                    _RegKind = value;
                    OnPropertyChanged(nameof(RegKind));
                    // RegName's result depends on RegKind, so bound views must re-read it here.
                    OnPropertyChanged(nameof(RegName));
                }
            }
        }
        #endregion
        #region 数据类型
        private string _ValueType = "";
        [XmlAttribute(nameof(ValueType))]
        [Obsolete("此属性已弃用,请用DataType代替")]
        [JsonIgnore]
        public string ValueType
        {
            get
            {
                return _ValueType;
            }
            set
            {
                if (value != _ValueType)
                {
                    _ValueType = value;
                    OnPropertyChanged(nameof(ValueType));
                }
            }
        }
        #endregion
        #region 显示格式类型
        private RegViewType _ViewType = RegViewType.Default;
        [DisplayName("数据类型")]
        [XmlAttribute("ViewType")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(RegViewType.Default)]
        public RegViewType ViewType
        {
            get
            {
                return _ViewType;
            }
            set
            {
                if (value != _ViewType)
                {
                    _ViewType = value;
                    // Changing the view type resets byte order to 0, since an order chosen for one
                    // width need not fit another.
                    _ByteSequence = 0;
                    OnPropertyChanged(nameof(ViewType));
                    // Scale, Offset and the string settings switch between null and a value with
                    // ViewType, so they are all re-announced.
                    OnPropertyChanged(nameof(Scale));
                    OnPropertyChanged(nameof(Offset));
                    OnPropertyChanged(nameof(StringLength));
                    OnPropertyChanged(nameof(StringSquence));
                    OnPropertyChanged(nameof(StringEncoding));
                }
            }
        }
        #endregion
        #region 只读
        private bool _IsReadOnly = false;
        [DisplayName("只读")]
        [XmlAttribute]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }
            set
            {
                if (value != _IsReadOnly)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged(nameof(IsReadOnly));
                }
            }
        }
        #endregion
        #region 注释
        private string _Annotation;
        [XmlAttribute("Annotation")]
        [DisplayName("注释")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("")]
        public string Annotation
        {
            get
            {
                return _Annotation;
            }
            set
            {
                if (value != _Annotation)
                {
                    _Annotation = value;
                    OnPropertyChanged(nameof(Annotation));
                }
            }
        }
        #endregion
        #region 表达式
        private string _Expression;
        [XmlAttribute("Expression")]
        [DisplayName("表达式")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("")]
        public string Expression
        {
            get
            {
                return _Expression;
            }
            set
            {
                if (value != _Expression)
                {
                    _Expression = value;
                    OnPropertyChanged(nameof(Expression));
                }
            }
        }
        #endregion
        #region 标签名称
        private string _Variable;
        [XmlAttribute("Variable")]
        [DisplayName("变量名称")]
        public string Variable
        {
            get
            {
                if (!string.IsNullOrEmpty(_Variable))
                {
                    return _Variable;
                }
                // An empty or unset variable name falls back to RegName, which is itself null for
                // non-IO registers.
                return RegName;
            }
            set
            {
                if (value != _Variable)
                {
                    // Stored trimmed, so "  Temp " is kept as "Temp"; the change check compares
                    // the untrimmed input.
                    _Variable = value?.Trim();
                    OnPropertyChanged(nameof(Variable));
                }
            }
        }
        #endregion
        #region 缩放
        private double _Scale = 1;
        [XmlElement(nameof(Scale))]
        [DisplayName("缩放")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(1.0)]
        public double? Scale
        {
            get
            {
                // Scale does not apply to strings and reads null there; the stored value is kept
                // and returns when the type changes back.
                if (ViewType == RegViewType.String)
                    return null;
                return _Scale;
            }
            set
            {
                // Null is ignored rather than stored, so setting null never clears Scale; the same
                // holds for the nullable setters below.
                if (value == null) return;
                if (value != _Scale)
                {
                    _Scale = value.Value;
                    OnPropertyChanged(nameof(Scale));
                }
            }
        }
        #endregion
        #region 偏移
        private double _Offset = 0;
        [DisplayName("偏移")]
        [XmlElement(nameof(Offset))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0)]
        public double? Offset
        {
            get
            {
                if (ViewType == RegViewType.String)
                    return null;
                return _Offset;
            }
            set
            {
                if (value == null) return;
                if (value != _Offset)
                {
                    _Offset = value.Value;
                    OnPropertyChanged(nameof(Offset));
                }
            }
        }
        #endregion
        #region 单位
        private string _Unit = "";
        [XmlAttribute(nameof(Unit))]
        [DisplayName("单位")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("")]
        public string Unit
        {
            get
            {
                return _Unit;
            }
            set
            {
                if (value != _Unit)
                {
                    _Unit = value;
                    OnPropertyChanged(nameof(Unit));
                }
            }
        }
        #endregion
        #region 字符串长度
        private int _stringLength = 0;
        [XmlElement(nameof(StringLength))]
        [DisplayName("字符串长度")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0)]
        public int? StringLength
        {
            get
            {
                // String length applies only to string registers; for other types it reads null.
                if (ViewType == RegViewType.String)
                    return _stringLength;
                return null;
            }
            set
            {
                if (value == null) return;
                if (value != _stringLength)
                {
                    _stringLength = value.Value;
                    OnPropertyChanged(nameof(StringLength));
                }
            }
        }
        #endregion
        #region 字符串顺序
        private StringSeq _StringSquence = StringSeq.Sequence;
        [XmlElement("StringSquence")]
        [DisplayName("字符串顺序")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(StringSeq.Sequence)]
        public StringSeq? StringSquence
        {
            get
            {
                if (ViewType == RegViewType.String)
                    return _StringSquence;
                return null;
            }
            set
            {
                if (value == null) return;
                if (value != _StringSquence)
                {
                    _StringSquence = value.Value;
                    OnPropertyChanged(nameof(StringSquence));
                }
            }
        }
        #endregion
        #region 转换顺序类型
        private int _ByteSequence = 0;
        [DisplayName("字节顺序")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0)]
        public int ByteSequence
        {
            get
            {
                return _ByteSequence;
            }
            set
            {
                if (value != _ByteSequence)
                {
                    _ByteSequence = value;
                    OnPropertyChanged(nameof(ByteSequence));
                }
            }
        }
        #endregion
        #region 字符串编码
        private StringEncoding _StringEncoding = SCADA.Drive.StringEncoding.ANSI;
        /// <summary>
        /// Looks up gb2312 among the encodings this machine registers, so the GB2312 choice can
        /// fall back to UTF-8 where it is absent.
        /// </summary>
        private static bool hasGB2312 => encodings.FirstOrDefault(t => t.Name.Equals("gb2312", StringComparison.OrdinalIgnoreCase)) != null;
        private static EncodingInfo[] encodings = Encoding.GetEncodings();
        [XmlElement("StringEncoding")]
        [DisplayName("字符串编码")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(SCADA.Drive.StringEncoding.ANSI)]
        public StringEncoding? StringEncoding
        {
            get
            {
                if (ViewType == SCADA.Drive.RegViewType.String)
                    return _StringEncoding;
                return null;
            }
            set
            {
                if (value == null) return;
                if (value != _StringEncoding)
                {
                    _StringEncoding = value.Value;
                    // Reads the backing field, so the encoding is resolved whatever the current
                    // ViewType is.
                    switch (_StringEncoding)
                    {
                        case SCADA.Drive.StringEncoding.ANSI:
                            // Encoding.Default is the system's active code page and may differ
                            // from one machine to another.
                            _encoding = Encoding.Default;
                            break;
                        case SCADA.Drive.StringEncoding.ASCII:
                            _encoding = Encoding.ASCII;
                            break;
                        case SCADA.Drive.StringEncoding.ASCII_16:
                            // ASCII_16 uses the same Encoding as ASCII; any difference between the
                            // two is handled outside this class.
                            _encoding = Encoding.ASCII;
                            break;
                        case SCADA.Drive.StringEncoding.GB2312:
                            if (hasGB2312)
                                _encoding = Encoding.GetEncoding("gb2312");
                            else
                                _encoding = Encoding.GetEncoding("utf-8");
                            break;
                        case SCADA.Drive.StringEncoding.UTF8:
                            _encoding = Encoding.GetEncoding("utf-8");
                            break;
                        case SCADA.Drive.StringEncoding.Unicode:
                            _encoding = Encoding.GetEncoding("utf-16");
                            break;
                        default:
                            _encoding = Encoding.Default;
                            break;
                    }
                    OnPropertyChanged(nameof(StringEncoding));
                }
            }
        }
        #endregion
        #region 输出日志
        /// <summary>
        /// 是否输出日志,默认不输出
        /// </summary>
        private bool _OutputLog = false;
        [XmlAttribute("OutputLog")]
        [DisplayName("输出日志")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool OutputLog
        {
            get
            {
                return _OutputLog;
            }
            set
            {
                if (value != _OutputLog)
                {
                    _OutputLog = value;
                    OnPropertyChanged(nameof(OutputLog));
                }
            }
        }
        #endregion
        #region 格式化
        private string _StringFormat;
        [DisplayName("格式化")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("")]
        public string StringFormat
        {
            get
            {
                return _StringFormat;
            }
            set
            {
                if (value != _StringFormat)
                {
                    _StringFormat = value;
                    OnPropertyChanged(nameof(StringFormat));
                    // Sorts the format text into one kind once here so readers can use the flags
                    // without parsing it again.
                    if (!string.IsNullOrWhiteSpace(_StringFormat))
                    {
                        _hasFormat = true;
                        _hasNumFormat = _isBcdFormat = _isStringFormat = _isValueFormat = false;
                        // Any text that parses as a number, such as "0.00", counts as a numeric
                        // format.
                        if (double.TryParse(_StringFormat, out double i))
                        {
                            _hasNumFormat = true;
                        }
                        else if (Regex.IsMatch(_StringFormat, @"{\d+\:[d|D|x|X]\d+}"))
                        {
                            _isBcdFormat = true;
                        }
                        else if (Regex.IsMatch(_StringFormat, @"{\d+\:\S\d+}")
                            || Regex.IsMatch(_StringFormat, @"{\d+}")
                            || Regex.IsMatch(_StringFormat, @"{\d+}"))
                        {
                            _isStringFormat = true;
                        }
                        else if (Regex.IsMatch(_StringFormat, @"^[d|D|x|X]\d+$"))
                        {
                            _isValueFormat = true;
                        }
                        else
                        {
                            // Flags are cleared before the branches above, so unmatched text
                            // leaves them all false.
                            _hasNumFormat = false;
                            _isBcdFormat = false;
                            _isStringFormat = false;
                            _isValueFormat = false;
                        }
                    }
                    else
                    {
                        // Blank text clears only _hasFormat; the kind flags keep their last
                        // values.
                        _hasFormat = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Copies through the backing fields so no change events fire and the format and dictionary
        /// flags carry over without recomputation.
        /// </summary>
        public RegAnnotation Clone()
        {
            return new RegAnnotation(_StringEncoding, _encoding)
            {
                _Annotation = _Annotation,
                _DataDictionaryName = _DataDictionaryName,
                DataDictionary = this.DataDictionary,
                Extend = Extend,
                _Expression = _Expression,
                _hasFormat = _hasFormat,
                _hasDataDictionary = _hasDataDictionary,
                _hasNumFormat = _hasNumFormat,
                _isBcdFormat = _isBcdFormat,
                _isStringFormat = _isStringFormat,
                _isValueFormat = _isValueFormat,
                _IsReadOnly = _IsReadOnly,
                _GroupName = _GroupName,
                _Offset = _Offset,
                _OutputLog = _OutputLog,
                _RegName = _RegName,
                _RegKind = RegKind,
                _Scale = _Scale,
                _stringLength = _stringLength,
                _StringSquence = _StringSquence,
                _Unit = _Unit,
                _Variable = _Variable,
                _ViewType = _ViewType,
                _StringEncoding = _StringEncoding,
                _ByteSequence = _ByteSequence,
                _StringFormat = _StringFormat
            };
        }
        internal object Extend { get; set; }
        protected Encoding _encoding { get; set; } = Encoding.Default;
        public Encoding GetEncoding()
        {
            return _encoding;
        }
        #region 数据字典
        /// <summary>
        /// 数据字典名称
        /// </summary>
        private string _DataDictionaryName = "";
        [DisplayName("数据字典")]
        [XmlAttribute(nameof(DataDictionaryName))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("")]
        public string DataDictionaryName
        {
            get
            {
                return _DataDictionaryName;
            }
            set
            {
                if (value != _DataDictionaryName)
                {
                    _DataDictionaryName = value;
                    OnPropertyChanged(nameof(DataDictionaryName));
                }
            }
        }
        /// <summary>
        /// Not saved to XML or JSON; it is rebuilt at runtime, with DataDictionaryName as the saved
        /// link.
        /// </summary>
        private List<DictionaryItem> _dataDictionary;
        [JsonIgnore]
        [XmlIgnore]
        public List<DictionaryItem> DataDictionary
        {
            get
            {
                return _dataDictionary;
            }
            set
            {
                // HasDataDictionary is true only for a non-null, non-empty list, and is recomputed
                // only when a different list instance is assigned.
                if (_dataDictionary != value)
                {
                    _dataDictionary = value;
                    if (_dataDictionary != null && _dataDictionary.Count > 0)
                    {
                        _hasDataDictionary = true;
                    }
                    else
                    {
                        _hasDataDictionary = false;
                    }
                }
            }
        }
        private bool _hasFormat = false;
        private bool _hasNumFormat = false;
        private bool _isBcdFormat = false;
        private bool _isStringFormat = false;
        private bool _isValueFormat = false;
        private bool _hasDataDictionary = false;
        [JsonIgnore]
        public bool HasFormat => _hasFormat;
        [JsonIgnore]
        public bool HasNumberForamt => _hasNumFormat;
        [JsonIgnore]
        public bool IsBcdStringFormat => _isBcdFormat;
        [JsonIgnore]
        public bool IsStringFormat => _isStringFormat;
        [JsonIgnore]
        public bool IsValueFormat => _isValueFormat;
        [JsonIgnore]
        public bool HasDataDictionary => _hasDataDictionary;
        #endregion
        /// <summary>
        /// Maps the view type to the .NET type of its value; BCD and unknown types are treated as
        /// text.
        /// </summary>
        private Type GetValueType()
        {
            switch (ViewType)
            {
                case RegViewType.Default:
                    return typeof(int);
                case RegViewType.Short:
                    return typeof(short);
                case RegViewType.UShort:
                    return typeof(ushort);
                case RegViewType.Int32:
                    return typeof(int);
                case RegViewType.UInt32:
                    return typeof(uint);
                case RegViewType.Float:
                    return typeof(float);
                case RegViewType.Long:
                    return typeof(long);
                case RegViewType.ULong:
                    return typeof(ulong);
                case RegViewType.Double:
                    return typeof(double);
                case RegViewType.String:
                    return typeof(string);
                case RegViewType.BCD:
                    return typeof(string);
                default:
                    return typeof(string);
            }
        }
    }

    /// <summary>
    /// Builds the fixed set of system registers that every device exposes alongside its IO
    /// registers.
    /// </summary>
    public static class RegAnnotationHelper
    {
        /// <summary>
        /// Value table for Sys_ConnectState: 0 unknown, 1 online, 2 offline, matching the text in
        /// ConnectStateTxt.
        /// </summary>
        private static List<DictionaryItem> contectState = new List<DictionaryItem>()
        {
            new DictionaryItem(){ DictionaryName=DIC_NAME_STATE, DictionaryType=DictionaryType.ValueTable,Key=0,Value="未知"},
            new DictionaryItem(){ DictionaryName=DIC_NAME_STATE, DictionaryType=DictionaryType.ValueTable,Key=1,Value="在线"},
            new DictionaryItem(){ DictionaryName=DIC_NAME_STATE, DictionaryType=DictionaryType.ValueTable,Key=2,Value="离线"}
        };
        private const string SYS = "Sys";
        private const string TotalScanCountTxt = "总扫描次数";
        private const string TotalScanSuccessCountTxt = "成功扫描次数";
        private const string LastScanSuccessTimeTxt = "最后成功扫描时间";
        private const string LastScanTimeTxt = "最后扫描时间";
        private const string OneMinPlusTxt = "1分钟脉冲";
        private const string OnSecPlusTxt = "1s钟脉冲";
        private const string _100msPlusTxt = "100ms脉冲";
        private const string BarcodeTxt = "条码";
        private const string AddressTxt = "地址/站号";
        private const string DeviceIDTxt = "设备ID";
        private const string ScanPreTxt = "扫描周期(ms)";
        private const string ConnectStateTxt = "状态,1:在线,2:离线,0:未知";
        private const string StartTimeTxt = "启动时间";
        private const string DIC_NAME_STATE = "连接状态";
        /// <summary>
        /// Returns new instances on each call, so callers may change them freely, though all share
        /// the one connection-state list.
        /// </summary>
        public static Dictionary<string, RegAnnotation> GetSystemRegAnnotation()
        {
            return new Dictionary<string, RegAnnotation>()
            {
                {
                    "Sys_StartTime", new RegAnnotation(){ RegKind = RegKind.System, Variable="Sys_StartTime", RegName = "Sys_StartTime", GroupName = SYS, ViewType = RegViewType.String,IsReadOnly = true, Annotation = StartTimeTxt}
                },
                { "Sys_ConnectState",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_ConnectState",Variable="Sys_ConnectState", GroupName = SYS, IsReadOnly = true, Annotation = ConnectStateTxt,DataDictionary = contectState } },
                { "Sys_ScanPeriod",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_ScanPeriod",Variable="Sys_ScanPeriod", GroupName = SYS, ViewType = RegViewType.Default, IsReadOnly = true, Annotation = ScanPreTxt } },
                { "Sys_DeviceId",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_DeviceId",Variable="Sys_DeviceId", GroupName = SYS, ViewType = RegViewType.String, IsReadOnly = true, Annotation = DeviceIDTxt } },
                { "Sys_DeviceAddress",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_DeviceAddress",Variable="Sys_DeviceAddress", GroupName = SYS, ViewType = RegViewType.String, IsReadOnly = true, Annotation = AddressTxt } },
                { "Sys_Barcode",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_Barcode", Variable="Sys_Barcode",GroupName = SYS, ViewType = RegViewType.String, IsReadOnly = true, Annotation = BarcodeTxt } },
                { "Sys_100msPlus",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_100msPlus", Variable="Sys_100msPlus",GroupName = SYS, ViewType = RegViewType.Default, IsReadOnly = true, Annotation = _100msPlusTxt } },
                { "Sys_1sPlus",new RegAnnotation(){RegKind = RegKind.System, RegName = "Sys_1sPlus",Variable="Sys_1sPlus", GroupName = SYS, ViewType = RegViewType.Default, IsReadOnly = true, Annotation = OnSecPlusTxt } },
                { "Sys_1minPlus",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_1minPlus", Variable="Sys_1minPlus",GroupName = SYS, ViewType = RegViewType.Default, IsReadOnly = true, Annotation = OneMinPlusTxt } },
                { "Sys_LastScanTime",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_LastScanTime", Variable="Sys_LastScanTime",GroupName = SYS, ViewType = RegViewType.String, IsReadOnly = true, Annotation = LastScanTimeTxt } },
                { "Sys_LastScanSuccessTime", new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_LastScanSuccessTime", Variable="Sys_LastScanSuccessTime",GroupName = SYS, ViewType = RegViewType.String, IsReadOnly = true, Annotation = LastScanSuccessTimeTxt } },
                { "Sys_TotalScanCount", new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_TotalScanCount", Variable="Sys_TotalScanCount",GroupName = SYS, ViewType = RegViewType.Long, IsReadOnly = true, Annotation = TotalScanCountTxt } },
                { "Sys_SuccessScanCount",new RegAnnotation(){ RegKind = RegKind.System, RegName = "Sys_SuccessScanCount", Variable="Sys_SuccessScanCount",GroupName = SYS, ViewType = RegViewType.Long, IsReadOnly = true, Annotation = TotalScanSuccessCountTxt } },
            };
        }
    }
}
