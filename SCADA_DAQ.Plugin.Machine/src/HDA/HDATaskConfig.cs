using System.Collections.Generic;
using Newtonsoft.Json;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.TriggerTask;

namespace SCADA_DAQ.Plugin.Machine.HDA
{
    /// <summary>
    /// 数据转存任务配置
    /// </summary>
    public class HDATaskConfig : TriggerTaskConfig
    {
        /// <summary>
        /// 数据库资源ID
        /// </summary>
        public string DataBaseResourceId { get; set; }
        /// <summary>
        /// 目标表
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// 列映射,key:列名
        /// </summary>
        public Dictionary<string, HDAMappingItem> Mapping { get; set; } = new Dictionary<string, HDAMappingItem>();
    }

    /// <summary>
    /// 列映射项:值取自连接的寄存器,没有连接时取常量
    /// </summary>
    public class HDAMappingItem
    {
        public ColumnInfo ColumnInfo { get; set; }
        public LinkReg LinkReg { get; set; } = new LinkReg();
        public string ConstValue { get; set; }
        /// <summary>
        /// 寄存器所在设备,为空时使用任务的设备
        /// </summary>
        public string MachineId { get; set; }
    }
}
