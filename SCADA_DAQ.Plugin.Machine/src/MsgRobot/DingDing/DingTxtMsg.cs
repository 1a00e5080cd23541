/*
 * Top-level DingDing text message built by Robot; msgtype defaults to text, and At is left unset
 * when no mention list is given.
 */
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine.MsgRobot.WeCom;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.DingDing
{
    class DingTxtMsg
    {
        [JsonProperty("at")]
        public At At { get; set; }

        [JsonProperty("text")]
        public DingText Text { get; set; }

        [JsonProperty("msgtype")]
        public string Msgtype { get; set; } = "text";
    }
}
