/*
 * Polls a flow and speed meter by sending one byte and reading back a 25-byte frame. The frame's
 * last byte must match a checksum of the bytes before it; each value is then read from the hex
 * text of its bytes as a decimal number. The values are written into six ListenReg registers,
 * which are marked Good. After more than 10 consecutive scans with no reply, all six registers are
 * marked Bad and the device is marked unconnected. FailCnt carries that count from one scan to the
 * next.
 */
using SCADA.Attr;
using SCADA.Comm;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;

namespace SCADA.Instrument.WenLingSanJia
{
    [DefaultCommWay(typeof(SerialComm), PortName = "COM1",
        BaudRate = 2400, DataBits = 8,
        Parity = Parity.None, StopBits = StopBits.One)]
    [DisplayName("三佳智能型流量转速测量仪")]
    [Description("温岭三佳智能流量转速测量仪,默认串口通信,参数 2400,N,8,1")]
    public class FlowAndRpmMetter : BaseFlowAndRpmMeter
    {
        public FlowAndRpmMetter(IComm comm, int addr) : base(comm, addr)
        {
        }

        public FlowAndRpmMetter(IComm comm, string addr) : this(comm, int.Parse(addr))
        {
        }

        /// <summary>
        /// Counts consecutive scans that got no reply. A valid frame or a checksum failure resets
        /// it to 0.
        /// </summary>
        private int FailCnt { get; set; }

        protected override bool OnScan()
        {
            // When the link is not Good nothing is sent, false is returned and FailCnt is left
            // unchanged.
            if (this.Comm?.State == CommWayState.Good)
            {
                var datas = Comm.ReadBytes(new List<byte> { 0x55 }, new ResponseInfo(ResponseType.Length) { Length = 25 });

                // A null reply and an empty reply are both counted as no reply.
                if (datas?.Count > 0)
                {
                    if (datas.Take(datas.Count - 1).CheckSum(0, int.MaxValue) == datas.Last())
                    {
                        // The bytes' hex text, with spaces removed, is parsed as a decimal, so
                        // each byte holds two digits: 0x50 0x12 gives 5012 / 100 = 50.12. A byte
                        // containing A–F makes int.Parse throw.
                        Frequncy = int.Parse(datas.Skip(1).Take(2).ByteToHexStr().Replace(" ", "")) / 100.0;
                        Rpm = int.Parse(datas.Skip(3).Take(3).ByteToHexStr().Replace(" ", "")) / 10.0;
                        // Bytes 6–8 give the digits and byte 9 gives the number of decimal places:
                        // 0x01 0x23 0x45 with byte 9 = 0x02 gives 12345 / 10^2 = 123.45.
                        RotorFrequency = int.Parse(datas.Skip(6).Take(3).ByteToHexStr().Replace(" ", "")) / 1.0 / Math.Pow(10, int.Parse(datas.Skip(9).Take(1).ByteToHexStr()));
                        SlipRatio = int.Parse(datas.Skip(10).Take(2).ByteToHexStr().Replace(" ", "")) / 10.0;
                        Flow = int.Parse(datas.Skip(12).Take(3).ByteToHexStr().Replace(" ", "")) / 1.0 / Math.Pow(10, int.Parse(datas.Skip(15).Take(1).ByteToHexStr()));
                        FlowFrequency = int.Parse(datas.Skip(16).Take(3).ByteToHexStr().Replace(" ", "")) / 1.0 / Math.Pow(10, int.Parse(datas.Skip(19).Take(1).ByteToHexStr()));
                        // Each register gets the value, a Good state and the current time, in the
                        // same pattern for all six.
                        ListenReg["Frequency"].Double = Frequncy;
                        ListenReg["Frequency"].State = RegState.Good;
                        ListenReg["Frequency"].LastUpdateTime = DateTime.Now;

                        ListenReg["Rpm"].Double = Rpm;
                        ListenReg["Rpm"].State = RegState.Good;
                        ListenReg["Rpm"].LastUpdateTime = DateTime.Now;

                        ListenReg["SlipRatio"].Double = SlipRatio;
                        ListenReg["SlipRatio"].State = RegState.Good;
                        ListenReg["SlipRatio"].LastUpdateTime = DateTime.Now;

                        ListenReg["RotorFrequency"].Double = RotorFrequency;
                        ListenReg["RotorFrequency"].State = RegState.Good;
                        ListenReg["RotorFrequency"].LastUpdateTime = DateTime.Now;

                        ListenReg["Flow"].Double = Flow;
                        ListenReg["Flow"].State = RegState.Good;
                        ListenReg["Flow"].LastUpdateTime = DateTime.Now;

                        ListenReg["FlowFrequency"].Double = FlowFrequency;
                        ListenReg["FlowFrequency"].State = RegState.Good;
                        ListenReg["FlowFrequency"].LastUpdateTime = DateTime.Now;
                        ConnectState = ConnectStates.Connected;
                        FailCnt = 0;
                        return true;
                    }
                    else
                    {
                        // A bad frame still counts as a reply: FailCnt resets and the registers
                        // keep their previous values and states.
                        ScadaExtersion.PrintDebugLine($"{this.GetType()} 和校验错误");

                        FailCnt = 0;
                    }
                }
                else
                {
                    // Only empty replies count toward the limit. The 11th consecutive one triggers
                    // the Bad state, and each further empty scan sets it again until a valid frame
                    // arrives.
                    FailCnt++;
                    if (FailCnt > 10)
                    {
                        ScadaExtersion.PrintDebugLine($"{this.GetType()} 没有收到数据");
                        ListenReg["Frequency"].State = RegState.Bad;
                        ListenReg["Rpm"].State = RegState.Bad;
                        ListenReg["SlipRatio"].State = RegState.Bad;
                        ListenReg["RotorFrequency"].State = RegState.Bad;
                        ListenReg["Flow"].State = RegState.Bad;
                        ListenReg["FlowFrequency"].State = RegState.Bad;
                        ConnectState = ConnectStates.UnConnected;
                        return false;
                    }
                }
            }

            return false;
        }
    }
}
