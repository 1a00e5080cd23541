using SCADA.CommonLib;
using SCADA.CommonLib.Runtime;
using SCADA.CommonLib.Service;
using System;
using System.IO;

namespace SCADA_DAQ.Tests.RESTful
{
    /// <summary>
    /// The runtime the RESTful tests give their services: a global SQLite database in a temp folder (WebCommService
    /// opens its tables there), product name SCADA_DAQ. The program's ServiceApp keeps its database paths in
    /// UserConfig.xml beside the program, so it is not used here.
    /// </summary>
    public sealed class TestApp : IApp, IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "restful-" + Guid.NewGuid().ToString("N"));

        public TestApp()
        {
            Directory.CreateDirectory(Folder);
            var globalDb = new DataBaseConfig { ResourceName = "SysDB", DBType = DatabaseType.Sqlite, FilePath = Path.Combine(Folder, "Global.db") }.GetDB();
            SystemConfig = new SystemConfig { ProductName = "SCADA_DAQ", ProductTitle = "SCADA_DAQ", WebServer = "127.0.0.1" };
            RuntimeInfo = new RuntimeInfo { GlobalDB = new DIL.DILDBV1(globalDb), ProductId = "SCADA_DAQ", ProductName = "SCADA_DAQ" };
        }

        public ThemeConfig ThemeConfig { get; } = new ThemeConfig();
        public SystemConfig SystemConfig { get; }
        public MonitorConfig MonitorConfig { get; } = new MonitorConfig();
        public RuntimeInfo RuntimeInfo { get; set; }
        public IServiceHost ServiceHost { get; set; }

        public void Restart(bool runAsAdmin) { }
        public void Restart() { }
        public void ReLoadLicense() { }
        public void ShowToast(object message, ControlStyle toastType = ControlStyle.Default, int showTime = 2000) { }
        public void ShowShortToast(object message, ControlStyle toastType = ControlStyle.Default) { }
        public void ShowLongToast(object message, ControlStyle toastType = ControlStyle.Default) { }
        public void ShowTrayMessage(string title, string message, ControlStyle messageType = ControlStyle.Info) { }

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
