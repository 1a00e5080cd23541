using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.BarcodeConfig
{
    /// <summary>
    /// 开始标志
    /// </summary>
    public enum StartFlag
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0x00,
        /// <summary>
        /// STX
        /// </summary>
        [EnumDisplay("STX ( 0x02 )")]
        STX = 0x02,

        /// <summary>
        /// ENQ
        /// </summary>
        [EnumDisplay("ENQ ( 0x05 )")]
        ENQ = 0x05,
    }
}
