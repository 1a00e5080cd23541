using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program's database sync: tasks from DeviceCfg.json copy rows from a table of one SQLite file to tables of
    /// another, by a sync flag and by a time column; the sync monitor reports each task over RPC.
    /// </summary>
    public class DatabaseSyncTests
    {
        private const string Mapping = "[{'SrcColumnInfo':{'ColumnName':'Id'},'DstColumnInfo':{'ColumnName':'Id'}},{'SrcColumnInfo':{'ColumnName':'Name'},'DstColumnInfo':{'ColumnName':'Name'}},{'SrcColumnInfo':{'ColumnName':'CreateTime_Dt'},'DstColumnInfo':{'ColumnName':'CreateTime_Dt'}},{'SrcColumnInfo':{},'DstColumnInfo':{'ColumnName':'Origin'},'ConstValue':'src'}]";

        private static string[] Ids(string file, string sql)
        {
            return SqliteFile.Query(file, sql).Rows.Cast<DataRow>().Select(t => $"{t[0]}").ToArray();
        }

        [Fact]
        public void FlagAndTimeTasksCopyRowsBetweenTwoSqliteFiles()
        {
            using (var program = new MachineProgram())
            {
                var src = Path.Combine(program.Dir, "src.db");
                var dst = Path.Combine(program.Dir, "dst.db");
                Func<int, string> minutesAgo = m => DateTime.Now.AddMinutes(-m).ToString("yyyy-MM-dd HH:mm:ss");
                SqliteFile.Exec(src, "CREATE TABLE S(Id INTEGER PRIMARY KEY, Name TEXT, Synced INTEGER, CreateTime_Dt DATETIME);" +
                    $"INSERT INTO S VALUES(1,'a',0,'{minutesAgo(3)}'),(2,'b',NULL,'{minutesAgo(2)}'),(3,'c',1,'{minutesAgo(1)}'),(4,'old',0,'2019-06-01 00:00:00');" +
                    "UPDATE S SET CreateTime_Dt=(SELECT CreateTime_Dt FROM S WHERE Id=2) WHERE Id=3;" +
                    $"CREATE TABLE S2(Id INTEGER PRIMARY KEY, Name TEXT, Synced INTEGER, CreateTime_Dt DATETIME); INSERT INTO S2 VALUES(1,'x',0,'{minutesAgo(1)}')");
                SqliteFile.Exec(dst, "CREATE TABLE D(Id INTEGER PRIMARY KEY, Name TEXT, CreateTime_Dt DATETIME, Origin TEXT);" +
                    "CREATE TABLE T(Id INTEGER PRIMARY KEY, Name TEXT, CreateTime_Dt DATETIME, Origin TEXT)");
                var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
                var cfg = JObject.Parse(File.ReadAllText(cfgFile));
                cfg["DataBaseResources"] = JArray.FromObject(new[]
                {
                    new { Id = "src", DataBaseConfig = new { ResourceName = "SrcDb", DBType = "Sqlite", FilePath = src } },
                    new { Id = "dst", DataBaseConfig = new { ResourceName = "DstDb", DBType = "Sqlite", FilePath = dst } },
                });
                cfg["DatabseSyncTasks"] = JArray.Parse(@"[
  {'TaskId':'flag','TaskName':'按标志','GroupName':'同步','TriggerConfig':{'TriggerModel':'Cyc','CycleTime':1},'SrcDatabaseResourceId':'src','DstDatabaseResourceId':'dst','SrcTableName':'S','DstTableName':'D',
   'DatabaseSyncConfig':{'SyncType':'Flag','SyncFlagCloumn':'Synced','SyncFlagValue':1,'IdKey':'Id','BatchSize':100,'OrderCloumn':'Id'},'Mapping':" + Mapping + @"},
  {'TaskId':'time','TaskName':'按时间','GroupName':'同步','TriggerConfig':{'TriggerModel':'Cyc','CycleTime':1},'SrcDatabaseResourceId':'src','DstDatabaseResourceId':'dst','SrcTableName':'S','DstTableName':'T',
   'DatabaseSyncConfig':{'SyncType':'Time','SyncTimeColumn':'CreateTime_Dt','IdKey':'Id','BatchSize':2,'LastSyncTime':'2020-01-01T00:00:00'},'Mapping':" + Mapping + @"},
  {'TaskId':'broken','TaskName':'目标表不存在','TriggerConfig':{'TriggerModel':'Cyc','CycleTime':1},'SrcDatabaseResourceId':'src','DstDatabaseResourceId':'dst','SrcTableName':'S2','DstTableName':'Missing',
   'DatabaseSyncConfig':{'SyncType':'Flag','SyncFlagCloumn':'Synced','IdKey':'Id','BatchSize':100},'Mapping':" + Mapping + @"}]");
                File.WriteAllText(cfgFile, cfg.ToString());
                program.Start();

                // by flag: the rows not yet flagged, then flagged in the source
                SqliteFile.WaitFor(dst, "SELECT Id FROM D", 3);
                Assert.Equal(new[] { "1", "2", "4" }, Ids(dst, "SELECT Id FROM D ORDER BY Id"));
                Assert.Equal(new[] { "src" }, Ids(dst, "SELECT DISTINCT Origin FROM D"));
                SqliteFile.WaitFor(src, "SELECT Id FROM S WHERE Synced=1", 4);
                // by time: the rows after the last sync time (in pages of 2; rows 2 and 3 share the time at the first page's end)
                SqliteFile.WaitFor(dst, "SELECT Id FROM T", 3);
                Assert.Equal(new[] { "1", "2", "3" }, Ids(dst, "SELECT Id FROM T ORDER BY Id"));

                // a row added while the program runs reaches both targets
                SqliteFile.Exec(src, $"INSERT INTO S VALUES(5,'new',NULL,'{DateTime.Now.AddSeconds(-1):yyyy-MM-dd HH:mm:ss}')");
                Assert.Equal("new", SqliteFile.WaitFor(dst, "SELECT Name FROM D WHERE Id=5", 1).Rows[0][0]);
                Assert.Equal("new", SqliteFile.WaitFor(dst, "SELECT Name FROM T WHERE Id=5", 1).Rows[0][0]);

                // the sync monitor over RPC: counts for the working tasks, the failure for the one whose target is missing
                var tasks = ((JArray)program.Rpc("GetDatabaseSyncTask", new JObject { ["GroupName"] = "同步" })["Data"]).ToDictionary(t => (string)t["Config"]["TaskName"]);
                Assert.Equal(new[] { "按时间", "按标志" }, tasks.Keys.OrderBy(t => t));
                Assert.Equal("SrcDb", (string)tasks["按标志"]["Config"]["SrcDatabase"]);
                Assert.Equal("DstDb", (string)tasks["按标志"]["Config"]["DstDatabase"]);
                Assert.True((long)tasks["按标志"]["Monitor"]["ExcuteSucceedCount"] > 0);
                Assert.True((bool)tasks["按时间"]["Monitor"]["IsSucceed"]);
                var broken = (JObject)((JArray)program.Rpc("GetDatabaseSyncTask", new JObject { ["TaskName"] = "目标表不存在" })["Data"]).Single();
                Assert.False((bool)broken["Monitor"]["IsSucceed"]);
                Assert.True((long)broken["Monitor"]["ExcuteFailCount"] > 0);
                Assert.Equal(0L, (long)broken["Monitor"]["ExcuteSucceedCount"]);
                // rows that did not reach the target stay unflagged
                Assert.Equal(new[] { "0" }, Ids(src, "SELECT Synced FROM S2"));
                // the monitor page's form is the sync task's
                var page = program.Rpc("GetDatabaseSyncQueryPage")["Data"];
                Assert.Equal("数据库同步监控", (string)page["pageConfig"]["pageTitle"]);
                Assert.Equal(new[] { "分组", "任务名称", "源数据库", "源表", "目标库", "目标表" }, page["formItems"].Select(t => (string)t["label"]));
            }
        }
    }
}
