/*
 * Runs the jobs listed in the Sys_JobScheduler table through the shared JobServer, and exposes RPC
 * methods to manage those rows and read their run logs. Start registers the service for RPC and
 * starts Quartz. A background task then loads every row, matches each row's JobType_Str to a
 * plugin BaseJob type by full name and schedules the enabled ones. It writes each row's state,
 * message, next run time and restart flag back to the table. Each finished run that JobServer
 * reports is added to Sys_JobSchedulerExcuteLog, copied onto the row's run times and raised again
 * through this service's own event.
 */
using log4net;

using Newtonsoft.Json.Linq;

using Quartz;
using Quartz.Spi;

using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Helper.WebHelper;
using SCADA.CommonLib.Scheduler;
using SCADA.CommonLib.Service;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Core.SystemJob
{
    [DisplayName("任务调度服务")]
    [Description("提供任务调度服务")]
    public class JobService : BaseService
    {
        /// <summary>
        /// Set by the Instance getter or by the constructor; the static helpers read it directly,
        /// so Instance must have been read before they are called.
        /// </summary>
        private static JobService _Instance;

        /// <summary>
        /// Created on first use by the Sys_JobScheduler property, with ID as key column.
        /// </summary>
        private ITable _sys_JobScheduler;

        private ITable _sys_JobSchedulerExcuteLog;

        /// <summary>
        /// Creates the service on first read and returns the same object afterwards.
        /// </summary>
        public static JobService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new JobService();
                }

                return _Instance;
            }
        }

        public override Type ConfigType => null;

        /// <summary>
        /// If LocalAppDB is null this yields null and nothing is cached, so creation is tried again
        /// on the next access.
        /// </summary>
        private ITable Sys_JobScheduler => _sys_JobScheduler ?? (_sys_JobScheduler = AppRuntime.RuntimeInfo.LocalAppDB?.CreateTable("ID", "Sys_JobScheduler"));

        public ITable Sys_JobSchedulerExcuteLog => _sys_JobSchedulerExcuteLog ?? (_sys_JobSchedulerExcuteLog = AppRuntime.RuntimeInfo.LocalAppDB?.CreateTable("ID", "Sys_JobSchedulerExcuteLog"));

        public override ObservableObject ServiceConfig { get; set; }

        /// <summary>
        /// Captured when the service is constructed; both instance and static members schedule
        /// through this same server.
        /// </summary>
        private JobServer JobServer { get; } = JobServer.Instance;

        private JobService()
        {
            if (_Instance == null)
            {
                _Instance = this;
            }
        }

        /// <summary>
        /// Schedules the job, then stores its parameter object under the job key string. The
        /// indexer replaces any parameter already stored for that key, while StartJob's TryAdd
        /// keeps an existing one. An empty para gives a default-constructed parameter; otherwise
        /// the JSON is deserialized into the job's parameter type.
        /// </summary>
        public static DateTimeOffset? AddJob(Type jobType, string jobid, string excutepolicy, string para)
        {
            var datetimeoffset = _Instance.JobServer.AddJob(jobType, jobid, excutepolicy);
            var jobKey = _Instance.JobServer.GetJob(jobid);
            // A throwaway job instance is built only to read JobParameterType, so the job type
            // needs a public parameterless constructor.
            var ptype = (Type)ReflectionHelper.GetValueByPath(Activator.CreateInstance(jobType), "JobParameterType");
            if (ptype != null)
            {
                if (string.IsNullOrEmpty(para))
                {
                    _Instance.JobServer.JobParameters[jobKey.Key.ToString()] = Activator.CreateInstance(ptype);
                }
                else
                {
                    _Instance.JobServer.JobParameters[jobKey.Key.ToString()] = para.JsonDeserialize(ptype);
                }
            }
            else
            {
                // TryAdd with null leaves any existing entry for this key unchanged.
                _Instance.JobServer.JobParameters.TryAdd(jobKey.Key.ToString(), null);
            }
            return datetimeoffset;
        }

        public static void TriggerJob(string jobId)
        {
            _Instance.JobServer.TriggerJob(jobId);
        }

        public static void DeleteJob(string jobId)
        {
            _Instance.JobServer.DeleteJob(jobId);
        }

        public static bool ExistsJob(string jobId)
        {
            return _Instance.JobServer.ExistsJob(jobId);
        }

        /// <summary>
        /// Returns true before any job is loaded; errors in the background load are only logged.
        /// </summary>
        public override bool Start()
        {
            base.Start();
            RpcService.GetInstance().Regiseter(this);
            QuartzHelper.Start();
            JobServer.AppRunTime = AppRuntime;
            Task.Run(() =>
            {
                try
                {
                    // Plugin types are keyed by full name so they can be looked up with
                    // JobType_Str; two plugin types with the same full name make ToDictionary
                    // throw, and the catch below logs it.
                    var jobSchedulers = Sys_JobScheduler.GetData()?.DtToList<Sys_JobScheduler>();

                    var types = AppRuntime.ServiceHost.GetPluginTypes<BaseJob>().ToDictionary(t => t.FullName, t => t);
                    // Removes previously scheduled jobs so a second Start does not schedule each
                    // row twice.
                    JobServer.ClearJob();
                    // Stop unsubscribes, which keeps a single handler attached across restarts.
                    JobServer.JobExcuteFinish += JobServer_JobExcuteFinish;
                    foreach (var jobScheduler in jobSchedulers)
                    {
                        StartJob(types, jobScheduler);
                    }
                    // Writes back only the four columns that StartJob may have changed in memory,
                    // matching rows by ID.
                    Sys_JobScheduler.DataBase.Update(jobSchedulers, t => new
                    {
                        t.JobMessage_Str,
                        t.NextExcuteTime_Dt,
                        t.JobState_Str,
                        t.NeedRestart_Bit
                    }, "Sys_JobScheduler", "ID");
                }
                catch (Exception e)
                {
                    // When the local database is a BaseDB, its connection string is logged before
                    // the exception.
                    if (AppRuntime.RuntimeInfo.LocalAppDB is BaseDB db)
                    {
                        Log.Error("Job 获取失败,1 " + db.ConnectionString);
                    }
                    Log.Error(e);
                }
            });
            return true;
        }

        /// <summary>
        /// Leads each row to one of three outcomes. Enabled with a known type and no exception
        /// means scheduled, state 启动成功, message cleared. A disabled row gets 未启动. An unknown type
        /// or a thrown exception gets 启动失败. On failure the row keeps its previous NeedRestart_Bit
        /// and NextExcuteTime_Dt.
        /// </summary>
        private void StartJob(Dictionary<string, Type> jobTypes, Sys_JobScheduler job)
        {
            string message = "";
            string state = "";
            // IsEnable_Bit is nullable, so both null and false count as disabled.
            if (job.IsEnable_Bit == true)
            {
                if (jobTypes.TryGetValue(job.JobType_Str, out var jobType))
                {
                    try
                    {
                        var dtoffset = JobServer.AddJob(jobType, job.ID.ToString(), job.ExcutePolicy_Str);
                        if (dtoffset.HasValue)
                        {
                            // Stored as local time; when AddJob returns null, the earlier next run
                            // time stays on the row.
                            job.NextExcuteTime_Dt = dtoffset.Value.LocalDateTime;
                        }
                        job.JobState_Str = "启动成功";
                        job.JobMessage_Str = "";
                        job.NeedRestart_Bit = false;
                        Log.Info($"Job:{job.JobName_Str}({job.JobType_Str}) 启动成功,下次执行时间是:{dtoffset?.LocalDateTime}");
                        var jobKey = JobServer.GetJob(job.ID.ToString());
                        var ptype = (Type)ReflectionHelper.GetValueByPath(Activator.CreateInstance(jobType), "JobParameterType");
                        if (ptype != null)
                        {
                            if (string.IsNullOrEmpty(job.JobParameter_Str))
                            {
                                // TryAdd keeps any parameter already stored under this key instead
                                // of replacing it.
                                JobServer.JobParameters.TryAdd(jobKey.Key.ToString(), Activator.CreateInstance(ptype));
                            }
                            else
                            {
                                JobServer.JobParameters.TryAdd(jobKey.Key.ToString(), job.JobParameter_Str.JsonDeserialize(ptype));
                            }
                        }
                        else
                        {
                            JobServer.JobParameters.TryAdd(jobKey.Key.ToString(), null);
                        }
                        if (job.TriggerWhenStart_bit == true)
                        {
                            // Fired only after the parameter entry for the key has been added.
                            TriggerJob(job.ID.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        message = $"{ex}";
                        state = "启动失败";
                    }
                }
                else
                {
                    message = job.JobType_Str + " 没有找到该类型";
                    state = "启动失败";
                }
            }
            else
            {
                message = job.JobType_Str + " 任务被禁用";
                state = "未启动";
            }
            // A non-empty message is the only sign of a failed branch, and it overrides the state
            // with the branch's text.
            if (!string.IsNullOrEmpty(message))
            {
                job.JobMessage_Str = message;
                job.JobState_Str = state;
                Log.Error($"Job:{job.JobName_Str}({job.JobType_Str}) 启动失败,错误消息:{message}");
            }
        }

        /// <summary>
        /// Raised after the log row and the scheduler row have been written, with the JobServer's
        /// sender and arguments.
        /// </summary>
        public event EventHandler<JobExcuteFinishEventArgs> JobExcuteFinish;

        /// <summary>
        /// Adds one log row per run, then updates the scheduler row with a string filter on ID.
        /// NextExcuteTime_Dt is written only when the run reports a value, so a null leaves the
        /// last known time in place.
        /// </summary>
        private void JobServer_JobExcuteFinish(object sender, JobExcuteFinishEventArgs e)
        {
            Sys_JobSchedulerExcuteLog.Insert(new[] { new UpdateItem("JobId_Int", e.JobId),
                 new UpdateItem("JobType_Str", e.JobType),
                 new UpdateItem("ElapsedTime_Dec", e.ElapsedTime),
                 new UpdateItem("ExcuteStartTime_Dt", e.ExcuteStartTime),
                 new UpdateItem("ExcuteFinishTime_Dt", e.ExcuteFinishTime),
                 new UpdateItem("NextExcuteTime_Dt", e.NextExcuteTime),
                 new UpdateItem("ExcuteResult_Bit", e.IsSuccess),
                 new UpdateItem("Message_Str", e.ExcuteMsg)
            } );
            Log.Info($"job:{e.JobId}({e.JobType}) 执行完成,最后一次执行时间是:{e.ExcuteStartTime},下次执行时间是:{e.NextExcuteTime}");
            if (e.NextExcuteTime.HasValue)
            {
                Sys_JobScheduler.Update($"ID={e.JobId}", new[] { new UpdateItem("LastExcuteTime_Dt", e.ExcuteStartTime), new UpdateItem("NextExcuteTime_Dt", e.NextExcuteTime) });
            }
            else
            {
                Sys_JobScheduler.Update($"ID={e.JobId}", new[] { new UpdateItem("LastExcuteTime_Dt", e.ExcuteStartTime) });
            }
            JobExcuteFinish?.Invoke(sender, e);
        }

        /// <summary>
        /// Stop unsubscribes again; removing an absent handler does nothing. Start subscribes once
        /// more.
        /// </summary>
        public override bool Restart()
        {
            JobServer.JobExcuteFinish -= JobServer_JobExcuteFinish;
            Stop();
            Start();
            return true;
        }

        public override bool Stop()
        {
            JobServer.JobExcuteFinish -= JobServer_JobExcuteFinish;
            JobServer.ClearJob();
            QuartzHelper.Shutdown(false);
            return base.Stop();
        }

        #region 调度管理服务

        /// <summary>
        /// Builds the management page from an empty template row whose JobTypeSrc lists the plugin
        /// BaseJob types.
        /// </summary>
        public CommonQueryPage GetJobQueryPage()
        {
            var job = new Sys_JobScheduler { JobTypeSrc = AppRuntime.ServiceHost.GetPluginTypes<BaseJob>().GetClassDescriptions() }; ;
            var query = CommonQueryPage.CreatePage(new JobQuery(), job);
            query.PageConfig.PageTitle = "任务调度";
            query.PageConfig.CanAddNew = true;
            query.PageConfig.CanDelete = true;
            query.PageConfig.CanEdit = true;
            return query;
        }

        public RpcResponse<List<Sys_JobScheduler>> GetJobInfo(JobQuery jobQuery)
        {
            jobQuery.SourceTable = Sys_JobScheduler as BaseTable;
            // Blocks the calling thread until the async query finishes.
            return jobQuery.Query<Sys_JobScheduler>().GetAwaiter().GetResult();
        }

        public RpcResponse<bool> DeleteJob(List<Sys_JobScheduler> jobs)
        {
            // Returns true when at least one row was deleted.
            return (AppRuntime.RuntimeInfo.LocalAppDB as BaseDB).BatchDelete(jobs, t => new { ID = t.ID }) > 0;
        }

        /// <summary>
        /// An empty Error means the row passed validation. ID 0 marks a new row, which is inserted.
        /// Otherwise only the listed user-editable columns are updated, so state, message and run
        /// times are left alone. Only the table is written; JobServer is not called.
        /// </summary>
        public RpcResponse<ExecuteResult> EidtJob(Sys_JobScheduler job)
        {
            var error = job.Error;
            if (string.IsNullOrEmpty(error))
            {
                if (job.ID == 0)
                {
                    return AppRuntime.RuntimeInfo.LocalAppDB.Insert(job);
                }
                else
                {
                    return AppRuntime.RuntimeInfo.LocalAppDB.Update(new List<Sys_JobScheduler>() { job }, t => new
                    {
                        t.JobName_Str,
                        t.JobType_Str,
                        t.ExcutePolicy_Str,
                        t.JobParameter_Str,
                        t.JobDescribe_Str,
                        t.IsEnable_Bit,
                        t.TriggerWhenStart_bit
                    });
                }
            }
            else
            {
                return new ExecuteResult() { IsSucceed = false, ErrorMessage = error };
            }
        }

        /// <summary>
        /// Reports success without checking whether the job exists.
        /// </summary>
        public RpcResponse<ExecuteResult> TriggerJob(Sys_JobScheduler job)
        {
            TriggerJob(job.ID.ToString());
            return new ExecuteResult() { IsSucceed = true };
        }

        public CommonQueryPage GetJobExcuteQueryPage()
        {
            var query = new JobExcuteLogQuery();
            query.JobNameSrc = Sys_JobScheduler.GetData<Sys_JobScheduler>();
            query.CreateTime = new DateRange(Schedual.Instance);
            query.CreateTime.TimeInterval = DateRangeInterval.CurrentDay;
            // Replaces the value set just before, so the log page opens on the current month.
            query.CreateTime.TimeInterval = DateRangeInterval.ThisMonth;
            var page = CommonQueryPage.CreatePage(query, new Sys_JobSchedulerExcuteLog());
            page.PageConfig.PageTitle = "调度记录";
            page.PageConfig.CanAddNew = false;
            page.PageConfig.CanDelete = false;
            page.PageConfig.CanEdit = false;
            return page;
        }

        public RpcResponse<QueryResult<Sys_JobSchedulerExcuteLog>> GetJobSchedulerExcuteLog(JobExcuteLogQuery jobExcuteLogQuery)
        {
            jobExcuteLogQuery.SourceTable = Sys_JobSchedulerExcuteLog as BaseTable;
            // Blocks the calling thread until the async query finishes.
            return jobExcuteLogQuery.GetQueryResult<Sys_JobSchedulerExcuteLog>().GetAwaiter().GetResult();
        }

        #endregion 调度管理服务

        /// <summary>
        /// RPC entry point for Restart, which always returns true.
        /// </summary>
        public RpcResponse<bool> RestartJobService()
        {
            return Restart();
        }
    }
}
