/*
 * Modbus transport choice; ModbusTcp is zero, the default for an unset value.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.ModbusSlave
{
    /// <summary>
    /// Modbus工作模式
    /// </summary>
    public enum ModbusWorkModel
    {
        [EnumDisplay("ModbusTcp")]
        ModbusTcp = 0,
        [EnumDisplay("ModbusRtu")]
        ModbusRtu = 1
    }
}
