/*
 * Connection states: unknown 0, connected 1, not connected 2.
 */
namespace SCADA.CommonLib
{
    public enum ConnectStates
    {
        [EnumDisplay("未知")]
        UnKnown = 0,
        [EnumDisplay("已连接")]
        Connected = 1,
        [EnumDisplay("位连接")]
        UnConnected = 2
    }

}
