/*
 * Defines the filter forms for searching alarm codes and alarm log entries. Each filter property
 * has an AutoViewProperty attribute for its label and icon, and a Query attribute that names the
 * table column it filters and the comparison to use. The query base classes turn filled-in fields
 * into conditions on the table passed to their constructor. The alarm-code form compares all its
 * text fields with Like, while the log form compares the alarm code with Equal and adds a device
 * field and a time range.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using AlarmCodeModel = SCADA_DAQ.Plugin.Machine.AlarmConfig.AlarmCodeModel;

namespace SCADA_DAQ.Plugin.MachineUI.Models
{
    [Table("Base_AlarmCode")]
    public class AlarmCodeQueryModel : BaseQuery
    {
        public AlarmCodeQueryModel() : base(Env.Base_AlarmCode)
        {
        }

        /// <summary>
        /// Compared with Like, unlike the AlarmCode field of the log form, which uses Equal on the
        /// same column.
        /// </summary>
        [AutoViewProperty("报警码", Icon = "CodeTags")]
        [SCADA.CommonLib.Query("AlarmCode_Str", QueryOperator.Like)]
        public string AlarmCode
        {
            get { return _AlarmCode; }
            set
            {
                if (value != _AlarmCode)
                {
                    _AlarmCode = value;
                    OnPropertyChanged("AlarmCode");
                }
            }
        }
        private string _AlarmCode;

        [AutoViewProperty("报警类型", Icon = "Group")]
        [SCADA.CommonLib.Query("AlarmType_Str", QueryOperator.Like)]
        public string AlarmType
        {
            get { return _AlarmType; }
            set
            {
                if (value != _AlarmType)
                {
                    _AlarmType = value;
                    OnPropertyChanged("AlarmType");
                }
            }
        }
        private string _AlarmType;

        [AutoViewProperty("报警描述", Icon = "CommentOutline")]
        [SCADA.CommonLib.Query("AlarmDesc_Str", QueryOperator.Like)]
        public string AlarmDesc
        {
            get { return _AlarmDesc; }
            set
            {
                if (value != _AlarmDesc)
                {
                    _AlarmDesc = value;
                    OnPropertyChanged("AlarmDesc");
                }
            }
        }
        private string _AlarmDesc;

        [AutoViewProperty("帮助文件", Icon = "HelpCircleOutline")]
        [SCADA.CommonLib.Query("Help_Str", QueryOperator.Like)]
        public string Help
        {
            get { return _Help; }
            set
            {
                if (value != _Help)
                {
                    _Help = value;
                    OnPropertyChanged("Help");
                }
            }
        }
        private string _Help;
    }


        [Table("Base_AlarmCode")]
    public class AlarmLogQueryModel : CommonQuery
    {
        public AlarmLogQueryModel() : base(Env.Base_AlarmLog)
        {
           // Sorts results newest first by CreateTime_Dt.
           OrderBy= " Order by CreateTime_Dt desc ";
        }
        /// <summary>
        /// Filters the TriggedTime_Dt column. The range starts on the All interval, so a new form
        /// opens with no narrower date window chosen.
        /// </summary>
        [AutoViewProperty("报警时间", Icon = "CalendarRange")]
        [SCADA.CommonLib.Query("TriggedTime_Dt", QueryOperator.Like)]
        public SCADA.CommonLib.CommonModel.DateRange AlarmTime { get; set; } = new SCADA.CommonLib.CommonModel.DateRange(Env.Schedual)
        {
            TimeInterval = DateRangeInterval.All
        };

        [AutoViewProperty("设备", Icon = "TabletCellphone")]
        [SCADA.CommonLib.Query("Device_Str", QueryOperator.Like)]
        public string DeviceId
        {
            get { return _DeviceId; }
            set
            {
                if (value != _DeviceId)
                {
                    _DeviceId = value;
                    OnPropertyChanged("DeviceId");
                }
            }
        }
        private string _DeviceId;

        /// <summary>
        /// Equal rather than the Like used by the other text fields, so only an exact code matches.
        /// </summary>
        [AutoViewProperty("报警码", Icon = "CodeTags")]
        [SCADA.CommonLib.Query("AlarmCode_Str", QueryOperator.Equal)]
        public string AlarmCode
        {
            get { return _AlarmCode; }
            set
            {
                if (value != _AlarmCode)
                {
                    _AlarmCode = value;
                    OnPropertyChanged("AlarmCode");
                }
            }
        }
        private string _AlarmCode;

        [AutoViewProperty("报警类型", Icon = "Group")]
        [SCADA.CommonLib.Query("AlarmType_Str", QueryOperator.Like)]
        public string AlarmType
        {
            get { return _AlarmType; }
            set
            {
                if (value != _AlarmType)
                {
                    _AlarmType = value;
                    OnPropertyChanged("AlarmType");
                }
            }
        }
        private string _AlarmType;

        [AutoViewProperty("报警描述", Icon = "CommentOutline")]
        [SCADA.CommonLib.Query("AlarmDesc_Str", QueryOperator.Like)]
        public string AlarmDesc
        {
            get { return _AlarmDesc; }
            set
            {
                if (value != _AlarmDesc)
                {
                    _AlarmDesc = value;
                    OnPropertyChanged("AlarmDesc");
                }
            }
        }
        private string _AlarmDesc;

        [AutoViewProperty("帮助文件", Icon = "HelpCircleOutline")]
        [SCADA.CommonLib.Query("Help_Str", QueryOperator.Like)]
        public string Help
        {
            get { return _Help; }
            set
            {
                if (value != _Help)
                {
                    _Help = value;
                    OnPropertyChanged("Help");
                }
            }
        }
        private string _Help;
    }
}
