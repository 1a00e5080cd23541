/*
 * Result response that adds one integer, CoilNumber, to the common instrument response data.
 */
using SCADA.Instrument;


namespace SCADA.Instrument.OMKQN
{
    /// <summary>
    /// YG110A结果响应
    /// </summary>
    public class YG110AResultResponse : InstrumentResponsePara
    {
        public YG110AResultResponse(BaseInstrument instrument) : base(instrument) 
        {
        }
        /// <summary>
        /// 批次
        /// </summary>
        public int CoilNumber { get; set; }
    }
}
