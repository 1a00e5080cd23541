using Newtonsoft.Json.Linq;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Core.Service;
using System;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Core
{
    [Collection("Core")]
    public class ServiceHostTests
    {
        private static bool Listening(int port)
        {
            using (var client = new TcpClient())
            {
                try { client.Connect("127.0.0.1", port); return true; } catch (SocketException) { return false; }
            }
        }

        private static int FreePortInRange()
        {
            for (int port = 7300; port < 7888; port++)
            {
                if (!Listening(port))
                    return port;
            }
            throw new InvalidOperationException("no free port");
        }

        /// <summary>Service management RPCs — query page, edit (insert, then a type change), config, restart, delete.</summary>
        [Fact]
        public void ServiceManagementRpcs()
        {
            using (var app = new CoreTestApp())
            {
                ((BaseDB)app.RuntimeInfo.LocalAppDB).SO.ExecuteNonQuery("DELETE FROM Sys_Service");
                app.ServiceHost = ServiceHost.Instance;
                Assert.True(ServiceHost.Instance.Start(app), "start");

                var page = CoreTestApp.Call("GetServiceQueryPage");
                Assert.True(page.IsSucceed, $"{page.Error?.Message}");
                Assert.Contains("服务模组", JToken.FromObject(page.Data).ToString());

                int port = FreePortInRange();
                string config = "{\"Port\":" + port + "}";
                var inserted = CoreTestApp.Call("EditService", new { ServiceType_Str = "Not.A.Service", ServiceName_Str = "ws", ServiceConfig_Str = config, IsEnable_Bit = true, StartSquence_Int = 1 });
                Assert.True(inserted.IsSucceed, $"{inserted.Error?.Message}");

                var rows = JToken.FromObject(CoreTestApp.Call("GetServiceConfig", new { ServiceName_Str = "ws" }).Data);
                var row = rows["Datas"][0];
                long id = (long)row["ID"];
                Assert.Equal("Not.A.Service", (string)row["ServiceType_Str"]);

                // the type change must be saved (EditService used to write the type list instead)
                var edited = CoreTestApp.Call("EditService", new { ID = id, ServiceType_Str = typeof(WebSocketServer).FullName, ServiceName_Str = "ws", ServiceConfig_Str = config, IsEnable_Bit = true, StartSquence_Int = 1 });
                Assert.True(edited.IsSucceed, $"{edited.Error?.Message}");
                Assert.True((bool)CoreTestApp.Call("RestartServiceHost").Data);
                rows = JToken.FromObject(CoreTestApp.Call("GetServiceConfig", new { ServiceName_Str = "ws" }).Data);
                Assert.True(Listening(port), rows.ToString());
                Assert.Equal(typeof(WebSocketServer).FullName, (string)rows["Datas"][0]["ServiceType_Str"]);
                Assert.Equal("启动成功", (string)rows["Datas"][0]["ServiceState_Str"]);

                Assert.True((bool)CoreTestApp.Call("DeleteService", new object[] { new[] { new { ID = id } } }).Data);
                Assert.True((bool)CoreTestApp.Call("RestartServiceHost").Data);
                Thread.Sleep(200);
                Assert.False(Listening(port));
                Assert.Empty(ServiceHost.Instance.ServiceCollection);
            }
        }

        /// <summary>A service that failed before and now starts is stored as started, its old message cleared.</summary>
        [Fact]
        public void StartClearsOldFailureMessage()
        {
            using (var app = new CoreTestApp())
            {
                var db = (BaseDB)app.RuntimeInfo.LocalAppDB;
                db.SO.ExecuteNonQuery("DELETE FROM Sys_Service");
                db.SO.ExecuteNonQuery($"INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, ServiceConfig_Str, ServiceState_Str, ServiceMessage_Str, IsEnable_Bit) VALUES ('ws', '{typeof(WebSocketServer).FullName}', '{{\"Port\":{FreePortInRange()}}}', '启动失败', 'old failure', 1)");
                app.ServiceHost = ServiceHost.Instance;
                try
                {
                    Assert.True(ServiceHost.Instance.Start(app), "start");
                    Assert.Equal("启动成功", db.SO.ExecuteScalar("select ServiceState_Str from Sys_Service").ReturnValue);
                    Assert.Equal("", $"{db.SO.ExecuteScalar("select ServiceMessage_Str from Sys_Service").ReturnValue}");
                }
                finally
                {
                    ServiceHost.Instance.Stop();
                }
            }
        }
    }
}
