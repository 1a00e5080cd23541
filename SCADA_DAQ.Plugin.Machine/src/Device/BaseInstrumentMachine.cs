using System;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    /// <summary>
    /// 仪表设备基类:创建仪表驱动,注册到服务并开始监听
    /// </summary>
    public abstract class BaseInstrumentMachine : BaseMachine
    {
        protected BaseInstrumentMachine(string id) : this(null, id)
        {
        }

        protected BaseInstrumentMachine(MachineServer server, string id)
        {
            Parent = server;
            var device = CreateBaseDevice(id);
            if (device == null)
            {
                Log.Error(id + ",设备创建失败");
                return;
            }
            Parent.AddDevice(DeviceConfig.DeviceID, device);
            device.BeginListen("", DeviceConfig.PollRate);
            RestoreRegValues();
        }
    }
}
