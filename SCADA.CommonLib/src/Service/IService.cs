/*
 * Defines two contracts. IService is a unit that can be started, stopped and restarted, carrying a
 * name, id, start sequence number, logger, config object and app runtime reference. IServiceHost
 * controls a set of services as a whole and looks them up. Start, Stop and Restart on both report
 * their outcome as a bool.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SCADA.CommonLib.Service
{
    public interface IService
    {
        System.Type ConfigType { get; }
        ObservableObject ServiceConfig { get; set; }
        int StartSeq { get; set; }
        log4net.ILog Log { get; }
        string ServiceName { get; set; }

        IApp AppRuntime { get; set; }
        /// <summary>
        /// 重新启动当前服务
        /// </summary>
        bool Restart();

        /// <summary>
        /// 启动当前服务
        /// </summary>
        bool Start();

        /// <summary>
        /// 停止当前服务
        /// </summary>
        bool Stop();
        bool IsRunning { get; set; }
        string ServiceId { get; set; }
    }

    public interface IServiceHost
    {
        /// <summary>
        /// There are two lookups, one by type only and one that also takes a service name; both
        /// constrain T to IService.
        /// </summary>
        T GetService<T>(string serviceName) where T : IService;
        T GetService<T>() where T : IService;
        /// <summary>
        /// 暂停
        /// </summary>
        bool Paused();
        /// <summary>
        /// 启动
        /// </summary>
        bool Start();
        /// <summary>
        /// 停止
        /// </summary>
        bool Stop();

        /// <summary>
        /// 重新启动
        /// </summary>
        bool Restart();
        List<Type> GetPluginTypes<T>();
        [Obsolete]
        List<Type> GetPluginTypes<T>(string basePath);

        IApp AppRuntime { get; set; }
    }
}
