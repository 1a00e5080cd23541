using System;

namespace SCADA.CommonCtrl.Wpf
{
    /// <summary>
    /// 文件拖入
    /// </summary>
    public class FileDragEventArgs : EventArgs
    {
        public FileDragEventArgs()
        {
        }

        public FileDragEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
    }
}
