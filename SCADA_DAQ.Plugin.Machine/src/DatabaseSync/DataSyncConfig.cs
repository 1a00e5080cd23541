using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Machine.DatabaseSync
{
    /// <summary>
    /// 数据库同步配置项
    /// </summary>
    public class DataSyncConfig:TriggerTaskConfig
    {  
        /// <summary>
        /// 源数据库资源Id
        /// </summary>
        public string SrcDatabaseResourceId { get; set; }
        /// <summary>
        /// 源数据库配置对象
        /// </summary>
        [JsonIgnore]
        public string SrcDatabase { get; set; }
        /// <summary>
        /// 目标数据库资源Id
        /// </summary>
        public string DstDatabaseResourceId { get; set; }
        /// <summary>
        /// 目标数据库配置对象
        /// </summary>
        [JsonIgnore]
        public string DstDatabase { get; set; }
        /// <summary>
        /// 源数据表
        /// </summary>
        public string SrcTableName { get; set; }
        /// <summary>
        /// 目标数据表
        /// </summary>
        public string DstTableName { get; set; }
        /// <summary>
        /// 数据库同步配置
        /// </summary>
        public DatabaseSyncConfig DatabaseSyncConfig { get; set; }
        /// <summary>
        /// 表映射关系配置
        /// </summary>
        public List<DatabaseSyncMappingItem> Mapping { get; set; }
    }
}
