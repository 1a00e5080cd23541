using SCADA.CommonLib;
using LoggerHelper = SCADA.CommonLib.LoggerHelper;
using SCADA.CommonLib.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    class DataTransmitServer : BaseService
    {
        public override ObservableObject ServiceConfig { get; set; }

        public override Type ConfigType => null;

        /// <summary>
        /// 上位机主服务
        /// </summary>
        public MachineServer MachineServer { get; set; }

        /// <summary>
        /// 数据转发任务配置信息
        /// </summary>
        public List<DataTransmitItemConfig> TransmitItemConfigs { get; set; }

        /// <summary>
        /// 正在运行的转发任务
        /// </summary>
        public List<DataTransmitTask> TransmitRuningTask { get; set; } = new List<DataTransmitTask>();

        public override bool Start()
        {
            base.Start();

            Log = LoggerHelper.Logger.CreateLogger($"DataTransmitServer");

            // Only enabled items get a task. TransmitItemConfigs must be set before Start, and
            // each task is built from MachineServer.AppRuntime, so MachineServer must be set too.
            // A channel that cannot be built skips only its own task.
            foreach (var item in TransmitItemConfigs.Where(t => t.IsEnable))
            {
                try
                {
                    var trans = new DataTransmitTask(MachineServer.AppRuntime, item);
                    TransmitRuningTask.Add(trans);
                }
                catch (Exception ex)
                {
                    Log.Error($"数据转发任务:{item.TransmitTask}初始化异常,{ex}");
                }
            }

            return true;
        }

        /// <summary>
        /// Disposes every running task before stopping the base service.
        /// </summary>
        public override bool Stop()
        {
            foreach (var trans in TransmitRuningTask)
            {
                trans.Dispose();
            }

            return base.Stop();
        }
    }
}
