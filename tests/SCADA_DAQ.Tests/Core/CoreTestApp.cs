using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Runtime;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core;
using Host = SCADA_DAQ.Plugin.Core.Service.ServiceHost;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace SCADA_DAQ.Tests.Core
{
    /// <summary>
    /// The program's runtime as the start builds it (SQLite LocalApp/Global databases created from the shipped schema
    /// files in a temp folder); toasts are recorded.
    /// </summary>
    public class CoreTestApp : IApp, IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "scada_core_" + Guid.NewGuid().ToString("N"));
        public List<string> Toasts { get; } = new List<string>();

        public CoreTestApp(int webPort = 7888)
        {
            Directory.CreateDirectory(Folder);
            var local = new LocalDB.DIL.DILDB(Folder, "LocalApp.db");
            var global = new DIL.DILDB(Folder, "Global.db");
            Exec(local, "LocalApp.sql");
            Exec(global, "Global.sql");
            SystemConfig = new SystemConfig { ProductName = "SCADA_DAQ", ProductTitle = "SCADA_DAQ", WebServer = "127.0.0.1", WebServerPort = webPort };
            RuntimeInfo = new RuntimeInfo
            {
                LocalAppDB = local,
                GlobalDB = global,
                ProductId = "SCADA_DAQ",
                ProductName = "SCADA_DAQ",
                ComputerId = "PC-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                ClientId = Guid.NewGuid().ToString(),
                SessionId = Guid.NewGuid().ToString(),
                HostName = Environment.MachineName,
                StartTime = DateTime.Now,
                UidVersion = "1.0.0.0",
                DllNameMatch = "SCADA*.dll",
                PuginPaths = "",
                MenuNameMatch = "UctFrm",
            };
            JalvevikCoreManage.AppRuntime = this;
        }

        private static void Exec(SCADA.CommonLib.Data.DIL.BaseDB db, string schema)
        {
            var result = db.SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", schema)));
            if (!result.IsSucceed)
                throw new InvalidOperationException($"{result.ErrorMessage}");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public ThemeConfig ThemeConfig { get; } = new ThemeConfig();
        public SystemConfig SystemConfig { get; }
        public MonitorConfig MonitorConfig { get; } = new MonitorConfig();
        public RuntimeInfo RuntimeInfo { get; set; }
        public IServiceHost ServiceHost { get; set; }

        public void Restart(bool runAsAdmin) { Toasts.Add("restart"); }
        public void Restart() { Toasts.Add("restart"); }
        public void ReLoadLicense() { }
        public void ShowToast(object message, ControlStyle toastType = ControlStyle.Default, int showTime = 2000) { lock (Toasts) Toasts.Add($"{message}"); }
        public void ShowShortToast(object message, ControlStyle toastType = ControlStyle.Default) { lock (Toasts) Toasts.Add($"{message}"); }
        public void ShowLongToast(object message, ControlStyle toastType = ControlStyle.Default) { lock (Toasts) Toasts.Add($"{message}"); }
        public void ShowTrayMessage(string title, string message, ControlStyle messageType = ControlStyle.Info) { lock (Toasts) Toasts.Add($"{title}:{message}"); }

        /// <summary>An RPC the way it arrives from outside: the request JSON, arguments as a JSON array.</summary>
        public static BaseResponse Call(string method, params object[] paras)
        {
            var json = JsonHelper.JsonSerialize(new { RequestId = Guid.NewGuid().ToString(), RpcPara = new { Method = method, Paras = paras } });
            return RpcService.GetInstance().RpcCall(JsonHelper.JsonDeserialize<RpcRequest>(json));
        }

        public void Dispose()
        {
            // the ServiceHost singleton keeps the Sys_Service table of the app it first started with; the next test's app brings its own
            typeof(Host).GetField("_sys_Service", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Host.Instance, null);
            // so does the JobService singleton with its job tables
            foreach (var table in new[] { "_sys_JobScheduler", "_sys_JobSchedulerExcuteLog" })
                typeof(SCADA_DAQ.Plugin.Core.SystemJob.JobService).GetField(table, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SCADA_DAQ.Plugin.Core.SystemJob.JobService.Instance, null);
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
