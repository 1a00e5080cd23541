/*
 * WeCom webhook reply; an errcode of 0 means success. DingDing's reply type reuses it.
 */
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.WeCom
{

    class WeComRsp
    {
        [JsonProperty("errcode")]
        public int Errcode { get; set; }
        [JsonProperty("errmsg")]
        public string Errmsg { get; set; }
    }
}
