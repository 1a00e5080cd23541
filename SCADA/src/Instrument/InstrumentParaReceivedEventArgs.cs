/*
 * Event payloads carrying an instrument's response, either as the base type or as a specific typed
 * response.
 */
using SCADA.Comm;
using System;

namespace SCADA.Instrument
{
    public class InstrumentParaReceivedEventArgs : EventArgs
    {
        public InstrumentResponsePara Response { get; set; }
    }

    public class InstrumentParaReceivedEventArgs<T> : EventArgs
        where T : InstrumentResponsePara
    {
        public T Response { get; set; }
    }
}
