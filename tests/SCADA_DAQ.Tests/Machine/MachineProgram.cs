using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program as the README starts it (mono SCADA_DAQ.exe -service), run from a copy of its build output with its
    /// servers on free ports, reached over its RESTful RPC. Before Start, files in Dir (DeviceCfg.json, Database/*.sql,
    /// a prepared Global.db…) may be changed.
    /// </summary>
    public class MachineProgram : IDisposable
    {
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "scada_machine_" + Guid.NewGuid().ToString("N"));
        public int RestPort { get; } = FreePort();
        public int ModbusSlavePort { get; } = FreePort();
        private readonly StringBuilder output = new StringBuilder();
        private Process process;

        public MachineProgram()
        {
            var testBin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var root = testBin.Parent.Parent.Parent.Parent.Parent.FullName;
            var programBin = Path.Combine(root, "SCADA_DAQ", "bin", testBin.Parent.Name, testBin.Name);
            foreach (var file in Directory.GetFiles(programBin, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(programBin.Length).TrimStart('/');
                if (relative.EndsWith(".db") || relative == "UserConfig.xml" || relative.StartsWith("Log") || relative.StartsWith("Data/") || relative.StartsWith("CSScript") || relative.StartsWith("SCADA_DAQ.CSScript."))
                    continue;
                var target = Path.Combine(Dir, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // the program's servers on free ports, so that the test runs beside other programs
            var sqlFile = Path.Combine(Dir, "Database", "LocalApp.sql");
            var sql = File.ReadAllText(sqlFile)
                .Replace("\"Port\":7888,\"EnableSwagger\"", $"\"Port\":{RestPort},\"EnableSwagger\"")
                .Replace("{\"Port\":7881,", $"{{\"Port\":{FreePort()},")
                .Replace("\"Port\":5502,", $"\"Port\":{ModbusSlavePort},");
            File.WriteAllText(sqlFile, sql);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>What the program has written to its console so far.</summary>
        public string Output { get { lock (output) return output.ToString(); } }

        public void Start()
        {
            var started = new ManualResetEventSlim();
            var psi = new ProcessStartInfo("mono", "SCADA_DAQ.exe -service")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(psi);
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
            Assert.True(started.Wait(TimeSpan.FromSeconds(90)), "program did not start its services:\n" + Output);
        }

        /// <summary>POST /api/RpcInvoke/Invoke with {"RpcPara":{"Method":…,"Paras":[…]}}; the response envelope.</summary>
        public JObject Rpc(string method, params object[] paras)
        {
            using (var client = new HttpClient())
            {
                var body = new JObject { ["RpcPara"] = new JObject { ["Method"] = method, ["Paras"] = JArray.FromObject(paras) } };
                var response = client.PostAsync($"http://127.0.0.1:{RestPort}/api/RpcInvoke/Invoke", new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>Reads until the condition holds (at most the given seconds); the last value read.</summary>
        public static T WaitFor<T>(Func<T> read, Func<T, bool> condition, int seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            var value = read();
            while (!condition(value))
            {
                Assert.True(DateTime.Now < until, "condition not reached in time, last value: " + value);
                Thread.Sleep(200);
                value = read();
            }
            return value;
        }

        /// <summary>SIGINT, as Ctrl+C; the program stops its services and exits.</summary>
        public void Stop()
        {
            if (process == null) return;
            Process.Start("kill", "-INT " + process.Id).WaitForExit();
            if (!process.WaitForExit(30000)) process.Kill();
            process.WaitForExit();
            process.Dispose();
            process = null;
        }

        public void Dispose()
        {
            try { Stop(); } catch (Exception) { }
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }
}
