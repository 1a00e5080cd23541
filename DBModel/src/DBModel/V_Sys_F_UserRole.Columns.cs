/*
 * Holds one row of the user-role view as a bindable object whose twelve properties each store a
 * value and call OnPropertyChanged only when it differs from the stored one. All properties are
 * value types or strings, so every comparison is by value. Related columns sit side by side
 * without any linking: user and role IDs next to their names, and OrgID_Int next to RoleOrgID_Int.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
	/// <summary>
	/// 视图
	/// </summary>
	public partial class V_Sys_F_UserRole:ObservableObject
	{
		/// <summary>
		/// The fields default to 0, null, false and DateTime.MinValue, so a fresh instance reports
		/// those values until each property is assigned.
		/// </summary>
		private long _ID;
		private int _OrgID_Int;
		private string _RoleID_Str;
		private string _UserID_Str;
		private DateTime _CreateTime_Dt;
		private DateTime _ModifyTime_Dt;
		private string _Remark_Str;
		private bool _IsEnable_Bit;
		private bool _IsActive_Bit;
		private string _UserName_Str;
		private string _RoleName_Str;
		private int _RoleOrgID_Int;

		/// <summary>
		/// 编号 主键[^IGNORE_EXPORT]
		/// </summary>
		 public long ID
		{
			get { return _ID; }
			set
			{
				if (value!=_ID)
				{
					_ID = value;
					OnPropertyChanged("ID");
				}
			}
		}

		/// <summary>
		/// 业主编号
		/// </summary>
		 public int OrgID_Int
		{
			get { return _OrgID_Int; }
			set
			{
				if (value!=_OrgID_Int)
				{
					_OrgID_Int = value;
					OnPropertyChanged("OrgID_Int");
				}
			}
		}

		/// <summary>
		/// 角色编号
		/// </summary>
		 public string RoleID_Str
		{
			get { return _RoleID_Str; }
			set
			{
				// String comparison by content: the same role text assigned again is silent, and a
				// change in letter case notifies.
				if (value != _RoleID_Str)
				{
					_RoleID_Str = value;
					OnPropertyChanged("RoleID_Str");
				}
			}
		}

		/// <summary>
		/// 用户编号
		/// </summary>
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

		/// <summary>
		/// 创建时间
		/// </summary>
		 public DateTime CreateTime_Dt
		{
			get { return _CreateTime_Dt; }
			set
			{
				// DateTime comparison uses ticks only, so a value differing just in Kind is
				// ignored and the original Kind is kept.
				if (value != _CreateTime_Dt)
				{
					_CreateTime_Dt = value;
					OnPropertyChanged("CreateTime_Dt");
				}
			}
		}

		/// <summary>
		/// 最后修改时间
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
		/// 备注[^ALLOW_NULL]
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
		/// 是否为用户可启用的角色
		/// </summary>
		 public bool IsEnable_Bit
		{
			get { return _IsEnable_Bit; }
			set
			{
				// IsEnable_Bit and IsActive_Bit are separate flags; setting one never changes or
				// notifies the other.
				if (value!=_IsEnable_Bit)
				{
					_IsEnable_Bit = value;
					OnPropertyChanged("IsEnable_Bit");
				}
			}
		}

		/// <summary>
		/// 是否激活
		/// </summary>
		 public bool IsActive_Bit
		{
			get { return _IsActive_Bit; }
			set
			{
				if (value!=_IsActive_Bit)
				{
					_IsActive_Bit = value;
					OnPropertyChanged("IsActive_Bit");
				}
			}
		}

		/// <summary>
		/// 用户名
		/// </summary>
		 public string UserName_Str
		{
			get { return _UserName_Str; }
			set
			{
				if (value != _UserName_Str)
				{
					_UserName_Str = value;
					OnPropertyChanged("UserName_Str");
				}
			}
		}

		/// <summary>
		/// 角色名称
		/// </summary>
		 public string RoleName_Str
		{
			get { return _RoleName_Str; }
			set
			{
				// RoleName_Str is not derived from RoleID_Str; a caller changing the role must set
				// both for them to stay consistent.
				if (value != _RoleName_Str)
				{
					_RoleName_Str = value;
					OnPropertyChanged("RoleName_Str");
				}
			}
		}

		/// <summary>
		/// 角色的父级组织编号
		/// </summary>
		 public int RoleOrgID_Int
		{
			get { return _RoleOrgID_Int; }
			set
			{
				// RoleOrgID_Int and OrgID_Int are independent ints. No check here compares them,
				// so they may hold different organization numbers.
				if (value!=_RoleOrgID_Int)
				{
					_RoleOrgID_Int = value;
					OnPropertyChanged("RoleOrgID_Int");
				}
			}
		}

	}
}
