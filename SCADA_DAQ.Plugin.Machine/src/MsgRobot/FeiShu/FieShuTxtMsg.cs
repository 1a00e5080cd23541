/*
 * FeiShu text message with msg_type defaulting to text. Content.Text holds the message, and Robot
 * appends any <at> mention tags to that text.
 */
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.FeiShu
{
    public class FeiShuTxtMsg
    {
        [JsonProperty("content")]
        public Content Content { get; set; }
        //消息类型
        [JsonProperty("msg_type")]
        public string MsgType { get; set; } = "text";
    }
    public class Content
    {
        //文本内容。
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
