/*
 * Runs database sync as a service. Start creates a dedicated Quartz scheduler, builds a
 * DatabaseSyncTask for each enabled DataSyncConfig, resolves its source and destination from
 * DataBaseResources, and schedules the task. Stop halts every task and shuts the scheduler down.
 * SyncConfig, DataBaseResources and MachineServer must be set before Start. A config whose
 * resource ID is absent from the dictionary, or whose task throws while starting, is logged and
 * skipped while the others still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCADA.CommonLib; 
using SCADA.CommonLib.Service;
using SCADA.CommonLib.Scheduler;
using log4net;
using Quartz;
using Quartz.Impl;
using System.Xml.Serialization;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using Newtonsoft.Json;

namespace SCADA_DAQ.Plugin.Machine
{
    class DatabaseSyncServer : BaseService
    {


        private IScheduler sched;
        public override ObservableObject ServiceConfig
        {
            get;
            set;
        } 


        public override Type ConfigType => null;

        public MachineServer MachineServer { get; set; }


        public List<DataSyncConfig> SyncConfig { get; set; }

        public List<DatabaseSyncTask> SyncTasks { get; set; } = new List<DatabaseSyncTask>();

        public Dictionary<string, DataBaseConfig> DataBaseResources { get; set; }

        public override bool Start()
        {
            base.Start(); 
            // A scheduler of its own, so that HDA and sync do not stop each other.
            ISchedulerFactory sf = new StdSchedulerFactory(new System.Collections.Specialized.NameValueCollection { ["quartz.scheduler.instanceName"] = nameof(DatabaseSyncServer) });
            // The task is awaited through .Result because Start is synchronous and the scheduler
            // must exist before tasks are added.
            sched = sf.GetScheduler().Result; 
            sched.Start(); 

            foreach (var config in SyncConfig.Where(t => t.IsEnable))
            {
                try
                {

                    DatabaseSyncTask syncTask = new DatabaseSyncTask(MachineServer, config)
                    {
                        SrcDataBaseConfig = DataBaseResources[config.SrcDatabaseResourceId],
                        DstDataBaseConfig = DataBaseResources[config.DstDatabaseResourceId]
                    };
                    // The resolved resource names are written back onto the config itself,
                    // alongside its resource IDs.
                    config.DstDatabase = syncTask.DstDataBaseConfig.ResourceName;
                    config.SrcDatabase = syncTask.SrcDataBaseConfig.ResourceName;
                    syncTask.Start(sched);
                    // A task is added only after it starts without throwing, so Stop walks only
                    // tasks that were scheduled.
                    SyncTasks.Add(syncTask);
                }
                catch (Exception ex)
                {
                    Log.Error($"DatabaseSync任务:{config.TaskName}初始化异常,{ex}");
                }
               

            }

            return true;
        }

        public override bool Stop()
        {
            foreach (var item in SyncTasks)
            {
                item.Stop();
                item.TriggerReg = null;
            }
            // The scheduler shuts down after all tasks are stopped. sched is assigned only in
            // Start, so this relies on Start having run.
            sched.Shutdown(); 
            return base.Stop();
        }
    }
}
