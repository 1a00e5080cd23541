using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data.DIL.Sqlite;
using SCADA_DAQ.Plugin.CoreUI.Log;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Start
{
    /// <summary>
    /// The program as the README starts it (mono SCADA_DAQ.exe -service) from a copy of its build output.
    /// </summary>
    [Collection("Core")]
    public class ProgramStartTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "scada_start_" + Guid.NewGuid().ToString("N"));

        public ProgramStartTests()
        {
            // tests/SCADA_DAQ.Tests/bin/<Configuration>/net48 → SCADA_DAQ/bin/<Configuration>/net48
            var testBin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var root = testBin.Parent.Parent.Parent.Parent.Parent.FullName;
            var programBin = Path.Combine(root, "SCADA_DAQ", "bin", testBin.Parent.Name, testBin.Name);
            foreach (var file in Directory.GetFiles(programBin, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(programBin.Length).TrimStart('/');
                if (relative.EndsWith(".db") || relative == "UserConfig.xml" || relative.StartsWith("Log") || relative.StartsWith("CSScript") || relative.StartsWith("SCADA_DAQ.CSScript."))
                    continue;
                var target = Path.Combine(dir, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }

        /// <summary>
        /// Runs the program until it reports its services started, (runs whileRunning,) then sends SIGINT; returns its output.
        /// </summary>
        private string RunUntilStartedThenInterrupt(Action whileRunning = null)
        {
            var output = new StringBuilder();
            var started = new ManualResetEventSlim();
            var psi = new ProcessStartInfo("mono", "SCADA_DAQ.exe -service")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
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
                var isStarted = started.Wait(TimeSpan.FromSeconds(90));
                if (isStarted) whileRunning?.Invoke();
                Process.Start("kill", "-INT " + process.Id).WaitForExit();
                var exited = process.WaitForExit(30000);
                if (!exited) process.Kill();
                process.WaitForExit();
                string text;
                lock (output) text = output.ToString();
                Assert.True(isStarted, "program did not start its services:\n" + text);
                Assert.True(exited, "program did not stop on SIGINT:\n" + text);
                Assert.Equal(0, process.ExitCode);
                return text;
            }
        }

        /// <summary>A row of the log table as the log query screen counts it by time.</summary>
        [SCADA.CommonLib.Table("Log")]
        public class LogRow
        {
            public DateTime TimeStamp { get; set; }
        }

        private DataTable Services()
        {
            return new SQLiteDB(dir, "LocalApp.db").CreateTable("Sys_Service").GetData();
        }

        private static string StateOf(DataTable services, string type)
        {
            return services.Rows.Cast<DataRow>().Single(r => r["ServiceType_Str"].ToString() == type)["ServiceState_Str"].ToString();
        }

        [Fact]
        public void CleanStartCreatesDatabasesStartsEnabledServicesAndStopsOnInterrupt()
        {
            var output = RunUntilStartedThenInterrupt();

            Assert.True(File.Exists(Path.Combine(dir, "LocalApp.db")));
            Assert.True(File.Exists(Path.Combine(dir, "Global.db")));
            Assert.Contains("服务已停止", output);
            // log4net's LogDB appender writes the program's log into Data/logdb.db, where the log query screen reads it
            var logTable = new SQLiteDB(Path.Combine(dir, "Data"), "logdb.db").CreateTable("Log");
            Assert.Contains(logTable.GetData().Rows.Cast<DataRow>(), r => r["Logger"].ToString() == "SCADA_DAQ.Program" && r["Message"].ToString() == "服务已停止" && r["Level"].ToString() == "INFO");
            var hour = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:00:00"));
            Assert.True(logTable.Count<LogRow>(t => t.TimeStamp >= hour.AddHours(-1) && t.TimeStamp < hour.AddHours(1)) > 0);
            Assert.Equal(0, logTable.Count<LogRow>(t => t.TimeStamp >= hour.AddHours(1)));
            // the log query screen's query model (time range, level, text) over the same file
            var query = new LogQueryModel(new SQLiteDB(Path.Combine(dir, "Data"), "logdb.db"))
            {
                CreateDate = new DateRange { StartDate = hour.AddHours(-1), EndDate = hour.AddHours(1) },
                Level = "INFO",
                Message = "服务已",
                OrderBy = " order by TimeStamp Desc",
                TopN = 50000
            };
            var found = query.Query().Result;
            Assert.True(found.IsSucceed, $"{found.ErrorMessage}");
            Assert.Equal(new[] { "服务已停止", "服务已启动,按 Ctrl+C 退出" }, found.ReturnValue.Rows.Cast<DataRow>().Select(r => r["Message"].ToString()).ToArray());
            query.Level = "ERROR";
            Assert.Empty(query.Query().Result.ReturnValue.Rows);
            query.Level = "INFO";
            query.CreateDate = new DateRange { StartDate = hour.AddHours(1), EndDate = hour.AddHours(2) };
            Assert.Empty(query.Query().Result.ReturnValue.Rows);
            var services = Services();
            Assert.Equal("启动成功", StateOf(services, "SCADA_DAQ.Plugin.Core.SystemJob.JobService"));
            // a disabled row is not started
            Assert.All(services.Rows.Cast<DataRow>().Where(r => !Convert.ToBoolean(r["IsEnable_Bit"])), r => Assert.Equal(DBNull.Value, r["ServiceState_Str"]));
        }

        [Fact]
        public void ScriptServiceIsCompiledAndStartedAndBrokenScriptIsReported()
        {
            var db = new SQLiteDB(dir, "LocalApp.db");
            Assert.True(db.SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(dir, "Database", "LocalApp.sql"))).IsSucceed);
            Assert.True(db.SO.ExecuteNonQuery("INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, IsEnable_Bit) VALUES ('脚本服务', 'ScriptDemo.EchoService', 99, 1)").IsSucceed);
            Directory.CreateDirectory(Path.Combine(dir, "CSScript", "Services"));
            File.WriteAllText(Path.Combine(dir, "CSScript", "Services", "EchoService.cs"),
                "using SCADA.CommonLib.Service;\nnamespace ScriptDemo\n{\n    public class EchoService : BaseService\n    {\n        public override bool Start()\n        {\n            Log.Info(\"script service running\");\n            return base.Start();\n        }\n    }\n}\n");

            var output = RunUntilStartedThenInterrupt();
            Assert.Equal("启动成功", StateOf(Services(), "ScriptDemo.EchoService"));
            Assert.Contains("script service running", output);

            File.WriteAllText(Path.Combine(dir, "CSScript", "Broken.cs"), "namespace ScriptDemo { public class Broken { int x = ; } }");
            output = RunUntilStartedThenInterrupt();
            Assert.Contains("Broken.cs", output);
            var services = Services();
            Assert.Equal("启动失败", StateOf(services, "ScriptDemo.EchoService"));
            Assert.Equal("启动成功", StateOf(services, "SCADA_DAQ.Plugin.Core.SystemJob.JobService"));
        }

        [Fact]
        public void EnabledShiftsOfTheShiftTableReplaceTheDefaultShifts()
        {
            var global = new SQLiteDB(dir, "Global.db");
            Assert.True(global.SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(dir, "Database", "Global.sql"))).IsSucceed);
            Assert.True(global.SO.ExecuteNonQuery("INSERT INTO App_Classes (ClassType_Int, ClassesName_Str, StartTime_Str, EndTime_Str, IsEnable_Bit) VALUES (2, '早班', '06:00', '14:00', 1), (2, '停用', '08:00', '12:00', 0), (2, '中班', '14:00', '22:00', 1), (2, '夜班', '22:00', '06:00', 1)").IsSucceed);
            var db = new SQLiteDB(dir, "LocalApp.db");
            Assert.True(db.SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(dir, "Database", "LocalApp.sql"))).IsSucceed);
            Assert.True(db.SO.ExecuteNonQuery("INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, IsEnable_Bit) VALUES ('班次', 'ScriptDemo.ShiftService', 99, 1)").IsSucceed);
            // a script service of the program reports the shift calendar the start left
            Directory.CreateDirectory(Path.Combine(dir, "CSScript"));
            File.WriteAllText(Path.Combine(dir, "CSScript", "ShiftService.cs"),
                "using SCADA.CommonLib;\nusing SCADA.CommonLib.Service;\nusing System.Linq;\nnamespace ScriptDemo\n{\n    public class ShiftService : BaseService\n    {\n        public override bool Start()\n        {\n            Log.Info(\"shifts: \" + string.Join(\",\", Schedual.Instance.Classes.Select(t => $\"{t.ClassesName} {t.StartTime}-{t.EndTime}\")));\n            return base.Start();\n        }\n    }\n}\n");

            Assert.Contains("shifts: 早班 06:00:00-14:00:00,中班 14:00:00-22:00:00,夜班 22:00:00-06:00:00", RunUntilStartedThenInterrupt());
        }

        [Fact]
        public void SecondStartEndsAtOnceAndTheLogTakesTheLevelOfTheSettings()
        {
            string second = null;
            RunUntilStartedThenInterrupt(() =>
            {
                var psi = new ProcessStartInfo("mono", "SCADA_DAQ.exe -service") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var process = Process.Start(psi))
                {
                    if (!process.WaitForExit(20000)) process.Kill();
                    second = process.StandardOutput.ReadToEnd();
                }
            });
            Assert.Contains("程序已在运行", second);
            Assert.DoesNotContain("服务已启动", second);

            // the saved settings' LogLevel (Info for a new configuration, as log4net.config) set to Debug
            var config = Path.Combine(dir, "UserConfig.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace("<LogLevel>Info</LogLevel>", "<LogLevel>Debug</LogLevel>"));
            Assert.Contains(" DEBUG ", RunUntilStartedThenInterrupt());
        }
    }
}
