// Stub: stands in for Microsoft.Owin.FileSystems.PhysicalFileSystem from Microsoft.Owin.FileSystems
// (Katana, not served for net48): files and folders below a root folder on disk; paths that leave the
// root, and hidden or system files, are not found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem : IFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root));
            if (!Root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                Root += Path.DirectorySeparatorChar;
            }
        }

        public string Root { get; }

        string GetFullPath(string subpath)
        {
            try
            {
                var relative = (subpath ?? "").TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
                var fullPath = Path.GetFullPath(Path.Combine(Root, relative));
                if (fullPath.StartsWith(Root, StringComparison.Ordinal) || fullPath + Path.DirectorySeparatorChar == Root)
                {
                    return fullPath;
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            var fullPath = GetFullPath(subpath);
            if (fullPath != null)
            {
                var info = new FileInfo(fullPath);
                if (info.Exists && !IsRestricted(info))
                {
                    fileInfo = new PhysicalFileInfo(info);
                    return true;
                }
                var dir = new DirectoryInfo(fullPath);
                if (dir.Exists)
                {
                    fileInfo = new PhysicalDirectoryInfo(dir);
                    return true;
                }
            }
            fileInfo = null;
            return false;
        }

        public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
        {
            var fullPath = GetFullPath(subpath);
            if (fullPath != null && Directory.Exists(fullPath))
            {
                var dir = new DirectoryInfo(fullPath);
                contents = dir.EnumerateFileSystemInfos()
                    .Where(t => !IsRestricted(t))
                    .Select(t => t is DirectoryInfo d ? (IFileInfo)new PhysicalDirectoryInfo(d) : new PhysicalFileInfo((FileInfo)t))
                    .ToList();
                return true;
            }
            contents = null;
            return false;
        }

        static bool IsRestricted(FileSystemInfo info)
        {
            return (info.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0;
        }

        class PhysicalFileInfo : IFileInfo
        {
            readonly FileInfo _info;

            public PhysicalFileInfo(FileInfo info)
            {
                _info = info;
            }

            public long Length => _info.Length;

            public string Name => _info.Name;

            public DateTime LastModified => _info.LastWriteTime;

            public bool IsDirectory => false;

            public Stream CreateReadStream()
            {
                return new FileStream(_info.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 64 * 1024);
            }
        }

        class PhysicalDirectoryInfo : IFileInfo
        {
            readonly DirectoryInfo _info;

            public PhysicalDirectoryInfo(DirectoryInfo info)
            {
                _info = info;
            }

            public long Length => -1;

            public string Name => _info.Name;

            public DateTime LastModified => _info.LastWriteTime;

            public bool IsDirectory => true;

            public Stream CreateReadStream()
            {
                return null;
            }
        }
    }
}
