/*
 * Records this application's run sessions in a local database and turns them into per-day
 * running-time totals. Start registers the service for RPC, opens three tables, inserts a fresh
 * session row in the background through AppStart, and schedules StatisticsRunTime. Each tick keeps
 * the session row alive, splits session time from startTime to now into days, updates or inserts
 * the daily rows, and appends a resource and output snapshot. AppExit closes the session row, and
 * the query-page methods expose the session and snapshot records.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CommonQueryPage = SCADA.CommonLib.Helper.WebHelper.CommonQueryPage;

namespace SCADA_DAQ.Plugin.Core.SystemStatictisitc
{
    [DisplayName("系统运行统计")]
    public class SystemStaticticsService : BaseService<SystemStaticticsConfig>
    {
        /// <summary>
        /// 产量统计项目
        /// </summary>
        public static AutoSaveParameterItem<int> TotalOutputPcs { get; set; } = AutoSaveParameterItem.Create<int>("App.TotalOutputPcs", 0, false);
        /// <summary>
        /// 产量统计项目
        /// </summary>
        public static AutoSaveParameterItem<decimal> TotalOutputQty { get; set; } = AutoSaveParameterItem.Create<decimal>("App.TotalOutputQty", 0, false);


        /// <summary>
        /// 用户呢log
        /// </summary>
        public ITable Sys_User_Session { get; set; }

        private ITable SysApp_DayStatistics
        {
            get;set;
        }
        private ITable Sys_LocalRunReport
        {
            get; set;
        }

        /// <summary>
        /// Set only once startTime has been read from the newest stored daily row; until then each
        /// tick works out startTime again.
        /// </summary>
        bool inited = false;
        /// <summary>
        /// Start of the range still to be counted; after each insert it moves to the start of the
        /// last inserted day, so that day is recomputed on the next tick.
        /// </summary>
        DateTime startTime = DateTime.Now;
        /// <summary>
        /// GroupName_Str value that separates these running-time rows from any other statistics
        /// kept in the same table.
        /// </summary>
        string StatisticsFlag { get; set; } = "Run Time";
        /// <summary>
        /// ID of this run's session row; 0 means it has not been found yet, which triggers another
        /// lookup on the next tick.
        /// </summary>
        long dbSessionId = 0;

        public SystemStaticticsService(SystemStaticticsConfig config) : base(config)
        {
        }

        public override bool Start()
        {
            if (!IsRunning)
            {
                RpcService.GetInstance().Regiseter(this);

                // Each table is keyed by ID and named after its property, so these property names
                // are also the table names in the local database.
                Sys_LocalRunReport = AppRuntime.RuntimeInfo.LocalAppDB.CreateTable("ID", nameof(Sys_LocalRunReport));
                SysApp_DayStatistics = AppRuntime.RuntimeInfo.LocalAppDB.CreateTable("ID", nameof(SysApp_DayStatistics));
                Sys_User_Session = AppRuntime.RuntimeInfo.LocalAppDB.CreateTable("ID", nameof(Sys_User_Session));
                // The session row is inserted off the calling thread; if a tick runs before the
                // row exists, GetSessionId finds nothing and tries again later.
                Task.Run(new Action(AppStart));
                // UpdateInterval is in seconds, converted to milliseconds with a floor of 30
                // seconds: 10 gives 30 000 and 120 gives 120 000.
                CreateTask(StatisticsRunTime, 1000 * Math.Max(Config.UpdateInterval, 30), 10 * 1000, true, nameof(StatisticsRunTime));

                return base.Start();
            }
            return false;
        }

        /// <summary>
        /// 根据时间获取session
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public List<RunLogModel> GetSession(DateTime startTime, DateTime endTime)
        {
            // Matches sessions that overlap the range in any of three ways: created inside it,
            // last seen inside it, or spanning it entirely. Both bounds are formatted to whole
            // seconds and written into the filter text.
            return DataTableHelper.DtToList<RunLogModel>(Sys_User_Session.GetData($"(CreateTime_Dt between '{DateTimeHelper.Format(startTime, "yyyy-MM-dd HH:mm:ss")}' and '{DateTimeHelper.Format(endTime, "yyyy-MM-dd HH:mm:ss")}') OR (LastOnLineTime_Dt between '{DateTimeHelper.Format(startTime, "yyyy-MM-dd HH:mm:ss")}' and '{DateTimeHelper.Format(endTime, "yyyy-MM-dd HH:mm:ss")}') OR (CreateTime_Dt <= '{DateTimeHelper.Format(startTime, "yyyy-MM-dd HH:mm:ss")}' and LastOnLineTime_Dt>='{DateTimeHelper.Format(endTime, "yyyy-MM-dd HH:mm:ss")}') "), true);
        }

        /// <summary>
        /// 统计运行时间
        /// </summary>
        public void StatisticsRunTime()
        {
            var appRuntime = AppRuntime;
            if (dbSessionId == 0)
            {
                GetSessionId();
            }
            //【1】保活
            Sys_User_Session?.Update($"ID={dbSessionId}", new UpdateItem("LastOnLineTime_Dt", DateTime.Now));
            // Selects this product's running-time rows; it is reused below as the base filter for
            // the check on an existing day.
            var wherei = $"AppName_Str='{appRuntime.RuntimeInfo.ProductId}' AND GroupName_Str='{StatisticsFlag}'";
            // The keep-alive update above runs before this guard because it needs only the session
            // table.
            if (SysApp_DayStatistics == null || Sys_User_Session == null)
            {
                return;
            }
            //【2】初始化
            if (!inited)
            {
                if (SysApp_DayStatistics != null && SysApp_DayStatistics.Exist(wherei))
                {
                    // Resumes from the newest stored day start, so after a restart that day is
                    // counted again rather than starting from scratch.
                    var ret = SysApp_DayStatistics.GetTopOne(wherei, "DayStartTime_Dt", $"DayStartTime_Dt desc");
                    if (DateTime.TryParse($"{ret.ReturnValue}", out startTime))
                    {
                        inited = true;
                    }
                }
                else
                {
                    // With no stored rows, counting starts at the earliest session creation, and a
                    // result that is not a DateTime falls back to now. inited stays false on this
                    // branch, so the lookup repeats until a daily row exists.
                    startTime = Sys_User_Session?.GetTopOne($"1=1", "CreateTime_Dt", $"CreateTime_Dt asc").ReturnValue as DateTime? ?? DateTime.Now;
                }
            }

            //【3】获取Session记录
            var store = GetSession(startTime, DateTime.Now.AddDays(1));

            //【4】按日期分组
            var timeSection = DateTimeHelper.GetDays(startTime, DateTime.Now);
            var statisticsLogs = new List<SysApp_DayStatistics>();
            foreach (var item in timeSection)
            {
                //【1】最后的终止时间
                var DayEndTime_Dt = item.EndTime;
                //【2】获取在统计区间内的记录，并限定在区间范围内
                var itemlogs = store.Where(t => ((t.StartTime >= item.StartTime && t.StartTime < item.EndTime) || (t.LastOnLineTime >= item.StartTime && t.LastOnLineTime < item.EndTime) || (t.StartTime < item.StartTime && t.LastOnLineTime > item.EndTime))).Select(t => new RunLogModel() { StartTime = t.StartTime, LastOnLineTime = t.LastOnLineTime }).ToList();
                // Clips each copied session to the day's bounds; the Select above made copies, so
                // store keeps its original times for later days. Example: a session from 23:00 to
                // 01:30 adds 3600 s to the first day and 5400 s to the next.
                foreach (var log in itemlogs)
                {
                    if (log.StartTime < item.StartTime)
                    {
                        log.StartTime = item.StartTime;
                    }
                    if (log.LastOnLineTime > item.EndTime)
                    {
                        log.LastOnLineTime = item.EndTime;
                    }
                }
                //【3】统计时间
                var itemvalue = itemlogs.Sum(t => (t.LastOnLineTime.Value - t.StartTime).TotalSeconds);

                // Value_Dec holds the day's running seconds, and Day_Str is derived from the
                // section's TimeFlag.
                statisticsLogs.Add(new SysApp_DayStatistics()
                {
                    AppName_Str = AppRuntime.RuntimeInfo.ProductId,
                    Source_Str = AppRuntime.RuntimeInfo.ComputerId,
                    GroupName_Str = StatisticsFlag,
                    Day_Str = DateTimeHelper.FormatToDate(item.TimeFlag),
                    Value_Dec = (decimal)itemvalue,
                    DayStartTime_Dt = item.StartTime,
                    DayEndTime_Dt = item.EndTime
                });
            }
            //【5】数据保存
            if (statisticsLogs.Count > 0)
            {
                //【1】结束数据可以替换最近一天的数据
                SysApp_DayStatistics end = statisticsLogs[0];
                // Narrows the product filter to the first section's day to see whether a row for
                // that day was already saved.
                var wherei2 = wherei + $" AND Day_Str='{end.Day_Str}'";
                if (SysApp_DayStatistics != null && SysApp_DayStatistics.Exist(wherei2))
                {
                    // An existing row only has its total overwritten, and the entry is removed
                    // from the list so it is not inserted a second time.
                    SysApp_DayStatistics?.Update(wherei2, new UpdateItem("Value_Dec", end.Value_Dec));
                    //前面的数据是已结束的时间
                    statisticsLogs.RemoveAt(0);
                }
                // If the already-saved day was the only section, nothing is inserted and startTime
                // stays unchanged. Otherwise the rows are inserted and startTime moves to the
                // start of the last inserted day, which later ticks update in place.
                if (statisticsLogs.Count > 0)
                {
                    //【2】插入新的数据
                    SysApp_DayStatistics?.Insert(statisticsLogs, t => new
                    {
                        t.Source_Str,
                        t.AppName_Str,
                        t.GroupName_Str,
                        t.Day_Str,
                        t.Value_Dec,
                        t.DayStartTime_Dt,
                        t.DayEndTime_Dt
                    });
                    //【3】下一次开始的时间为最后一天的时间
                    startTime = statisticsLogs.LastOrDefault().DayStartTime_Dt;
                }
            }

            {
                // Written on every tick that gets past the table guard, whatever happened to the
                // daily rows, with CPU, memory and both output counters for this session.
                LocalRunReportModel log = new LocalRunReportModel()
                {
                    SessionID = AppRuntime.RuntimeInfo.SessionId,
                    AppName = AppRuntime.RuntimeInfo.ProductId,
                    HostName = AppRuntime.RuntimeInfo.HostName,
                    CpuUseRate = AppRuntime.RuntimeInfo.CpuRate,
                    MemUsed = AppRuntime.RuntimeInfo.Memonry,
                    OutputPcs = TotalOutputPcs.Value,
                    OutputQty = TotalOutputQty.Value
                };
                Sys_LocalRunReport.Insert(log, t => new
                {
                    t.SessionID,
                    t.AppName,
                    t.HostName,
                    t.CpuUseRate,
                    t.MemUsed,
                    t.OutputPcs,
                    t.OutputQty
                },Sys_LocalRunReport.ID);
            }
        }

        /// <summary>
        /// Takes the most recently created session row for this run's SessionID; when none is
        /// found, dbSessionId keeps its previous value.
        /// </summary>
        void GetSessionId()
        {
            var datatable = Sys_User_Session?.GetTopOne($"SessionID_Str='{AppRuntime.RuntimeInfo.SessionId}'", "ID", $"CreateTime_Dt desc");
            if (datatable?.ReturnValue != null)
            {
                dbSessionId = (long)datatable.ReturnValue;
            }
        }

        public void AppStart()
        {
            try
            {
                // Removes session rows recorded under other machines' IDs, then disables every
                // enabled row, so the row inserted next is the enabled one.
                Sys_User_Session?.Delete($"MacAddr_Str<>'{AppRuntime.RuntimeInfo.ComputerId}'");
                Sys_User_Session?.Update($"IsEnable=1", new UpdateItem("IsEnable", false));
                Sys_User_Session?.Insert(
                    new UpdateItem("AppName_Str", AppRuntime.RuntimeInfo.ProductId),
                    new UpdateItem("VersionNumber_Str", AppRuntime.RuntimeInfo.UidVersion),
                    new UpdateItem("StartTime_Dt", DateTime.Now),
                    new UpdateItem("LastOnLineTime_Dt", DateTime.Now),
                    new UpdateItem("SessionID_Str", AppRuntime.RuntimeInfo.SessionId),
                    new UpdateItem("HostName_Str", Dns.GetHostName()),
                    new UpdateItem("IpAddr_Str", ""),
                    new UpdateItem("MacAddr_Str", AppRuntime.RuntimeInfo.ComputerId),
                    new UpdateItem("Remark_Str", $"App Start"),
                    new UpdateItem("IsEnable", true)
                    );
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
        /// <summary>
        /// Closes this run's session row by setting the final online time, disabling it and storing
        /// the exit message; any exception is swallowed so shutdown continues.
        /// </summary>
        public void AppExit(string exitMsg)
        {
            try
            {
                if (AppRuntime == null)
                {
                    return;
                }
                Sys_User_Session?.Update($"SessionID_Str='{AppRuntime.RuntimeInfo.SessionId}'",
                    new UpdateItem("LastOnLineTime_Dt", DateTime.Now),
                    new UpdateItem("IsEnable", false),
                    new UpdateItem("Remark_Str", $"App Stop By \r\n {exitMsg}"));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 获取查询表
        /// </summary>
        /// <returns></returns>
        public CommonQueryPage GetAppRunQueryPage()
        {
            // The default filter covers the current day; rows on this page can be deleted but not
            // added or edited.
            var page = CommonQueryPage.CreatePage<RunLogQueryModel, RunLogModel>(new RunLogQueryModel() { CreateTime = { TimeInterval = DateRangeInterval.ThisDay } }, new RunLogModel());
            page.PageConfig.PageTitle = "运行记录";
            page.PageConfig.CanAddNew = false;
            page.PageConfig.CanDelete = true;
            page.PageConfig.CanEdit = false;
            return page;
        }
        public QueryResult<RunLogModel> GetAppRunLog(RunLogQueryModel runLogQuery)
        {
            // Binds the query to the session table before running it, and Result blocks until the
            // query finishes.
            runLogQuery.SourceTable = Sys_User_Session as BaseTable;
            return runLogQuery.GetQueryResult<RunLogModel>().Result;
        }

        public RpcResponse<bool> DeleteAppRunLog(List<RunLogModel> runLogModels)
        {
            // Deletes by ID only; the bool converts implicitly into the response and is true when
            // at least one row was removed.
            var count = Sys_User_Session.DataBase.BatchDelete(runLogModels, t => new { t.ID }, Sys_User_Session.TableName);
            return count > 0;
        }

        public CommonQueryPage GetAppRunDetailQueryPage()
        {
            // Same current-day default as the run log page, but this page is fully read-only.
            var page = CommonQueryPage.CreatePage<LocalRunReportModelQuery, LocalRunReportModel>(new LocalRunReportModelQuery() { CreateTime = { TimeInterval = DateRangeInterval.ThisDay } }, new LocalRunReportModel());
            page.PageConfig.PageTitle = "运行记录明细";
            page.PageConfig.CanAddNew = false;
            page.PageConfig.CanDelete = false;
            page.PageConfig.CanEdit = false;
            return page;
        }
        public QueryResult<LocalRunReportModel> GetAppRunDetailLog(LocalRunReportModelQuery runLogQuery)
        {
            runLogQuery.SourceTable = Sys_LocalRunReport as BaseTable;
            return runLogQuery.GetQueryResult<LocalRunReportModel>().Result;
        }
    }
}
