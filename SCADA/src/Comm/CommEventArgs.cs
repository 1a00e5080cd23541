using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SCADA.Comm
{
    /// <summary>
    /// 连接状态改变事件参数
    /// </summary>
    public class ConnectStateChangedEventArgs : EventArgs
    {
        public ConnectStates ConnectState { get; set; }

        /// <summary>
        /// 改变前的状态
        /// </summary>
        public ConnectStates OldState { get; set; }

        public string Reason { get; set; }
    }

    /// <summary>
    /// 接收到完整报文的事件参数
    /// </summary>
    public class DataReceivedEventArg : EventArgs
    {
        public List<byte> ReceivedData { get; set; }

        /// <summary>
        /// 匹配到的应答格式,未设置应答格式时为null
        /// </summary>
        public ResponseInfo ResponseInfo { get; set; }

        public Session Session { get; set; }

        /// <summary>
        /// 接收数据的通道,TcpServer 时为客户端对应的会话通道
        /// </summary>
        public IComm Comm { get; set; }

        /// <summary>
        /// 接收数据的ASCII文本
        /// </summary>
        public string ReceiveMsg => ReceivedData == null ? null : Encoding.ASCII.GetString(ReceivedData.ToArray());
    }

    /// <summary>
    /// 开始接收数据前的事件参数,携带缓冲中尚未处理的数据
    /// </summary>
    public class BeginDataReceiveEventArg : EventArgs
    {
        public List<byte> BufferData { get; set; }
    }

    /// <summary>
    /// 数据到达
    /// </summary>
    public class DataArrived
    {
        public int ArrivedDataCount { get; set; }

        public Session Session { get; set; }
    }

    /// <summary>
    /// 新会话接入事件参数,Cancel 为 true 时拒绝该连接
    /// </summary>
    public class NewSessionAcceptedEventArgs : EventArgs
    {
        public Session Session { get; set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// 通信会话
    /// </summary>
    public class Session
    {
        public string SessionID { get; set; }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public DateTime LastDataReceivedTime { get; set; } = DateTime.Now;

        public override string ToString()
        {
            return $"{IpAddress}:{Port}";
        }
    }

    /// <summary>
    /// 网络配置
    /// </summary>
    public class NetConfig
    {
        public string RemoteIPAddress { get; set; }

        public int RemotePort { get; set; }

        public string LocalIPAddress { get; set; } = "0.0.0.0";

        public int LocalPort { get; set; }
    }
}
