/*
 * Records one user session: which user, application and version it belongs to, the host, MAC and
 * IP it came from, when it started and was last online, who modified or created it, and its
 * enable, phantom and sync flags. Each property is an independent field whose setter notifies
 * through OnPropertyChanged with the property's name only when the value actually changes. Nothing
 * updates one field when another changes. ModifyTime_Dt and ModifyUser_Str stay as assigned, and
 * LastOnLineTime_Dt is not compared with StartTime_Dt.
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
    /// Without a constructor, a new session starts with zero IDs, null strings, false flags and
    /// DateTime.MinValue times, so none of those are reliable until assigned.
    /// </summary>
    public class Sys_User_Session : SCADA.CommonLib.ObservableObject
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
        private string _VersionNumber_Str;
        public string VersionNumber_Str
        {
            get { return _VersionNumber_Str; }
            set
            {
                if (value != _VersionNumber_Str)
                {
                    _VersionNumber_Str = value;
                    OnPropertyChanged("VersionNumber_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _SessionID_Str;
        public string SessionID_Str
        {
            get { return _SessionID_Str; }
            set
            {
                if (value != _SessionID_Str)
                {
                    _SessionID_Str = value;
                    OnPropertyChanged("SessionID_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _UserID_Str;
        public string UserID_Str
        {
            get { return _UserID_Str; }
            set
            {
                // User identifiers are strings compared by exact content. "ABC" and "abc" are
                // different, so switching between them notifies.
                if (value != _UserID_Str)
                {
                    _UserID_Str = value;
                    OnPropertyChanged("UserID_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _HostName_Str;
        public string HostName_Str
        {
            get { return _HostName_Str; }
            set
            {
                if (value != _HostName_Str)
                {
                    _HostName_Str = value;
                    OnPropertyChanged("HostName_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _MacAddr_Str;
        public string MacAddr_Str
        {
            get { return _MacAddr_Str; }
            set
            {
                // Address strings are stored exactly as given, with no format check. The same MAC
                // written with different separators or letter case counts as a different value and
                // notifies.
                if (value != _MacAddr_Str)
                {
                    _MacAddr_Str = value;
                    OnPropertyChanged("MacAddr_Str");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _IpAddr_Str;
        public string IpAddr_Str
        {
            get { return _IpAddr_Str; }
            set
            {
                if (value != _IpAddr_Str)
                {
                    _IpAddr_Str = value;
                    OnPropertyChanged("IpAddr_Str");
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
        private DateTime _LastOnLineTime_Dt;
        /// <summary>
        /// No setter in this class advances this value automatically; it changes only when a caller
        /// assigns a new time. DateTime comparison ignores Kind, so a same-tick value of a
        /// different Kind is treated as no change.
        /// </summary>
        public DateTime LastOnLineTime_Dt
        {
            get { return _LastOnLineTime_Dt; }
            set
            {
                if (value != _LastOnLineTime_Dt)
                {
                    _LastOnLineTime_Dt = value;
                    OnPropertyChanged("LastOnLineTime_Dt");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private DateTime _ModifyTime_Dt;
        /// <summary>
        /// Assigning other properties does not touch this time. Callers that change the session
        /// must set ModifyTime_Dt themselves if they want it to reflect the change.
        /// </summary>
        public DateTime ModifyTime_Dt
        {
            get { return _ModifyTime_Dt; }
            set
            {
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;
                    OnPropertyChanged("ModifyTime_Dt");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private string _ModifyUser_Str;
        public string ModifyUser_Str
        {
            get { return _ModifyUser_Str; }
            set
            {
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;
                    OnPropertyChanged("ModifyUser_Str");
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
        private bool _IsEnable;
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    // This property has no type suffix, unlike the other properties here. The
                    // notified name is exactly "IsEnable", so listeners matching on name must not
                    // expect a suffix.
                    OnPropertyChanged("IsEnable");
                }
            }
        }
		/// <summary>
        /// Property caption 
        /// </summary>
        private bool _IsPhantom_Bit;
        public bool IsPhantom_Bit
        {
            get { return _IsPhantom_Bit; }
            set
            {
                // A bool guard means one notification per flip. Assigning false to a new object
                // raises nothing because false is the default.
                if (value != _IsPhantom_Bit)
                {
                    _IsPhantom_Bit = value;
                    OnPropertyChanged("IsPhantom_Bit");
                }
            }
        }

        private bool _IsSync_bit;
        public bool IsSync_bit
        {
            get { return _IsSync_bit; }
            set
            {
                // The notified name ends in a lower-case b, matching this property rather than the
                // IsSync_Bit casing used on Sys_Service.
                if (value != _IsSync_bit)
                {
                    _IsSync_bit = value;
                    OnPropertyChanged("IsSync_bit");
                }
            }
        }
    }
}
