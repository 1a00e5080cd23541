using Newtonsoft.Json.Linq;
using SCADA_DAQ.Plugin.Core.NodeManage;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Core
{
    [Collection("Core")]
    public class LocalNodeServiceTests
    {
        /// <summary>
        /// Node discovery as 007's node screen runs it: the range of a card's address, a scan that this node answers,
        /// and the node RPCs GetClinetInfo / ComputerInfoUpdate.
        /// </summary>
        [Fact]
        public void ScanFindsThisNodeAndNodeRpcs()
        {
            using (var app = new CoreTestApp())
            {
                uint ip = LocalNodeService.IPToInt("192.168.1.77");
                Assert.Equal(0xC0A8014Du, ip);
                Assert.Equal("192.168.1.0-192.168.1.255", $"{LocalNodeService.IntToIP(ip >> 8 << 8)}-{LocalNodeService.IntToIP((ip >> 8 << 8) + 255)}");

                int port = CoreTestApp.FreePort();
                var service = CoreServices.Start<LocalNodeService>(app, "{\"Port\":" + port + "}");
                try
                {
                    var nodes = service.IpScan("127.0.0.1-127.0.0.1;\r\n127.0.0.1", port, false, "Who is JALVEVIK node\r\n", "I'm JALVEVIK node").Result;
                    Assert.Equal(2, nodes.Count);
                    Assert.All(nodes, t => Assert.Equal(app.RuntimeInfo.ClientId, t.ClientId));
                    Assert.Equal("127.0.0.1", nodes[0].IpAddress);

                    Assert.True((bool)CoreTestApp.Call("ComputerInfoUpdate", "工位1").Data);
                    var info = JToken.FromObject(CoreTestApp.Call("GetClinetInfo").Data);
                    Assert.Equal("工位1", (string)info["ComputerTag"]);
                    Assert.Equal(app.RuntimeInfo.ComputerId, (string)info["ComputerId"]);
                }
                finally
                {
                    service.Stop();
                }
            }
        }
    }
}
