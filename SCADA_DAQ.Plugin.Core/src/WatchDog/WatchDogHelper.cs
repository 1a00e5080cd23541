/*
 * Talks over HTTP on localhost to a separate watchdog process at a configurable port. A program
 * registers or unregisters a MonitorModel, sends heartbeats identified by its target path, and can
 * read back the registered monitors and the watchdog's own info. Each request catches its own
 * exceptions and reports failure as false or null, with details written to Trace. A failed
 * register or unregister launches SCADA_Watch_Dog.exe when no process of that name is running, but
 * does not retry, so the caller must call again.
 */
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Core.WatchDog
{
    /// <summary>
    /// 看门狗插件
    /// </summary>
    public static class WatchDogHelper
    {
        /// <summary>
        /// The default port is 7788, and Init replaces it. Every URL is built from this field at
        /// call time, so Init must run before any request meant for another port.
        /// </summary>
        static int _port = 7788;
        static int repeatTimes = 0;


        public static void Init(int port)
        {
            _port = port;
        }

        public static async Task<bool> RegisterWatchDogAsync(MonitorModel monitorConfig)
        {
            return await HandleWatchDogAsync(monitorConfig, true);
        }
        public static async Task<bool> UnRegisterWatchDogAsync(MonitorModel monitorConfig)
        {
            // When no watchdog process is running there is nothing to unregister from, so success
            // is reported without sending a request.
            if (IsWatchDogRunning())
            {
                return await HandleWatchDogAsync(monitorConfig, false);
            }
            else
            {
                return await Task.Run(() => { return true; });  
            }
           
        }
        private static async Task<bool> HandleWatchDogAsync(MonitorModel monitorConfig,bool isRegiseter)
        {
             // WebApiHelper.POST returns its result directly, so the request runs on a pool thread
             // through StartNew and the awaiting caller is not blocked.
             return  await   Task.Factory.StartNew(()=> {
                string reqUrlTemplate = $"http://localhost:{_port}/api/monitor/" + "{0}";
                if (isRegiseter)
                {
                    reqUrlTemplate = string.Format(reqUrlTemplate, "Register");
                }
                else
                {
                    reqUrlTemplate = string.Format(reqUrlTemplate, "UnRegister");
                }
                try
                {
                    var webApi = new WebApiHelper(reqUrlTemplate);
                    // The whole MonitorModel is sent as the request body for both register and
                    // unregister.
                    var resp = webApi.POST<object>(monitorConfig);
                    if (resp.IsSucceed && isRegiseter)
                    {
                        Trace.Write("WatchDog注册成功！");
                    }
                    else if (!resp.IsSucceed && isRegiseter)
                    {
                        Trace.Write("WatchDog注册失败！");
                    }
                    else if (resp.IsSucceed && !isRegiseter)
                    {
                        Trace.Write("WatchDog注销成功！");
                    }
                    else if (!resp.IsSucceed && !isRegiseter)
                    {
                        Trace.Write("WatchDog注销失败！");
                    }

                    if (resp.IsSucceed)
                    {
                        return true;
                    }
                    else
                    {
                        //服务异常，继续尝试
                        if (IsWatchDogRunning())
                        {
                            Trace.Write("尝试重新注册看门狗服务！");
                        }
                        else
                        {
                            Trace.Write("看门狗服务未启动，尝试启动看门狗服务！");
                            StartWatchDog();
                        }
                        // False is returned on both paths, including when the watchdog was just
                        // launched. No wait follows the launch, so a later call by the caller is
                        // what completes registration.
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any exception lands here and becomes false, including one thrown by
                    // Process.Start inside StartWatchDog.
                    Trace.Write(e.Message);
                    return false;
                }
            });

        }

        /// <summary>
        /// 检查进程是否在运行
        /// </summary>
        /// <returns></returns>
        private static bool IsWatchDogRunning()
        {
            //查找看门狗进程，如果已存在，则返回。
            Process[] processes = Process.GetProcessesByName("SCADA_Watch_Dog",".");
            // Processes are matched by name without the .exe extension on the local machine ("."),
            // so any process with that name counts no matter who started it. The Process objects
            // are disposed once they have been counted.
            bool isRunning = false;
            if (processes.Count() > 0)
            {
                Trace.Write("看门狗服务已启动");
                isRunning = true;
            }
            else
            {
                isRunning = false;
            }
            foreach (var p in processes)
            {
                p.Dispose();
            }

            return isRunning;
        }

        public static bool StartWatchDog()
        {
            //1、查找进程是否正在运行，是的话，则尝试其他操作。
            if (!IsWatchDogRunning())
            {
                //2、查找程序路径，启动程序
                string appPath = Path.Combine(Environment.CurrentDirectory, "SCADA_Watch_Dog.exe");               
                // The executable is looked up in Environment.CurrentDirectory, the working
                // directory, which need not be the directory of the running program. If the file
                // is absent, false is returned and nothing is started.
                if (File.Exists(appPath))
                {
                    // Disposing the Process object releases only its handle, so the started
                    // watchdog keeps running. Exceptions from Start are not caught in this method.
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = appPath;
                        proc.StartInfo.UseShellExecute = false;
                        proc.StartInfo.CreateNoWindow = true;                        
                        proc.Start();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// 发送程序心跳
        /// </summary>
        /// <param name="monitorConfig"></param>
        /// <returns></returns>
        public static bool SendHeartBeat(MonitorModel monitorConfig)
        {
            try
            {
                // TargetPath is inserted into the query string as given, and it is the only
                // identity sent with the heartbeat.
                string reqUrlTemplate = string.Format("http://localhost:{0}/api/monitor/SendHeartBeat?targetPath={1}", _port, monitorConfig.TargetPath);

                var webApi = new WebApiHelper(reqUrlTemplate);
                var resp = webApi.GET<object>(null);
                if (resp.IsSucceed)
                {
                    return true;
                }
                else
                {
                    Trace.Write("WatchDog心跳失败！");
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
                return false;
            }
        }
        /// <summary>
        /// 查询注册的程序列表
        /// </summary>
        /// <returns></returns>
        public static List<MonitorModel> GetWatchDogStatus()
        {
            try
            {
                string reqUrlTemplate = string.Format($"http://localhost:{_port}/api/monitor/GetMonitorInfos");
                var webApi = new WebApiHelper(reqUrlTemplate);
                // Null means the request failed or threw, while an empty list means the watchdog
                // answered with no registered programs.
                var resp = webApi.GET<List<MonitorModel>>(null);
                if (resp.IsSucceed)
                {
                    return resp.Data;
                }
                else
                {
                    Trace.Write(resp.Message);
                    return null;
                }
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
                return null;
            }
        }

        /// <summary>
        /// 获取看门狗信息
        /// </summary>
        /// <returns></returns>
        public static WatchDogInfo GetWatchDogInfo()
        {
            try
            {
                string reqUrlTemplate = string.Format($"http://localhost:{_port}/api/monitor/GetWatchDogInfo");

                var webApi = new WebApiHelper(reqUrlTemplate);
                // As with the monitor list, null stands for any failure, and the message goes to
                // Trace.
                var resp = webApi.GET<WatchDogInfo>(null);
                if (resp.IsSucceed)
                {
                    return resp.Data;
                }
                else
                {
                    Trace.Write(resp.Message);
                    return null;
                }
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
                return null;
            }
        }


    }
}
