using NLog;
using System;
using System.Threading;
using Watch_DogCore.Common;
using Watch_DogCore.Monitor;

namespace Watch_DogCore
{
    /// <summary>
    /// 看门狗程序：启动监控管理器和Web API服务(主程序的WatchDogHelper在 localhost:7788 访问)，Ctrl+C或SIGTERM时停止
    /// </summary>
    public static class Program
    {
        // Nlog
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static void Main(string[] args)
        {
            logger.Info("看门狗程序启动");
            MonitorManager.StartMonitor();
            var webServer = new WebServer("localhost", 7788, true);
            webServer.Start();

            var exit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                exit.Set();
            };
            WaitForSignals(exit);
            exit.WaitOne();

            logger.Info("看门狗程序退出");
            webServer.Dispose();
            MonitorManager.StopMonitor();
            LogManager.Shutdown();
        }

        /// <summary>
        /// Under Mono a SIGTERM, or a SIGINT without a terminal, ends the process without any .NET event; Mono's own
        /// Mono.Posix lets a thread wait for them. Elsewhere nothing is done.
        /// </summary>
        private static void WaitForSignals(ManualResetEvent exit)
        {
            var signalType = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (signalType == null)
                return;
            var signumType = signalType.Assembly.GetType("Mono.Unix.Native.Signum");
            var signals = Array.CreateInstance(signalType, 2);
            signals.SetValue(Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGTERM")), 0);
            signals.SetValue(Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGINT")), 1);
            var waitAny = signalType.GetMethod("WaitAny", new[] { signals.GetType() });
            new Thread(() =>
            {
                waitAny.Invoke(null, new object[] { signals });
                exit.Set();
            })
            { IsBackground = true }.Start();
        }
    }
}
