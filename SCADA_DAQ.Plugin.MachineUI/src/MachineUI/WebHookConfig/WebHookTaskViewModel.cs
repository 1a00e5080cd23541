/*
 * Edits a web-hook task: the base trigger settings plus the request URL, the HTTP method and a
 * list of key-to-register mappings. Restore copies a stored WebHookTask into the editor, and
 * Create uses it to fill a new instance. The explicit conversion builds a WebHookTask back from
 * the edited values.
 */
using System.Linq;
using SCADA.CommonLib;
using System.Collections.ObjectModel;
using SCADA_DAQ.Plugin.Machine.WebHookConfig;
using SCADA_DAQ.Plugin.MachineUI.Config;

namespace SCADA_DAQ.Plugin.MachineUI.WebHookConfig
{
    public class WebHookTaskViewModel: BaseTriggerTaskViewModel
    {

        [AutoViewProperty("请求URL")]
        [StringType(StringType.None)]
        public string RequestUrl { 
            get { return _RequestUrl; }
            set {
                if (value != _RequestUrl)
                {
                    _RequestUrl = value;
                    OnPropertyChanged("RequestUrl");
                }
            }
        }
        private string _RequestUrl;

        [AutoViewProperty("方法", IsReadOnly = true)]
        public string Method
        {
            get { return _Method; }
            set
            {
                if (value != _Method)
                {
                    _Method = value;
                    OnPropertyChanged("Method");
                }
            }
        }
        /// <summary>
        /// Defaults to POST and is read-only in the generated form.
        /// </summary>
        private string _Method = "POST";

        public ObservableCollection<WebHookItemViewModel> Mapping
        {
            get { return _Mapping; }
            set
            {
                if (value != _Mapping)
                {
                    _Mapping = value;
                    OnPropertyChanged("Mapping");
                }
            }
        }
        private ObservableCollection<WebHookItemViewModel> _Mapping = new ObservableCollection<WebHookItemViewModel>();

        public static explicit operator WebHookTask(WebHookTaskViewModel viewModel)
        {
            return new WebHookTask
            {
                TriggerRegInfo = new Machine.TriggerReg()
                {
                    MachineId = viewModel.TriggerRegInfo.MachineId,
                    Variable = viewModel.TriggerRegInfo.Variable,
                    TriggerModel = viewModel.TriggerRegInfo.TriggerModel,
                    DelayTime = viewModel.TriggerRegInfo.DelayTime,
                    TriggerParameter = (Machine.AlarmConfig.TriggerParameter)viewModel.TriggerRegInfo.TriggerParameter,
                },
                Mapping = viewModel.Mapping
                .Where(t => !string.IsNullOrEmpty(t.Key) )
                .ToDictionary(t => t.Key, t => (WebHookItem)t),
                Method = viewModel.Method,
                RequestUrl = viewModel.RequestUrl,
                CycleTime = viewModel.CycleTime,
                HDATriggerModel = viewModel.HDATriggerModel,
                IsEnable = viewModel.IsEnable,
                TaskName = viewModel.TaskName
            };
        }

        public static WebHookTaskViewModel Create(WebHookTask webHookTask)
        {
            WebHookTaskViewModel viewModel = new WebHookTaskViewModel();
            viewModel.Restore(webHookTask);
            return viewModel;
        }
        public void Restore(WebHookTask webHookTask)
        {
            // A null task leaves the current values untouched; through Create, that gives a task
            // with default settings.
            if (webHookTask == null)
                return;
            HDATriggerModel = webHookTask.HDATriggerModel;
            // The whole collection is replaced, which raises one "Mapping" change rather than one
            // per item. Each item is built by WebHookItemViewModel.Create.
            Mapping = new ObservableCollection<WebHookItemViewModel>(webHookTask.Mapping.Values.Select(t => 
            WebHookItemViewModel.Create(t)));
            RequestUrl = webHookTask.RequestUrl;
            Method = webHookTask.Method;
            IsEnable = webHookTask.IsEnable;
            TaskName = webHookTask.TaskName;
            // The trigger register is updated field by field on the existing TriggerRegInfo, so
            // the base class's subscription to it keeps working.
            TriggerRegInfo.MachineId = webHookTask.TriggerRegInfo.MachineId;
            TriggerRegInfo.Variable = webHookTask.TriggerRegInfo.Variable;
            TriggerRegInfo.DelayTime = webHookTask.TriggerRegInfo.DelayTime;
            TriggerRegInfo.TriggerModel = webHookTask.TriggerRegInfo.TriggerModel;
            TriggerRegInfo.TriggerParameter = Alarm.TriggerParameterViewModel.Create(webHookTask.TriggerRegInfo.TriggerParameter);
            CycleTime = webHookTask.CycleTime;
            // Cleared last, after every setter above has run, so a restored task starts out
            // unmodified.
            IsNewItem = false;
            IsModified = false;
        }
    }
}
