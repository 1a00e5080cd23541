using SCADA.Comm;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SCADA.Drive.XinYang
{
    /// <summary>
    /// 欣阳电子 CXT2518 多路电阻仪. The code shows only the link (serial 9600 8N2), the address
    /// and the channel count; the reading is taken with the SCPI query "FETCh?", which answers the
    /// channels' resistances comma-separated on one line. Registers R1..Rn (Ω, double).
    /// </summary>
    public abstract class CXT2518_X : VirtualDevice
    {
        protected CXT2518_X(IComm comm, int addr, int channels) : base(comm, addr)
        {
            Channels = channels;
            for (int i = 1; i <= channels; i++)
            {
                var name = "R" + i;
                ListenReg.Add(name, new RegInfo
                {
                    RegName = name,
                    Protocol = this,
                    RegKind = RegKind.Memnory,
                    Comment = new RegAnnotation { Variable = name, RegKind = RegKind.Memnory, ViewType = RegViewType.Double, Unit = "Ω", Annotation = $"通道{i}电阻" },
                });
            }
        }

        /// <summary>
        /// 通道数
        /// </summary>
        public int Channels { get; }

        protected override bool OnScan()
        {
            List<byte> reply;
            lock (Comm)
            {
                reply = Comm.ReadBytes(Encoding.ASCII.GetBytes("FETC?\n").ToList(), new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0A } });
            }
            if (reply == null)
            {
                ListenReg.Values.ToList().ForEach(t => t.State = RegState.Bad);
                return false;
            }
            var values = Encoding.ASCII.GetString(reply.ToArray()).Trim().Split(',');
            var now = DateTime.Now;
            for (int i = 0; i < Math.Min(Channels, values.Length); i++)
            {
                if (double.TryParse(values[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var r))
                {
                    var reg = ListenReg["R" + (i + 1)];
                    reg.Double = r;
                    reg.State = RegState.Good;
                    reg.LastUpdateTime = now;
                }
            }
            return true;
        }
    }
}
