/*
 * Reads a scale over a serial link that sends lines unprompted. Lines are framed on 0x0D 0x0A.
 * Each line is split into value, unit and state and stored in the Data, Unit and State registers,
 * and then the scan-completed and data-received notifications are raised. Connection changes are
 * mirrored into ConnectState.
 */
namespace SCADA.Instrument.ShinKO
{   
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;

    using SCADA.Drive;
    using SCADA.Attr;
    using SCADA.Comm;
    using SCADA.Instrument.Base;

    using System.Diagnostics;

 
    [DisplayName("日本新光(ShinKO)")]    
    [Description("此协议支持日本新光,默认参数1200,N,8,1")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 1200, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One)]
    public class ShinKoScale : BaseScale
    {
      
        /// <summary>
        /// Comm and DeviceAddress are assigned here as well as passed to the base; with a null
        /// comm, no framing or events are set up and no data ever arrives.
        /// </summary>
        public ShinKoScale(IComm comm, int addr) : base(comm, addr)
        {
            Comm = comm;

            DeviceAddress = addr;

            //comm注册监听命令

            if (comm != null)
            {
                comm.ResponseInfos = new List<ResponseInfo>
                {
                    new ResponseInfo(ResponseType.EndFlag){EndFlags=new byte[]{0x0D,0x0A}},

                };
                this.ConnectState = comm.ConnectState;
                comm.ConnectStateChanged += Comm_ConnectStateChanged;          
                comm.DataReceived += Comm_DataReceived;
 
            }
          



        }

        public ShinKoScale(IComm comm, string addr) : this(comm, int.Parse(addr)) { }


        void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            try
            {
                // The line is read from its end: in "12.34kgST" the last two characters give state
                // "ST", the two before them give unit "kg", and the rest is parsed as 12.34. All
                // parsing comes before the register writes, so a bad line changes nothing.
                var resp = e.ReceiveMsg.Trim();
                //00>04.4kgS
                float val = float.Parse(resp.Substring(0, resp.Length - 4));
                string unitStr = resp.Substring(resp.Length - 4, 2);
                string stateStr = resp.Substring(resp.Length - 2, 2);



                ListenReg["State"].StringValue = stateStr;
                ListenReg["Data"].Float = (float)System.Math.Round(val, 2);
                ListenReg["Unit"].StringValue = unitStr;

                // Raised only after all three registers are set, so handlers see a complete
                // reading.
                OnScanCompleted();
                OnDataReceived();


            }
            catch (Exception ex)
            {
                // Parse failures, including lines shorter than four characters, are only traced.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

           

        }

        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            this.ConnectState = e.ConnectState;
        }









        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            
            return true;
        }

       
    }
}
