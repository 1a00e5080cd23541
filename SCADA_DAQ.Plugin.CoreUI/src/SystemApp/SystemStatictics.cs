/*
 * Singleton background service that tracks this application's sessions in Sys_User_Session and
 * rolls their durations up into per-day run-time rows of SysApp_DayStatistics. Start runs AppStart
 * on the thread pool, which clears other machines' sessions, disables old ones and inserts the
 * current one. Start then schedules UpdateLastOnLineTime as a heartbeat and StatisticsRunTime as
 * recurring named tasks. The static startTime, inited and dbSessionId carry progress between task
 * runs, and AppExit closes the session row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core.Data.DS;
using System.Windows;
using CommonLib = SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.CoreUI.SystemApp
{
    public class SystemStatictics : BaseService
    {
        #region 私有静态变量

        /// <summary>
        /// Single shared instance, set by the first constructor call and returned by Create.
        /// </summary>
        private static SystemStatictics systemStatictics;

        /// <summary>
        /// Static backing field, so every instance's DayFlag reads and writes the same value; the
        /// setter raises no notification.
        /// </summary>
        private static string _dayFlag;
        public string DayFlag
        {
            get => _dayFlag; set
            {
                if (value != _dayFlag)
                {
                    _dayFlag = value;
                }
            }
        }
        /// <summary>
        /// First day that StatisticsRunTime recomputes; it stays DateTime.MinValue until the first
        /// pass picks a real start.
        /// </summary>
        private static DateTime startTime = DateTime.MinValue;
        /// <summary>
        /// Becomes true only once a run-time row already exists; until then each pass re-reads the
        /// earliest session start.
        /// </summary>
        private static bool inited = false;
        #endregion

        #region 私有成员变量

        /// <summary>
        /// 数据库标记的sessionId
        /// </summary>
        private static long dbSessionId = 0;

        #endregion

        #region 属性
        /// <summary>
        /// Written as GroupName_Str and used in the lookup condition, so changing it starts a
        /// separate series of day rows.
        /// </summary>
        private string StatisticsFlag { get; set; } = "Run Time";
        #endregion

        #region 构造函数

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private SystemStatictics()
        {
            if (systemStatictics == null) systemStatictics = this;
        }

        #endregion

        #region 公共方法

        public static SystemStatictics Create()
        {
            if (systemStatictics == null)
            {
                systemStatictics = new SystemStatictics();
            }

            return systemStatictics;
        }


        /// <summary>
        /// 服务启动
        /// </summary>
        public override bool Start()
        {
            // A second Start while running schedules nothing and reports false.
            if (IsRunning)
            {
                return false;
            }

            // Not awaited, so the first heartbeat can run before the session row exists.
            // GetSessionId then finds nothing, dbSessionId stays 0 and the next heartbeat retries.
            Task.Run(() =>
            {
                AppStart();
            });
            //每分钟执行 更新 会话表的 最后一次时间 心跳检测
            CreateTask(UpdateLastOnLineTime, 1 * 60 * 1000, 10 * 1000, true, "UpdateLastTime");

            CreateTask(StatisticsRunTime, 30 * 1000, 15 * 1000, true, "StatisticsRunTime");
            return base.Start();
        }

        /// <summary>
        /// Returns sessions that overlap the window: created inside it, last online inside it, or
        /// spanning it entirely. Both bounds are formatted to whole seconds for the query text.
        /// </summary>
        public List<Sys_User_Session> GetSession(DateTime startTime, DateTime endTime)
        {
            return DataTableHelper.DtToList<Sys_User_Session>(Env.Sys_User_Session.GetData($"(CreateTime_Dt between '{DateTimeHelper.Format(startTime, "yyyy-MM-dd HH:mm:ss")}' and '{DateTimeHelper.Format(endTime, "yyyy-MM-dd HH:mm:ss")}') OR (LastOnLineTime_Dt between '{DateTimeHelper.Format(startTime, "yyyy-MM-dd HH:mm:ss")}' and '{DateTimeHelper.Format(endTime, "yyyy-MM-dd HH:mm:ss")}') OR (CreateTime_Dt <= '{DateTimeHelper.Format(startTime, "yyyy-MM-dd HH:mm:ss")}' and LastOnLineTime_Dt>='{DateTimeHelper.Format(endTime, "yyyy-MM-dd HH:mm:ss")}') ", null), true, null);

        }

        public void StatisticsRunTime()
        {
            // Does nothing unless the current WPF application implements IApp, whose ProductId
            // names the series.
            if (Application.Current is CommonLib.IApp application)
            {
                //统计应用的运行时长 按自然日统计
                string condition = $"AppName_Str='{application.RuntimeInfo.ProductId}' AND GroupName_Str='{StatisticsFlag}'";
                if (Env.SysApp_DayStatistics == null || Env.Sys_User_Session == null) return;
                if (!inited)
                {
                    if (Env.SysApp_DayStatistics != null && Env.SysApp_DayStatistics.Exist(condition))
                    {
                        // Resumes from the latest stored day rather than the day after it, so that
                        // possibly partial day is recomputed and updated below.
                        startTime = (DateTime)Env.SysApp_DayStatistics.GetTopOne(condition, nameof(SysApp_DayStatistics.DayStartTime_Dt), $"{nameof(SysApp_DayStatistics.DayStartTime_Dt)} desc");
                        inited = true;
                    }
                    else
                    {
                        // First run with no rows: start at the oldest session's creation time, or
                        // at now if there is none.
                        startTime = Env.Sys_User_Session?.GetTopOne("1=1", nameof(Sys_User_Session.CreateTime_Dt), $"{nameof(Sys_User_Session.CreateTime_Dt)} asc") as DateTime? ?? DateTime.Now;
                    }
                }
                // The query reaches one day past now, while GetDays below spans only startTime to
                // now.
                var sessions = GetSession(startTime, DateTime.Now.AddDays(1));
                var days = DateTimeHelper.GetDays(startTime, DateTime.Now);
                var temp = new List<SysApp_DayStatistics>();

                foreach (var item in days)
                {
                    // Sessions are copied into new objects so the clipping below does not alter
                    // the shared list that later days filter again.
                    var s = sessions.Where(t => (t.CreateTime_Dt >= item.StartTime && t.CreateTime_Dt < item.EndTime) ||
                                                (t.LastOnLineTime_Dt >= item.StartTime && t.LastOnLineTime_Dt < item.EndTime) ||
                                                (t.StartTime_Dt < item.StartTime && t.LastOnLineTime_Dt > item.EndTime))
                        .Select(t => new Sys_User_Session() { StartTime_Dt = t.StartTime_Dt, LastOnLineTime_Dt = t.LastOnLineTime_Dt }).ToList();

                    foreach (var session in s)
                    {
                        // Clip each session to the day. For example, a session from 22:00 on day 1
                        // to 01:30 on day 2 counts as 00:00–01:30 on day 2, which is 5400 s.
                        if (session.StartTime_Dt < item.StartTime)
                        {
                            session.StartTime_Dt = item.StartTime;
                        }

                        if (session.LastOnLineTime_Dt > item.EndTime)
                        {
                            session.LastOnLineTime_Dt = item.EndTime;
                        }
                    }
                    // Spans are summed as they are, so two sessions running at once both add their
                    // time.
                    var seconds = s.Sum(t => (t.LastOnLineTime_Dt - t.StartTime_Dt).TotalSeconds);
                    temp.Add(new SysApp_DayStatistics() { AppName_Str = ((CommonLib.IApp)Application.Current).RuntimeInfo.ProductId, GroupName_Str = StatisticsFlag, Day_Str = DateTimeHelper.FormatToDate(item.TimeFlag), Value_Dec = (decimal)seconds, DayStartTime_Dt = item.StartTime, DayEndTime_Dt = item.EndTime, Source_Str = AppRuntime.SystemConfig.ComputerTag });
                }
                if (temp.Count > 0)
                {
                    // Only the first day can already exist, because it is the resumed one. If its
                    // row is found, its value is updated and the day is dropped from the insert
                    // list.
                    var first = temp[0];
                    var c = condition + $" AND Day_Str='{first.Day_Str}'";
                    if (Env.SysApp_DayStatistics != null && Env.SysApp_DayStatistics.Exist(c))
                    {
                        Env.SysApp_DayStatistics?.Update(c, new CommonLib.Data.DIL.UpdateItem[] { new CommonLib.Data.DIL.UpdateItem(nameof(SysApp_DayStatistics.Value_Dec), first.Value_Dec) });
                        temp.RemoveAt(0);
                    }
                    if (temp.Count > 0)
                    {
                        Env.SysApp_DayStatistics?.Insert<SysApp_DayStatistics>(temp, t => new { t.Source_Str, t.AppName_Str, t.GroupName_Str, t.Day_Str, t.Value_Dec, t.DayStartTime_Dt, t.DayEndTime_Dt });
                        // Move the resume point to the last inserted day; when only the first day
                        // was updated, startTime stays where it was.
                        startTime = temp.LastOrDefault().DayStartTime_Dt;
                    }
                }
            }

        }

        /// <summary>
        /// 更新最后在线时间
        /// </summary>
        public void UpdateLastOnLineTime()
        {
            // The row id is looked up lazily and cached in the static field; while it is 0 the
            // update runs with ID=0.
            if (dbSessionId == 0) GetSessionId();
            Env.Sys_User_Session?.Update($"ID={dbSessionId}", new CommonLib.Data.DIL.UpdateItem[] { new CommonLib.Data.DIL.UpdateItem("LastOnLineTime_Dt", DateTime.Now) });
        }

        /// <summary>
        /// 根据唯一会话标识读取会话数据库Id
        /// </summary>
        private void GetSessionId()
        {
            // If several rows share this SessionId, the newest one wins.
            var id = Env.Sys_User_Session?.GetTopOne($"SessionID_Str='{AppRuntime.RuntimeInfo.SessionId}'", "ID", "CreateTime_Dt desc");
            if (id != null)
            {
                dbSessionId = (long)id;
            }
        }

        /// <summary>
        /// 应用程序启动
        /// </summary>
        public void AppStart()
        {
            try
            {
                // Delete sessions recorded by other machines, then disable the remaining enabled
                // rows before inserting the new one. The reverse order would disable the new
                // session too.
                Env.Sys_User_Session?.Delete($@"MacAddr_Str<>'{AppRuntime.RuntimeInfo.ComputerId}'");
                Env.Sys_User_Session?.Update($@"IsEnable=1",
                    new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.IsEnable), false));
                if (Application.Current is CommonLib.IApp application)
                {
                    Env.Sys_User_Session?.Insert(new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.AppName_Str), application.RuntimeInfo.ProductId),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.VersionNumber_Str), application.RuntimeInfo.UidVersion),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.LastOnLineTime_Dt), DateTime.Now),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.SessionID_Str), application.RuntimeInfo.SessionId),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.HostName_Str), Dns.GetHostName()),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.IpAddr_Str), ""),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.MacAddr_Str), AppRuntime.RuntimeInfo.ComputerId),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.Remark_Str), "App Start"),
                        new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.IsEnable), true)
                    );
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced, so the fire-and-forget task never faults.
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// 应用程序退出
        /// </summary>
        public void AppExit(string exitMsg)
        {
            try
            {
                // Failures are swallowed, so shutdown continues even when the database is
                // unreachable.
                Env.Sys_User_Session?.Update($@"SessionID_Str='{AppRuntime.RuntimeInfo.SessionId}'",
                    new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.LastOnLineTime_Dt), DateTime.Now),
                     new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.IsEnable), false),
                    new CommonLib.Data.DIL.UpdateItem(nameof(Sys_User_Session.Remark_Str), $"App Stop By \r\n {exitMsg}"));
            }
            catch (Exception)
            {
            }
        }


        #endregion

    }
}
