/*
 * Holds one row of the role-menu view as a bindable object. Every property stores its value and
 * calls OnPropertyChanged only when the new value differs from the stored one. Most columns are
 * compared by value, but ParentMenuShowOrder_Int, ShowOrder_Int, OrderOnly_Int, IsParent_Bit and
 * AccessType_Int are typed object and compare by reference, so freshly boxed equal values still
 * notify. The class keeps related columns, such as a name and its ID or the role and menu
 * parameters, side by side without linking or validating them.
 */
using SCADA.CommonLib;

namespace DBModel
{
	/// <summary>
	/// 视图 角色菜单表:关联界面控件角色显示权限
	/// </summary>
	public partial class V_Sys_F_RoleMenu:ObservableObject
	{
		private long _ID;
		private int _OrgID_Int;
		private string _RoleID_Str;
		private string _RoleName_Str;
		private string _MenuID_Str;
		private string _MenuName_Str;
		private string _LanguageKey_Str;
		private string _ParentMenuID_Str;
		private string _ParentMenuName_Str;
		/// <summary>
		/// These five object fields start as null and hold whatever runtime type the caller
		/// assigns, so reading them as numbers or flags requires a type check or conversion.
		/// </summary>
		private object _ParentMenuShowOrder_Int;
		private object _ShowOrder_Int;
		private object _OrderOnly_Int;
		private object _IsParent_Bit;
		/// <summary>
		/// SelfAccessType_Int and ParentAccessType_Int are plain ints defaulting to 0, unlike
		/// AccessType_Int, which is an object defaulting to null. Code comparing the three must
		/// convert AccessType_Int first.
		/// </summary>
		private int _SelfAccessType_Int;
		private int _ParentAccessType_Int;
		private bool _IsActive_Bit;
		private bool _IsPop_Bit;
		private bool _IsFullScreen_Bit;
		private bool _CanClose_Bit;
		private bool _AutoStart_Bit;
		private int _ResidenceTime_Int;
		private object _AccessType_Int;
		private string _AccessTypeName_Str;
		private string _ActionName_Str;
		private string _RoleParameter_Str;
		private string _Parameter_Str;
		private bool _UnCloseWhenLogoff_Bit;
		private string _Remark_Str;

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
				// Role and menu identifiers are strings compared by content, so only a different
				// text notifies.
				if (value != _RoleID_Str)
				{
					_RoleID_Str = value;
					OnPropertyChanged("RoleID_Str");
				}
			}
		}

		/// <summary>
		/// 角色名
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

		/// <summary>
		/// 菜单编号
		/// </summary>
		 public string MenuID_Str
		{
			get { return _MenuID_Str; }
			set
			{
				if (value != _MenuID_Str)
				{
					_MenuID_Str = value;
					OnPropertyChanged("MenuID_Str");
				}
			}
		}

		/// <summary>
		/// 菜单名称
		/// </summary>
		 public string MenuName_Str
		{
			get { return _MenuName_Str; }
			set
			{
				// MenuName_Str is set independently of MenuID_Str; changing one neither updates
				// nor notifies for the other.
				if (value != _MenuName_Str)
				{
					_MenuName_Str = value;
					OnPropertyChanged("MenuName_Str");
				}
			}
		}

		/// <summary>
		/// 多语言键[^ALLOW_NULL]
		/// </summary>
		 public string LanguageKey_Str
		{
			get { return _LanguageKey_Str; }
			set
			{
				if (value != _LanguageKey_Str)
				{
					_LanguageKey_Str = value;
					OnPropertyChanged("LanguageKey_Str");
				}
			}
		}

		/// <summary>
		/// 父级菜单编号
		/// </summary>
		 public string ParentMenuID_Str
		{
			get { return _ParentMenuID_Str; }
			set
			{
				if (value != _ParentMenuID_Str)
				{
					_ParentMenuID_Str = value;
					OnPropertyChanged("ParentMenuID_Str");
				}
			}
		}

		/// <summary>
		/// 父级菜单名称
		/// </summary>
		 public string ParentMenuName_Str
		{
			get { return _ParentMenuName_Str; }
			set
			{
				if (value != _ParentMenuName_Str)
				{
					_ParentMenuName_Str = value;
					OnPropertyChanged("ParentMenuName_Str");
				}
			}
		}

		/// <summary>
		/// 父级菜单显示顺序
		/// </summary>
		 public object ParentMenuShowOrder_Int
		{
			get { return _ParentMenuShowOrder_Int; }
			set
			{
				// Reference inequality on object: if 2 is stored and 2 is assigned anew, a
				// different box means the setter stores it and notifies. Only the same instance,
				// or null over null, is ignored.
				if (value!=_ParentMenuShowOrder_Int)
				{
					_ParentMenuShowOrder_Int = value;
					OnPropertyChanged("ParentMenuShowOrder_Int");
				}
			}
		}

		/// <summary>
		/// 菜单显示顺序
		/// </summary>
		 public object ShowOrder_Int
		{
			get { return _ShowOrder_Int; }
			set
			{
				if (value!=_ShowOrder_Int)
				{
					_ShowOrder_Int = value;
					OnPropertyChanged("ShowOrder_Int");
				}
			}
		}

		/// <summary>
		/// 菜单显示序号(不含父级和非叶子菜单：唯一 )
		/// </summary>
		 public object OrderOnly_Int
		{
			get { return _OrderOnly_Int; }
			set
			{
				if (value!=_OrderOnly_Int)
				{
					_OrderOnly_Int = value;
					OnPropertyChanged("OrderOnly_Int");
				}
			}
		}

		/// <summary>
		/// 是否为父级菜单
		/// </summary>
		 public object IsParent_Bit
		{
			get { return _IsParent_Bit; }
			set
			{
				// Because the type is object rather than bool, IsParent_Bit can be null, true or
				// false. A newly boxed true replacing a stored boxed true still raises a
				// notification.
				if (value!=_IsParent_Bit)
				{
					_IsParent_Bit = value;
					OnPropertyChanged("IsParent_Bit");
				}
			}
		}

		/// <summary>
		/// 自身集权方式
		/// </summary>
		 public int SelfAccessType_Int
		{
			get { return _SelfAccessType_Int; }
			set
			{
				// A value comparison on int: 0 to 1 notifies, and 1 to 1 is silent.
				if (value!=_SelfAccessType_Int)
				{
					_SelfAccessType_Int = value;
					OnPropertyChanged("SelfAccessType_Int");
				}
			}
		}

		/// <summary>
		/// 父级集权方式
		/// </summary>
		 public int ParentAccessType_Int
		{
			get { return _ParentAccessType_Int; }
			set
			{
				if (value!=_ParentAccessType_Int)
				{
					_ParentAccessType_Int = value;
					OnPropertyChanged("ParentAccessType_Int");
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
		/// 是否以对话框方式打开
		/// </summary>
		 public bool IsPop_Bit
		{
			get { return _IsPop_Bit; }
			set
			{
				// The display flags IsPop_Bit, IsFullScreen_Bit, CanClose_Bit and AutoStart_Bit
				// are independent bools. The class does not reject combinations such as a pop-up
				// that is also full screen.
				if (value!=_IsPop_Bit)
				{
					_IsPop_Bit = value;
					OnPropertyChanged("IsPop_Bit");
				}
			}
		}

		/// <summary>
		/// 是否以全屏方式运行
		/// </summary>
		 public bool IsFullScreen_Bit
		{
			get { return _IsFullScreen_Bit; }
			set
			{
				if (value!=_IsFullScreen_Bit)
				{
					_IsFullScreen_Bit = value;
					OnPropertyChanged("IsFullScreen_Bit");
				}
			}
		}

		/// <summary>
		/// 是否允许用户关闭
		/// </summary>
		 public bool CanClose_Bit
		{
			get { return _CanClose_Bit; }
			set
			{
				if (value!=_CanClose_Bit)
				{
					_CanClose_Bit = value;
					OnPropertyChanged("CanClose_Bit");
				}
			}
		}

		/// <summary>
		/// 是否自动运行
		/// </summary>
		 public bool AutoStart_Bit
		{
			get { return _AutoStart_Bit; }
			set
			{
				if (value!=_AutoStart_Bit)
				{
					_AutoStart_Bit = value;
					OnPropertyChanged("AutoStart_Bit");
				}
			}
		}

		/// <summary>
		/// 用户加载后子菜单停留时间
		/// </summary>
		 public int ResidenceTime_Int
		{
			get { return _ResidenceTime_Int; }
			set
			{
				// A plain int with no range check, so zero or negative values are stored as given.
				if (value!=_ResidenceTime_Int)
				{
					_ResidenceTime_Int = value;
					OnPropertyChanged("ResidenceTime_Int");
				}
			}
		}

		/// <summary>
		/// 集权方式
		/// </summary>
		 public object AccessType_Int
		{
			get { return _AccessType_Int; }
			set
			{
				// Reference comparison again. Assigning the same numeric access type as a new box
				// notifies, and AccessTypeName_Str is not recalculated from it.
				if (value!=_AccessType_Int)
				{
					_AccessType_Int = value;
					OnPropertyChanged("AccessType_Int");
				}
			}
		}

		/// <summary>
		/// 集权方式名称
		/// </summary>
		 public string AccessTypeName_Str
		{
			get { return _AccessTypeName_Str; }
			set
			{
				// The name is stored separately from AccessType_Int, so a caller changing one must
				// update the other if they should agree.
				if (value != _AccessTypeName_Str)
				{
					_AccessTypeName_Str = value;
					OnPropertyChanged("AccessTypeName_Str");
				}
			}
		}

		/// <summary>
		/// 菜单调用的主窗体[^ALLOW_NULL]
		/// </summary>
		 public string ActionName_Str
		{
			get { return _ActionName_Str; }
			set
			{
				if (value != _ActionName_Str)
				{
					_ActionName_Str = value;
					OnPropertyChanged("ActionName_Str");
				}
			}
		}

		/// <summary>
		/// 角色 此菜单调用参数[^ALLOW_NULL]
		/// </summary>
		 public string RoleParameter_Str
		{
			get { return _RoleParameter_Str; }
			set
			{
				// RoleParameter_Str and Parameter_Str are kept apart; nothing in this class merges
				// them or chooses one over the other.
				if (value != _RoleParameter_Str)
				{
					_RoleParameter_Str = value;
					OnPropertyChanged("RoleParameter_Str");
				}
			}
		}

		/// <summary>
		/// 菜单 此菜单调用参数[^ALLOW_NULL]
		/// </summary>
		 public string Parameter_Str
		{
			get { return _Parameter_Str; }
			set
			{
				if (value != _Parameter_Str)
				{
					_Parameter_Str = value;
					OnPropertyChanged("Parameter_Str");
				}
			}
		}

		/// <summary>
		/// 登录退出时不关闭菜单
		/// </summary>
		 public bool UnCloseWhenLogoff_Bit
		{
			get { return _UnCloseWhenLogoff_Bit; }
			set
			{
				// Defaults to false like every bool field here, so the flag is off until a value
				// is assigned.
				if (value!=_UnCloseWhenLogoff_Bit)
				{
					_UnCloseWhenLogoff_Bit = value;
					OnPropertyChanged("UnCloseWhenLogoff_Bit");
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

	}
}
