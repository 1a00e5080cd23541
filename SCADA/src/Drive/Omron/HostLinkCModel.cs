/*
 * Drives an Omron PLC over a serial HostLink link in C mode, on top of the shared Omron base.
 * Commands are built as CModelCmd objects and sent under a lock on the channel. Each reply is read
 * up to a carriage return into a CModelMessage. Bit areas are made read-only and bit writes are
 * refused.
 */
using SCADA;
using SCADA.Attr;
using SCADA.Comm;
using System.ComponentModel;

namespace SCADA.Drive.Omron
{

    [Company("欧姆龙(Omron)")]
    [DisplayName("欧姆龙 HostLink(C-Model)")]
    [Description("欧姆龙 Hostlink 串口通信（C模式)\r\n不支持位信号的写入")]
    [DefaultCommWay(typeof(SerialComm),
        PortName = "COM1",
        BaudRate = 9600,
        Parity = System.IO.Ports.Parity.Even,
        StopBits = System.IO.Ports.StopBits.Two,
        DataBits = 7,
        CanShare = false)]
    public class HostLinkCModel : BaseOmron
    {
        public HostLinkCModel(IComm comm, int address) : base(comm, address)
        {
            // Word areas are read at most 30 items per request and all other areas 480 at a time.
            foreach (var regArea in RegAreas)
            {
                regArea.IsReadOnly = regArea.RegDataType == RegDataType.Bit;
                regArea.OnceReadCnt = regArea.RegDataType == RegDataType.Word ? 30 : 480;
            }
        }

        /// <summary>
        /// int.Parse throws if the address text is not a plain integer.
        /// </summary>
        public HostLinkCModel(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            var message = new CModelMessage(this, cmd.RegArea) { Log = Log };
            // The lock keeps one request and reply on the channel at a time, and the sleep inside
            // it holds other senders back for at least MinInterval.
            lock (Comm)
            {
                // Reading stops at the 0x0D end byte.
                message.MessageBody = Comm.ReadBytes(cmd.Encoding(), new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0d } });
                System.Threading.Thread.Sleep(Comm.MinInterval);
            }
            return message;
        }

        internal override BaseCmd CreateCmd(RegArea regArea, DataDirect dataDirect = DataDirect.Read)
        {
            return new CModelCmd() { DeviceAddress = DeviceAddress, RegArea = regArea, DataDirect = dataDirect };
        }




        /// <summary>
        /// 写寄存器
        /// </summary>
        /// <param name="regName">寄存器的名称</param>
        /// <param name="params">写入参数</param>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            if (GetRegArea(regName).RegDataType == RegDataType.Bit)
            {
                ScadaExtersion.PrintDebugLine("C model 不支持 位写入");
                return false;
            }
            return base.WriteReg(regName, @params);
        }
    }
}
