/*
 * Device config models on BaseDeviceConfig: an instrument with no extra settings, and a device
 * adding listen and heartbeat register names. JSON omits these names when null or empty.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;
using SCADA.CommonLib;



namespace SCADA_DAQ.Plugin.Machine.Config
{
    [XmlRoot("Instrument")]

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class InstrumentConfig : BaseDeviceConfig
    {
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DeviceConfig : BaseDeviceConfig
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue("")]
        public string ListenReg { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue("")]
        public string HeartHeatReg { get; set; }
    }
}
