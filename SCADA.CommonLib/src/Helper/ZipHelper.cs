using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// Zip解压
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// 解压zip流中的文件,entryName为空时返回全部文件(按压缩包中的顺序),否则只返回该文件
        /// </summary>
        public static List<byte[]> UnZip(Stream zipStream, string entryName)
        {
            var result = new List<byte[]>();
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true))
            {
                foreach (var entry in archive.Entries)
                {
                    // Folder entries have no name.
                    if (string.IsNullOrEmpty(entry.Name) || (!string.IsNullOrEmpty(entryName) && entry.FullName != entryName && entry.Name != entryName))
                    {
                        continue;
                    }
                    using (var entryStream = entry.Open())
                    using (var ms = new MemoryStream())
                    {
                        entryStream.CopyTo(ms);
                        result.Add(ms.ToArray());
                    }
                }
            }
            return result;
        }
    }
}
