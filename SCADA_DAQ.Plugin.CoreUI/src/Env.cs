/*
 * Gives shared, lazily created handles to database tables and the current user. The static
 * constructor runs on first use of any member and reads the global database, the local application
 * database and the user from the running WPF application's RuntimeInfo. Each table property then
 * builds its ITable on first access, with "ID" as the key column, and caches it in a private
 * field. Organisation, user, role and menu tables come from DAL. Statistics, session, scheduler
 * and service tables come from LocalAppDB.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using System.Windows;
namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// 用户应用操作常用变量
    /// </summary>
    internal static class Env
    {
        /// <summary>
        /// Backing caches for the table properties below. Each stays null until its property is
        /// first read.
        /// </summary>
        static ITable _base_Org;
 
        static ITable _userInfoView;
 
        static ITable _sys_TableManage;
        static ITable _sys_Menu_Info;
        static ITable _Sys_WebMenuSrc;
        static ITable _v_Sys_F_MenuInfo;

        static ITable _v_Sys_F_UserMenu;
        static ITable _sys_User_RoleInfo;
        static ITable _sys_User_RoleMenu;
        static ITable _sys_Enum_AccessType;
        static ITable _v_Sys_F_RoleMenu;
        static ITable _sys_User_UserInfo;
 
        static ITable _sys_User_Level;
        static ITable _sys_User_UserRole;
        static ITable _v_Sys_F_UserRole;

        static ITable _app_Classes;

        static ITable _sysApp_DayStatistics;
        static ITable _sys_User_Session;
        static ITable _sys_JobScheduler;
        static ITable _sys_JobSchedulerExcuteLog;
        static ITable _sys_Service;

        /// <summary>
        /// Current user, captured once in the static constructor. Callers use NewUser?.UserID, so
        /// null means no user is logged in.
        /// </summary>
        public static SysManage.User.User NewUser { get; }
        /// <summary>
        /// Forwards to the Schedual singleton rather than keeping its own copy.
        /// </summary>
        public static Schedual Schedual => Schedual.Instance;

        /// <summary>
        /// Needs Application.Current to implement IApp with RuntimeInfo filled in. Otherwise the
        /// `as` cast gives null and the first touch of Env throws a TypeInitializationException.
        /// </summary>
        static Env()
        {
            DAL = (Application.Current as IApp).RuntimeInfo.GlobalDB;
            LocalAppDB = (Application.Current as IApp).RuntimeInfo.LocalAppDB;
            NewUser = (Application.Current as IApp).RuntimeInfo.User;
        }

        public static IDB DAL { get; }
        public static IDB LocalAppDB { get; }

        /// <summary>
        /// Pattern used by every table property: return the cached table, or create and store it.
        /// If DAL is null, the property returns null, nothing is cached, and the next read tries
        /// again.
        /// </summary>
        public static ITable Base_Org => _base_Org ?? (_base_Org = DAL?.CreateTable("ID", "BASE_ORG"));
       
        public static ITable V_User_D_UserInfo => _userInfoView ?? (_userInfoView = DAL?.CreateTable("ID", "V_USER_D_USERINFO"));
      
        public static ITable Sys_TableManage => _sys_TableManage ?? (_sys_TableManage = DAL?.CreateTable("ID", "SYS_TABLEMANAGE"));
        public static ITable Sys_Menu_Info => _sys_Menu_Info ?? (_sys_Menu_Info = DAL?.CreateTable("ID", "SYS_MENU_INFO"));
        public static ITable Sys_WebMenuSrc => _Sys_WebMenuSrc ?? (_Sys_WebMenuSrc = DAL?.CreateTable("ID", "Sys_WebMenuSrc"));
        public static ITable V_Sys_F_MenuInfo => _v_Sys_F_MenuInfo ?? (_v_Sys_F_MenuInfo = DAL?.CreateTable("ID", "V_Sys_F_MenuInfo"));
        public static ITable V_Sys_F_UserMenu => _v_Sys_F_UserMenu ?? (_v_Sys_F_UserMenu = DAL?.CreateTable("ID", "V_Sys_F_UserMenu"));
        public static ITable Sys_User_RoleInfo => _sys_User_RoleInfo ?? (_sys_User_RoleInfo = DAL?.CreateTable("ID", "Sys_User_RoleInfo"));
        public static ITable Sys_User_RoleMenu => _sys_User_RoleMenu ?? (_sys_User_RoleMenu = DAL?.CreateTable("ID", "Sys_User_RoleMenu"));
        public static ITable Sys_Enum_AccessType => _sys_Enum_AccessType ?? (_sys_Enum_AccessType = DAL?.CreateTable("ID", "Sys_Enum_AccessType"));
        public static ITable V_Sys_F_RoleMenu => _v_Sys_F_RoleMenu ?? (_v_Sys_F_RoleMenu = DAL?.CreateTable("ID", "V_Sys_F_RoleMenu"));
        public static ITable Sys_User_UserInfo => _sys_User_UserInfo ?? (_sys_User_UserInfo = DAL?.CreateTable("ID", "Sys_User_UserInfo"));
        public static ITable Sys_User_Level => _sys_User_Level ?? (_sys_User_Level = DAL?.CreateTable("ID", "Sys_User_Level"));
        public static ITable Sys_User_UserRole => _sys_User_UserRole ?? (_sys_User_UserRole = DAL?.CreateTable("ID", "Sys_User_UserRole"));
        public static ITable V_Sys_F_UserRole => _v_Sys_F_UserRole ?? (_v_Sys_F_UserRole = DAL?.CreateTable("ID", "V_Sys_F_UserRole"));

        public static ITable App_Classes => _app_Classes ?? (_app_Classes = DAL?.CreateTable("ID", "App_Classes"));

        /// <summary>
        /// 应用中用到的
        /// </summary>
        public static ITable SysApp_DayStatistics => _sysApp_DayStatistics ?? (_sysApp_DayStatistics = LocalAppDB?.CreateTable("ID", "SysApp_DayStatistics"));
        /// <summary>
        /// From here on, tables are created on the local application database, so they follow
        /// LocalAppDB's availability instead of DAL's.
        /// </summary>
        public static ITable Sys_User_Session => _sys_User_Session ?? (_sys_User_Session = LocalAppDB?.CreateTable("ID", "Sys_User_Session"));
        public static ITable Sys_JobScheduler => _sys_JobScheduler ?? (_sys_JobScheduler = LocalAppDB?.CreateTable("ID", "Sys_JobScheduler"));
        public static ITable Sys_JobSchedulerExcuteLog => _sys_JobSchedulerExcuteLog ?? (_sys_JobSchedulerExcuteLog = LocalAppDB?.CreateTable("ID", "Sys_JobSchedulerExcuteLog"));
        public static ITable Sys_Service => _sys_Service ?? (_sys_Service = LocalAppDB?.CreateTable("ID", "Sys_Service"));
    }
}
