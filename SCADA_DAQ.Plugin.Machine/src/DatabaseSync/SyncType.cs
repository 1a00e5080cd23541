/*
 * Two sync modes; Time is zero, so an unset value means Time.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.DatabaseSync
{
    public enum SyncType
    {
        [EnumDisplay("按时间")]
        Time = 0,
        [EnumDisplay("按标志位")]
        Flag = 1,
    }
}
