/*
 * Result response that adds Wave, a list of integer points for a curve; Wave stays null until
 * something assigns it.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SCADA.Instrument.OMKQN
{
    /// <summary>
    /// OMKQN 扭簧拉力仪返回的结果
    /// </summary>
    public class YG211SResultResponse : InstrumentResponsePara
    {
        public YG211SResultResponse(BaseInstrument instrument):base(instrument)
        {
        }
        /// <summary>
        /// 拉力曲线
        /// </summary>
        public List<Point> Wave { get; set; }
    }
}
