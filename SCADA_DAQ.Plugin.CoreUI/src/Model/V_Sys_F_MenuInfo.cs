/*
 * Carries one menu-information record as change-notifying properties. Each setter stores the value
 * in its private field and passes the property's own name to OnPropertyChanged, but only when the
 * value differs from the stored one, so assigning an equal value again raises nothing. The fields
 * mix long, int, string, DateTime, bool, an enum from Core.MenuManage and one object-typed
 * property. The class is internal, so only its own assembly can create it or bind to it.
 */
using System;

namespace SCADA_DAQ.Plugin.CoreUI.Model
{
	internal class V_Sys_F_MenuInfo:SCADA.CommonLib.ObservableObject
	{
		
		#region  表字段
		
		private long _ID;
		
		private int _OrgID_Int;
		
		private string _MenuID_Str;
		
		private string _MenuName_Str;
		
		/// <summary>
		/// Stored as the MenuType enum rather than a raw number, so the setter compares enum values
		/// directly.
		/// </summary>
		private Core.MenuManage.MenuType _MenuType_Int;
		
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
		
		private int _ParentMenuShowOrder_Int;
		
		private int _ShowOrder_Int;
		
		private object _IsEnable_Bit;
		
		
		public long ID
		{
			get{return _ID;}
			set {
                if (value != _ID)
                {
					_ID = value;
					// The string passed to OnPropertyChanged must match the property name exactly,
					// or bound listeners will not see the change; renaming a property means
					// updating this literal too.
					OnPropertyChanged("ID");
					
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
                // String inequality compares content, so assigning an equal but separate string
                // raises nothing, while changing null to an empty string, or the reverse, does
                // raise a notification.
                if (value != _MenuID_Str)
                {
					_MenuID_Str = value;
					OnPropertyChanged("MenuID_Str");
					
				}
			}
		}
		
		public Core.MenuManage.MenuType MenuType_Int
		{
			get{return _MenuType_Int;}
			set {
				if (value != _MenuType_Int)
				{
					_MenuType_Int = value;
					OnPropertyChanged("MenuType_Int");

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
		
		
		public string CreateUser_Str
		{
			get{return _CreateUser_Str;}
			set {
                if (value != _CreateUser_Str)
                {
					_CreateUser_Str = value;
					OnPropertyChanged("CreateUser_Str");
					
				}
			}
		}
		
		
		public DateTime CreateTime_Dt
		{
			get{return _CreateTime_Dt;}
			set {
                // DateTime inequality compares ticks only, so a value that differs just in Kind
                // counts as unchanged and raises no notification.
                if (value != _CreateTime_Dt)
                {
					_CreateTime_Dt = value;
					OnPropertyChanged("CreateTime_Dt");
					
				}
			}
		}
		
		
		public DateTime ModifyTime_Dt
		{
			get{return _ModifyTime_Dt;}
			set {
                if (value != _ModifyTime_Dt)
                {
					_ModifyTime_Dt = value;
					OnPropertyChanged("ModifyTime_Dt");
					
				}
			}
		}
		
		
		public string ModifyUser_Str
		{
			get{return _ModifyUser_Str;}
			set {
                if (value != _ModifyUser_Str)
                {
					_ModifyUser_Str = value;
					OnPropertyChanged("ModifyUser_Str");
					
				}
			}
		}
		
		
		public string Remark_Str
		{
			get{return _Remark_Str;}
			set {
                if (value != _Remark_Str)
                {
					_Remark_Str = value;
					OnPropertyChanged("Remark_Str");
					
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
		
		
		public bool IsBaseMenu
		{
			get{return _IsBaseMenu;}
			set {
                if (value != _IsBaseMenu)
                {
					_IsBaseMenu = value;
					OnPropertyChanged("IsBaseMenu");
					
				}
			}
		}
		
		
		public bool IsPhantom_Bit
		{
			get{return _IsPhantom_Bit;}
			set {
                if (value != _IsPhantom_Bit)
                {
					_IsPhantom_Bit = value;
					OnPropertyChanged("IsPhantom_Bit");
					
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
		
		
		public int ParentMenuShowOrder_Int
		{
			get{return _ParentMenuShowOrder_Int;}
			set {
                // ParentMenuShowOrder_Int and ShowOrder_Int are ints here, so an equal number
                // compares as equal and an unchanged order stays silent.
                if (value != _ParentMenuShowOrder_Int)
                {
					_ParentMenuShowOrder_Int = value;
					OnPropertyChanged("ParentMenuShowOrder_Int");
					
				}
			}
		}
		
		
		public int ShowOrder_Int
		{
			get{return _ShowOrder_Int;}
			set {
                if (value != _ShowOrder_Int)
                {
					_ShowOrder_Int = value;
					OnPropertyChanged("ShowOrder_Int");
					
				}
			}
		}
		
		
		public object IsEnable_Bit
		{
			get{return _IsEnable_Bit;}
			set {
                // Because this property is typed object, != compares references. Two separately
                // boxed copies of the same bool are unequal, so assigning true twice replaces the
                // field and raises IsEnable_Bit both times. A null assignment stays silent only
                // when the field already holds null.
                if (value != _IsEnable_Bit)
                {
					_IsEnable_Bit = value;
					OnPropertyChanged("IsEnable_Bit");
					
				}
			}
		}
		

		#endregion
	}

}
