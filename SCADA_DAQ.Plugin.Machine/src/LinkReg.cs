using Newtonsoft.Json;
using SCADA.CommonLib.Runtime;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// 描述实体属性连接关系
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LinkReg
    {
        public LinkReg()
        {
        }
        /// <summary>
        /// 连接的对象
        /// </summary>
        [JsonIgnore]
        public string MachineId { get; set; }
        /// <summary>
        /// 连接的变量名
        /// </summary>
        public string Variable { get; set; }

        [JsonIgnore]
        public string ParentMachineId { get; set; }

        public string GetRealMachineId()
        {
            // An empty MachineId or "this" means the link points at the owning machine, so
            // ParentMachineId is used.
            if (!string.IsNullOrEmpty(MachineId) && MachineId != "this")
                return MachineId;
            else
                return ParentMachineId;
        }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public LinkProperty LinkProperty { get; set; }

        public override string ToString()
        {
            // Returns null rather than a partial "id." string when the machine (an empty MachineId
            // means the owning machine) or the variable is missing.
            // Example: MachineId "M1" and Variable "Temp" give "M1.Temp".
            var machineId = GetRealMachineId();
            if (string.IsNullOrEmpty(machineId) || string.IsNullOrEmpty(Variable))
                return null;
            return machineId + "." + Variable;
        }
    }
}
