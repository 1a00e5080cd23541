using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// Sync direction between this device and the distribution side. TwoWay is 0, so it is the
    /// default value.
    /// </summary>
    public enum TransmitModel
    {
        /// <summary>
        /// 双向
        /// </summary>
        [EnumDisplay("双向")]
        TwoWay = 0,
        /// <summary>
        /// 只把本设备数据同步到分发
        /// </summary>
        [EnumDisplay("源->分发")]
        OnlySource = 1,
        /// <summary>
        /// 只把本分发的数据同步到本设备
        /// </summary>
        [EnumDisplay("源<-分发")]
        OnlyToSource = 2,
    }
}
