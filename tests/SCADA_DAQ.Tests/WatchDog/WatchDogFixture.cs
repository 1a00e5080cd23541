using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Watch_DogCore.Common;
using Watch_DogCore.Monitor;

namespace SCADA_DAQ.Tests.WatchDog
{
    /// <summary>
    /// Runs the watchdog's own parts in-process as its Main does (MonitorManager + WebServer on "localhost", here on a
    /// free port), and builds a small target program (sleeps) with mcs. At the end it kills the target processes it left running.
    /// </summary>
    public sealed class WatchDogFixture : IDisposable
    {
        private readonly WebServer server;
        private readonly string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WG_Monitor.config");

        public string TempDir { get; } = Path.Combine(Path.GetTempPath(), "wdtest_" + Guid.NewGuid().ToString("N"));
        public int Port { get; }
        public HttpClient Http { get; } = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public WatchDogFixture()
        {
            Directory.CreateDirectory(TempDir);
            File.WriteAllText(Path.Combine(TempDir, "target.cs"), "class T { static void Main() { System.Threading.Thread.Sleep(120000); } }");
            using (var mcs = Process.Start(new ProcessStartInfo("mcs", "-out:target.exe target.cs") { WorkingDirectory = TempDir, UseShellExecute = false }))
            {
                mcs.WaitForExit(60000);
            }
            if (!File.Exists(Path.Combine(TempDir, "target.exe"))) throw new InvalidOperationException("mcs did not build the target program");

            File.Delete(configPath);
            MonitorManager.StartMonitor();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new WebServer("localhost", Port, true);
            server.Start();
            if (!WaitFor(() => { try { return Http.GetAsync(Url("GetWatchDogInfo")).Result.IsSuccessStatusCode; } catch (Exception) { return false; } }, 10000))
                throw new InvalidOperationException("watchdog web server did not start");
        }

        public string Url(string action) => $"http://localhost:{Port}/api/monitor/{action}";

        /// <summary>A copy of the target program at its own path.</summary>
        public string NewTarget(string name)
        {
            var dir = Path.Combine(TempDir, name);
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "target.exe");
            File.Copy(Path.Combine(TempDir, "target.exe"), path);
            return path;
        }

        public HttpResponseMessage Post(string action, object body)
        {
            return Http.PostAsync(Url(action), new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
        }

        public JObject Info(string targetPath)
        {
            var list = JArray.Parse(Http.GetStringAsync(Url("GetMonitorInfos")).Result);
            var info = (JObject)list.FirstOrDefault(t => (string)t["TargetPath"] == targetPath);
            return info;
        }

        /// <summary>The target's process id once the watchdog reports a running process other than <paramref name="notPid"/>.</summary>
        public int WaitForRunning(string targetPath, int notPid = 0, int timeoutMs = 10000)
        {
            int pid = 0;
            WaitFor(() =>
            {
                pid = (int?)Info(targetPath)?["CurProcessId"] ?? 0;
                return pid != 0 && pid != notPid && IsAlive(pid);
            }, timeoutMs);
            return pid != notPid && IsAlive(pid) ? pid : 0;
        }

        public HttpResponseMessage Get(string actionAndQuery) => Http.GetAsync(Url(actionAndQuery)).Result;

        public static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>Ids of running processes that have a file under <paramref name="pathPrefix"/> mapped (a target under mono).</summary>
        public static List<int> RunningUnder(string pathPrefix)
        {
            var pids = new List<int>();
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (int.TryParse(Path.GetFileName(dir), out int pid)
                        && File.ReadLines(Path.Combine(dir, "maps")).Any(l => l.Contains(" " + pathPrefix)))
                        pids.Add(pid);
                }
                catch (Exception)
                {
                    // Gone meanwhile.
                }
            }
            return pids;
        }

        public static bool IsAlive(int pid)
        {
            if (pid == 0) return false;
            try
            {
                using (var p = Process.GetProcessById(pid)) return !p.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static void Kill(int pid)
        {
            try
            {
                using (var p = Process.GetProcessById(pid))
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
            }
            catch (Exception)
            {
                // Already gone.
            }
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        public void Dispose()
        {
            MonitorManager.StopMonitor();
            server.Dispose();
            // Targets started by the watchdog (or the tests) keep running when no longer watched.
            foreach (var pid in RunningUnder(TempDir)) Kill(pid);
            Http.Dispose();
            File.Delete(configPath);
            try { Directory.Delete(TempDir, true); } catch (Exception) { }
        }
    }
}
