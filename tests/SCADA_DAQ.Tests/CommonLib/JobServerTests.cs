using Quartz;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Scheduler;
using System;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.CommonLib
{
    public class ProbeJob : BaseJob
    {
        // A cron far in the future: the job only runs when triggered.
        public override string ExcutePolicy => "0 0 0 1 1 ? 2099";

        public override string JobName => "探测任务";

        protected override Func<IJobExecutionContext, log4net.ILog, JobExcuteFinishEventArgs> ExcuteHandler =>
            (context, log) => new JobExcuteFinishEventArgs() { IsSuccess = true, ExcuteMsg = "done " + context.JobDetail.Key.Name };
    }

    public class JobServerTests
    {
        [Fact]
        public void AddTriggerGetDeleteRaisesFinishEvent()
        {
            var jobId = "probe-" + Guid.NewGuid().ToString("N");
            JobExcuteFinishEventArgs finished = null;
            var done = new ManualResetEventSlim();
            EventHandler<JobExcuteFinishEventArgs> handler = (s, e) =>
            {
                if (e.JobId == jobId) { finished = e; done.Set(); }
            };
            QuartzHelper.Start();
            JobServer.Instance.JobExcuteFinish += handler;
            try
            {
                var first = JobServer.Instance.AddJob(typeof(ProbeJob), jobId, new ProbeJob().ExcutePolicy);
                Assert.Equal(2099, first.Value.Year);
                Assert.Null(JobServer.Instance.AddJob(typeof(ProbeJob), jobId, new ProbeJob().ExcutePolicy));
                Assert.Equal(typeof(ProbeJob), JobServer.Instance.GetJob(jobId).JobType);

                JobServer.Instance.TriggerJob(jobId);
                Assert.True(done.Wait(10000));
                Assert.True(finished.IsSuccess);
                Assert.Equal("done " + jobId, finished.ExcuteMsg);
                Assert.Equal(typeof(ProbeJob).FullName, finished.JobType);

                // The finish event is raised inside the job, before Quartz retires the one-shot
                // trigger of TriggerJob; deleting while it is retired races inside Quartz.
                Thread.Sleep(300);
                JobServer.Instance.DeleteJob(jobId);
                Assert.Null(JobServer.Instance.GetJob(jobId));
                Assert.False(JobServer.Instance.ExistsJob(jobId));
            }
            finally
            {
                JobServer.Instance.JobExcuteFinish -= handler;
                QuartzHelper.Shutdown(false);
            }
        }

        [Fact]
        public void NextExecutionTimesFollowTheCron()
        {
            var times = QuartzHelper.GetNextExcuteTime("0 0/5 * * * ?", 3);
            Assert.Equal(3, times.Count);
            Assert.All(times, t => Assert.Equal(0, t.Minute % 5));
            Assert.Equal(TimeSpan.FromMinutes(5), times[1] - times[0]);
        }
    }
}
