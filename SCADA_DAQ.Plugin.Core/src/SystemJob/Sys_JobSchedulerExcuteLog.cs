/*
 * Records one run of a scheduled job as a row in the Sys_JobSchedulerExcuteLog table. A row holds
 * which job ran, its type, its start and finish times, the elapsed time, the next scheduled time,
 * whether it succeeded and its message.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Enums;
using System;

namespace SCADA_DAQ.Plugin.Core.SystemJob
{
    /// <summary>
    /// 定时器任务执行日志
    /// </summary>
    [Table("Sys_JobSchedulerExcuteLog")]
    public class Sys_JobSchedulerExcuteLog
    {
        /// <summary>
        /// Unlike every other property in this class, ID carries no ColumnAttribute or
        /// AutoViewProperty.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 任务ID
        /// </summary>
        [ColumnAttribute, AutoViewProperty("任务ID", IsReadOnly = true)]
        public int JobId_Int { get; set; }

        /// <summary>
        /// 任务类型
        /// </summary>
        [ColumnAttribute, AutoViewProperty("任务类型", IsReadOnly = true)]
        public string JobType_Str { get; set; }

        /// <summary>
        /// 执行耗时
        /// </summary>
        [ColumnAttribute, AutoViewProperty("执行耗时", IsReadOnly = true)]
        public decimal ElapsedTime_Dec { get; set; }

        /// <summary>
        /// 执行开始时间
        /// </summary>
        [ColumnAttribute, AutoViewProperty("执行开始时间")]
        public DateTime ExcuteStartTime_Dt { get; set; }

        /// <summary>
        /// 执行完成时间
        /// </summary>
        [ColumnAttribute, AutoViewProperty("执行结束时间")]
        public DateTime ExcuteFinishTime_Dt { get; set; }

        /// <summary>
        /// 下次执行时间
        /// </summary>
        [ColumnAttribute, AutoViewProperty("下次执行时间", PropertyKind = AutoViewPropertyKind.Table, IsReadOnly = true)]
        public DateTime? NextExcuteTime_Dt
        {
            // Declared nullable, so a record can leave the next run time empty when none is set.
            get;
            set;
        }

        /// <summary>
        /// 任务是否执行成功
        /// </summary>
        [ColumnAttribute, AutoViewProperty("执行成功")]
        public bool ExcuteResult_Bit { get; set; }

        /// <summary>
        /// 任务消息
        /// </summary>
        [ColumnAttribute, AutoViewProperty("执行消息", PropertyKind = AutoViewPropertyKind.Table, IsReadOnly = true)]
        public string Message_Str { get; set; }
    }
}
