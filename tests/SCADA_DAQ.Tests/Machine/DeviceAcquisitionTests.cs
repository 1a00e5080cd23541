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
    /// The program as the README starts it, with the shipped DeviceCfg.json (one simulated device), reached over RPC.
    /// </summary>
    public class DeviceAcquisitionTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "scada_machine_" + Guid.NewGuid().ToString("N"));
        private readonly int restPort = FreePort();

        public DeviceAcquisitionTests()
        {
            var testBin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var root = testBin.Parent.Parent.Parent.Parent.Parent.FullName;
            var programBin = Path.Combine(root, "010_SCADADAQ", "bin", testBin.Parent.Name, testBin.Name);
            foreach (var file in Directory.GetFiles(programBin, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(programBin.Length).TrimStart('/');
                if (relative.EndsWith(".db") || relative == "UserConfig.xml" || relative.StartsWith("Log") || relative.StartsWith("CSScript") || relative.StartsWith("SCADA_DAQ.CSScript."))
                    continue;
                var target = Path.Combine(dir, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // the program's servers on free ports, so that the test runs beside other programs
            var sqlFile = Path.Combine(dir, "Database", "LocalApp.sql");
            var sql = File.ReadAllText(sqlFile)
                .Replace("\"Port\":7888,\"EnableSwagger\"", $"\"Port\":{restPort},\"EnableSwagger\"")
                .Replace("{\"Port\":7881,", $"{{\"Port\":{FreePort()},")
                .Replace("\"Port\":5502,", $"\"Port\":{FreePort()},");
            File.WriteAllText(sqlFile, sql);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private JObject Rpc(string method, params object[] paras)
        {
            using (var client = new HttpClient())
            {
                var body = new JObject { ["RpcPara"] = new JObject { ["Method"] = method, ["Paras"] = JArray.FromObject(paras) } };
                var response = client.PostAsync($"http://127.0.0.1:{restPort}/api/RpcInvoke/Invoke", new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void SimulatedDeviceFromDeviceCfgIsScannedConnectedAndTakesWrittenValues()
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
                try
                {
                    Assert.True(started.Wait(TimeSpan.FromSeconds(90)), "program did not start its services");

                    var info = (JObject)Rpc("GetMachineRunInfo", new JObject())["Data"][0];
                    Assert.Equal("SimDevice", (string)info["DeviceID"]);
                    Assert.True((bool)info["Simulated"]);

                    Assert.True((bool)Rpc("WriteSignalReg", "SimDevice", "4X1", "123")["Data"]);
                    var first = (JObject)Rpc("GetListenReg", "SimDevice")["Data"];
                    Assert.Equal("123", (string)first["4X1"]["Reading"]);
                    Thread.Sleep(1500);
                    var second = (JObject)Rpc("GetListenReg", "SimDevice")["Data"];
                    Assert.True((long)second["Sys_TotalScanCount"]["Value"] > (long)first["Sys_TotalScanCount"]["Value"]);

                    info = (JObject)Rpc("GetMachineRunInfo", new JObject())["Data"][0];
                    Assert.Equal(1, (int)info["ConnectState"]);   // Connected
                    Assert.Equal(2, (int)info["DeviceRunState"]); // Auto
                }
                finally
                {
                    Process.Start("kill", "-INT " + process.Id).WaitForExit();
                    if (!process.WaitForExit(30000)) process.Kill();
                    process.WaitForExit();
                }
            }
        }
    }
}
