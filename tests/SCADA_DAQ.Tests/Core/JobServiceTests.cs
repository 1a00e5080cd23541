using Newtonsoft.Json.Linq;
using Quartz;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Scheduler;
using SCADA_DAQ.Plugin.Core.Service;
using SCADA_DAQ.Plugin.Core.SystemJob;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using static SCADA_DAQ.Tests.WatchDog.WatchDogFixture;

namespace SCADA_DAQ.Tests.Core
{
    /// <summary>A job with a parameter type; a run logs the Name of the parameter registered for it.</summary>
    public class ParameterJob : BaseJob
    {
        public class Para
        {
            private string name;
            // Filling the parameter is slow, so a run triggered before it is registered finds none.
            public string Name { get => name; set { Thread.Sleep(300); name = value; } }
        }
        public override string ExcutePolicy => "0 0 0 1 1 ? 2099";
        public override string JobName => "ParameterJob";
        public override Type JobParameterType { get; set; } = typeof(Para);
        protected override Func<IJobExecutionContext, log4net.ILog, JobExcuteFinishEventArgs> ExcuteHandler =>
            (context, log) => new JobExcuteFinishEventArgs() { IsSuccess = true, ExcuteMsg = JobServer.Instance.JobParameters.TryGetValue(context.JobDetail.Key.ToString(), out var p) ? (p as Para)?.Name : "no parameter" };
    }

    [Collection("Core")]
    public class JobServiceTests
    {
        private static long LogRows(BaseDB db) => Convert.ToInt64(db.SO.ExecuteScalar("select count(1) from Sys_JobSchedulerExcuteLog").ReturnValue);

        /// <summary>
        /// JobService schedules the shipped LogClearJob row, which runs at start and logs; the job RPCs; a restart
        /// logs each later run once; a job deleted by its ID can be scheduled again.
        /// </summary>
        [Fact]
        public void SchedulesRowsRunsLogClearJobAndJobRpcs()
        {
            using (var app = new CoreTestApp())
            {
                var db = (BaseDB)app.RuntimeInfo.LocalAppDB;
                db.SO.ExecuteNonQuery("UPDATE Sys_JobScheduler SET TriggerWhenStart_bit=1");
                var service = StartJobService(app);
                try
                {
                    Assert.True(WaitFor(() => LogRows(db) == 1, 5000));
                    var log = db.SO.ReadDataTable("select * from Sys_JobSchedulerExcuteLog").Rows[0];
                    Assert.Equal(typeof(LogClearJob).FullName, log["JobType_Str"]);
                    Assert.True(WaitFor(() => db.SO.ReadDataTable("select * from Sys_JobScheduler").Rows[0]["JobState_Str"] as string == "启动成功", 5000));
                    // The start-up write-back leaves LastExcuteTime_Dt alone: the row keeps the time of the run at start.
                    Assert.True(WaitFor(() => Equals(db.SO.ReadDataTable("select LastExcuteTime_Dt from Sys_JobScheduler").Rows[0][0], log["ExcuteStartTime_Dt"]), 5000));

                    Assert.Contains(typeof(LogClearJob).FullName, JToken.FromObject(CoreTestApp.Call("GetJobQueryPage").Data).ToString());
                    var jobs = JToken.FromObject(CoreTestApp.Call("GetJobInfo", new { }).Data);
                    long id = (long)jobs[0]["ID"];

                    Assert.True((bool)CoreTestApp.Call("RestartJobService").Data);
                    Assert.True(WaitFor(() => LogRows(db) == 2, 5000));
                    Assert.True(CoreTestApp.Call("TriggerJob", new { ID = id }).IsSucceed);
                    Assert.True(WaitFor(() => LogRows(db) == 3, 5000));
                    Thread.Sleep(300);
                    Assert.Equal(3, LogRows(db));
                    var logResponse = CoreTestApp.Call("GetJobSchedulerExcuteLog", new { });
                    Assert.True(logResponse.IsSucceed, $"{logResponse.Error?.Message}");
                    var logs = JToken.FromObject(logResponse.Data);
                    Assert.Equal(3, logs["Datas"].Count());

                    // The job screen's enable switch: off deletes the job by its ID, on adds and schedules it again.
                    JobService.DeleteJob(id.ToString());
                    Assert.False(JobService.ExistsJob(id.ToString()));
                    Assert.NotNull(JobService.AddJob(typeof(LogClearJob), id.ToString(), "0 0 12 * * ?", null));
                    JobService.TriggerJob(id.ToString());
                    Assert.True(WaitFor(() => LogRows(db) == 4, 5000));

                    var added = CoreTestApp.Call("EidtJob", new { JobName_Str = "second", JobType_Str = typeof(LogClearJob).FullName, ExcutePolicy_Str = "0 0 1 * * ?", IsEnable_Bit = false });
                    Assert.True(added.IsSucceed && added.Data != null, Newtonsoft.Json.JsonConvert.SerializeObject(added));
                    Assert.True(JToken.FromObject(added.Data).Value<bool>("IsSucceed"), JToken.FromObject(added.Data).ToString());
                    long second = Convert.ToInt64(db.SO.ExecuteScalar("select ID from Sys_JobScheduler where JobName_Str='second'").ReturnValue);
                    var deleted = CoreTestApp.Call("DeleteJob", (object)new[] { new { ID = second } });
                    Assert.True(deleted.Data is true, $"{second} {deleted.Error?.Message}");
                    Assert.Equal(1L, Convert.ToInt64(db.SO.ExecuteScalar("select count(1) from Sys_JobScheduler").ReturnValue));
                }
                finally
                {
                    service.Stop();
                }
            }
        }

        private static JobService StartJobService(CoreTestApp app)
        {
            // The host's plug-in types (JobService looks its job types up there); ServiceHost.Start itself would tie the
            // process-wide host to this test's database (its Sys_Service table is made once), which ServiceHostTests uses.
            app.ServiceHost = ServiceHost.Instance;
            ServiceHost.Instance.AppRuntime = app;
            typeof(ServiceHost).GetMethod("LoadAssembly", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ServiceHost.Instance, null);
            return CoreServices.Start(app, null, JobService.Instance);
        }

        /// <summary>A stored job that fires at start runs once and already sees its JobParameter_Str.</summary>
        [Fact]
        public void JobFiredAtStartSeesItsParameter()
        {
            using (var app = new CoreTestApp())
            {
                var db = (BaseDB)app.RuntimeInfo.LocalAppDB;
                db.SO.ExecuteNonQuery("DELETE FROM Sys_JobScheduler");
                db.SO.ExecuteNonQuery($"INSERT INTO Sys_JobScheduler (JobName_Str, JobType_Str, ExcutePolicy_Str, JobParameter_Str, TriggerWhenStart_bit, IsEnable_Bit) VALUES ('para', '{typeof(ParameterJob).FullName}', '0 0 0 1 1 ? 2099', '{{\"Name\":\"p1\"}}', 1, 1)");
                var service = StartJobService(app);
                try
                {
                    Assert.True(WaitFor(() => LogRows(db) == 1, 5000));
                    Assert.Equal("p1", db.SO.ExecuteScalar("select Message_Str from Sys_JobSchedulerExcuteLog").ReturnValue);
                }
                finally
                {
                    service.Stop();
                }
            }
        }
    }
}
