/*
 * Holds one scheduled job's settings as an entity mapped to the Sys_JobScheduler table. Properties
 * marked with ColumnAttribute are the stored fields. PolicySrc_Dic and JobTypeSrc have no column
 * and only supply the option lists that AutoViewProperty names through OptionItemsSource. Each new
 * instance copies a shared table of cron expressions into PolicySrc_Dic.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Enums;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Core.SystemJob
{
    /// <summary>
    /// 定时调度任务实体
    /// </summary>
    [TableAttribute("Sys_JobScheduler")]
    public class Sys_JobScheduler : ObservableObject
    {
        public Sys_JobScheduler()
        {
            // Copying the static entries gives every instance its own dictionary, so adding or
            // removing options on one entity leaves the shared policySrc and other instances
            // unchanged.
            PolicySrc_Dic = new Dictionary<string, string>();
            foreach (var item in policySrc)
            {
                PolicySrc_Dic.Add(item.Key, item.Value);
            }
        }

        public long ID { get; set; }

        [ColumnAttribute, AutoViewProperty("启用", Icon = "Material.CheckboxOutline")]
        public bool IsEnable_Bit { get; set; } = true;

        public Dictionary<string, string> PolicySrc_Dic { get; set; }

        /// <summary>
        /// Stores the ClassFullName of the chosen JobTypeSrc entry while showing that entry's Name.
        /// </summary>
        [ColumnAttribute, AutoViewProperty("任务类型", Icon = "Material.FormatListCheckbox", StringType = StringType.IsLimited, OptionItemsSource = "JobTypeSrc", DisplayMemberPath = "Name", SelectedValuePath = "ClassFullName", IsReadOnly = true)]
        public string JobType_Str { get; set; }

        /// <summary>
        /// Stores the dictionary Key, which is the cron expression, and shows its Value as the
        /// description.
        /// </summary>
        [ColumnAttribute, AutoViewProperty("执行策略", Icon = "Material.FlashOutline", OptionItemsSource = "PolicySrc_Dic", DisplayMemberPath = "Value", SelectedValuePath = "Key")]
        public string ExcutePolicy_Str { get; set; }

        [ColumnAttribute, AutoViewProperty("任务名称", Icon = "Material.FormTextbox")]
        public string JobName_Str { get; set; }

        [ColumnAttribute, AutoViewProperty("任务状态", PropertyKind = AutoViewPropertyKind.Table, IsReadOnly = true)]
        public string JobState_Str { get; set; }

        [ColumnAttribute, AutoViewProperty("执行参数", Icon = "Material.TextBoxOutline")]
        public string JobParameter_Str { get; set; }

        [ColumnAttribute, AutoViewProperty("最近一次执行时间", PropertyKind = AutoViewPropertyKind.Table, IsReadOnly = true)]
        public DateTime? LastExcuteTime_Dt { get; set; }

        [ColumnAttribute, AutoViewProperty("下次执行时间", PropertyKind = AutoViewPropertyKind.Table, IsReadOnly = true)]
        public DateTime? NextExcuteTime_Dt { get; set; }

        [ColumnAttribute, AutoViewProperty("任务描述", Icon = "Material.MessageTextOutline")]
        public string JobDescribe_Str { get; set; }

        [ColumnAttribute, AutoViewProperty("任务消息", PropertyKind = AutoViewPropertyKind.Table, IsReadOnly = true)]
        public object JobMessage_Str { get; set; }

        [ColumnAttribute, AutoViewProperty("启动时触发", Icon = "Material.CheckboxOutline")]
        public bool TriggerWhenStart_bit { get; set; }

        [ColumnAttribute]
        public string CreateUser_Str { get; set; }

        [ColumnAttribute]
        public DateTime CreateDate_Dt { get; set; }

        [ColumnAttribute]
        public bool IsSync_Bit { get; set; }

        /// <summary>
        /// 是否需要重启(更改的策略，重启生效)
        /// </summary>
        [ColumnAttribute]
        public bool NeedRestart_Bit { get; set; }

        /// <summary>
        /// Not assigned in this class; it stays null until the caller fills it.
        /// </summary>
        public List<ClassDescription> JobTypeSrc { get; set; }


        /// <summary>
        /// Keys are Quartz cron expressions with the fields second, minute, hour, day-of-month,
        /// month and day-of-week. For example, "0 0/30 8-21 * * ?" fires at minutes 0 and 30 of
        /// each hour from 08 through 21, so the last run is at 21:30. "?" leaves either
        /// day-of-month or day-of-week unspecified.
        /// </summary>
        private static Dictionary<string, string> policySrc { get; set; } = new Dictionary<string, string>
        {
            {"0 0 * * * ?","每小时执行一次" },
            {"0 0/30 8-21 * * ?","8点-21点每半小时执行"},
            {"0 0 12 * * ?","每天中午执行" },
            {"0 0 0 * * ?","每天午夜执行" },
            {"0 0 0 ? * MON","每周一午夜执行"},
            {"0 0 0 1 * ?","每月一号午夜执行" },
            {"0 0 0 1 1 ?","每年一月一号午夜执行"},
        };
    }
}
