/*
 * Holds one role row: organization number, role ID and name, create/modify users and times, a
 * remark and three boolean flags. Each property wraps a private field. Its setter writes the field
 * and passes the property name to the inherited OnPropertyChanged, and only when the value differs
 * from the one held. The flags are set independently: no setter couples IsEnable_Bit, IsActive_Bit
 * and IsPhantom_Bit, so any combination of the three can be stored.
 */
using SCADA.CommonLib;
using System;


namespace DBModel
{
    public partial class Sys_User_RoleInfo : ObservableObject
    {
        private long _ID;

        private int _OrgID_Int;

        /// <summary>
        /// The role ID is kept as a string, and its setter compares by content, not by reference.
        /// </summary>
        private string _RoleID_Str;

        private string _RoleName_Str;

        private DateTime _ModifyTime_Dt;

        private string _ModifyUser_Str;

        private DateTime _CreateTime_Dt;

        private string _CreateUser_Str;

        private string _Remark_Str;

        /// <summary>
        /// The three flags start false, so a new instance reads as not enabled, not active and not
        /// phantom until set.
        /// </summary>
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
                // An unchanged ID makes no call, so a repeated assignment costs only the
                // comparison.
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

        public string RoleID_Str
        {
            get
            {
                return _RoleID_Str;
            }
            set
            {
                // Equal text over equal text is skipped. Null over "" counts as a change.
                if (value != _RoleID_Str)
                {
                    _RoleID_Str = value;
                    base.OnPropertyChanged("RoleID_Str");
                }
            }
        }

        public string RoleName_Str
        {
            get
            {
                return _RoleName_Str;
            }
            set
            {
                if (value != _RoleName_Str)
                {
                    // No uniqueness or format check is done here. Any name is stored.
                    _RoleName_Str = value;
                    base.OnPropertyChanged("RoleName_Str");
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
                // DateTime != ignores Kind. A same-ticks value with another Kind does not replace
                // the stored one.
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
                    // There is no ordering check against ModifyTime_Dt. Each time is stored as
                    // given.
                    _CreateTime_Dt = value;
                    base.OnPropertyChanged("CreateTime_Dt");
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

        public bool IsEnable_Bit
        {
            get
            {
                return _IsEnable_Bit;
            }
            set
            {
                // A flip from false to true, or back, notifies. Re-assigning the current value
                // does not.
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
                // Setting this leaves IsEnable_Bit and IsPhantom_Bit untouched.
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
                    // The literal must match "IsPhantom_Bit" exactly for listeners to match the
                    // property.
                    base.OnPropertyChanged("IsPhantom_Bit");
                }
            }
        }
    }

}
