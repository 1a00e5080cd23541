/*
 * Process-wide registry around QuartzHelper. It schedules job types under an id and remembers
 * which ids it added, so each id is scheduled once; it can also trigger, look up, delete or clear
 * jobs. Jobs derived from BaseJob report completion back through Instance, and OnJobExcueFinish
 * relays each report to JobExcuteFinish subscribers. JobParameters is a shared keyed store that
 * ClearJob empties together with the scheduled jobs.
 */
using System;
using System.Collections.Generic;
using Quartz;
using Quartz.Impl;
using Quartz.Simpl;
using System.Management;
using System.Collections.Concurrent;
using SCADA.CommonLib.Helper;

namespace SCADA.CommonLib.Scheduler
{
    /// <summary>
    /// JobServier
    /// </summary>
    public class JobServer
    {
        private static JobServer _Instance { get; set; }

        public static JobServer Instance
        {
            get
            {
                // Created on first access; BaseJob reaches this same instance when it reports a
                // finished run.
                if (_Instance == null)
                {
                    _Instance = new JobServer();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// 工作完成
        /// </summary>
        public event EventHandler<JobExcuteFinishEventArgs> JobExcuteFinish;

        /// <summary>
        /// 任务列表
        /// </summary>
        private Dictionary<string, string> jobs = new Dictionary<string, string>();

        public IApp AppRunTime { get; set; }
        /// <summary>
        /// 任务参数
        /// </summary>
        public ConcurrentDictionary<string, object> JobParameters = new ConcurrentDictionary<string, object>();

        public DateTimeOffset? AddJob(BaseJob scheduler)
        {
            // Only the job's type and ExcutePolicy are used, with the type's full name as the id.
            // A second instance of the same job class is therefore ignored and returns null.
            return this.AddJob(scheduler.GetType(), scheduler.GetType().FullName, scheduler.ExcutePolicy);
        }

        public DateTimeOffset? AddJob(Type jobType, string jobid,  string excutepolicy)
        {
            // Ids already added through this server are skipped and yield null; otherwise the
            // value from QuartzHelper.AddJob is returned.
            if (!this.jobs.ContainsKey(jobid))
            {
                DateTimeOffset dt = QuartzHelper.AddJob(jobType, jobid, excutepolicy);
                this.jobs.Add(jobid, jobid);
                return dt;
            }

            return null;
        }

        public bool ExistsJob(string jobId)
        {
            return this.jobs.ContainsKey(jobId);
        }

        public void ClearJob()
        {
            foreach (var item in jobs)
            {
                // Only ids added through this server are deleted from the scheduler; jobs added to
                // QuartzHelper elsewhere stay.
                QuartzHelper.DeleteJob(item.Key);
            }
            JobParameters.Clear();
            jobs.Clear();
        }

        /// <summary>
        /// 立即执行
        /// </summary>
        /// <param name="jobId"></param>
        public void TriggerJob(string jobId)
        {
            QuartzHelper.TriggerJob(jobId);
        }

        public void DeleteJob(string jobId)
        {
            // The scheduler delete runs even for ids this server never tracked; the local entry is
            // removed only if it is present.
            QuartzHelper.DeleteJob(jobId);
            if (this.jobs.ContainsKey(jobId))
            {
                this.jobs.Remove(jobId);
            }
        }

        public IJobDetail GetJob(string jobId)
        {
            return QuartzHelper.GetJob(jobId);
        }

        public Helper.WebHelper.CommonQueryPage GetQueryPage()
        {
            return new Helper.WebHelper.CommonQueryPage();
        }

        #region 事件

        /// <summary>
        /// 事件
        /// </summary>
        /// <param name="eventArgs"></param>
        internal void OnJobExcueFinish(JobExcuteFinishEventArgs eventArgs)
        {
            // Raised with a null sender, so handlers identify the job by JobType and JobId in the
            // arguments.
            JobExcuteFinish?.Invoke(null, eventArgs);
        }

        #endregion
    }
}
