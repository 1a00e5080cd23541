/*
 * Instrument request parameter type that adds a channel number; its Encoding override returns
 * null.
 */
using SCADA.Comm;
using SCADA.Drive;
using System.Collections.Generic;

namespace SCADA.Instrument.AIP
{
    public class AIP7130Request : InstrumentRequestPara
    {
        public int Channel { get; set; }

        public override List<byte> Encoding()
        {
            return null;
        }
    }
}
