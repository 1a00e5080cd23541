/*
 * Gives code one object per SQLite database file that exposes a BaseTable handle for each named
 * table, all obtained from the inherited CreateTable method. The constructor first hands the
 * folder, file name and optional credentials to the SQLiteDB base class. It then calls CreateTable
 * once per table, with "ID" as the first argument and the table name as the second, and stores
 * each result in the property of the same name. Callers reach a table only through these
 * properties, which are read-only from outside, so the set of reachable tables is fixed by this
 * class.
 */
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.Sqlite;

//=====The Code from DBDotNetCodeGenerator=====
//======Demo for SQLite Database Context-For Table Structure=================

namespace DIL
{
    /// <summary>
    /// 自动生成的代码
    /// </summary>
    public class DILDB : SQLiteDB
    {
        /// <summary>
        /// Every property in this list has a private setter and is assigned exactly once, in the
        /// constructor, so outside code can read the handle but not swap it. The property name
        /// matches the string given to CreateTable; renaming one without the other leaves the
        /// property pointing at a differently named table.
        /// </summary>
        public BaseTable Sys_User_Level { get; private set; }

        /// <summary>
        /// sqlite_sequence is the table SQLite itself keeps for AUTOINCREMENT counters, and it is
        /// wrapped exactly like the application tables.
        /// </summary>
        public BaseTable sqlite_sequence { get; private set; }

        public BaseTable Sys_TableManage { get; private set; }

        public BaseTable Sys_Enum_AccessType { get; private set; }

        public BaseTable Sys_User_UserRole { get; private set; }

        public BaseTable Base_NGCode { get; private set; }

        public BaseTable App_Model_Info { get; private set; }

        public BaseTable App_CPK_Parameters { get; private set; }

        public BaseTable Sys_User_RoleInfo { get; private set; }

        public BaseTable Sys_User_UserInfo { get; private set; }

        public BaseTable SampleDeviceTable { get; private set; }

        /// <summary>
        /// sqlite_stat1 is the table SQLite fills when ANALYZE runs; the
        /// LocalDB.DBModel.sqlite_stat1 class holds its tbl, idx and stat values.
        /// </summary>
        public BaseTable sqlite_stat1 { get; private set; }

        /// <summary>
        /// A class with the same name in LocalDB.DBModel holds one row's values as notifying
        /// properties.
        /// </summary>
        public BaseTable App_Common_ProductLog { get; private set; }

        public BaseTable Sys_Column_Comment { get; private set; }

        public BaseTable Sys_Table_Comment { get; private set; }

        public BaseTable App_MES_Detection { get; private set; }

        public BaseTable App_MES_PartLink { get; private set; }

        public BaseTable Base_Org { get; private set; }

        public BaseTable App_FaultLog { get; private set; }

        public BaseTable Base_AlarmCode { get; private set; }

        public BaseTable App_Classes { get; private set; }

        public BaseTable App_Demo_TestResult { get; private set; }

        public BaseTable App_Demo_ProcessData { get; private set; }

        public BaseTable App_Sys_KeyRecord { get; private set; }

        public BaseTable Sys_Menu_Info { get; private set; }

        public BaseTable App_Onduty { get; private set; }

        public BaseTable App_LocalNodeManage { get; private set; }

        public BaseTable Sys_User_RoleMenu { get; private set; }

        public BaseTable Base_AlarmLog { get; private set; }

        public BaseTable Base_DeviceStateResume { get; private set; }

        public BaseTable SVR_Inspection { get; private set; }

        public BaseTable SVR_Inspection_Relation { get; private set; }

        public BaseTable SVR_InspectionLog { get; private set; }

        /// <summary>
        /// From here the six V_-prefixed names are wrapped with the same "ID" argument as every
        /// other entry.
        /// </summary>
        public BaseTable V_Sys_F_UserRole { get; private set; }

        public BaseTable V_User_D_UserInfo { get; private set; }

        public BaseTable V_Base_DeviceStateResume { get; private set; }

        public BaseTable V_Sys_F_MenuInfo { get; private set; }

        public BaseTable V_Sys_F_RoleMenu { get; private set; }

        public BaseTable V_Sys_F_UserMenu { get; private set; }

