/*
 * Edits a web hook task: the request URL, a read-only method that defaults to POST, and the list
 * of mapped items, on top of the task settings shared through the base class. Create and Restore
 * build it from a WebHookTaskConfig, and the explicit conversion turns it back into one.
 */
using SCADA_DAQ.Plugin.Machine.WebHook;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using System.Collections.ObjectModel;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.Config.WebHook
{
    public class WebHookTaskConfigViewModel : TriggerTaskConfigViewModel
    {

        private string? _RequestUrl;

        private string _Method = "POST";

        private ObservableCollection<WebHookItemViewModel> _Mapping = new();

        public WebHookTaskConfigViewModel()
        {
            // Each mapping item follows the task's machine: a new MachineId is copied into every
            // item's ParentMachineId, and ToList takes a snapshot of the items before they are
            // updated.
            MachineIdChange = (id) => Mapping.ToList().ForEach(t => t.ParentMachineId = id);
        }

        [AutoViewProperty("请求URL")]
        [StringType(StringType.IsUrl)]
        public string? RequestUrl
        {
            get => _RequestUrl; set
            {
                if (value != _RequestUrl)
                {
                    _RequestUrl = value;
                    OnPropertyChanged("RequestUrl");
                }
            }
        }

        [AutoViewProperty("方法", IsReadOnly = true)]
        public string Method
        {
            get => _Method; set
            {
                if (value != _Method)
                {
                    _Method = value;
                    OnPropertyChanged("Method");
                }
            }
        }

        public ObservableCollection<WebHookItemViewModel> Mapping
        {
            get => _Mapping; set
            {
                if (value != _Mapping)
                {
                    _Mapping = value;
                    OnPropertyChanged("Mapping");
                }
            }
        }

        public static explicit operator WebHookTaskConfig(WebHookTaskConfigViewModel viewModel)
        {
            var config = new WebHookTaskConfig()
            {
                MachineId = viewModel.TriggerConfig.MachineId,
                Mapping = viewModel.Mapping.Where(t => !(string.IsNullOrEmpty(t.Key)))
                                             .ToDictionary(t => t.Key!, t => (WebHookItem)t),
                Method = viewModel.Method,
                RequestUrl = viewModel.RequestUrl,
            };
            // The shared task and trigger fields are written onto the same object after the
            // initializer has run.
            viewModel.SaveToConfig(config);
            return config;
        }

        public static WebHookTaskConfigViewModel Create(WebHookTaskConfig webHookTask)
        {
            var viewModel = new WebHookTaskConfigViewModel();
            viewModel.Restore(webHookTask);
            return viewModel;
        }

        public void Restore(WebHookTaskConfig webHookTask)
        {
            // A null config leaves the view model untouched, so Create then returns one with its
            // defaults.
            if (webHookTask == null)
            {
                return;
            }
            // Init sets MachineId while the previous Mapping is still in place, so the callback
            // does not reach the new items; the loop below sets their ParentMachineId instead.
            Init(webHookTask);
            Mapping = new ObservableCollection<WebHookItemViewModel>(webHookTask.Mapping.Values.Select(t => WebHookItemViewModel.Create(t)));
            foreach (var item in Mapping)
            {
                item.ParentMachineId = MachineId;
                // Items with no machine id or with "this" are linked to the task's own machine and
                // have their edit flags cleared.
                if (string.IsNullOrEmpty(item.MachineId) || item.MachineId == "this")
                {
                    item.LinkReg.MachineId = webHookTask.MachineId;
                    item.IsDeleted = false;
                    item.IsNewItem = false;
                    item.IsModified = false;
                }
            }
            RequestUrl = webHookTask.RequestUrl;
            Method = webHookTask.Method;
            // The task's own flags are cleared last, after every setter has run.
            IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }
    }
}
