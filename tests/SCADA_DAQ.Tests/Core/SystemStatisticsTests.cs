using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Core.SystemStatictisitc;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Core
{
    [Collection("Core")]
    public class SystemStatisticsTests
    {
        /// <summary>The start writes this session (with its start time), a tick writes the day statistics, and both read back.</summary>
        [Fact]
        public void SessionsAndDayStatistics()
        {
            using (var app = new CoreTestApp())
            {
                var service = CoreServices.Start<SystemStaticticsService>(app, "{\"UpdateInterval\":60}");
                try
                {
                    var db = (BaseDB)app.RuntimeInfo.LocalAppDB;
                    var deadline = DateTime.Now.AddSeconds(5);
                    while (db.SO.ExecuteScalar("select count(1) from Sys_User_Session").ReturnValue is object n && Convert.ToInt64(n) == 0 && DateTime.Now < deadline)
                        Thread.Sleep(50);
                    Thread.Sleep(1100);

                    var sessions = service.GetSession(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
                    var session = Assert.Single(sessions);
                    Assert.True(session.StartTime > DateTime.Now.AddMinutes(-1), $"{session.StartTime}");

                    service.StatisticsRunTime();
                    var days = db.SO.ReadDataTable("select * from SysApp_DayStatistics");
                    var today = Assert.Single(days.Rows.Cast<System.Data.DataRow>());
                    Assert.Equal("Run Time", today["GroupName_Str"]);
                    var seconds = Convert.ToDecimal(today["Value_Dec"]);
                    Assert.InRange(seconds, 0m, 120m);
                    Assert.Equal(1L, Convert.ToInt64(db.SO.ExecuteScalar("select count(1) from Sys_LocalRunReport").ReturnValue));
                }
                finally
                {
                    service.Stop();
                }
            }
        }
    }
}
