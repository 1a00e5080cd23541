/*
 * Filter criteria for searching inspection logs: a date range plus task, server, content and
 * result. Each Query attribute names the same column as the matching Column attribute in
 * SVRInspectionLog, which ties every filter to a log column. The report and elapsed time have no
 * filter property here. Setters notify only when the value changes.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Enums;

namespace SCADA_DAQ.Plugin.Machine.ServerInspection
{
    public class SVRInspectionLogQuery: BaseQuery
    {

        /// <summary>
        /// A new query starts scoped to the current day, built on Schedual.Instance.
        /// </summary>
        private DateRange _InspectionTime = new DateRange(Schedual.Instance) { TimeInterval=DateRangeInterval.CurrentDay };

        [AutoViewProperty("巡检时间", Icon = "Material.CalendarCheckOutline")]
        [Query("InspectionTime_Dt", QueryOperator.Default)]
        public DateRange InspectionTime
        {
            get
            {
                return _InspectionTime;
            }
            set
            {
                // For DateRange, != uses whatever equality DateRange defines, or reference
                // equality if it defines none, so assigning a different but equal-looking range
                // may still notify.
                if(value!= _InspectionTime)
                {
                    _InspectionTime = value;
                    this.OnPropertyChanged("InspectionTime");
                }
            }
        }
        private string _TaskName;
        [AutoViewProperty("任务名称", Icon = "Material.CalendarCheckOutline")]
        [Query("TaskName_Str")]
        public string TaskName
        {
            get
            {
                return _TaskName;
            }
            set
            {
                if (value != _TaskName)
                {
                    _TaskName = value;
                    this.OnPropertyChanged("TaskName");
                }
            }
        }
        private string _ServerName;
        [AutoViewProperty("服务器", Icon = "Material.Server")]
        [Query("ServerName_Str")]
        public string ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                if (value != _ServerName)
                {
                    _ServerName = value;
                    this.OnPropertyChanged("ServerName");
                }
            }
        }
        private string _InspectionContent;
        [AutoViewProperty("巡检内容", Icon = "Material.FileDocumentMultipleOutline")]
        [Query("InspectionContent_Str")]
        public string InspectionContent
        {
            get
            {
                return _InspectionContent;
            }
            set
            {
                if (value != _InspectionContent)
                {
                    _InspectionContent = value;
                    this.OnPropertyChanged("InspectionContent");
                }
            }
        }

        /// <summary>
        /// Nullable, so "no result chosen" differs from TestResult's zero value. It is the one
        /// filter here that names QueryOperator.Equal.
        /// </summary>
        private TestResult? _InspectionResult;
        [AutoViewProperty("巡检结果", Icon = "Material.Check")]
        [Query("InspectionResult_Int", QueryOperator.Equal)]
        public TestResult? InspectionResult
        {
            get
            {
                return _InspectionResult;
            }
            set
            {
                // With nullables, null != null is false and null != value is true, so clearing a
                // chosen result notifies once and clearing again does nothing.
                if(value!= _InspectionResult)
                {
                    _InspectionResult = value;
                    this.OnPropertyChanged("InspectionResult");
                }
            }
        }
    }
}
