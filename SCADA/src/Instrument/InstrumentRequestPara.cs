/*
 * Base for instrument requests; each subclass encodes itself as bytes.
 */
using System.Collections.Generic;
using System.Text;

namespace SCADA.Instrument
{
    public abstract class InstrumentRequestPara
    {
        public abstract List<byte> Encoding();
    }
}