        /// <summary>
        /// username and password default to null and go to the base constructor unchanged. C# runs
        /// that base constructor to completion before the body below, so whatever SQLiteDB builds
        /// from folderPath and fileName exists before the first CreateTable call.
        /// </summary>
        public DILDB(string folderPath, string fileName, string username = null, string password = null) : base(folderPath, fileName,
            username, password)
        {
            // Adding a table takes two edits: a property above and a matching line in this
            // sequence. A property declared without its line here stays null after construction.
            this.Sys_User_Level = this.CreateTable("ID", "Sys_User_Level");
            this.sqlite_sequence = this.CreateTable("ID", "sqlite_sequence");
            this.Sys_TableManage = this.CreateTable("ID", "Sys_TableManage");
            this.Sys_Enum_AccessType = this.CreateTable("ID", "Sys_Enum_AccessType");
            this.Sys_User_UserRole = this.CreateTable("ID", "Sys_User_UserRole");
            this.Base_NGCode = this.CreateTable("ID", "Base_NGCode");
            this.App_Model_Info = this.CreateTable("ID", "App_Model_Info");
            this.App_CPK_Parameters = this.CreateTable("ID", "App_CPK_Parameters");
            this.Sys_User_RoleInfo = this.CreateTable("ID", "Sys_User_RoleInfo");
            this.Sys_User_UserInfo = this.CreateTable("ID", "Sys_User_UserInfo");
            this.SampleDeviceTable = this.CreateTable("ID", "SampleDeviceTable");
            this.sqlite_stat1 = this.CreateTable("ID", "sqlite_stat1");
            this.App_Common_ProductLog = this.CreateTable("ID", "App_Common_ProductLog");
            this.Sys_Column_Comment = this.CreateTable("ID", "Sys_Column_Comment");
            this.Sys_Table_Comment = this.CreateTable("ID", "Sys_Table_Comment");
            this.App_MES_Detection = this.CreateTable("ID", "App_MES_Detection");
            this.App_MES_PartLink = this.CreateTable("ID", "App_MES_PartLink");
            this.Base_Org = this.CreateTable("ID", "Base_Org");
            this.App_FaultLog = this.CreateTable("ID", "App_FaultLog");
            this.Base_AlarmCode = this.CreateTable("ID", "Base_AlarmCode");
            this.App_Classes = this.CreateTable("ID", "App_Classes");
            this.App_Demo_TestResult = this.CreateTable("ID", "App_Demo_TestResult");
            this.App_Demo_ProcessData = this.CreateTable("ID", "App_Demo_ProcessData");
            this.App_Sys_KeyRecord = this.CreateTable("ID", "App_Sys_KeyRecord");
            this.Sys_Menu_Info = this.CreateTable("ID", "Sys_Menu_Info");
            this.App_Onduty = this.CreateTable("ID", "App_Onduty");
            this.App_LocalNodeManage = this.CreateTable("ID", "App_LocalNodeManage");
            this.Sys_User_RoleMenu = this.CreateTable("ID", "Sys_User_RoleMenu");
            this.Base_AlarmLog = this.CreateTable("ID", "Base_AlarmLog");
            this.Base_DeviceStateResume = this.CreateTable("ID", "Base_DeviceStateResume");
            this.SVR_Inspection = this.CreateTable("ID", "SVR_Inspection");
            this.SVR_Inspection_Relation = this.CreateTable("ID", "SVR_Inspection_Relation");
            this.SVR_InspectionLog = this.CreateTable("ID", "SVR_InspectionLog");
            this.V_Sys_F_UserRole = this.CreateTable("ID", "V_Sys_F_UserRole");
            this.V_User_D_UserInfo = this.CreateTable("ID", "V_User_D_UserInfo");
            this.V_Base_DeviceStateResume = this.CreateTable("ID", "V_Base_DeviceStateResume");
            this.V_Sys_F_MenuInfo = this.CreateTable("ID", "V_Sys_F_MenuInfo");
            this.V_Sys_F_RoleMenu = this.CreateTable("ID", "V_Sys_F_RoleMenu");
            // The calls run top to bottom in declaration order. If CreateTable throws for one
            // name, the constructor stops there and no DILDB instance is returned.
            this.V_Sys_F_UserMenu = this.CreateTable("ID", "V_Sys_F_UserMenu");
        }
    }
}
