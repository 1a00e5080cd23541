using System;
using System.Collections.Generic;
using Quartz;
using Quartz.Impl;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// Quartz调度助手: 一个进程内调度器,任务和触发器都以任务ID为键,执行策略为Cron表达式
    /// </summary>
    public static class QuartzHelper
    {
        private static readonly object syncObj = new object();
        private static IScheduler scheduler;

        /// <summary>
        /// 当前调度器,关闭后再次使用时重新创建
        /// </summary>
        private static IScheduler Scheduler
        {
            get
            {
                lock (syncObj)
                {
                    if (scheduler == null || scheduler.IsShutdown)
                    {
                        scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
                    }
                    return scheduler;
                }
            }
        }

        /// <summary>
        /// 启动调度
        /// </summary>
        public static void Start()
        {
            Scheduler.Start().GetAwaiter().GetResult();
        }

        /// <summary>
        /// 关闭调度
        /// </summary>
        public static void Shutdown(bool waitForJobsToComplete)
        {
            lock (syncObj)
            {
                if (scheduler != null && !scheduler.IsShutdown)
                {
                    scheduler.Shutdown(waitForJobsToComplete).GetAwaiter().GetResult();
                }
                scheduler = null;
            }
        }

        /// <summary>
        /// 添加任务,返回首次执行时间
        /// </summary>
        public static DateTimeOffset AddJob(Type jobType, string jobId, string cronExpression)
        {
            var job = JobBuilder.Create(jobType).WithIdentity(jobId).Build();
            var trigger = TriggerBuilder.Create().WithIdentity(jobId).ForJob(job).WithCronSchedule(cronExpression).Build();
            return Scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 删除任务及其触发器
        /// </summary>
        public static bool DeleteJob(string jobId)
        {
            return Scheduler.DeleteJob(new JobKey(jobId)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 立即执行一次
        /// </summary>
        public static void TriggerJob(string jobId)
        {
            Scheduler.TriggerJob(new JobKey(jobId)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 获取任务,不存在时为null
        /// </summary>
        public static IJobDetail GetJob(string jobId)
        {
            return Scheduler.GetJobDetail(new JobKey(jobId)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 按Cron表达式计算接下来count次的执行时间
        /// </summary>
        public static List<DateTimeOffset> GetNextExcuteTime(string cronExpression, int count)
        {
            var result = new List<DateTimeOffset>();
            var cron = new CronExpression(cronExpression);
            DateTimeOffset? time = DateTimeOffset.Now;
            for (int i = 0; i < count; i++)
            {
                time = cron.GetNextValidTimeAfter(time.Value);
                if (!time.HasValue)
                {
                    break;
                }
                result.Add(time.Value.ToLocalTime());
            }
            return result;
        }
    }
}
