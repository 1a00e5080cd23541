using System;
using SCADA.CommonLib;
using SCADA.Drive;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// 常量寄存器写入缓存项
    /// </summary>
    public class ConstRegCacheItem : ICacheItem
    {
        public RegInfo RegInfo { get; set; }
        public string Value { get; set; }
        public DateTime CreateDate { get; set; }
    }

    /// <summary>
    /// 常量寄存器保存值
    /// </summary>
    [TableAttribute("Base_ConstReg")]
    public class ConstRegValueItem
    {
        [ColumnAttribute("NodeId_Str")]
        public string NodeId { get; set; }
        [ColumnAttribute("DeviceId_Str")]
        public string DeviceId { get; set; }
        [ColumnAttribute("Variable_Str")]
        public string Variable { get; set; }
        [ColumnAttribute("Path_Str")]
        public string Path { get; set; }
        [ColumnAttribute("DataType_Str")]
        public string DataType { get; set; }
        [ColumnAttribute("Value_Str")]
        public string Value { get; set; }
        [ColumnAttribute("Unit_Str")]
        public string Unit { get; set; }
        [ColumnAttribute("Annotation_Str")]
        public string Annotation { get; set; }
        [ColumnAttribute("ModifyTime_Dt")]
        public DateTime ModifyTime { get; set; }
    }
}
