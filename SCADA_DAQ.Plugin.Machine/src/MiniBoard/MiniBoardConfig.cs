using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine.MiniBoard
{
    /// <summary>
    /// 简易看板配置
    /// </summary>
    public class MiniBoardConfig
    {
        public string ID { get; set; } = Guid.NewGuid().ToString();
        public string BoardID { get; set; }
        public string BoardName { get; set; }
        public string BoardDesc { get; set; }
        public string SubTitle { get; set; }
        public string GroupName { get; set; }
        public bool IsEnable { get; set; } = true;
        /// <summary>
        /// 看板默认设备,看板项没有指定设备时使用
        /// </summary>
        public string MachineId { get; set; }
        /// <summary>
        /// 访问密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 刷新周期
        /// </summary>
        public int RefreshCycle { get; set; }
        public BoardStyle BoardStyle { get; set; }
        public BoardLayoutConfig BoardLayout { get; set; }
        /// <summary>
        /// 布局样式
        /// </summary>
        [JsonIgnore]
        public string CssLayout => BoardLayout?.ToString();
        public List<MiniBoardItem> MiniBoardItems { get; set; } = new List<MiniBoardItem>();
    }
}
