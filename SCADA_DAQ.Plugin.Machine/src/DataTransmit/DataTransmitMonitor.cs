/*
 * Holds live traffic figures for one forwarding task as observable properties. These are received
 * and sent package counts, byte counts, client counts on each side, the last payloads and the last
 * receive and send times. Every counter and date setter compares the new value with its backing
 * field. It calls OnPropertyChanged only on a real change, so bound views refresh only when a
 * figure moves.
 */
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// 数据转发监控信息
    /// </summary>
    public class DataTransmitMonitor : ObservableObject
    {
        /// <summary>/// 接收包数/// </summary>
        public long RxPackageCount { get => _RxPackageCount; set { if (value != _RxPackageCount) { _RxPackageCount = value; OnPropertyChanged(nameof(RxPackageCount)); } } }
        /// <summary>
        /// Backing field for RxPackageCount. Assigning the value it already holds fires no
        /// notification.
        /// </summary>
        private long _RxPackageCount;

        /// <summary>
        /// 接收字节数
        /// </summary>
        public long RxCount { get => _RxCount; set { if (value != _RxCount) { _RxCount = value; OnPropertyChanged(nameof(RxCount)); } } }
        private long _RxCount;

        /// <summary>/// 发送包数/// </summary>
        public long TxPackageCount { get => _TxPackageCount; set { if (value != _TxPackageCount) { _TxPackageCount = value; OnPropertyChanged(nameof(TxPackageCount)); } } }
        private long _TxPackageCount;

        /// <summary>
        /// 发送字节数
        /// </summary>
        public long TxCount { get => _TxCount; set { if (value != _TxCount) { _TxCount = value; OnPropertyChanged(nameof(TxCount)); } } }
        private long _TxCount;

        /// <summary>
        /// 源客户端数量
        /// </summary>
        public int SrcClientCount { get => _SrcClientCount; set { if (value != _SrcClientCount) { _SrcClientCount = value; OnPropertyChanged(nameof(SrcClientCount)); } } }
        private int _SrcClientCount;

        /// <summary>
        /// 目标客户端数量
        /// </summary>
        public int DstClientCount { get => _DstClientCount; set { if (value != _DstClientCount) { _DstClientCount = value; OnPropertyChanged(nameof(DstClientCount)); } } }
        private int _DstClientCount;

        /// <summary>
        /// 最后接收字节数组
        /// </summary>
        public byte[] LastReceiveBytes { get; set; }

        /// <summary>
        /// 发送最后的字节数组
        /// </summary>
        public byte[] LastSendBytes { get; set; }

        /// <summary>
        /// 最后收到数据的日期
        /// </summary>
        public DateTime LastReceiveDate { get => _LastReceiveDate; set { if (value != _LastReceiveDate) { _LastReceiveDate = value; OnPropertyChanged(nameof(LastReceiveDate)); } } }
        /// <summary>
        /// LastReceiveDate and LastSendDate notify on change. The two byte-array properties above
        /// them are plain auto-properties that raise no change notification.
        /// </summary>
        private DateTime _LastReceiveDate;

        /// <summary>
        /// 最后发送数据的日期
        /// </summary>
        public DateTime LastSendDate { get => _LastSendDate; set { if (value != _LastSendDate) { _LastSendDate = value; OnPropertyChanged(nameof(LastSendDate)); } } }
        private DateTime _LastSendDate;

        /// <summary>
        /// Zeroes only the package and byte counters. SrcClientCount, DstClientCount, the last byte
        /// arrays and the last dates keep their values.
        /// </summary>
        public void Reset()
        {
            // Each reset goes through the setter. A counter at 42 raises one notification when set
            // to 0, and a counter already at 0 raises none.
            this.TxPackageCount = 0;
            this.RxPackageCount = 0;
            this.TxCount = 0;
            this.RxCount = 0;
        }
    }
}
