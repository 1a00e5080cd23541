/*
 * Holds a flat set of public string constants, and each value is exactly the text of its own
 * identifier. Callers that reference a member such as LanguageKeys.Btn_Save get the string
 * Btn_Save, and a misspelled member reference fails to compile where a misspelled literal would
 * not. There is no state, lookup or method here. The identifiers are grouped by prefix, such as
 * SysCfg_, DBCfg_, DataGrid_, Btn_ and Switch_, and the matching values carry the same prefix.
 */
namespace SCADA_DAQ.Language
{
    /// <summary>
    /// The class is not static and can be instantiated, but every member is const. C# only lets a
    /// const be reached through the type name, so an instance adds nothing and all access reads
    /// like LanguageKeys.Yes.
    /// </summary>
    public class LanguageKeys
    {
        /// <summary>
        /// Each value is a compile-time constant, and the compiler copies it into every referencing
        /// assembly at build time. If a value here is edited, other assemblies keep the old text
        /// until they are rebuilt against this one.
        /// </summary>
        public const string SysCfg_OK = "SysCfg_OK";
        public const string SysCfg_Cancle = "SysCfg_Cancle";
        /// <summary>
        /// Yes and No have no group prefix, unlike the members around them. Their values are the
        /// plain words Yes and No, following the same rule that the value equals the identifier.
        /// </summary>
        public const string Yes = "Yes";
        public const string No = "No";
        public const string SysCfg_Menu = "SysCfg_Menu";
        /// <summary>
        /// The link OK and link NG entries form a pair, and each keeps its own distinct value. Code
        /// that branches on a result can choose one member or the other without sharing a string.
        /// </summary>
        public const string SysCfg_DataBaseLinkOk = "SysCfg_DataBaseLinkOk";
        public const string SysCfg_DataBaseLinkNG = "SysCfg_DataBaseLinkNG";
        public const string SysCfg_StartTime = "SysCfg_StartTime";
        /// <summary>
        /// The run-time entries are separate strings for day, hour, minute and second. A caller
        /// building a duration such as 2 days 3 hours passes each unit's key on its own; no
        /// combined key exists here.
        /// </summary>
        public const string SysCfg_RunTime = "SysCfg_RunTime";
        public const string SysCfg_Day = "SysCfg_Day";
        public const string SysCfg_Hour = "SysCfg_Hour";
        public const string SysCfg_Minute = "SysCfg_Minute";
        public const string SysCfg_Second = "SysCfg_Second";
        public const string SysCfg_Setup = "SysCfg_Setup";
        public const string SysCfg_Restart = "SysCfg_Restart";
        public const string SysCfg_DarkModel = "SysCfg_DarkModel";
        public const string SysCfg_LightModel = "SysCfg_LightModel";
        public const string SysCfg_Calculator = "SysCfg_Calculator";
        public const string SysCfg_Screenshot = "SysCfg_Screenshot";
        public const string SysCfg_Login = "SysCfg_Login";
        public const string SysCfg_Hello = "SysCfg_Hello";
        public const string SysCfg_ModifyPassword = "SysCfg_ModifyPassword";
        public const string SysCfg_SwitchUser = "SysCfg_SwitchUser";
        public const string SysCfg_CurrentUser = "SysCfg_CurrentUser";
        public const string SysCfg_MinSize = "SysCfg_MinSize";
        public const string SysCfg_ReSize = "SysCfg_ReSize";
        public const string SysCfg_MaxSize = "SysCfg_MaxSize";
        public const string SysCfg_Close = "SysCfg_Close";
        /// <summary>
        /// The topmost set and cancel entries are two distinct constants. A caller that toggles
        /// between these states has to pick one of the two values itself.
        /// </summary>
        public const string SysCfg_SetTopmost = "SysCfg_SetTopmost";
        public const string SysCfg_CancleTopmost = "SysCfg_CancleTopmost";
        public const string SysCfg_DataBaseRepairTip = "SysCfg_DataBaseRepairTip";
        public const string SysCfg_Tip = "SysCfg_Tip";
        public const string SysCfg_Wran = "SysCfg_Wran";
        public const string SysCfg_RestartAndRunAsTip = "SysCfg_RestartAndRunAsTip";
        public const string SysCfg_NewVersionTip = "SysCfg_NewVersionTip";
        public const string SysCfg_UpdateFailTip = "SysCfg_UpdateFailTip";
        public const string SysCfg_NewestVersionTip = "SysCfg_NewestVersionTip";
        public const string SysCfg_LogUploadSucceed = "SysCfg_LogUploadSucceed";
        public const string SysCfg_LogUploadFail = "SysCfg_LogUploadFail";
        public const string SysCfg_LogUploading = "SysCfg_LogUploading";
        public const string SysCfg_WillRestartTip = "SysCfg_WillRestartTip";
        public const string SysCfg_OpenRunPath = "SysCfg_OpenRunPath";
        public const string SysCfg_WindowsLog = "SysCfg_WindowsLog";
        public const string SysCfg_RestartRunAsAdmin = "SysCfg_RestartRunAsAdmin";
        public const string SysCfg_RepairDataBase = "SysCfg_RepairDataBase";
        public const string SysCfg_RpcCallRecord = "SysCfg_RpcCallRecord";
        public const string SysCfg_RepairWebPort = "SysCfg_RepairWebPort";
        public const string SysCfg_RequestAuthorize = "SysCfg_RequestAuthorize";
        public const string SysCfg_Feedback = "SysCfg_Feedback";
        public const string SysCfg_MainFileVersion = "SysCfg_MainFileVersion";
        public const string SysCfg_UploadLogFile = "SysCfg_UploadLogFile";
        public const string SysCfg_CheckAndUpdate = "SysCfg_CheckAndUpdate";
        public const string SysCfg_ForceUpdate = "SysCfg_ForceUpdate";
        public const string SysCfg_SystemConfig = "SysCfg_SystemConfig";
        public const string SysCfg_ComputerTag = "SysCfg_ComputerTag";
        public const string SysCfg_LogLevel = "SysCfg_LogLevel";
        public const string SysCfg_CyclePlay = "SysCfg_CyclePlay";
        public const string SysCfg_SignalModel = "SysCfg_SignalModel";
        public const string SysCfg_AutoStart = "SysCfg_AutoStart";
        public const string SysCfg_ShortCut = "SysCfg_ShortCut";
        public const string SysCfg_ExitTip = "SysCfg_ExitTip";
        public const string SysCfg_AutoUpdate = "SysCfg_AutoUpdate";
        public const string SysCfg_DeviceConfig = "SysCfg_DeviceConfig";
        public const string SysCfg_LocalData = "SysCfg_LocalData";
        public const string SysCfg_Language = "SysCfg_Language";
        public const string SysCfg_WindowSize = "SysCfg_WindowSize";
        public const string SysCfg_DBConfig = "SysCfg_DBConfig";
        public const string SysCfg_ThemeOptions = "SysCfg_ThemeOptions";
        public const string SysCfg_ThemeColor = "SysCfg_ThemeColor";
        public const string SysCfg_ThemeName = "SysCfg_ThemeName";
        public const string SysCfg_IsCreateShortcut = "SysCfg_IsCreateShortcut";
        public const string SysCfg_DatabaseIsDamageTip = "SysCfg_DatabaseIsDamageTip";
        public const string SysCfg_DatabaseRepairFail = "SysCfg_DatabaseRepairFail";
        public const string SysCfg_AddOrg = "SysCfg_AddOrg";
        public const string SysCfg_Org = "SysCfg_Org";
        public const string SysCfg_OrgCode = "SysCfg_OrgCode";
        public const string SysCfg_AppName = "SysCfg_AppName";

