using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace SCADA_DAQ
{
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// 入口: -service 以无界面方式运行服务,Ctrl+C 退出
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            if (!args.Any(t => string.Equals(t, "-service", StringComparison.OrdinalIgnoreCase)))
            {
                log.Error("此版本不含界面程序,请使用 -service 参数运行服务");
                return 1;
            }
            var exit = new ManualResetEvent(false);
            var restart = new AutoResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                exit.Set();
            };
            do
            {
                var app = new ServiceApp();
                app.RestartRequested += (s, e) => restart.Set();
                app.Init();
                if (!app.Start())
                {
                    log.Error("服务宿主启动失败");
                }
                log.Info("服务已启动,按 Ctrl+C 退出");
                var signaled = WaitHandle.WaitAny(new WaitHandle[] { exit, restart });
                app.Stop();
                if (signaled == 0)
                {
                    break;
                }
            } while (true);
            log.Info("服务已停止");
            return 0;
        }
    }
}
