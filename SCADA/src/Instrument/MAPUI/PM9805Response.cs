/*
 * Response type that holds only its instrument.
 */
namespace SCADA.Instrument.MAPUI
{
    public class PM9805Response : InstrumentResponsePara
    {
        public PM9805Response(BaseInstrument instrument):base(instrument)
        {
            Instrument = instrument;
        }
    }
}
