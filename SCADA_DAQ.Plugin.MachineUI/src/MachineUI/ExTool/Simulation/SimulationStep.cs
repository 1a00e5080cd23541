/*
 * One step of a simulation plan, edited through AutoView attributes and stored with its plan.
 * SimulationSln.SimExcute reads the enable flag, type, target, variable, parameter and log
 * settings. While running it writes CurrentExcuteParameter and TestResult back, so the view shows
 * progress. Members marked BsonIgnore are option lists or per-run results and are not stored.
 */
using LiteDB;
using LoggerHelper = SCADA.CommonLib.LoggerHelper;
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Simulation
{
    public class SimulationStep : ObservableObject
    {
        /// <summary>
        /// Defaults to false, so the runner skips a new step until it is enabled.
        /// </summary>
        private bool _IsEnable;
        [AutoViewProperty("启用")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }
        /// <summary>
        /// Defaults to Write, the enum's first member.
        /// </summary>
        private SimlationStepType _SimlationStepType;
        [AutoViewProperty("操作")]
        public SimlationStepType SimlationStepType
        {
            get { return _SimlationStepType; }
            set
            {
                if (value != _SimlationStepType)
                {
                    _SimlationStepType = value;
                    OnPropertyChanged("SimlationStepType");
                }
            }
        }

        /// <summary>
        /// The default "this", like an empty value, means the executing device chosen for the run;
        /// any other value is used as a machine ID.
        /// </summary>
        private string _Target = "this";
        [AutoViewProperty("目标对象", OptionItemsSource = nameof(TargetSrc))]
        public string Target
        {
            get { return _Target; }
            set
            {
                if (value != _Target)
                {
                    _Target = value;
                    OnPropertyChanged("Target");
                }
            }
        }
        /// <summary>
        /// Option list for the Target dropdown.
        /// </summary>
        private List<string>? _TargetSrc;
        [BsonIgnore]
        public List<string>? TargetSrc
        {
            get { return _TargetSrc; }
            set
            {
                if (value != _TargetSrc)
                {
                    _TargetSrc = value;
                    OnPropertyChanged("TargetSrc");
                }
            }
        }
        private string _Variable;
        [AutoViewProperty("变量名称", OptionItemsSource = nameof(VariableSrc), SelectedValuePath = nameof(RegAnnotationEx.Variable), DisplayMemberPath = nameof(RegAnnotationEx.Variable) )]
        public string Variable
        {
            // Sleep steps report an empty name without clearing the stored one, so switching the
            // step back to Write brings the name back. The setter compares against the stored
            // value, not against this getter's result.
            get
            {
                if (this.SimlationStepType == SimlationStepType.Sleep)
                {
                    return "";
                }
                return _Variable;
            }
            set
            {
                if (value != _Variable)
                {
                    _Variable = value;
                    OnPropertyChanged("Variable");
                }
            }
        }
        /// <summary>
        /// Newline-separated values. The runner trims them, drops blank lines and uses line j %
        /// count in cycle j. Sleep values are integer milliseconds; Write values are passed as text
        /// to WriteReg.
        /// </summary>
        private string _Parameter;
        [AutoViewProperty("执行参数", OptionItemsSource = nameof(ParameterSrc))]
        public string Parameter
        {
            get { return _Parameter; }
            set
            {
                if (value != _Parameter)
                {
                    _Parameter = value;
                    OnPropertyChanged("Parameter");
                }
            }
        }
        private LoggerHelper.LogLevel _LogLevel;

        [AutoViewProperty("日志类型")]
        public LoggerHelper.LogLevel LogLevel
        {
            get { return _LogLevel; }
            set
            {
                if (value != _LogLevel)
                {
                    _LogLevel = value;
                    OnPropertyChanged("LogLevel");
                }
            }
        }
        private string _LogMessage;
        [AutoViewProperty("日志内容")]
        public string LogMessage
        {
            get { return _LogMessage; }
            set
            {
                if (value != _LogMessage)
                {
                    _LogMessage = value;
                    OnPropertyChanged("LogMessage");
                }
            }
        }
        private string _Remark;
        [AutoViewProperty("备注")]
        public string Remark
        {
            get { return _Remark; }
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }

        /// <summary>
        /// The parameter line chosen for the current cycle; it keeps the last value after a run and
        /// is not stored.
        /// </summary>
        private string _CurrentExcuteParameter;
        [AutoViewProperty("当前参数", IsReadOnly = true)]
        [ModifyIgnore]
        [BsonIgnore]
        public string CurrentExcuteParameter
        {
            get { return _CurrentExcuteParameter; }
            set
            {
                if (value != _CurrentExcuteParameter)
                {
                    _CurrentExcuteParameter = value;
                    OnPropertyChanged("CurrentExcuteParameter");
                }
            }
        }
        /// <summary>
        /// Only Write steps set this, to OK or NG depending on whether the register write
        /// succeeded; Sleep steps leave it unchanged.
        /// </summary>
        private TestResult _TestResult;

        [AutoViewProperty("执行结果", IsReadOnly = true)]
        [ModifyIgnore]
        [BsonIgnore]
        public TestResult TestResult
        {
            get { return _TestResult; }
            set
            {
                if (value != _TestResult)
                {
                    _TestResult = value;
                    OnPropertyChanged("TestResult");
                }
            }
        }
        /// <summary>
        /// Suggested values for the Parameter field; it starts as an empty list.
        /// </summary>
        private List<string>? _ParameterSrc = new List<string>();
        [BsonIgnore]
        [ModifyIgnore]
        public List<string>? ParameterSrc
        {
            get { return _ParameterSrc; }
            set
            {
                if (value != _ParameterSrc)
                {
                    _ParameterSrc = value;
                    OnPropertyChanged("ParameterSrc");
                }
            }
        }
        /// <summary>
        /// Options for the Variable dropdown; each entry's Variable member serves as both the
        /// stored value and the displayed text.
        /// </summary>
        private List<RegAnnotationEx>? _VariableSrc;
        [BsonIgnore]
        [ModifyIgnore]
        public List<RegAnnotationEx>? VariableSrc 
        { 
            get { return _VariableSrc; } 
            set 
            {
                if(value != _VariableSrc)
                {
                    _VariableSrc = value;
                    OnPropertyChanged("VariableSrc");
                }
            } 
        }
    }
}
