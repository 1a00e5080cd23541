/*
 * Polls a spring tester over a serial link. Each scan sends a fixed request frame, waits for a
 * reply ending in 0x0D 0x0A, and parses two ASCII numbers from it. The numbers go to the 弹力 and 行程
 * registers and together into LastPoint. PRORequest supplies the request bytes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using SCADA.Drive;
using SCADA.Attr;
using SCADA.Comm;

namespace SCADA.Instrument.JISC
{
    /// <summary>
    /// JISC 弹簧检测仪
    /// 通讯格式：ASCII，9600,8,None,1
    /// </summary>
    [DisplayName("PRO(JSIC)")]
    [Description("此协议支持 JSIC PRO系列弹簧测试仪,默认参数 9600,N,8,1,地址是2")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One, PortName = "COM1")]
    public class PRO : BaseInstrument
    {
        /// <summary>
        /// Last good reading as a point, with travel on X and force on Y; it keeps its value after
        /// a failed scan.
        /// </summary>
        public PointF LastPoint { get; set; }
        /// <summary>
        /// The text address must be a whole number, or int.Parse throws.
        /// </summary>
        public PRO(IComm comm, string address) : this(comm, int.Parse(address)) { }
        public PRO(IComm comm, int address) : base(comm, address)
        {
            // Replies are polled with Comm.ReadBytes; while the base handler listens, the link hands
            // every arrival to DataReceived and takes it out of the receive buffer.
            if (comm != null)
                comm.DataReceived -= Comm_DataReceived;
            this.ListenReg.Add("行程", new RegInfo
            {
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Float,
                    Unit = "mm"
                },
                RegName = "行程"
            });
            this.ListenReg.Add("弹力", new RegInfo
            {
                Comment = new RegAnnotation
                {
                    ViewType = RegViewType.Float,
                    Unit = "gf"
                },
                RegName = "弹力"
            });
        }

        protected override bool OnScan()
        {
            if (this.Comm.ConnectState == ConnectStates.Connected)
            {
                // Runs only while connected; no reply, or a reply of any length other than 22
                // bytes, makes the scan return false and leaves the registers untouched.
                var data = this.Comm.ReadBytes(new PRORequest().Encoding(), new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0d, 0x0a } });
                if (data?.Count == 22)
                {
                    var bytes = data.ToArray();
                    // Force comes from bytes 0 to 7 and travel from bytes 10 to 17; the two bytes
                    // between them and the four after are not read. Text that float.Parse rejects
                    // throws out of OnScan.
                    var force = float.Parse(Encoding.ASCII.GetString(bytes, 0, 8));
                    var len = float.Parse(Encoding.ASCII.GetString(bytes, 10, 8));
                    this.ListenReg["弹力"].Float = force;
                    this.ListenReg["行程"].Float = len;
                    LastPoint = new PointF(len, force);
                    return true;
                }
            }
            return false;
        }

        public override InstrumentResponsePara ReadResult(InstrumentRequestPara para = null)
        {
            return null;
        }


    }


    public class PRORequest : InstrumentRequestPara
    {
        public override List<byte> Encoding()
        {

            return new List<byte> { 0x30, 0x31, 0x52, 0x45, 0x46, 0x44, 0x0D, 0x0A };
        }
    }


}
