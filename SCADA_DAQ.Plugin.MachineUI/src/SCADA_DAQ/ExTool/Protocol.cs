/*
 * Plain holder pairing a name and description with a runtime Type.
 */
using System;

namespace SCADA_DAQ.ExTool
{
    class Protocol
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public Type ProtocolType { get; set; }
    }
}
