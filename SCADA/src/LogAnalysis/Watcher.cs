/*
 * Watchers raise LogCaptrued with a file path. The create and change watchers queue paths from
 * file-system events and drain the queue on a one-second timer, so a burst of events for one file
 * becomes one notification per tick. The timed watcher raises the event for a fixed path on each
 * interval, whether or not the file changed. Every timer is one-shot and is re-armed in a finally
 * block unless the watcher is disposed. Ticks therefore never overlap, and an exception in a
 * handler does not stop the timer.
 */
namespace SCADA.LogAnalysis
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Timers;
    
    /// <summary>
    /// 地址监听抽象类
    /// </summary>
    public abstract class Watcher : IDisposable
    {
        /// <summary>
        /// 是否释放
        /// </summary>
        protected bool IsDisposed { get; set; }
        /// <summary>
        /// 日志捕获事件
        /// </summary>
        public abstract event EventHandler<FileSystemEventArgs> LogCaptrued;
        /// <summary>
        /// 释放
        /// </summary>
        public abstract void Dispose();
    }

    /// <summary>
    /// 文件创建监听
    /// </summary>
    public class FileCreateWatcher : Watcher
    {
        /// <summary>
        /// 文件系统资源
        /// </summary>
        private readonly FileSystemWatcher? fsw;

        /// <summary>
        /// One-shot one-second timer that drains the queue. The queue is shared with the
        /// file-system event thread, so both sides lock it.
        /// </summary>
        private readonly System.Timers.Timer tm = new System.Timers.Timer(1000);
        private readonly Queue<string> changeFile = new Queue<string>();
        /// <summary>
        /// 日志捕获事件
        /// </summary>
        public override event EventHandler<FileSystemEventArgs>? LogCaptrued;

        /// <summary>
        ///  构造
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filter"></param>
        public FileCreateWatcher(string path, string filter)
        {
            this.tm.Elapsed += this.Tm_Elapsed;
            this.tm.Enabled = true;
            this.tm.AutoReset = false;

            this.fsw = new FileSystemWatcher(path, filter)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size,
                EnableRaisingEvents = true
            };

            this.fsw.Created += this.Fs_Created;

        }

        private void Tm_Elapsed(object? sender, ElapsedEventArgs e)
        {
            try
            {
            // Handlers run while the queue is locked, so new Created events wait until every
            // queued path has been reported.
            lock (changeFile)
            {
                while (changeFile.Count > 0)
                {
                    string changeFilePath = changeFile.Dequeue();
                    // The path is split into directory and name so the event's FullPath rebuilds
                    // it; the change type is always All.
                    LogCaptrued?.Invoke(this, new FileSystemEventArgs(WatcherChangeTypes.All, Path.GetDirectoryName(changeFilePath), Path.GetFileName(changeFilePath)));
                }
            }
            }
            finally
            {
                // The timer is re-armed even after an exception in a handler, but not once Dispose
                // has set IsDisposed.
                tm.Enabled = !IsDisposed;
            }
        }

        /// <summary>
        /// 创建监听
        /// </summary>
        private void Fs_Created(object sender, FileSystemEventArgs e)
        {
            lock (this.changeFile)
            {
                // A path that is already waiting is not queued again, so several events for one
                // file between ticks give one notification.
                if (!changeFile.Contains(e.FullPath))
                {
                    changeFile.Enqueue(e.FullPath);
                }
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public override void Dispose()
        {
            // IsDisposed is set before the timer stops, so a tick that is already running does not
            // re-arm it.
            this.IsDisposed = true;
            this.tm.Enabled = false;
            this.fsw?.Dispose();
        }
    }


    /// <summary>
    /// 文件修改监听
    /// </summary>
    public class FileChangeWatcher : Watcher
    {
        /// <summary>
        /// 文件系统资源
        /// </summary>
        private readonly FileSystemWatcher? fsw;



        /// <summary>
        /// 监听文件夹
        /// </summary>
        private string? WatchPath { get; set; }
        /// <summary>
        /// 监听文件
        /// </summary>
        private string? FileName { get; set; }

        private System.Timers.Timer tm = new System.Timers.Timer(1000);
        private Queue<string> changeFile = new Queue<string>();
        /// <summary>
        /// 日志捕获事件
        /// </summary>
        public override event EventHandler<FileSystemEventArgs>? LogCaptrued;

        /// <summary>
        ///  构造
        /// </summary>
        /// <param name="filePath"></param>
        public FileChangeWatcher(string filePath)
        {
            this.tm.Elapsed += this.Tm_Elapsed;
            this.tm.Enabled = true;
            this.tm.AutoReset = false;

            // Watches the file's directory for every file with the same extension. For a path
            // ending in run.txt, changes to any .txt file there are reported.
            this.WatchPath = Path.GetDirectoryName(filePath);
            FileName = Path.GetFileName(filePath);
            this.fsw = new FileSystemWatcher(this.WatchPath)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
                Filter = "*" + Path.GetExtension(filePath),
                EnableRaisingEvents = true
            };

            this.fsw.Changed += this.Fs_Changed;

        }

        /// <summary>
        ///  构造
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filter"></param>
        public FileChangeWatcher(string path, string filter)
        {
            this.tm.Elapsed += this.Tm_Elapsed;
            this.tm.Enabled = true;
            this.tm.AutoReset = false;

            // Size is included so a growing file also raises Changed. Only the Changed handler is
            // attached, so name and directory events do not reach the queue.
            this.fsw = new FileSystemWatcher(path, filter)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };

            this.fsw.Changed += this.Fs_Changed;
        }

        private void Tm_Elapsed(object? sender, ElapsedEventArgs e)
        {
            try
            {
            lock (this.changeFile)
            {
                while(changeFile.Count > 0)
                {
                    string changeFilePath = this.changeFile.Dequeue();
                    LogCaptrued?.Invoke(this, new FileSystemEventArgs(WatcherChangeTypes.All, Path.GetDirectoryName(changeFilePath), Path.GetFileName(changeFilePath)));
                }
            }
            }
            finally
            {
                this.tm.Enabled = !this.IsDisposed;
            }
        }

        /// <summary>
        /// 修改监听
        /// </summary>
        private void Fs_Changed(object sender, FileSystemEventArgs e)
        {
            lock (this.changeFile)
            {
                if (!changeFile.Contains(e.FullPath))
                {
                    changeFile.Enqueue(e.FullPath);
                }
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public override void Dispose()
        {
            // The file-system watcher stops first; IsDisposed is then set so a running tick does
            // not re-arm the timer.
            this.fsw?.Dispose();
            this.IsDisposed = true;

            this.tm.Enabled = false;
        }
    }

    /// <summary>
    /// 定时监听
    /// </summary>
    public class TimeWatcher : Watcher
    {
        /// <summary>
        /// 定时器
        /// </summary>
        private System.Timers.Timer tm;
        /// <summary>
        /// 监听文件路径
        /// </summary>
        private string FilePath { get; set; }
        /// <summary>
        /// 日志捕获事件
        /// </summary>
        public override event EventHandler<FileSystemEventArgs>? LogCaptrued;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="refreshInterval"></param>
        public TimeWatcher(string filePath, int refreshInterval)
        {
            FilePath = filePath;
            // refreshInterval is in milliseconds and must be positive, because System.Timers.Timer
            // rejects zero or negative intervals.
            this.tm = new System.Timers.Timer(refreshInterval)
            {
                AutoReset = false//只执行一次
            };
            this.tm.Enabled = true;
            this.tm.Elapsed += this.Tm_Elapsed;
        }
        /// <summary>
        /// 定时器执行方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tm_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Raised for FilePath on every tick, even if the file has not changed or does not
                // exist.
                LogCaptrued?.Invoke(this, new FileSystemEventArgs(WatcherChangeTypes.All, Path.GetDirectoryName(FilePath), Path.GetFileName(FilePath)));
            }
            finally
            {
                ((System.Timers.Timer?)sender).Enabled = !this.IsDisposed;
            }
        }
        /// <summary>
        /// 释放
        /// </summary>
        public override void Dispose()
        {
            // IsDisposed is set first so the finally block in a running tick leaves the timer off.
            this.IsDisposed = true;
            this.tm.Enabled = false;
        }
    }

}
