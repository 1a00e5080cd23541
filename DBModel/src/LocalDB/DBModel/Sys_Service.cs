/*
 * Describes one registered service as an object that reports property changes. It carries the
 * service's name, state, type, start time, start order, start delay, description, message,
 * configuration and enable and sync flags. Each setter stores the value and calls
 * OnPropertyChanged with the property's name only if the value differs from the stored one.
 * Nothing here enforces allowed states, ranges for the sequence or delay, or any link between
 * properties, so callers may assign them independently and in any order.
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
    /// Values start at type defaults: zero numbers, null strings and message, false flags, and
    /// DateTime.MinValue dates.
    /// </summary>
    public class Sys_Service : SCADA.CommonLib.ObservableObject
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
                // The guard skips both the write and the notification on an unchanged value.
                // Writing 0 to the ID of a new object raises no event.
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _ServiceName_Str;
        public string ServiceName_Str
        {
            get { return _ServiceName_Str; }
            set
            {
                if (value != _ServiceName_Str)
                {
                    _ServiceName_Str = value;
                    OnPropertyChanged("ServiceName_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _ServiceState_Str;
        public string ServiceState_Str
        {
            get { return _ServiceState_Str; }
            set
            {
                // Any string is accepted, including null and empty; no list of valid states is
                // checked. A change in case alone, such as "Run" to "run", counts as a change and
                // notifies.
                if (value != _ServiceState_Str)
                {
                    _ServiceState_Str = value;
                    OnPropertyChanged("ServiceState_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _ServiceType_Str;
        public string ServiceType_Str
        {
            get { return _ServiceType_Str; }
            set
            {
                if (value != _ServiceType_Str)
                {
                    _ServiceType_Str = value;
                    OnPropertyChanged("ServiceType_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _StartTime_Dt;
        public DateTime StartTime_Dt
        {
            get { return _StartTime_Dt; }
            set
            {
                if (value != _StartTime_Dt)
                {
                    _StartTime_Dt = value;
                    OnPropertyChanged("StartTime_Dt");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private int _StartSquence_Int;
        public int StartSquence_Int
        {
            get { return _StartSquence_Int; }
            set
            {
                // The int is stored as given with no range check. Negative values and duplicates
                // shared with other Sys_Service objects are accepted.
                if (value != _StartSquence_Int)
                {
                    _StartSquence_Int = value;
                    OnPropertyChanged("StartSquence_Int");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private int _StartDelay_Int;
        public int StartDelay_Int
        {
            get { return _StartDelay_Int; }
            set
            {
                // Like the sequence, the delay is not range-checked; the stored number is only
                // compared with the old one before notifying.
                if (value != _StartDelay_Int)
                {
                    _StartDelay_Int = value;
                    OnPropertyChanged("StartDelay_Int");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _ServiceDescribe_Str;
        public string ServiceDescribe_Str
        {
            get { return _ServiceDescribe_Str; }
            set
            {
                if (value != _ServiceDescribe_Str)
                {
                    _ServiceDescribe_Str = value;
                    OnPropertyChanged("ServiceDescribe_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private object _ServiceMessage_Str;
        public object ServiceMessage_Str
        {
            get { return _ServiceMessage_Str; }
            set
            {
                // The declared type is object, so != compares references, not contents. Two
                // separately boxed 3s are different objects, so assigning 3 again notifies.
                // Reassigning the very same instance does not notify.
                if (value != _ServiceMessage_Str)
                {
                    _ServiceMessage_Str = value;
                    OnPropertyChanged("ServiceMessage_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _ServiceConfig_Str;
        public string ServiceConfig_Str
        {
            get { return _ServiceConfig_Str; }
            set
            {
                if (value != _ServiceConfig_Str)
                {
                    _ServiceConfig_Str = value;
                    OnPropertyChanged("ServiceConfig_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private bool _IsEnable_Bit;
        public bool IsEnable_Bit
        {
            get { return _IsEnable_Bit; }
            set
            {
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;
                    OnPropertyChanged("IsEnable_Bit");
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
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _CreateDate_Dt;
        /// <summary>
        /// This property is named CreateDate_Dt, whereas the statistics classes use CreateTime_Dt.
        /// Name-based mapping must use this exact name for this class.
        /// </summary>
        public DateTime CreateDate_Dt
        {
            get { return _CreateDate_Dt; }
            set
            {
                if (value != _CreateDate_Dt)
                {
                    _CreateDate_Dt = value;
                    OnPropertyChanged("CreateDate_Dt");
                }
            }
        }

        private bool _IsSync_Bit;
        public bool IsSync_Bit
        {
            get { return _IsSync_Bit; }
            set
            {
                // Here the property and the notified name end in a capital B (IsSync_Bit), unlike
                // the lower-case b used by the other classes. Case-sensitive name lookups must
                // account for that.
                if (value != _IsSync_Bit)
                {
                    _IsSync_Bit = value;
                    OnPropertyChanged("IsSync_Bit");
                }
            }
        }
    }
}
