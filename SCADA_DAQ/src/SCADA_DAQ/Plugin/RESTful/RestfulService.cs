/*
 * Hosts the Web API as an OWIN self-hosted service inside the host's service framework. Start
 * returns at once and brings the server up on a new thread. That thread takes the first free port
 * at or above the configured one and publishes the runtime and config through RestfulEnv for
 * Startup. It then starts WebApp on a wildcard URL. The configured port is overwritten with the
 * port actually used, so ServicePort reports it afterwards. Stop shuts the host down through
 * Dispose.
 */
using System;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Threading;
using Microsoft.Owin.Hosting;
using System.Web.Http;

namespace SCADA_DAQ.Plugin.RESTful
{
    public class RESTfulService: BaseService, IDisposable
    {
        RESTfulServiceConfig config = new RESTfulServiceConfig();

        bool IsDisposed { get; set; }
        IDisposable webApp;
       public override ObservableObject  ServiceConfig {
            // The getter recreates a default config if the field was cleared. The setter casts, so
            // any other ObservableObject type throws InvalidCastException.
            get => config ?? (config = new RESTfulServiceConfig());
            set => config = (RESTfulServiceConfig)value;
        }

        public override Type ConfigType => typeof(RESTfulServiceConfig);

        public int  ServicePort => config.Port;

        public RESTfulService()
        {
        }

        public override bool Start()
        {
            // Read before base.Start; this is where the port search begins.
            var port = config.Port;
            base.Start();

            new Thread(() =>
            {
                try
                {
                    // With 7888 configured and 7888 and 7889 taken, the server starts on 7890.
                    while (SocketEx.PortIsUsed(port))
                    {
                        port++;
                    }

                    // Must precede WebApp.Start, which runs Startup.Configuration during the call,
                    // and that reads RestfulEnv.
                    RestfulEnv.AppRunTime = AppRuntime;
                    RestfulEnv.RESTfulServiceConfig = config;

                    // '+' binds every host name; HttpListener needs a URL reservation for this
                    // unless the process is elevated.
                    var baseAddress = $"http://+:{port}/";

                    var startOptions = new StartOptions();
                    startOptions.Urls.Add(baseAddress);
                    Trace.WriteLine($"正在启动 " + baseAddress);
                    webApp = WebApp.Start<Startup>(startOptions);
                    Trace.WriteLine($"成功启动 " + baseAddress);


                    // Only reached after a successful start, so a failed start leaves the
                    // configured port unchanged.
                    config.Port = port;
                }
                catch (Exception ex)
                {
                    // Failures are only logged, because Start has already returned.
                    Log.Error($"请先以管理员执行CMD命令：netsh http add urlacl url=http://+:7888/ user=Everyone");
                    Log.Error($"或以管理员权限执行：urlacl.bat");
                    Log.Error($"{ex}");
                }
            }).Start();

            // True means the thread was launched, not that the server is listening.
            return true;
        }

        public override bool Stop()
        {
            base.Stop();
            Dispose();
            return true;
        }

        public void Dispose()
        {
            webApp?.Dispose();
            // Clearing the field makes a second Dispose do nothing to the host.
            webApp = null;
            IsDisposed = true;
        }
    }

    /// <summary>
    /// Settings shown in the configuration view; each setter raises PropertyChanged only when the
    /// value actually changes.
    /// </summary>
    class RESTfulServiceConfig : ObservableObject
    {


        private int _Port = 7888;
        /// <summary>
        /// 网页端口
        /// </summary>
        [AutoViewProperty("网页端口",Icon = "Ethernet")]
        [Range(0,65535)]
        public int Port
        {
            get => _Port;
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        bool _EnableSwagger = true;
        [AutoViewProperty("启用Swagger", Icon ="Material.FileDocumentMultipleOutline")]
        [Range(0, 65535)]
        public bool EnableSwagger
        {
            get => _EnableSwagger;
            set
            {
                if (value != _EnableSwagger)
                {
                    _EnableSwagger = value;
                    OnPropertyChanged("EnableSwagger");
                }
            }
        }

        bool _EnableDirectoryBrowser;
        [AutoViewProperty("文件浏览", ToolTip = "文件浏览存在较大风险,请确认网络环境安全", Icon = "Material.FileFindOutline")]
        public bool EnableDirectoryBrowser
        {
            get => _EnableDirectoryBrowser;
            set
            {
                if (value != _EnableDirectoryBrowser)
                {
                    _EnableDirectoryBrowser = value;
                    OnPropertyChanged("EnableDirectoryBrowser");
                }
            }
        }

    }
}
