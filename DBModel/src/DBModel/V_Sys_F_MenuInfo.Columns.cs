/*
 * Holds one row of the menu permission view as a bindable object, with each property backed by a
 * private field and notifying through OnPropertyChanged only when the assigned value differs. The
 * numeric, bool, DateTime and string properties compare by value. Five columns,
 * ParentMenuShowOrder_Int, ShowOrder_Int, IsParent_Bit, OrderOnly_Int and IsEnable_Bit, are typed
 * object, so their setters compare references instead. Any freshly boxed number or flag therefore
 * counts as a change even when it equals the stored value.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
	/// <summary>
	/// 视图:菜单权限配置表
	/// </summary>
	public partial class V_Sys_F_MenuInfo:ObservableObject
	{
		private long _ID;
		private int _OrgID_Int;
		private string _MenuID_Str;
		private string _MenuName_Str;
		private string _LanguageKey_Str;
		private string _ParentMenuID_Str;
		private string _ActionName_Str;
		private string _Parameter_Str;
		private string _CreateUser_Str;
		private DateTime _CreateTime_Dt;
		private DateTime _ModifyTime_Dt;
		private string _ModifyUser_Str;
		private string _Remark_Str;
		private bool _IsActive_Bit;
		private bool _IsBaseMenu;
		private bool _IsPhantom_Bit;
		private string _ParentMenuName_Str;
		/// <summary>
		/// These object fields start as null and keep whatever runtime type is assigned. A reader
		/// expecting an int or bool must check or convert before unboxing, because a mismatched
		/// unbox cast throws.
		/// </summary>
		private object _ParentMenuShowOrder_Int;
		private object _ShowOrder_Int;
		private object _IsParent_Bit;
		private object _OrderOnly_Int;
		private object _IsEnable_Bit;

		/// <summary>
		/// 编号 主键[^IGNORE_EXPORT]
		/// </summary>
		 public long ID
		{
			get { return _ID; }
			set
			{
				// With long values the comparison is by value, so reassigning the current ID
				// raises nothing.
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
				// OrgID_Int defaults to 0 until it is assigned.
				if (value!=_OrgID_Int)
				{
					_OrgID_Int = value;
					OnPropertyChanged("OrgID_Int");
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
				// Parent and child are linked only by matching strings; the class does not check
				// that ParentMenuID_Str differs from MenuID_Str.
				if (value != _ParentMenuID_Str)
				{
					_ParentMenuID_Str = value;
					OnPropertyChanged("ParentMenuID_Str");
				}
			}
		}

		/// <summary>
		/// 主窗体[^ALLOW_NULL]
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
		/// 参数[^ALLOW_NULL]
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
		/// 创建用户标识[^IGNORE_EXPORT][^ALLOW_NULL]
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

		/// <summary>
		/// 创建时间
		/// </summary>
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
		/// 修改用户标识[^ALLOW_NULL]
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
		/// 是否激活
		/// </summary>
		 public bool IsActive_Bit
		{
			get { return _IsActive_Bit; }
			set
			{
				// Bool setters notify only when the flag actually flips from false to true or
				// back.
				if (value!=_IsActive_Bit)
				{
					_IsActive_Bit = value;
					OnPropertyChanged("IsActive_Bit");
				}
			}
		}

		/// <summary>
		/// 是否为基本菜单
		/// </summary>
		 public bool IsBaseMenu
		{
			get { return _IsBaseMenu; }
			set
			{
				if (value!=_IsBaseMenu)
				{
					_IsBaseMenu = value;
					OnPropertyChanged("IsBaseMenu");
				}
			}
		}

		/// <summary>
		/// 是否为虚拟菜单
		/// </summary>
		 public bool IsPhantom_Bit
		{
			get { return _IsPhantom_Bit; }
			set
			{
				if (value!=_IsPhantom_Bit)
				{
					_IsPhantom_Bit = value;
					OnPropertyChanged("IsPhantom_Bit");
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
				// With object operands, != is reference inequality. If 3 is already stored and 3
				// is assigned again, the new value is a separately boxed object, the references
				// differ, and the setter stores it and notifies again. Only reassigning the very
				// same object, or null over null, is silent.
				if (value!=_ParentMenuShowOrder_Int)
				{
					_ParentMenuShowOrder_Int = value;
					OnPropertyChanged("ParentMenuShowOrder_Int");
				}
			}
		}

		/// <summary>
		/// 显示顺序
		/// </summary>
		 public object ShowOrder_Int
		{
			get { return _ShowOrder_Int; }
			set
			{
				// The same reference comparison applies, so bindings may be told of a change even
				// when the displayed order is unchanged.
				if (value!=_ShowOrder_Int)
				{
					_ShowOrder_Int = value;
					OnPropertyChanged("ShowOrder_Int");
				}
			}
		}

		/// <summary>
		/// 该菜单是否为父级菜单
		/// </summary>
		 public object IsParent_Bit
		{
			get { return _IsParent_Bit; }
			set
			{
				// Because the type is object rather than bool, the starting null is a third state
				// distinct from true and false. A boxed false assigned over a stored boxed false
				// still notifies.
				if (value!=_IsParent_Bit)
				{
					_IsParent_Bit = value;
					OnPropertyChanged("IsParent_Bit");
				}
			}
		}

		/// <summary>
		/// 该菜单显示序号(不含父级和非叶子菜单：唯一 )
		/// </summary>
		 public object OrderOnly_Int
		{
			get { return _OrderOnly_Int; }
			set
			{
				// Reference comparison again. Nothing in this setter enforces uniqueness of the
				// order value among rows.
				if (value!=_OrderOnly_Int)
				{
					_OrderOnly_Int = value;
					OnPropertyChanged("OrderOnly_Int");
				}
			}
		}

		/// <summary>
		/// 是否是最终用户可管理的(菜单+角色菜单被启用后才能被当前用户使用)
		/// </summary>
		 public object IsEnable_Bit
		{
			get { return _IsEnable_Bit; }
			set
			{
				// IsEnable_Bit is an object here, while IsActive_Bit and IsPhantom_Bit are plain
				// bool, so only this flag carries null and reference-comparison behavior.
				if (value!=_IsEnable_Bit)
				{
					_IsEnable_Bit = value;
					OnPropertyChanged("IsEnable_Bit");
				}
			}
		}

	}
}
