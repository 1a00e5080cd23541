/*
 * FeiShu webhook reply; its code and msg fields map to Errcode and Errmsg.
 */
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.FeiShu
{
    public class FeiShuRsp
    {
        [JsonProperty("code")]
        public int Errcode { get; set; }
        [JsonProperty("msg")]
        public string Errmsg { get; set; }
    }
}
