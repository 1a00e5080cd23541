/*
 * Machine backed by an RFID reader. Construction only creates the base device, without the PLC
 * machine's registration or listening setup, and ReadId delegates to the reader.
 */
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA.CommonLib;
using SCADA.Drive;
using SCADA.RFID;
using System;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    public class BaseRFIDMachine : BaseMachine
    {
        public BaseRFID RFIDReader => (BaseRFID)(object)BaseDevice;

        public BaseRFIDMachine(String id)
        {
            DeviceInit(id);
        }

        public String ReadId()
        {
            return RFIDReader.ReadID();
        }

        private void DeviceInit(String id)
        {
            CreateBaseDevice(id);
        }
    }
}
