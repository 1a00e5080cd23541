/*
 * Filter model for the job list that adds name, type and enabled-state filters to CommonQuery;
 * each property maps to a column through its Query attribute with Equal comparison and notifies
 * listeners only when its value changes.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;

namespace SCADA_DAQ.Plugin.Core.SystemJob
{
    public class JobQuery : CommonQuery
    {
        string _JobName;
        [AutoViewProperty("任务名称", Icon = "Material.FormatListCheckbox")]
        [Query("JobName_Str", SCADA.CommonLib.QueryOperator.Equal)]
        public string JobName { get => _JobName; set { if (value != _JobName) { _JobName = value; OnPropertyChanged(nameof(JobName)); } } }

        string _JobType;
        [AutoViewProperty("任务类型", Icon = "Material.FormTextbox")]
        [Query("JobType_Str", SCADA.CommonLib.QueryOperator.Equal)]
        public string JobType { get => _JobType; set { if (value != _JobType) { _JobType = value; OnPropertyChanged(nameof(JobType)); } } }

        /// <summary>
        /// Nullable so the filter can be left unset; it binds to IsEnable_Bit with the Equal
        /// operator.
        /// </summary>
        bool? _IsEnable;
        /// <summary>
        /// The setter's inequality check treats null, true and false as three distinct values, so
        /// moving between null and false still raises notification.
        /// </summary>
        [AutoViewProperty("启用", Icon = "Material.CheckboxOutline")]
        [Query("IsEnable_Bit", SCADA.CommonLib.QueryOperator.Equal)]
        public bool? IsEnable { get => _IsEnable; set { if (value != _IsEnable) { _IsEnable = value; OnPropertyChanged(nameof(IsEnable)); } } }
    }
}
