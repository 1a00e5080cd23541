namespace SCADA.Instrument
{
    /// <summary>
    /// 检测结果
    /// </summary>
    public enum MeasureResult
    {
        None,
        OK,
        NG,
    }
}

namespace SCADA.Instrument.Ainuo
{
    /// <summary>
    /// AN96616 运行状态 (the digit the instrument reports)
    /// </summary>
    public enum AN96616RunState
    {
        Standby = 0,
        Setting = 1,
        GroupSetting = 2,
        Testing = 3,
        Finish = 4,
    }
}

namespace SCADA.Instrument.InstrumentType.Safety
{
    /// <summary>
    /// 耐压测试类型: 交流耐压, 直流耐压, 绝缘电阻
    /// </summary>
    public enum HipotTypes
    {
        AC,
        DC,
        IR,
    }
}

namespace SCADA.Instrument.NaPui
{
    public enum PM9805FuntionTypes
    {
        Read,
    }
}
