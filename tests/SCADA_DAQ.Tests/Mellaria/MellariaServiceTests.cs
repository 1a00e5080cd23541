using Newtonsoft.Json.Linq;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.Sqlite;
using SCADA_DAQ.Plugin.MellariaManagement;
using SCADA_DAQ.Plugin.MellariaManagement.Models;
using SCADA_DAQ.Tests.Core;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Mellaria
{
    /// <summary>
    /// The Smdc management service: it polls the stations in MELLARIA_Info (POST /dataService/webapi/Tag/ReadTags)
    /// and answers the query over RPC.
    /// </summary>
    [Collection("Core")]
    public class MellariaServiceTests
    {
        /// <summary>A station's reply: one value per tag, in the order the service asks for them.</summary>
        static string StationReply(string projectName)
        {
            return "[\"" + projectName + "\",\"Host1\",\"2026-01-02 03:04:05\",90061,12,34,5,12.3456,256.789,\"Linux\",\"SN001\",\"OK\",\"1.2.3\",\"DAQ\"]";
        }

        static JToken Row(JToken result, int port)
        {
            return result["Datas"].Single(t => (int)t["Port"] == port);
        }

        /// <summary>A UI thread that is blocked: what is posted to it never runs.</summary>
        class BlockedUiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public void StationValuesAreStoredAndQueriedAndStaleDataIsPolledAgain()
        {
            using (var app = new CoreTestApp())
            using (var station = new LoopbackWebHost())
            using (var badStation = new LoopbackWebHost())
            {
                var projectName = "Proj1";
                station.Reply = (request, body) => StationReply(projectName);
                // a station whose run seconds are not a number
                badStation.Reply = (request, body) => StationReply("Bad").Replace("90061", "\"abc\"");
                var deadPort = CoreTestApp.FreePort();
                var db = (BaseDB)app.RuntimeInfo.GlobalDB;
                Assert.True(db.SO.ExecuteNonQuery("INSERT INTO MELLARIA_Info (IP_Str, Port_Int) VALUES ('127.0.0.1', @p1), ('127.0.0.1', @p2), ('127.0.0.1', @p3)", new SQLiteParameter("@p1", station.Port), new SQLiteParameter("@p2", deadPort), new SQLiteParameter("@p3", badStation.Port)).IsSucceed);

                var service = CoreServices.Start<MellariaManagementServer>(app);
                Assert.True(service.IsRunning);
                try
                {
                    var request = station.Next();
                    Assert.Equal("POST /dataService/webapi/Tag/ReadTags", request.Request);
                    var tags = JArray.Parse(request.Body);
                    Assert.Equal(14, tags[0].Count());
                    Assert.Equal("Tag.ProjectName", (string)tags[0][0]);

                    // the station has the request; its answer is stored right after
                    JToken result = null, row = null;
                    for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(100))
                    {
                        var response = CoreTestApp.Call("GetMellariaInfos", new { PageIndex = 1, PageSize = 20 });
                        Assert.True(response.IsSucceed, response.Message);
                        result = JToken.FromObject(response.Data);
                        row = Row(result, station.Port);
                        if ((string)row["RunStatus"] == "运行中") break;
                    }
                    Assert.Equal("运行中", (string)row["RunStatus"]);
                    Assert.Equal("Proj1", (string)row["ProjectName"]);
                    Assert.Equal("1天1小时1分1秒", (string)row["RunningTime"]);
                    Assert.Equal(12.35m, (decimal)row["CPULoad"]);
                    Assert.Equal(256.79m, (decimal)row["ServiceMemory"]);
                    Assert.Equal("DAQ", (string)row["ProductType"]);
                    // the station that does not answer is reported as not running; the query still answers
                    Assert.Equal("未运行", (string)Row(result, deadPort)["RunStatus"]);
                    // so is the station whose answer cannot be read
                    Assert.Equal("未运行", (string)Row(result, badStation.Port)["RunStatus"]);
                    var stored = db.SO.ExecuteScalar("SELECT ProjectName_Str || '|' || SN_Str FROM MELLARIA_Info WHERE Port_Int = @p", new SQLiteParameter("@p", station.Port));
                    Assert.Equal("Proj1|SN001", $"{stored.ReturnValue}");
                    // the screen refreshes after an add or delete by waiting for its query on the UI thread;
                    // the query must not need that (blocked) thread to finish
                    var uiContext = SynchronizationContext.Current;
                    SynchronizationContext.SetSynchronizationContext(new BlockedUiContext());
                    try
                    {
                        var query = new MellariaInfoQueryModel().Query();
                        Assert.True(query.Wait(10000), "the screen's query waits for the blocked UI thread");
                        Assert.Equal(3, query.Result.ReturnValue.Rows.Count);
                    }
                    finally
                    {
                        SynchronizationContext.SetSynchronizationContext(uiContext);
                    }

                    // data older than 5 s is polled again before a query answers
                    projectName = "Proj2";
                    Thread.Sleep(6000);
                    result = JToken.FromObject(CoreTestApp.Call("GetMellariaInfos", new { PageIndex = 1, PageSize = 20 }).Data);
                    Assert.Equal("Proj2", (string)Row(result, station.Port)["ProjectName"]);
                }
                finally
                {
                    Assert.True(service.Stop());
                    Assert.False(service.IsRunning);
                    // a stopped service no longer answers over RPC
                    Assert.False(CoreTestApp.Call("GetMellariaInfos", new { PageIndex = 1, PageSize = 20 }).IsSucceed);
                }
            }
        }

        [Fact]
        public void RunningProgramAnswersTheQueryOverItsWebApi()
        {
            var dir = Path.Combine(Path.GetTempPath(), "scada_mellaria_" + Guid.NewGuid().ToString("N"));
            // tests/SCADA_DAQ.Tests/bin/<Configuration>/net48 → SCADA_DAQ/bin/<Configuration>/net48
            var testBin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var programBin = Path.Combine(testBin.Parent.Parent.Parent.Parent.Parent.FullName, "SCADA_DAQ", "bin", testBin.Parent.Name, testBin.Name);
            foreach (var file in Directory.GetFiles(programBin, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(programBin.Length).TrimStart('/');
                if (relative.EndsWith(".db") || relative == "UserConfig.xml" || relative.StartsWith("Log") || relative.StartsWith("CSScript") || relative.StartsWith("SCADA_DAQ.CSScript."))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, relative)));
                File.Copy(file, Path.Combine(dir, relative));
            }
            try
            {
                // the shipped rows with free ports, so the program runs beside others
                int webPort = CoreTestApp.FreePort(), socketPort = CoreTestApp.FreePort();
                var schema = Path.Combine(dir, "Database", "LocalApp.sql");
                File.WriteAllText(schema, File.ReadAllText(schema).Replace("7888", webPort.ToString()).Replace("7881", socketPort.ToString()));
                using (var station = new LoopbackWebHost())
                {
                    station.Reply = (request, body) => StationReply("ProjWeb");
                    var global = new SQLiteDB(dir, "Global.db");
                    Assert.True(global.SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(dir, "Database", "Global.sql"))).IsSucceed);
                    Assert.True(global.SO.ExecuteNonQuery("INSERT INTO MELLARIA_Info (IP_Str, Port_Int) VALUES ('127.0.0.1', @p)", new SQLiteParameter("@p", station.Port)).IsSucceed);
                    SQLiteConnection.ClearAllPools();

                    var output = new StringBuilder();
                    var started = new ManualResetEventSlim();
                    var psi = new ProcessStartInfo("mono", "SCADA_DAQ.exe -service") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
                    psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                    using (var process = Process.Start(psi))
                    {
                        DataReceivedEventHandler onLine = (s, e) =>
                        {
                            lock (output) output.AppendLine(e.Data);
                            if (e.Data != null && e.Data.Contains("服务已启动")) started.Set();
                        };
                        process.OutputDataReceived += onLine;
                        process.ErrorDataReceived += onLine;
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        process.StandardInput.Close();
                        try
                        {
                            Assert.True(started.Wait(TimeSpan.FromSeconds(90)), "program did not start");
                            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                            {
                                var body = new StringContent("{\"RpcPara\":{\"Method\":\"GetMellariaInfos\",\"Paras\":[{\"PageIndex\":1,\"PageSize\":20}]}}", Encoding.UTF8, "application/json");
                                var text = client.PostAsync($"http://127.0.0.1:{webPort}/api/RpcInvoke/Invoke", body).Result.Content.ReadAsStringAsync().Result;
                                var response = JObject.Parse(text);
                                Assert.True((bool)response["IsSucceed"], text);
                                var row = response["Data"]["Datas"].Single();
                                Assert.Equal("运行中", (string)row["RunStatus"]);
                                Assert.Equal("ProjWeb", (string)row["ProjectName"]);
                            }
                        }
                        finally
                        {
                            Process.Start("kill", "-INT " + process.Id).WaitForExit();
                            if (!process.WaitForExit(30000)) process.Kill();
                            process.WaitForExit();
                        }
                    }
                    string log;
                    lock (output) log = output.ToString();
                    Assert.DoesNotContain("Smdc管理服务,类型:SCADA_DAQ.Plugin.MellariaManagement.MellariaManagementServer 启动失败", log);
                }
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }
    }
}
