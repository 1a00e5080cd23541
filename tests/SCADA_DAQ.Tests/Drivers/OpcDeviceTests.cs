using System;
using System.Diagnostics;
using System.Threading;
using OPC.Data;
using Opc.Ua;
using SCADA.Comm;
using SCADA.OpcDa;
using SCADA.OpcUa;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// The OPC UA and OPC DA devices against their in-process stand-in servers.
    /// </summary>
    [Collection("Drivers")]
    public class OpcDeviceTests
    {
        internal static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        [Fact]
        public void OpcUaDevice_ReadsWritesAndFollowsSubscription()
        {
            var url = "opc.tcp://127.0.0.1:4840/" + Guid.NewGuid().ToString("N");
            var server = InProcessServer.Start(url);
            server.AddNode("ns=2;s=Count", 5);
            server.AddNode("ns=2;s=Temp", 21.5);
            var device = new OpcUaDevice(new OpcUaComm(new OpcUaConfig { UAUrl = url, LoginMode = LoginMode.Anonymous }), 0);
            try
            {
                // A long poll period: after the first read, changes can only come by subscription.
                device.BeginListen("ns=2;s=Count|ns=2;s=Temp", 60000);
                Assert.True(WaitFor(() => device.ListenReg["ns=2;s=Count"].Int32 == 5), "first read");
                Assert.Equal(21.5, device.ListenReg["ns=2;s=Temp"].Double);

                Assert.True(device.WriteReg("ns=2;s=Count", 9));
                Assert.True(WaitFor(() => device.ListenReg["ns=2;s=Count"].Int32 == 9), "own write by subscription");

                server.Write(new NodeId("ns=2;s=Temp"), 30.25);
                Assert.True(WaitFor(() => device.ListenReg["ns=2;s=Temp"].Double == 30.25), "server change by subscription");

                // An int written to a double node is refused by the server.
                Assert.False(device.WriteReg("ns=2;s=Temp", 1));
            }
            finally
            {
                device.Dispose();
                server.Stop();
            }
        }

        [Fact]
        public void OpcDaDevice_ReadsWritesItsOwnItemAndFollowsDataChange()
        {
            var progId = "SCADA.Test." + Guid.NewGuid().ToString("N");
            var server = InProcessOpcServer.Register(progId);
            server["Tag.A"] = 10;
            server["Tag.B"] = 2.5;
            var device = new OpcDaDevice(new OpcDaComm(new OpcDaConfig { ProgramId = progId, ServerHost = "127.0.0.1" }), 0);
            try
            {
                device.BeginListen("Tag.A|Tag.B", 60000);
                Assert.Equal(10, device.ListenReg["Tag.A"].Value);
                Assert.Equal(2.5, device.ListenReg["Tag.B"].Double);

                // A single write goes to the named item, not to the group's first item.
                Assert.True(device.WriteObject("Tag.B", null, 7.5));
                Assert.Equal(7.5, server["Tag.B"]);
                Assert.Equal(10, server["Tag.A"]);
                Assert.True(WaitFor(() => device.ListenReg["Tag.B"].Double == 7.5));

                server["Tag.A"] = 11;
                Assert.True(WaitFor(() => device.ListenReg["Tag.A"].Value == 11));
            }
            finally
            {
                device.Dispose();
                server.Unregister();
            }
        }
    }
}
