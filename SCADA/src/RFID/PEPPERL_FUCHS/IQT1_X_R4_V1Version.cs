using SCADA.Drive;
using System;

namespace SCADA.RFID.PEPPERL_FUCHS
{
    /// <summary>
    /// IQT1/X/R4/V1读写头的版本信息
    /// </summary>
    public class IQT1_X_R4_V1Version
    {
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 类型编码
        /// </summary>
        public string TypeCode { get; set; }
        /// <summary>
        /// 部件号
        /// </summary>
        public string PartNo { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public string SWNo{get;set;}
        /// <summary>
        /// 日期(最后固件安装的日期十进制110619代表2011年6月19日)
        /// </summary>
        public string Date { get; set; }
    }
}
