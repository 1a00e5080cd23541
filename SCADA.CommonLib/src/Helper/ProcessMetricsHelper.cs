/*
 * Samples CPU and memory figures for another process, chosen by id, through a Win32 handle opened
 * with limited query access. The constructor opens the handle and records a baseline of kernel
 * plus user processor time together with a stopwatch tick count. GetCpuUsage measures against that
 * baseline and then moves it forward. The memory methods read the native memory counters, fall
 * back to System.Diagnostics.Process, and return zero if both fail. Refresh reopens the handle and
 * resets the baseline, and Dispose or the finalizer closes the handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 进程资源监控助手类 - 性能优化版本
    /// </summary>
    public sealed class ProcessMetricsHelper : IDisposable
    {
        private readonly int _processId;
        private IntPtr _processHandle;
        /// <summary>
        /// Last computed percentage, returned unchanged when a sample is skipped or GetProcessTimes
        /// fails; it starts at 0.
        /// </summary>
        private decimal _lastCpuUsage = 0;
        /// <summary>
        /// Kernel plus user time at the baseline, in 100-nanosecond units, paired with
        /// _lastSampleTimeTicks.
        /// </summary>
        private long _lastProcessorTime = 0;
        private DateTime _lastSampleTime = DateTime.MinValue;
        private bool _disposed = false;

        // Native API 调用
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(
            int dwDesiredAccess,
            bool bInheritHandle,
            int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetProcessTimes(
            IntPtr hProcess,
            out long lpCreationTime,
            out long lpExitTime,
            out long lpKernelTime,
            out long lpUserTime);

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool GetProcessMemoryInfo(
            IntPtr hProcess,
            out PROCESS_MEMORY_COUNTERS_EX counters,
            int cb);

        /// <summary>
        /// Sequential layout mirrors the native counters structure; the UIntPtr fields follow the
        /// pointer size, so cb must be set to the marshaled size before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PROCESS_MEMORY_COUNTERS_EX
        {
            public uint cb;
            public uint PageFaultCount;
            public UIntPtr PeakWorkingSetSize;
            public UIntPtr WorkingSetSize;
            public UIntPtr QuotaPeakPagedPoolUsage;
            public UIntPtr QuotaPagedPoolUsage;
            public UIntPtr QuotaPeakNonPagedPoolUsage;
            public UIntPtr QuotaNonPagedPoolUsage;
            public UIntPtr PagefileUsage;
            public UIntPtr PeakPagefileUsage;
            public UIntPtr PrivateUsage;
        }

        // Native 常量
        private const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        /// <summary>
        /// Divides the usage, so 100 means every logical processor was busy for the whole interval.
        /// </summary>
        private readonly int _processorCount = Environment.ProcessorCount;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        /// <summary>
        /// Stopwatch ticks at the baseline; it stays 0 at construction if the first GetProcessTimes
        /// call fails, so the interval then runs from stopwatch start.
        /// </summary>
        private long _lastSampleTimeTicks;

        public ProcessMetricsHelper(int processId)
        {
            _processId = processId;
            OpenProcessHandle();
            InitializeCounters();
        }

        /// <summary>
        /// 打开进程句柄
        /// </summary>
        private void OpenProcessHandle()
        {
            _processHandle = OpenProcess(
                PROCESS_QUERY_LIMITED_INFORMATION,
                false,
                _processId);

            if (_processHandle == IntPtr.Zero)
            {
                // SetLastError = true on the import is what makes GetLastWin32Error return this
                // call's error code.
                throw new Win32Exception(Marshal.GetLastWin32Error(),
                    $"无法打开进程ID {_processId}。可能需要管理员权限。");
            }
        }

        /// <summary>
        /// 初始化性能计数器
        /// </summary>
        private void InitializeCounters()
        {
            if (_processHandle == IntPtr.Zero) return;

            // On failure the previous baseline is kept unchanged.
            if (GetTotalProcessorTime(out long totalTime))
            {
                _lastProcessorTime = totalTime;
                _lastSampleTime = DateTime.UtcNow;
                _lastSampleTimeTicks = _stopwatch.ElapsedTicks;
            }
        }

        /// <summary>
        /// 获取CPU使用率（专业监控算法）
        /// </summary>
        public decimal GetCpuUsage()
        {
            if (_processHandle == IntPtr.Zero)
                throw new InvalidOperationException("进程句柄无效");

            // 获取总处理器时间
            if (!GetTotalProcessorTime(out long currentTotalTime))
                return _lastCpuUsage;

            // 获取当前时间（使用HighResolutionClock）
            long currentTimeTicks = _stopwatch.ElapsedTicks;
            // _lastSampleTimeTicks is set together with the processor-time baseline when the
            // counters are initialized, at construction and on Refresh.
            double elapsedSeconds = (double)(currentTimeTicks - _lastSampleTimeTicks) / Stopwatch.Frequency;

            // 避免过于频繁采样（至少500ms间隔）
            if (elapsedSeconds > 0.5)
            {
                // 计算CPU使用率：(Δ进程时间 / (Δ时间 * 核心数)) * 100
                long deltaProcessTime = currentTotalTime - _lastProcessorTime;
                // Interval capacity in 100ns units: 1 s on 4 processors gives 40,000,000, so a
                // delta of 10,000,000 (one core busy all second) yields 25%.
                double totalTimeUsed = elapsedSeconds * _processorCount * 10_000_000; // 100纳秒单位

                double usage = (deltaProcessTime / totalTimeUsed) * 100.0;
                // Negative results are clamped to 0, with no upper clamp, and the value is rounded
                // to two decimals.
                _lastCpuUsage = Math.Round(Math.Max(0, (decimal)usage), 2);

                // 更新基准值
                _lastProcessorTime = currentTotalTime;
                // The baseline only advances when a sample is taken, so calls within 0.5 s return
                // the previous value while the interval keeps growing.
                _lastSampleTimeTicks = currentTimeTicks;
            }

            return _lastCpuUsage;
        }

        private bool GetTotalProcessorTime(out long totalTime)
        {
            totalTime = 0;
            if (GetProcessTimes(_processHandle, out _, out _,
                out long kernelTime, out long userTime))
            {
                // Both times are FILETIME durations in 100-nanosecond units, read as long.
                totalTime = kernelTime + userTime;
                return true;
            }
            return false;
        }

        public long GetMemoryUsage()
        {
            if (_processHandle == IntPtr.Zero)
                throw new InvalidOperationException("进程句柄无效");

            // 使用专业内存监控API
            var pmc = new PROCESS_MEMORY_COUNTERS_EX();
            pmc.cb = (uint)Marshal.SizeOf(pmc);

            // On success this returns private bytes, converted through ulong to long.
            if (GetProcessMemoryInfo(_processHandle, out pmc, Marshal.SizeOf(pmc)))
            {
                // 返回私有字节数
                return (long)(ulong)pmc.PrivateUsage;
            }

            // 回退到标准.NET方法
            try
            {
                // GetProcessById throws if the process is gone, and the catch below then turns
                // that into 0.
                using (Process process = Process.GetProcessById(_processId))
                {
                    process.Refresh();
                    return process.PrivateMemorySize64;
                }
            }
            catch
            {
                // 0 here means the value could not be read, not that the process uses no memory.
                return 0;
            }
        }

        public (long WorkingSet, long PrivateBytes) GetDetailedMemoryUsage()
        {
            if (_processHandle == IntPtr.Zero)
                throw new InvalidOperationException("进程句柄无效");

            var pmc = new PROCESS_MEMORY_COUNTERS_EX();
            pmc.cb = (uint)Marshal.SizeOf(pmc);

            if (GetProcessMemoryInfo(_processHandle, out pmc, Marshal.SizeOf(pmc)))
            {
                // Tuple order is working set first, private bytes second.
                return ((long)(ulong)pmc.WorkingSetSize, (long)(ulong)pmc.PrivateUsage);
            }

            try
            {
                using (Process process = Process.GetProcessById(_processId))
                {
                    process.Refresh();
                    return (process.WorkingSet64, process.PrivateMemorySize64);
                }
            }
            catch
            {
                // Both values are zero when neither source could be read.
                return (0, 0);
            }
        }

        public void Refresh()
        {
            // 重新打开句柄以获取最新状态
            if (_processHandle != IntPtr.Zero)
            {
                // The old handle is closed first so it is not leaked; if OpenProcessHandle then
                // throws, the handle stays zero and the getters throw InvalidOperationException.
                CloseHandle(_processHandle);
                _processHandle = IntPtr.Zero;
            }

            OpenProcessHandle();
            // Resets the CPU baseline, so the next GetCpuUsage measures from this refresh.
            InitializeCounters();
        }

        public void Dispose()
        {
            if (_disposed) return;

            if (_processHandle != IntPtr.Zero)
            {
                CloseHandle(_processHandle);
                _processHandle = IntPtr.Zero;
            }

            _disposed = true;
            // The handle is already released, so the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }

        ~ProcessMetricsHelper()
        {
            // Releases the native handle if Dispose was never called.
            Dispose();
        }
    }
}
