/*
 * Represents one row of monthly application statistics in which every property notifies on change.
 * A setter stores the incoming value and passes the property's own name to OnPropertyChanged, but
 * only when the value differs from what the backing field holds. No property depends on another.
 * MonthStartTime_Dt and MonthEndTime_Dt are stored exactly as given, with no check that they bound
 * each other or the month named in Month_Str, so callers may set them in any order.
 */
using SCADA.CommonLib.Data.DIL;
using System;

//Sqlite
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL.Sqlite;
using LocalDB.DBModel;

namespace LocalDB.DBModel
{
    /// <summary>
    /// The notification mechanism comes from ObservableObject. This class adds only fields and
    /// guarded setters and has no constructor, so a new instance carries zero, null, false and
    /// DateTime.MinValue until assigned.
    /// </summary>
    public class SysApp_MonthStatistics : SCADA.CommonLib.ObservableObject
    {	
		/// <summary>
        /// Property caption 
        /// </summary>
        private long _ID;
        public long ID
        {
            get { return _ID; }
            set
            {
                // Comparing before writing means a repeated assignment of the same ID does
                // nothing, and listeners never react twice to one value. Assigning 42 twice in a
                // row notifies only on the first assignment.
                if (value != _ID)
                {
                    _ID = value;
                    // The literal must stay identical to the property name, since it is the only
                    // thing linking the notification to this property.
                    OnPropertyChanged("ID");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private int _OrgID_Int;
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
        /// Property caption 
        /// </summary>
        private int _SubINV_Int;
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
        /// Property caption 
        /// </summary>
        private string _Month_Str;
        public string Month_Str
        {
            get { return _Month_Str; }
            set
            {
                // A fresh instance holds null here, so assigning null is a no-op. Assigning an
                // empty string is a change and notifies. Comparison is case-sensitive, so
                // replacing a value with the same text in a different case also notifies.
                if (value != _Month_Str)
                {
                    _Month_Str = value;
                    OnPropertyChanged("Month_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _MonthStartTime_Dt;
        public DateTime MonthStartTime_Dt
        {
            get { return _MonthStartTime_Dt; }
            set
            {
                // The backing field starts at DateTime.MinValue, so assigning DateTime.MinValue to
                // a new instance raises nothing. Any other date notifies on its first assignment.
                if (value != _MonthStartTime_Dt)
                {
                    _MonthStartTime_Dt = value;
                    OnPropertyChanged("MonthStartTime_Dt");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _MonthEndTime_Dt;
        public DateTime MonthEndTime_Dt
        {
            get { return _MonthEndTime_Dt; }
            set
            {
                if (value != _MonthEndTime_Dt)
                {
                    _MonthEndTime_Dt = value;
                    OnPropertyChanged("MonthEndTime_Dt");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _Source_Str;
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
        /// Property caption 
        /// </summary>
        private string _AppName_Str;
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
        /// Property caption 
        /// </summary>
        private string _GroupName_Str;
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
        /// Property caption 
        /// </summary>
        private decimal _Value_Dec;
        public decimal Value_Dec
        {
            get { return _Value_Dec; }
            set
            {
                // Comparison is by numeric value: replacing 12.5m with 12.50m counts as unchanged
                // and keeps the previously stored scale. A sign or magnitude change, such as 12.5m
                // to -12.5m, notifies.
                if (value != _Value_Dec)
                {
                    _Value_Dec = value;
                    OnPropertyChanged("Value_Dec");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _Remark_Str;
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
        /// Property caption 
        /// </summary>
        private DateTime _CreateTime_Dt;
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
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _CreateUser_Str;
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
        

        private bool _IsSync_bit;
        public bool IsSync_bit
        {
            get { return _IsSync_bit; }
            set
            {
                // Because this is a bool, notifications track flips. Setting true, true, false
                // raises two notifications: one on the first true and one on false.
                if (value != _IsSync_bit)
                {
                    _IsSync_bit = value;
                    OnPropertyChanged("IsSync_bit");
                }
            }
        }
    }
}
