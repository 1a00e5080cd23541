/*
 * Describes one forwarding task that links a source channel to a destination channel, and lets
 * Json.NET rebuild the polymorphic settings of each channel. ID and the two channel Type
 * properties carry JsonIgnore, so they are neither written nor read. Every instance therefore gets
 * a fresh Guid in ID. SrcComInfo and DstComInfo both go through JsonDataTransmitComConverter,
 * which reads the CommType field of the JSON object to pick which BaseDataTransmitCom subclass to
 * create.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SCADA_DAQ.Plugin.Machine.CommConfig;
using System;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// 数据转发单个任务配置
    /// </summary>
    public class DataTransmitItemConfig
    {
        /// <summary>
        /// 配置唯一标识
        /// </summary>
        [JsonIgnore]
        public string ID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 分组
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 任务名称
        /// </summary>
        public string TransmitTask { get; set; }

        /// <summary>
        /// 任务描述
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnable { get; set; } = true;

        /// <summary>
        /// 源通道
        /// </summary>
        public string SrcChannel { get; set; }

        /// <summary>
        /// 通道类型（绑定设备类型）
        /// </summary>
        [JsonIgnore]
        public Type ScrChannelType { get; set; }

        /// <summary>
        /// 源通道参数
        /// </summary>
        [JsonConverter(typeof(JsonDataTransmitComConverter))]
        public BaseDataTransmitCom SrcComInfo { get; set; }

        /// <summary>
        /// 目标通道
        /// </summary>
        public string DstChannel { get; set; }

        /// <summary>
        /// 通道类型（绑定设备类型）
        /// </summary>
        [JsonIgnore]
        public Type DstChannelType { get; set; }

        /// <summary>
        /// 转发模式
        /// </summary>
        public TransmitModel TransmitModel { get; set; }

        /// <summary>
        /// 目标通道参数
        /// </summary>
        [JsonConverter(typeof(JsonDataTransmitComConverter))]
        public BaseDataTransmitCom DstComInfo { get; set; }

        /// <summary>
        /// 数据报文传输时是否在目标中输出报文
        /// </summary>
        public bool OutputMessage { get; set; }
    }

    /// <summary>
    /// Json解析数据传输通信配置信息转换类
    /// </summary>
    public class JsonDataTransmitComConverter : JsonCreationConverter<BaseDataTransmitCom>
    {
        /// <summary>
        /// Picks the instance from the CommType string alone; objectType plays no part in the
        /// choice.
        /// </summary>
        protected override BaseDataTransmitCom Create(Type objectType, JObject jsonObject)
        {
            // The null-conditional gives null when the CommType key is absent, and that null then
            // falls through the switch.
            var commType = jsonObject["CommType"]?.Value<string>();
            switch (commType)
            {
                // TCP and UDP share one settings class, so "SCADA.Comm.UdpComm" also yields a
                // TcpTransmitConfig.
                case "SCADA.Comm.TcpComm":
                case "SCADA.Comm.UdpComm":
                    return new TcpTransmitConfig();

                case "SCADA.Comm.SerialComm":
                    return new SerialTransmitConfig();

                case "SCADA.Comm.TcpServer":
                    return new TcpServerTransmitConfig();
            }

            // Any CommType not listed above, including a missing one, returns null rather than
            // throwing here.
            return null;
        }
    }
}
