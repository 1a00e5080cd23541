/*
 * Provides a WPF base grid for editing trigger-task settings through child dialogs. Each dialog
 * works on a copy of the settings, and the copy is written back only in the dialog's confirm
 * callback. TriggerParameterEditHandle branches on the task's trigger model: register, cycle or
 * cron. LinkRegEdit picks a linked register for a transfer item, and ConfigVerification checks
 * every trigger task in ItemsSource. Both editors read DeviceItems and Annotations, so derived
 * classes must set these before either editor runs. Both editors also find the hosting BaseUctFrm
 * to show their dialogs.
 */
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.Alarm;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.HDA;
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TriggerModel = SCADA_DAQ.Plugin.Machine.TriggerTask.TriggerModel;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// Abstract, so a derived grid supplies the device and annotation collections and calls these
    /// handlers.
    /// </summary>
    public abstract class TriggerTaskGrid : BaseEditGrid
    {
        /// <summary>
        /// Starts at -1, which is outside any valid list index.
        /// </summary>
        protected int CurrentEditItemIndex = -1;
        /// <summary>
        /// Devices offered as machine choices; when several share a DeviceID, only the first is
        /// offered.
        /// </summary>
        protected ObservableCollection<DeviceConfigViewModel> DeviceItems { get; set; }
        /// <summary>
        /// Turned into a dictionary keyed by ID on each edit, so two annotations with the same ID
        /// make ToDictionary throw.
        /// </summary>
        protected ObservableCollection<AnnotationGroupViewModel> Annotations { get; set; }

        /// <summary>
        /// The argument must be a TriggerTaskConfigViewModel or the cast throws. Trigger models
        /// other than Reg, Cyc and Cron open nothing.
        /// </summary>
        protected void TriggerParameterEditHandle(object obj)
        {
            TriggerTaskConfigViewModel task = (TriggerTaskConfigViewModel)obj;
            // If the grid is not inside a BaseUctFrm, parent is null and the later ShowChildWindow
            // calls fail.
            BaseUctFrm parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
            if (task.TriggerConfig.TriggerModel == TriggerModel.Reg)
            {
                // Editing a clone leaves the task unchanged when the dialog is cancelled.
                TriggerRegViewModel triggerRegModel = task.TriggerConfig.TriggerRegInfo.Clone();
                triggerRegModel.AnnotationSource = Annotations.ToDictionary(t => t.ID, t => t);
                // ToLookup groups devices by DeviceID and First keeps the earliest of each group
                // in order, so IDs A, B, A yield A then B.
                triggerRegModel.MachineSource = DeviceItems.ToLookup(t => t.DeviceID).Select(t => t.First()).ToList();
                if (task != null)
                {
                    triggerRegModel.MachineId = task.MachineId;
                    triggerRegModel.UpdateRegSource();
                }
                // Command behind the parameter field; it opens a nested dialog for the limits and
                // can always execute.
                triggerRegModel.TriggerParamterEditCommand = new DelegateCommand(
                   () =>
                   {
                       TriggerParameterViewModel triggerParameter;
                       // The low two digits of the trigger model give the parameter model; values
                       // 101 to 199 mark events. For example, 103 gives parameter model 3 with
                       // IsEvent true, and 3 gives model 3 with IsEvent false. The existing
                       // parameter is reused only when its model matches; otherwise a fresh one
                       // replaces it.
                       if (triggerRegModel.TriggerParameter == null || (int)triggerRegModel.TriggerParameter.TriggerParameterModel != ((int)triggerRegModel.TriggerModel % 100))
                       {
                           triggerParameter = new TriggerParameterViewModel();
                           int v = (int)triggerRegModel.TriggerModel;
                           triggerParameter.TriggerParameterModel = (TriggerParameterModel)(v % 100);
                           triggerParameter.IsEvent = v > 100 && v < 200;
                       }
                       else
                       {
                           // A JSON copy, so cancelling the nested dialog leaves the stored
                           // parameter as it was.
                           triggerParameter = triggerRegModel.TriggerParameter.JsonClone();
                       }
                       List<string> Visibles = new List<string>();
                       // Range shows both limits, High shows only the high limit, and Low shows
                       // only the low limit.
                       if (triggerParameter.TriggerParameterModel == TriggerParameterModel.High || triggerParameter.TriggerParameterModel == TriggerParameterModel.Range)
                       {
                           Visibles.Add(nameof(triggerParameter.HighLimit));
                       }
                       if (triggerParameter.TriggerParameterModel == TriggerParameterModel.Low || triggerParameter.TriggerParameterModel == TriggerParameterModel.Range)
                       {
                           Visibles.Add(nameof(triggerParameter.LowLimit));
                       }

                       if (triggerParameter.TriggerParameterModel == TriggerParameterModel.ConstantValue)
                       {
                           Visibles.Add(nameof(triggerParameter.ConstantValue));
                       }

                       // Models with no limit or constant to edit show no dialog and keep the
                       // current parameter.
                       if (Visibles.Count <= 0)
                           return;
                       AutoView view = new AutoView(triggerParameter, Visibles.ToArray());
                       parent.ShowChildWindow(view, true, true, "触发参数", () =>
                       {
                           // The copy is stored on the register copy only on confirm; the task
                           // itself changes later, when the outer dialog confirms.
                           triggerRegModel.TriggerParameter = triggerParameter;
                           return true;
                       });
                   }
                , () => true)
                {
                    ButtonKind = ButtonKind.BottomGrid,
                    DisplayModel = DisplayModel.CommandLabel,
                };

                AutoView regSelectView = new AutoView(triggerRegModel, new List<string>
                {
                   nameof(triggerRegModel.Variable),
                   nameof(triggerRegModel.RegName),
                   nameof(triggerRegModel.Desc),
                   nameof(triggerRegModel.DataType),
                   nameof(triggerRegModel.Scale),
                   nameof(triggerRegModel.Offset),
                   nameof(triggerRegModel.Unit),
                   nameof(triggerRegModel.DelayTime),
                   nameof(triggerRegModel.TriggerModel),
                   nameof(triggerRegModel.TriggerParameterStr)
                },
                   1,
                   Orientation.Horizontal,
                   Orientation.Horizontal);

                // Fills the TriggerModel choice from the AlarmConfig enum rather than the aliased
                // TriggerModel, keeping only keys below 200. Each entry shows its display text and
                // binds its key.
                regSelectView.SetDataContext(nameof(TriggerRegViewModel.TriggerModel), EnumHelper.GetDisplayDictionary(typeof(SCADA_DAQ.Plugin.Machine.AlarmConfig.TriggerModel)).Where(t => (int)t.Key < 200), nameof(KeyValuePair<object, string>.Value), nameof(KeyValuePair<object, string>.Key));

                parent.ShowChildWindow(regSelectView, true, true, "选择寄存器", () =>
                {
                    // Dispatcher.Invoke runs the write-back synchronously on the grid's UI thread
                    // before the callback returns true.
                    Dispatcher.Invoke(() =>
                    {
                        // Only MachineId, Variable, LinkProperty, TriggerModel, the parameter
                        // fields and DelayTime are copied back. The other fields shown in the
                        // dialog do not reach the task here.
                        task.TriggerConfig.TriggerRegInfo.MachineId = triggerRegModel.MachineId;
                        task.TriggerConfig.TriggerRegInfo.Variable = triggerRegModel.Variable;
                        task.TriggerConfig.TriggerRegInfo.LinkProperty = triggerRegModel.LinkProperty;
                        task.TriggerConfig.TriggerRegInfo.TriggerModel = triggerRegModel.TriggerModel;
                        // The parameter fields are read from the edited copy's TriggerParameter.
                        // They are copied only when that TriggerParameter is set, into the task's
                        // own TriggerParameter, which is created if it is missing.
                        if (triggerRegModel.TriggerParameter != null)
                        {
                            task.TriggerConfig.TriggerRegInfo.TriggerParameter ??= new TriggerParameterViewModel();
                            task.TriggerConfig.TriggerRegInfo.TriggerParameter.HighLimit = triggerRegModel.TriggerParameter.HighLimit;
                            task.TriggerConfig.TriggerRegInfo.TriggerParameter.LowLimit = triggerRegModel.TriggerParameter.LowLimit;
                            task.TriggerConfig.TriggerRegInfo.TriggerParameter.ConstantValue = triggerRegModel.TriggerParameter.ConstantValue;

                            task.TriggerConfig.TriggerRegInfo.TriggerParameter.ResetValue = triggerRegModel.TriggerParameter.ResetValue;
                            task.TriggerConfig.TriggerRegInfo.TriggerParameter.Timeout = triggerRegModel.TriggerParameter.Timeout;
                            task.TriggerConfig.TriggerRegInfo.TriggerParameter.TriggerParameterModel = triggerRegModel.TriggerParameter.TriggerParameterModel;
                        }
                        task.TriggerConfig.TriggerRegInfo.DelayTime = triggerRegModel.DelayTime;
                    });
                    return true;
                });

            }
            else if (task.TriggerConfig.TriggerModel == TriggerModel.Cyc)
            {
                // A throwaway HDATaskConfigViewModel carries a new TriggerConfigViewModel seeded
                // with the current cycle time, so the dialog edits a copy.
                HDATaskConfigViewModel hdaTaskModel = new HDATaskConfigViewModel()
                {
                    TriggerConfig = new TriggerConfigViewModel()
                    {
                        CycleTime = task.TriggerConfig.CycleTime,
                        TriggerModel = task.TriggerConfig.TriggerModel

                    }
                };
                AutoView cronView = new AutoView(hdaTaskModel.TriggerConfig, nameof(TriggerConfigViewModel.CycleTime));
                parent.ShowChildWindow(cronView, true, true, "触发周期", () =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // CycleTime is the only value written back; the model is left as it was.
                        task.TriggerConfig.CycleTime = hdaTaskModel.TriggerConfig.CycleTime;
                    });
                    return true;
                });
            }
            else if (task.TriggerConfig.TriggerModel == TriggerModel.Cron)
            {
                // Same copy-then-confirm pattern as the cycle branch, seeded with the current cron
                // expression.
                HDATaskConfigViewModel hdaTaskModel = new HDATaskConfigViewModel()
                {
                    TriggerConfig = new TriggerConfigViewModel()
                    {
                        CronExpression = task.TriggerConfig.CronExpression,
                        TriggerModel = task.TriggerConfig.TriggerModel
                    }
                };
                AutoView cronView = new AutoView(hdaTaskModel.TriggerConfig, nameof(TriggerConfigViewModel.CronExpression));
                parent.ShowChildWindow(cronView, true, true, "Cron表达式", () =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Only the cron expression is written back to the task.
                        task.TriggerConfig.CronExpression = hdaTaskModel.TriggerConfig.CronExpression;
                    });
                    return true;
                });
            }
        }


        /// <summary>
        /// The argument must be a TranItemViewModel. The link is edited on a clone and offered only
        /// enabled devices, with one entry per DeviceID.
        /// </summary>
        protected void LinkRegEdit(object obj)
        {
            TranItemViewModel targetModel = (TranItemViewModel)obj;
            LinkRegViewModel linkReg = targetModel.LinkReg.Clone();
            linkReg.AnnotationSource = Annotations.ToDictionary(t => t.ID, t => t);
            linkReg.MachineSource = DeviceItems.Where(t => t.IsEnable).ToLookup(t => t.DeviceID).Select(t => t.First()).ToList();
            BaseUctFrm parent = VisualHelper.GetParentObject<BaseUctFrm>(this);
            linkReg.MachineId = targetModel.MachineId;
            // MachineId and ParentMachineId are both set before GetRealMachineId is called for the
            // device check below.
            linkReg.ParentMachineId = targetModel.ParentMachineId;

            // Register data is loaded only when the resolved machine is among the enabled devices.
            // Otherwise a message naming MachineId is shown and no dialog opens.
            if (linkReg.MachineSource.Exists(t => t.DeviceID == linkReg.GetRealMachineId()))
            {
                linkReg.UpdateRegSource();
            }
            else
            {
                MessageBox.Show("设备:" + linkReg.MachineId + " 没有找到,请检查设备配置");
                return;
            }

            parent.ShowChildWindow(new AutoView(linkReg,
                 nameof(linkReg.Variable),
                 nameof(linkReg.LinkProperty),
                 nameof(linkReg.RegName),
                 nameof(linkReg.Desc),
                 nameof(linkReg.DataType),
                 nameof(linkReg.Scale),
                 nameof(linkReg.Offset),
                 nameof(linkReg.Unit)),
                 true,
                 true,
                 "选择寄存器", () =>
                 {
                     // On confirm, only MachineId, Variable and LinkProperty are copied to the
                     // item's LinkReg. Then OnLinkRegChanged is raised so the item can react to
                     // the new link.
                     targetModel.LinkReg.MachineId = linkReg.MachineId;
                     targetModel.LinkReg.Variable = linkReg.Variable;
                     targetModel.LinkReg.LinkProperty = linkReg.LinkProperty;
                     targetModel.OnLinkRegChanged();
                 });


        }

        /// <summary>
        /// Runs TriggerTaskConfigCheck over the trigger tasks in ItemsSource, skipping items of
        /// other types. A non-empty result is shown in a message box; otherwise a success toast is
        /// shown with a duration argument of 1000. Derived grids can override this.
        /// </summary>
        protected virtual string ConfigVerification()
        {
            string mes = DeviceCfgViewModel.TriggerTaskConfigCheck(base.ItemsSource.OfType<TriggerTaskConfigViewModel>(), null);
            if (!string.IsNullOrEmpty(mes))
            {
                // The message box is owned by the grid's window, or by the application's main
                // window when no parent window is found.
                MessageBox.Show(VisualHelper.GetParentObject<Window>(this) ?? Application.Current.MainWindow, mes);
            }
            else
            {
                (Application.Current as IApp).ShowToast("当前页面无错误", ControlStyle.Success, 1000);
            }

            // Null or empty means no errors were found, so callers can test the return value the
            // same way it is tested above.
            return mes;
        }
    }
}
