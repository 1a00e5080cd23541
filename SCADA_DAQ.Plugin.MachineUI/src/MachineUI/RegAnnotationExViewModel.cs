/*
 * Holds one register annotation as an editable model that raises change notifications, and
 * converts it to and from a RegAnnotationEx. Restore copies a stored annotation in through the
 * property setters and then clears the bookkeeping flags. The explicit cast copies the property
 * getters back out, so whatever a getter hides for the current RegKind or ViewType is exported as
 * that hidden value. Every change this object raises on itself, other than IsModified and
 * IsNewItem, marks the item modified, and some changes also raise notifications for the properties
 * derived from them. Trigger settings live in a TriggerParameterViewModel whose mode and event
 * flag come from the numeric TriggerModel value.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI
{
    /// <summary>
    /// Serialized to XML under the RegAnnotation element; the Xml attributes on the properties set
    /// the XML shape, and public read/write properties without one become elements under the
    /// serializer's default naming.
    /// </summary>
    [XmlRoot("RegAnnotation")]
    [Serializable]
    public class RegAnnotationExViewModel : ObservableObject
    {
        /// <summary>
        /// A new GUID string for each fresh instance; Restore overwrites it with the stored ID, so
        /// a restored item keeps its identity.
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Created eagerly so the constructor can subscribe to it; Restore copies values into this
        /// same instance rather than replacing it, which keeps that subscription attached.
        /// </summary>
        public LinkRegViewModel LinkReg { get; set; } = new LinkRegViewModel();

        public RegAnnotationExViewModel()
        {
            // The self-subscription drives the modified flag and the derived-property
            // notifications, so setters that run later, including those in Restore, mark the item
            // modified.
            PropertyChanged += RegAnnotationEx_PropertyChanged;
            LinkReg.PropertyChanged += LinkReg_PropertyChanged;
        }

        private void LinkReg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only MachineId and the linked register name change the text form, so only those
            // re-raise LinkRegStr; the second name is matched as a literal string.
            if (e.PropertyName == nameof(LinkReg.MachineId) || e.PropertyName == "RegName")
            {
                OnPropertyChanged(nameof(LinkRegStr));
            }
        }

        private void RegAnnotationEx_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The two bookkeeping flags are excluded so that changing them does not count as an
            // edit; derived notifications raised by setters, such as Scale or ByteSequenceSource,
            // do count.
            if (e.PropertyName != nameof(IsModified) && e.PropertyName != nameof(IsNewItem))
            {
                IsModified = true;
            }
            // ViewType selects the byte-order table, and Variable or RegName feed the
            // IsUserDefined comparison, so each of these changes re-raises the dependent property.
            if (e.PropertyName == nameof(ViewType))
            {
                OnPropertyChanged(nameof(ByteSequenceSource));
            }
            else if (e.PropertyName == nameof(Variable) || e.PropertyName == nameof(RegName))
            {
                OnPropertyChanged(nameof(IsUserDefined));
            }
        }

        /// <summary>
        /// Default group for new items; Restore replaces it with the stored group.
        /// </summary>
        private string _GroupName = "默认组";
        [System.ComponentModel.DisplayName("分组")]
        [XmlAttribute("GroupName")]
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
                    OnPropertyChanged("GroupName");
                }
            }
        }

        private RegViewType _ViewType;
        [AutoViewProperty("数据类型")]
        [XmlAttribute("ViewType")]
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
                    // Resets the byte-order index so a choice made for the old type, such as 2
                    // meaning CD AB for Int32, is not carried into a type whose table reads
                    // differently; Restore therefore sets ByteSequence after ViewType.
                    _ByteSequence = 0;
                    OnPropertyChanged("ViewType");
                    // The Scale, Offset, StringLength and StringEncoding getters and both
                    // visibility switches depend on ViewType, so each of them is re-raised.
                    OnPropertyChanged(nameof(Scale));
                    OnPropertyChanged(nameof(Offset));
                    OnPropertyChanged(nameof(StringLength));
                    OnPropertyChanged(nameof(StringEncoding));
                    OnPropertyChanged(nameof(NumberItemVisibility));
                    OnPropertyChanged(nameof(StringItemVisibility));
                    OnPropertyChanged(nameof(ByteSequenceSource));
                }
            }
        }

        private bool _IsReadOnly;
        [System.ComponentModel.DisplayName("只读")]
        [XmlAttribute]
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
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        private string _RegName;
        [System.ComponentModel.DisplayName("寄存器名称")]
        [XmlAttribute("RegName")]
        public string RegName
        {
            get
            {
                // Only IO registers expose a name; Statement and Fun kinds return null even
                // when a name is stored, and that null is what gets exported.
                if (RegKind != RegKind.IO)
                {
                    return null;
                }
                else
                {
                    return _RegName;
                }
            }
            set
            {
                if (value != _RegName)
                {
                    _RegName = value;
                    OnPropertyChanged("RegName");
                }
            }
        }

        private string _Annotation;
        [XmlAttribute("Annotation")]
        [System.ComponentModel.DisplayName("注释")]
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
                    OnPropertyChanged("Annotation");
                }
            }
        }

        private string _Variable;
        [XmlAttribute("Variable")]
        [System.ComponentModel.DisplayName("变量名称")]
        public string Variable
        {
            get
            {
                // Falls back to RegName when no variable is set, and for a non-IO register that
                // fallback is null too; for example, an empty _Variable with RegName "D100" reads
                // as "D100".
                if (!string.IsNullOrEmpty(_Variable))
                {
                    return _Variable;
                }
                return RegName;
            }
            set
            {
                if (value != _Variable)
                {
                    // Stored trimmed; null stays null, and an all-whitespace value becomes empty,
                    // which the getter then treats as unset.
                    _Variable = value?.Trim();
                    OnPropertyChanged("Variable");
                }
            }
        }

        private double _Scale = 1.0D;
        [XmlElement("Scale")]
        [AutoViewProperty("缩放", VisibilityBinding = nameof(NumberItemVisibility))]
        public double? Scale
        {
            get
            {
                // Statement registers and String views have no numeric scaling, so null is
                // returned, and the cast exports that null.
                if ((RegKind == RegKind.Statement || (ViewType == RegViewType.String)))
                {
                    return null;
                }
                return _Scale;
            }
            set
            {
                // Null is ignored rather than stored, so restoring a null exported by the getter
                // keeps the current value, which is 1.0 on a new item.
                if (!value.HasValue)
                {
                    return;
                }
                if (value != _Scale)
                {
                    _Scale = value.Value;
                    OnPropertyChanged("Scale");
                }
            }
        }

        /// <summary>
        /// Drives the VisibilityBinding of Scale and Offset; this property and StringItemVisibility
        /// always hold opposite values.
        /// </summary>
        public System.Windows.Visibility NumberItemVisibility
        {
            get
            {
                if (ViewType == RegViewType.String)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility StringItemVisibility
        {
            get
            {
                if (ViewType == RegViewType.String)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }

        private double _Offset;
        [AutoViewProperty("偏移", VisibilityBinding = nameof(NumberItemVisibility))]
        [XmlElement("Offset")]
        public double? Offset
        {
            get
            {
                // Hidden under the same conditions as Scale; the setter likewise ignores null,
                // which leaves 0 on a new item.
                if ((RegKind == RegKind.Statement || (ViewType == RegViewType.String)))
                {
                    return null;
                }
                return _Offset;
            }
            set
            {
                if (!value.HasValue)
                {
                    return;
                }
                if (value != _Offset)
                {
                    _Offset = value.Value;
                    OnPropertyChanged("Offset");
                }
            }
        }

        private string _Unit = "";
        [XmlAttribute("Unit")]
        [System.ComponentModel.DisplayName("单位")]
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
                    OnPropertyChanged("Unit");
                }
            }
        }

        private int _stringLength;
        [XmlElement("StringLength")]
        [AutoViewProperty("长度", VisibilityBinding = nameof(StringItemVisibility))]
        public int? StringLength
        {
            get
            {
                // Length only applies to IO string registers; for every other case null is
                // returned and exported.
                if ((ViewType == RegViewType.String && RegKind == RegKind.IO)) return _stringLength;
                return null;
            }
            set
            {
                // Null, which the getter returns outside IO string registers, leaves the stored
                // length unchanged.
                if (!value.HasValue)
                {
                    return;
                }
                if (value != _stringLength)
                {
                    _stringLength = value.Value;
                    OnPropertyChanged("StringLength");
                }
            }
        }

        /// <summary>
        /// Written only by the StringEncoding setter; GetEncoding returns null until that setter
        /// has accepted a value that differs from the stored one.
        /// </summary>
        protected System.Text.Encoding _encoding { get; set; }
        public System.Text.Encoding GetEncoding()
        {
            return _encoding;
        }
        /// <summary>
        /// Builds the byte-order option tables once into a static field that every instance shares;
        /// each table maps a display label to the index stored in ByteSequence, and 0 is Default in
        /// every table.
        /// </summary>
        private Dictionary<RegViewType, Dictionary<string, int>> ByteSequenceDic
        {
            get
            {
                var res = _byteSequenceDic;
                if (res is null)
                {
                    res = new Dictionary<RegViewType, Dictionary<string, int>>();
                    res.Add(RegViewType.DEC, new Dictionary<string, int>() { { "Default", 0 } });
                    res.Add(RegViewType.Boolean, new Dictionary<string, int>() { { "Default", 0 } });
                    res.Add(RegViewType.Short, new Dictionary<string, int>() { { "Default", 0 }, { "AB", 1 }, { "BA", 2 } });
                    res.Add(RegViewType.UShort, new Dictionary<string, int>() { { "Default", 0 }, { "AB", 1 }, { "BA", 2 } });
                    res.Add(RegViewType.Int32, new Dictionary<string, int>() { { "Default", 0 }, { "AB CD", 1 }, { "CD AB", 2 } });
                    res.Add(RegViewType.Int32_HEX, new Dictionary<string, int>() { { "Default", 0 }, { "AB CD", 1 }, { "CD AB", 2 } });
                    res.Add(RegViewType.UInt32, new Dictionary<string, int>() { { "Default", 0 }, { "AB CD", 1 }, { "CD AB", 2 } });
                    res.Add(RegViewType.Long, new Dictionary<string, int>() { { "Default", 0 }, { "ABDC EFGH", 1 }, { "EFGH ABCD", 2 } });
                    res.Add(RegViewType.ULong, new Dictionary<string, int>() { { "Default", 0 }, { "ABDC EFGH", 1 }, { "EFGH ABCD", 2 } });
                    res.Add(RegViewType.Float, new Dictionary<string, int>() { { "Default", 0 }, { "ABDC EFGH", 1 }, { "EFGH ABCD", 2 } });
                    res.Add(RegViewType.String, new Dictionary<string, int>() { { "Default", 0 }, { "BA", 1 }, { "AB", 2 } });
                    res.Add(RegViewType.StringHEX, new Dictionary<string, int>() { { "Default", 0 }, { "BA", 1 }, { "AB", 2 } });
                    _byteSequenceDic = res;
                }
                return res;
            }
        }
        private int _ByteSequence;
        [AutoViewProperty("字节顺序", StringType = StringType.IsLimited, OptionItemsSource = nameof(ByteSequenceSource), DisplayMemberPath = "Key", SelectedValuePath = "Value")]
        public int ByteSequence
        {
            get
            {
                // DEC offers only Default, so the getter reports 0 whatever index is stored.
                if (ViewType == RegViewType.DEC)
                {
                    return 0;
                }
                return _ByteSequence;
            }
            set
            {
                if (value != _ByteSequence)
                {
                    _ByteSequence = value;
                    OnPropertyChanged("ByteSequence");
                }
            }
        }

        public Dictionary<string, int> ByteSequenceSource
        {
            get
            {
                // A RegViewType missing from the tables falls back to the DEC options, which hold
                // only Default, after a trace error is logged.
                if (ByteSequenceDic.TryGetValue(ViewType, out var outdic))
                {
                    return outdic;
                }
                else
                {
                    Trace.TraceError($"数据类型{ViewType}没有找到对应的视图,使用默认视图");
                    return ByteSequenceDic[RegViewType.DEC];
                }
            }
        }
        private StringEncoding _StringEncoding;
        [AutoViewProperty("编码", VisibilityBinding = nameof(StringItemVisibility))]
        public StringEncoding? StringEncoding
        {
            get
            {
                // Encoding, like length, is exposed only for IO string registers.
                if ((ViewType == RegViewType.String && RegKind == RegKind.IO)) return _StringEncoding;
                return null;
            }
            set
            {
                // Null is ignored, so restoring a hidden null keeps the current encoding and its
                // _encoding object.
                if (!value.HasValue)
                {
                    return;
                }
                if (value != _StringEncoding)
                {
                    _StringEncoding = value.Value;

                    // This reads the field, not the property getter, which is null until the
                    // register is an IO string, so the encoding holds whatever order the
                    // properties are restored in.
                    switch (_StringEncoding.ToString().ToUpper())
                    {
                        case "ASNI":
                            _encoding = System.Text.Encoding.Default;
                            break;
                        case "ASCII":
                            _encoding = System.Text.Encoding.ASCII;
                            break;
                        case "GB2312":
                            _encoding = System.Text.Encoding.GetEncoding("gb2312");
                            break;
                        case "UTF8":
                            _encoding = System.Text.Encoding.GetEncoding("utf-8");
                            break;
                        case "UNICODE":
                            _encoding = System.Text.Encoding.GetEncoding("utf-16");
                            break;
                        // Any other enum name falls back to Encoding.Default.
                        default:
                            _encoding = System.Text.Encoding.Default;
                            break;
                    }
                    OnPropertyChanged("StringEncoding");
                }
            }
        }

        private bool _OutputLog;
        [XmlAttribute("OutputLog")]
        [System.ComponentModel.DisplayName("输出日志")]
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
                    OnPropertyChanged("OutputLog");
                }
            }
        }

        private string _StringFormat;
        [System.ComponentModel.DisplayName("格式化")]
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
                    OnPropertyChanged("StringFormat");
                }
            }
        }

        internal object Extend { get; set; }

        private string _DataDictionaryName;
        [System.ComponentModel.DisplayName("数据字典")]
        [XmlAttribute("DataDictionaryName")]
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
                    OnPropertyChanged("DataDictionaryName");
                }
            }
        }

        private RegKind _RegKind;
        [System.ComponentModel.DisplayName("类型")]
        [AutoViewProperty()]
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
                    // The RegName and Expression getters depend on RegKind, so both are re-raised.
                    OnPropertyChanged(nameof(RegKind));
                    OnPropertyChanged(nameof(RegName));
                    OnPropertyChanged(nameof(Expression));
                }
            }
        }

        /// <summary>
        /// True when Variable differs from RegName. With no variable set, Variable falls back to
        /// RegName and this is false. For a non-IO register RegName is null, so any set variable
        /// makes this true.
        /// </summary>
        public bool IsUserDefined
        {
            get
            {
                return RegName != Variable;
            }
        }

        private Machine.AlarmConfig.TriggerModel _AlarmTriggerModel;
        [XmlAttribute]
        [AutoViewProperty("触发模式")]
        public Machine.AlarmConfig.TriggerModel TriggerModel
        {
            get
            {
                return _AlarmTriggerModel;
            }
            set
            {
                if (value != _AlarmTriggerModel)
                {
                    _AlarmTriggerModel = value;
                    OnPropertyChanged(nameof(TriggerModel));
                    // The parameter is created on first need through the TriggerParameter setter,
                    // which also hooks up its change events.
                    if (TriggerParameter is null) TriggerParameter = new Alarm.TriggerParameterViewModel();
                    // The mode is the trigger model's numeric value modulo 100, so 103 and 3 both
                    // give mode 3; a constant-value mode with an empty constant starts at "1".
                    TriggerParameter.TriggerParameterModel = (TriggerParameterModel)((int)value % 100);
                    if (TriggerParameter.TriggerParameterModel == TriggerParameterModel.ConstantValue && string.IsNullOrEmpty(TriggerParameter.ConstantValue))
                    {
                        TriggerParameter.ConstantValue = "1";
                    }
                    OnPropertyChanged(nameof(TriggerParameterString));
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [AutoViewProperty("触发参数")]
        public string TriggerParameterString
        {
            get
            {
                // Text form of the trigger parameter, or null when none exists; JsonIgnore keeps
                // it out of JSON because it is derived from TriggerParameter.
                return TriggerParameter?.ToString();
            }
            set
            {
                if (value != TriggerParameter?.ToString())
                {
                    if (TriggerParameter is null) TriggerParameter = new Alarm.TriggerParameterViewModel() { TriggerParameterModel = (TriggerParameterModel)((int)TriggerModel % 100) };
                    int tm = (int)TriggerModel;
                    // Values strictly between 100 and 200 are events: 105 is an event, while 100
                    // and 205 are not. The flag is set before the text is handed to Fill.
                    TriggerParameter.IsEvent = tm > 100 && tm < 200;
                    TriggerParameter.Fill(value);
                    OnPropertyChanged(nameof(TriggerParameterString));
                }
            }
        }

        private Alarm.TriggerParameterViewModel _TriggerParameter;
        [AutoViewProperty("触发条件")]
        public Alarm.TriggerParameterViewModel TriggerParameter
        {
            get { return _TriggerParameter; }
            set
            {
                if (value != _TriggerParameter)
                {
                    // Unhooks the old parameter so it stops forwarding changes. It then forces the
                    // mode and event flag from the current TriggerModel, overriding whatever the
                    // assigned parameter carried.
                    if (_TriggerParameter != null) _TriggerParameter.PropertyChanged -= Value_PropertyChanged;
                    _TriggerParameter = value;
                    int tm = (int)TriggerModel;
                    _TriggerParameter.TriggerParameterModel = (TriggerParameterModel)(tm % 100);
                    _TriggerParameter.IsEvent = tm > 100 && tm < 200;
                    // Changes inside the parameter re-raise TriggerParameterString through
                    // Value_PropertyChanged.
                    value.PropertyChanged += Value_PropertyChanged;
                    OnPropertyChanged(nameof(TriggerParameter));
                    OnPropertyChanged(nameof(TriggerParameterString));
                }
            }
        }

        private string _Expression = "";
        [XmlAttribute("Expression")]
        [System.ComponentModel.DisplayName("表达式")]
        public string Expression
        {
            get
            {
                // Only Statement and Fun registers have an expression, and they get "" instead of
                // null; every other kind gets null, which is what the cast exports.
                if ((RegKind == RegKind.Statement || RegKind == RegKind.Fun))
                {
                    return _Expression ?? "";
                }
                return null;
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

        /// <summary>
        /// Forwards any change inside the trigger parameter as a change of its text form, which in
        /// turn marks this item modified.
        /// </summary>
        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(TriggerParameterString));
        }

        public bool StringLengthIsReadOnly
        {
            get
            {
                // True for every view type except String.
                return !(ViewType == RegViewType.String);
            }
        }

        private string _DefaultValue;
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                if (value != _DefaultValue)
                {
                    _DefaultValue = value;
                    OnPropertyChanged(nameof(DefaultValue));
                }
            }
        }

        /// <summary>
        /// Text form of the linked register, handled by LinkReg's ToString and UpdatePropertyByStr;
        /// its change notifications come from LinkReg_PropertyChanged, not from this setter.
        /// </summary>
        public string LinkRegStr
        {
            get
            {
                return LinkReg.ToString();
            }
            set
            {
                LinkReg.UpdatePropertyByStr(value);
            }
        }

        /// <summary>
        /// Copies through the property getters, so hidden values are exported as null: RegName for
        /// non-IO kinds, Scale and Offset for Statement or String, length and encoding outside IO
        /// strings, and Expression outside Statement and Fun. ByteSequence goes out as 0 for DEC,
        /// and an unset Variable exports its RegName fallback.
        /// </summary>
        public static explicit operator RegAnnotationEx(RegAnnotationExViewModel viewModel)
        {
            // The trigger parameter is converted with its own explicit cast to the alarm-config
            // type.
            var res = new RegAnnotationEx() { ID = viewModel.ID, TriggerModel = viewModel.TriggerModel, TriggerParameter = (Machine.AlarmConfig.TriggerParameter)viewModel.TriggerParameter };
            ((RegAnnotation)res).GroupName = viewModel.GroupName;
            ((RegAnnotation)res).Annotation = viewModel.Annotation;
            ((RegAnnotation)res).IsReadOnly = viewModel.IsReadOnly;
            ((RegAnnotation)res).Offset = viewModel.Offset;
            ((RegAnnotation)res).Scale = viewModel.Scale;
            ((RegAnnotation)res).RegName = viewModel.RegName;
            ((RegAnnotation)res).StringEncoding = viewModel.StringEncoding;
            ((RegAnnotation)res).StringLength = viewModel.StringLength;
            ((RegAnnotation)res).Unit = viewModel.Unit;
            ((RegAnnotation)res).ViewType = viewModel.ViewType;
            ((RegAnnotation)res).OutputLog = viewModel.OutputLog;
            ((RegAnnotation)res).Variable = viewModel.Variable;
            ((RegAnnotation)res).ByteSequence = viewModel.ByteSequence;
            ((RegAnnotation)res).StringFormat = viewModel.StringFormat;
            ((RegAnnotation)res).DataDictionaryName = viewModel.DataDictionaryName;
            ((RegAnnotation)res).RegKind = viewModel.RegKind;
            ((RegAnnotation)res).Expression = viewModel.Expression;
            // The link values are copied one by one into the new object's own LinkReg.
            res.LinkReg.MachineId = viewModel.LinkReg.MachineId;
            res.LinkReg.Variable = viewModel.LinkReg.Variable;
            return res;
        }
        public static RegAnnotationExViewModel Create(RegAnnotationEx regAnnotation)
        {
            var res = new RegAnnotationExViewModel();
            res.Restore(regAnnotation);
            // Restore already clears IsModified at its end; this keeps a freshly created item
            // unmodified.
            res.IsModified = false;
            return res;
        }
        public void Restore(RegAnnotationEx regAnnotation)
        {
            // A null source leaves this item untouched, its flags included.
            if (regAnnotation is null) return;
            // TriggerModel goes first because its setter may create a parameter with a default
            // constant. The stored parameter replaces it only when its text differs, and never for
            // TriggerModel.None.
            TriggerModel = regAnnotation.TriggerModel;
            if (TriggerModel != Machine.AlarmConfig.TriggerModel.None && TriggerParameter?.ToString() != regAnnotation.TriggerParameter?.ToString())
            {
                TriggerParameter = Alarm.TriggerParameterViewModel.Create(regAnnotation.TriggerParameter, regAnnotation.TriggerModel);
            }
            GroupName = regAnnotation.GroupName;
            Annotation = regAnnotation.Annotation;
            IsReadOnly = regAnnotation.IsReadOnly;
            Offset = regAnnotation.Offset;
            Scale = regAnnotation.Scale;
            RegName = regAnnotation.RegName;
            StringEncoding = regAnnotation.StringEncoding;
            StringLength = regAnnotation.StringLength;
            Unit = regAnnotation.Unit;
            // ViewType is set after StringEncoding and StringLength, whose setters store their
            // fields whatever the type. It comes before ByteSequence because the ViewType setter
            // resets the byte-order index to 0.
            ViewType = regAnnotation.ViewType;
            OutputLog = regAnnotation.OutputLog;
            Variable = regAnnotation.Variable;
            ByteSequence = regAnnotation.ByteSequence;
            StringFormat = regAnnotation.StringFormat;
            DataDictionaryName = regAnnotation.DataDictionaryName;
            // The RegName and Expression setters store their fields regardless of kind, so the
            // stored text survives whichever order they run in relative to RegKind; only the
            // getters apply the kind.
            RegKind = regAnnotation.RegKind;
            Expression = regAnnotation.Expression;
            // Copied into the existing LinkReg so the subscription made in the constructor stays
            // attached.
            LinkReg.MachineId = regAnnotation.LinkReg.MachineId;
            LinkReg.Variable = regAnnotation.LinkReg.Variable;
            ID = regAnnotation.ID;
            // Every setter above marked the item modified through the self-subscription, so the
            // bookkeeping flags are reset last.
            IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }

        /// <summary>
        /// Kept out of JSON; its setter still raises PropertyChanged, which the self-handler counts
        /// as an edit.
        /// </summary>
        [JsonIgnore]
        [ModifyIgnore]
        public bool IsDefined
        {
            get
            {
                return _IsDefined;
            }
            set
            {
                if (value != _IsDefined)
                {
                    _IsDefined = value;
                    OnPropertyChanged(nameof(IsDefined));
                }
            }
        }

        private bool _IsDefined;

        /// <summary>
        /// Filled lazily by ByteSequenceDic and shared by all instances.
        /// </summary>
        private static Dictionary<RegViewType, Dictionary<string, int>> _byteSequenceDic;
    }
}
