/*
 * Builds a four-byte request: function code, device address, the fixed byte 0x10, and a checksum
 * over those three.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SCADA.Comm;
using SCADA.Drive;

namespace SCADA.Instrument.NaPui
{
    public class PM9805Request : InstrumentRequestPara
    {
        PM9805FuntionTypes _funtion;
        int _deviceAddress;

        public PM9805Request(int deviceAddress,PM9805FuntionTypes fun)
        {
            _deviceAddress = deviceAddress;
            _funtion = fun;
        }

        public override List<byte> Encoding()
        {
            // The casts keep only the low 8 bits, so an address of 300 is sent as 44.
            var dataToSend = new List<byte>() { (byte)_funtion, (byte)_deviceAddress, (byte)0x10};
            
            // The checksum is formatted as two hex digits and parsed back into one byte; a value
            // above 0xFF would make Convert.ToByte throw.
            var check = ScadaExtersion.CheckSum(dataToSend).ToString("X2");

            dataToSend.Add(Convert.ToByte(("0x" + check), 16));

            return dataToSend;

        }
    }
}
