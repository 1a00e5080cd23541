namespace SCADA.Instrument.InstrumentType.Safety
{
    /// <summary>
    /// 测试结果
    /// </summary>
    public class SafetyResult : InstrumentResponsePara
    {
        /// <summary>
        /// Base result for safety tests with the measured electrical values; HiPortResutl extends
        /// it.
        /// </summary>
        public SafetyResult(BaseInstrument instrument) : base(instrument)
        {
        }
        /// <summary>
        /// 直流电压
        /// </summary>
        public double DCVoltage { get; set; }
        /// <summary>
        /// 直流电流
        /// </summary>
        public double DCCurrent { get; set; }
        /// <summary>
        /// 交流有功功率
        /// </summary>
        public double Power { get; set; }
        /// <summary>
        /// 频率
        /// </summary>
        public double Frequence { get; set; }
        /// <summary>
        /// 功率因数
        /// </summary>
        public double PowerFactor { get; set; }
        /// <summary>
        /// 相位
        /// </summary>
        public double Phase { get; set; }
    }
}
