/*
 * Top-level WeCom text message that Robot posts to the webhook; msgtype defaults to text.
 */
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.WeCom
{


    /// <summary>
    /// 文本消息
    /// </summary>
    class WeComTxtMsg
    {
        [JsonProperty("text")]
        public WeComText Text { get; set; }

        [JsonProperty("msgtype")]
        public string MsgType { get; set; } = "text";
    }
}
