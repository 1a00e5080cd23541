// Stub: stands in for Owin.FileServerExtensions from Microsoft.Owin.StaticFiles (Katana, not served for net48):
// UseFileServer adds default files (if enabled), directory browsing (if enabled) and static files, in that order.
using System;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Owin
{
    public static class FileServerExtensions
    {
        public static IAppBuilder UseFileServer(this IAppBuilder builder, FileServerOptions options)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            if (options.FileSystem == null)
            {
                options.FileSystem = new PhysicalFileSystem(".");
            }
            if (options.EnableDefaultFiles)
            {
                builder.Use(DefaultFilesMiddleware.Create(options.DefaultFilesOptions));
            }
            if (options.EnableDirectoryBrowsing)
            {
                builder.Use(DirectoryBrowserMiddleware.Create(options.DirectoryBrowserOptions));
            }
            return builder.Use(StaticFileMiddleware.Create(options.StaticFileOptions));
        }
    }
}
