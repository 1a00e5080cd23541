/*
 * Runs a ThreadStart task periodically on a System.Timers.Timer with AutoReset off, and re-enables
 * the timer after each Elapsed so the next tick is scheduled only once the current run returns.
 * The constructor starts a thread that waits delayTime ms, runs the task once through TriggerOnce,
 * enables the timer and marks the instance initialised. ExecuTask skips a run while IsExecuting is
 * set, logs exceptions instead of throwing, and warns when a run takes more than half the
 * interval. IsActived and IsBackground together decide whether ticks run the task, and Dispose
 * stops the timer and clears both.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Timers;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 支持同一时刻不会触发两次Timer_Elapsed同时调用的定时器
    /// </summary>
    public class AdvanceTimer : IDisposable
    {

        /// <summary>
        /// Set by the startup thread after the first run. Until then, activating the timer does not
        /// trigger an extra immediate run.
        /// </summary>
        private bool isInited = false;

        public string TimerName { get; set; }

        public DateTime LastExcuteTime { get; set; }

        public Timer Timer { get; private set; }

        public bool IsBackground { get; set; }

        private ILog Log { get; set; }

        public int Interval { get; private set; }
        public System.Threading.ThreadStart Task { get; private set; }

        public bool IsExecuting { get; private set; }

        private bool _IsActived = true;
        /// <summary>
        /// 是否激活定时器(决定定时任务是否执行)
        /// </summary>
        public bool IsActived
        {
            get { return _IsActived; }
            set
            {
                if (value != _IsActived)
                {
                    _IsActived = value;
                    // Re-activating after initialisation runs the task at once on the thread pool
                    // rather than waiting a full interval.
                    if (_IsActived && isInited)
                    {
                        TriggerOnce();
                    }
                    // AutoReset is false, so the timer has to be re-enabled here. It keeps ticking
                    // while either active or background.
                    Timer.Enabled = IsActived || IsBackground;
                }
            }
        }
        /// <summary>
        /// 是否Debug日志输出
        /// </summary>
        public bool IsDebugLog { get; set; }

        public bool IsDisposed { get; set; }

        public AdvanceTimer(System.Threading.ThreadStart task, string timerName = "", int interval = 1000, int delayTime = 0)
        {
            Timer = new Timer(interval);
            Interval = interval;
            Timer.Interval = interval;
            Task = task;
            TimerName = timerName;
            Log = LoggerHelper.Logger.CreateLogger(GetType());
            Timer.Elapsed += Timer_Elapsed;
            // Each Elapsed fires once, and Timer_Elapsed re-enables the timer only after the task
            // returns, so ticks do not pile up behind a slow run.
            Timer.AutoReset = false;
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(delayTime);
                TriggerOnce();
                // A Dispose during the delay leaves the timer disabled.
                Timer.Enabled = !IsDisposed;
                isInited = true;
            }).Start();
        }

        public void TriggerOnce()
        {
            // Runs on the thread pool. If a run is already executing, ExecuTask returns without
            // doing anything.
            System.Threading.Tasks.Task.Factory.StartNew(ExecuTask);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsActived || IsBackground)
            {
                ExecuTask();
            }
            // Re-enabling after the run makes the next tick come one interval after the task
            // finishes. For example, a 1000 ms interval and a 300 ms task give about 1300 ms
            // between starts.
            Timer.Enabled = IsActived || IsBackground;
        }

        private void ExecuTask()
        {
            if (!IsExecuting)
            {
                var sp = new Stopwatch();
                IsExecuting = true;
                try
                {
                    sp.Start();
                    if (IsDebugLog)
                    {
                        Log?.Debug(TimerName + " Start Execute");
                    }

                    // Checked inside the try so that finally still clears IsExecuting.
                    if (IsDisposed)
                    {
                        return;
                    }

                    Task();
                    LastExcuteTime = DateTime.Now;
                }
                catch (Exception ex)
                {
                    Log?.Error($"{TimerName} {ex}");
                }
                finally
                {
                    sp.Stop();
                    if (IsDebugLog)
                    {
                        Log?.Debug($"{TimerName} Execute Completed,Elapsed: {sp.Elapsed}");
                    }
                    IsExecuting = false;
                    // Warns when the run exceeds half the interval. With 1000 ms, a 600 ms run
                    // logs a warning and a 400 ms run does not.
                    if ((sp.ElapsedMilliseconds * 2) > Timer.Interval)
                    {
                        Log?.Warn($"{TimerName} {Task.Target} 执行时间过长,执行间隔是 {Timer.Interval}ms,任务耗时 {sp.ElapsedMilliseconds}ms,建议优化任务执行效率或降低执行频率");
                    }
                }
            }
        }

        public void Dispose()
        {
            Timer.Stop();
            IsDisposed = true;
            IsActived = false;
            // IsBackground is cleared too, so a tick that still fires skips the task.
            IsBackground = false;
        }
    }
}
