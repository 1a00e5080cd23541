using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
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
                try
                {
                    return RunWindow(args);
                }
                catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException || ex is FileLoadException)
                {
                    // Mono 没有 WPF: 界面程序的类型无法加载
                    log.Error("本机无法运行界面程序(缺少 WPF),请使用 -service 参数运行服务", ex);
                    return 1;
                }
            }
            var exit = new ManualResetEvent(false);
            var restart = new AutoResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                exit.Set();
            };
            WaitUnixSignal(exit);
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
            // 服务停止后仍在运行的前台线程(如调度器)不再阻止进程退出
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// 界面程序: 单独的方法(不内联), 使 -service 的路径不涉及 WPF 类型
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RunWindow(string[] args)
        {
            var code = new App(args).Run();
            // 界面关闭后仍在运行的前台线程(如调度器)不再阻止进程退出
            Environment.Exit(code);
            return code;
        }

        /// <summary>
        /// Mono 下没有终端时 Ctrl+C 不会触发 CancelKeyPress,改由 Mono.Posix 的信号等待(SIGINT/SIGTERM)
        /// </summary>
        private static void WaitUnixSignal(EventWaitHandle exit)
        {
            var signalType = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (signalType == null)
            {
                return;
            }
            var signumType = signalType.Assembly.GetType("Mono.Unix.Native.Signum");
            var signals = Array.CreateInstance(signalType, 2);
            signals.SetValue(Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGINT")), 0);
            signals.SetValue(Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGTERM")), 1);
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
