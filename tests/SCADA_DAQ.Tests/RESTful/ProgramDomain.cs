using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core.Service;
using SCADA_DAQ.Plugin.RESTful;
using System;
using System.IO;

namespace SCADA_DAQ.Tests.RESTful
{
    /// <summary>
    /// An application domain in which SCADA_DAQ.exe is the entry assembly, as when the program runs: its Main is run
    /// once without arguments (it logs that -service is needed and returns). Startup finds Content/ beside the entry
    /// assembly, and the test host has none.
    /// </summary>
    public sealed class ProgramDomain : IDisposable
    {
        readonly AppDomain domain;

        public ProgramDomain()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            domain = AppDomain.CreateDomain("SCADA_DAQ", null, new AppDomainSetup { ApplicationBase = baseDir });
            domain.ExecuteAssembly(Path.Combine(baseDir, "SCADA_DAQ.exe"));
        }

        public RestfulHost CreateHost()
        {
            return (RestfulHost)domain.CreateInstanceAndUnwrap(typeof(RestfulHost).Assembly.FullName, typeof(RestfulHost).FullName);
        }

        public void Dispose()
        {
            try { AppDomain.Unload(domain); } catch (CannotUnloadAppDomainException) { }
        }
    }

    /// <summary>
    /// Lives in the program's domain: starts the services as ServiceHost does (config from the row's JSON, AppRuntime
    /// set, then Start) and stops them.
    /// </summary>
    public class RestfulHost : MarshalByRefObject
    {
        readonly TestApp app = new TestApp();
        WebCommService web;
        RESTfulService rest;

        public string ProductName => app.RuntimeInfo.ProductName;

        public int Port => rest.ServicePort;

        public string ContentFolder => Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Content");

        public bool StartWebComm()
        {
            web = new WebCommService(new WebCommServiceConfig()) { AppRuntime = app, ServiceName = "WebCommService" };
            return web.Start();
        }

        public bool StartRestful(string configJson)
        {
            rest = new RESTfulService { AppRuntime = app, ServiceName = "RESTfulService" };
            rest.ServiceConfig = (ObservableObject)JsonHelper.JsonDeserialize(configJson, rest.ConfigType);
            return rest.Start();
        }

        public void Stop()
        {
            web?.Stop();
            rest?.Stop();
            app.Dispose();
        }
    }
}
