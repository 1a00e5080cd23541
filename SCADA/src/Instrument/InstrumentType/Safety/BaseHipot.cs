namespace SCADA.Instrument.InstrumentType.Safety
{
    /// <summary>
    /// Common withstand-test parameters shared by the AC, DC and insulation parameter types; each
    /// subclass sets HipotType in its constructor.
    /// </summary>
    public abstract class BaseHipot : InstrumentResponsePara
    {
        public BaseHipot(BaseInstrument instrument) : base(instrument) { }

        /// <summary>
        /// 耐压类型
        /// </summary>
        public HipotTypes HipotType { get; set; }
        /// <summary>
        /// 测试电压
        /// </summary>
        public double Voltage { get; set; }
        /// <summary>
        /// 测试电流
        /// </summary>
        public double Current { get; set; }
        /// <summary>
        /// 上限电流
        /// </summary>
        public double UpperCurrent { get; set; }
        /// <summary>
        /// 下限电流
        /// </summary>
        public double LowCurrent { get; set; }
        /// <summary>
        /// 升压时间
        /// </summary>
        public double RaiseTime { get; set; }
        /// <summary>
        /// 降压时间
        /// </summary>
        public double FallTime { get; set; }

        /// <summary>
        /// 电弧电流
        /// </summary>
        public double ARCCurrent { get; set; }
    }
}
