/*
 * Holds one row of the user information view as a bindable object with eight properties. Each
 * setter stores the value and calls OnPropertyChanged only when it differs from the stored one,
 * compared by value because every property is a value type or a string.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
	/// <summary>
	/// 视图
	/// </summary>
	public partial class V_User_D_UserInfo:ObservableObject
	{
		private long _ID;
		private string _UserName_Str;
		private string _Remark_Str;
		private int _OrgID_Int;
		/// <summary>
		/// Starts at DateTime.MinValue, so a reader cannot tell an unassigned value from a stored
		/// date equal to that minimum.
		/// </summary>
		private DateTime _LastLoginDateTime_Dt;
		private int _LoginCount_Int;
		private bool _IsEnable_Bit;
		private string _UserID_Str;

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
		/// 业主标识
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
		/// 最后登录时间
		/// </summary>
		 public DateTime LastLoginDateTime_Dt
		{
			get { return _LastLoginDateTime_Dt; }
			set
			{
				if (value != _LastLoginDateTime_Dt)
				{
					_LastLoginDateTime_Dt = value;
					OnPropertyChanged("LastLoginDateTime_Dt");
				}
			}
		}

		/// <summary>
		/// 登录次数
		/// </summary>
		 public int LoginCount_Int
		{
			get { return _LoginCount_Int; }
			set
			{
				// A value comparison on int with no range check: a login count going from 4 to 5
				// notifies, and a negative count is stored as given.
				if (value!=_LoginCount_Int)
				{
					_LoginCount_Int = value;
					OnPropertyChanged("LoginCount_Int");
				}
			}
		}

		/// <summary>
		/// 是否启用
		/// </summary>
		 public bool IsEnable_Bit
		{
			get { return _IsEnable_Bit; }
			set
			{
				if (value!=_IsEnable_Bit)
				{
					// Defaults to false until assigned; the flip to true is the first notification
					// this property raises.
					_IsEnable_Bit = value;
					OnPropertyChanged("IsEnable_Bit");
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
				// UserID_Str is a string key kept separately from the long ID, and nothing here
				// relates the two.
				if (value != _UserID_Str)
				{
					_UserID_Str = value;
					OnPropertyChanged("UserID_Str");
				}
			}
		}

	}
}
