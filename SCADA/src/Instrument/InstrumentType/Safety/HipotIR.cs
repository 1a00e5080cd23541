/*
 * Insulation test settings: the constructor fixes the type to IR, and the class adds upper and
 * lower resistance limits to the shared hipot values.
 */
namespace SCADA.Instrument.InstrumentType.Safety
{
    public class HipotIR : BaseHipot
    {
        public HipotIR(BaseInstrument instrument) : base(instrument)
        {
            HipotType = HipotTypes.IR;
        }
        /// <summary>
        /// 上限电阻
        /// </summary>
        public double UpperResistance { get; set; }
        /// <summary>
        /// 下限电阻
        /// </summary>
        public double LowerResistance { get; set; }


    }



}