        /// <summary>
        /// In the role entries, as everywhere in this class, the value is the identifier text. For
        /// example, SysCfg_RoleName yields the string SysCfg_RoleName rather than any readable
        /// caption.
        /// </summary>
        public const string SysCfg_AddRole = "SysCfg_AddRole";
        public const string SysCfg_Role = "SysCfg_Role";
        public const string SysCfg_RoleName = "SysCfg_RoleName";
        public const string SysCfg_RoleRemark = "SysCfg_RoleRemark";

        public const string SysCfg_AddMenu = "SysCfg_AddMenu";
        public const string SysCfg_MenuName = "SysCfg_MenuName";

        public const string SysCfg_User = "SysCfg_User";
        /// <summary>
        /// The password-related entries hold only their identifier text and carry no credential
        /// data of any kind.
        /// </summary>
        public const string SysCfg_Password = "SysCfg_Password";
        public const string SysCfg_OldPassword = "SysCfg_OldPassword";
        public const string SysCfg_NewPassword = "SysCfg_NewPassword";
        public const string SysCfg_Repeat = "SysCfg_Repeat";
        public const string SysCfg_RememberPassword = "SysCfg_RememberPassword";
        public const string SysCfg_AutoLogin = "SysCfg_AutoLogin";
        public const string SysCfg_AddUser = "SysCfg_AddUser";


        /// <summary>
        /// This identifier starts with a different prefix from its SysCfg_ neighbours, and its
        /// value matches that identifier letter for letter. A search on the value prefix SysCfg_
        /// will not match it.
        /// </summary>
        public const string SycCfg_FontSetup = "SycCfg_FontSetup";
        public const string SysCfg_FontFamily = "SysCfg_FontFamily";
        public const string SysCfg_FontSize = "SysCfg_FontSize";
        public const string SysCfg_FontWeight = "SysCfg_FontWeight";

        public const string SysCfg_UserDatabase = "SysCfg_UserDatabase";
        public const string SysCfg_SysDataBase = "SysCfg_SysDataBase";
        public const string SysCfg_AlarmDatabase = "SysCfg_AlarmDatabase";
        public const string SysCfg_Parameter = "SysCfg_Parameter";

