using System;

namespace Watch_DogCore.Common
{
    /// <summary>
    /// 看门狗服务信息 (what GetWatchDogInfo answers; read by the main program's WatchDogInfo)
    /// </summary>
    public class WatchDogInfo
    {
        // 程序启动目录
        public string AppPath { get; set; }
        // 当前程序版本
        public string WatchDogVersion { get; set; }
        // 程序启动时间
        public DateTime StartTime { get; set; }
        // 端口
        public int Port { get; set; }
        // 日志保留天数
        public int LogKeepDays { get; set; }
        // 日志最大数量
        public int LogMaxSize { get; set; }
        // 运行状态
        public string RunStatus { get; set; }
        // Swagger启用
        public bool EnableSwagger { get; set; }
    }
}
