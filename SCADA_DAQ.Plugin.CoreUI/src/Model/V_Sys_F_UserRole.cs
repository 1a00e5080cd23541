/*
 * Carries one user-to-role link as change-notifying properties: identifiers for the link,
 * organisation, role and user, creation and modification times, a remark, two flags, and the user
 * and role names alongside the role's own organisation id. Each setter stores the value and calls
 * OnPropertyChanged with the property name only when it differs from the current one. Every
 * property here is a value type or string, so all comparisons are by value.
 */
using System;

namespace SCADA_DAQ.Plugin.CoreUI.Model
{
	public class V_Sys_F_UserRole:SCADA.CommonLib.ObservableObject
	{
		
		#region  表字段
		
		private long _ID;
		
		private int _OrgID_Int;
		
		private string _RoleID_Str;
		
		private string _UserID_Str;
		
		/// <summary>
		/// Until set, both time fields hold the default DateTime, which is DateTime.MinValue.
		/// </summary>
		private DateTime _CreateTime_Dt;
		
		private DateTime _ModifyTime_Dt;
		
		private string _Remark_Str;
		
		private bool _IsEnable_Bit;
		
		private bool _IsActive_Bit;
		
		private string _UserName_Str;
		
		private string _RoleName_Str;
		
		/// <summary>
		/// Kept separate from OrgID_Int, so the link and the role can carry different organisation
		/// ids; nothing here checks that they agree.
		/// </summary>
		private int _RoleOrgID_Int;
		
		
		public long ID
		{
			get{return _ID;}
			set {
                if (value != _ID)
                {
					_ID = value;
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
		
		
		public string UserID_Str
		{
			get{return _UserID_Str;}
			set {
                if (value != _UserID_Str)
                {
					_UserID_Str = value;
					OnPropertyChanged("UserID_Str");
					
				}
			}
		}
		
		
		public DateTime CreateTime_Dt
		{
			get{return _CreateTime_Dt;}
			set {
                // DateTime inequality compares ticks only, so the same instant with a different
                // Kind raises no notification.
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
		
		
		public string UserName_Str
		{
			get{return _UserName_Str;}
			set {
                if (value != _UserName_Str)
                {
					_UserName_Str = value;
					OnPropertyChanged("UserName_Str");
					
				}
			}
		}
		
		
		public string RoleName_Str
		{
			get{return _RoleName_Str;}
			set {
                if (value != _RoleName_Str)
                {
					// Role and user names are stored as given, alongside their ids, with no check
					// that they correspond.
					_RoleName_Str = value;
					OnPropertyChanged("RoleName_Str");
					
				}
			}
		}
		
		
		public int RoleOrgID_Int
		{
			get{return _RoleOrgID_Int;}
			set {
                // Any int, including zero, is stored as given.
                if (value != _RoleOrgID_Int)
                {
					_RoleOrgID_Int = value;
					OnPropertyChanged("RoleOrgID_Int");
					
				}
			}
		}
		

		#endregion
	}

}
