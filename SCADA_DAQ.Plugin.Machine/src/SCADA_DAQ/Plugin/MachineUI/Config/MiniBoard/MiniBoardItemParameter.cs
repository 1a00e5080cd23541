/*
 * Describes one parameter shown on a mini board: a display name, a machine ID and a variable name.
 * Null values are left out of JSON, and ParentMachineId is never serialized.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
   public class MiniBoardItemParameter:ObservableObject
    {
        [AutoViewProperty("参数名称")]
        public string ParaName { get; set; }
        /// <summary>
        /// 设备id
        /// </summary>
        [AutoViewProperty("设备ID")]

        public string MachineId { get; set; }
        [AutoViewProperty("变量名")]

        public string Variable { get; set; }
        [Newtonsoft.Json.JsonIgnore]


        public string ParentMachineId { get; set; }

    }
}
