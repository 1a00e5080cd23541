/*
 * Runs scheduled history data tasks on a Quartz scheduler while the service is running. Start
 * creates and starts a scheduler, then builds an HDATask for each enabled task config, links it to
 * its database resource by id and schedules it. Stop stops each task, clears its trigger
 * registration and shuts the scheduler down. HDATaskConfig, DataBaseResources and MachineServer
 * must be set before Start.
 */
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Machine.HDA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace SCADA_DAQ.Plugin.Machine
{
    class HDAServer : BaseService
    {
        IScheduler sched;
        public List<HDATask> HDATasks { get; set; } = new List<HDATask>();

        public override ObservableObject ServiceConfig { get; set; }
        public override Type ConfigType { get { return null; } }
        public MachineServer MachineServer { get; set; }
        public List<HDATaskConfig> HDATaskConfig { get; set; }
        public Dictionary<string, DataBaseConfig> DataBaseResources { get; set; }



        public override bool Start()
        {
            base.Start();
            // A scheduler of its own: the default one is shared, and its Shutdown would stop the
            // database sync tasks as well.
            ISchedulerFactory schedf = new StdSchedulerFactory(new System.Collections.Specialized.NameValueCollection { ["quartz.scheduler.instanceName"] = nameof(HDAServer) });
            sched = schedf.GetScheduler().Result;

            sched.Start();
            // Disabled configs are skipped.
            foreach (var config in HDATaskConfig.Where(t => t.IsEnable))
            {
                try
                {
                    HDATask task = new HDATask(this.MachineServer, config);
                    // The database is set before the task is scheduled, so a missing
                    // DataBaseResourceId throws before the first fire.
                    task.DataBaseConfig = DataBaseResources[config.DataBaseResourceId];
                    task.Start(sched);
                    HDATasks.Add(task);
                }
                catch (Exception e)
                {
                    // A task that fails to initialise is logged and left out of HDATasks; the
                    // remaining configs still start.
                    Log.Error($"HDA任务:{config.TaskName}初始化异常,{e}");
                }
            }



            return true;
        }

        public override bool Stop()
        {
            foreach (var task in HDATasks)
            {
                task.Stop();
                // Only tasks that started are in HDATasks, so only they are stopped here.
                task.TriggerReg = null;
            }
            sched.Shutdown();

            return base.Stop();
        }
    }
}
