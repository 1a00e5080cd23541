/*
 * Base for services that track a running flag, raise Started and Stopped events, and own periodic
 * timers. Subclasses add work through CreateTask; Stop unregisters the service from the RpcService
 * singleton and disposes those timers. Restart chains Stop and Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using log4net;

namespace SCADA.CommonLib.Service
{
    public abstract class BaseService : IService, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled only by CreateTask; Stop disposes every entry.
        /// </summary>
        private readonly List<AdvanceTimer> Timers = new List<AdvanceTimer>();

        public BaseService()
        {
            // Named after the runtime subclass, not BaseService.
            Log = LoggerHelper.Logger.CreateLogger(GetType().Name);
        }

        public string ServiceName { get; set; }

        public ILog Log { get; protected set; }

        /// <summary>
        /// 启动顺序
        /// </summary>
        public int StartSeq { get; set; }

        public virtual ObservableObject ServiceConfig { get; set; }

        public virtual Type ConfigType { get; }

        #region IService 成员

        public bool IsRunning { get; set; }

        public IApp AppRuntime { get; set; }

        public string ServiceId { get; set; }

        public virtual bool Start()
        {
            IsRunning = true;

            // IsRunning is already true when Started handlers run.
            OnStarted();
            return true;
        }

        protected virtual void OnStarted()
        {
            Started?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool Stop()
        {
            // Unregistering comes before timers are disposed and the flag is cleared.
            RpcService.GetInstance().UnRegister(this);
            foreach (var timer in Timers) timer.Dispose();
            IsRunning = false;


            Stopped?.Invoke(this, EventArgs.Empty);

            return true;
        }

        public virtual bool Restart()
        {
            // Start runs only if Stop returns true, because && short-circuits.
            return Stop() && Start();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<EventArgs> Started;

        public event EventHandler<EventArgs> Stopped;

        #endregion

        protected virtual void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        protected AdvanceTimer CreateTask(ThreadStart task, int cycleTime, int delayTime = 0,
            bool backgroundContinue = false, string taskName = "")
        {
            // The timer is created already active, and backgroundContinue sets IsBackground.
            var taskTimer = new AdvanceTimer(task, taskName, cycleTime, delayTime)
                {IsBackground = backgroundContinue, IsActived = true};
            // Registered here so Stop can dispose it.
            Timers.Add(taskTimer);
            return taskTimer;
        }
    }
}
