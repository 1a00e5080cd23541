/*
 * A stored server-inspection task: its settings (enable flag, names, server type and URL, linked
 * robots and users, JSON parameters) together with its inspection outcome. The robot, user,
 * result, report, time and duration properties are marked ReadOnly(true) and Table kind for the
 * view, though their setters accept writes. Every property except ID raises OnPropertyChanged only
 * when its value changes. The outcome columns share names with SVRInspectionLog, and
 * SVRInspectionTaskQuery filters on four of the string columns.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Enums;
using SCADA.CommonLib.Helper;
using System;
using System.ComponentModel;
using System.Text.Json;

namespace SCADA_DAQ.Plugin.Machine.ServerInspection
{
    [Table("SVR_Inspection")]
    public class SVRInspectionTask:ObservableObject
    {
        /// <summary>
        /// ID has no Column attribute and raises no change notification. It is a long, the same
        /// type as SVRInspectionRelation.InspectionID.
        /// </summary>
        public long ID { get; set; }
        private bool _IsEnable;
        [AutoViewProperty("是否启用")]
        [Column("IsEnable_Bit")]
        public bool IsEnable
        {
            get
            {
                return _IsEnable;
            }
            set
            {
                // A bool setter notifies only on a real flip such as false to true. Assigning
                // false on a new task does nothing, because the field already defaults to false.
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }
        private string _TaskName;
        [AutoViewProperty("任务名称", Icon = "Material.CalendarCheckOutline")]
        [Column("TaskName_Str")]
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
                    OnPropertyChanged("TaskName");
                }
            }
        }
        private string _ServerName;
        [AutoViewProperty("服务器名称", Icon = "Material.Server")]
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
        private string _ServerType;
        /// <summary>
        /// The tooltip asks that this value match the back-end logic, but the setter accepts any
        /// string, including null, without checking it.
        /// </summary>
        [AutoViewProperty("服务器类型", ToolTip = "需与后台逻辑保持一致", Icon = "Material.ServerPlus")]
        [Column("ServerType_Str")]
        public string ServerType
        {
            get
            {
                return _ServerType;
            }
            set
            {
                if (value != _ServerType)
                {
                    _ServerType = value;
                    OnPropertyChanged("ServerType");
                }
            }
        }
        private string _ServerUrl;
        [AutoViewProperty("服务器地址", Icon = "Material.WebCheck")]
        [Column("ServerUrl_Str")]
        public string ServerUrl
        {
            get
            {
                return _ServerUrl;
            }
            set
            {
                // No format check is done on the URL; any string is stored as given.
                if (value != _ServerUrl)
                {
                    _ServerUrl = value;
                    OnPropertyChanged("ServerUrl");
                }
            }
        }
        private string _RelationRobot;
        /// <summary>
        /// ReadOnly(true) affects only the view; code can still assign through the public setter.
        /// </summary>
        [AutoViewProperty("关联机器人", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("RelationRobot_Str")]
        [ReadOnly(true)]
        public string RelationRobot
        {
            get
            {
                return _RelationRobot;
            }
            set
            {
                if (value != _RelationRobot)
                {
                    _RelationRobot = value;
                    OnPropertyChanged("RelationRobot");
                }
            }
        }
        private string _NotifyUser;
        /// <summary>
        /// Like RelationRobot, this is a plain string that this class never parses.
        /// </summary>
        [AutoViewProperty("通知用户", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("NotifyUser_Str")]
        [ReadOnly(true)]
        public string NotifyUser
        {
            get
            {
                return _NotifyUser;
            }
            set
            {
                if (value != _NotifyUser)
                {
                    _NotifyUser = value;
                    OnPropertyChanged("NotifyUser");
                }
            }
        }

        private string _InspectionParameter;
        [AutoViewProperty("巡检参数")]
        [Column("InspectionParameter_Str")]
        public string InspectionParameter
        {
            get
            {
                // When nothing has been set, each read returns a freshly serialized default with
                // TestNum, ErrRate and Timeout all 0, while the field stays null. A new task
                // therefore shows this default. Writing that same text back still stores it and
                // notifies, because the comparison is against the null field.
                return _InspectionParameter ?? JsonHelper.JsonSerialize(new { TestNum = 0, ErrRate = 0, Timeout = 0 });
            }
            set
            {
                if (value != _InspectionParameter)
                {
                    _InspectionParameter = value;
                    OnPropertyChanged("InspectionParameter");
                }
            }
        }
        /// <summary>
        /// Defaults to TestResult's zero value until assigned.
        /// </summary>
        private TestResult _InspectionResult;
        [AutoViewProperty("巡检结果", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("InspectionResult_Int")]
        [ReadOnly(true)]
        public TestResult InspectionResult
        {
            get
            {
                return _InspectionResult;
            }
            set
            {
                if (value != _InspectionResult)
                {
                    _InspectionResult = value;
                    OnPropertyChanged("InspectionResult");
                }
            }
        }
        /// <summary>
        /// Report text is Table kind and read-only in the view, like the other outcome fields.
        /// </summary>
        private string _InspectionReport;
        [AutoViewProperty("巡检报告", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("InspectionReport_Str")]
        [ReadOnly(true)]

        public string InspectionReport
        {
            get
            {
                return _InspectionReport;
            }
            set
            {
                if (value != _InspectionReport)
                {
                    _InspectionReport = value;
                    OnPropertyChanged("InspectionReport");
                }
            }
        }
        /// <summary>
        /// DateTime.MinValue until assigned. Equality ignores Kind, so the same ticks with another
        /// Kind raise no notification.
        /// </summary>
        private DateTime _InspectionTime;
        [AutoViewProperty("巡检时间", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("InspectionTime_Dt")]
        [ReadOnly(true)]
        public DateTime InspectionTime
        {
            get
            {
                return _InspectionTime;
            }
            set
            {
                if (value != _InspectionTime)
                {
                    _InspectionTime = value;
                    OnPropertyChanged("InspectionTime");
                }
            }
        }
        /// <summary>
        /// An int of milliseconds, so at most 2,147,483,647 ms, about 24.8 days.
        /// </summary>
        private int _ElapsedMilliseconds;
        [AutoViewProperty("时长(ms)", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("ElapsedMilliseconds_Int")]
        [ReadOnly(true)]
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
