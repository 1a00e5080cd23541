using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Quartz.Impl;
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Machine.WebHook;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// WebHook 推送服务,由 MachineServer 启动
    /// </summary>
    class WebHookServer : BaseService
    {
        IScheduler sched;
        public List<WebHookTask> WebHookTasks { get; set; } = new List<WebHookTask>();

        public override ObservableObject ServiceConfig { get; set; }
        public override Type ConfigType { get { return null; } }
        public MachineServer MachineServer { get; set; }
        public List<WebHookTaskConfig> WebHookTaskConfig { get; set; }

        public override bool Start()
        {
            base.Start();
            ISchedulerFactory schedf = new StdSchedulerFactory(new System.Collections.Specialized.NameValueCollection { ["quartz.scheduler.instanceName"] = nameof(WebHookServer) });
            sched = schedf.GetScheduler().Result;
            sched.Start();
            foreach (var config in (WebHookTaskConfig ?? new List<WebHookTaskConfig>()).Where(t => t.IsEnable))
            {
                try
                {
                    WebHookTask task = new WebHookTask(this.MachineServer, config);
                    task.Start(sched);
                    WebHookTasks.Add(task);
                }
                catch (Exception e)
                {
                    Log.Error($"WebHook任务:{config.TaskName}初始化异常,{e}");
                }
            }
            return true;
        }

        public override bool Stop()
        {
            foreach (var task in WebHookTasks)
            {
                task.Stop();
            }
            WebHookTasks.Clear();
            sched?.Shutdown();
            return base.Stop();
        }
    }
}
