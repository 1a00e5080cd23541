/*
 * Runs OnTriggerExcute in one of two ways: when a watched register's reading changes and meets a
 * configured condition, or periodically on a timer. The register is watched through
 * PropertyChanged on TriggerReg. The handler checks the condition on a thread-pool task and
 * updates the run counts and elapsed time. Start and Stop attach and detach that handler and
 * create or dispose the cycle timer. The _isStoped flag, shared by the TriggerReg setter, Start
 * and Stop, decides whether a newly assigned register gets the handler. GetLinkValue lets
 * subclasses read properties of other registers for their payloads.
 */
using log4net;
using Newtonsoft.Json;
using SCADA.Drive;
using System;
using System.Diagnostics;
using System.Threading;

namespace SCADA_DAQ.Plugin.Machine
{
    public abstract class TriggerTask
    {
        /// <summary>
        /// Starts false, so assigning TriggerReg before Start already attaches the handler; Stop
        /// sets it and Start clears it.
        /// </summary>
        private bool _isStoped = false;
        private RegInfo _triggerReg;

        /// <summary>
        /// 数据状态改变触发任务
        /// </summary>
        /// <returns></returns>
        protected abstract bool OnTriggerExcute();

        /// <summary>
        /// 任务ID
        /// </summary>
        public string TaskId { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnable { get; set; } = true;
        /// <summary>
        /// 周期(s)
        /// </summary>
        public double CycleTime { get; set; } = 10;
        /// <summary>
        /// 总执行次数
        /// </summary>
        public int TotalExcuteCount { get; protected set; } = 0;
        /// <summary>
        /// 成功次数
        /// </summary>
        public int SuccessedCount { get; protected set; } = 0;
        /// <summary>
        /// 失败次数
        /// </summary>
        public int FailCount { get; protected set; } = 0;
        /// <summary>
        /// 执行耗时（毫秒）
        /// </summary>
        public int ExcuteElapsed { get; protected set; } = 0;
        /// <summary>
        /// 触发类型
        /// </summary>
        public HDAConfig.HDATriggerModel HDATriggerModel { get; set; }
        /// <summary>
        /// 任务名称
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// 触发寄存器信息
        /// </summary>
        public TriggerReg TriggerRegInfo { get; set; }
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
                // Assigning the same instance again does nothing, so one register never gets a
                // second handler this way.
                if (_triggerReg != value)
                {
                    _triggerReg = value;
                    // After Stop, a new register is stored but no handler is attached to it; the
                    // handler on the old register was already removed by Stop.
                    if (_isStoped == false)
                    {
                        if (_triggerReg != null)
                        {
                            _triggerReg.PropertyChanged += _triggerReg_PropertyChanged;
                        }
                        else
                        {
                            Log.Warn($"TriggerReg is null,设备:{this.TriggerRegInfo.MachineId},寄存器:{this.TriggerRegInfo.Variable}");
                        }
                    }
                }
            }
        }
        private void _triggerReg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Reading notifications count. The work runs on a pool task so the delay and the
            // subclass call don't block whoever raised the notification.
            if (e.PropertyName == nameof(TriggerReg.Reading))
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Counted before the delay and before any check, so TotalExcuteCount
                        // includes runs that throw, which add to neither SuccessedCount nor
                        // FailCount.
                        TotalExcuteCount++;
                        if (this.TriggerRegInfo.DelayTime > 0)
                        {
                            // The values are read after this wait, so the check sees whatever the
                            // register holds once the delay is over.
                            Thread.Sleep(this.TriggerRegInfo.DelayTime);
                        }
                        // Timing starts after the delay, so ExcuteElapsed covers only the
                        // condition check and OnTriggerExcute.
                        Stopwatch timeWatch = new Stopwatch();
                        timeWatch.Start();
                        // Stays false when the condition isn't met or the model matches no branch,
                        // and that is counted as a failure just like OnTriggerExcute returning
                        // false.
                        bool isExc = false;
                        if (this.TriggerRegInfo.TriggerModel == AlarmConfig.TriggerModel.RaiseEvent)
                        {
                            // Fires on any rise against the previous scaled value: 3 to 5 fires,
                            // while 5 to 5 or 5 to 3 does not.
                            if (TriggerReg.ScaleValue > TriggerReg.OldScaleValue)
                            {
                                isExc = OnTriggerExcute();
                            }
                        }
                        else if (this.TriggerRegInfo.TriggerModel == AlarmConfig.TriggerModel.FallingEvent)
                        {
                            if (TriggerReg.ScaleValue < TriggerReg.OldScaleValue)
                            {
                                isExc = OnTriggerExcute();
                            }
                        }
                        else if (this.TriggerRegInfo.TriggerModel == AlarmConfig.TriggerModel.HighEvent)
                        {
                            // Strictly above the limit and checked on every update. With HighLimit
                            // 80, a reading of 80 does not fire, while 81, then 85, each fire
                            // again.
                            if (TriggerReg.ScaleValue > this.TriggerRegInfo.TriggerParameter.HighLimit)
                            {
                                isExc = OnTriggerExcute();
                            }
                        }
                        else if (this.TriggerRegInfo.TriggerModel == AlarmConfig.TriggerModel.LowEvent)
                        {
                            if (TriggerReg.ScaleValue < this.TriggerRegInfo.TriggerParameter.LowLimit)
                            {
                                isExc = OnTriggerExcute();
                            }
                        }
                        else if (this.TriggerRegInfo.TriggerModel == AlarmConfig.TriggerModel.ValueEvent)
                        {
                            string reading = "";
                            if (string.IsNullOrEmpty(TriggerReg.Comment.Unit))
                            {
                                reading = TriggerReg.Reading;
                            }
                            else
                            {
                                // The unit text is cut out of the displayed reading before
                                // comparing: "25 kg" with unit "kg" becomes "25".
                                reading = TriggerReg.Reading.Replace(TriggerReg.Comment.Unit, " ").Trim();
                            }
                            // Ordinal string equality, so a reading of "25.0" does not match a
                            // ConstantValue of "25".
                            if (reading == TriggerRegInfo.TriggerParameter.ConstantValue.Trim())
                            {
                                isExc = OnTriggerExcute();
                            }
                        }
                        else if (this.TriggerRegInfo.TriggerModel == AlarmConfig.TriggerModel.RangeEvent)
                        {
                            // Both bounds are exclusive: with LowLimit 10 and HighLimit 20, 15
                            // fires but 10 and 20 do not.
                            if (TriggerReg.ScaleValue > this.TriggerRegInfo.TriggerParameter.LowLimit && TriggerReg.ScaleValue < this.TriggerRegInfo.TriggerParameter.HighLimit)
                            {
                                isExc = OnTriggerExcute();
                            }
                        }
                        else if (this.TriggerRegInfo.TriggerModel == AlarmConfig.TriggerModel.ChangedEvent)
                        {
                            if (TriggerReg.Comment.ViewType == RegViewType.String)
                            {
                                if (TriggerReg.StringValue != this.TriggerRegInfo.TriggerParameter.ResetValue)
                                {
                                    isExc = OnTriggerExcute();
                                }
                            }
                            else
                            {
                                // If ResetValue isn't numeric, TryParse leaves resetValue at 0, so
                                // any nonzero scaled value then fires.
                                double.TryParse(TriggerRegInfo.TriggerParameter.ResetValue, out double resetValue);
                                if (TriggerReg.ScaleValue != resetValue)
                                {
                                    isExc = OnTriggerExcute();
                                }
                            }
                        }
                        timeWatch.Stop();
                        this.ExcuteElapsed = (int)timeWatch.ElapsedMilliseconds;
                        if (isExc)
                        {
                            this.SuccessedCount++;
                        }
                        else
                        {
                            this.FailCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers exceptions from the checks and from OnTriggerExcute;
                        // ExcuteElapsed keeps the value of the previous run.
                        Log.Warn($"触发任务:{this.TaskName} 执行失败,错误消息:" + ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Settable only within this assembly; Log is used for the warnings in the setter and the
        /// handler.
        /// </summary>
        internal ILog Log { get; set; }
        internal MachineServer MachineServer { get; set; }
        protected Timer HdaHandleTimer { get; set; }
        /// <summary>
        /// Resolves the register a LinkReg points at through the MachineServer singleton, not the
        /// MachineServer property, and returns the chosen property. It returns an empty string when
        /// the link or its target is missing, or when the property matches no branch.
        /// </summary>
        protected object GetLinkValue(LinkReg linkInfo)
        {
            var regInfo = MachineServer.GetInstance()?.GetLinkTargetReg(linkInfo);
            if (linkInfo == null || regInfo == null)
            {
                return "";
            }
            object val = "";
            if (linkInfo.LinkProperty == LinkProperty.Value)
            {
                if (string.IsNullOrEmpty(regInfo.Comment.Unit))
                {
                    val = regInfo.Reading;
                }
                else
                {
                    // Returns the reading without its unit, still as text: "12.5 kg" with unit
                    // "kg" gives "12.5".
                    val = regInfo.Reading.Replace(regInfo.Comment.Unit, "").Trim();
                }
            }
            else if (linkInfo.LinkProperty == LinkProperty.Variable)
            {
                val = regInfo.Comment.Variable;
            }
            else if (linkInfo.LinkProperty == LinkProperty.RegName)
            {
                val = regInfo.Comment.RegName;
            }
            else if (linkInfo.LinkProperty == LinkProperty.Unit)
            {
                val = regInfo.Comment.Unit;
            }
            else if (linkInfo.LinkProperty == LinkProperty.Quality)
            {
                val = regInfo.State.ToString();
            }
            else if (linkInfo.LinkProperty == LinkProperty.Timestamp)
            {
                val = regInfo.LastUpdateTime;
            }
            else if (linkInfo.LinkProperty == LinkProperty.Annotation)
            {
                val = regInfo.Comment.Annotation;
            }
            else if (linkInfo.LinkProperty == LinkProperty.DateTime)
            {
                // Unlike Timestamp, this is the current local time when evaluated, not when the
                // register last updated.
                val = DateTime.Now;
            }
            else if (linkInfo.LinkProperty == LinkProperty.DeviceId)
            {
                val = regInfo.Protocol.DeviceID;
            }
            return val;
        }
        /// <summary>
        /// Cycle runs call OnTriggerExcute directly: there is no delay and no condition, and the
        /// counters and ExcuteElapsed are not updated.
        /// </summary>
        private void TimerHandle(object state)
        {
            OnTriggerExcute();
        }
        public void Start()
        {
            // Only a stopped task re-attaches here. A task that was never stopped got its handler
            // when TriggerReg was assigned, and attaching again would run each trigger twice.
            if (_isStoped)
            {
                _isStoped = false;
                if (_triggerReg != null)
                {
                    _triggerReg.PropertyChanged += _triggerReg_PropertyChanged;
                }
            }
            if (this.HDATriggerModel == HDAConfig.HDATriggerModel.Cycle)
            {
                // First run after one second, then every CycleTime seconds in milliseconds: the
                // default 10 gives 10000, and the cast drops anything below a millisecond.
                this.HdaHandleTimer = new System.Threading.Timer(TimerHandle, null, 1000, (int)(this.CycleTime * 1000));
            }
        }

        public void Stop()
        {
            // After this, neither register changes nor the cycle start new runs, though pool tasks
            // already queued still finish.
            _isStoped = true;
            if (_triggerReg != null)
            {
                _triggerReg.PropertyChanged -= _triggerReg_PropertyChanged;
            }
            this.HdaHandleTimer?.Dispose();
        }
    }
}
