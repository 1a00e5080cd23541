using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Text.Json.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Alarm
{
    /// <summary>
    /// Editor for one trigger parameter. Equality and hashing compare the ToString text, so two
    /// instances that give the same parameter string count as equal.
    /// </summary>
    public class TriggerParameterViewModel : ObservableObject, IEquatable<TriggerParameterViewModel>
    {
        private string _TriggerType;
        private decimal _HighLimit;
        private string _ConstantValue;
        private decimal _LowLimit;
        private string _ResetValue;
        private decimal _Timeout;
        private EventExcuteType _EventExcuteType;
        private string _Expression;
        private ResetModel _ResetModel;
        private int _ExcuteDelay;
        private string _EventHandle;
        private Dictionary<string, string> _EventSource;
        private string _WriteBack;
        private List<string> _WriteBackRegNames = new List<string>();

        public TriggerParameterViewModel()
        {

        }

        /// <summary>
        /// Reads a "key:value;" string into the fields chosen by TriggerParameterModel, so that
        /// model and IsEvent have to be set before this is called.
        /// </summary>
        public void Fill(string parameterStr)
        {
            // An empty string resets the visible fields and returns; Timeout, ResetValue,
            // ResetModel and ExcuteDelay keep their values.
            if (string.IsNullOrEmpty(parameterStr))
            {
                HighLimit = decimal.Zero;
                LowLimit = decimal.Zero;
                ConstantValue = "";
                Expression = "";
                TriggerType = "";
                EventHandle = "";
                WriteBack = "";
                this.EventExcuteType = EventExcuteType.None;
                return;
            }
            // Forces exactly one trailing ';' so every lookahead "(?=;)" also matches the last
            // pair, e.g. "上限:5" becomes "上限:5;".
            string parameterStr2 = parameterStr.Trim(';') + ";";
            // With model None no limit is read; classification and event fields still are.
            if (this.TriggerParameterModel == TriggerParameterModel.High)
            {
                if (decimal.TryParse(Regex.Match(parameterStr2, "(?<=上限\\:)-?[0-9|\\.]+?(?=;)").Value, out var hightLimit))
                {
                    // Backing fields are written directly, so no PropertyChanged is raised for
                    // limits parsed here; a value that does not parse leaves the old one.
                    _HighLimit = hightLimit;
                }
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.Low)
            {
                if (decimal.TryParse(Regex.Match(parameterStr2, "(?<=下限\\:)-?[0-9|\\.]+?(?=;)").Value, out var lowLimit))
                {
                    _LowLimit = lowLimit;
                }
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.Range)
            {
                if (decimal.TryParse(Regex.Match(parameterStr2, "(?<=上限\\:)-?[0-9|\\.]+?(?=;)").Value, out var hightLimit))
                {
                    _HighLimit = hightLimit;
                }
                if (decimal.TryParse(Regex.Match(parameterStr2, "(?<=下限\\:)-?[0-9|\\.]+?(?=;)").Value, out var lowLimit))
                {
                    _LowLimit = lowLimit;
                }
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.TimeOut)
            {
                if (decimal.TryParse(Regex.Match(parameterStr2, "(?<=超时\\:)[0-9|\\.]+?(?=;)").Value, out var timeout))
                {
                    _Timeout = timeout;
                }
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.ConstantValue)
            {
                _ConstantValue = Regex.Match(parameterStr2, "(?<=定值\\:)\\S+?(?=;)").Value;
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.ValueChanged)
            {
                _ResetValue = Regex.Match(parameterStr2, "(?<=复位值\\:)\\S+?(?=;)").Value;
            }
            // Classification is read only when it is the first pair, which is where ToString puts
            // it.
            if (parameterStr2.StartsWith("分类:"))
            {
                _TriggerType = Regex.Match(parameterStr2, "(?<=分类\\:)\\S+?(?=;)").Value;
            }
            if (this.IsEvent)
            {
                string strTemp = parameterStr2.Trim(';') + ";";
                string execute = Regex.Match(strTemp, "(?<=执行\\:)\\S+?(?=[;])").Value;
                string expression = Regex.Match(strTemp, "(?<=表达式\\:)[\\s\\S]+?(?=[;])").Value;
                string writeBackStr = Regex.Match(strTemp, "(?<=[回写地址|回写]\\:)\\S+?(?=[;])").Value;
                string handle = Regex.Match(strTemp, "(?<=委托\\:)\\S+?(?=[;])").Value;
                string delay = Regex.Match(strTemp, "(?<=延迟\\:)\\S+?(?=[;])").Value;
                string reset = Regex.Match(strTemp, "(?<=复位\\:)\\S+?(?=[;])").Value;
                // An existing value is replaced only by a non-empty parsed one, unless it was
                // empty; this keeps an expression or handler that the string lacks.
                if (string.IsNullOrEmpty(this.Expression) || !string.IsNullOrEmpty(expression))
                {
                    this.Expression = expression;
                }
                if (string.IsNullOrEmpty(this.WriteBack) || !string.IsNullOrEmpty(writeBackStr))
                {
                    this.WriteBack = writeBackStr;
                }
                if (string.IsNullOrEmpty(this.EventHandle) || !string.IsNullOrEmpty(handle))
                {
                    this.EventHandle = handle;
                }
                if (!string.IsNullOrEmpty(execute))
                {
                    // Enum.Parse throws on an unknown execute name, unlike the TryParse used for
                    // reset below.
                    this.EventExcuteType = (EventExcuteType)Enum.Parse(typeof(EventExcuteType), execute);
                }
                if (!string.IsNullOrEmpty(delay) && int.TryParse(delay, out var voltageLowLimit))
                {
                    this.ExcuteDelay = voltageLowLimit;
                }
                if (!string.IsNullOrEmpty(reset) && Enum.TryParse<ResetModel>(reset, out ResetModel enumResult))
                {
                    this.ResetModel = enumResult;
                }
            }
        }
        /// <summary>
        /// Copies every edited field to the storage model; a null view model gives a default
        /// TriggerParameter.
        /// </summary>
        public static explicit operator TriggerParameter(TriggerParameterViewModel viewModel)
        {
            TriggerParameter trigger = new TriggerParameter();
            if (viewModel != null)
            {
                trigger.ConstantValue = viewModel.ConstantValue;
                trigger.HighLimit = viewModel.HighLimit;
                trigger.LowLimit = viewModel.LowLimit;
                trigger.ResetValue = viewModel.ResetValue;
                trigger.IsEvent = viewModel.IsEvent;
                trigger.TriggerParameterModel = viewModel.TriggerParameterModel;
                trigger.EventExcuteType = viewModel.EventExcuteType;
                trigger.Expression = viewModel.Expression;
                trigger.EventHandle = viewModel.EventHandle;
                trigger.ExcuteDelay = viewModel.ExcuteDelay;
                trigger.ResetModel = viewModel.ResetModel;
                trigger.WriteBack = viewModel.WriteBack;
            }
            trigger.ToString();

            return trigger;
        }

        /// <summary>
        /// Builds an editor from a stored trigger. Trigger models numbered from 101 to 199 are
        /// treated as events; a null trigger gives an empty editor with IsEvent false.
        /// </summary>
        public static TriggerParameterViewModel Create(TriggerParameter triggerReg, TriggerModel triggerModel)
        {
            TriggerParameterViewModel result = new TriggerParameterViewModel();
            if (triggerReg != null)
            {
                result.ConstantValue = triggerReg.ConstantValue;
                result.HighLimit = triggerReg.HighLimit;
                result.LowLimit = triggerReg.LowLimit;
                result.ResetValue = triggerReg.ResetValue;
                result.IsEvent = (int)triggerModel > 100 && (int)triggerModel < 200;
                result.TriggerParameterModel = triggerReg.TriggerParameterModel;
                result.ExcuteDelay = triggerReg.ExcuteDelay;
                result.EventExcuteType = triggerReg.EventExcuteType;
                result.Expression = triggerReg.Expression;
                result.EventHandle = triggerReg.EventHandle;
                result.ResetModel = triggerReg.ResetModel;
                result.WriteBack = triggerReg.WriteBack;
            }
            return result;
        }

        [AutoViewProperty("分类", OptionItemsSource = "TriggerTypeSrc", Icon = "Material.FormatListGroup")]
        [XmlAttribute]
        public string TriggerType
        {
            get
            {
                return _TriggerType;
            }

            set
            {
                if (value != _TriggerType)
                {
                    _TriggerType = value;
                    OnPropertyChanged("TriggerType");
                }
            }
        }
        [XmlIgnore, JsonIgnore]
        public TriggerParameterModel TriggerParameterModel { get; set; }
        [XmlIgnore, JsonIgnore]
        public bool IsEvent { get; set; }

        [AutoViewProperty("上限", Icon = "Material.ArrowCollapseUp")]
        [XmlAttribute]
        public decimal HighLimit
        {
            get
            {
                return _HighLimit;
            }

            set
            {
                if (value != _HighLimit)
                {
                    _HighLimit = value;
                    OnPropertyChanged("HighLimit");
                }
            }
        }

        [AutoViewProperty("定值", Icon = "Material.Numeric")]
        [XmlAttribute]
        public string ConstantValue
        {
            get
            {
                return _ConstantValue;
            }

            set
            {
                if (value != _ConstantValue)
                {
                    _ConstantValue = value;
                    OnPropertyChanged("ConstantValue");
                }
            }
        }


        [AutoViewProperty("下限", Icon = "Material.ArrowCollapseDown")]
        [XmlAttribute]
        public decimal LowLimit
        {
            get
            {
                return _LowLimit;
            }

            set
            {
                if (value != _LowLimit)
                {
                    _LowLimit = value;
                    OnPropertyChanged("LowLimit");
                }
            }
        }

        [AutoViewProperty("复位值", Icon = "Material.Restore")]
        [XmlAttribute]
        public string ResetValue
        {
            get
            {
                return _ResetValue;
            }

            set
            {
                if (value != _ResetValue)
                {
                    _ResetValue = value;
                    OnPropertyChanged("ResetValue");
                }
            }
        }


        [AutoViewProperty("超时", Icon = "Material.TimerSand")]
        [XmlAttribute]
        public decimal Timeout
        {
            get
            {
                return _Timeout;
            }

            set
            {
                if (value != _Timeout)
                {
                    _Timeout = value;
                    OnPropertyChanged("Timeout");
                }
            }
        }
        /// <summary>
        /// Shows the expression field only for Expression execution; the EventExcuteType setter
        /// raises change for this and HandleVisibility.
        /// </summary>
        public Visibility ExpressionVisibility
        {
            get
            {
                if (this.EventExcuteType != EventExcuteType.Expression)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public Visibility HandleVisibility
        {
            get
            {
                if (this.EventExcuteType != EventExcuteType.Handle)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        [XmlIgnore, AutoViewProperty("执行类型", Icon = "Material.FormatListBulletedType")]
        public EventExcuteType EventExcuteType
        {
            get
            {
                return this._EventExcuteType;
            }

            set
            {
                if (value != this._EventExcuteType)
                {
                    this._EventExcuteType = value;
                    OnPropertyChanged("EventExcuteType");
                    OnPropertyChanged("ExpressionVisibility");
                    OnPropertyChanged("HandleVisibility");
                }
            }
        }


        [AutoViewProperty("表达式", VisibilityBinding = "ExpressionVisibility", Icon = "Material.Alphabetical")]
        [XmlAttribute]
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
                    OnPropertyChanged("Expression");
                }
            }
        }


        [AutoViewProperty("复位操作", Icon = "Material.ArrowULeftTop", VisibilityBinding = "HandleVisibility"
            , ToolTip = "事件触发时，是否自动触发复位寄存器\r\n不复位:不进行复位操作\r\n触发时:触发时立即进行复位操作\r\n延迟:重复发后先执行延迟,延迟执行完执行复位\r\n执行完成:执行完成后执行复位动作\r\n执行OK:执行完成后返回值为True时执行复位动作\r\n执行NG:执行完成后返回值为Fasle时执行复位动作\r\n")]
        public ResetModel ResetModel
        {
            get
            {
                return this._ResetModel;
            }
            set
            {
                if (value != this._ResetModel)
                {
                    this._ResetModel = value;
                    OnPropertyChanged("ResetModel");
                }
            }
        }

        [AutoViewProperty("执行延迟(ms)", Icon = "Material.TimerSand", VisibilityBinding = "HandleVisibility")]
        public int ExcuteDelay
        {
            get
            {
                return _ExcuteDelay;
            }
            set
            {
                if (value != _ExcuteDelay)
                {
                    _ExcuteDelay = value;
                    OnPropertyChanged("ExcuteDelay");
                }
            }
        }



        [AutoViewProperty("事件委托", VisibilityBinding = "HandleVisibility", Icon = "Material.HandExtendedOutline", OptionItemsSource = "EventSource", StringType = StringType.IsLimited, DisplayMemberPath = "Value", SelectedValuePath = "Key")]
        [XmlAttribute]
        public string EventHandle
        {
            get
            {
                return _EventHandle;
            }
            set
            {
                if (value != _EventHandle)
                {
                    _EventHandle = value;
                    OnPropertyChanged("EventHandle");
                }
            }
        }

        public Dictionary<string, string> EventSource
        {
            get
            {
                return this._EventSource;
            }
            set
            {
                if (value != this._EventSource)
                {
                    this._EventSource = value;
                    OnPropertyChanged("EventSource");
                }
            }
        }
        [AutoViewProperty("回写地址", OptionItemsSource = "WriteBackRegNames", Icon = "Material.Backburger")]
        [XmlAttribute]
        public string WriteBack
        {
            get
            {
                return _WriteBack;
            }
            set
            {
                if (value != _WriteBack)
                {
                    _WriteBack = value;
                    OnPropertyChanged("WriteBack");
                }
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public List<string> TriggerTypeSrc { get; set; }

        public List<string> WriteBackRegNames
        {
            get
            {
                return _WriteBackRegNames;
            }

            set
            {
                if (value != _WriteBackRegNames)
                {
                    _WriteBackRegNames = value;
                    OnPropertyChanged("WriteBackRegNames");
                }
            }
        }

        /// <summary>
        /// Writes the parameter string that Fill reads, e.g. BandLimit 10/2 with classification A
        /// gives "分类:A;上限:10;下限:2". An event with no execution type gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            if (this.EventExcuteType == EventExcuteType.None && this.IsEvent)
            {
                return result;
            }

            if (this.TriggerParameterModel == TriggerParameterModel.None)
            {
                result = "None";
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.High)
            {
                result = $"上限:{this.HighLimit}";
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.Low)
            {
                result = $"下限:{this.LowLimit}";
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.Range)
            {
                result = $"上限:{this.HighLimit};下限:{this.LowLimit}";
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.TimeOut)
            {
                result = $"超时:{this.Timeout}";
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.ConstantValue)
            {
                result = $"定值:{this.ConstantValue}";
            }
            else if (this.TriggerParameterModel == TriggerParameterModel.ValueChanged)
            {
                result = $"复位值:{this.ResetValue}";
            }

            // Classification is written only for alarms, not events.
            if (!this.IsEvent && !string.IsNullOrEmpty(this.TriggerType))
            {
                result = $"分类:{this.TriggerType};{result}";
            }
            if (this.IsEvent)
            {
                result += $";执行:{this.EventExcuteType}";
            }
            if (this.IsEvent && this.EventExcuteType != EventExcuteType.None)
            {
                if (this.EventExcuteType == EventExcuteType.Expression)
                {
                    if (!string.IsNullOrWhiteSpace(this.Expression))
                    {
                        result = result + $";表达式:{this.Expression}";
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(this.EventHandle))
                    {
                        result = result + $";委托:{this.EventHandle}";
                    }
                    // Reset and delay are always written for handler execution, even at their
                    // defaults, so two editors differing only there are not equal.
                    result += $";复位:{this.ResetModel}";
                    result += $";延迟:{this.ExcuteDelay}";
                }
                if (!string.IsNullOrWhiteSpace(this.WriteBack))
                {
                    result = result + $";回写:{this.WriteBack}";
                }
            }
            // Trimming removes the leading ';' left when the parameter part is empty.
            return result.Trim(';');
        }

        public bool Equals(TriggerParameterViewModel other)
        {
            return this.ToString() == other?.ToString();
        }
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
        /// <summary>
        /// Equals(object) compares references, unlike the typed Equals and ==, which compare text.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        /// <summary>
        /// Two nulls are equal; null against an instance whose text is empty is not, because null
        /// is compared with "".
        /// </summary>
        public static bool operator ==(TriggerParameterViewModel a, TriggerParameterViewModel b)
        {
            return a?.ToString() == b?.ToString();
        }
        public static bool operator !=(TriggerParameterViewModel a, TriggerParameterViewModel b)
        {
            return a?.ToString() != b?.ToString();
        }
    }
}
