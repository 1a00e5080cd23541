/*
 * Barcode reader settings: decoding rules (start and end markers and a filter) and an optional
 * link to a machine and a variable. XmlRoot and XmlElement keep the XML element named
 * BarcodeReaderConfig even though the property is BarcodeReadConfig.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml.Serialization;
using SCADA_DAQ.Plugin.Machine.Config;

namespace SCADA_DAQ.Plugin.Machine.BarcodeConfig
{
    [XmlRoot("BarcodeReaderConfig")]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BarcodeDecodeConfig
    {
        [XmlAttribute]
        public StartFlag StartChar { get; set; }
        [XmlAttribute]
        public string Filter { get; set; }
        /// <summary>
        /// Frames end with CR unless configured otherwise.
        /// </summary>
        [XmlAttribute]
        public EndFlag EndChar { get; set; } = EndFlag.CR;

    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    [XmlRoot("BarcodeReader")]
    public class BarcodeReaderConfig : BaseDeviceConfig
    {
        [XmlElement("BarcodeReaderConfig")]
        public BarcodeDecodeConfig BarcodeReadConfig { get; set; }

        /// <summary>
        /// DefaultValue("") lets JSON omit an empty link ID, and ItemNullValueHandling omits a null
        /// one.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue("")]
        public string LinkMachineId { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue("")]
        public string LinkVariable { get; set; }
    }
}
