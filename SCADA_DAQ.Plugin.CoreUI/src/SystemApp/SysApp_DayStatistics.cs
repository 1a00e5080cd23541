/*
 * One per-day statistic row: for an application (AppName_Str) and a group (GroupName_Str) it holds
 * the day text, the day's start and end times, the source machine tag and a decimal value.
 * SystemStatictics builds these in StatisticsRunTime. It inserts new days and updates Value_Dec of
 * an existing day matched by AppName_Str, GroupName_Str and Day_Str. Each setter raises
 * PropertyChanged with its literal name only when the value differs from the backing field.
 */
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.CoreUI.SystemApp
{
    class SysApp_DayStatistics : ObservableObject
    {
        
        /// <summary>
        /// ID is not among the seven columns SystemStatictics inserts, so it stays 0 on objects
        /// built there.
        /// </summary>
        private long _ID;
        /// <summary>
        /// Desc:ID
        /// Default:
        /// Nullable:False
        /// </summary>
        public long ID
        {
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        private int _OrgID_Int;
        /// <summary>
        /// Desc:OrgID
        /// Default:
        /// Nullable:True
        /// </summary>
        public int OrgID_Int
        {
            get { return _OrgID_Int; }
            set
            {
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;
                    OnPropertyChanged("OrgID_Int");
                }
            }
        }
        /// <summary>
        /// Not set by SystemStatictics, so rows built there keep 0 here.
        /// </summary>
        private int _SubINV_Int;
        /// <summary>
        /// Desc:多客户端标识  SubINV之下的属于子客户端 
        /// Default:
        /// Nullable:True
        /// </summary>
        public int SubINV_Int
        {
            get { return _SubINV_Int; }
            set
            {
                if (value != _SubINV_Int)
                {
                    _SubINV_Int = value;
                    OnPropertyChanged("SubINV_Int");
                }
            }
        }
        /// <summary>
        /// Day_Str is part of the condition that chooses update over insert. The same day must
        /// therefore be formatted identically on every pass, or a second row for that day is
        /// inserted.
        /// </summary>
        private string _Day_Str;
        /// <summary>
        /// Desc:天 yyyy-MM-dd
        /// Default:
        /// Nullable:True
        /// </summary>
        public string Day_Str
        {
            get { return _Day_Str; }
            set
            {
                if (value != _Day_Str)
                {
                    _Day_Str = value;
                    OnPropertyChanged("Day_Str");
                }
            }
        }
        /// <summary>
        /// StatisticsRunTime reads the largest DayStartTime_Dt for its application and group to
        /// resume from, and it recomputes that day on the next pass.
        /// </summary>
        private DateTime _DayStartTime_Dt;
        /// <summary>
        /// Desc:天开始时间
        /// Default:
        /// Nullable:True
        /// </summary>
        public DateTime DayStartTime_Dt
        {
            get { return _DayStartTime_Dt; }
            set
            {
                if (value != _DayStartTime_Dt)
                {
                    _DayStartTime_Dt = value;
                    OnPropertyChanged("DayStartTime_Dt");
                }
            }
        }
        /// <summary>
        /// Filled from AppRuntime.SystemConfig.ComputerTag when rows are built.
        /// </summary>
        private string _Source_Str;
        /// <summary>
        /// Desc:设备名称
        /// Default:
        /// Nullable:True
        /// </summary>
        public string Source_Str
        {
            get { return _Source_Str; }
            set
            {
                if (value != _Source_Str)
                {
                    _Source_Str = value;
                    OnPropertyChanged("Source_Str");
                }
            }
        }
        /// <summary>
        /// Together with DayStartTime_Dt it bounds the window that sessions are clipped to. For a
        /// day running from 00:00 to the next 00:00, a session from 23:00 to 01:00 contributes only
        /// 3600 s to the first day.
        /// </summary>
        private DateTime _DayEndTime_Dt;
        /// <summary>
        /// Desc:天结束时间
        /// Default:
        /// Nullable:True
        /// </summary>
        public DateTime DayEndTime_Dt
        {
            get { return _DayEndTime_Dt; }
            set
            {
                if (value != _DayEndTime_Dt)
                {
                    _DayEndTime_Dt = value;
                    OnPropertyChanged("DayEndTime_Dt");
                }
            }
        }
        /// <summary>
        /// Holds the IApp ProductId, so statistics of different applications that share the table
        /// stay apart.
        /// </summary>
        private string _AppName_Str;
        /// <summary>
        /// Desc:应用名称
        /// Default:
        /// Nullable:True
        /// </summary>
        public string AppName_Str
        {
            get { return _AppName_Str; }
            set
            {
                if (value != _AppName_Str)
                {
                    _AppName_Str = value;
                    OnPropertyChanged("AppName_Str");
                }
            }
        }
        /// <summary>
        /// Set to "Run Time" by SystemStatictics; with AppName_Str it selects the rows
        /// StatisticsRunTime reads and updates.
        /// </summary>
        private string _GroupName_Str;
        /// <summary>
        /// Desc:组名称
        /// Default:
        /// Nullable:True
        /// </summary>
        public string GroupName_Str
        {
            get { return _GroupName_Str; }
            set
            {
                if (value != _GroupName_Str)
                {
                    _GroupName_Str = value;
                    OnPropertyChanged("GroupName_Str");
                }
            }
        }
        /// <summary>
        /// Total seconds of clipped session time within the day, cast from double. Decimal !=
        /// compares numeric value, so 1.0 and 1.00 count as equal and raise nothing.
        /// </summary>
        private decimal _Value_Dec;
        /// <summary>
        /// Desc:统计值
        /// Default:
        /// Nullable:True
        /// </summary>
        public decimal Value_Dec
        {
            get { return _Value_Dec; }
            set
            {
                if (value != _Value_Dec)
                {
                    _Value_Dec = value;
                    OnPropertyChanged("Value_Dec");
                }
            }
        }
        private string _Remark_Str;
        /// <summary>
        /// Desc:备注
        /// Default:
        /// Nullable:True
        /// </summary>
        public string Remark_Str
        {
            get { return _Remark_Str; }
            set
            {
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    OnPropertyChanged("Remark_Str");
                }
            }
        }
        /// <summary>
        /// CreateTime_Dt, CreateUser_Str and IsSync_bit are left out of the columns
        /// SystemStatictics inserts.
        /// </summary>
        private DateTime _CreateTime_Dt;
        /// <summary>
        /// Desc:创建时间
        /// Default:
        /// Nullable:True
        /// </summary>
        public DateTime CreateTime_Dt
        {
            get { return _CreateTime_Dt; }
            set
            {
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    OnPropertyChanged("CreateTime_Dt");
                }
            }
        }
        private string _CreateUser_Str;
        /// <summary>
        /// Desc:创建人
        /// Default:
        /// Nullable:True
        /// </summary>
        public string CreateUser_Str
        {
            get { return _CreateUser_Str; }
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    OnPropertyChanged("CreateUser_Str");
                }
            }
        }
        /// <summary>
        /// The lowercase "bit" suffix is the literal passed to OnPropertyChanged, so bindings must
        /// use IsSync_bit exactly.
        /// </summary>
        private bool _IsSync_bit;
        /// <summary>
        /// Desc:是否已经上报
        /// Default:
        /// Nullable:True
        /// </summary>
        public bool IsSync_bit
        {
            get { return _IsSync_bit; }
            set
            {
                if (value != _IsSync_bit)
                {
                    _IsSync_bit = value;
                    OnPropertyChanged("IsSync_bit");
                }
            }
        }
    }
}
