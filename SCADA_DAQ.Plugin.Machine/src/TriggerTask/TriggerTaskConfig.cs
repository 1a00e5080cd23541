using System;

namespace SCADA_DAQ.Plugin.Machine.TriggerTask
{
    /// <summary>
    /// 触发任务配置(HDA、WebHook、数据库同步共用)
    /// </summary>
    public class TriggerTaskConfig
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public string TaskId { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// 分组
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 任务名称
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnable { get; set; } = true;
        /// <summary>
        /// 任务所属设备,寄存器触发和映射项没有指定设备时使用
        /// </summary>
        public string MachineId { get; set; }
        /// <summary>
        /// 触发配置
        /// </summary>
        public TriggerConfig TriggerConfig { get; set; } = new TriggerConfig();
    }

    /// <summary>
    /// 触发配置:周期、Cron 或寄存器
    /// </summary>
    public class TriggerConfig
    {
        public TriggerModel TriggerModel { get; set; } = TriggerModel.Cyc;
        /// <summary>
        /// 周期(s)
        /// </summary>
        public double CycleTime { get; set; } = 10;
        /// <summary>
        /// Cron 表达式
        /// </summary>
        public string CronExpression { get; set; }
        /// <summary>
        /// 触发寄存器
        /// </summary>
        public TriggerReg TriggerRegInfo { get; set; }

        public override string ToString()
        {
            switch (TriggerModel)
            {
                case TriggerModel.Cyc:
                    return $"周期:{CycleTime}s";
                case TriggerModel.Cron:
                    return $"Cron:{CronExpression}";
                case TriggerModel.Reg:
                    return TriggerRegInfo?.ToString();
                default:
                    return "None";
            }
        }
    }

    /// <summary>
    /// 触发寄存器
    /// </summary>
    public class TriggerReg : LinkReg
    {
        /// <summary>
        /// 触发条件
        /// </summary>
        public AlarmConfig.TriggerModel TriggerModel { get; set; }
        /// <summary>
        /// 触发参数
        /// </summary>
        public AlarmConfig.TriggerParameter TriggerParameter { get; set; }
        /// <summary>
        /// 延时(ms)
        /// </summary>
        public int DelayTime { get; set; }

        public TriggerReg Clone()
        {
            return (TriggerReg)MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{GetRealMachineId()}.{Variable} {TriggerModel} {TriggerParameter}";
        }
    }
}
