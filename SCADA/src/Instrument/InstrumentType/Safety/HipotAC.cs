/*
 * AC hipot settings: the constructor fixes the test type to AC, and the class adds a test
 * frequency.
 */
namespace SCADA.Instrument.InstrumentType.Safety
{
    public class HipotAC : BaseHipot
    {
        public HipotAC(BaseInstrument instrument) : base(instrument)
        {
            HipotType = HipotTypes.AC;
        }
        /// <summary>
        /// 频率
        /// </summary>
        public double Frequence { get; set; }
    }
}
