/*
 * Reads voltage, current, power, frequency and power factor from a power meter through a polled
 * request–reply exchange on the link. The constructor unhooks the base class's receive handler so
 * that the reply bytes stay in the buffer for Comm.ReadBytes. ReadResult builds its own read
 * request, waits for a 24-byte reply and decodes five floats from it.
 */
using SCADA.Attr;
using SCADA.Comm;
using SCADA.Instrument.InstrumentType.Power;
using System;
using System.ComponentModel;
using System.IO.Ports;

namespace SCADA.Instrument.NaPui
{
    [DefaultCommWay(typeof(SerialComm), PortName = "COM1",
      BaudRate = 9600, DataBits = 8,
      Parity = Parity.None, StopBits = StopBits.One)]
    [DisplayName("纳普仪器 PM9805")]
    [Description("纳普 PM9805,默认串口通信,参数 9600,N,8,1")]
    public class PM9805 : BaseInstrument
    {
        public PM9805(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        public PM9805(IComm commWay, int deviceAddress) : base(commWay, deviceAddress)
        {
            // Replies are polled with Comm.ReadBytes; while the base handler listens, the link hands
            // every arrival to DataReceived and takes it out of the receive buffer.
            if (commWay != null)
                commWay.DataReceived -= Comm_DataReceived;
        }

        public override InstrumentResponsePara ReadResult(InstrumentRequestPara para = null)
        {
            var result = new PoweMeterReuslt(this);
            // Any request the caller passes in is overwritten, so every call sends the same read
            // request for this address.
            para = new PM9805Request(DeviceAddress, PM9805FuntionTypes.Read);

            var resp = Comm.ReadBytes(para.Encoding(), new ResponseInfo(ResponseType.Length) { Length = 24 });
            // A reply of any other length leaves the result's readings at their default values
            // rather than failing.
            if (resp.Count == 24)
            {
                // The five readings are consecutive 4-byte floats at offsets 3, 7, 11, 15 and 19,
                // decoded in the machine's byte order.
                result.Voltage = BitConverter.ToSingle(resp.ToArray(), 3);
                result.Current = BitConverter.ToSingle(resp.ToArray(), 7);
                result.Power = BitConverter.ToSingle(resp.ToArray(), 11);
                result.Frequency = BitConverter.ToSingle(resp.ToArray(), 15);
                result.PoweFactor = BitConverter.ToSingle(resp.ToArray(), 19);
            }

            return result;
        }
    }
}
