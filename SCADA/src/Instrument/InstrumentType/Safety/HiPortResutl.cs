/*
 * Result of a hipot test: adds the test type, leakage current and insulation resistance to the
 * shared safety readings.
 */
namespace SCADA.Instrument.InstrumentType.Safety
{
    public class HiPortResutl : SafetyResult
    {
        public HiPortResutl(BaseInstrument instrument) : base(instrument)
        {
        }
        public HipotTypes HipotType { get; set; }

        public double LeakageCurrent { get; set; }


        public double InsulationResistance { get; set; }

    }
}
