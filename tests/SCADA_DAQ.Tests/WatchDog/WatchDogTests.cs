using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Watch_DogCore.Common;
using Xunit;

namespace SCADA_DAQ.Tests.WatchDog
{
    /// <summary>
    /// The watchdog's API as 006's WatchDogHelper calls it (api/monitor/...), with the monitor checking every second.
    /// In the Core collection: MonitorManager is static, and 006's client tests (Core/RemoteClientTests) run it too.
    /// </summary>
    [Collection("Core")]
    public class WatchDogTests : IClassFixture<WatchDogFixture>
    {
        private readonly WatchDogFixture wd;

        public WatchDogTests(WatchDogFixture fixture)
        {
            wd = fixture;
        }

        [Fact]
        public void RegisteredTargetIsStartedAndRestartedAfterKill()
        {
            var target = wd.NewTarget("job1");
            try
            {
                var resp = wd.Post("Register", new { TargetPath = target, Interval = 1, CPULimit = 100, MemoryLimit = 1500 });
                Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
                Assert.Equal("true", WatchDogFixture.Body(resp));

                int first = wd.WaitForRunning(target);
                Assert.NotEqual(0, first);

                WatchDogFixture.Kill(first);
                int second = wd.WaitForRunning(target, first);
                Assert.NotEqual(0, second);
                var info = wd.Info(target);
                Assert.Contains(info["cacheQueue"], l => ((string)l).Contains("目标程序已退出"));
            }
            finally
            {
                wd.Post("UnRegister", new { TargetPath = target });
            }
        }

        [Fact]
        public void HeartbeatAndInfosReportTargetStateAndUnRegisterStopsWatching()
        {
            var target = wd.NewTarget("job2");
            Assert.Equal(HttpStatusCode.OK, wd.Post("Register", new { TargetPath = target, Interval = 1, MemoryLimit = 1500 }).StatusCode);
            int pid = wd.WaitForRunning(target);
            Assert.NotEqual(0, pid);

            var beat = wd.Get("SendHeartBeat?targetPath=" + target);
            Assert.Equal(HttpStatusCode.OK, beat.StatusCode);
            // The next check samples the running process.
            Assert.True(WatchDogFixture.WaitFor(() => (decimal)wd.Info(target)["CurMemoryUsage"] > 0, 5000));
            var info = wd.Info(target);
            Assert.Equal(pid, (int)info["CurProcessId"]);
            Assert.True((DateTime)info["LastHeartBeatTime"] > DateTime.Now.AddMinutes(-1));
            Assert.True((DateTime)info["StartTime"] > DateTime.Now.AddMinutes(-1));
            Assert.Equal(1, (int)info["Interval"]);
            Assert.Equal(3, (int)info["HeartbeatTimeout"]);

            var dog = JObject.Parse(WatchDogFixture.Body(wd.Get("GetWatchDogInfo")));
            Assert.Equal(wd.Port, (int)dog["Port"]);
            Assert.Equal("运行中", (string)dog["RunStatus"]);
            Assert.True((bool)dog["EnableSwagger"]);

            var unreg = wd.Post("UnRegister", new { TargetPath = target });
            Assert.Equal("true", WatchDogFixture.Body(unreg));
            Assert.Null(wd.Info(target));
            Assert.Equal(HttpStatusCode.NotFound, wd.Get("SendHeartBeat?targetPath=" + target).StatusCode);
            // No longer watched: the target keeps running, and once it is killed nothing starts it again.
            Assert.True(WatchDogFixture.IsAlive(pid));
            WatchDogFixture.Kill(pid);
            System.Threading.Thread.Sleep(2500);
            Assert.Empty(WatchDogFixture.RunningUnder(target));
        }

        [Fact]
        public void WebServerOnATakenPortReportsTheFailureOnItsThread()
        {
            // An exception escaping the server thread ends the watchdog's own process. The test host
            // outlives it, so the test checks that the thread caught and reported the failure.
            var output = new StringWriter();
            var console = Console.Out;
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            Console.SetOut(output);
            try
            {
                var server = new WebServer("localhost", ((IPEndPoint)taken.LocalEndpoint).Port, false);
                server.Start();
                System.Threading.Thread.Sleep(2000);
                server.Dispose();
            }
            finally
            {
                Console.SetOut(console);
                taken.Stop();
            }
            Assert.Contains("服务器启动失败", output.ToString());
        }

        [Fact]
        public void RegisterOfMissingTargetIsRefused()
        {
            var target = Path.Combine(wd.TempDir, "missing", "target.exe");
            var resp = wd.Post("Register", new { TargetPath = target, Interval = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, resp.StatusCode);
            Assert.Null(wd.Info(target));
        }

        [Fact]
        public void RegisterOfRunningTargetWatchesItWithoutSecondCopy()
        {
            var target = wd.NewTarget("running");
            // Started as the main program is: by a path relative to its working directory.
            var own = Process.Start(new ProcessStartInfo("mono", "target.exe") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(target) });
            try
            {
                Assert.Equal(HttpStatusCode.OK, wd.Post("Register", new { TargetPath = target, Interval = 1 }).StatusCode);
                Assert.Equal(own.Id, wd.WaitForRunning(target));
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(own.Id, (int)wd.Info(target)["CurProcessId"]);
                Assert.Single(WatchDogFixture.RunningUnder(target));
            }
            finally
            {
                wd.Post("UnRegister", new { TargetPath = target });
            }
        }

        [Fact]
        public void RestartsOverMemoryLimitOnlyOnSecondCheckAndOnHeartbeatTimeoutOnlyAfterAHeartbeat()
        {
            var overLimit = wd.NewTarget("memory");
            var silent = wd.NewTarget("heartbeat");
            try
            {
                wd.Post("Register", new { TargetPath = overLimit, Interval = 1, MemoryLimit = 1 });
                wd.Post("Register", new { TargetPath = silent, Interval = 1 });
                int memPid = wd.WaitForRunning(overLimit);
                int beatPid = wd.WaitForRunning(silent);
                Assert.NotEqual(0, memPid);
                Assert.NotEqual(0, beatPid);

                // First check over the limit: logged, not restarted; the next one restarts.
                Assert.True(WatchDogFixture.WaitFor(() => wd.Info(overLimit)["cacheQueue"].Any(l => ((string)l).Contains("资源超过阈值(第1次)")), 5000));
                Assert.Contains(wd.Info(overLimit)["cacheQueue"], l => ((string)l).Contains("进程ID：" + memPid));
                Assert.NotEqual(0, wd.WaitForRunning(overLimit, memPid));

                // No heartbeat yet: past HeartbeatTimeout (3 s) the target is left alone.
                System.Threading.Thread.Sleep(3500);
                Assert.Equal(beatPid, (int)wd.Info(silent)["CurProcessId"]);
                // After one heartbeat, silence longer than the timeout restarts it.
                wd.Get("SendHeartBeat?targetPath=" + silent);
                Assert.NotEqual(0, wd.WaitForRunning(silent, beatPid, 8000));
                Assert.Contains(wd.Info(silent)["cacheQueue"], l => ((string)l).Contains("心跳超时"));
            }
            finally
            {
                wd.Post("UnRegister", new { TargetPath = overLimit });
                wd.Post("UnRegister", new { TargetPath = silent });
            }
        }
    }
}
