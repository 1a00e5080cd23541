/*
 * Two board styles, dark and light, valued 10 and 11.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.MiniBoard
{ 
    public enum BoardStyle
    {
        [EnumDisplay("科技-深色")]
        DefaultDark = 10,

        [EnumDisplay("科技-浅色")]
        DefaultLight = 11
    }
}
