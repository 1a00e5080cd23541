/*
 * Carries one user-menu record as change-notifying properties covering user and role identity,
 * menu placement, action and parameters, and display flags. Each setter writes its backing field
 * and calls OnPropertyChanged with the property's name only when the new value differs. Three
 * properties are typed object, so their inequality test compares references rather than values;
 * the rest compare by value. The class is internal to its assembly.
 */
namespace SCADA_DAQ.Plugin.CoreUI.Model
{
	internal class V_Sys_F_UserMenu:SCADA.CommonLib.ObservableObject
	{
		
		#region  表字段
		
		private string _UserID_Str;
		
		private string _RoleID_Str;
		
		private string _RoleName_Str;
		
		private string _MenuName_Str;
		
		/// <summary>
		/// Held as object, unlike the int-typed show order in the menu-information record, so it
		/// can hold null or any boxed value.
		/// </summary>
		private object _ShowOrder_Int;
		
		private string _ParentMenuName_Str;
		
		private int _OrgID_Int;
		
		private string _MenuID_Str;
		
		private string _ParentMenuID_Str;
		
		private object _ParentMenuShowOrder_Int;
		
		private string _ActionName_Str;
		
		private bool _IsEnable_Bit;
		
		private string _Parameter_Str;
		
		private string _RoleParameter_Str;
		
		private object _AccessType_Int;
		
		private bool _IsActive_Bit;
		
		private bool _IsFullScreen_Bit;
		
		private bool _IsPop_Bit;
		
		private bool _CanClose_Bit;
		
		private bool _AutoStart_Bit;
		
