/*
 * Wraps an existing BaseDB, exposes a BaseTable for each named table or view, and forwards every
 * overridden operation unchanged to the wrapped instance. The constructor stores the wrapped
 * database, copies four of its settings onto this object, then asks it for one BaseTable per name.
 * Callers reach rows through the table properties. They reach connection, login, schema, comment
 * and batch operations through the overrides, which return whatever the wrapped database returns.
 * innerDb is assigned only in the constructor, so all overrides work against the database passed
 * there.
 */
namespace DIL
{
    using SCADA.CommonLib.Data.DIL;
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    public partial class DILDBV1 : BaseDB
    {
        /// <summary>
        /// db must not be null: it is stored first, and the next step reads db.SO, which throws
        /// NullReferenceException for null.
        /// </summary>
        public DILDBV1(BaseDB db)
        {
            // Assigned before the table calls below, because they go through innerDb; without this
            // they would hit null.
            innerDb = db;

            // These four values are read from db once, at construction.
            SO = db.SO;
            DatabaseType = db.DatabaseType;
            DatabaseInfo = db.DatabaseInfo;
            ServerName = db.ServerName;

            // Each call goes to innerDb directly, not to this class's CreateTable override, and
            // passes "ID" as the id argument, so all thirty-nine tables and views, the sqlite_
            // ones included, are set up the same way.
            Sys_User_Level = innerDb.CreateTable("ID", "Sys_User_Level");
            sqlite_sequence = innerDb.CreateTable("ID", "sqlite_sequence");
            Sys_TableManage = innerDb.CreateTable("ID", "Sys_TableManage");
            Sys_Enum_AccessType = innerDb.CreateTable("ID", "Sys_Enum_AccessType");
            Sys_User_UserRole = innerDb.CreateTable("ID", "Sys_User_UserRole");
            Base_NGCode = innerDb.CreateTable("ID", "Base_NGCode");
            App_Model_Info = innerDb.CreateTable("ID", "App_Model_Info");
            App_CPK_Parameters = innerDb.CreateTable("ID", "App_CPK_Parameters");
            Sys_User_RoleInfo = innerDb.CreateTable("ID", "Sys_User_RoleInfo");
            Sys_User_UserInfo = innerDb.CreateTable("ID", "Sys_User_UserInfo");
            SampleDeviceTable = innerDb.CreateTable("ID", "SampleDeviceTable");
            sqlite_stat1 = innerDb.CreateTable("ID", "sqlite_stat1");
            App_Common_ProductLog = innerDb.CreateTable("ID", "App_Common_ProductLog");
            Sys_Column_Comment = innerDb.CreateTable("ID", "Sys_Column_Comment");
            Sys_Table_Comment = innerDb.CreateTable("ID", "Sys_Table_Comment");
            App_MES_Detection = innerDb.CreateTable("ID", "App_MES_Detection");
            App_MES_PartLink = innerDb.CreateTable("ID", "App_MES_PartLink");
            Base_Org = innerDb.CreateTable("ID", "Base_Org");
            App_FaultLog = innerDb.CreateTable("ID", "App_FaultLog");
            Base_AlarmCode = innerDb.CreateTable("ID", "Base_AlarmCode");
            App_Classes = innerDb.CreateTable("ID", "App_Classes");
            App_Demo_TestResult = innerDb.CreateTable("ID", "App_Demo_TestResult");
            App_Demo_ProcessData = innerDb.CreateTable("ID", "App_Demo_ProcessData");
            App_Sys_KeyRecord = innerDb.CreateTable("ID", "App_Sys_KeyRecord");
            Sys_Menu_Info = innerDb.CreateTable("ID", "Sys_Menu_Info");
            App_Onduty = innerDb.CreateTable("ID", "App_Onduty");
            App_LocalNodeManage = innerDb.CreateTable("ID", "App_LocalNodeManage");
            Sys_User_RoleMenu = innerDb.CreateTable("ID", "Sys_User_RoleMenu");
            Base_AlarmLog = innerDb.CreateTable("ID", "Base_AlarmLog");
            Base_DeviceStateResume = innerDb.CreateTable("ID", "Base_DeviceStateResume");
            SVR_Inspection = innerDb.CreateTable("ID", "SVR_Inspection");
            SVR_Inspection_Relation = innerDb.CreateTable("ID", "SVR_Inspection_Relation");
            SVR_InspectionLog = innerDb.CreateTable("ID", "SVR_InspectionLog");
            V_Sys_F_UserRole = innerDb.CreateTable("ID", "V_Sys_F_UserRole");
            V_User_D_UserInfo = innerDb.CreateTable("ID", "V_User_D_UserInfo");
            V_Base_DeviceStateResume = innerDb.CreateTable("ID", "V_Base_DeviceStateResume");
            V_Sys_F_MenuInfo = innerDb.CreateTable("ID", "V_Sys_F_MenuInfo");
            V_Sys_F_RoleMenu = innerDb.CreateTable("ID", "V_Sys_F_RoleMenu");
            // This is the last table created; adding a table needs both a line here and a matching
            // property below, otherwise the property stays null.
            V_Sys_F_UserMenu = innerDb.CreateTable("ID", "V_Sys_F_UserMenu");
        }

        #region 表定义
        /// <summary>
        /// The setters are private, so code outside the class can use these table objects but
        /// cannot replace them.
        /// </summary>
        public BaseTable Sys_User_Level { get; private set; }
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
        public BaseTable sqlite_stat1 { get; private set; }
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
        public BaseTable V_Sys_F_UserRole { get; private set; }
        public BaseTable V_User_D_UserInfo { get; private set; }
        public BaseTable V_Base_DeviceStateResume { get; private set; }
        public BaseTable V_Sys_F_MenuInfo { get; private set; }
        public BaseTable V_Sys_F_RoleMenu { get; private set; }
        public BaseTable V_Sys_F_UserMenu { get; private set; }
        #endregion

        #region 方法定义
        /// <summary>
        /// Forwarded without change; a table made here is whatever innerDb returns, and it is not
        /// added to any of the properties above.
        /// </summary>
        public override BaseTable CreateTable(string tableName)
        {
            return innerDb.CreateTable(tableName);
        }

        /// <summary>
        /// Forwarded as is; the constructor's table setup calls innerDb's version directly rather
        /// than this override.
        /// </summary>
        public override BaseTable CreateTable(string id, string tableName)
        {
            return innerDb.CreateTable(id, tableName);
        }

        /// <summary>
        /// The connection string is read from innerDb on each call rather than held by this object.
        /// </summary>
        protected override string GetCnn()
        {
            return innerDb.ConnectionString;
        }

        /// <summary>
        /// Returns the nullable date exactly as innerDb produces it, null included.
        /// </summary>
        public override DateTime? GetDate()
        {
            return innerDb.GetDate();
        }

        /// <summary>
        /// The optional user argument defaults to null and is passed on as received; the result is
        /// innerDb's SQLReturn.
        /// </summary>
        public override SQLReturn UserLogin(string userName, string passWord, SCADA.Interfaces.IUser user = null)
        {
            return innerDb.UserLogin(userName, passWord, user);
        }

        /// <summary>
        /// Both passwords go to innerDb unchanged; no checks, such as old differing from new, are
        /// made here.
        /// </summary>
        public override SQLReturn PassWordRevise(string userName, string oldPassWord, string newPassWord)
        {
            return innerDb.PassWordRevise(userName, oldPassWord, newPassWord);
        }

        /// <summary>
        /// Schema queries are forwarded one to one: the no-argument forms and the named forms map
        /// to the matching innerDb overloads.
        /// </summary>
        public override List<TableInfo> GetTables()
        {
            return innerDb.GetTables();
        }

        public override List<TableInfo> GetViews()
        {
            return innerDb.GetViews();
        }

        public override List<ColumnInfo> GetTableColumns()
        {
            return innerDb.GetTableColumns();
        }

        public override List<ColumnInfo> GetViewColumns()
        {
            return innerDb.GetViewColumns();
        }

        public override List<ColumnInfo> GetTableColumns(string tableName)
        {
            return innerDb.GetTableColumns(tableName);
        }

        public override List<ColumnInfo> GetViewColumns(string viewName)
        {
            return innerDb.GetViewColumns(viewName);
        }

        /// <summary>
        /// Comment updates are forwarded with the same arguments and return innerDb's ExecuteResult
        /// unchanged.
        /// </summary>
        public override SCADA.CommonLib.Data.ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            return innerDb.UpdateTableComment(tableName, comment);
        }

        public override SCADA.CommonLib.Data.ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            return innerDb.UpdateColumnComment(tableName, columnName, comment);
        }

        /// <summary>
        /// T is bound from the caller, and all four arguments, including the null defaults, are
        /// passed to innerDb.
        /// </summary>
        public override bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null, Expression<Func<T, object>> updateProperts = null)
        {
            return innerDb.BatchUpdateOrInsert(modelList, onRelations, destinationTableName, updateProperts);
        }

        /// <summary>
        /// Default parameter values come from the declared type at the call site, so "ID" here
        /// applies only when the call is made through a DILDBV1-typed reference.
        /// </summary>
        public override int BatchDelete(IEnumerable<object> ids, string destinationTableName, string idColumn = "ID")
        {
            return innerDb.BatchDelete(ids, destinationTableName, idColumn);
        }

        /// <summary>
        /// The model-based delete passes onRelations and the possibly null table name through,
        /// returning innerDb's count.
        /// </summary>
        public override int BatchDelete<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null)
        {
            return innerDb.BatchDelete(modelList, onRelations, destinationTableName);
        }
        #endregion
    }
}
