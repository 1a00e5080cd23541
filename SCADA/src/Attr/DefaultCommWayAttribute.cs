using System;
using System.IO.Ports;
using SCADA.Comm;
using SCADA.CommConfig;

namespace SCADA.Attr
{
    /// <summary>
    /// 驱动默认的通信方式及参数
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DefaultCommWayAttribute : Attribute
    {
        public DefaultCommWayAttribute(Type commType)
        {
            CommType = commType;
        }

        /// <summary>
        /// 通信方式类型,如 TcpComm、SerialComm
        /// </summary>
        public Type CommType { get; }

        public string PortName { get; set; } = "COM1";

        public int BaudRate { get; set; } = 9600;

        public int DataBits { get; set; } = 8;

        public Parity Parity { get; set; } = Parity.None;

        public StopBits StopBits { get; set; } = StopBits.One;

        public string IPAddress { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// 通信链路是否可被多个设备共用
        /// </summary>
        public bool CanShare { get; set; } = true;

        /// <summary>
        /// 按默认值构建的通信参数:网络通信为 TCPCommConfig,串口为 SerialCommConfig
        /// </summary>
        public object CommPara
        {
            get
            {
                if (CommType != null && typeof(SerialComm).IsAssignableFrom(CommType))
                {
                    return new SerialCommConfig()
                    {
                        CommType = CommType.Name,
                        PortName = PortName,
                        BaudRate = BaudRate,
                        DataBits = DataBits,
                        Parity = Parity,
                        StopBits = StopBits,
                        CanShare = CanShare,
                    };
                }
                if (CommType != null && typeof(BaseSocketComm).IsAssignableFrom(CommType))
                {
                    return new TCPCommConfig()
                    {
                        CommType = CommType.Name,
                        IPAddress = IPAddress,
                        Port = Port,
                        CanShare = CanShare,
                    };
                }
                return null;
            }
        }
    }
}
