/*
 * A thin device over VirtualDevice that adds no behaviour of its own. The string constructor
 * parses the address to an int, and both BeginListen overloads pass their arguments straight to
 * the base.
 */
using SCADA.Comm;
using System.Collections.Generic;

namespace SCADA.Instrument.SCPI
{
    public class SCPIInstrument : VirtualDevice
    {
        /// <summary>
        /// int.Parse throws on an address that is not a plain integer.
        /// </summary>
        public SCPIInstrument(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        public SCPIInstrument(IComm comm, int addr) : base(comm, addr)
        {
        }

        public override void BeginListen(List<string> regNames, int pollRate = 500)
        {
            base.BeginListen(regNames, pollRate);
        }

        public override void BeginListen(string regNames, int pollTime = 500)
        {
            base.BeginListen(regNames, pollTime);
        }
    }
}
