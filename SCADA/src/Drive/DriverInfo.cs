using System.Collections.Generic;

namespace SCADA.Drive
{
    /// <summary>
    /// 驱动信息
    /// 厂商型号驱动名
    /// </summary>
    public class DriverInfo
    {
        /// <summary>
        /// 厂商
        /// </summary>
        public string Corporation { get; set; }
        /// <summary>
        /// 机型
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// 驱动名
        /// </summary>
        public string DriverName { get; set; }
        /// <summary>
        /// 支持的寄存器分区
        /// </summary>
        public List<RegArea> RegAreas { get; set; }
    }
}
