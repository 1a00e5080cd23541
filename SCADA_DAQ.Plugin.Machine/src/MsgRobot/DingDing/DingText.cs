/*
 * Text body of a DingDing message, written as its content field.
 */
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.DingDing
{
    class DingText
    {
        [JsonProperty("content")]
        public string Content { get; set; }
    }
}
