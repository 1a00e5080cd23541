using Newtonsoft.Json;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// 带连接和报警触发配置的寄存器注释
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class RegAnnotationEx : RegAnnotation
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 连接的寄存器
        /// </summary>
        public LinkReg LinkReg { get; set; } = new LinkReg();
        /// <summary>
        /// 触发模式(报警/事件)
        /// </summary>
        public TriggerModel TriggerModel { get; set; }
        /// <summary>
        /// 触发参数
        /// </summary>
        public TriggerParameter TriggerParameter { get; set; }
    }
}
