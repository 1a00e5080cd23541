namespace SCADA.Instrument.InstrumentType.Safety
{    /// <summary>
     /// 参数信息，参数设置后，会返回本帧内容
     /// </summary>
    public class HipotParameter : InstrumentResponsePara
    {
        /// <summary>
        /// Holds one parameter set per test type; a type the frame did not include stays null, so
        /// callers must check each before use.
        /// </summary>
        public HipotParameter(BaseInstrument instrument) : base(instrument) { }
        /// <summary>
        /// 交流参数
        /// </summary>
        public HipotAC HipotAC { get; set; }
        /// <summary>
        /// 直流参数
        /// </summary>
        public HipotDC HipotDC { get; set; }
        /// <summary>
        /// 绝缘参数
        /// </summary>
        public HipotIR HipotIR { get; set; }
    }
}
