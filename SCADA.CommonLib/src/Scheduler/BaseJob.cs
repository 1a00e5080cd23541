/*
 * Base for Quartz jobs whose work is a handler delegate that each subclass supplies. Quartz calls
 * Execute, which runs JobExcute on a task. JobExcute copies the previous and next fire times from
 * the context into local time and runs ExcuteHandler with the context and the job's logger. It
 * then turns the outcome, or any exception, into a JobExcuteFinishEventArgs. That result goes to
 * JobServer.Instance, which raises its JobExcuteFinish event, so every finished run is reported
 * through that singleton. The event arguments carry the job identity, a success flag, a message,
 * and start and finish times, from which they derive the elapsed milliseconds.
 */
using Quartz;
using System;
using System.Threading.Tasks;

namespace SCADA.CommonLib.Scheduler
{
    /// <summary>
    /// 定时任务基础类
    /// </summary>
    public abstract class BaseJob : IJob
    {
        /// <summary>
        /// Scheduling policy string that JobServer.AddJob(BaseJob) hands to QuartzHelper.AddJob
        /// together with the concrete job type.
        /// </summary>
        public abstract string ExcutePolicy { get; }
        public abstract string JobName { get; }

        /// <summary>
        /// 定时任务处理器
        /// </summary>
        protected abstract Func<IJobExecutionContext, log4net.ILog, JobExcuteFinishEventArgs> ExcuteHandler { get; }

        public log4net.ILog Log { get; protected set; }

        protected void OnExcuteCompleted(JobExcuteFinishEventArgs excuteCompleted)
        {
            JobServer.Instance.OnJobExcueFinish(excuteCompleted);
        }

        protected BaseJob()
        {
            // Each job gets a logger named after its runtime subclass, so a subclass named PollJob
            // logs under "PollJob". This is the logger handed to ExcuteHandler.
            Log = LoggerHelper.Logger.CreateLogger(GetType().Name);
        }

        /// <summary>
        /// 工作参数类型
        /// </summary>
        public virtual Type JobParameterType { get; set; }

        /// <summary>
        /// 指令Id
        /// </summary>
        public int JobId { get; set; }

        #region 任务书

        /// <summary>
        /// 上次执行时间
        /// </summary>
        public DateTime? LastExcuteTime { get; set; }
        /// <summary>
        /// 下次执行时间
        /// </summary>
        public DateTime? NextExcuteTime { get; private set; }

        #endregion 任务书

        #region 执行状态

        /// <summary>
        /// 执行状态
        /// </summary>
        public int ExcuteStatus { get; set; }

        #endregion 执行状态

        #region 任务执行

        /// <summary>
        /// 任务执行
        /// </summary>
        /// <param name="context"></param>
        private void JobExcute(IJobExecutionContext context)
        {
            // Quartz reports fire times in UTC; they are stored here in local time. A time is null
            // when Quartz has no next or previous fire for this trigger.
            if (context.NextFireTimeUtc.HasValue)
            {
                NextExcuteTime = context.NextFireTimeUtc.Value.LocalDateTime;
            }
            else
            {
                NextExcuteTime = null;
            }
            if (context.PreviousFireTimeUtc.HasValue)
            {
                LastExcuteTime = context.PreviousFireTimeUtc.Value.LocalDateTime;
            }
            else
            {
                LastExcuteTime = null;
            }
            // ExcuteStartTime is set to DateTime.Now when this object is built, so the measured
            // time starts here, before the handler runs.
            var eventArgs = new JobExcuteFinishEventArgs()
            {
                NextExcuteTime = NextExcuteTime,
                JobType = context.JobDetail.JobType.FullName,
                JobId = context.JobDetail.Key.Name,
            };
            // Any exception from the handler becomes a failed result whose message is the full
            // exception text. A null result that gets dereferenced is caught the same way. Either
            // way, the completion report below is still sent.
            try
            {
                //执行工作
                var result = this.ExcuteHandler.Invoke(context, Log);
                eventArgs.IsSuccess = result.IsSuccess;
                eventArgs.ExcuteMsg = result.ExcuteMsg;
            }
            catch (Exception ex)
            {
                eventArgs.IsSuccess = false;
                eventArgs.ExcuteMsg = $"{ex}";
            }
            // Stamped after the handler has returned, so ElapsedTime covers the handler run plus
            // the setup above.
            eventArgs.ExcuteFinishTime = DateTime.Now;
            OnExcuteCompleted(eventArgs);
        }

        public virtual Task Execute(IJobExecutionContext context)
        {
            // The returned task completes only when JobExcute returns, so Quartz sees the run as
            // finished after the handler and the completion report.
            return Task.Factory.StartNew(() =>
            {
                JobExcute(context);
            });
        }

        #endregion 任务执行
    }

    /// <summary>
    /// 执行完成
    /// </summary>
    public class JobExcuteFinishEventArgs : EventArgs
    {
        /// <summary>
        /// 任务类型
        /// </summary>
        public string JobType { get; set; }

        /// <summary>
        /// 任务Id
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// 执行时间
        /// </summary>
        public DateTime ExcuteStartTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 完成时间
        /// </summary>
        public DateTime ExcuteFinishTime { get; set; }

        /// <summary>
        /// 耗时
        /// </summary>
        public decimal ElapsedTime
        {
            get
            {
                // Difference of the two timestamps in milliseconds. For example, a start of
                // 10:00:00.000 and a finish of 10:00:01.250 give 1250.
                return (decimal)(this.ExcuteFinishTime - this.ExcuteStartTime).TotalMilliseconds;
            }
        }

        /// <summary>
        /// 下次执行时间
        /// </summary>
        public DateTime? NextExcuteTime { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string ExcuteMsg { get; set; }

    }
}
