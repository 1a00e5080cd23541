/*
 * Reads a barcode on demand by sending a command over the inherited Comm channel, receiving the
 * reply as described by the given ResponseInfo, and turning those bytes into ASCII text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using SCADA.Attr;
using SCADA.Comm;

namespace SCADA.BarcodeReader
{
    [Company("扫码枪(BarcodeScanner)")]
    [DisplayName("同步读码枪")]
    [Description("此协议支持同步式读码器,读码前先发送命令到读码器")]
    public class SyncBarcodeReader : BarcodeReader
    {
        #region 构造函数

        public SyncBarcodeReader(IComm comm, int address) : base(comm, address)
        {

        }

        /// <summary>
        /// The text address must parse as an integer, because int.Parse throws otherwise before the
        /// base constructor runs.
        /// </summary>
        public SyncBarcodeReader(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        #endregion

        #region 方法

        public virtual string ReadBarcode(
            List<byte> sendCmd, ResponseInfo response)
        {
            //////////////////////////////////////////////////
            //// 发送指令并接收响应
            //////////////////////////////////////////////////
            var buf = Comm.ReadBytes(sendCmd, response);
            //////////////////////////////////////////////////
            //// 解析响应
            //////////////////////////////////////////////////
            if (buf?.Count > 0)
            {
                return Encoding.ASCII.GetString(buf.ToArray());
            }
            // Null, not an empty string, tells the caller that no bytes arrived, whether buf was
            // null or empty.
            return null;
        }

        #endregion
    }
}
