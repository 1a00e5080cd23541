/*
 * Base view model for scheduled tasks, holding a task's name, group, enabled flag, machine and
 * trigger settings. Init copies a stored TriggerTaskConfig into it and SaveToConfig writes the
 * view model back; both are protected so that derived task view models call them from their own
 * restore and conversion code. SaveToConfig keeps only the trigger settings of the active mode.
 * Changing MachineId invokes the MachineIdChange callback, which derived classes set in order to
 * pass the id on.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.Alarm;
using SCADA_DAQ.Plugin.MachineUI.ConfigView;
using System;

namespace SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask
{
    public class TriggerTaskConfigViewModel : ObservableObject,IRegLinkConfig
    {
        private string? _GroupName;
        private string? _TaskName;
        private string? _MachineId;

        /// <summary>
        /// Each new instance gets a fresh GUID, and Init replaces it with the stored id.
        /// </summary>
        public string TaskId { get; set; } = Guid.NewGuid().ToString();

        private bool _IsEnable = true;

        /// <summary>
        /// New tasks start in cycle mode with TriggerConfigViewModel's default of 10 seconds.
        /// </summary>
        public TriggerConfigViewModel TriggerConfig { get; set; } = new TriggerConfigViewModel()
        {
            TriggerModel = TriggerModel.Cyc
        };

        /// <summary>
        /// Excluded from JSON; it is invoked with the new id before the MachineId change is
        /// announced.
        /// </summary>
        [JsonIgnore]
        public Action<string>? MachineIdChange { get; set; }

        public string? GroupName
        {
            get => _GroupName; set
            {
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged("GroupName");
                }
            }
        }

        [AutoViewProperty("任务名称",DisplayIndex = -1,Icon = "Material.CalendarCheckOutline")]
        public string? TaskName
        {
            get => _TaskName; set
            {
                if (value != _TaskName)
                {
                    _TaskName = value;
                    OnPropertyChanged("TaskName");
                }
            }
        }

        public bool IsEnable
        {
            get => _IsEnable;
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        public string? MachineId
        {
            get => _MachineId; set
            {
                if (value != _MachineId)
                {
                    _MachineId = value;
                    MachineIdChange!(_MachineId);
                    OnPropertyChanged("MachineId");
                }
            }
        }

        public TriggerTaskConfigViewModel()
        {
        }

        protected void Init(TriggerTaskConfig taskConfig)
        {
            TaskId = taskConfig.TaskId;
            GroupName = taskConfig.GroupName;
            TaskName = taskConfig.TaskName;
            IsEnable = taskConfig.IsEnable;
            // The mode is set first; CycleTime and CronExpression are copied below whatever the
            // mode, so switching modes in the editor shows the stored values.
            TriggerConfig.TriggerModel = taskConfig.TriggerConfig.TriggerModel;
            MachineId = taskConfig.MachineId;
            // Register settings are copied only when the stored trigger has them, and only in that
            // case does TriggerConfig receive the task's machine id.
            if (taskConfig.TriggerConfig.TriggerRegInfo != null)
            {
                TriggerConfig.MachineId = MachineId;
                TriggerConfig.TriggerRegInfo.Variable = taskConfig.TriggerConfig.TriggerRegInfo.Variable;
                TriggerConfig.TriggerRegInfo.DelayTime = taskConfig.TriggerConfig.TriggerRegInfo.DelayTime;
                TriggerConfig.TriggerRegInfo.TriggerModel = taskConfig.TriggerConfig.TriggerRegInfo.TriggerModel;
                // The parameter view model is built for the register's own trigger model, which is
                // separate from the task's TriggerModel.
                TriggerConfig.TriggerRegInfo.TriggerParameter = TriggerParameterViewModel.Create(taskConfig.TriggerConfig.TriggerRegInfo.TriggerParameter, taskConfig.TriggerConfig.TriggerRegInfo.TriggerModel);
            }
            TriggerConfig.CycleTime = taskConfig.TriggerConfig.CycleTime;
            TriggerConfig.CronExpression = taskConfig.TriggerConfig.CronExpression;
        }

        protected void SaveToConfig(TriggerTaskConfig triggerConfig)
        {
            triggerConfig.IsEnable = IsEnable;
            triggerConfig.TaskName = TaskName;
            triggerConfig.GroupName = GroupName;
            triggerConfig.MachineId = MachineId;
            // A fresh TriggerConfig replaces the old one, so values of inactive modes are dropped:
            // a Cyc task saves only CycleTime and a Cron task only CronExpression.
            triggerConfig.TriggerConfig = new TriggerConfig() { TriggerModel = TriggerConfig.TriggerModel };
            if (triggerConfig.TriggerConfig.TriggerModel == TriggerModel.Cyc)
            {
                triggerConfig.TriggerConfig.CycleTime = TriggerConfig.CycleTime;
            }
            if (triggerConfig.TriggerConfig.TriggerModel == TriggerModel.Cron)
            {
                triggerConfig.TriggerConfig.CronExpression = TriggerConfig.CronExpression;
            }
            else if (triggerConfig.TriggerConfig.TriggerModel == TriggerModel.Reg)
            {
                // The register trigger takes its machine id from TriggerConfig, not from the
                // task's MachineId property.
                triggerConfig.TriggerConfig.TriggerRegInfo = new TriggerReg
                {
                    MachineId = TriggerConfig.MachineId,
                    Variable = TriggerConfig.TriggerRegInfo.Variable,
                    TriggerModel = TriggerConfig.TriggerRegInfo.TriggerModel,
                    DelayTime = TriggerConfig.TriggerRegInfo.DelayTime,
                    TriggerParameter = (SCADA_DAQ.Plugin.Machine.AlarmConfig.TriggerParameter)TriggerConfig.TriggerRegInfo.TriggerParameter,

                };
            }
        }
    }
}
