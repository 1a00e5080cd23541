/*
 * Run modes: Release is 0 and Debug is 1.
 */
namespace SCADA.CommonLib
{
    public enum ExcuteModel
    {
        [EnumDisplay("发行模式")] Release,
        [EnumDisplay("调试模式")] Debug
    }
}
