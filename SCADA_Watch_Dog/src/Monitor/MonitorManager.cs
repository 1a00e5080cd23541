/*
 * Keeps a process-wide table of ProcessMonitor instances, keyed by target program path, alongside
 * MonitorConfig entries saved as JSON in WG_Monitor.config. StartMonitor loads that file and
 * starts a monitor for each saved config. Addconfig and RemoveConfig change the config table,
 * start or stop the matching monitor, rewrite the file and raise MonitorsListChange. StopMonitor
 * stops the monitors but keeps the configs in memory. Both tables use TargetPath as the key, and a
 * config can exist without a running monitor when starting it failed.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Watch_DogCore.Monitor
{
    public static class MonitorManager
    {
        // Nlog
        private static Logger logger = LogManager.GetCurrentClassLogger();

        // 所有监控程序
        static ConcurrentDictionary<string,ProcessMonitor> monitors = new ConcurrentDictionary<string, ProcessMonitor>();

        // 监控配置
        static ConcurrentDictionary<string, MonitorConfig> monitorConfigs = new ConcurrentDictionary<string, MonitorConfig>();

        /// <summary>
        /// Raised with a null sender and null arguments after the monitor list changes, so handlers
        /// can only re-read Monitors.
        /// </summary>
        public static event EventHandler<EventArgs> MonitorsListChange;

        /// <summary>
        /// Returns the live table itself, so callers see changes as they happen.
        /// </summary>
        public static ConcurrentDictionary<string, ProcessMonitor> Monitors => monitors;
        
        // 配置文件路径
        private static string configFilePath = string.Empty;
        private static bool isRunning = false;

        public static bool IsRunning => isRunning;

        /// <summary>
        /// 初始化说明
        /// </summary>
        private static void Init()
        {
            // The settings file sits beside the watchdog program, not in the working directory.
            configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WG_Monitor.config");
            LoadConfig();
        }

        private static void LoadConfig()
        {
            try
            {
                if(File.Exists(configFilePath))
                {
                    string str = File.ReadAllText(configFilePath).Trim();
                    if (!string.IsNullOrEmpty(str))
                    {
                        // The parsed dictionary replaces the whole in-memory table. A missing or
                        // blank file leaves the current table as it is. Read or parse errors are
                        // only logged, and startup continues with the existing table.
                        monitorConfigs = JsonConvert.DeserializeObject<ConcurrentDictionary<string, MonitorConfig>>(str);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("加载监控配置信息失败：" + ex.Message);
            }
        }

        public static void StartMonitor()
        {
            try
            {

                if (!isRunning)
                {
                    // Init runs on every start, so a Stop followed by a Start reloads the file and
                    // replaces any configs held in memory.
                    Init();
                    logger.Info("启动监控管理器");
                    isRunning = true;
                    foreach (var kv in monitorConfigs.Values)
                    {
                        // The result is ignored, so a config whose target file is missing stays in
                        // the table without a monitor.
                        AddMonitor(kv);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("启动监控管理器失败：" + ex.Message);
            }
        }

        public static void StopMonitor()
        {
            if (isRunning)
            {
                logger.Info("停止监控管理器");
                isRunning = false;
                // The loop walks the config keys. The Clear afterwards drops any monitor that has
                // no matching config.
                foreach (string key in monitorConfigs.Keys)
                {
                    RemoveMonitor(key);
                }
                monitors.Clear();
                MonitorsListChange?.Invoke(null, null);

            }
        }

        private static void SaveConfig()
        {
            // Locking serializes concurrent saves so writes of the file do not overlap. Before
            // Init has set the path it is empty, so the write throws and the error is only logged.
            lock (configFilePath)
            {
                try
                {
                    string data = JsonConvert.SerializeObject(monitorConfigs);
                    File.WriteAllText(configFilePath, data);
                }
                catch (Exception ex)
                {
                    logger.Error("保存监控配置信息失败：" + ex.Message);
                }

            }
        }

        public static void Addconfig(MonitorConfig config)
        {

            // Unlike the other methods, a missing target is reported to the caller as an
            // exception.
            if (!File.Exists(config.TargetPath))
                throw new Exception("监控目标程序不存在，新增监控信息失败；Path:"+ config.TargetPath);

            if (monitorConfigs.ContainsKey(config.TargetPath))
            {
                // The old monitor is stopped before the config is replaced, because AddMonitor
                // leaves an existing monitor untouched. RemoveMonitor returns false only when
                // stopping threw; the config and file then stay unchanged.
                if (RemoveMonitor(config.TargetPath))
                {
                    logger.Info($"移除监控线程成功：{config.TargetPath}，准备更新监控信息");
                    monitorConfigs.AddOrUpdate(config.TargetPath, config, (key, value) => config);
                    logger.Info("重新启动监控线程：" + config.TargetPath);
                    AddMonitor(config);
                }
                else
                {
                    logger.Error($"移除监控线程失败：{config.TargetPath}，无法更新监控信息");
                    return;
                }
            }
            else
            {
                monitorConfigs.AddOrUpdate(config.TargetPath, config, (key, value) => config);
                logger.Info("新增监控信息成功：" + config.TargetPath);
                // The monitor starts even when the manager is not running.
                AddMonitor(config);
            }
            SaveConfig();
            MonitorsListChange?.Invoke(null, null);
        }
        public static void RemoveConfig(string targetPath)
        {
            // Nothing happens, and no event is raised, if no config exists for the path.
            if (monitorConfigs.TryRemove(targetPath, out var monitorConfig))
            {
                logger.Info("移除监控信息成功：" + targetPath);
                RemoveMonitor(targetPath);
                SaveConfig();
                MonitorsListChange?.Invoke(null, null);
            }
        }

        #region 监控
        private static bool AddMonitor(MonitorConfig config)
        {
            if (!File.Exists(config.TargetPath))
            {
                logger.Error("监控目标程序不存在，启动监控线程失败；Path:" + config.TargetPath);
                return false;
            }

            // An existing monitor keeps its old config; Addconfig removes it first so that a
            // changed config takes effect.
            if (monitors.ContainsKey(config.TargetPath))
            {
                logger.Info("监控线程已存在：" + config.TargetPath);
                return true;
            }
            try
            {
                var monitor = new ProcessMonitor(config);
                monitor.Start();
                logger.Info("添加监控成功："+ config.TargetPath);
                // Start runs before the monitor enters the table. TryAdd returns false if another
                // thread has already added the same path in the meantime.
                return monitors.TryAdd(config.TargetPath, monitor);
            }
            catch (Exception ex)
            {
                logger.Error("添加监控失败：" + JsonConvert.SerializeObject(config));
                logger.Error(ex);
                return false;
            }
        }
        private static bool RemoveMonitor(string targetPath)
        {
            try
            {
                // The monitor leaves the table before it is stopped. A missing monitor is only
                // logged, and the method still returns true.
                if (monitors.TryRemove(targetPath, out var monitor))
                {
                    monitor.Stop();
                }
                else
                {
                    logger.Info("停止、移除监控失败：" + targetPath + "不存在");
                }

                logger.Info("停止、移除监控成功：" + targetPath);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("移除监控失败：" + targetPath);
                logger.Error(ex);
                return false;
            }
        }
        #endregion

    }
}
