using SCADA.Attr;
using SCADA.Comm;
using System.ComponentModel;
using System.IO.Ports;

namespace SCADA.Drive.XinYang
{
  /// <summary>
  /// 欣阳电子 CXT2518-4 电阻仪
  /// </summary>
  [DisplayName("欣阳电子(CXT2518-4)")]
  [Description("此协议支持欣阳电子 CXT2518-4 电阻仪 ")]
  [DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.Two)]
  public class CXT2518_4: CXT2518_X
  {
    /// <summary>
    /// 欣阳电子 CXT2518-4 电阻仪
    /// </summary>
    /// <param name="comm">通讯接口</param>
    /// <param name="addr">通讯地址</param>
    public CXT2518_4(IComm comm, int addr) : base(comm, addr, 4) { }

    /// <summary>
    /// 欣阳电子 CXT2518-4 电阻仪
    /// </summary>
    /// <param name="comm">通讯接口</param>
    /// <param name="addr">通讯地址</param>
    public CXT2518_4(IComm comm, string addr) : this(comm, int.Parse(addr)) { }
  };
}
