/*
 * Holds the filter values for querying job execution log records. Each public property carries a
 * Query attribute that maps it to a column with an Equal comparison, and an AutoViewProperty
 * attribute that describes its input field. Every setter raises change notification only when the
 * new value differs from the stored one.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Core.SystemJob
{
    public class JobExcuteLogQuery : BaseQuery
    {
        DateRange _CreateTime;
        [AutoViewProperty("时间", Icon = "Material.CalendarMultiselect")]
        [Query("ExcuteStartTime_Dt", SCADA.CommonLib.QueryOperator.Equal)]
        public DateRange CreateTime { get => _CreateTime; set { if (value != _CreateTime) { _CreateTime = value; OnPropertyChanged(nameof(CreateTime)); } } }

        /// <summary>
        /// Nullable so that leaving the job unselected leaves this filter unset; the selector lists
        /// JobNameSrc entries, shows JobName_Str and stores their ID.
        /// </summary>
        long? _JobId;
        [AutoViewProperty("任务名称", Icon = "Material.ClipboardListOutline", StringType = SCADA.CommonLib.StringType.IsLimited, OptionItemsSource = nameof(JobNameSrc), DisplayMemberPath = nameof(Sys_JobScheduler.JobName_Str), SelectedValuePath = nameof(Sys_JobScheduler.ID))]
        [Query("JobId_Int", SCADA.CommonLib.QueryOperator.Equal)]
        public long? JobId { get => _JobId; set { if (value != _JobId) { _JobId = value; OnPropertyChanged(nameof(JobId)); } } }



        string _JobType;
        [AutoViewProperty("任务类型", Icon = "Material.ClipboardListOutline")]
        [Query("JobType_Str", SCADA.CommonLib.QueryOperator.Equal)]
        public string JobType { get => _JobType; set { if (value != _JobType) { _JobType = value; OnPropertyChanged(nameof(JobType)); } } }


        /// <summary>
        /// Option list for the JobId selector, filled by the caller; it has no Query attribute.
        /// </summary>
        List<Sys_JobScheduler> _JobNameSrc;
        public List<Sys_JobScheduler> JobNameSrc { get => _JobNameSrc; set { if (value != _JobNameSrc) { _JobNameSrc = value; OnPropertyChanged(nameof(JobNameSrc)); } } }
    }
}
