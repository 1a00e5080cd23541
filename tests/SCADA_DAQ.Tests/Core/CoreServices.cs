using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using System;
using Xunit;

namespace SCADA_DAQ.Tests.Core
{
    /// <summary>The core services share static singletons (ServiceHost, RpcService, JalvevikCoreManage.AppRuntime).</summary>
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection
    {
    }

    internal static class CoreServices
    {
        /// <summary>Creates and starts a service the way ServiceHost.StartService does for a Sys_Service row.</summary>
        public static T Start<T>(IApp app, string configJson = null, T instance = null) where T : class, IService
        {
            var type = typeof(T);
            IService service = instance;
            if (service == null)
            {
                var ctor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor == null)
                {
                    var configType = type.BaseType.GetGenericArguments()[0];
                    service = (IService)Activator.CreateInstance(type, JsonHelper.JsonDeserialize(configJson, configType) ?? Activator.CreateInstance(configType));
                }
                else
                {
                    service = (IService)ctor.Invoke(null);
                }
            }
            if (service.ConfigType != null)
            {
                var config = configJson == null ? null : JsonHelper.JsonDeserialize(configJson, service.ConfigType);
                if (config != null || service.ServiceConfig == null)
                    service.ServiceConfig = (ObservableObject)(config ?? Activator.CreateInstance(service.ConfigType));
            }
            service.AppRuntime = app;
            service.ServiceId = "1";
            service.ServiceName = type.Name;
            Assert.True(service.Start());
            return (T)service;
        }
    }
}
