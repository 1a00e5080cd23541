/*
 * Gives view column names the same treatment T_Col_Name gives tables: one nested class per view,
 * each constant a string equal to its own identifier. Many spellings coincide with table names in
 * T_Col_Name, so the same string serves both, but each class here lists only its own names, and a
 * column listed for a table is not by that listed for a view. As const values they are compiled
 * into callers, so edits reach other assemblies only after a rebuild.
 */
namespace DBNames
{
	/// <summary>
	/// Static outer scope kept apart from T_Col_Name, so a view class and a table class may share a
	/// nested name without clashing.
	/// </summary>
	public static class V_Col_Name
	{
		/// <summary>
		/// Shares ten names with Sys_User_UserRole and adds UserName_Str, RoleName_Str and
		/// RoleOrgID_Int, but declares no CreateUser_Str, ModifyUser_Str or IsPhantom_Bit.
		/// </summary>
		public class V_Sys_F_UserRole
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string RoleID_Str = "RoleID_Str";
				public const string UserID_Str = "UserID_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string Remark_Str = "Remark_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string UserName_Str = "UserName_Str";
				public const string RoleName_Str = "RoleName_Str";
				public const string RoleOrgID_Int = "RoleOrgID_Int";
		}
		/// <summary>
		/// Every name here also appears in T_Col_Name.Sys_User_UserInfo; PassWord_Str and
		/// UserLevelID_Int are not among them.
		/// </summary>
		public class V_User_D_UserInfo
		{
				public const string ID = "ID";
				public const string UserName_Str = "UserName_Str";
				public const string Remark_Str = "Remark_Str";
				public const string OrgID_Int = "OrgID_Int";
				public const string LastLoginDateTime_Dt = "LastLoginDateTime_Dt";
				public const string LoginCount_Int = "LoginCount_Int";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string UserID_Str = "UserID_Str";
		}
		/// <summary>
		/// Declares no members, so the type exists only as a name and any member access on it fails
		/// to compile.
		/// </summary>
		public class V_Base_DeviceStateResume
		{
		}
		/// <summary>
		/// Holds all eighteen names of Sys_Menu_Info plus ParentMenuName_Str,
		/// ParentMenuShowOrder_Int, IsParent_Bit and OrderOnly_Int.
		/// </summary>
		public class V_Sys_F_MenuInfo
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string MenuID_Str = "MenuID_Str";
				public const string MenuName_Str = "MenuName_Str";
				public const string LanguageKey_Str = "LanguageKey_Str";
				public const string ParentMenuID_Str = "ParentMenuID_Str";
				public const string ActionName_Str = "ActionName_Str";
				public const string Parameter_Str = "Parameter_Str";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsBaseMenu = "IsBaseMenu";
				public const string IsPhantom_Bit = "IsPhantom_Bit";
				public const string ParentMenuName_Str = "ParentMenuName_Str";
				public const string ParentMenuShowOrder_Int = "ParentMenuShowOrder_Int";
				public const string ShowOrder_Int = "ShowOrder_Int";
				public const string IsParent_Bit = "IsParent_Bit";
				public const string OrderOnly_Int = "OrderOnly_Int";
				public const string IsEnable_Bit = "IsEnable_Bit";
		}
		/// <summary>
		/// Declares three access names, SelfAccessType_Int, ParentAccessType_Int and
		/// AccessType_Int, each a separate string, beside AccessTypeName_Str and both
		/// RoleParameter_Str and Parameter_Str.
		/// </summary>
		public class V_Sys_F_RoleMenu
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string RoleID_Str = "RoleID_Str";
				public const string RoleName_Str = "RoleName_Str";
				public const string MenuID_Str = "MenuID_Str";
				public const string MenuName_Str = "MenuName_Str";
				public const string LanguageKey_Str = "LanguageKey_Str";
				public const string ParentMenuID_Str = "ParentMenuID_Str";
				public const string ParentMenuName_Str = "ParentMenuName_Str";
				public const string ParentMenuShowOrder_Int = "ParentMenuShowOrder_Int";
				public const string ShowOrder_Int = "ShowOrder_Int";
				public const string OrderOnly_Int = "OrderOnly_Int";
				public const string IsParent_Bit = "IsParent_Bit";
				public const string SelfAccessType_Int = "SelfAccessType_Int";
				public const string ParentAccessType_Int = "ParentAccessType_Int";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsPop_Bit = "IsPop_Bit";
				public const string IsFullScreen_Bit = "IsFullScreen_Bit";
				public const string CanClose_Bit = "CanClose_Bit";
				public const string AutoStart_Bit = "AutoStart_Bit";
				public const string ResidenceTime_Int = "ResidenceTime_Int";
				public const string AccessType_Int = "AccessType_Int";
				public const string AccessTypeName_Str = "AccessTypeName_Str";
				public const string ActionName_Str = "ActionName_Str";
				public const string RoleParameter_Str = "RoleParameter_Str";
				public const string Parameter_Str = "Parameter_Str";
				public const string UnCloseWhenLogoff_Bit = "UnCloseWhenLogoff_Bit";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// The only class in this file without an ID member; rows are reached through UserID_Str,
		/// RoleID_Str and MenuID_Str names instead.
		/// </summary>
		public class V_Sys_F_UserMenu
		{
				public const string UserID_Str = "UserID_Str";
				public const string RoleID_Str = "RoleID_Str";
				public const string RoleName_Str = "RoleName_Str";
				public const string MenuName_Str = "MenuName_Str";
				public const string LanguageKey_Str = "LanguageKey_Str";
				public const string ShowOrder_Int = "ShowOrder_Int";
				public const string OrderOnly_Int = "OrderOnly_Int";
				public const string IsParent_Bit = "IsParent_Bit";
				public const string ParentMenuName_Str = "ParentMenuName_Str";
				public const string OrgID_Int = "OrgID_Int";
				public const string MenuID_Str = "MenuID_Str";
				public const string ParentMenuID_Str = "ParentMenuID_Str";
				public const string ParentMenuShowOrder_Int = "ParentMenuShowOrder_Int";
				public const string ActionName_Str = "ActionName_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string Parameter_Str = "Parameter_Str";
				public const string RoleParameter_Str = "RoleParameter_Str";
				public const string AccessType_Int = "AccessType_Int";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsFullScreen_Bit = "IsFullScreen_Bit";
				public const string IsPop_Bit = "IsPop_Bit";
				public const string CanClose_Bit = "CanClose_Bit";
				public const string AutoStart_Bit = "AutoStart_Bit";
				public const string ResidenceTime_Int = "ResidenceTime_Int";
				public const string UnCloseWhenLogoff_Bit = "UnCloseWhenLogoff_Bit";
				public const string Remark_Str = "Remark_Str";
		}
	}
}
