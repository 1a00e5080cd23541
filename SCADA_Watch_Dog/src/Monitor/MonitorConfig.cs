/*
 * Holds the settings for watching one target program: its path, check interval, CPU and memory
 * limits, log cache size and run-time details.
 */
using System;

namespace Watch_DogCore.Monitor
{
    public class MonitorConfig
    {
        // 目标程序路径
        public string TargetPath { get; set; }
        // 检查间隔时间
        public int Interval { get; set; } = 60;
        // 超时时间
        public int HeartbeatTimeout => Interval * 3;
        // cpu阈值
        public decimal CPULimit { get; set; } = 100M;
        // 内存阈值
        public decimal MemoryLimit { get; set; } = 2000M;
        // 最大日志大小
        public int MaxCacheLogSize { get; set; } = 10;
        // 开始运行时间
        public DateTime StartTime { get; set; }
        // 运行时长
        public string RunTime { get; set; }
    }
}
