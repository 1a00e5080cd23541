/*
 * Holds one saved simulation plan, made of a target device and an ordered list of steps, and plays
 * those steps against live machines. The constructor wires three commands. The normal run opens a
 * setup dialog over SimulationSetup and starts SimExcute when confirmed. The fast run starts
 * SimExcute directly with the last setup, and the stop command raises StopSim. SimExcute works on
 * a thread-pool task, repeats the step list CycleCount times, and sends UI updates through
 * Dispatcher. IsRunning decides which commands are enabled. Members marked BsonIgnore hold runtime
 * state only and are not stored by LiteDB.
 */
using LiteDB;
using LoggerHelper = SCADA.CommonLib.LoggerHelper;
using Newtonsoft.Json;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Plugin.MachineUI.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Simulation
{
    public class SimulationSln : ObservableObject
    {
        /// <summary>
        /// LiteDB document key; the constructor gives every new instance a fresh ObjectId.
        /// </summary>
        [BsonId]
        public  ObjectId _id { get; set; }

        /// <summary>
        /// Run options (CycleCount, ExcuteDevice, ExcuteInteral, Error) that the setup dialog edits
        /// and SimExcute reads; both work on this same instance.
        /// </summary>
        [BsonIgnore]
        [ModifyIgnore]
        public SimulationSetup SimulationSetup { get; set; } = new SimulationSetup();
        /// <summary>
        /// Must be assigned before SimExcuteCmd runs, because that command reads DeviceCfg.Devices
        /// with no null check; the TargetDevice setter does tolerate null here.
        /// </summary>
        [BsonIgnore]
        [ModifyIgnore]
        public DeviceCfg? DeviceCfg { get; set; }
        private List<DeviceConfig>? _TargetDeviceSrc;
        /// <summary>
        /// Option list for the TargetDevice dropdown, shown by DeviceID.
        /// </summary>
        [BsonIgnore]
        public List<DeviceConfig>? TargetDeviceSrc
        {
            get { return _TargetDeviceSrc; }
            set
            {
                if (value != _TargetDeviceSrc)
                {
                    _TargetDeviceSrc = value;
                    OnPropertyChanged("TargetDeviceSrc");
                }
            }
        }
        private List<RegAnnotationEx>? _VariableSrc;
        /// <summary>
        /// Register annotations of the target device's annotation group; the TargetDevice setter
        /// refreshes this list.
        /// </summary>
        [BsonIgnore]
        [ModifyIgnore]
        public List<RegAnnotationEx>? VariableSrc
        {
            get { return _VariableSrc; }
            set
            {
                if (value != _VariableSrc)
                {
                    _VariableSrc = value;
                    OnPropertyChanged("VariableSrc");
                }
            }
        }

        private DelegateCommand? _SimExcuteCmd;
        /// <summary>
        /// All three commands are created once in the constructor; like every setter here, this one
        /// raises PropertyChanged only when the reference actually changes.
        /// </summary>
        [BsonIgnore]
        [ModifyIgnore]
        [AutoViewProperty("执行仿真")]
        public DelegateCommand? SimExcuteCmd
        {
            get { return _SimExcuteCmd; }
            set
            {
                if (value != _SimExcuteCmd)
                {
                    _SimExcuteCmd = value;
                    OnPropertyChanged("SimExcuteCmd");
                }
            }
        }
        private DelegateCommand? _FastSimExcuteCmd;
        [BsonIgnore]
        [ModifyIgnore]
        [AutoViewProperty("快速仿真")]
        public DelegateCommand? FastSimExcuteCmd
        {
            get { return _FastSimExcuteCmd; }
            set
            {
                if (value != _FastSimExcuteCmd)
                {
                    _FastSimExcuteCmd = value;
                    OnPropertyChanged("FastSimExcuteCmd");
                }
            }
        }
        private DelegateCommand? _StopSimCmd;
        [BsonIgnore]
        [ModifyIgnore]
        [AutoViewProperty("停止仿真")]
        public DelegateCommand? StopSimCmd
        {
            get { return _StopSimCmd; }
            set
            {
                if (value != _StopSimCmd)
                {
                    _StopSimCmd = value;
                    OnPropertyChanged("StopSimCmd");
                }
            }
        }
        /// <summary>
        /// Copied from SimulationSetup.CycleCount when each run starts, so the view shows the total
        /// for the run in progress.
        /// </summary>
        private int _ExcuteCount;
        [BsonIgnore]
        [AutoViewProperty("设定次数")]
        [ModifyIgnore]
        public int ExcuteCount
        {
            get { return _ExcuteCount; }
            set
            {
                if (value != _ExcuteCount)
                {
                    _ExcuteCount = value;
                    OnPropertyChanged("ExcuteCount");
                }
            }
        }
        /// <summary>
        /// Set to j + 1 at the end of cycle j, so after cycle 0 it reads 1 and after the last cycle
        /// it equals CycleCount. Runs do not reset it when they start.
        /// </summary>
        private int _CompletedCount;
        [BsonIgnore]
        [AutoViewProperty("完成次数")]
        [ModifyIgnore]
        public int CompletedCount
        {
            get { return _CompletedCount; }
            set
            {
                if (value != _CompletedCount)
                {
                    _CompletedCount = value;
                    OnPropertyChanged("CompletedCount");
                }
            }
        }
        /// <summary>
        /// Its Dispatcher marshals step updates and message boxes from the worker task onto the UI
        /// thread, and it hosts the setup child window. SimExcute calls it without null checks, so
        /// it must be set before a run.
        /// </summary>
        [BsonIgnore]
        [ModifyIgnore]
        public BaseUctFrm? Dispatcher { get; set; }
        /// <summary>
        /// The step currently being processed, always set on the UI thread; it is null once a run
        /// finishes.
        /// </summary>
        private SimulationStep _CurrentSimStep;
        [BsonIgnore]
        [ModifyIgnore]
        public SimulationStep CurrentSimStep
        {
            get { return _CurrentSimStep; }
            set
            {
                if (value != _CurrentSimStep)
                {
                    _CurrentSimStep = value;
                    OnPropertyChanged("CurrentSimStep");
                }
            }
        }


        /// <summary>
        /// True from the moment the executing machine is found until the cycle loop ends. The run
        /// commands are enabled only while it is false, and stop only while it is true.
        /// </summary>
        [BsonIgnore]
        public bool IsRunning { get; set; }
        [BsonIgnore]
        public async void SimExcute(List<SimulationStep> steps)
        {
            // Cleared before the task starts, so a stop request from an earlier run does not end
            // this one at once.
            StopSim = false;
            await Task.Run(async () =>
            {
                this.ExcuteCount = this.SimulationSetup.CycleCount;
                // Machine named by ExcuteDevice. It receives writes whose Target is "this" or
                // empty, and its log takes step messages and caught exceptions.
                var m = MachineServer.GetInstance().GetMachine<BaseMachine>(this.SimulationSetup.ExcuteDevice);
                if (m == null)
                {
                    Dispatcher.Dispatcher.Invoke(() => {
                        MessageBox.Show($"设备【{this.SimulationSetup.ExcuteDevice}】不存在"); });
                    return;
                }
                this.IsRunning = true;
                // StopSim is checked only between cycles, so a stop request lets the current cycle
                // run every step and its trailing interval delay first.
                for (int j = 0; j < this.SimulationSetup.CycleCount && !StopSim; j++)
                {
                    for (int i = 0; i < steps.Count; i++)
                    {
                        // Invoke is synchronous, so the view marks the step before it executes;
                        // disabled steps are marked too, because the IsEnable check comes after.
                        Dispatcher.Dispatcher.Invoke(() => { this.CurrentSimStep = steps[i]; });

                        SimulationStep step = steps[i];

                        if (!step.IsEnable)
                        {
                            continue;
                        }
                        try
                        {
                            // Each non-blank line of Parameter, trimmed, is one candidate value. A
                            // null Parameter throws here, and the catch below logs it.
                            var execparameters = step.Parameter.Split('\n').Select(t => t.Trim()).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
                            if (step.SimlationStepType == SimlationStepType.Sleep && execparameters.Count > 0)
                            {
                                // Values rotate by cycle. For lines "0", "100" and "200", cycle j
                                // = 4 gives 4 % 3 = 1 and picks "100".
                                string excuteparameter = execparameters[j % execparameters.Count];
                                step.CurrentExcuteParameter = excuteparameter;
                                // A value that is not an integer is skipped without a wait.
                                // Task.Delay takes milliseconds: -1 waits without end, and other
                                // negative values throw, which the catch logs.
                                if (int.TryParse(excuteparameter, out int delay))
                                {
                                    await Task.Delay(delay);
                                }

                            }
                            else if (step.SimlationStepType == SimlationStepType.Write && execparameters.Count > 0)
                            {
                                string excuteparameter = execparameters[j % execparameters.Count];
                                step.CurrentExcuteParameter = excuteparameter;
                                bool isok = false;
                                // "this" or an empty Target writes to the executing machine; any
                                // other Target is looked up as a machine ID on every cycle.
                                if (step.Target == "this" || string.IsNullOrEmpty(step.Target))
                                {
                                    // isok is true only when the register is found and WriteReg
                                    // returns true. A missing machine or register gives NG, not an
                                    // exception.
                                    isok = m?.GetListenReg(step.Variable)?.WriteReg(excuteparameter) is true;
                                }
                                else
                                {
                                    var arm = MachineServer.GetInstance().GetMachine<BaseMachine>(step.Target);
                                    isok = arm?.GetListenReg(step.Variable)?.WriteReg(excuteparameter) is true;
                                }
                                if (isok)
                                {
                                    step.TestResult = TestResult.OK;
                                }
                                else
                                {
                                    step.TestResult = TestResult.NG;
                                }
                            }
                            // Only Debug through Fatal, and All, reach the device log; All is
                            // logged at Info level.
                            if (step.LogLevel != LoggerHelper.LogLevel.None)
                            {
                                // Logging follows any enabled step of any type. It always goes to
                                // the executing machine's log, even when the write went to another
                                // Target.
                                if (!string.IsNullOrEmpty(step.LogMessage))
                                {
                                    switch (step.LogLevel)
                                    {
                                        case LoggerHelper.LogLevel.None:
                                            break;
                                        case LoggerHelper.LogLevel.Debug:
                                            m.Log.Debug(step.LogMessage);
                                            break;
                                        case LoggerHelper.LogLevel.Info:
                                            m.Log.Info(step.LogMessage);
                                            break;
                                        case LoggerHelper.LogLevel.Warn:
                                            m.Log.Warn(step.LogMessage);
                                            break;
                                        case LoggerHelper.LogLevel.Error:
                                            m.Log.Error(step.LogMessage);
                                            break;
                                        case LoggerHelper.LogLevel.Fatal:
                                            m.Log.Fatal(step.LogMessage);
                                            break;
                                        case LoggerHelper.LogLevel.All:
                                            m.Log.Info(step.LogMessage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing step is logged and the loop moves on to the next step, so
                            // one error does not end the run.
                            m.Log.Error(ex);
                        }
                    }
                    int delaytime = j + 1;
                    CompletedCount = delaytime;

                    // The pause in milliseconds follows every cycle, the last one included.
                    await Task.Delay(this.SimulationSetup.ExcuteInteral);
                }
                // Reached after all cycles finish or after a stop request; clearing CurrentSimStep
                // removes the step highlight in the view.
                this.IsRunning = false;
                Dispatcher.Dispatcher.Invoke(() => { this.CurrentSimStep = null; });

            });
        }

        /// <summary>
        /// Written by StopSimCmd on the UI thread and read by the worker task between cycles.
        /// </summary>
        public bool StopSim { get; set; }

        /// <summary>
        /// Plan name, required and stored with the plan.
        /// </summary>
        private string _SlnName;
        [AutoViewProperty("方案名称")]
        [Required]
        public string SlnName
        {
            get { return _SlnName; }
            set
            {
                if (value != _SlnName)
                {
                    _SlnName = value;
                    OnPropertyChanged("SlnName");
                }
            }
        }
        /// <summary>
        /// Defaults to an empty string. Its device's DeviceType decides which devices the setup
        /// dialog offers as executing device.
        /// </summary>
        private string _TargetDevice = "";
        [AutoViewProperty("目标设备", OptionItemsSource = nameof(TargetDeviceSrc), DisplayName = "DeviceID")]
        [Required]
        public string TargetDevice
        {
            get { return _TargetDevice; }
            set
            {
                if (value != _TargetDevice)
                {
                    _TargetDevice = value;
                    OnPropertyChanged("TargetDevice");
                    // Picking a device reloads the variable list from that device's annotation
                    // group. With no group of that ID, VariableSrc becomes null.
                    var device = DeviceCfg?.Devices.FirstOrDefault(t => t.DeviceID == this.TargetDevice);
                    // When no device matches, VariableSrc keeps its previous list.
                    if (device != null)
                    {
                        this.VariableSrc = DeviceCfg.AnnotationGroups.FirstOrDefault(t => t.ID == device.AnnotationGroup)?.RegAnnotations;
                    }
                }
            }
        }

        /// <summary>
        /// Stored, ordered step list. SimExcute gets a ToList copy, so adding or removing steps
        /// during a run leaves the iterated list unchanged. Edits to a step's fields still apply,
        /// because the step objects are shared.
        /// </summary>
        private ObservableCollection<SimulationStep> _SimulationSteps = new ObservableCollection<SimulationStep>();
        public ObservableCollection<SimulationStep> SimulationSteps
        {
            get { return _SimulationSteps; }
            set
            {
                if (value != _SimulationSteps)
                {
                    _SimulationSteps = value;
                    OnPropertyChanged("SimulationSteps");
                }
            }
        }
        private string _Remark;
        [AutoViewProperty("备注", IsReadOnly = true)]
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
        /// Starts at the time the instance was constructed.
        /// </summary>
        private DateTime _CreateTime = DateTime.Now;
        [AutoViewProperty("创建时间", IsReadOnly = true)]
        public DateTime CreateTime
        {
            get { return _CreateTime; }
            set
            {
                if (value != _CreateTime)
                {
                    _CreateTime = value;
                    OnPropertyChanged("CreateTime");
                }
            }
        }

        /// <summary>
        /// Sets up a new key and the three commands. Each run command is enabled only while
        /// IsRunning is false.
        /// </summary>
        public SimulationSln()
        {
            _id = ObjectId.NewObjectId();
            SimExcuteCmd = new DelegateCommand(() =>
            {
                // The dialog edits SimulationSetup itself, so confirmed values are what SimExcute
                // then reads.
                AutoView autoView = new AutoView(this.SimulationSetup);
                // Running requires TargetDevice to match a configured device; otherwise the
                // missing device is reported and nothing runs.
                var device = DeviceCfg.Devices.FirstOrDefault(t => t.DeviceID == this.TargetDevice);
                // Running needs TargetDevice to match a configured device; otherwise the missing
                // device is reported and nothing runs.
                if (device == null)
                {
                    MessageBox.Show($"设备【{this.TargetDevice}】不存在");
                    return;
                }
                // An executing device chosen earlier is kept when the dialog reopens, even if it
                // is not in the rebuilt option list. A fresh setup defaults to TargetDevice.
                var exdevice = this.SimulationSetup.ExcuteDevice;
                // Offers every configured device sharing the target device's DeviceType, the
                // target itself included.
                this.SimulationSetup.DeviceConfigSrc = DeviceCfg.Devices.Where(t => t.DeviceType == device!.DeviceType).Select(t => DeviceConfigViewModel.Create(t)).ToList();
                if (string.IsNullOrEmpty(exdevice))
                {
                    this.SimulationSetup.ExcuteDevice = device!.DeviceID;
                }
                else
                {
                    this.SimulationSetup.ExcuteDevice = exdevice;
                }
                // The callback returns false without starting a run when SimulationSetup.Error is
                // non-empty. If Dispatcher is null, no dialog is shown and nothing runs.
                this.Dispatcher?.ShowChildWindow(autoView, "仿真配置", () =>
                 {
                     if (!string.IsNullOrEmpty(this.SimulationSetup.Error))
                     {
                         Dispatcher.Dispatcher.Invoke(() => { System.Windows.Forms.MessageBox.Show("执行参数错误:" + this.SimulationSetup.Error); });
                         return false;
                     }
                     this.SimExcute(SimulationSteps.ToList());
                     return true;
                 });

            }, () => !IsRunning)
            { ButtonStyle = ControlStyle.Default, ButtonKind = ButtonKind.Light };
            // Only raises the flag; the worker task ends at the next cycle boundary, and IsRunning
            // stays true until then.
            StopSimCmd = new DelegateCommand(() =>
            {
                this.StopSim = true;
            }, () => IsRunning)
            { ButtonKind = ButtonKind.Prev, ButtonStyle = ControlStyle.Danger };
            // Skips the dialog and reuses whatever SimulationSetup holds, with the same Error
            // check as the dialog path.
            FastSimExcuteCmd = new DelegateCommand(() =>
            {
                if (!string.IsNullOrEmpty(this.SimulationSetup.Error))
                {
                    System.Windows.Forms.MessageBox.Show("执行参数错误:" + this.SimulationSetup.Error);
                    return;
                }
                this.SimExcute(SimulationSteps.ToList());
            }, () => !IsRunning)
            { ButtonKind = ButtonKind.Send, ButtonStyle = ControlStyle.Primary };
        }
    }
}
