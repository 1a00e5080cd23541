/*
 * Wraps an existing BaseDB and presents it as another BaseDB that has the same table handles as
 * DILDB. Every overridden operation forwards its arguments unchanged to the wrapped instance and
 * returns its result. This covers table creation, listing tables, views and columns, updating
 * comments, batch upserts and batch deletes. The constructor takes a few descriptive properties
 * from the wrapped database and then builds the table handles through it, so the work of the
 * handles and the forwarded calls happens in the wrapped instance.
 */
using SCADA.CommonLib.Data.DIL;
using System;
using System.Collections.Generic;

//Sqlite
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL.Sqlite;
using LocalDB.DBModel;

namespace LocalDB.DIL
{
    public class DILDBV1 : BaseDB
    {
        /// <summary>
        /// This is the only state the wrapper adds. It is set once in the constructor, and every
        /// override reads it.
        /// </summary>
        private BaseDB innerDb = null;
        public DILDBV1(BaseDB db)
        {
            // The field is stored before anything is read. If db is null, it is stored anyway and
            // the next line fails with a NullReferenceException.
            innerDb = db;

            // These four values are read once. If the wrapped database later reassigns any of
            // them, this wrapper still holds the values from construction time.
            this.SO = db.SO;
            this.DatabaseType = db.DatabaseType;
            this.DatabaseInfo = db.DatabaseInfo;
            this.ServerName = db.ServerName;

            // Calling innerDb.CreateTable directly gives the same result as this class's
            // CreateTable override, which forwards there anyway.
            Sys_Service = innerDb.CreateTable("ID", "Sys_Service");
            sqlite_sequence = innerDb.CreateTable("ID", "sqlite_sequence");
            Sys_User_Session = innerDb.CreateTable("ID", "Sys_User_Session");
            SysApp_DayStatistics = innerDb.CreateTable("ID", "SysApp_DayStatistics");
            SysApp_MonthStatistics = innerDb.CreateTable("ID", "SysApp_MonthStatistics");
            SysApp_YearStatistics = innerDb.CreateTable("ID", "SysApp_YearStatistics");
            Sys_Table_Comment = innerDb.CreateTable("ID", "Sys_Table_Comment");
            sqlite_stat1 = innerDb.CreateTable("ID", "sqlite_stat1");
            App_Common_ProductLog = innerDb.CreateTable("ID", "App_Common_ProductLog");
            Sys_JobScheduler = innerDb.CreateTable("ID", "Sys_JobScheduler");
            Sys_JobSchedulerExcuteLog = innerDb.CreateTable("ID", "Sys_JobSchedulerExcuteLog");
        }

        public BaseTable Sys_Service { get; private set; }
        public BaseTable sqlite_sequence { get; private set; }
        public BaseTable Sys_User_Session { get; private set; }
        public BaseTable SysApp_DayStatistics { get; private set; }
        public BaseTable SysApp_MonthStatistics { get; private set; }
        public BaseTable SysApp_YearStatistics { get; private set; }
        public BaseTable Sys_Table_Comment { get; private set; }
        public BaseTable sqlite_stat1 { get; private set; }
        public BaseTable App_Common_ProductLog { get; private set; }
        public BaseTable Sys_JobScheduler { get; private set; }
        public BaseTable Sys_JobSchedulerExcuteLog { get; private set; }

        public override BaseTable CreateTable(string tableName)
        {
            return innerDb.CreateTable(tableName);
        }

        public override BaseTable CreateTable(string id, string tableName)
        {
            return innerDb.CreateTable(id, tableName);
        }

        /// <summary>
        /// The connection string is fetched from the wrapped database's ConnectionString at each
        /// call and is not stored in this wrapper.
        /// </summary>
        protected override string GetCnn()
        {
            return innerDb.ConnectionString;
        }

        /// <summary>
        /// The body is empty. Init on the wrapper neither reconnects nor passes the settings on,
        /// and the wrapped database keeps its own configuration.
        /// </summary>
        public override void Init(string server, string database, string username, string password)
        {
        }

        public override DateTime? GetDate()
        {
            return innerDb.GetDate();
        }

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

        public override SCADA.CommonLib.Data.ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            return innerDb.UpdateTableComment(tableName, comment);
        }

        public override SCADA.CommonLib.Data.ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            return innerDb.UpdateColumnComment(tableName, columnName, comment);
        }

        public override bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, System.Linq.Expressions.Expression<Func<T, object>> onRelations, string destinationTableName = null, System.Linq.Expressions.Expression<Func<T, object>> updateProperts = null)
        {
            return innerDb.BatchUpdateOrInsert<T>(modelList, onRelations, destinationTableName, updateProperts);
        }

        /// <summary>
        /// Default arguments bind to the type the caller uses. Calling BatchDelete(ids,
        /// "Sys_Service") on a DILDBV1 variable supplies "ID" from this signature, and that value
        /// is then passed to innerDb explicitly.
        /// </summary>
        public override int BatchDelete(IEnumerable<object> ids, string destinationTableName, string idColumn = "ID")
        {
            return innerDb.BatchDelete(ids, destinationTableName, idColumn);
        }

        public override int BatchDelete<T>(IEnumerable<T> modelList, System.Linq.Expressions.Expression<Func<T, object>> onRelations, string destinationTableName = null)
        {
            return innerDb.BatchDelete<T>(modelList, onRelations, destinationTableName);
        }
    }
}