		private int _ResidenceTime_Int;
		
		
		public string UserID_Str
		{
			get{return _UserID_Str;}
			set {
                // String comparison is by content and case-sensitive, so a case-only change such
                // as Admin to admin counts as new and notifies.
                if (value != _UserID_Str)
                {
					_UserID_Str = value;
					OnPropertyChanged("UserID_Str");
					
				}
			}
		}
		
		
		public string RoleID_Str
		{
			get{return _RoleID_Str;}
			set {
                if (value != _RoleID_Str)
                {
					_RoleID_Str = value;
					OnPropertyChanged("RoleID_Str");
					
				}
			}
		}
		
		
		public string RoleName_Str
		{
			get{return _RoleName_Str;}
			set {
                if (value != _RoleName_Str)
                {
					_RoleName_Str = value;
					OnPropertyChanged("RoleName_Str");
					
				}
			}
		}
		
		
		public string MenuName_Str
		{
			get{return _MenuName_Str;}
			set {
                if (value != _MenuName_Str)
                {
					_MenuName_Str = value;
					OnPropertyChanged("MenuName_Str");
					
				}
			}
		}
		
		
		public object ShowOrder_Int
		{
			get{return _ShowOrder_Int;}
			set {
                // Assigning the number 3 twice boxes it twice; the two boxes are different
                // references, so the second assignment still replaces the field and raises
                // ShowOrder_Int.
                if (value != _ShowOrder_Int)
                {
					_ShowOrder_Int = value;
					OnPropertyChanged("ShowOrder_Int");
					
				}
			}
		}
		
		
		public string ParentMenuName_Str
		{
			get{return _ParentMenuName_Str;}
			set {
                if (value != _ParentMenuName_Str)
                {
					_ParentMenuName_Str = value;
					OnPropertyChanged("ParentMenuName_Str");
					
				}
			}
		}
		
		
		public int OrgID_Int
		{
			get{return _OrgID_Int;}
			set {
                if (value != _OrgID_Int)
                {
					_OrgID_Int = value;
					OnPropertyChanged("OrgID_Int");
					
				}
			}
		}
		
		
		public string MenuID_Str
		{
			get{return _MenuID_Str;}
			set {
                if (value != _MenuID_Str)
                {
					_MenuID_Str = value;
					OnPropertyChanged("MenuID_Str");
					
				}
			}
		}
		
		
		public string ParentMenuID_Str
		{
			get{return _ParentMenuID_Str;}
			set {
                if (value != _ParentMenuID_Str)
                {
					_ParentMenuID_Str = value;
					OnPropertyChanged("ParentMenuID_Str");
					
				}
			}
		}
		
		
		public object ParentMenuShowOrder_Int
		{
			get{return _ParentMenuShowOrder_Int;}
			set {
                // Same reference comparison as ShowOrder_Int: only assigning the very same object,
                // or null over null, is treated as unchanged.
                if (value != _ParentMenuShowOrder_Int)
                {
					_ParentMenuShowOrder_Int = value;
					OnPropertyChanged("ParentMenuShowOrder_Int");
					
				}
			}
		}
		
		
		public string ActionName_Str
		{
			get{return _ActionName_Str;}
			set {
                if (value != _ActionName_Str)
                {
					_ActionName_Str = value;
					OnPropertyChanged("ActionName_Str");
					
				}
			}
		}
		
		
		public bool IsEnable_Bit
		{
			get{return _IsEnable_Bit;}
			set {
                if (value != _IsEnable_Bit)
                {
					_IsEnable_Bit = value;
					OnPropertyChanged("IsEnable_Bit");
					
				}
			}
		}
		
		
		public string Parameter_Str
		{
			get{return _Parameter_Str;}
			set {
                if (value != _Parameter_Str)
                {
					_Parameter_Str = value;
					OnPropertyChanged("Parameter_Str");
					
				}
			}
		}
		
		
		public string RoleParameter_Str
		{
			get{return _RoleParameter_Str;}
			set {
                // Kept apart from Parameter_Str; nothing in this class combines or prefers one
                // over the other.
                if (value != _RoleParameter_Str)
                {
					_RoleParameter_Str = value;
					OnPropertyChanged("RoleParameter_Str");
					
				}
			}
		}
		
		
		public object AccessType_Int
		{
			get{return _AccessType_Int;}
			set {
                // A null can be stored here, and a later null assignment is silent because two
                // nulls are equal under reference comparison.
                if (value != _AccessType_Int)
                {
					_AccessType_Int = value;
					OnPropertyChanged("AccessType_Int");
					
				}
			}
		}
		
		
		public bool IsActive_Bit
		{
			get{return _IsActive_Bit;}
			set {
                if (value != _IsActive_Bit)
                {
					_IsActive_Bit = value;
					OnPropertyChanged("IsActive_Bit");
					
				}
			}
		}
		
		
		public bool IsFullScreen_Bit
		{
			get{return _IsFullScreen_Bit;}
			set {
                // The bool flags compare by value, so setting the same flag again raises nothing.
                if (value != _IsFullScreen_Bit)
                {
					_IsFullScreen_Bit = value;
					OnPropertyChanged("IsFullScreen_Bit");
					
				}
			}
		}
		
		
		public bool IsPop_Bit
		{
			get{return _IsPop_Bit;}
			set {
                if (value != _IsPop_Bit)
                {
					_IsPop_Bit = value;
					OnPropertyChanged("IsPop_Bit");
					
				}
			}
		}
		
		
		public bool CanClose_Bit
		{
			get{return _CanClose_Bit;}
			set {
                if (value != _CanClose_Bit)
                {
					_CanClose_Bit = value;
					OnPropertyChanged("CanClose_Bit");
					
				}
			}
		}
		
		
		public bool AutoStart_Bit
		{
			get{return _AutoStart_Bit;}
			set {
                if (value != _AutoStart_Bit)
                {
					_AutoStart_Bit = value;
					OnPropertyChanged("AutoStart_Bit");
					
				}
			}
		}
		
		
		public int ResidenceTime_Int
		{
			get{return _ResidenceTime_Int;}
			set {
                // Any int is accepted, including zero and negatives; no range is enforced here.
                if (value != _ResidenceTime_Int)
                {
					_ResidenceTime_Int = value;
					OnPropertyChanged("ResidenceTime_Int");
					
				}
			}
		}
		

		#endregion
	}

}
