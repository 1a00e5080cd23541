using System;
using System.Collections.Generic;
using SCADA.Comm;

namespace SCADA.BarcodeReader
{
    /// <summary>
    /// 读码器基类; 008 finds the readers as the types derived from it
    /// </summary>
    public abstract class BarcodeReader : VirtualDevice
    {
        protected BarcodeReader(IComm comm, int address) : base(comm, address)
        {
        }
    }

    /// <summary>
    /// 收到条码
    /// </summary>
    public class BarcodeReceivedEventArgs : EventArgs
    {
        public DateTime TimeStamp { get; set; }

        public string Barcode { get; set; }

        public List<byte> OriginalData { get; set; }

        public string DeviceId { get; set; }

        /// <summary>
        /// 扫码用户(远程扫码时)
        /// </summary>
        public string User { get; set; }
    }
}
