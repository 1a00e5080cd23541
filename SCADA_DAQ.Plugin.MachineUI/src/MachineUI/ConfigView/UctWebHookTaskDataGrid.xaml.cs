/*
 * Edits, in a grid, the webhook tasks held by a device configuration view model, with a second
 * grid for the selected task's key mappings. The parameterized constructor binds the grid directly
 * to the view model's WebHookTasks collection, so every add, remove or import here changes that
 * shared collection. It also wires the link-register, trigger-model, trigger-parameter and
 * main-machine columns. Selection changes and restores both go through ReloadMappingItems, which
 * points the detail tab and mapping grid at one task. Rows are soft-deleted unless they are new,
 * and Excel import replaces the whole list on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA_DAQ.Plugin.Machine.WebHook;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.Config.WebHook;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    public partial class UctWebHookTaskDataGrid : TriggerTaskGrid
    {
        /// <summary>
        /// This is the same instance as DeviceCfgViewModel.WebHookTasks, assigned only in the
        /// parameterized constructor, so members that read it need that constructor to have run.
        /// </summary>
        readonly ObservableCollection<WebHookTaskConfigViewModel> _webhooktask;

        public UctWebHookTaskDataGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setup errors are traced and swallowed, so a failure part-way leaves the later columns
        /// unwired instead of throwing to the caller.
        /// </summary>
        public UctWebHookTaskDataGrid(DeviceCfgViewModel deviceCfgViewModel) : this()
        {
            try
            {
                DeviceCfgViewModel = deviceCfgViewModel;
                ExportSheetName = "WebHook任务";
                Annotations = deviceCfgViewModel.AnnotationGroups;
                DeviceItems = deviceCfgViewModel.Devices;
                _webhooktask = deviceCfgViewModel.WebHookTasks;
                ItemsSource =_webhooktask;
                // Must run after _webhooktask is set, since the group list is built from it.
                OnInitGroup();
                BeginRowDelete += UctWebHookTaskDataGrid_BeginRowDelete;
                Col_LinkReg.OperateCommand = new DelegateCommand(obj =>
                {
                    LinkRegEdit(obj);
                }, task => true);
                Col_LinkReg.CanExtendEdit = true;
                // Clearing empties the link register's machine and variable in place rather than
                // replacing the register object.
                Col_LinkReg.ClearCommand = new DelegateCommand(task =>
                {
                    var tag = ((WebHookItemViewModel)task).LinkReg;
                    tag.MachineId = "";
                    tag.Variable = "";
                }, task => true);
                Col_TriggerModel.ItemsSource = EnumHelper.GetDisplayDictionary(typeof(TriggerModel));
                // The edit button is enabled only for task rows whose trigger model is anything
                // other than None; a null or non-task argument disables it.
                Col_TriggerParameter.OperateCommand = new DelegateCommand(TriggerParameterEditHandle, task =>
                {
                    var t = task as TriggerTaskConfigViewModel;
                    return t is { TriggerConfig.TriggerModel: not TriggerModel.None };
                });
                // Takes a list of the devices enabled at construction time, and nothing here
                // refreshes it later.
                Col_MainMachine.ItemsSource = DeviceItems.Where(t => t.IsEnable).ToList();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }

        public override void OnInitGroup()
        {
            // ToLookup followed by Key yields each distinct group name once; for example, tasks in
            // groups A, B, A give A, B.
            var groups = _webhooktask.ToLookup(t => t.GroupName).Select(t => t.Key);
            InitGroupFilter(groups);
            OnGroupFilterChange(SelectedGroups);
        }

        void UctWebHookTaskDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // The grid's own removal is always cancelled, and this handler decides what happens to
            // each row.
            e.Cancel = true;
            if (e.DeletedItems != null)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    WebHookTaskConfigViewModel task = e.DeletedItems[i] as WebHookTaskConfigViewModel;
                    if (task != null)
                    {
                        // Rows never saved are removed outright, while saved ones are only flagged
                        // IsDeleted and stay in the collection.
                        if (task.IsNewItem)
                        {
                            _webhooktask.Remove(task);
                        }
                        else
                        {
                            task.IsDeleted = true;
                        }
                    }
                }
            }
        }

        public override void CreateNew()
        {
            CreateAnnotation();
        }

        public override void Copy()
        {
            var item = GetCurrentItem() as WebHookTaskConfigViewModel;
            if (item != null)
            {
                CreateAnnotation(item);
            }
        }

        /// <summary>
        /// With a source task, adds a JSON clone named uniquely against the existing task names.
        /// With none, shows an AutoView form and adds a clone of the edited task when the child
        /// window's callback runs.
        /// </summary>
        void CreateAnnotation(WebHookTaskConfigViewModel webhooktask = null)
        {
            if (webhooktask != null)
            {
                var t = JsonHelper.JsonClone(webhooktask);
                t.TaskName = StringHelper.Increase(t.TaskName, _webhooktask.Select(x => x.TaskName));
                _webhooktask.Add(t);
            }
            else
            {
                WebHookTaskConfigViewModel newTask = new()
                {
                    TaskName = StringHelper.Increase("WebHook", _webhooktask.Select(t => t.TaskName)),
                };
                AutoView view = new AutoView(newTask)
                {
                    Title = "添加WebHooks回调"
                };
                // If no parent BaseUctFrm is found, nothing is shown and no task is added.
                var w = VisualHelper.GetParentObject<BaseUctFrm>(this);
                w?.ShowChildWindow(view, "添加数据存储任务", () =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // A clone is added rather than newTask itself, so the form's object and
                        // the list item are separate.
                        var t = JsonHelper.JsonClone(newTask);
                        _webhooktask.Add(t);
                    });
                    return true;
                });
            }
        }

        public async void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }

        public override async Task<bool> ImportData(string fileName)
        {
            // The Excel read runs on a worker thread, and the collection changes are marshalled
            // back through Dispatcher.Invoke because the grid is bound to that collection.
            return await Task.Run(() =>
            {
                try
                {

                    var dt = ExcelHelper.GetImportData<WebHookTaskConfigViewModel>(fileName, ExportSheetName);
                    Dispatcher.Invoke(() =>
                        {
                            // A null result leaves the existing tasks untouched, yet the method
                            // still returns true; only an exception yields false.
                            if (dt != null)
                            {
                                while (_webhooktask.Count > 0)
                                {
                                    _webhooktask.RemoveAt(0);
                                }

                                foreach (var t in dt)
                                {
                                    _webhooktask.Add(t);
                                }
                            }
                        }
                    );
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        void BaseEditGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads only when the selection has moved off the row currently shown in the mapping
            // grid, so the detail tab is not rebound while that row is being edited.
            if (SelectedIndex != CurrentEditItemIndex)
            {
                if (SelectedItem is SCADA_DAQ.Plugin.MachineUI.Config.WebHook.WebHookTaskConfigViewModel hDATask)
                {
                    ReloadMappingItems(hDATask);
                    return;
                }
            }

            // With nothing selected, the first task is shown, so the mapping panel has content
            // whenever tasks exist.
            if (SelectedIndex == -1 && _webhooktask.Count > 0)
            {
                ReloadMappingItems(_webhooktask.First());
            }
        }

        void ReloadMappingItems(WebHookTaskConfigViewModel hDATask)
        {
            // Records which row is displayed; the selection handler compares SelectedIndex against
            // this.
            CurrentEditItemIndex = SelectedIndex;
            Tab_BoardItems.DataContext = hDATask;
            DG_Mapping.IsReadOnly = IsReadOnly;
            DG_Mapping.ItemsSource = hDATask.Mapping;
            // Child rows can pick "this" or the ID of any enabled device, with "this" always first
            // in the list.
            Col_ChildMainMachine.ItemsSource = new List<string> { "this" }.Concat(DeviceItems.Where(t => t.IsEnable).Select(t => t.DeviceID));
        }

        void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            if (GetCurrentItem() is WebHookTaskConfigViewModel item)
            {
                WebHookItemViewModel nitem = new WebHookItemViewModel
                {

                };
                item.Mapping.Add(nitem);
            }
        }

        async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            await ImportData(e.OpenFileName);
        }

        protected override void OnRestore()
        {
            base.OnRestore();
            if (SelectedItem is SCADA_DAQ.Plugin.MachineUI.Config.WebHook.WebHookTaskConfigViewModel hDATask)
            {
                ReloadMappingItems(hDATask);
            }
        }

        void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            ConfigVerification();
        }

        public override void Dispose()
        {
            _webhooktask.Clear();
        }

        /// <summary>
        /// Builds a sample payload from the current task with the trigger value and each mapping's
        /// Value left empty, so only the shape is shown, and writes it as indented JSON. A missing
        /// TriggerRegInfo gives a null TriggerReg.
        /// </summary>
        void txt_sample_Loaded(object sender, RoutedEventArgs e)
        {
            if (GetCurrentItem() is WebHookTaskConfigViewModel config)
            {
                WebHookModel model = new WebHookModel()
                {
                    TaskName = config.TaskName,
                    TriggerMachine = config.TriggerConfig.MachineId,
                    TriggerParameter = config.TriggerConfig.TriggerParameter,
                    TriggerReg = config.TriggerConfig.TriggerRegInfo?.RegName,
                    TriggerValue = "",
                    Items = config.Mapping.Select(m => new WebHookValueItem { Key = m.Key, Desc = m.Desc, Value = "" }).ToList()
                };
                txt_sample.Clear();
                txt_sample.AppendText(JsonHelper.JsonSerialize(model, true));
            }
        }
    }
}
