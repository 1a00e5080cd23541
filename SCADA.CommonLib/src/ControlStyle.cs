/*
 * Style levels from None (0) to Danger (6), used as the toast and tray message type.
 */
namespace SCADA.CommonLib
{
    public enum ControlStyle
    {
        None = 0,
        Default = 1,
        Primary = 2,
        Success = 3,
        Info = 4,
        Warning = 5,
        Danger = 6,
    }
}
