/*
 * Mention block of a DingDing message: IDs to @ and an everyone flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.DingDing
{
    class At
    {
        [JsonProperty("atMobiles")]
        public List<string> AtMobiles { get; set; }

        [JsonProperty("isAtAll")]
        public bool IsAtAll { get; set; }
    }
}
