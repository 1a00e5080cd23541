/*
 * Collects the spellings of database column names as compile-time string constants, one nested
 * class per table, so callers write T_Col_Name.Table.Column instead of a bare literal. Every
 * constant's value is identical to its own identifier, so the member name, the string and the
 * column name in a query all read the same. No method reads or links these classes; they hold no
 * state and need no call order, and they only help where callers use them in place of hand-typed
 * strings. Because they are const, their values are copied into each compiled caller, so changing
 * one here reaches other assemblies only when those are rebuilt.
 */
namespace DBNames
{
	/// <summary>
	/// Static, so it cannot be instantiated and serves only as the outer scope for the per-table
	/// classes. Nesting lets many tables share a member name such as ID without a clash, since each
	/// is reached through its own class. Being const, every member can also be used where C#
	/// demands a constant, such as a switch case label or an attribute argument.
	/// </summary>
	public static class T_Col_Name
	{
		/// <summary>
		/// Smallest group apart from the sqlite ones: only ID and UserLevel_Str. UserLevelID_Int in
		/// Sys_User_UserInfo is a separately spelled name, and nothing here ties the two together.
		/// </summary>
		public class Sys_User_Level
		{
				/// <summary>
				/// ID appears in every class of this file except the two sqlite_ ones, always with
				/// the value "ID". Since strings compare by value, Sys_User_Level.ID equals
				/// Base_Org.ID, so the class prefix records which table is meant but cannot be told
				/// apart at run time.
				/// </summary>
				public const string ID = "ID";
				public const string UserLevel_Str = "UserLevel_Str";
		}
		/// <summary>
		/// Mirrors the two columns SQLite keeps in its internal sqlite_sequence table, one row per
		/// table that uses AUTOINCREMENT: name holds the table, seq the largest rowid handed out so
		/// far. Unlike the other groups these names are lowercase with no type suffix, and SQLite,
		/// not this program, defines them.
		/// </summary>
		public class sqlite_sequence
		{
				public const string name = "name";
				public const string seq = "seq";
		}
		/// <summary>
		/// Largest group in the file, with 27 names. It holds both ColumnFullName_Str and
		/// ColumnName_Str, and both NormalDisplayName_Str and SpecialDisplayName_Str, so each pair
		/// is two separate columns and not one name written two ways.
		/// </summary>
		public class Sys_TableManage
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				/// <summary>
				/// SubINV_Str here, while SampleDeviceTable and several App_ groups spell the same
				/// root SubINV_Int; the strings differ, so one cannot stand in for the other.
				/// </summary>
				public const string SubINV_Str = "SubINV_Str";
				public const string TableName_Str = "TableName_Str";
				public const string TableComment_Str = "TableComment_Str";
				public const string Type_Str = "Type_Str";
				public const string ColumnFullName_Str = "ColumnFullName_Str";
				public const string ColumnName_Str = "ColumnName_Str";
				public const string ColumnComment_Str = "ColumnComment_Str";
				public const string DataType_Str = "DataType_Str";
				public const string NormalDisplayName_Str = "NormalDisplayName_Str";
				public const string SpecialDisplayName_Str = "SpecialDisplayName_Str";
				/// <summary>
				/// IsShow_Bit here and IsVisibility_Bit below are distinct strings; code filtering
				/// on one does not read the other.
				/// </summary>
				public const string IsShow_Bit = "IsShow_Bit";
				/// <summary>
				/// The value keeps the spelling ShowQuence exactly, so any literal typed by hand
				/// must match it letter for letter, which is the reason to go through the constant.
				/// </summary>
				public const string ShowQuence_Int = "ShowQuence_Int";
				public const string DisplayFormat_Str = "DisplayFormat_Str";
				public const string IsReadOnly_Bit = "IsReadOnly_Bit";
				public const string IsVisibility_Bit = "IsVisibility_Bit";
				public const string StyleKey_Str = "StyleKey_Str";
				public const string IsUserColumn_Bit = "IsUserColumn_Bit";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string Remark_Str = "Remark_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsPhantom_Bit = "IsPhantom_Bit";
		}
		/// <summary>
		/// AccessType_Int reappears in Sys_User_RoleMenu and in the role and user menu views of
		/// V_Col_Name, and AccessTypeName_Str in V_Sys_F_RoleMenu. Each copy is its own const, so
		/// renaming one here leaves the others unchanged unless each is edited too.
		/// </summary>
		public class Sys_Enum_AccessType
		{
				public const string ID = "ID";
				public const string AccessType_Int = "AccessType_Int";
				public const string AccessTypeName_Str = "AccessTypeName_Str";
				public const string AccessRemark_Str = "AccessRemark_Str";
		}
		/// <summary>
		/// Holds RoleID_Str and UserID_Str with the same spellings used in Sys_User_RoleInfo and
		/// Sys_User_UserInfo, plus the create/modify user and time names and the IsEnable, IsActive
		/// and IsPhantom flags that recur across the Sys_ groups.
		/// </summary>
		public class Sys_User_UserRole
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string RoleID_Str = "RoleID_Str";
				public const string UserID_Str = "UserID_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string Remark_Str = "Remark_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsPhantom_Bit = "IsPhantom_Bit";
		}
		/// <summary>
		/// Of the create/modify names only CreateTime_Dt is declared; there is no CreateUser_Str or
		/// ModifyTime_Dt member, so references to those through Base_NGCode do not compile.
		/// </summary>
		public class Base_NGCode
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string NGCode_Str = "NGCode_Str";
				public const string NGType_Str = "NGType_Str";
				public const string NGDesc_Str = "NGDesc_Str";
				public const string Remark_Str = "Remark_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
		}
		/// <summary>
		/// Same shape as Base_NGCode: ID, OrgID_Int, three descriptive names, Remark_Str and
		/// CreateTime_Dt, again without the user or modify names.
		/// </summary>
		public class App_Model_Info
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string AppName_Str = "AppName_Str";
				public const string ModelCode_Str = "ModelCode_Str";
				public const string ModelDesc_Str = "ModelDesc_Str";
				public const string Remark_Str = "Remark_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
		}
		/// <summary>
		/// Seven names end in _Dec: the high, low and center limits, the two Y-axis bounds, CPL_Dec
		/// and CPU_Dec. GroupSize_Int and Unit_Str sit beside them, and ProductModel_Str shares its
		/// spelling with App_Common_ProductLog.
		/// </summary>
		public class App_CPK_Parameters
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string AppName_Str = "AppName_Str";
				public const string ProductModel_Str = "ProductModel_Str";
				public const string ProjectName_Str = "ProjectName_Str";
				public const string ParameterName_Str = "ParameterName_Str";
				public const string HighLimit_Dec = "HighLimit_Dec";
				public const string LowLimit_Dec = "LowLimit_Dec";
				public const string CenterLimit_Dec = "CenterLimit_Dec";
				public const string GroupSize_Int = "GroupSize_Int";
				public const string Unit_Str = "Unit_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string YAxisMaxVal_Dec = "YAxisMaxVal_Dec";
				public const string YAxisMinVal_Dec = "YAxisMinVal_Dec";
				public const string CPL_Dec = "CPL_Dec";
				public const string CPU_Dec = "CPU_Dec";
		}
		/// <summary>
		/// RoleID_Str and RoleName_Str share their spelling with Sys_User_UserRole,
		/// Sys_User_RoleMenu and the V_Sys_F views, so one string names the role column in all of
		/// them.
		/// </summary>
		public class Sys_User_RoleInfo
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string RoleID_Str = "RoleID_Str";
				public const string RoleName_Str = "RoleName_Str";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string Remark_Str = "Remark_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsPhantom_Bit = "IsPhantom_Bit";
		}
		/// <summary>
		/// Widest user group: login count and last-login time, UserLevelID_Int and PassWord_Str
		/// beside the audit names. V_User_D_UserInfo in V_Col_Name lists a subset of these that
		/// leaves out PassWord_Str.
		/// </summary>
		public class Sys_User_UserInfo
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string UserID_Str = "UserID_Str";
				public const string UserName_Str = "UserName_Str";
				public const string PassWord_Str = "PassWord_Str";
				public const string UserLevelID_Int = "UserLevelID_Int";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string LoginCount_Int = "LoginCount_Int";
				public const string Remark_Str = "Remark_Str";
				public const string LastLoginDateTime_Dt = "LastLoginDateTime_Dt";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsPhantom_Bit = "IsPhantom_Bit";
		}
		/// <summary>
		/// Declares the same twelve names, in the same order, as Sys_Column_Comment further down.
		/// </summary>
		public class SampleDeviceTable
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string Line_Str = "Line_Str";
				public const string DeviceID_Str = "DeviceID_Str";
				public const string BarCode_Str = "BarCode_Str";
				public const string TestResult_Int = "TestResult_Int";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Mirrors the three columns that SQLite's ANALYZE command writes to sqlite_stat1: tbl for
		/// the table, idx for the index, stat for the statistics text. As with sqlite_sequence,
		/// SQLite defines these names.
		/// </summary>
		public class sqlite_stat1
		{
				public const string tbl = "tbl";
				public const string idx = "idx";
				public const string stat = "stat";
		}
		/// <summary>
		/// Extends the SampleDeviceTable names with ProductModel_Str, Index_int and LotQty_int.
		/// </summary>
		public class App_Common_ProductLog
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string Line_Str = "Line_Str";
				public const string DeviceID_Str = "DeviceID_Str";
				public const string BarCode_Str = "BarCode_Str";
				public const string ProductModel_Str = "ProductModel_Str";
				public const string TestResult_Int = "TestResult_Int";
				/// <summary>
				/// Index_int and LotQty_int end in lowercase int, unlike the _Int suffix elsewhere;
				/// since the value matches the identifier, a hand-written query must use the
				/// lowercase form.
				/// </summary>
				public const string Index_int = "Index_int";
				public const string LotQty_int = "LotQty_int";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Declares exactly the names of SampleDeviceTable, so code going through either class
		/// produces identical strings.
		/// </summary>
		public class Sys_Column_Comment
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string Line_Str = "Line_Str";
				public const string DeviceID_Str = "DeviceID_Str";
				public const string BarCode_Str = "BarCode_Str";
				public const string TestResult_Int = "TestResult_Int";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// TableName_Str here is the same string as in Sys_TableManage, and Type_Str also appears
		/// there; Group_Str and Comment_Str occur in no other class.
		/// </summary>
		public class Sys_Table_Comment
		{
				public const string ID = "ID";
				public const string Type_Str = "Type_Str";
				public const string Group_Str = "Group_Str";
				public const string TableName_Str = "TableName_Str";
				public const string Comment_Str = "Comment_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
		}
		/// <summary>
		/// Differs from App_MES_PartLink only in having PartBarcode_Str where PartLink has
		/// TestResult_Int. Both carry IsSynced_Bit, as do the two App_Demo groups.
		/// </summary>
		public class App_MES_Detection
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string StationCode_Str = "StationCode_Str";
				public const string ProductBarcode_Str = "ProductBarcode_Str";
				public const string PartBarcode_Str = "PartBarcode_Str";
				public const string CollectTime_Dt = "CollectTime_Dt";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string IsSynced_Bit = "IsSynced_Bit";
				public const string Remark_Str = "Remark_Str";
		}
		public class App_MES_PartLink
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string StationCode_Str = "StationCode_Str";
				public const string ProductBarcode_Str = "ProductBarcode_Str";
				public const string TestResult_Int = "TestResult_Int";
				public const string CollectTime_Dt = "CollectTime_Dt";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string IsSynced_Bit = "IsSynced_Bit";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Uses INVOrgID_Int instead of the OrgID_Int found in most groups, and declares ID after
		/// four other names; declaration order has no effect on the values.
		/// </summary>
		public class Base_Org
		{
				public const string INVOrgID_Int = "INVOrgID_Int";
				public const string StartTime_Dt = "StartTime_Dt";
				public const string INVOrgName_Str = "INVOrgName_Str";
				public const string AppName_Str = "AppName_Str";
				public const string ID = "ID";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Closetime_Dt has a lowercase t and DurationTime_t ends in _t, neither matching the _Dt
		/// pattern, so names cannot be built reliably from a root plus a usual suffix; take them
		/// from the constants.
		/// </summary>
		public class App_FaultLog
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string FaultCode_Str = "FaultCode_Str";
				public const string Closetime_Dt = "Closetime_Dt";
				public const string DurationTime_t = "DurationTime_t";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// AlarmCode_Str and AlarmType_Str share their spelling with Base_AlarmLog, but Help_Str
		/// here differs from Base_AlarmLog's Helper_Str.
		/// </summary>
		public class Base_AlarmCode
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string AlarmCode_Str = "AlarmCode_Str";
				public const string AlarmType_Str = "AlarmType_Str";
				public const string AlarmDesc_Str = "AlarmDesc_Str";
				public const string Help_Str = "Help_Str";
				public const string Remark_Str = "Remark_Str";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
		}
		/// <summary>
		/// StartTime_Str and EndTime_Str end in _Str, while Base_Org and Base_DeviceStateResume use
		/// StartTime_Dt and EndTime_Dt; the roots match but the strings do not. This group has no
		/// OrgID_Int.
		/// </summary>
		public class App_Classes
		{
				public const string ID = "ID";
				public const string ClassType_Int = "ClassType_Int";
				public const string StartTime_Str = "StartTime_Str";
				public const string ClassesName_Str = "ClassesName_Str";
				public const string EndTime_Str = "EndTime_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
		}
		/// <summary>
		/// Seven _Dec names from Amps_Dec to Temperature_Dec, identical to those in
		/// App_Demo_ProcessData.
		/// </summary>
		public class App_Demo_TestResult
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string DeviceID_Str = "DeviceID_Str";
				public const string StationCode_Str = "StationCode_Str";
				public const string BarCode_Str = "BarCode_Str";
				public const string SampleId_Int = "SampleId_Int";
				public const string Amps_Dec = "Amps_Dec";
				public const string Voltage_Dec = "Voltage_Dec";
				public const string Power_Dec = "Power_Dec";
				public const string TDS_Dec = "TDS_Dec";
				public const string WaterFlow_Dec = "WaterFlow_Dec";
				public const string WasteFlow_Dec = "WasteFlow_Dec";
				public const string Temperature_Dec = "Temperature_Dec";
				public const string TestResult_Int = "TestResult_Int";
				public const string IsSynced_Bit = "IsSynced_Bit";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Same names as App_Demo_TestResult plus ReportId.
		/// </summary>
		public class App_Demo_ProcessData
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				/// <summary>
				/// ReportId has no type suffix, so a search for the usual endings will not find it.
				/// </summary>
				public const string ReportId = "ReportId";
				public const string DeviceID_Str = "DeviceID_Str";
				public const string StationCode_Str = "StationCode_Str";
				public const string BarCode_Str = "BarCode_Str";
				public const string SampleId_Int = "SampleId_Int";
				public const string Amps_Dec = "Amps_Dec";
				public const string Voltage_Dec = "Voltage_Dec";
				public const string Power_Dec = "Power_Dec";
				public const string TDS_Dec = "TDS_Dec";
				public const string WaterFlow_Dec = "WaterFlow_Dec";
				public const string WasteFlow_Dec = "WasteFlow_Dec";
				public const string Temperature_Dec = "Temperature_Dec";
				public const string TestResult_Int = "TestResult_Int";
				public const string IsSynced_Bit = "IsSynced_Bit";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Host_Str and Location_Str share spellings with App_LocalNodeManage and App_Onduty
		/// respectively.
		/// </summary>
		public class App_Sys_KeyRecord
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string Host_Str = "Host_Str";
				public const string Location_Str = "Location_Str";
				public const string Action_Str = "Action_Str";
				public const string OldValue_Str = "OldValue_Str";
				/// <summary>
				/// Paired with OldValue_Str, this name ends in _Int; deriving one from the other by
				/// swapping Old and New yields NewValue_Str, which this class does not define.
				/// </summary>
				public const string NewValue_Int = "NewValue_Int";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// ShowOrder_Int and ParentMenuID_Str are repeated in the V_Sys_F menu views, which add
		/// ParentMenuShowOrder_Int and OrderOnly_Int that this table group lacks.
		/// </summary>
		public class Sys_Menu_Info
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string ShowOrder_Int = "ShowOrder_Int";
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
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string IsActive_Bit = "IsActive_Bit";
				/// <summary>
				/// IsBaseMenu has no _Bit suffix, unlike the flags around it; V_Sys_F_MenuInfo uses
				/// the same spelling.
				/// </summary>
				public const string IsBaseMenu = "IsBaseMenu";
				public const string IsPhantom_Bit = "IsPhantom_Bit";
		}
		public class App_Onduty
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string SubINV_Int = "SubINV_Int";
				public const string DutyPerson_Str = "DutyPerson_Str";
				public const string Location_Str = "Location_Str";
				public const string Post_Str = "Post_Str";
				public const string Contact_Str = "Contact_Str";
				public const string Responsibilities_Str = "Responsibilities_Str";
				public const string HeadImage_Str = "HeadImage_Str";
				public const string ClassName_Str = "ClassName_Str";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Has no OrgID_Int, and ApiPort_Int and MstscPort_Int are two separate port names.
		/// NodeId_Str matches the spelling in Base_AlarmLog and Base_DeviceStateResume.
		/// </summary>
		public class App_LocalNodeManage
		{
				public const string ID = "ID";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string NodeName_Str = "NodeName_Str";
				public const string Host_Str = "Host_Str";
				public const string ApiPort_Int = "ApiPort_Int";
				public const string MstscPort_Int = "MstscPort_Int";
				public const string NodeId_Str = "NodeId_Str";
				public const string ComputerTag_Str = "ComputerTag_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// Joins role and menu IDs with AccessType_Int, RoleParameter_Str, the IsPop, IsFullScreen,
		/// CanClose, AutoStart and UnCloseWhenLogoff flags and ResidenceTime_Int; V_Sys_F_RoleMenu
		/// and V_Sys_F_UserMenu repeat these spellings.
		/// </summary>
		public class Sys_User_RoleMenu
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string RoleID_Str = "RoleID_Str";
				public const string MenuID_Str = "MenuID_Str";
				public const string AccessType_Int = "AccessType_Int";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string RoleParameter_Str = "RoleParameter_Str";
				public const string Remark_Str = "Remark_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
				public const string IsActive_Bit = "IsActive_Bit";
				public const string IsPhantom_Bit = "IsPhantom_Bit";
				public const string IsPop_Bit = "IsPop_Bit";
				public const string IsFullScreen_Bit = "IsFullScreen_Bit";
				public const string CanClose_Bit = "CanClose_Bit";
				public const string AutoStart_Bit = "AutoStart_Bit";
				public const string UnCloseWhenLogoff_Bit = "UnCloseWhenLogoff_Bit";
				public const string ResidenceTime_Int = "ResidenceTime_Int";
		}
		public class Base_AlarmLog
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string NodeId_Str = "NodeId_Str";
				public const string AlarmType_Str = "AlarmType_Str";
				public const string AlarmId_Str = "AlarmId_Str";
				public const string Device_Str = "Device_Str";
				public const string TagName_Str = "TagName_Str";
				public const string RegName_Str = "RegName_Str";
				public const string AlarmCode_Str = "AlarmCode_Str";
				public const string Helper_Str = "Helper_Str";
				public const string Remark_Str = "Remark_Str";
				public const string TriggedTime_Dt = "TriggedTime_Dt";
				public const string RecoverTime_Dt = "RecoverTime_Dt";
				/// <summary>
				/// Both Duration_Str and Duration_Int are declared, as in Base_DeviceStateResume,
				/// and are two distinct strings.
				/// </summary>
				public const string Duration_Str = "Duration_Str";
				public const string Duration_Int = "Duration_Int";
				public const string IsClosed_Bit = "IsClosed_Bit";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
		}
		public class Base_DeviceStateResume
		{
				public const string ID = "ID";
				public const string OrgID_Int = "OrgID_Int";
				public const string NodeId_Str = "NodeId_Str";
				public const string StateId_Str = "StateId_Str";
				public const string Device_Str = "Device_Str";
				public const string StateCode_Int = "StateCode_Int";
				public const string StartTime_Dt = "StartTime_Dt";
				public const string EndTime_Dt = "EndTime_Dt";
				public const string Duration_Str = "Duration_Str";
				public const string Duration_Int = "Duration_Int";
				/// <summary>
				/// IsOpen_Bit here against IsClosed_Bit in Base_AlarmLog: opposite wording,
				/// separate strings.
				/// </summary>
				public const string IsOpen_Bit = "IsOpen_Bit";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
		/// <summary>
		/// EndTime_Str but no start-time name. InspectionResult_Int, InspectionReport_Str and
		/// ElapsedMilliseconds_Int have the same spellings in SVR_InspectionLog.
		/// </summary>
		public class SVR_Inspection
		{
				public const string ID = "ID";
				public const string TaskName_Str = "TaskName_Str";
				public const string ServerName_Str = "ServerName_Str";
				public const string ServerType_Str = "ServerType_Str";
				public const string ServerUrl_Str = "ServerUrl_Str";
				public const string NotifyUser_Str = "NotifyUser_Str";
				public const string RelationRobot_Str = "RelationRobot_Str";
				public const string InspectionParameter_Str = "InspectionParameter_Str";
				public const string InspectionResult_Int = "InspectionResult_Int";
				public const string InspectionReport_Str = "InspectionReport_Str";
				public const string InspectionTime_Dt = "InspectionTime_Dt";
				public const string ElapsedMilliseconds_Int = "ElapsedMilliseconds_Int";
				public const string EndTime_Str = "EndTime_Str";
				public const string IsEnable_Bit = "IsEnable_Bit";
		}
		public class SVR_Inspection_Relation
		{
				public const string ID = "ID";
				/// <summary>
				/// InspectionID carries no suffix and a capital ID, unlike NodeId_Str or
				/// AlarmId_Str elsewhere.
				/// </summary>
				public const string InspectionID = "InspectionID";
				public const string ResType_Str = "ResType_Str";
				public const string ResName_Str = "ResName_Str";
		}
		/// <summary>
		/// Has InspectionContent_Str where SVR_Inspection has InspectionParameter_Str, and adds the
		/// create/modify names that SVR_Inspection does not declare.
		/// </summary>
		public class SVR_InspectionLog
		{
				public const string ID = "ID";
				public const string TaskName_Str = "TaskName_Str";
				public const string ServerName_Str = "ServerName_Str";
				public const string ServerUrl_Str = "ServerUrl_Str";
				public const string InspectionContent_Str = "InspectionContent_Str";
				public const string InspectionResult_Int = "InspectionResult_Int";
				public const string InspectionReport_Str = "InspectionReport_Str";
				public const string InspectionTime_Dt = "InspectionTime_Dt";
				public const string ElapsedMilliseconds_Int = "ElapsedMilliseconds_Int";
				public const string CreateUser_Str = "CreateUser_Str";
				public const string CreateTime_Dt = "CreateTime_Dt";
				public const string ModifyTime_Dt = "ModifyTime_Dt";
				public const string ModifyUser_Str = "ModifyUser_Str";
				public const string Remark_Str = "Remark_Str";
		}
	}
}
