using System.Collections.Generic;
using log4net;

namespace SCADA.Drive
{
    /// <summary>
    /// 设备应答报文基类
    /// </summary>
    public class BaseMessage
    {
        public BaseMessage() { }

        public BaseMessage(BaseDevice device, RegArea regArea)
        {
            Device = device;
            RegArea = regArea;
            Log = device?.Log;
        }

        public BaseDevice Device { get; set; }

        public RegArea RegArea { get; set; }

        public ILog Log { get; set; }

        List<byte> _messageBody;

        /// <summary>
        /// 应答报文,赋值时解析;为null时表示设备无应答
        /// </summary>
        public List<byte> MessageBody
        {
            get => _messageBody;
            set
            {
                _messageBody = value;
                if (value == null)
                {
                    ErrorMsg = "设备无应答";
                    return;
                }
                MessageStr = System.Text.Encoding.ASCII.GetString(value.ToArray());
                Decoding(value);
            }
        }

        /// <summary>
        /// 应答的ASCII文本
        /// </summary>
        public string MessageStr { get; set; } = string.Empty;

        /// <summary>
        /// 数据区
        /// </summary>
        public List<byte> DataBody { get; set; } = new List<byte>();

        public List<int> Data { get; set; } = new List<int>();

        public List<short> Short { get; set; } = new List<short>();

        public List<int> Int32 { get; set; } = new List<int>();

        public List<long> Int64 { get; set; } = new List<long>();

        /// <summary>
        /// 错误信息,为null表示成功
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// 已解析出的寄存器
        /// </summary>
        public Dictionary<string, RegInfo> ChildRegs { get; set; }

        /// <summary>
        /// 解析应答
        /// </summary>
        public virtual void Decoding(List<byte> responseMsg)
        {
            DataBody = responseMsg;
        }
    }
}
