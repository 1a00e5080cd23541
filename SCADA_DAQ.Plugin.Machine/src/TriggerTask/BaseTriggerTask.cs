using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Quartz;
using SCADA.Drive;

namespace SCADA_DAQ.Plugin.Machine.TriggerTask
{
    /// <summary>
    /// 触发任务基类:周期、Cron 由 Quartz 调度,寄存器触发由寄存器读数变化触发
    /// </summary>
    public abstract class BaseTriggerTask
    {
        private bool _isStoped = false;
        private RegInfo _triggerReg;
        private IScheduler _sched;
        private JobKey _jobKey;

        protected BaseTriggerTask(MachineServer machineServer, TriggerTaskConfig config)
        {
            MachineServer = machineServer;
            TaskConfig = config;
            Log = SCADA.CommonLib.LoggerHelper.Logger.CreateLogger(GetType());
        }

        /// <summary>
        /// 数据状态改变触发任务
        /// </summary>
        protected abstract bool OnTriggerExcute();

        [JsonIgnore]
        public TriggerTaskConfig TaskConfig { get; }

        /// <summary>
        /// 执行监控
        /// </summary>
        [JsonIgnore]
        public TriggerTaskMonitor Monitor { get; } = new TriggerTaskMonitor();

        internal ILog Log { get; set; }
        internal MachineServer MachineServer { get; set; }

