using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using System;
using System.ComponentModel;
using System.Threading;

namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    [DisplayName("OPCUA 服务器")]
    public class OpcUaServer : BaseService<OpcUAServerConfigViewModel>
    {
        public OpcUaServer(OpcUAServerConfigViewModel config) : base(config)
        {
            // The address space is built from the machine server's devices, so this service follows
            // it: started again (with the new devices) when it starts, stopped when it stops.
            machineServer = MachineServer.GetInstance();
            machineServer.Started += MachineServer_Started;
            machineServer.Stopped += MachineServer_Stopped;
        }
        OpcuaManagement server;
        MachineServer machineServer;

        private void MachineServer_Started(object sender, EventArgs e)
        {
            Start();
        }

        public override bool Start()
        {
            new Thread(() =>
            {
                try
                {

                    // Started again by the machine server: the server built from the old devices stops first.
                    server?.Stop();
                    server = new OpcuaManagement();
                    server.CreateServerInstance(this.Config.ToOpcUAServerConfig()).Wait();
                }
                catch (Exception)
                {
                    Log.Error("OPCUA服务器启动失败");
                }
                while (IsRunning)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }).Start();
            return base.Start();
        }
        private void MachineServer_Stopped(object sender, EventArgs e)
        {
            Stop();
        }
        public override bool Stop()
        {
            base.Stop();
            if (server != null)
            {
                server.Stop();
            }
            return base.Stop();
        }
    }
}
