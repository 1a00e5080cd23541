using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Watch_DogCore.Monitor
{
    /// <summary>
    /// 监控一个目标程序：每个检查周期(Interval秒)检查一次，目标未运行或已退出时启动；
    /// CPU或内存连续两个周期超过阈值、或心跳超时(收到过心跳后才计算)时重启。
    /// The public properties are what GetMonitorInfos reports, in the shape of the client's MonitorModel.
    /// </summary>
    public class ProcessMonitor
    {
        // Nlog
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly MonitorConfig config;
        private readonly object checkLock = new object();
        // 最近日志
        private readonly ConcurrentQueue<string> logQueue = new ConcurrentQueue<string>();
        private Timer timer;
        private Process process;
        private TimeSpan lastCpuTime;
        private DateTime lastCpuSampleTime;
        private int overLimitTimes;
        private int checking;

        public ProcessMonitor(MonitorConfig config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        #region 状态
        public string TargetPath => config.TargetPath;
        public int Interval => config.Interval;
        public decimal CPULimit => config.CPULimit;
        public decimal MemoryLimit => config.MemoryLimit;
        public int HeartbeatTimeout => config.HeartbeatTimeout;
        public DateTime StartTime => config.StartTime;
        public string RunTime => config.RunTime;
        // 当前CPU使用率(%)
        public decimal CurCpuUsage { get; private set; }
        // 内存用量(MB)
        public decimal CurMemoryUsage { get; private set; }
        public DateTime LastHeartBeatTime { get; private set; }
        public DateTime LastCheckTime { get; private set; }
        // 目标程序的进程ID，未运行时为0
        public int CurProcessId { get; private set; }
        public List<string> cacheQueue => logQueue.ToList();
        #endregion

        public void Start()
        {
            if (timer != null)
                return;
            AddLog("开始监控：" + config.TargetPath);
            // The first check runs at once, then every Interval seconds.
            timer = new Timer(_ => Check(), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(0, Math.Max(1, config.Interval) * 1000);
        }

        /// <summary>
        /// Stops watching; the target keeps running.
        /// </summary>
        public void Stop()
        {
            var t = timer;
            timer = null;
            if (t != null)
            {
                // Not disposed: a callback running longer than the wait still signals it.
                var done = new ManualResetEvent(false);
                t.Dispose(done);
                done.WaitOne(5000);
            }
            // A check already running finishes before Stop returns.
            lock (checkLock)
            {
                process?.Dispose();
                process = null;
            }
            AddLog("停止监控：" + config.TargetPath);
        }

        public void Heartbeat()
        {
            LastHeartBeatTime = DateTime.Now;
        }

        private void Check()
        {
            // A check still running when the timer fires again is not overlapped.
            if (Interlocked.CompareExchange(ref checking, 1, 0) != 0)
                return;
            try
            {
                lock (checkLock)
                {
                    if (timer != null)
                        CheckTarget();
                }
            }
            catch (Exception ex)
            {
                AddLog("监控检查失败：" + ex.Message);
                logger.Error(ex);
            }
            finally
            {
                Interlocked.Exchange(ref checking, 0);
            }
        }

        private void CheckTarget()
        {
            LastCheckTime = DateTime.Now;
            var proc = FindTarget();
            if (proc == null)
            {
                AddLog("目标程序未运行，启动目标程序");
                StartTarget();
                return;
            }

            proc.Refresh();
            SampleUsage(proc);
            config.RunTime = FormatRunTime(DateTime.Now - config.StartTime);

            if (CurCpuUsage > config.CPULimit || CurMemoryUsage > config.MemoryLimit)
            {
                overLimitTimes++;
                AddLog($"资源超过阈值(第{overLimitTimes}次)：CPU {CurCpuUsage}% / {config.CPULimit}%，内存 {CurMemoryUsage}MB / {config.MemoryLimit}MB");
                // Still over the limit one period later: restart.
                if (overLimitTimes >= 2)
                {
                    RestartTarget(proc, "资源超过阈值");
                }
                return;
            }
            overLimitTimes = 0;

            if (LastHeartBeatTime != DateTime.MinValue && (DateTime.Now - LastHeartBeatTime).TotalSeconds > config.HeartbeatTimeout)
            {
                AddLog($"心跳超时：最近一次心跳 {LastHeartBeatTime:yyyy-MM-dd HH:mm:ss}，超时 {config.HeartbeatTimeout} 秒");
                RestartTarget(proc, "心跳超时");
            }
        }

        /// <summary>
        /// The process started here while it lives; otherwise a running process of the target found on the machine.
        /// </summary>
        private Process FindTarget()
        {
            if (process != null)
            {
                if (!process.HasExited)
                    return process;
                AddLog("目标程序已退出");
                process.Dispose();
                process = null;
                CurProcessId = 0;
            }
            var found = FindRunning();
            if (found != null)
            {
                AddLog($"发现正在运行的目标程序，进程ID：{found.Id}");
                Attach(found, found.StartTime);
            }
            return found;
        }

        private Process FindRunning()
        {
            string fullPath = Path.GetFullPath(config.TargetPath);
            int self = Process.GetCurrentProcess().Id;
            // Under Mono a managed target runs as "mono <path>", so on Linux the command line (a script, or a path
            // given in full) or the files the process has mapped (the program itself, however it was named) tell it.
            if (Directory.Exists("/proc"))
            {
                foreach (var dir in Directory.GetDirectories("/proc"))
                {
                    if (!int.TryParse(Path.GetFileName(dir), out int pid) || pid == self)
                        continue;
                    bool isTarget;
                    try
                    {
                        isTarget = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0').Any(a => a == fullPath)
                            || File.ReadLines(Path.Combine(dir, "maps")).Any(l => l.EndsWith(" " + fullPath));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (isTarget)
                    {
                        try
                        {
                            return Process.GetProcessById(pid);
                        }
                        catch (ArgumentException)
                        {
                            // Gone meanwhile.
                        }
                    }
                }
                return null;
            }
            foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fullPath)))
            {
                try
                {
                    if (p.Id != self && string.Equals(p.MainModule?.FileName, fullPath, StringComparison.OrdinalIgnoreCase))
                        return p;
                }
                catch (Exception)
                {
                    // No access to the process's modules.
                }
                p.Dispose();
            }
            return null;
        }

        private void StartTarget()
        {
            string fullPath = Path.GetFullPath(config.TargetPath);
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(fullPath)
            };
            // Under Mono a .NET program is started through mono.
            if (Type.GetType("Mono.Runtime") != null && fullPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                startInfo.FileName = "mono";
                startInfo.Arguments = "\"" + fullPath + "\"";
            }
            else
            {
                startInfo.FileName = fullPath;
            }
            var proc = Process.Start(startInfo);
            Attach(proc, DateTime.Now);
            AddLog($"启动目标程序成功，进程ID：{proc.Id}");
        }

        private void RestartTarget(Process proc, string reason)
        {
            AddLog($"{reason}，重启目标程序，进程ID：{proc.Id}");
            try
            {
                if (!proc.HasExited)
                {
                    proc.Kill();
                    proc.WaitForExit(10000);
                }
            }
            catch (Exception ex)
            {
                AddLog("结束目标程序失败：" + ex.Message);
            }
            proc.Dispose();
            process = null;
            CurProcessId = 0;
            StartTarget();
        }

        private void Attach(Process proc, DateTime startTime)
        {
            process = proc;
            CurProcessId = proc.Id;
            config.StartTime = startTime;
            config.RunTime = FormatRunTime(TimeSpan.Zero);
            // The heartbeat timeout counts again from this process's first heartbeat.
            LastHeartBeatTime = DateTime.MinValue;
            overLimitTimes = 0;
            CurCpuUsage = 0;
            CurMemoryUsage = 0;
            lastCpuTime = TimeSpan.Zero;
            lastCpuSampleTime = DateTime.MinValue;
        }

        private void SampleUsage(Process proc)
        {
            var now = DateTime.Now;
            var cpuTime = proc.TotalProcessorTime;
            if (lastCpuSampleTime != DateTime.MinValue)
            {
                double elapsed = (now - lastCpuSampleTime).TotalMilliseconds * Environment.ProcessorCount;
                if (elapsed > 0)
                {
                    CurCpuUsage = Math.Round((decimal)((cpuTime - lastCpuTime).TotalMilliseconds / elapsed * 100), 2);
                }
            }
            lastCpuTime = cpuTime;
            lastCpuSampleTime = now;
            CurMemoryUsage = Math.Round(proc.WorkingSet64 / 1024M / 1024M, 2);
        }

        private static string FormatRunTime(TimeSpan span)
        {
            return string.Format("{0}天{1}小时{2}分钟", span.Days, span.Hours, span.Minutes);
        }

        private void AddLog(string message)
        {
            logger.Info(config.TargetPath + "：" + message);
            logQueue.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message);
            while (logQueue.Count > Math.Max(1, config.MaxCacheLogSize) && logQueue.TryDequeue(out _))
            {
            }
        }
    }
}
