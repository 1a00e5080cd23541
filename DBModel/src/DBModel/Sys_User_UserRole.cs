/*
 * Holds twelve row values in private fields behind properties. Each setter compares the new value
 * with its field and, only when they differ, stores it and then calls the inherited
 * OnPropertyChanged with the property's name. The properties do not depend on one another, so they
 * can be assigned in any order, and reassigning an unchanged value is silent.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
    public partial class Sys_User_UserRole : ObservableObject
    {
        /// <summary>
        /// Until set, ID and OrgID_Int are 0, the strings are null, the flags are false and the
        /// timestamps are DateTime.MinValue.
        /// </summary>
        private long _ID;
        private int _OrgID_Int;
        private string _RoleID_Str;
        private string _UserID_Str;
        private DateTime _CreateTime_Dt;
        private DateTime _ModifyTime_Dt;
        private string _ModifyUser_Str;
        private string _CreateUser_Str;
        private string _Remark_Str;
        private bool _IsEnable_Bit;
        private bool _IsActive_Bit;
        private bool _IsPhantom_Bit;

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

        public string RoleID_Str
        {
            get { return _RoleID_Str; }
            set
            {
                // RoleID_Str and UserID_Str are strings compared by content and case, so "7" and
                // "07" are different values, and each is stored.
                if (value != _RoleID_Str)
                {
                    _RoleID_Str = value;
                    OnPropertyChanged("RoleID_Str");
                }
            }
        }

        public string UserID_Str
        {
            get { return _UserID_Str; }
            set
            {
                if (value != _UserID_Str)
                {
                    _UserID_Str = value;
                    OnPropertyChanged("UserID_Str");
                }
            }
        }

        public DateTime CreateTime_Dt
        {
            get { return _CreateTime_Dt; }
            set
            {
                // DateTime comparison uses ticks only, so reassigning the same instant with a
                // different Kind is ignored and the old Kind stays.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;
                    OnPropertyChanged("CreateTime_Dt");
                }
            }
        }

        public DateTime ModifyTime_Dt
        {
            get { return _ModifyTime_Dt; }
            set
            {
                // No setter updates ModifyTime_Dt when other properties change; it changes only
                // when assigned directly.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;
                    OnPropertyChanged("ModifyTime_Dt");
                }
            }
        }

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

        public string CreateUser_Str
        {
            get { return _CreateUser_Str; }
            set
            {
                // CreateUser_Str and ModifyUser_Str are independent; setting one leaves the other
                // unchanged.
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    OnPropertyChanged("CreateUser_Str");
                }
            }
        }

        public string Remark_Str
        {
            get { return _Remark_Str; }
            set
            {
                // An empty string over a null Remark_Str is a change; null over null is not.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;
                    OnPropertyChanged("Remark_Str");
                }
            }
        }

        public bool IsEnable_Bit
        {
            get { return _IsEnable_Bit; }
            set
            {
                // The flags start false, so a first set to false raises nothing, while a first set
                // to true raises one call.
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;
                    OnPropertyChanged("IsEnable_Bit");
                }
            }
        }

        public bool IsActive_Bit
        {
            get { return _IsActive_Bit; }
            set
            {
                if (value != _IsActive_Bit)
                {
                    _IsActive_Bit = value;
                    OnPropertyChanged("IsActive_Bit");
                }
            }
        }

        public bool IsPhantom_Bit
        {
            get { return _IsPhantom_Bit; }
            set
            {
                // The field is written first and the call made second, so anything the call runs
                // that reads IsPhantom_Bit already sees the new value.
                if (value != _IsPhantom_Bit)
                {
                    _IsPhantom_Bit = value;
                    OnPropertyChanged("IsPhantom_Bit");
                }
            }
        }
    }
}
