using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCADA.CommConfig;

namespace SCADA.Comm
{
    /// <summary>
    /// 文件夹通道:监视目录中的文件,文件新增的内容作为接收数据,发送的数据追加到文件
    /// </summary>
    public class FolderComm : BaseComm
    {
        FileSystemWatcher _watcher;
        readonly Dictionary<string, long> _readPositions = new Dictionary<string, long>();

        public FolderComm()
        {
            CommType = nameof(FolderComm).Replace("Comm", string.Empty);
        }

        public FolderComm(FolderCommConfig config) : this()
        {
            Directory = config.Directory;
            FileName = config.FileName;
            Resume();
        }

        public string Directory { get; set; }

        /// <summary>
        /// 文件名或通配符,为空时监视所有文件
        /// </summary>
        public string FileName { get; set; }

        public override void Pause()
        {
            if (_watcher != null)
                _watcher.EnableRaisingEvents = false;
        }

        public override void Resume()
        {
            CommInfo = Path.Combine(Directory ?? "", FileName ?? "");
            if (!System.IO.Directory.Exists(Directory))
            {
                ConnectState = ConnectStates.UnConnected;
                return;
            }
            if (_watcher == null)
            {
                _watcher = new FileSystemWatcher(Directory, string.IsNullOrEmpty(FileName) ? "*" : FileName);
                _watcher.Changed += (s, e) => ReadNewData(e.FullPath);
                _watcher.Created += (s, e) => ReadNewData(e.FullPath);
            }
            _watcher.EnableRaisingEvents = true;
            ConnectState = ConnectStates.Connected;
        }

        public override bool RouteOK()
        {
            return System.IO.Directory.Exists(Directory);
        }

        /// <summary>
        /// 读取文件自上次读取后新增的内容
        /// </summary>
        void ReadNewData(string fullPath)
        {
            try
            {
                byte[] data;
                lock (_readPositions)
                {
                    _readPositions.TryGetValue(fullPath, out long pos);
                    using (var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (fs.Length < pos)
                            pos = 0;
                        fs.Position = pos;
                        data = new byte[fs.Length - pos];
                        int read = fs.Read(data, 0, data.Length);
                        _readPositions[fullPath] = pos + read;
                    }
                }
                if (data.Length == 0)
                    return;
                RxCount += data.Length;
                RxPackageCount++;
                OnDataReceived(null, new DataReceivedEventArg { ReceivedData = data.ToList(), Comm = this });
            }
            catch (IOException)
            {
                // The writer still holds the file; the next change event reads the data.
            }
        }

        /// <summary>
        /// 追加到 FileName 指定的文件
        /// </summary>
        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            var data = bytes.ToArray();
            using (var fs = new FileStream(Path.Combine(Directory, FileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                fs.Write(data, 0, data.Length);
            }
            TxCount += data.Length;
            TxPackageCount++;
            return true;
        }

        public override void Dispose()
        {
            _watcher?.Dispose();
            base.Dispose();
        }
    }
}
