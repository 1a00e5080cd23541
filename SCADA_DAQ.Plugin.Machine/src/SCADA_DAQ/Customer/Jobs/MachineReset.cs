/*
 * Scheduled job that restarts the machine collection server once a day and reports whether the
 * restart succeeded.
 */
using Quartz;
using log4net;
using SCADA.CommonLib.Scheduler;
using System;
using System.ComponentModel;

namespace SCADA_DAQ.Customer.Jobs
{
    /// <summary>
    /// 采集服务复位任务
    /// </summary>
    [DisplayName("采集服务复位")]
    public class MachineReset : BaseJob
    {

        /// <summary>
        /// A Quartz cron expression with a seconds field: second 0, minute 10, hour 0, every day.
        /// The job therefore fires at 00:10 each night.
        /// </summary>
        public override string ExcutePolicy { get { return "0 10 0 * * ?"; } }
        public override string JobName { get { return "MachineReset"; } }
        public override Type JobParameterType { get; set; }
        protected override Func<IJobExecutionContext, ILog, JobExcuteFinishEventArgs> ExcuteHandler
        {
            get => (context, log) =>
            {
                JobExcuteFinishEventArgs jeea = new JobExcuteFinishEventArgs();
                var appRuntime = JobServer.Instance.AppRunTime;

                // The value returned by Restart becomes the job's success flag.
                var success = Plugin.Machine.MachineServer.GetInstance().Restart();
                jeea.IsSuccess = success;

                return jeea;
            };
        }
    }
}
