using NLog;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Http;
using Watch_DogCore.Common;
using Watch_DogCore.Monitor;

namespace Watch_DogCore.Controllers
{
    /// <summary>
    /// 监控接口：主程序通过 api/monitor/{action} 注册、注销监控，发送心跳，查询监控状态和看门狗信息
    /// </summary>
    public class MonitorController : ApiController
    {
        /// <summary>
        /// 注册监控(新增或更新监控信息)，返回目标程序是否已在监控中
        /// </summary>
        [HttpPost]
        public IHttpActionResult Register(MonitorConfig config)
        {
            if (config == null || string.IsNullOrEmpty(config.TargetPath))
                return BadRequest("监控信息为空");
            try
            {
                MonitorManager.Addconfig(config);
            }
            catch (Exception ex)
            {
                // Addconfig throws when the target file does not exist.
                return BadRequest(ex.Message);
            }
            return Ok(MonitorManager.Monitors.ContainsKey(config.TargetPath));
        }

        /// <summary>
        /// 注销监控(目标程序继续运行)，返回目标程序是否已不在监控中
        /// </summary>
        [HttpPost]
        public IHttpActionResult UnRegister(MonitorConfig config)
        {
            if (config == null || string.IsNullOrEmpty(config.TargetPath))
                return BadRequest("监控信息为空");
            MonitorManager.RemoveConfig(config.TargetPath);
            return Ok(!MonitorManager.Monitors.ContainsKey(config.TargetPath));
        }

        /// <summary>
        /// 目标程序心跳
        /// </summary>
        /// <param name="targetPath">目标程序路径</param>
        [HttpGet]
        public IHttpActionResult SendHeartBeat(string targetPath)
        {
            if (string.IsNullOrEmpty(targetPath) || !MonitorManager.Monitors.TryGetValue(targetPath, out var monitor))
                return NotFound();
            monitor.Heartbeat();
            return Ok(monitor.LastHeartBeatTime);
        }

        /// <summary>
        /// 所有监控中的程序及其状态
        /// </summary>
        [HttpGet]
        public List<ProcessMonitor> GetMonitorInfos()
        {
            return MonitorManager.Monitors.Values.OrderBy(m => m.TargetPath).ToList();
        }

        /// <summary>
        /// 看门狗信息
        /// </summary>
        [HttpGet]
        public WatchDogInfo GetWatchDogInfo()
        {
            var fileTarget = LogManager.Configuration?.AllTargets.OfType<FileTarget>().FirstOrDefault();
            using (var self = Process.GetCurrentProcess())
            {
                return new WatchDogInfo
                {
                    AppPath = AppDomain.CurrentDomain.BaseDirectory,
                    WatchDogVersion = typeof(MonitorManager).Assembly.GetName().Version.ToString(),
                    StartTime = self.StartTime,
                    Port = Request.RequestUri.Port,
                    LogKeepDays = fileTarget?.MaxArchiveDays ?? 0,
                    LogMaxSize = fileTarget?.MaxArchiveFiles ?? 0,
                    RunStatus = MonitorManager.IsRunning ? "运行中" : "停止",
                    EnableSwagger = Configuration.Routes.Any(r => r.RouteTemplate.StartsWith("swagger", StringComparison.OrdinalIgnoreCase)),
                };
            }
        }
    }
}
