/*
 * Settings for one message robot: platform type, webhook address, enable flag, remark and a
 * default mention list that Robot.SendMsg uses when the caller gives none. Each new instance gets
 * a fresh GUID as ID, and System.Text.Json's JsonIgnore keeps that serializer from writing or
 * reading it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot
{
    public class RobotConfig
    {
        [JsonIgnore]
        public string ID { get; set; } = Guid.NewGuid().ToString();

        public bool IsEnable { get; set; }

        public String RobotName { get; set; }
        public RobotType RobotType { get; set; }
        /// <summary>
        /// WebHookUrl
        /// </summary>
        public string WebHookUrl { get; set; }
        /// <summary>
        /// 消息提醒
        /// </summary>
        public List<string> MentionedMobileList { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
