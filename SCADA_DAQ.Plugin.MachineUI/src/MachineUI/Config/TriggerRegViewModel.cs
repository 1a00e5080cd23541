/*
 * Describes one trigger attached to a register: the inherited variable and linked property, a
 * trigger mode, a delay in milliseconds, and a TriggerParameterViewModel holding the mode's
 * parameters. Setting TriggerModel pushes the matching parameter model into TriggerParameter and
 * re-raises whether parameter editing is allowed. Changes inside TriggerParameter are forwarded as
 * changes of TriggerParameterStr. ToString writes the whole trigger as one line with 属性, 触发 and 延迟
 * sections, and UpdatePropertyByStr reads such a line back. Clone builds a new item with the same
 * values and a JsonClone of the parameters.
 */
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.MachineUI.Alarm;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;




namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// 触发器的注册属性视图模型
    /// </summary>
    public class TriggerRegViewModel : LinkRegViewModel
    {
        /// <summary>
        /// Nothing in this class assigns it; TriggerParameterStr binds to it through
        /// CommandBindingPath.
        /// </summary>
        private ICommand _TriggerParamterEditCommand;

        private int _DelayTime;

        private TriggerModel _TriggerModel;

        /// <summary>
        /// Created up front so that the TriggerModel setter and TriggerParameterStr have an
        /// instance to work on. Only the TriggerParameter setter adds the PropertyChanged handler,
        /// so this initial instance is not subscribed.
        /// </summary>
        private TriggerParameterViewModel _TriggerParameter =new TriggerParameterViewModel();

        /// <summary>
        /// 触发参数编辑命令
        /// </summary>
        public ICommand TriggerParamterEditCommand
        {
            get { return _TriggerParamterEditCommand; }
            set
            {
                if (value != _TriggerParamterEditCommand)
                {
                    _TriggerParamterEditCommand = value;
                    OnPropertyChanged(nameof(TriggerParamterEditCommand));
                }

            }
        }

        //报警延时时间
        [AutoViewProperty("延迟(ms)", WaterMark = "触发延迟(ms)", Icon = "ClockOutline", DisplayIndex = 3)]
        public int DelayTime
        {
            get
            {
                return _DelayTime;
            }
            set
            {
                // No range check is made, so any int, including a negative one, is stored as
                // given.
                if (value != _DelayTime)
                {
                    _DelayTime = value;
                    OnPropertyChanged(nameof(DelayTime));
                }
            }
        }


        /// <summary>
        /// 报警触发模式
        /// </summary>
        [AutoViewProperty("触发模式", Icon = "FlashOutline")]
        public TriggerModel TriggerModel
        {
            get { return _TriggerModel; }
            set
            {
                if (value != _TriggerModel)
                {
                    _TriggerModel = value;
                    // The parameter model is the trigger value's last two decimal digits, e.g. 204
                    // % 100 = 4. Trigger models whose values differ by a multiple of 100 therefore
                    // get the same parameter model.
                    if(TriggerParameter!=null)
                    TriggerParameter.TriggerParameterModel = (TriggerParameterModel)((int)value % 100);

                    OnPropertyChanged(nameof(TriggerModel));
                    // EnableParameterEdit and TriggerParameterStr are computed from TriggerModel,
                    // so they are re-raised here for their bindings.
                    OnPropertyChanged(nameof(EnableParameterEdit));
                    OnPropertyChanged(nameof(TriggerParameterStr));

                }
            }
        }

        /// <summary>
        /// 触发参数显示及编辑
        /// </summary>
        public TriggerParameterViewModel TriggerParameter
        {
            get { return _TriggerParameter; }
            set
            {
                if (value!= _TriggerParameter)
                {
                    _TriggerParameter = value;
                    OnPropertyChanged(nameof(TriggerParameter));
                    OnPropertyChanged(nameof(TriggerParameterStr));
                    // Assigning null still raises both notifications, after which
                    // TriggerParameterStr reads as null. Only a non-null instance gets the change
                    // handler.
                    if (_TriggerParameter == null)
                        return;
                    _TriggerParameter.PropertyChanged += _TriggerParameter_PropertyChanged;
                }

            }

        }

        private void _TriggerParameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change inside the parameter object is re-raised as a change of TriggerParameter
            // and its string form, so the displayed text refreshes.
            OnPropertyChanged(nameof(TriggerParameter));
            OnPropertyChanged(nameof(TriggerParameterStr));
        }

        /// <summary>
        /// 是否允许触发参数编辑
        /// </summary>
        public bool EnableParameterEdit
        {
            get
            {
                // Only threshold-style triggers take parameters: the high, low, value and range
                // events and their alarms (HighAlarm to RangeAlarm, 204 to 207).
                return TriggerModel == TriggerModel.LowEvent || TriggerModel == TriggerModel.HighEvent ||TriggerModel == TriggerModel.ValueEvent
                    ||TriggerModel==TriggerModel.RangeEvent || TriggerModel == TriggerModel.HighAlarm || TriggerModel == TriggerModel.LowAlarm || TriggerModel == TriggerModel.RangeAlarm || TriggerModel == TriggerModel.ValueAlarm;
            }
        }

        /// <summary>
        /// 注册与触发的字符串表示形式
        /// </summary>
        [AutoViewProperty("触发参数", Icon = "CogSyncOutline", IsEnableBinding =nameof(EnableParameterEdit), AutoViewTitleKind =AutoViewTitleKind.Label, CommandBindingPath =nameof(TriggerParamterEditCommand))]
        public string TriggerParameterStr//触发条件数据表示格式：属性: variable,propertyLink;触发:triggermodel,triggerparameter;延迟:triggerdelay
        {
            get
            {
                // The text comes from TriggerParameterViewModel.ToString. The setter parses
                // through Fill and needs a non-null TriggerParameter.
                return _TriggerParameter?.ToString();
            }
            set
            {

                _TriggerParameter.Fill(value);
                OnPropertyChanged(nameof(TriggerParameterStr));

            }
        }

        public override void UpdatePropertyByStr(string str)
        {
            // Each key is a TriggerModel value and each value is its display text; the lookups
            // below search by that text.
            var items = EnumHelper.GetDisplayDictionary(typeof(TriggerModel));
            // Each section is found by a lookbehind on its label. The 属性 and 触发 sections end at
            // the next semicolon, and 延迟 runs to the end of the string.
            var strProperty = Regex.Match(str, "(?<=属性:)\\S+?(?=;)");
            var strTrigger = Regex.Match(str, "(?<=触发:)\\S+?(?=;)");
            var strDelay = Regex.Match(str, "(?<=延迟:)\\S*$");
            // The first comma-separated part of the trigger section is the mode's display text,
            // and only the second part is passed to Fill. If the section has no comma, including
            // when 触发 is absent, Split(',')[1] throws IndexOutOfRangeException, which is not
            // caught here.
            string triggerKey = strTrigger.Value.Split(',')[0];
            string parameter = strTrigger.Value.Split(',')[1];
            if (!string.IsNullOrEmpty(strProperty.Value))
            {
                base.UpdatePropertyByStr(strProperty.Value);
                // An unmatched display text yields a default pair with a null key, so TriggerModel
                // keeps its current value.
                var dic = items.FirstOrDefault(t => t.Value == triggerKey);
                if (dic.Key != null)
                    TriggerModel = (TriggerModel)dic.Key;
                // int.Parse throws FormatException when the delay text is empty or not a number.
                DelayTime = int.Parse(strDelay.Value);

                // Runs after TriggerModel is set, so the parameter object already holds the new
                // TriggerParameterModel when Fill reads the text.
                _TriggerParameter?.Fill(parameter);
                OnPropertyChanged(nameof(TriggerParameter));
            }
            else
            {
                // Without a 属性 section, the variable, linked property and parameters stay as they
                // are; only the mode and the delay are updated.
                var dic = items.FirstOrDefault(t => t.Value == triggerKey);
                if (dic.Key != null)
                    TriggerModel = (TriggerModel)dic.Key;

                DelayTime = int.Parse(strDelay.Value ?? "0");



            }


        }

        /// <summary>
        /// 触发器字符串表示形式：属性:变量,注册属性;触发:触发模式,[上限|下限|目标值|...],[上限|下限|目标值|...];延迟:延迟
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // With base string B, a mode displayed as M, parameters P and a 500 ms delay, the
            // result is 属性:B;触发:M,P;延迟:500.
            string str = base.ToString();
            str = $"属性:{str};触发:{TriggerModel.Display()},{TriggerParameter};延迟:{DelayTime}";
            return str;
        }

        /// <summary>
        /// 克隆一个报警触发项
        /// </summary>
        public  TriggerRegViewModel Clone()
        {
            // TriggerModel comes before TriggerParameter in the initializer, so its setter first
            // updates the default parameter instance. The JsonClone result then replaces that
            // instance through the setter, which subscribes its change handler.
            // TriggerParamterEditCommand is not copied.
            return new TriggerRegViewModel()
            {
                Variable = this.Variable,
                LinkProperty = this.LinkProperty,
                DelayTime = this.DelayTime,
                TriggerModel=this.TriggerModel,
                TriggerParameter=this.TriggerParameter.JsonClone<TriggerParameterViewModel>()
            };
        }


        
    }

}
