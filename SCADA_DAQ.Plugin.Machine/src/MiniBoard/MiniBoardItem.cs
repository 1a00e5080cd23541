using System.Collections.Generic;
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard;

namespace SCADA_DAQ.Plugin.Machine.MiniBoard
{
    /// <summary>
    /// 简易看板项
    /// </summary>
    public class MiniBoardItem
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Desc { get; set; }
        public bool IsEnable { get; set; } = true;
        public string MachineId { get; set; }
        [JsonIgnore]
        public string ParentMachineId { get; set; }
        public MiniBoardItemType MiniBoardItemType { get; set; }
        public CardStyle BoardStyle { get; set; }
        public string ConstValue { get; set; }
        public LinkReg LinkReg { get; set; } = new LinkReg();
        public List<MiniBoardItemParameter> Paras { get; set; } = new List<MiniBoardItemParameter>();

        /// <summary>
        /// 为空或"this"时使用看板的设备
        /// </summary>
        public string GetRealMachineId()
        {
            if (!string.IsNullOrEmpty(MachineId) && MachineId != "this")
                return MachineId;
            return ParentMachineId;
        }
    }
}
