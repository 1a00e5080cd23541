/*
 * Decodes the continuous output of a scale that sends 0x0D-terminated frames without being polled.
 * The frame length picks the layout: 24 or 25 bytes are handled as the layout the code marks hex,
 * 17 or 18 bytes as ASCII, and any other length is ignored. Both paths fill the unit, state, mode
 * and overload registers and leave net and tare text, which is parsed into the weight registers at
 * the end. Dispose removes the two handlers the constructor adds.
 */
namespace SCADA.Instrument.Toledo
{   
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;

    using SCADA.Drive;
    using SCADA.Attr;
    using SCADA.Comm;
    using SCADA.Instrument.Base;


 
    [DisplayName("托利多")]    
    [Description("此协议支持托利多称通信,采用连续输出模式,自适应标准模式和扩展模式")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One)]
    public class ToLedoDevice : BaseWeighter
    {

        public ToLedoDevice(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        /// <summary>
        /// Without a comm, no framing or events are set up and the registers never change.
        /// </summary>
        public ToLedoDevice(IComm comm, int addr) : base(comm, addr)
        {

            if (comm != null)
            {
                comm.ResponseInfos = new List<ResponseInfo>
                {
                    new ResponseInfo(ResponseType.EndFlag){EndFlags=new byte[]{0x0D}},

                };
                this.ConnectState = comm.ConnectState;
                comm.ConnectStateChanged += Comm_ConnectStateChanged;
                comm.DataReceived += Comm_DataReceived;
 
            }
          



        }

        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            this.ConnectState = e.ConnectState;
        }

        private void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {

            string netWeight = "";
            string Tare = "";
            int decimalpoint = 0;
            var data = e.ReceivedData;
            if (data.Count == 25 || data.Count == 24)//hex
            {
                string str = e.ReceiveMsg;


                // A digit at position 1 is taken as the sender's address, and frames for other
                // addresses are dropped; a non-digit there lets the frame through.
                if (int.TryParse(str.Substring(1, 1), out int alertAddr))//alert address
                {
                    if (DeviceAddress != alertAddr)//ignore data from other address
                        return;
                }
                // Net weight is characters 6 to 14 and tare is 15 to 22, parsed as sent:
                // decimalpoint stays 0 on this path, so no point is inserted.
                netWeight = str.Substring(6, 9);
                Tare = str.Substring(15, 8);

                var State1 = e.ReceivedData[2];
                // The low nibble of byte 2 is a unit code; codes 6, 7 and 10 to 15 have no case
                // and leave the unit register unchanged.
                int Unit = State1 & 0x0f;
                switch (Unit)
                {
                    case 0x00:
                        ListenReg[UNIT].StringValue = "None";//NONE
                        break;
                    case 0x01:
                        ListenReg[UNIT].StringValue = "lb";
                        break;
                    case 0x02:
                        ListenReg[UNIT].StringValue = "kg";//kg
                        break;
                    case 0x03:
                        ListenReg[UNIT].StringValue = "g";//g
                        break;
                    case 0x04:
                        ListenReg[UNIT].StringValue = "t";//t
                        break;
                    case 0x05:
                        ListenReg[UNIT].StringValue = "ton";//ton
                        break;
                    case 0x08:
                        ListenReg[UNIT].StringValue = "oz";
                        break;
                    case 0x09:
                        ListenReg[UNIT].StringValue = "oz";
                        break;
                }
                // STATE follows BitHelper bit 6 of byte 2, MODEL the lowest bit of byte 3, and
                // OVERLOAD is 1 when BitHelper.GetRange(byte 4, 1, 2) is non-zero.
                ListenReg[STATE].Value = BitHelper.GetBit(State1, 6) ? 1 : 0;

                var State2 = e.ReceivedData[3];
                ListenReg[MODEL].Value = State2 & 0x1;

                var State3 = e.ReceivedData[4];
                ListenReg[OVERLOAD].Value = BitHelper.GetRange(State3, 1, 2) != 0 ? 1 : 0;

            }
            else if (data.Count == 18 || data.Count == 17)//ASCII
            {
                var dataStr = Encoding.ASCII.GetString(e.ReceivedData.ToArray());
                // The six digits for net (bytes 4 to 9) and tare (bytes 10 to 15) each get "00"
                // appended, and the low three bits of byte 1 give how many places from the end the
                // point goes: net "001234" with value 4 becomes "00123400", then "0012.3400",
                // parsed as 12.34.
                netWeight = dataStr.Substring(4, 6) + "00";
                Tare = dataStr.Substring(10, 6) + "00";
                decimalpoint = e.ReceivedData[1] & 0x07;//decimal points
                if (decimalpoint > 0)
                {
                    netWeight = netWeight.Insert(netWeight.Length - decimalpoint, ".");
                    Tare = Tare.Insert(Tare.Length - decimalpoint, ".");
                }
                // Blanks are trimmed before the sign is prefixed, so the result reads "-12.34",
                // not "- 12.34".
                netWeight = netWeight.Trim();
                Tare = Tare.Trim();

                // Here byte 2 carries every flag: its lowest bit is MODEL, and BitHelper bits 1,
                // 2, 3 and 4 give the sign, OVERLOAD, STATE and, for unit code 0, kg versus lb.
                var State1 = e.ReceivedData[2];
               
                ListenReg[MODEL].Value = State1 & 0x1;

                var eee = BitHelper.GetBit(State1, 1);
                if (eee)
                    netWeight = "-" + netWeight;
                ListenReg[OVERLOAD].Value = BitHelper.GetBit(State1, 2) ? 1 : 0;

                ListenReg[STATE].Value = BitHelper.GetBit(State1, 3) ? 1 : 0;

                // The low three bits of byte 3 give codes 0 to 7, and every code sets a unit.
                int Unit = e.ReceivedData[3] & 0x07;
                if (Unit == 0)
                {
                    if (BitHelper.GetBit(State1, 4))
                        ListenReg[UNIT].StringValue = "kg";
                    else
                        ListenReg[UNIT].StringValue = "lb";
                }
                else if (Unit == 1)
                    ListenReg[UNIT].StringValue = "g";
                else if (Unit == 2)
                    ListenReg[UNIT].StringValue = "t";
                else if (Unit == 3)
                    ListenReg[UNIT].StringValue = "oz";
                else if (Unit == 4)
                    ListenReg[UNIT].StringValue = "ozt";
                else if (Unit == 5)
                    ListenReg[UNIT].StringValue = "dwt";
                else if (Unit == 6)
                    ListenReg[UNIT].StringValue = "ton";
                else if (Unit == 7)
                    ListenReg[UNIT].StringValue = "newton";
                
            }



            // Ignored frame lengths leave netWeight empty, so nothing is written; decimal.Parse
            // throws on unreadable text, and nothing in this handler catches it.
            if (!string.IsNullOrEmpty(netWeight))
            {
                ListenReg[WEIGHT].Float = (float)decimal.Parse(netWeight);
                ListenReg[TAREWEIGHT].Float = (float)decimal.Parse(Tare);
            }
        }

        /// <summary>
        /// Unsubscribes after the base has disposed, so the device stops receiving link events.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (Comm != null)
            {
                Comm.ConnectStateChanged -= Comm_ConnectStateChanged;
                Comm.DataReceived -= Comm_DataReceived;

            }
            
        }
    }
}