        /// <summary>
        /// 触发寄存器信息/实时数据
        /// </summary>
        [JsonIgnore]
        public RegInfo TriggerReg
        {
            get
            {
                return _triggerReg;
            }
            set
            {
                if (_triggerReg != value)
                {
                    if (_triggerReg != null)
                    {
                        _triggerReg.PropertyChanged -= _triggerReg_PropertyChanged;
                    }
                    _triggerReg = value;
                    if (_isStoped == false && _triggerReg != null)
                    {
                        _triggerReg.PropertyChanged += _triggerReg_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// 执行一次任务,记录耗时
        /// </summary>
        internal bool Excute()
        {
            Stopwatch timeWatch = Stopwatch.StartNew();
            try
            {
                return OnTriggerExcute();
            }
            catch (Exception ex)
            {
                Log.Warn($"触发任务:{TaskConfig?.TaskName} 执行失败,错误消息:" + ex.Message);
                return false;
            }
            finally
            {
                Monitor.Elapsed = timeWatch.ElapsedMilliseconds;
            }
        }

        private void _triggerReg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Reading changes count
            if (e.PropertyName != nameof(RegInfo.Reading))
            {
                return;
            }
            var regInfo = TaskConfig.TriggerConfig.TriggerRegInfo;
            Task.Run(() =>
            {
                if (regInfo.DelayTime > 0)
                {
                    Thread.Sleep(regInfo.DelayTime);
                }
                if (IsTriggered(regInfo))
                {
                    Excute();
                }
            });
        }

        /// <summary>
        /// 寄存器当前值是否满足触发条件
        /// </summary>
        private bool IsTriggered(TriggerReg regInfo)
        {
            var reg = TriggerReg;
            var para = regInfo.TriggerParameter;
            switch (regInfo.TriggerModel)
            {
                case AlarmConfig.TriggerModel.RaiseEvent:
                    return reg.ScaleValue > reg.OldScaleValue;
                case AlarmConfig.TriggerModel.FallingEvent:
                    return reg.ScaleValue < reg.OldScaleValue;
                case AlarmConfig.TriggerModel.HighEvent:
                    return reg.ScaleValue > (double)para.HighLimit;
                case AlarmConfig.TriggerModel.LowEvent:
                    return reg.ScaleValue < (double)para.LowLimit;
                case AlarmConfig.TriggerModel.RangeEvent:
                    return reg.ScaleValue > (double)para.LowLimit && reg.ScaleValue < (double)para.HighLimit;
                case AlarmConfig.TriggerModel.ValueEvent:
                    string reading = string.IsNullOrEmpty(reg.Comment.Unit) ? reg.Reading : reg.Reading.Replace(reg.Comment.Unit, " ").Trim();
                    return reading == para.ConstantValue?.Trim();
                case AlarmConfig.TriggerModel.ChangedEvent:
                    if (reg.Comment.ViewType == RegViewType.String)
                    {
                        return reg.StringValue != para?.ResetValue;
                    }
                    double.TryParse(para?.ResetValue, out double resetValue);
                    return reg.ScaleValue != resetValue;
                default:
                    // Without a condition every change of the reading fires.
                    return true;
            }
        }

        /// <summary>
        /// Returns an empty string when the link or its target register cannot be resolved; the
        /// value type depends on LinkProperty.
        /// </summary>
        protected object GetLinkValue(LinkReg linkInfo)
        {
            var regInfo = linkInfo == null ? null : MachineServer?.GetLinkTargetReg(linkInfo);
            if (regInfo == null)
            {
                return "";
            }
            switch (linkInfo.LinkProperty)
            {
                case LinkProperty.Variable:
                    return regInfo.Comment.Variable;
                case LinkProperty.RegName:
                    return regInfo.Comment.RegName;
                case LinkProperty.Unit:
                    return regInfo.Comment.Unit;
                case LinkProperty.Quality:
                    return regInfo.State.ToString();
                case LinkProperty.Timestamp:
                    return regInfo.LastUpdateTime;
                case LinkProperty.Annotation:
                    return regInfo.Comment.Annotation;
                case LinkProperty.DateTime:
                    return DateTime.Now;
                case LinkProperty.DeviceId:
                    return regInfo.Protocol.DeviceID;
                default:
                    return string.IsNullOrEmpty(regInfo.Comment.Unit) ? regInfo.Reading : regInfo.Reading.Replace(regInfo.Comment.Unit, "").Trim();
            }
        }

        /// <summary>
        /// 启动任务:周期和 Cron 加入调度器,寄存器触发在此解析触发寄存器
        /// </summary>
        public void Start(IScheduler sched)
        {
            _isStoped = false;
            var trigger = TaskConfig.TriggerConfig;
            if (trigger == null)
            {
                return;
            }
            if (trigger.TriggerModel == TriggerModel.Reg)
            {
                var regInfo = trigger.TriggerRegInfo;
                if (regInfo != null)
                {
                    regInfo.ParentMachineId = TaskConfig.MachineId;
                    TriggerReg = MachineServer?.GetLinkTargetReg(regInfo);
                }
                if (TriggerReg == null)
                {
                    Log.Warn($"TriggerReg is null,任务:{TaskConfig.TaskName},设备:{regInfo?.GetRealMachineId()},寄存器:{regInfo?.Variable}");
                }
                return;
            }
            if (trigger.TriggerModel != TriggerModel.Cyc && trigger.TriggerModel != TriggerModel.Cron)
            {
                return;
            }
            _sched = sched;
            _jobKey = new JobKey(TaskConfig.TaskId ?? Guid.NewGuid().ToString(), GetType().Name);
            IJobDetail job = JobBuilder.Create<TriggerTaskJob>().WithIdentity(_jobKey).Build();
            job.JobDataMap[nameof(BaseTriggerTask)] = this;
            var builder = TriggerBuilder.Create().WithIdentity(_jobKey.Name, _jobKey.Group);
            if (trigger.TriggerModel == TriggerModel.Cyc)
            {
                builder = builder.StartAt(DateTimeOffset.Now.AddSeconds(1))
                    .WithSimpleSchedule(t => t.WithInterval(TimeSpan.FromSeconds(trigger.CycleTime > 0 ? trigger.CycleTime : 10)).RepeatForever());
            }
            else
            {
                builder = builder.WithCronSchedule(trigger.CronExpression);
            }
            var quartzTrigger = builder.Build();
            sched.ScheduleJob(job, quartzTrigger).Wait();
            Monitor.NextExcuteTime = quartzTrigger.GetNextFireTimeUtc()?.LocalDateTime;
        }

        public void Stop()
        {
            _isStoped = true;
            TriggerReg = null;
            if (_sched != null && _jobKey != null && !_sched.IsShutdown)
            {
                _sched.DeleteJob(_jobKey).Wait();
            }
        }

        /// <summary>
        /// Quartz 作业:执行所属的触发任务
        /// </summary>
        [DisallowConcurrentExecution]
        internal class TriggerTaskJob : IJob
        {
            public Task Execute(IJobExecutionContext context)
            {
                if (context.JobDetail.JobDataMap[nameof(BaseTriggerTask)] is BaseTriggerTask task)
                {
                    task.Excute();
                    task.Monitor.NextExcuteTime = context.NextFireTimeUtc?.LocalDateTime;
                }
                return Task.CompletedTask;
            }
        }
    }
}
