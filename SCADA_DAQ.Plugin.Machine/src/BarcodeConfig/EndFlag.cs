using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.BarcodeConfig
{
    /// <summary>
    /// 结束标志
    /// </summary>
    public enum EndFlag
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0x00,
        /// <summary>
        /// CR
        /// </summary>
        [EnumDisplay("CR ( 0x0D )")]
        CR = 0x0D,
        /// <summary>
        /// LF
        /// </summary>
        [EnumDisplay("LF ( 0x0A )")]
        LF = 0x0A,

        /// <summary>
        /// 3 ETX
        /// </summary>
        [EnumDisplay("ETX ( 0x03 )")]
        ETX = 0x03,

        /// <summary>
        /// CR_LF
        /// </summary>
        [EnumDisplay("CR_LF ( 0x0D 0x0A )")]
        CR_LF = 0x0F,
    }
}
