using System;
using System.Collections.Generic;
using System.Linq;
using SCADA;
using SCADA.Comm;
using SCADA_DAQ.Plugin.Machine;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    [Collection("Drivers")]
    public class DeviceCatalogTests
    {
        /// <summary>
        /// 009's configuration tools create every driver as (null, "0") to list its areas and
        /// registers; each concrete driver in SCADA.dll and SCADA.OpcUa.dll must allow that.
        /// </summary>
        [Fact]
        public void EveryDriverCanBeCreatedWithoutALinkAsTheConfigToolsDo()
        {
            var types = new[] { typeof(BaseDevice).Assembly, typeof(SCADA.OpcUa.OpcUaDevice).Assembly }
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseDevice).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsPublic)
                .ToList();
            Assert.NotEmpty(types);
            var failed = types.Where(t =>
            {
                try
                {
                    var device = (BaseDevice)Activator.CreateInstance(t, null, "0");
                    device.Dispose();
                    return false;
                }
                catch (Exception)
                {
                    return true;
                }
            }).Select(t => t.FullName).ToList();
            Assert.Empty(failed);
        }

        /// <summary>
        /// 009's type lists (e.g. the data-transmit channel columns) store the chosen item's ClassFullName.
        /// </summary>
        [Fact]
        public void TypeDescriptionsCarryTheFullTypeName()
        {
            var infos = DeviceHelper.GetTypeDesc(new List<Type> { typeof(TcpComm), typeof(UdpComm) });
            Assert.Equal(new[] { "SCADA.Comm.TcpComm", "SCADA.Comm.UdpComm" }, infos.Select(t => t.ClassFullName));
        }
    }
}
