/*
 * Models one row of yearly application statistics, with each property backed by a private field
 * and announced through OnPropertyChanged whenever its value actually changes. Setters work
 * independently. YearStartTime_Dt, YearEndTime_Dt and Year_Str are never checked against each
 * other, and Value_Dec is stored without range limits. Notifications carry the exact property
 * name, so listeners keyed on those names stay in step only while the literals and the property
 * names agree.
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
    /// There is no constructor or validation logic: the class is only a set of fields with guarded
    /// setters, and all values begin at their type defaults.
    /// </summary>
    public class SysApp_YearStatistics : SCADA.CommonLib.ObservableObject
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
                // If the value is unchanged, the setter returns without touching the field or
                // notifying. This keeps a repeated assignment, for example reloading the same ID
                // twice, silent toward listeners.
                if (value != _ID)
                {
                    _ID = value;
                    // The field already holds the new value when OnPropertyChanged is called. Any
                    // handler that reads ID back from this object therefore gets the updated
                    // number.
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
        private string _Year_Str;
        public string Year_Str
        {
            get { return _Year_Str; }
            set
            {
                // String comparison here is ordinal by content. Replacing a value with different
                // text notifies, while a separately created string with identical text does not.
                if (value != _Year_Str)
                {
                    _Year_Str = value;
                    OnPropertyChanged("Year_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _YearStartTime_Dt;
        public DateTime YearStartTime_Dt
        {
            get { return _YearStartTime_Dt; }
            set
            {
                if (value != _YearStartTime_Dt)
                {
                    // The field is overwritten before notification, and the setter keeps no
                    // earlier value. A listener that needs the previous YearStartTime_Dt must have
                    // saved it itself.
                    _YearStartTime_Dt = value;
                    OnPropertyChanged("YearStartTime_Dt");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _YearEndTime_Dt;
        public DateTime YearEndTime_Dt
        {
            get { return _YearEndTime_Dt; }
            set
            {
                // Only ticks are compared, so two DateTimes with equal ticks but different Kind
                // are treated as the same value, and the stored Kind is not replaced.
                if (value != _YearEndTime_Dt)
                {
                    _YearEndTime_Dt = value;
                    OnPropertyChanged("YearEndTime_Dt");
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
                // Decimal equality is numeric, so 100m and 100.00m are equal. Assigning either
                // over the other keeps the original representation and sends nothing.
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
                // The notified name uses a lower-case b, as the property does. Bindings or lookups
                // by name must match that casing.
                if (value != _IsSync_bit)
                {
                    _IsSync_bit = value;
                    OnPropertyChanged("IsSync_bit");
                }
            }
        }
    }
}
