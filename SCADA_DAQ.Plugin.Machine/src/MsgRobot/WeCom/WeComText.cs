/*
 * Text part of a WeCom message: content plus mentioned_mobile_list, which Robot fills with the
 * resolved mention strings exactly as they are, nulls included.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot.WeCom
{
    class WeComText
    {
        [JsonProperty("content")]
        public string Content { get; set; }
        /// <summary>
        /// 提醒成员列表
        /// </summary>
        [JsonProperty("mentioned_mobile_list")]
        public List<string> MentionedMobileList { get; set; }
    }
}
