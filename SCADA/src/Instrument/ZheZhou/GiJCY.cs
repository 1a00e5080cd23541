/*
 * Polls an electrical-parameter tester: each scan sends the two bytes 0x00 0x01, and the reply
 * arrives later through the link's DataReceived event. The decoder reads big-endian integers at
 * fixed frame offsets, scales them, and stores them in the Voltage, Apms, Rpm and Power registers
 * the constructor creates, then raises scan-completed. Connection changes are mirrored into
 * ConnectState.
 */
namespace SCADA.Instrument.ZheZhou
{   
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Linq;

    using SCADA.Drive;
    using SCADA.Attr;
    using SCADA.Comm;
    using SCADA.Instrument.Base;

    using System.Diagnostics;

 
    [DisplayName("泽州电子(GiJCY)")]    
    [Description("此协议支持广州泽州电参数检测仪,默认参数57600,N,8,1")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 57600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One)]
    public class GiJCY : BaseDevice
    {
      

        /// <summary>
        /// The text address is ignored; this overload always uses address 0.
        /// </summary>
        public GiJCY(IComm comm, string addr) : this(comm, 0) { }
        /// <summary>
        /// No arguments go to the base constructor, so Comm and DeviceAddress are assigned here
        /// directly.
        /// </summary>
        public GiJCY(IComm comm, int addr) 
        {
            Comm = comm;

            DeviceAddress = addr;
            //ListenReg初始化
     
            ListenReg.Add("Voltage", new RegInfo
            {
                RegName = "Voltage",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Float,
                    Annotation = "电压"
                }
            });

            ListenReg.Add("Apms", new RegInfo
            {
                RegName = "Apms",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Float,
                    Annotation = "电流"
                }
            });

            ListenReg.Add("Power", new RegInfo
            {
                RegName = "Power",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Float,
                    Annotation = "功率"
                }
            });

            // Rpm holds a raw integer; the other three registers hold scaled floats.
            ListenReg.Add("Rpm", new RegInfo
            {
                RegName = "Rpm",
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Default,
                    Annotation = "转速"
                }
            });
            //comm注册监听命令

            if (comm != null)
            {
                // A frame is complete when the 0x12 end byte arrives after at least 14 bytes, so a
                // 0x12 inside the values does not cut it; the decoder then reads fixed offsets 1 to 12.
                comm.ResponseInfos = new List<ResponseInfo>
                {
                    new ResponseInfo(ResponseType.FlagAndKnownLength){EndFlags=new byte[]{0x12},Length=14},

                };
                this.ConnectState = comm.ConnectState;
                comm.ConnectStateChanged += Comm_ConnectStateChanged;          
                comm.DataReceived += Comm_DataReceived;
 
            }
          



        }


        protected override bool OnScan()
        {
            if (Comm!=null)
            {
                // The result only says whether the poll was sent; readings are written later by
                // Comm_DataReceived. Without a comm, the base scan runs instead.
                return Comm.SendBytes(new byte[] { 0, 1 }.ToList());
            }
            return base.OnScan();

        }

    
        void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            try
            {
                string prefixLog = "泽州电子:";
                System.Diagnostics.Trace.WriteLine(prefixLog+$"{e.ReceivedData?.ListToString()}");

              
                var nums = e.ReceiveMsg.Trim().Split(new char[] { ',' });

              

                // Voltage is bytes 1 and 2 in hundredths, so 0x56 0x22 = 22050 gives 220.5;
                // current is bytes 3 and 4 in thousandths, so 0x01 0xF4 = 500 gives 0.5.
                ListenReg["Voltage"].Float= (float)((e.ReceivedData[1]<<8)+e.ReceivedData[2])/100;
                ListenReg["Apms"].Float = (float)((e.ReceivedData[3] << 8) + e.ReceivedData[4]) / 1000;
                // Rpm and Power each combine four bytes in int arithmetic, so a first byte of 0x80
                // or more gives a negative number; Power is in hundredths.
                ListenReg["Rpm"].Value= ((e.ReceivedData[5] << 24) + (e.ReceivedData[6] << 16)+(e.ReceivedData[7] << 8) + (e.ReceivedData[8]));
                ListenReg["Power"].Float = (float)((e.ReceivedData[9] << 24) + (e.ReceivedData[10] << 16)+ (e.ReceivedData[11] << 8) + (e.ReceivedData[12]))/100;

                OnScanCompleted();

            }
            catch (Exception ex)
            {
                // A frame too short for an index throws there: registers already set keep their
                // new values, the rest keep their old ones, scan-completed is not raised, and the
                // exception is only traced.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

          

        }

        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            this.ConnectState = e.ConnectState;
        }

        private void Comm_Connected(object sender, EventArgs e)
        {
           
        }
    }
}
