/*
 * Scheduled job that deletes alarm log and device state records older than three months from the
 * alarm database and reports success.
 */
using Quartz;
using log4net;
using System;
using System.ComponentModel;
using SCADA.CommonLib.Scheduler;
using SCADA_DAQ.Plugin.Machine;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Data.DIL;

namespace SCADA_DAQ.Customer.Jobs
{
    /// <summary>
    /// 清理设备报警和运行记录表
    /// </summary>
    [DisplayName("清理设备报警和运行记录")]
    public class MachineRunStateClear : BaseJob
    {

        /// <summary>
        /// A Quartz cron expression with fields for seconds, minutes and hours. It fires at
        /// 12:00:00 every day.
        /// </summary>
        public override string ExcutePolicy { get { return "0 0 12 * * ?"; } }
        public override string JobName { get { return "FileClearJob"; } }
        public override Type JobParameterType { get; set; }
        protected override Func<IJobExecutionContext, ILog, JobExcuteFinishEventArgs> ExcuteHandler
        {
            get => (context, log) =>
            {
                JobExcuteFinishEventArgs jeea = new JobExcuteFinishEventArgs();
                IApp app = JobServer.Instance.AppRunTime;

                // Both tables are looked up by path in the alarm database. Through the
                // null-conditional chain, a missing app, runtime info, database or table skips
                // that table's delete instead of throwing.
                BaseTable baseAlarmLog = app?.RuntimeInfo?.AlarmDB?.GetValueByPath("Base_AlarmLog",false) as BaseTable;
                BaseTable baseDeviceStateResume = app?.RuntimeInfo?.AlarmDB?.GetValueByPath("Base_DeviceStateResume",false) as BaseTable;
                // Rows are compared by their CreateTime_Dt column against a cutoff of the current
                // time minus three months.
                baseAlarmLog?.DeleteOldData(DateTime.Now.AddMonths(-3), "CreateTime_Dt");
                baseDeviceStateResume?.DeleteOldData(DateTime.Now.AddMonths(-3), "CreateTime_Dt");

                // Success is reported even when neither table was found.
                jeea.IsSuccess = true;

                return jeea;
            };
        }
    }
}
