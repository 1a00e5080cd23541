/*
 * Runs a set of resolvers over each log file the watcher reports. For every captured file it reads
 * all lines, then gives each resolver either the file path or the lines, according to its
 * ResolverType. It takes each resolver's first match and stores it under that resolver's parameter
 * name.
 */
namespace SCADA.LogAnalysis
{
    using System.Collections.Generic;
    using System.IO;
    
    public class LogWatcher
    {
        public LogWatcher(Watcher watcher)
        {
            if(watcher is not null)
            {
                watcher.LogCaptrued += Watcher_LogCaptrued;
            }
        }
        /// <summary>
        /// 解析器集合
        /// </summary>
        public List<Resolver<object>> Resolvers { get; set; }

        private string[]? fileName;
        private string[]? fileBody;


        /// <summary>
        /// 日志捕获事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Watcher_LogCaptrued(object? sender, FileSystemEventArgs e)
        {
            this.fileName = new string[] { e.FullPath };

            this.fileBody = File.ReadAllLines(e.FullPath);
            {
                Dictionary<string, object> resolverValues = new Dictionary<string, object>();
                this.Resolvers.ForEach(t =>
                {
                    // FileName is checked first, so a resolver with both flags gets the path, and
                    // one with neither flag keeps its earlier Body.
                    if (t.ResolverType.HasFlag(ResolverType.FileName))
                    {
                        t.Body = this.fileName;
                    }
                    else if(t.ResolverType.HasFlag(ResolverType.FileContent))
                    {
                        t.Body = this.fileBody;
                    }
                    
                    var tmp = t.ResolveFirst();
                    // Parameter names must be unique across Resolvers, because Dictionary.Add
                    // throws on a repeated key.
                    resolverValues.Add(t.ParameterName, tmp);
                });
            }
        }
    }
}
