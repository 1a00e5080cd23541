/*
 * Holds one per-day statistics row: identifiers, a day label with separate start and end times, a
 * source, application and group names, one decimal value, creation details and a sync flag. It
 * carries no Table, Column or AutoViewProperty attributes; its property names use the same
 * type-suffix style as the column names elsewhere. Every property has a backing field and raises
 * PropertyChanged only when the new value differs from the stored one.
 */
using SCADA.CommonLib;
using System;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Core.SystemStatictisitc
{
    /// <summary>
    /// 应用统计
    /// </summary>
    public class SysApp_DayStatistics : ObservableObject
    {
		/// <summary>
		/// The ID defaults to 0 until assigned.
		/// </summary>
		long _ID;
        /// <summary>
		/// ID
		/// </summary>
		public long ID
        {
            set
            {
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged("ID");
                }
            }
            get
            {
                return _ID;
            }
        }
		int _OrgID_Int;
        /// <summary>
		/// 组织ID
		/// </summary>
		public int OrgID_Int
        {
            set
            {
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;
                    OnPropertyChanged("OrgID_Int");
                }
            }
            get
            {
                return _OrgID_Int;
            }
        }
		/// <summary>
		/// Like OrgID_Int, this int defaults to 0, so an unset value cannot be told apart from an
		/// assigned zero.
		/// </summary>
		int _SubINV_Int;
		public int SubINV_Int
        {
            set
            {
                if (value != _SubINV_Int)
                {
                    _SubINV_Int = value;
                    OnPropertyChanged("SubINV_Int");
                }
            }
            get
            {
                return _SubINV_Int;
            }
        }
		/// <summary>
		/// Day_Str, DayStartTime_Dt and DayEndTime_Dt are stored independently. Nothing in this
		/// class keeps them consistent, so whoever fills the row must.
		/// </summary>
		string _Day_Str;
        /// <summary>
		/// 日期20190101
		/// </summary>
		public string Day_Str
        {
            set
            {
                if (value != _Day_Str)
                {
                    _Day_Str = value;
                    OnPropertyChanged("Day_Str");
                }
            }
            get
            {
                return _Day_Str;
            }
        }
		/// <summary>
		/// DateTime equality compares Ticks only and ignores Kind. A value that differs only in
		/// Kind, for example local versus UTC with the same ticks, is treated as unchanged and
		/// raises no notification.
		/// </summary>
		DateTime _DayStartTime_Dt;
		public DateTime DayStartTime_Dt
        {
            set
            {
                if (value != _DayStartTime_Dt)
                {
                    _DayStartTime_Dt = value;
                    OnPropertyChanged("DayStartTime_Dt");
                }
            }
            get
            {
                return _DayStartTime_Dt;
            }
        }
		string _Source_Str;
        /// <summary>
		/// 1: 计算机IP
		/// </summary>
		public string Source_Str
        {
            set
            {
                if (value != _Source_Str)
                {
                    _Source_Str = value;
                    OnPropertyChanged("Source_Str");
                }
            }
            get
            {
                return _Source_Str;
            }
        }
		/// <summary>
		/// The same Ticks-only comparison applies here, and the value stays DateTime.MinValue until
		/// assigned.
		/// </summary>
		DateTime _DayEndTime_Dt;
		public DateTime DayEndTime_Dt
        {
            set
            {
                if (value != _DayEndTime_Dt)
                {
                    _DayEndTime_Dt = value;
                    OnPropertyChanged("DayEndTime_Dt");
                }
            }
            get
            {
                return _DayEndTime_Dt;
            }
        }
		string _AppName_Str;
        /// <summary>
		/// 9: 应用名称
		/// </summary>
		public string AppName_Str
        {
            set
            {
                if (value != _AppName_Str)
                {
                    _AppName_Str = value;
                    OnPropertyChanged("AppName_Str");
                }
            }
            get
            {
                return _AppName_Str;
            }
        }
		string _GroupName_Str;
		public string GroupName_Str
        {
            set
            {
                if (value != _GroupName_Str)
                {
                    _GroupName_Str = value;
                    OnPropertyChanged("GroupName_Str");
                }
            }
            get
            {
                return _GroupName_Str;
            }
        }
		decimal _Value_Dec;
		public decimal Value_Dec
        {
            set
            {
                // Decimal equality ignores scale. After storing 1.0m, assigning 1.00m compares
                // equal, so the field keeps 1.0m and no notification is raised.
                if (value != _Value_Dec)
                {
                    _Value_Dec = value;
                    OnPropertyChanged("Value_Dec");
                }
            }
            get
            {
                return _Value_Dec;
            }
        }
		string _Remark_Str;
        /// <summary>
		/// 备注
		/// </summary>
		public string Remark_Str
        {
            set
            {
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    OnPropertyChanged("Remark_Str");
                }
            }
            get
            {
                return _Remark_Str;
            }
        }
		/// <summary>
		/// The creation time stays DateTime.MinValue until assigned, because nothing here sets it.
		/// </summary>
		DateTime _CreateTime_Dt;
        /// <summary>
		/// 创建时间
		/// </summary>
		public DateTime CreateTime_Dt
        {
            set
            {
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    OnPropertyChanged("CreateTime_Dt");
                }
            }
            get
            {
                return _CreateTime_Dt;
            }
        }
		string _CreateUser_Str;
        /// <summary>
		/// 创建人
		/// </summary>
		public string CreateUser_Str
        {
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    OnPropertyChanged("CreateUser_Str");
                }
            }
            get
            {
                return _CreateUser_Str;
            }
        }
		/// <summary>
		/// The flag defaults to false, and the setter raises PropertyChanged only when it flips.
		/// </summary>
		bool _IsSync_bit;
        /// <summary>
		/// 1: 是否同步
		/// </summary>
		public bool IsSync_bit
        {
            set
            {
                if (value != _IsSync_bit)
                {
                    _IsSync_bit = value;
                    OnPropertyChanged("IsSync_bit");
                }
            }
            get
            {
                return _IsSync_bit;
            }
        }
    }
}
