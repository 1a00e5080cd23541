/*
 * Observable record of one role row: ID, organization, role id and name, audit fields, a remark
 * and three flags. Every setter compares the new value with its backing field and calls the
 * inherited OnPropertyChanged with the property's name only when they differ, so bound views
 * refresh once per real change. The value-type properties (int, DateTime, bool) cannot hold null.
 * Whatever the Nullable marks say, they read as 0, DateTime.MinValue or false until assigned.
 */
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.CoreUI.Model
{
    public class Sys_User_RoleInfo : ObservableObject
    {
        
        /// <summary>
        /// Backing fields raise nothing on their own, so writing a field directly instead of going
        /// through its setter skips the change notification.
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
                // Re-assigning the value already held is a no-op and raises nothing, so loading
                // the same row again into the object stays silent.
                if (value != _ID)
                {
                    _ID = value;
                    // The name is passed as a string literal, so renaming the property without
                    // editing this text leaves listeners watching a name that is never raised.
                    OnPropertyChanged("ID");
                }
            }
        }
        private int _OrgID_Int;
        /// <summary>
        /// Desc:组织id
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
        private string _RoleID_Str;
        /// <summary>
        /// Desc:角色id
        /// Default:
        /// Nullable:True
        /// </summary>
        public string RoleID_Str
        {
            get { return _RoleID_Str; }
            set
            {
                // String != compares content, so a different instance with the same text raises
                // nothing, while null to an empty string, or the reverse, counts as a change.
                if (value != _RoleID_Str)
                {
                    _RoleID_Str = value;
                    OnPropertyChanged("RoleID_Str");
                }
            }
        }
        private string _RoleName_Str;
        /// <summary>
        /// Desc:角色名称
        /// Default:
        /// Nullable:True
        /// </summary>
        public string RoleName_Str
        {
            get { return _RoleName_Str; }
            set
            {
                if (value != _RoleName_Str)
                {
                    _RoleName_Str = value;
                    OnPropertyChanged("RoleName_Str");
                }
            }
        }
        private DateTime _ModifyTime_Dt;
        /// <summary>
        /// Desc:修改时间
        /// Default:
        /// Nullable:True
        /// </summary>
        public DateTime ModifyTime_Dt
        {
            get { return _ModifyTime_Dt; }
            set
            {
                // DateTime inequality compares ticks only, so a value that differs just in Kind
                // (local versus UTC) with the same ticks is treated as unchanged.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;
                    OnPropertyChanged("ModifyTime_Dt");
                }
            }
        }
        private string _ModifyUser_Str;
        /// <summary>
        /// Desc:修改人
        /// Default:
        /// Nullable:True
        /// </summary>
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
                    // Setting DateTime.MinValue on a fresh instance is a no-op, because that is
                    // already the field's default.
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
        /// With no initializer the flag starts false, so setting false on a fresh object raises no
        /// notification.
        /// </summary>
        private bool _IsEnable_Bit;
        /// <summary>
        /// Desc:是否可用
        /// Default:
        /// Nullable:True
        /// </summary>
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
        private bool _IsActive_Bit;
        /// <summary>
        /// Desc:是否活动
        /// Default:
        /// Nullable:True
        /// </summary>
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
        private bool _IsPhantom_Bit;
        /// <summary>
        /// Desc:是否幻象
        /// Default:
        /// Nullable:True
        /// </summary>
        public bool IsPhantom_Bit
        {
            get { return _IsPhantom_Bit; }
            set
            {
                if (value != _IsPhantom_Bit)
                {
                    _IsPhantom_Bit = value;
                    // Same rule as the other flags: only a real true/false flip reaches listeners.
                    OnPropertyChanged("IsPhantom_Bit");
                }
            }
        }
    }
}
