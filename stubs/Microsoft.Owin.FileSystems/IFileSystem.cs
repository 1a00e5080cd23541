// Stub: stands in for Microsoft.Owin.FileSystems.IFileSystem / IFileInfo from Microsoft.Owin.FileSystems
// (Katana, not served for net48). Paths are request-style subpaths ("/a/b.txt").
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileSystem
    {
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);

        bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents);
    }

    public interface IFileInfo
    {
        long Length { get; }

        string Name { get; }

        DateTime LastModified { get; }

        bool IsDirectory { get; }

        Stream CreateReadStream();
    }
}
