/*
 * Holds one user row: organization number, user ID and name, a password string, a level ID,
 * create/modify users and times, a login count, a remark, a last-login time and three boolean
 * flags. Every property reads its field directly. Every setter writes the field and passes the
 * property name to the inherited OnPropertyChanged, and only when the value differs from the
 * stored one. No setter derives one field from another, so counts, times and flags change only
 * through explicit assignment.
 */
using SCADA.CommonLib;
using System;


namespace DBModel
{
    public partial class Sys_User_UserInfo : ObservableObject
    {
        private long _ID;

        private int _OrgID_Int;

        private string _UserID_Str;

        private string _UserName_Str;

        /// <summary>
        /// The password string is stored, compared and returned exactly as assigned. Nothing in
        /// this class transforms it.
        /// </summary>
        private string _PassWord_Str;

        /// <summary>
        /// This field is a long, so it accepts the full 64-bit range even though the other ID
        /// numbers here are int.
        /// </summary>
        private long _UserLevelID_Int;

        private string _CreateUser_Str;

        private DateTime _CreateTime_Dt;

        private DateTime _ModifyTime_Dt;

        private string _ModifyUser_Str;

        /// <summary>
        /// The setter only stores what it is given. Nothing in this class increments the count or
        /// sets LastLoginDateTime_Dt at the same time.
        /// </summary>
        private int _LoginCount_Int;

        private string _Remark_Str;

        /// <summary>
        /// DateTime.MinValue until assigned, which is also what a user who never had this set reads
        /// back.
        /// </summary>
        private DateTime _LastLoginDateTime_Dt;

        private bool _IsEnable_Bit;

        private bool _IsActive_Bit;

        private bool _IsPhantom_Bit;

        public long ID
        {
            get
            {
                return _ID;
            }
            set
            {
                // An unchanged ID is skipped, so repeated equal writes make no calls.
                if (!(value == _ID))
                {
                    _ID = value;
                    base.OnPropertyChanged("ID");
                }
            }
        }

        public int OrgID_Int
        {
            get
            {
                return _OrgID_Int;
            }
            set
            {
                if (!(value == _OrgID_Int))
                {
                    _OrgID_Int = value;
                    base.OnPropertyChanged("OrgID_Int");
                }
            }
        }

        public string UserID_Str
        {
            get
            {
                return _UserID_Str;
            }
            set
            {
                // The user ID is compared by content, so an equal ID in a new string instance is
                // not a change.
                if (value != _UserID_Str)
                {
                    _UserID_Str = value;
                    base.OnPropertyChanged("UserID_Str");
                }
            }
        }

        public string UserName_Str
        {
            get
            {
                return _UserName_Str;
            }
            set
            {
                if (value != _UserName_Str)
                {
                    _UserName_Str = value;
                    base.OnPropertyChanged("UserName_Str");
                }
            }
        }

        public string PassWord_Str
        {
            get
            {
                return _PassWord_Str;
            }
            set
            {
                // This uses the same string content comparison as the other text fields. Assigning
                // the same password again does not notify.
                if (value != _PassWord_Str)
                {
                    _PassWord_Str = value;
                    base.OnPropertyChanged("PassWord_Str");
                }
            }
        }

        public long UserLevelID_Int
        {
            get
            {
                return _UserLevelID_Int;
            }
            set
            {
                // This is a long comparison. Values outside int range, such as 5000000000, are
                // stored and notify like any other.
                if (!(value == _UserLevelID_Int))
                {
                    _UserLevelID_Int = value;
                    base.OnPropertyChanged("UserLevelID_Int");
                }
            }
        }

        public string CreateUser_Str
        {
            get
            {
                return _CreateUser_Str;
            }
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    base.OnPropertyChanged("CreateUser_Str");
                }
            }
        }

        public DateTime CreateTime_Dt
        {
            get
            {
                return _CreateTime_Dt;
            }
            set
            {
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    base.OnPropertyChanged("CreateTime_Dt");
                }
            }
        }

        public DateTime ModifyTime_Dt
        {
            get
            {
                return _ModifyTime_Dt;
            }
            set
            {
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;
                    base.OnPropertyChanged("ModifyTime_Dt");
                }
            }
        }

        public string ModifyUser_Str
        {
            get
            {
                return _ModifyUser_Str;
            }
            set
            {
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;
                    base.OnPropertyChanged("ModifyUser_Str");
                }
            }
        }

        public int LoginCount_Int
        {
            get
            {
                return _LoginCount_Int;
            }
            set
            {
                // There is no overflow handling or lower bound. A caller computing count + 1 from
                // int.MaxValue would pass in int.MinValue unchecked, and the setter would store
                // it.
                if (!(value == _LoginCount_Int))
                {
                    _LoginCount_Int = value;
                    base.OnPropertyChanged("LoginCount_Int");
                }
            }
        }

        public string Remark_Str
        {
            get
            {
                return _Remark_Str;
            }
            set
            {
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    base.OnPropertyChanged("Remark_Str");
                }
            }
        }

        public DateTime LastLoginDateTime_Dt
        {
            get
            {
                return _LastLoginDateTime_Dt;
            }
            set
            {
                // Only Ticks are compared. A same-ticks value with a different Kind leaves the
                // stored value and Kind in place.
                if (value != _LastLoginDateTime_Dt)
                {
                    _LastLoginDateTime_Dt = value;
                    base.OnPropertyChanged("LastLoginDateTime_Dt");
                }
            }
        }

        public bool IsEnable_Bit
        {
            get
            {
                return _IsEnable_Bit;
            }
            set
            {
                // This flag is independent of IsActive_Bit and IsPhantom_Bit. Setting one never
                // changes the others.
                if (!(value == _IsEnable_Bit))
                {
                    _IsEnable_Bit = value;
                    base.OnPropertyChanged("IsEnable_Bit");
                }
            }
        }

        public bool IsActive_Bit
        {
            get
            {
                return _IsActive_Bit;
            }
            set
            {
                if (!(value == _IsActive_Bit))
                {
                    _IsActive_Bit = value;
                    base.OnPropertyChanged("IsActive_Bit");
                }
            }
        }

        public bool IsPhantom_Bit
        {
            get
            {
                return _IsPhantom_Bit;
            }
            set
            {
                if (!(value == _IsPhantom_Bit))
                {
                    _IsPhantom_Bit = value;
                    // The notification is made after the write, so handlers see the new flag
                    // value.
                    base.OnPropertyChanged("IsPhantom_Bit");
                }
            }
        }
    }

}
