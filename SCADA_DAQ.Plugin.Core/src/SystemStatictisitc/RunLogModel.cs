/*
 * Holds one run-log record for a started application and the filter used to query such records.
 * Every property except ID has a backing field and raises PropertyChanged through ObservableObject
 * only when the assigned value differs from the stored one. Column attributes name the stored
 * column for each property, and ID carries none. RunLogQueryModel supplies a date range that
 * defaults to a half-year interval.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Core.SystemStatictisitc
{
    public class RunLogModel : ObservableObject
    {
		/// <summary>
		/// This is a plain auto-property with no change notification and no Column attribute, so
		/// assigning it never updates bound views.
		/// </summary>
		public long ID { get; set; }
		string _AppName;
        /// <summary>
		/// 应用名称
		/// </summary>
		[AutoViewProperty("应用名称")]
        [Column("AppName_Str")]
        public string AppName
        {
            set
            {
                // The value is compared before it is assigned. String != compares contents, so
                // assigning an equal string, even a different instance, raises nothing.
                if (value != _AppName)
                {
                    _AppName = value;
                    OnPropertyChanged("AppName");
                }
            }
            get
            {
                return _AppName;
            }
        }
		string _VersionNumber;
        /// <summary>
		/// 版本号
		/// </summary>
		[AutoViewProperty("版本号")]
        [Column("VersionNumber_Str")]
        public string VersionNumber
        {
            set
            {
                if (value != _VersionNumber)
                {
                    _VersionNumber = value;
                    OnPropertyChanged("VersionNumber");
                }
            }
            get
            {
                return _VersionNumber;
            }
        }
		string _SessionId;
        /// <summary>
		/// 会话ID
		/// </summary>
		[AutoViewProperty("会话ID")]
        [Column("SessionID_Str")]
        public string SessionId
        {
            set
            {
                if (value != _SessionId)
                {
                    _SessionId = value;
                    OnPropertyChanged("SessionId");
                }
            }
            get
            {
                return _SessionId;
            }
        }
		string _HostName;
        /// <summary>
		/// 计算机名称
		/// </summary>
		[AutoViewProperty("电脑名称")]
        [Column("HostName_Str")]
        public string HostName
        {
            set
            {
                if (value != _HostName)
                {
                    _HostName = value;
                    OnPropertyChanged("HostName");
                }
            }
            get
            {
                return _HostName;
            }
        }
		/// <summary>
		/// This is the backing field for ComputerId. The property is stored in the MacAddr_Str
		/// column, so the property name and the column name differ and filters must use the column
		/// name.
		/// </summary>
		string _ComputerId;
        /// <summary>
		/// 计算机唯一码
		/// </summary>
		[AutoViewProperty("计算机ID")]
        [Column("MacAddr_Str")]
        public string ComputerId
        {
            set
            {
                if (value != _ComputerId)
                {
                    _ComputerId = value;
                    OnPropertyChanged("ComputerId");
                }
            }
            get
            {
                return _ComputerId;
            }
        }
		/// <summary>
		/// This field is not nullable, so a record whose start time was never set holds
		/// DateTime.MinValue.
		/// </summary>
		DateTime _StartTime;
        /// <summary>
		/// 本次启动时间
		/// </summary>
		[AutoViewProperty("启动时间")]
        [Column("StartTime_Dt")]
        public DateTime StartTime
        {
            set
            {
                if (value != _StartTime)
                {
                    _StartTime = value;
                    OnPropertyChanged("StartTime");
                }
            }
            get
            {
                return _StartTime;
            }
        }
		/// <summary>
		/// This field is nullable, and null means no online time was recorded. Under != two nulls
		/// are equal and null differs from any value, so setting null twice raises PropertyChanged
		/// only for the first change.
		/// </summary>
		DateTime? _LastOnLineTime;
        /// <summary>
		/// 最后在线时间
		/// </summary>
		[AutoViewProperty("最后在线时间")]
        [Column("LastOnLineTime_Dt")]
        public DateTime? LastOnLineTime
        {
            set
            {
                if (value != _LastOnLineTime)
                {
                    _LastOnLineTime = value;
                    OnPropertyChanged("LastOnLineTime");
                }
            }
            get
            {
                return _LastOnLineTime;
            }
        }
       
		string _Remark;
        /// <summary>
		/// 备注
		/// </summary>
		[AutoViewProperty("备注")]
        [Column("Remark_Str")]
        public string Remark
        {
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged("Remark");
                }
            }
            get
            {
                return _Remark;
            }
        }
       
    }
    /// <summary>
    /// 运行日志数据查询
    /// </summary>
    public class RunLogQueryModel : BaseQuery
    {
       
        /// <summary>
        /// 日期时间范围
        /// </summary>
        [AutoViewProperty("启动时间")]
        [Query("CreateTime_Dt", QueryOperator.Default)]
        public DateRange CreateTime
        {
            set
            {
                // Replacing the range raises PropertyChanged only when the new value differs from
                // the current one by !=.
                if (value != _CreateTime)
                {
                    // The view label reads as a start time, but the Query attribute filters on the
                    // CreateTime_Dt column, not on StartTime_Dt used by RunLogModel.StartTime.
                    _CreateTime = value;
                    OnPropertyChanged("CreateTime");
                }
            }
            get
            {
                return _CreateTime;
            }
        }
        /// <summary>
        /// The default range uses a half-year TimeInterval, built from Schedual.Instance like the
        /// other query models.
        /// </summary>
        DateRange _CreateTime = new DateRange(Schedual.Instance) { TimeInterval = DateRangeInterval.HalfYear };
    }
}
