/*
 * Abstract base for machines driven through a protocol device. Construction stores the parent
 * server, builds the device, registers it with the MachineServer instance under the configured
 * device ID, applies heartbeat, listen, poll-rate and group settings, then restores register
 * values.
 */
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA.CommonLib;
using SCADA.Drive;
using System;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    public abstract class BasePLCMachine : BaseMachine
    {
        /// <summary>
        /// Yields null when BaseDevice is not a BaseProtocol, because it uses an as-cast.
        /// </summary>
        public BaseProtocol BaseProtocol => BaseDevice as BaseProtocol;

        public BasePLCMachine(String deviceID) : this(null, deviceID)
        {

        }

        public BasePLCMachine(MachineServer server, String id)
        {
            this.Parent = server;            
            DeviceInit(id);
        }

        private void DeviceInit(String id)
        {
            var plc = CreateBaseDevice(id);
            // On failure the error is logged and no registration, listening or restore happens.
            if (plc == null)
            {
                Log.Error(id + ",设备创建失败");
                return;
            }
            MachineServer.GetInstance().AddDevice(DeviceConfig.DeviceID, plc);
            plc.HeartHeatRegName = ((Config.DeviceConfig)DeviceConfig).HeartHeatReg;
            plc.BeginListen(((Config.DeviceConfig)DeviceConfig).ListenReg ?? "", DeviceConfig.PollRate);
            plc.DeviceGroup = ((Config.DeviceConfig)DeviceConfig).GroupName;
            RestoreRegValues();
        }
    }
}
