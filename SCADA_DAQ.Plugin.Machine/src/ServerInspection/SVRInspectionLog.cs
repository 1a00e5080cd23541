/*
 * One recorded inspection run: the task and server, what was checked, and its result, report, time
 * and duration. Each property raises OnPropertyChanged only when its value actually changes, and
 * carries a Column name. The result, report, time and duration columns use the same names as in
 * SVRInspectionTask, though the Table name differs.
 */
using SCADA.CommonLib;
using System;
using System.Text.Json;

namespace SCADA_DAQ.Plugin.Machine.ServerInspection
{
    [Table("SVR_InspectionLog")]
    public  class SVRInspectionLog:ObservableObject
    {
        private string _TaskName;
        [AutoViewProperty("任务名称", Icon = "")]
        [Column("TaskName_Str")]
        public string TaskName
        {
            get
            {
                return _TaskName;
            }
            // String != compares content ordinally, so assigning an equal string, or null over
            // null, raises no notification; every setter in this class follows the same pattern.
            set
            {
                if (value != _TaskName)
                {
                    _TaskName = value;
                    OnPropertyChanged("TaskName");
                }
            }
        }
        private string _ServerName;
        [AutoViewProperty("服务器", Icon = "Material.Server")]
        [Column("ServerName_Str")]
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
                    OnPropertyChanged("ServerName");
                }
            }
        }
        private string _InspectionContent;
        [AutoViewProperty("巡检内容", Icon = "Material.FormatListChecks")]
        [Column("InspectionContent_Str")]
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
                    OnPropertyChanged("InspectionContent");
                }
            }
        }
        /// <summary>
        /// Until assigned this holds TestResult's zero value, since enum fields default to 0.
        /// </summary>
        private TestResult _InspectionResult;
        [AutoViewProperty("巡检结果")]
        [Column("InspectionResult_Int")]
        public TestResult InspectionResult
        {
            get
            {
                return _InspectionResult;
            }
            set
            {
                if(value!=_InspectionResult)
                {
                    _InspectionResult = value;
                    this.OnPropertyChanged("InspectionResult");
                }
            }
        }
        /// <summary>
        /// The report is a free string; nothing here limits its length or format.
        /// </summary>
        private string _InspectionReport;
        [AutoViewProperty("巡检报告")]
        [Column("InspectionReport_Str")]

        public string InspectionReport
        {
            get
            {
                return _InspectionReport;
            }
            set
            {
                if(value!=_InspectionReport)
                {
                    _InspectionReport = value;
                    OnPropertyChanged("InspectionReport");
                }
            }
        }
        /// <summary>
        /// Defaults to DateTime.MinValue. The != check compares ticks only, so assigning the same
        /// instant with a different Kind raises no change notification.
        /// </summary>
        private DateTime _InspectionTime;
        [AutoViewProperty("巡检时间")]
        [Column("InspectionTime_Dt")]
        public DateTime InspectionTime
        {
            get
            {
                return _InspectionTime;
            }
            set
            {
                if (value!=_InspectionTime)
                {
                    _InspectionTime = value;
                    OnPropertyChanged("InspectionTime");
                }
            }
        }
        /// <summary>
        /// An int of milliseconds tops out at 2,147,483,647 ms, about 24.8 days.
        /// </summary>
        private int _ElapsedMilliseconds;
        [AutoViewProperty("时长(ms)")]
        [Column("ElapsedMilliseconds_Int")]
        public int ElapsedMilliseconds
        {
            get
            {
                return _ElapsedMilliseconds;
            }
            set
            {
                if (value != _ElapsedMilliseconds)
                {
                    _ElapsedMilliseconds = value;
                    OnPropertyChanged("ElapsedMilliseconds");
                }
            }
        }
    }

}
