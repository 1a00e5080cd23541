using System;
using System.Linq;
using System.Threading;

namespace SCADA.Comm
{
    /// <summary>
    /// 应答报文的分帧方式
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// 未知:设置了 Length 和 ComputeLengthFromData 时按长度计算分帧,否则缓冲中的全部数据为一帧
        /// </summary>
        UnKnown = 0,
        Unknown = UnKnown,
        /// <summary>
        /// 固定长度 Length
        /// </summary>
        Length,
        /// <summary>
        /// 以 EndFlags 结尾
        /// </summary>
        EndFlag,
        /// <summary>
        /// 先收 Length 个字节,再由 ComputeLengthFromData 算出剩余长度
        /// </summary>
        LengthAndUnknownLength,
        /// <summary>
        /// 以 EndFlags 结尾且至少 Length 个字节
        /// </summary>
        FlagAndKnownLength,
    }

    /// <summary>
    /// 应答报文格式,负责从接收缓冲中判定一帧是否完整
    /// </summary>
    public class ResponseInfo : IDisposable
    {
        public ResponseInfo(ResponseType responseType)
        {
            ResponseType = responseType;
        }

        public ResponseType ResponseType { get; }

        /// <summary>
        /// 固定长度,或计算剩余长度前先接收的字节数
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 结束标志
        /// </summary>
        public byte[] EndFlags { get; set; }

        /// <summary>
        /// 由前 Length 个字节计算还需要接收的字节数
        /// </summary>
        public Func<byte[], int> ComputeLengthFromData { get; set; }

        /// <summary>
        /// 接收缓冲(由通信链路设置)
        /// </summary>
        public ConcurrentList<byte> ReceiveBuffer { get; set; }

        bool _disposed;

        /// <summary>
        /// 等待缓冲中出现一帧完整报文,最多等待 timeout 毫秒;length 为该帧长度
        /// </summary>
        public bool CheckResponseInfo(int timeout, out int length)
        {
            length = 0;
            var buffer = ReceiveBuffer;
            if (buffer == null)
                return false;
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            while (!_disposed)
            {
                length = GetFrameLength(buffer.GetAll().ToArray());
                if (length > 0)
                    return true;
                var remain = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (remain <= 0)
                    return false;
                // Woken as soon as bytes land; the short cap also covers a buffer swapped by the link.
                buffer.DataAdded.WaitOne(Math.Min(remain, 50));
            }
            return false;
        }

        /// <summary>
        /// 返回数据开头一帧完整报文的长度,不完整时返回0
        /// </summary>
        internal int GetFrameLength(byte[] data)
        {
            if (data.Length == 0)
                return 0;
            switch (ResponseType)
            {
                case ResponseType.Length:
                    return data.Length >= Length ? Length : 0;
                case ResponseType.EndFlag:
                    return FindEndFlag(data, 0);
                case ResponseType.FlagAndKnownLength:
                    return FindEndFlag(data, Math.Max(0, Length - (EndFlags?.Length ?? 0)));
                case ResponseType.LengthAndUnknownLength:
                    return ComputeLength(data);
                default:
                    if (Length > 0 && ComputeLengthFromData != null)
                        return ComputeLength(data);
                    return data.Length;
            }
        }

        int ComputeLength(byte[] data)
        {
            if (data.Length < Length)
                return 0;
            int total = Length + (ComputeLengthFromData?.Invoke(data.Take(Length).ToArray()) ?? 0);
            return data.Length >= total ? total : 0;
        }

        int FindEndFlag(byte[] data, int start)
        {
            if (EndFlags == null || EndFlags.Length == 0)
                return data.Length;
            for (int i = start; i <= data.Length - EndFlags.Length; i++)
            {
                int j = 0;
                while (j < EndFlags.Length && data[i + j] == EndFlags[j])
                    j++;
                if (j == EndFlags.Length)
                    return i + EndFlags.Length;
            }
            return 0;
        }

        /// <summary>
        /// 结束正在进行的等待
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            ReceiveBuffer?.DataAdded.Set();
        }
    }
}
