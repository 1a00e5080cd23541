using System.Collections.Generic;

namespace SCADA.Drive
{
    /// <summary>
    /// 设备命令基类
    /// </summary>
    public class BaseCmd
    {
        public RegArea RegArea { get; set; }

        public RegRange RegRange { get; set; }

        /// <summary>
        /// 起始地址
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// 数据长度(地址数或字节数,由协议决定)
        /// </summary>
        public int DataLength { get; set; }

        /// <summary>
        /// 写入的数据
        /// </summary>
        public List<int> WriteParams { get; set; }

        public DataDirect DataDirect { get; set; }

        /// <summary>
        /// 站号
        /// </summary>
        public int DeviceAddress { get; set; }

        /// <summary>
        /// 报文是否已编码,编码后 SendByte 可直接复用
        /// </summary>
        public bool IsCoded { get; set; }

        /// <summary>
        /// 编码后的报文
        /// </summary>
        public List<byte> SendByte { get; set; }

        /// <summary>
        /// 编码报文,基类返回已编码的 SendByte
        /// </summary>
        public virtual List<byte> Encoding()
        {
            return SendByte;
        }
    }
}
