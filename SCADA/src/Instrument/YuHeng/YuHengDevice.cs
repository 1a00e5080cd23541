/*
 * Decodes comma-separated lines from a scale that sends readings unprompted. The first field sets
 * STATE, the second sets MODEL, and the third is split by a regular expression into weight and
 * unit. A register is written only if it exists in ListenReg, and each register written for a line
 * gets the same timestamp. Connection changes are mirrored into ConnectState.
 */
namespace SCADA.Instrument.YuHeng
{   
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;

    using SCADA.Drive;
    using SCADA.Attr;
    using SCADA.Comm;
    using SCADA.Instrument.Base;


 
    [DisplayName("钰恒称重")]
    [Description("此协议支持钰恒称通信,选择prt-05/04格式")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One)]
    public class YuHengDevice : BaseWeighter
    {


      

        public YuHengDevice(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        public YuHengDevice(IComm comm, int addr) :base(comm,addr)
        {

            if (comm != null)
            {
                // Frames end at 0x0D 0x0A; no Length is set on this ResponseInfo.
                comm.ResponseInfos = new List<ResponseInfo>
                {
                    new ResponseInfo(ResponseType.FlagAndKnownLength){EndFlags=new byte[]{0x0D,0x0A}},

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
            // A line with fewer than three comma fields is not a reading and is skipped.
            var nums = e.ReceiveMsg.Trim().Split(new char[] { ',' });
            if (nums.Length < 3)
            {
                return;
            }
            string stateStr = nums[0];
            string modelStr = nums[1];
            string weightStr = nums[2];
            DateTime now = DateTime.Now;

            if (ListenReg.TryGetValue(STATE, out RegInfo reginfo))
            {
                // "ST" gives 1 and anything else gives 0.
                ListenReg[STATE].Value = stateStr == "ST" ? 1 : 0;

                ListenReg[STATE].LastUpdateTime = now;
            }


            if (ListenReg.TryGetValue(MODEL, out reginfo))
            {
                // "GW" or "GS" gives 1, and any other mode text gives 0.
                ListenReg[MODEL].Value = (modelStr == "GW" || modelStr == "GS") ? 1 : 0;
                ListenReg[MODEL].LastUpdateTime = now;
            }

            // The pattern needs a sign, at least one whitespace character, then digits and dots at
            // the start. For "+   12.345kg" the match is "+   12.345" and the unit is "kg"; for
            // "+12.345kg" nothing matches, so the whole field becomes the unit.
            string pattern = @"^[\+\-]\s{1,}[0-9\.]{1,}";
            string w = System.Text.RegularExpressions.Regex.Match(weightStr, pattern).Value;
            string unit = weightStr.Substring(w.Length);
            if (ListenReg.TryGetValue(UNIT, out reginfo))
            {
                ListenReg[UNIT].StringValue = unit;
                ListenReg[UNIT].LastUpdateTime = now;
            }
            if (ListenReg.TryGetValue(WEIGHT, out reginfo) && decimal.TryParse(w.Replace(" ", ""), out var weight))
            {
                // Spaces are removed before parsing so "+   12.345" becomes 12.345; an empty match,
                // such as overload text, leaves the weight as it was.
                ListenReg[WEIGHT].Float = (float)weight;
                ListenReg[WEIGHT].LastUpdateTime = now;
            }



        }
    }
}
