/*
 * DingDing webhook reply, read with WeCom's errcode and errmsg fields.
 */
namespace SCADA_DAQ.Plugin.Machine.MsgRobot.DingDing
{
    class DingRsp:WeCom.WeComRsp
    {
    }
}