        /// <summary>
        /// Because every value equals its identifier, and C# forbids two members of one class with
        /// the same name, no two constants in this class share a value. This includes the DBCfg_
        /// entries for database settings.
        /// </summary>
        public const string DBCfg_DatabaseName = "DBCfg_DatabaseName";
        public const string DBCfg_DatabaseServer = "DBCfg_DatabaseServer";
        public const string DBCfg_DatabaseFile = "DBCfg_DatabaseFile";
        public const string DBCfg_DatabaseUser = "DBCfg_DatabaseUser";
        public const string DBCfg_DatabasePassword = "DBCfg_DatabasePassword";
        public const string DBCfg_DatabaseReset = "DBCfg_DatabaseReset";
        public const string DBCfg_ConnectionName = "DBCfg_ConnectionName";
        public const string DBCfg_DatabaseType = "DBCfg_DatabaseType";



        /// <summary>
        /// The DataGrid_ entries cover aggregate labels (count, sum, average, total) and item
        /// wording. Each unit remains a separate key.
        /// </summary>
        public const string DataGrid_Count = "DataGrid_Count";
        public const string DataGrid_Sum = "DataGrid_Sum";
        public const string DataGrid_Avg = "DataGrid_Avg";
        public const string DataGrid_Total = "DataGrid_Total";
        public const string DataGrid_Items = "DataGrid_Items";
        public const string DataGrid_Form = "DataGrid_Form";

        public const string DataGrid_ItemsFilter = "DataGrid_ItemsFilter"; //筛选条件
        public const string DataGrid_Filter = "DataGrid_Filter"; //筛选
      


        /// <summary>
        /// 按钮名称定义
        /// </summary>
        public const string SysCfg_Button = "SysCfg_Button";
        /// <summary>
        /// The Btn_ entries follow the same value-equals-name rule as the rest of the class.
        /// SysCfg_Button above them keeps the SysCfg_ prefix even though it sits with the button
        /// group.
        /// </summary>
        public const string Btn_New = "Btn_New";
        public const string Btn_Insert = "Btn_Insert";
        public const string Btn_UpLoad = "Btn_UpLoad";
        public const string Btn_DownLoad = "Btn_DownLoad";
        public const string Btn_Delete = "Btn_Delete";
        public const string Btn_Cancel = "Btn_Cancel";
        public const string Btn_Export = "Btn_Export";
        public const string Btn_Import = "Btn_Import";
        public const string Btn_OK = "Btn_OK";
        public const string Btn_Query = "Btn_Query";
        public const string Btn_Print = "Btn_Print";
        public const string Btn_Preview = "Btn_Preview";
        public const string Btn_Trash = "Btn_Trash";
        public const string Btn_Reset = "Btn_Reset";
        public const string Btn_Reload = "Btn_Reload";
        public const string Btn_Clear = "Btn_Clear";
        public const string Btn_Stop = "Btn_Stop";
        public const string Btn_Pause = "Btn_Pause";
        public const string Btn_Start = "Btn_Start";
        public const string Btn_Setup = "Btn_Setup";
        public const string Btn_Save = "Btn_Save";
        public const string Btn_Open = "Btn_Open";
        public const string Btn_Phone = "Btn_Phone";
        public const string Btn_Edit = "Btn_Edit";
        public const string Btn_Login = "Btn_Login";
        public const string Btn_Logoff = "Btn_Logoff";
        public const string Btn_Shopping = "Btn_Shopping";
        public const string Btn_Bull = "Btn_Bull";
        public const string Btn_File = "Btn_File";
        public const string Btn_Money = "Btn_Money";
        public const string Btn_Global = "Btn_Global";
        /// <summary>
        /// The edit and navigation entries from here on, including the directional Up, Left, Right
        /// and Down keys, are independent strings. Nothing in this class links a key to an opposite
        /// or inverse action.
        /// </summary>
        public const string Btn_Undo = "Btn_Undo";
        public const string Btn_Copy = "Btn_Copy";
        public const string Btn_Paste = "Btn_Paste";
        public const string Btn_Folder = "Btn_Folder";
        public const string Btn_Up = "Btn_Up";
        public const string Btn_Left = "Btn_Left";
        public const string Btn_Right = "Btn_Right";
        public const string Btn_Down = "Btn_Down";
        public const string Btn_Com = "Btn_Com";
        public const string Btn_Ethernet = "Btn_Ethernet";
        public const string Btn_Info = "Btn_Info";
        public const string Btn_LineChart = "Btn_LineChart";
        public const string Btn_BarChart = "Btn_BarChart";
        public const string Btn_List = "Btn_List";
        public const string Btn_Excute = "Btn_Excute";
        public const string Btn_Camera = "Btn_Camera";
        /// <summary>
        /// Switch_On and Switch_Off are a pair of distinct values for the two states of an on/off
        /// control. They are the only members with the Switch_ prefix.
        /// </summary>
        public const string Switch_On = "Switch_On";
        public const string Switch_Off = "Switch_Off";











    }
}
