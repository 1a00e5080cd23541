// Stub: stands in for the option classes of Microsoft.Owin.StaticFiles (Katana, not served for net48).
// As in Katana, the options inside one FileServerOptions share a single FileSystem and RequestPath
// (SharedOptions): setting them on any of the sub-options sets them for all.
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles.Infrastructure
{
    public class SharedOptions
    {
        public SharedOptions()
        {
            RequestPath = PathString.Empty;
        }

        public PathString RequestPath { get; set; }

        public IFileSystem FileSystem { get; set; }
    }

    public abstract class SharedOptionsBase<T>
    {
        protected SharedOptionsBase(SharedOptions sharedOptions)
        {
            SharedOptions = sharedOptions;
        }

        protected SharedOptions SharedOptions { get; private set; }

        public PathString RequestPath
        {
            get => SharedOptions.RequestPath;
            set => SharedOptions.RequestPath = value;
        }

        public IFileSystem FileSystem
        {
            get => SharedOptions.FileSystem;
            set => SharedOptions.FileSystem = value;
        }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    using Microsoft.Owin.StaticFiles.Infrastructure;

    public class StaticFileOptions : SharedOptionsBase<StaticFileOptions>
    {
        public StaticFileOptions(SharedOptions sharedOptions) : base(sharedOptions)
        {
        }

        public bool ServeUnknownFileTypes { get; set; }
    }

    public class DefaultFilesOptions : SharedOptionsBase<DefaultFilesOptions>
    {
        public DefaultFilesOptions(SharedOptions sharedOptions) : base(sharedOptions)
        {
        }
    }

    public class DirectoryBrowserOptions : SharedOptionsBase<DirectoryBrowserOptions>
    {
        public DirectoryBrowserOptions(SharedOptions sharedOptions) : base(sharedOptions)
        {
        }
    }

    public class FileServerOptions : SharedOptionsBase<FileServerOptions>
    {
        public FileServerOptions() : base(new SharedOptions())
        {
            StaticFileOptions = new StaticFileOptions(SharedOptions);
            DirectoryBrowserOptions = new DirectoryBrowserOptions(SharedOptions);
            DefaultFilesOptions = new DefaultFilesOptions(SharedOptions);
            EnableDefaultFiles = true;
        }

        public StaticFileOptions StaticFileOptions { get; private set; }

        public DirectoryBrowserOptions DirectoryBrowserOptions { get; private set; }

        public DefaultFilesOptions DefaultFilesOptions { get; private set; }

        public bool EnableDirectoryBrowsing { get; set; }

        public bool EnableDefaultFiles { get; set; }
    }
}
