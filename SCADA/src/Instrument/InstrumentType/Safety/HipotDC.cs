/*
 * DC hipot settings: the constructor fixes the test type to DC, and the class adds a hold time to
 * the shared hipot values.
 */
namespace SCADA.Instrument.InstrumentType.Safety
{
    /// <summary>
    /// 直流耐压
    /// </summary>
    public class HipotDC : BaseHipot
    {
        public HipotDC(BaseInstrument instrument) : base(instrument)
        {
            HipotType = HipotTypes.DC;
        }
        /// <summary>
        /// 保压时间
        /// </summary>
        public double WaitTime { get; set; }
    }
}
