/*
 * Startup modes with EnumDisplay labels; Normal is 0 and Tary 1 by declaration order.
 */
namespace SCADA.CommonLib.Runtime
{
    public enum StartupModel
     {
         [EnumDisplay("普通模式")]
        Normal,
         [EnumDisplay("托盘模式")]
        Tary
     }
}
