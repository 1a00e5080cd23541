/*
 * Message robot kinds, numbered from zero in order, so an unset value means WeCom.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot
{
    /// <summary>
    /// 机器人类型
    /// </summary>
    public enum RobotType
    {
        [EnumDisplay("企业微信")]
        WeCom = 0,
        [EnumDisplay("飞书")]
        FeiShu = 1,
        [EnumDisplay("钉钉")]
        DingDing = 2,
    }
}
