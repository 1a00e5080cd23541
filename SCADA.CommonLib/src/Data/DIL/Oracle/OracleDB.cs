/*
 * Gives the program Oracle access: it builds a connection string from a "host[:port]" server and a
 * service name, and reads table, view and column metadata with their comments from the Oracle data
 * dictionary. It also writes table and column comments and runs batch upserts and deletes. The
 * parameterless metadata getters run their query once and keep the result in a private property
 * that nothing in this class resets, so schema changes made later are not seen by the same
 * instance. Batch operations build SQL text and hand it to BatchOperate, which array-binds every
 * row into one INSERT against a session temporary table named TEMP_ plus the target name, then
 * runs set-based SQL against the target. Init must run before anything else, because it creates
 * the SO and so1 helpers that every query goes through.
 */
using Oracle.ManagedDataAccess.Client;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SCADA.CommonLib.Data.DIL.Oracle
{
    /// <summary>
    /// All SQL here is built as text, and most identifiers are upper-cased, so table and column
    /// names are expected to match Oracle's upper-case dictionary names.
    /// </summary>
    public class OracleDB : BaseDB
    {
        /// <summary>
        /// For server "db01:1522" and service "ORCL", DatabaseInfo becomes "db01:1522\ORCL",
        /// keeping the port as typed.
        /// </summary>
        public OracleDB(string server, string service, string username, string password)
        {
            DatabaseType = DatabaseType.Oracle;
            // Init runs after DatabaseType is set and before DatabaseInfo is set, so the helpers
            // exist once the constructor returns.
            Init(server, service, username, password);
            this.DatabaseInfo = $"{server}\\{service}";

        }

        /// <summary>
        /// Returns the database server's clock rather than the local one, through the second helper
        /// so1 instead of SO.
        /// </summary>
        public override DateTime? GetDate()
        {
            try
            {
                // The cast works because ExecuteScalar of SYSDATE yields a boxed DateTime.
                return (DateTime?)this.so1.ExecuteScalar("select sysdate from dual");
            }
            catch (Exception)
            {

                // Any failure, whether connection, timeout or cast, becomes null, so callers must
                // treat null as "time unknown".
                return null;
            }
        }

        /// <summary>
        /// The fields must be assigned before the helpers are built, because GetCnn reads them when
        /// the connection string is made.
        /// </summary>
        public override void Init(string ServerName, string DataBaseName, string DataBaseUserName, string DataBasePassWord)
        {
            this.ServerName = ServerName;
            _dataBaseName = DataBaseName;
            _DataBaseUserName = DataBaseUserName;
            _DataBasePassWord = DataBasePassWord;
            // SO and so1 get two separate helpers built from the same connection string; metadata
            // and batch code use SO, and GetDate uses so1.
            SO = new OracleHelper(GetCnn());
            so1 = new OracleHelper(GetCnn());
        }

        /// <summary>
        /// An empty or null ServerName yields an empty connection string instead of throwing.
        /// </summary>
        protected override string GetCnn()
        {
            if (string.IsNullOrEmpty(ServerName))
            {
                return string.Empty;
            }
            var strarr = ServerName.Split(new char[] { ':' });
            var ip = strarr[0];
            var dataBasePort = "1521";
            if (strarr.Length >= 2)
            {
                dataBasePort = strarr[1];
            }
            // ENABLE=BROKEN turns on Oracle Net keepalive so dead connections are detected. The
            // user and password are placed in the string as given.
            return $"Data Source=(DESCRIPTION=(ENABLE=BROKEN)(ADDRESS_LIST= (ADDRESS = (PROTOCOL = TCP)(HOST = {ip})(PORT ={dataBasePort})))(CONNECT_DATA=(SERVICE_NAME =  {_dataBaseName})));User Id={_DataBaseUserName};Password={_DataBasePassWord};";
        }

        /// <summary>
        /// Oracle procedure parameters are not read here; a new empty list is always returned.
        /// </summary>
        internal override List<ProduceParameterInfo> GetProduceParameters()
        {
            return new List<ProduceParameterInfo>();
        }

        /// <summary>
        /// Procedures are not listed for Oracle either; a new empty list is always returned.
        /// </summary>
        internal override List<ProduceInfo> GetProduces()
        {
            return new List<ProduceInfo>();
        }


        /// <summary>
        /// Caches every non-system table column on the first call of GetTableColumns().
        /// </summary>
        private List<ColumnInfo> TableColumns { get; set; }

        /// <summary>
        /// The cached list is the unfiltered query result. The '#' filter runs on every call and
        /// returns a new list, so callers cannot change the cache's membership.
        /// </summary>
        public override List<ColumnInfo> GetTableColumns()
        {
            if (TableColumns == null)
            {
                // ROW_NUMBER partitioned by table_name and ordered by owner keeps only the
                // alphabetically first owner when several schemas have a table with the same name.
                // The query drops listed system owners and any table whose name contains '$'.
                // Columns come in only where a matching comment row exists for the same owner,
                // table and column.
                string sqlStr = @"
                                SELECT
	                                all_tab_cols.table_name,
	                                all_tab_cols.column_name,
	                                all_tab_cols.data_type,
	                                all_col_comments.comments column_description
                                FROM
		                                all_tab_cols,all_col_comments,(SELECT owner, table_name,
                                           ROW_NUMBER() OVER (PARTITION BY table_name ORDER BY owner) AS rn
                                    FROM ALL_TABLES
                                    WHERE owner NOT IN ('SYS', 'SYSTEM', 'SYSAUX', 'OUTLN', 'DBSNMP', 'CTXSYS', 'XDB', 'WMSYS', 'ORDSYS', 'MDSYS', 'OLAPSYS', 'EXFSYS')) ALL_TAB
                                where 
                                ALL_TAB.RN=1 AND
                                instr(ALL_TAB.table_name, '$') <= 0 AND
                                all_col_comments.OWNER=ALL_TAB.OWNER AND
                                all_col_comments.TABLE_NAME=ALL_TAB.TABLE_NAME AND
                                all_tab_cols.OWNER=ALL_TAB.OWNER AND
                                all_tab_cols.Table_Name = all_col_comments.Table_Name AND
                                all_tab_cols.column_name = all_col_comments.column_name 
                                     ";

                // The alias column_description and the selected dictionary columns are what
                // DtToList maps onto ColumnInfo.
                var dt = SO.ReadDataTable(sqlStr);
                TableColumns = dt?.DtToList<ColumnInfo>();
            }
            // A table or column name containing '#' is removed from the result but stays in the
            // cache.
            return TableColumns.Where(t => !t.TableName.Contains("#") && !t.ColumnName.Contains("#")).ToList(); ;
        }

        /// <summary>
        /// Queries one table each call with no caching and no '#' filter. Single quotes in
        /// tableName are doubled so the name stays a string literal. The match is exact, so an
        /// unquoted Oracle table must be passed in upper case. A null name gives '' which Oracle
        /// treats as NULL, so no rows come back.
        /// </summary>
        public override List<ColumnInfo> GetTableColumns(string tableName)
        {
            string sqlStr = @"
                                SELECT
	                                all_tab_cols.table_name,
	                                all_tab_cols.column_name,
	                                all_tab_cols.data_type,
	                                all_col_comments.comments column_description
                                FROM
		                                all_tab_cols,all_col_comments,(SELECT owner, table_name,
                                           ROW_NUMBER() OVER (PARTITION BY table_name ORDER BY owner) AS rn
                                    FROM ALL_TABLES
                                    WHERE owner NOT IN ('SYS', 'SYSTEM', 'SYSAUX', 'OUTLN', 'DBSNMP', 'CTXSYS', 'XDB', 'WMSYS', 'ORDSYS', 'MDSYS', 'OLAPSYS', 'EXFSYS')) ALL_TAB
                                where 
                                ALL_TAB.RN=1 AND
                                instr(ALL_TAB.table_name, '$') <= 0 AND
                                all_col_comments.OWNER=ALL_TAB.OWNER AND
                                all_col_comments.TABLE_NAME=ALL_TAB.TABLE_NAME AND
                                all_tab_cols.OWNER=ALL_TAB.OWNER AND
                                all_tab_cols.Table_Name = all_col_comments.Table_Name AND
                                all_tab_cols.column_name = all_col_comments.column_name AND
                                ALL_TAB.TABLE_NAME='" + tableName?.Replace("'", "''") + @"'
                                     ";

            var dt = SO.ReadDataTable(sqlStr);
            return dt?.DtToList<ColumnInfo>();
        }

        /// <summary>
        /// Caches the table list on the first call of GetTables().
        /// </summary>
        private List<TableInfo> Tables { get; set; }

        public override List<TableInfo> GetTables()
        {
            if (Tables == null)
            {
                // The LEFT JOIN keeps tables that have no comment row; their description is then
                // null. The '$' and owner filters run inside the subquery, before RN picks one
                // owner per name, and rows come back ordered by name.
                var dt = SO.ReadDataTable(@"		
                    select 			
                        ALL_TAB.TABLE_NAME name,	
                        ALL_TAB_COMMENTS.COMMENTS description 
                        from 	
                     (SELECT owner, table_name,
                               ROW_NUMBER() OVER (PARTITION BY table_name ORDER BY owner) AS rn
                        FROM ALL_TABLES
                        WHERE instr(table_name, '$') <= 0 AND owner NOT IN ('SYS', 'SYSTEM', 'SYSAUX', 'OUTLN', 'DBSNMP', 'CTXSYS', 'XDB', 'WMSYS', 'ORDSYS', 'MDSYS', 'OLAPSYS', 'EXFSYS')) ALL_TAB
                    left join  ALL_TAB_COMMENTS ON
                    ALL_TAB.TABLE_NAME=	ALL_TAB_COMMENTS.TABLE_NAME	AND
                    ALL_TAB.OWNER=all_tab_comments.OWNER 
                    where ALL_TAB.RN=1
                    order by ALL_TAB.TABLE_NAME			
                    ");
                Tables = dt?.DtToList<TableInfo>();
            }
            // Drops names containing '#' as well as empty names on every call, leaving the cache
            // untouched.
            return Tables.Where(t => !t.Name.Contains("#") && !string.IsNullOrEmpty(t.Name)).ToList();
        }

        /// <summary>
        /// Caches every view column on the first call of GetViewColumns().
        /// </summary>
        private List<ColumnInfo> ViewColumns { get; set; }
        /// <summary>
        /// Works like GetTableColumns but starts from ALL_VIEWS with a longer list of excluded
        /// owners. It also removes columns whose name contains '$'. all_tab_cols is used because it
        /// holds view columns as well as table columns.
        /// </summary>
        public override List<ColumnInfo> GetViewColumns()
        {
            if (ViewColumns == null)
            {

                string sqlStr = @"
                    select 			
			                    all_tab_cols.table_name,
			                    all_tab_cols.column_name,
			                    all_tab_cols.data_type,
			                    all_col_comments.comments column_description
                        from 	
                     (SELECT owner, view_name,
                               ROW_NUMBER() OVER (PARTITION BY view_name ORDER BY owner) AS rn
                        FROM ALL_VIEWS
                        WHERE  owner NOT IN ('SYS', 'SYSTEM', 'SYSMAN', 'XDB', 'MDSYS', 'CTXSYS', 'DBSNMP', 'ORDSYS', 'OUTLN', 'WMSYS', 'APEX_030200', 'FLOWS_FILES', 'OLAPSYS', 'ORDDATA', 'SI_INFORMTN_SCHEMA', 'LBACSYS', 'DVSYS', 'GSMADMIN_INTERNAL', 'OJVMSYS', 'APPQOSSYS', 'AUDSYS', 'DVSYS', 'DVF', 'GSMADMIN_INTERNAL', 'OJVMSYS', 'APPQOSSYS', 'AUDSYS')) ALL_TAB,
                    all_col_comments, all_tab_cols
                    WHERE
                    ALL_TAB.RN=1 AND
                    instr(ALL_TAB.view_name, '$') <= 0 AND
                    instr(all_tab_cols.column_name, '$') <= 0 AND
                    all_col_comments.OWNER=ALL_TAB.OWNER AND
                    all_col_comments.TABLE_NAME=ALL_TAB.VIEW_NAME AND
                    all_tab_cols.OWNER=ALL_TAB.OWNER AND
                    all_tab_cols.Table_Name = all_col_comments.Table_Name AND
                    all_tab_cols.column_name = all_col_comments.column_name 
                        ";

                var dt = SO.ReadDataTable(sqlStr);
                ViewColumns = dt?.DtToList<ColumnInfo>();
            }

            // Besides the '#' filter used for tables, rows with an empty column name are dropped
            // too.
            return ViewColumns.Where(t => !string.IsNullOrEmpty(t.ColumnName) && !t.TableName.Contains("#") && !t.ColumnName.Contains("#")).ToList();
        }

        /// <summary>
        /// Not cached. This query has no RN=1 condition and no '$' filters, so a view name found
        /// under several non-excluded owners returns the columns of each. Quotes in viewName are
        /// doubled, as in the table version.
        /// </summary>
        public override List<ColumnInfo> GetViewColumns(string viewName)
        {
            string sqlStr = @"
                                select 			
			                                all_tab_cols.table_name,
			                                all_tab_cols.column_name,
			                                all_tab_cols.data_type,
			                                all_col_comments.comments column_description
                                    from 	
                                 (SELECT owner, view_name,
                                           ROW_NUMBER() OVER (PARTITION BY view_name ORDER BY owner) AS rn
                                    FROM ALL_VIEWS
                                    WHERE  owner NOT IN ('SYS', 'SYSTEM', 'SYSMAN', 'XDB', 'MDSYS', 'CTXSYS', 'DBSNMP', 'ORDSYS', 'OUTLN', 'WMSYS', 'APEX_030200', 'FLOWS_FILES', 'OLAPSYS', 'ORDDATA', 'SI_INFORMTN_SCHEMA', 'LBACSYS', 'DVSYS', 'GSMADMIN_INTERNAL', 'OJVMSYS', 'APPQOSSYS', 'AUDSYS', 'DVSYS', 'DVF', 'GSMADMIN_INTERNAL', 'OJVMSYS', 'APPQOSSYS', 'AUDSYS')) ALL_TAB,
                                all_col_comments, all_tab_cols
                                WHERE
                                ALL_TAB.view_name='" + viewName?.Replace("'", "''") + @"' AND
                                all_col_comments.OWNER=ALL_TAB.OWNER AND
                                all_col_comments.TABLE_NAME=ALL_TAB.VIEW_NAME AND
                                all_tab_cols.OWNER=ALL_TAB.OWNER AND
                                all_tab_cols.Table_Name = all_col_comments.Table_Name AND
                                all_tab_cols.column_name = all_col_comments.column_name 
                                     ";
            var dt = SO.ReadDataTable(sqlStr);
            return dt?.DtToList<ColumnInfo>(); ;
        }

        /// <summary>
        /// Caches the view list on the first call of GetViews().
        /// </summary>
        private List<TableInfo> Views { get; set; }
        public override List<TableInfo> GetViews()
        {
            if (Views == null)
            {
                // View names come only from user_views, the connected user's own schema. Comments
                // are then matched on table_name alone, without an owner, so only views with a
                // comment row in all_tab_comments are listed.
                var dt = SO.ReadDataTable(@" SELECT
		                                    all_tab_comments.table_name name,
		                                    all_tab_comments.comments description
	                                    FROM
		                                    all_tab_comments
	                                    WHERE
                                            table_name
	                                    in (
		                                    SELECT
			                                    view_name
		                                    FROM
			                                    user_views
		                                    WHERE
			                                      instr(user_views.view_name, '$') <= 0)");
                Views = dt?.DtToList<TableInfo>();
            }
            // Same '#' and empty-name filter as GetTables.
            return this.Views.Where(t => !t.Name.Contains("#") && !string.IsNullOrEmpty(t.Name)).ToList();
        }

        /// <summary>
        /// Quotes inside the comment are doubled, but tableName goes into the statement as written.
        /// A null comment gives '' which sets an empty comment.
        /// </summary>
        public override ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            try
            {
                this.ExecuteNonQuery($"Comment on table {tableName} is '{comment?.Replace("'", "''")}'");

            }
            catch (Exception)
            {
                // Any failure returns IsSucceed = false; the exception itself is discarded.
                return new ExecuteResult() { IsSucceed = false };

            }
            // The bool true is turned into an ExecuteResult by a conversion that ExecuteResult
            // must provide for this return to compile.
            return true;

        }

        /// <summary>
        /// Same pattern as UpdateTableComment for the qualified name tableName.columnName; bool
        /// results are converted to ExecuteResult.
        /// </summary>
        public override ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            try
            {
                this.ExecuteNonQuery($"Comment on column  {tableName}.{columnName} is '{comment?.Replace("'", "''")}'");
            }
            catch (Exception)
            {

                return false;
            }
            return true;
        }

        public override BaseTable CreateTable(string tableName)
        {
            // Without an explicit key, the table wrapper uses "ID" as its id column.
            return new OracleTable("ID", this, tableName);
        }

        public override BaseTable CreateTable(string id, string tableName)
        {
            return new OracleTable(id, this, tableName);
        }

        /// <summary>
        /// Upserts a list of column-to-value dictionaries. When onRelations is null, rows are
        /// inserted straight into the target and no temporary table or update runs. Otherwise rows
        /// are staged and merged on the onRelations columns. Returns false on bad input or when no
        /// row was inserted.
        /// </summary>
        public override bool BatchUpdateOrInsert(string destinationTableName, List<Dictionary<string, object>> values, IEnumerable<string> onRelations, IEnumerable<string> updateFileds = null)
        {
            if (string.IsNullOrEmpty(destinationTableName))
            {
                System.Diagnostics.Trace.TraceError("BatchUpdateOrInsert,目标表不能为空");
                return false;
            }
            if (values == null || values.Count <= 0)
            {
                System.Diagnostics.Trace.TraceError("BatchUpdateOrInsert,键值对集合不能为空");
                return false;
            }

            DataTable dt = new DataTable();
            // The DataTable's columns come only from the first dictionary's keys. A later
            // dictionary with an extra key makes the row indexer below throw, and that exception
            // is not caught here.
            foreach (var item in values.First())
            {
                dt.Columns.Add(item.Key, typeof(object));
            }
            foreach (var entry in values)
            {
                DataRow row = dt.NewRow();

                foreach (var t in entry.Keys)
                {
                    row[t] = entry[t];
                }
                dt.Rows.Add(row);
            }
            dt.AcceptChanges();
            List<string> updateColumns = new List<string>();
            if (updateFileds != null)
            {
                // Only the listed fields are updated on matched rows. When none are given, every
                // column present in the data is updated, including the key columns.
                updateColumns = updateFileds.ToList();
            }
            else
            {
                updateColumns = dt.GetAllColumnName();
            }

            var onKeys = onRelations == null ? new List<string>() : onRelations.ToList();
            // Key columns are added after the update columns unless already present. Update [NAME,
            // VAL] with keys [ID] gives insert columns [NAME, VAL, ID].
            var insertColumns = updateColumns.Concat(onKeys.Where(t => !updateColumns.Any(p => p == t))).ToList();
            // Parameters are bound by position, so the data columns must follow insertColumns.
            for (int i = dt.Columns.Count - 1; i > -1; i--)
            {
                // Data columns that are neither updated nor keys are dropped, so they are neither
                // bound nor inserted.
                if (!insertColumns.Contains(dt.Columns[i].ColumnName))
                {
                    dt.Columns.RemoveAt(i);
                }
            }
            // Fewer surviving columns than insertColumns means an update or key name was absent
            // from the dictionaries. For example, keys [ID] with no ID key leaves 2 columns
            // against 3 names.
            if (insertColumns.Count != dt.Columns.Count)
            {
                System.Diagnostics.Trace.TraceError("BatchUpdateOrInsert,更新列或关联列不在键值对中");
                return false;
            }
            for (int i = 0; i < insertColumns.Count; i++)
            {
                // Moves each column to its position in insertColumns, so BatchOperate adds
                // parameters in the same order as the VALUES list.
                dt.Columns[insertColumns[i]].SetOrdinal(i);
            }


            string proSetStr = string.Join(",", updateColumns.Select(t => "TMP." + t));
            string proInsertSetStr = string.Join(",", updateColumns.Select(t => "T." + t));
            // Keys [ID, CODE] give "T.ID = TMP.ID AND T.CODE = TMP.CODE". Key names are
            // upper-cased, but the SET lists above keep the caller's casing.
            string relationStr = string.Join(" AND ", onKeys.Select(t => $"T.{t.ToUpper()} = TMP.{t.ToUpper()}"));
            // Every call for the same target uses the same temporary table name, TEMP_ followed by
            // the destination name.
            var tempTableName = "TEMP_" + destinationTableName;
            var insertProsStr = string.Join(",", insertColumns.Select(t => t.ToUpper() ?? ""));

            //插入sql
            var insertSql = $"INSERT INTO {(onRelations != null ? tempTableName : destinationTableName)} ({insertProsStr}) VALUES ({string.Join(",", insertColumns.Select(t => SO.GetParameterName(t)))})";
            //drop sql
            string dropql = $"DROP TABLE {tempTableName}";
            //创建下会话级的表，insert into distTable(pros) select ....
            string createtempsql = $"CREATE GLOBAL TEMPORARY  TABLE {tempTableName} ON COMMIT DELETE ROWS AS  SELECT {insertProsStr}  FROM {destinationTableName}  where 1=2";
            // One PL/SQL block in three steps. First it updates target rows that have a staged
            // match. Next it deletes staged rows whose key already exists in the target. Last it
            // inserts the rows left over. The delete must come after the update and before the
            // insert, or matched rows would be inserted a second time.
            string updatesql = $"BEGIN UPDATE {destinationTableName} T SET ({ proInsertSetStr})= (SELECT { proSetStr} FROM {tempTableName} TMP WHERE { relationStr}) WHERE EXISTS (SELECT 1 FROM {tempTableName} TMP WHERE { relationStr});DELETE FROM {tempTableName} TMP  WHERE EXISTS (  SELECT 1 FROM {destinationTableName} T WHERE { relationStr});INSERT INTO {destinationTableName} T ({string.Join(",", insertColumns.Select(t => "T." + t.ToUpper()))}) SELECT {string.Join(",", insertColumns.Select(t => "TMP." + t.ToUpper()))} FROM {tempTableName} TMP; END;";
            // BatchOperate returns the array-insert row count, so success means at least one row
            // was staged or inserted, not that any row was updated.
            return this.BatchOperate(destinationTableName, dropql, createtempsql, insertSql, updatesql, dt, onRelations != null) > 0;
        }

        /// <summary>
        /// The same upsert for typed models; columns come from the model's properties through
        /// ListToTable.
        /// </summary>
        public override bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations = null, string destinationTableName = null, Expression<Func<T, object>> updateProperts = null)
        {
            if (string.IsNullOrEmpty(destinationTableName))
            {
                TableAttribute attr = typeof(T).GetCustomAttribute<TableAttribute>();
                if (attr != null)
                {
                    // A [Table] attribute's name takes priority over the class name.
                    destinationTableName = attr.Name;
                }
                else
                {
                    // Every occurrence of "EN" is removed from the class name, so PointEN becomes
                    // Point.
                    destinationTableName = typeof(T).Name.Replace("EN", "");
                }
            }
            var dt = modelList.ListToTable();
            // All model columns are inserted and staged. Both the insert column list and the bound
            // parameters are drawn from this same DataTable, so no reordering step is needed here.
            var proNames4All = dt.GetAllColumnName();
            //所有属性集合
            var updateColumns = new List<string>();
            if (updateProperts != null)
            {
                // Property selections are turned into column names, with [Column] names taking
                // priority.
                updateColumns = GetOnRelations(updateProperts);
            }
            else
            {
                updateColumns = dt.GetAllColumnName();
            }
            // With no onRelations, onKeys is empty, and the insert goes straight to the
            // destination, as the ternary below shows.
            var onKeys = GetOnRelations(onRelations);
            string proSetStr = string.Join(",", updateColumns.Select(t => $"TMP.{t}"));
            string proInsertSetStr = string.Join(",", updateColumns.Select(t => $"T.{t}"));

            string relationStr = string.Join(" AND ", onKeys.Select(t => $"T.{t.ToUpper()} = TMP.{t.ToUpper()}"));
            var tempTableName = "TEMP_" + destinationTableName;
            var insertProsStr = string.Join(",", proNames4All.Select(t => t.ToUpper() ?? ""));

            //插入sql
            var insertSql = $"INSERT INTO {(onRelations != null ? tempTableName : destinationTableName)} ({insertProsStr}) VALUES ({string.Join(",", proNames4All.Select(t => SO.GetParameterName(t)))})";
            //drop sql
            string dropql = $"DROP TABLE {tempTableName}";
            //创建下会话级的表，insert into distTable(pros) select ....
            string createtempsql = $"CREATE GLOBAL TEMPORARY  TABLE {tempTableName} ON COMMIT DELETE ROWS AS  SELECT {insertProsStr}  FROM {destinationTableName}  where 1=2";
            // Same three-step block as the dictionary overload, but the final insert copies every
            // model column instead of update plus key columns.
            string updatesql = $"BEGIN UPDATE {destinationTableName} T SET ({ proInsertSetStr})= (SELECT { proSetStr} FROM {tempTableName} TMP WHERE { relationStr}) WHERE EXISTS (SELECT 1 FROM {tempTableName} TMP WHERE { relationStr});DELETE FROM {tempTableName} TMP  WHERE EXISTS (  SELECT 1 FROM {destinationTableName} T WHERE { relationStr});INSERT INTO {destinationTableName} T ({string.Join(",", proNames4All.Select(t => "T." + t.ToUpper()))}) SELECT {string.Join(",", proNames4All.Select(t => "TMP." + t.ToUpper()))} FROM {tempTableName} TMP; END;";
            return this.BatchOperate(destinationTableName, dropql, createtempsql, insertSql, updatesql, dt, onRelations != null) > 0;
        }

        /// <summary>
        /// Deletes target rows whose key columns match any model in the list. Matches are staged in
        /// the temporary table and removed with a single DELETE ... WHERE EXISTS.
        /// </summary>
        public override int BatchDelete<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null)
        {
            if (string.IsNullOrEmpty(destinationTableName))
            {
                TableAttribute attr = typeof(T).GetCustomAttribute<TableAttribute>();
                if (attr != null)
                {
                    destinationTableName = attr.Name;
                }
                else
                {
                    destinationTableName = typeof(T).Name.Replace("EN", "");
                }
            }

            // Upper-casing makes the temporary table name and the SQL use the dictionary's
            // spelling of the table name.
            destinationTableName = destinationTableName.ToUpper();

            var dt = modelList.ListToTable();
            var onKeys = GetOnRelations(onRelations);
            //剔除多余的字段
            for (int i = dt.Columns.Count - 1; i > -1; i--)
            {
                // Only key columns remain, so exactly those are bound in the array insert.
                if (!onKeys.Exists(t => t == dt.Columns[i].ColumnName))
                {
                    dt.Columns.RemoveAt(i);
                }
            }
            // Keys [ID] give "T.ID = TMP.ID"; only the TMP side is upper-cased.
            string proSetStr = string.Join(" AND ", onKeys.Select(t => $"T.{t} = TMP.{t.ToUpper()}"));
            var tempTableName = "TEMP_" + destinationTableName;
            var insertProsStr = string.Join(",", onKeys.Select(t => t.ToUpper()));

            //插入sql
            var insertSql = $"INSERT INTO {(onRelations != null ? tempTableName : destinationTableName)} ({insertProsStr}) VALUES ({string.Join(",", onKeys.Select(t => SO.GetParameterName(t)))})";
            //drop sql
            string dropql = $"DROP TABLE {tempTableName}";
            //创建下会话级的表，insert into distTable(pros) select ....
            string createtempsql = $"CREATE GLOBAL TEMPORARY  TABLE {tempTableName} ON COMMIT DELETE ROWS AS  SELECT *  FROM {destinationTableName}  where 1=2";
            string deletesql = $"DELETE FROM {destinationTableName} T WHERE EXISTS (SELECT 1  FROM {tempTableName} TMP  WHERE {proSetStr.ToString()})";
            // Staging is always used here. The returned number is how many rows were staged, not
            // how many were deleted.
            return this.BatchOperate(destinationTableName, dropql, createtempsql, insertSql, deletesql, dt, true);
        }

        /// <summary>
        /// Deletes target rows by a list of id values staged in TEMP_ plus the table name; idColumn
        /// defaults to "ID".
        /// </summary>
        public override int BatchDelete(IEnumerable<object> ids, string destinationTableName, string idColumn = "ID")
        {

            // Only the columns of the returned DataTable are used here, to get the id column's
            // database spelling.
            var dt = CreateTable(destinationTableName).GetData("1=2");
            for (int i = dt.Columns.Count - 1; i > -1; i--)
            {
                // Keeps only the column whose name equals idColumn ignoring case. If none matches,
                // the row assignment below throws.
                if (!string.Equals(dt.Columns[i].ColumnName, idColumn, StringComparison.OrdinalIgnoreCase))
                {
                    dt.Columns.RemoveAt(i);
                }
            }
            foreach (var id in ids)
            {
                var dr = dt.NewRow();
                // DataTable column lookup falls back to a case-insensitive match, so "id" finds a
                // column stored as "ID".
                dr[idColumn] = id;
                dt.Rows.Add(dr);
            }

            dt.AcceptChanges();

            var tempTableName = "TEMP_" + destinationTableName;
            //插入sql
            string insertSql = $"INSERT INTO {tempTableName} ({idColumn}) VALUES ({SO.GetParameterName(idColumn)})";
            //drop sql
            string dropql = $"DROP TABLE {tempTableName}";
            //创建下会话级的表，insert into distTable(pros) select ....
            string createtempsql = $"CREATE GLOBAL TEMPORARY  TABLE {tempTableName} ON COMMIT DELETE ROWS AS  SELECT {idColumn}  FROM {destinationTableName}  where 1=2";
            // An empty ids list leaves no rows; the first-value lookup in BatchOperate then
            // throws, which turns into a return of 0.
            string deletesql = $"DELETE FROM {destinationTableName} T WHERE EXISTS (SELECT 1  FROM {tempTableName} TMP  WHERE T.{idColumn}=TMP.{idColumn})";
            return this.BatchOperate(destinationTableName, dropql, createtempsql, insertSql, deletesql, dt, true);
        }

        /// <summary>
        /// Runs on its own connection and transaction instead of a shared helper connection. Order:
        /// create the temporary table if staging is used, array-insert all rows, run the follow-up
        /// SQL, and finally drop the temporary table and commit. Returns the insert's row count, or
        /// 0 after any error.
        /// </summary>
        private int BatchOperate(string destinationTableName, string dropql, string createtempsql, string insertSql, string updatesql, DataTable dt, bool onRelations)
        {
            using (OracleConnection dbConnection = new OracleConnection(this.SO.ConnectString))
            {
                OracleTransaction dbTransaction = null;
                using (OracleCommand dbCommand = new OracleCommand())
                {
                    try
                    {
                        dbConnection.Open();
                        dbTransaction = dbConnection.BeginTransaction();
                        dbCommand.Connection = dbConnection;
                        if (onRelations)
                        {
                            // Creation errors are only logged, so a TEMP_ table that already
                            // exists is reused and the batch continues.
                            try
                            {
                                dbCommand.CommandText = createtempsql;
                                dbCommand.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                System.Diagnostics.Trace.TraceError(e.ToString());
                            }
                        }
                        dbCommand.CommandText = insertSql;
                        // One execution binds all rows: each parameter's Value is an array whose
                        // length equals the row count.
                        dbCommand.ArrayBindCount = dt.Rows.Count;
                        // Parameters are added in DataTable column order, which has to match the
                        // VALUES placeholder order in insertSql.
                        foreach (var column in dt.Columns)
                        {
                            var valuelist = new List<object>();
                            foreach (DataRow dr in dt.Rows)
                            {
                                valuelist.Add(dr[((DataColumn)column).ColumnName]);
                            }

                            // The Oracle type comes from the first row's value only. DBNull is a
                            // class, not a value type, so a null first value makes the whole
                            // column Clob.
                            OracleParameter oracleParameter = new OracleParameter(this.SO.GetParameterName(((DataColumn)column).ColumnName), GetOracleDBType(valuelist.First().GetType()));
                            oracleParameter.Value = valuelist.ToArray();
                            dbCommand.Parameters.Add(oracleParameter);
                        }
                        // With staging, ON COMMIT DELETE ROWS keeps these rows only until the
                        // transaction commits, so updatesql must run before the commit.
                        var row = dbCommand.ExecuteNonQuery();
                        if (onRelations)
                        {
                            using (var command = new OracleCommand() { Connection = dbConnection })
                            {
                                // Allows the merge up to 300 seconds, since it scans both the
                                // target and the staged rows.
                                command.CommandTimeout = 300;
                                command.CommandText = updatesql;
                                using (var adapter = this.SO.GetDataAdapter())
                                {
                                    using (DataSet dataSet = new DataSet())
                                    {
                                        adapter.SelectCommand = command;
                                        // Fill is only used to execute the PL/SQL block; the
                                        // DataSet it fills is discarded.
                                        adapter.Fill(dataSet, "newtable");
                                        return row;
                                    }
                                }
                            }
                        }
                        return row;
                    }
                    catch (Exception ex)
                    {
                        if (dbTransaction != null)
                        {
                            // Rollback discards the staged rows and any partial merge. The error
                            // log records the follow-up SQL text, not the insert.
                            dbTransaction.Rollback();
                        }
                        System.Diagnostics.Trace.TraceError("BatchUpdate:{0}表失败,原因:{1},\r\n SQL:{2}", destinationTableName, ex.Message + ex.StackTrace, updatesql);
                        return 0;
                    }
                    finally
                    {
                        try
                        {
                            using (OracleCommand dbCmd = new OracleCommand() { Connection = dbConnection })
                            {
                                dbCmd.CommandText = dropql;
                                // Dropping the temporary table is DDL, which Oracle surrounds with
                                // an implicit commit. Drop errors are ignored, so a table that
                                // stays behind is reused by the next call.
                                dbCmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // After a rollback the transaction no longer has a connection, so Commit
                        // runs only on the success path.
                        if (dbTransaction?.Connection != null)
                        {
                            dbTransaction?.Commit();
                            dbTransaction?.Dispose();
                        }
                        dbConnection.Close();
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Maps a .NET type to a bind type: string to NVarchar2, DateTime to Date, any other value
        /// type such as int, bool or Guid to Decimal, and any other reference type to Clob.
        /// </summary>
        private OracleDbType GetOracleDBType(Type type)
        {
            if (type == typeof(string)) return OracleDbType.NVarchar2;
            else if (type == typeof(DateTime)) return OracleDbType.Date;
            else if (type.IsValueType) return OracleDbType.Decimal;
            else return OracleDbType.Clob;
        }

        /// <summary>
        /// Turns a property-selecting expression into column names. A property with [Column] uses
        /// that name; otherwise the property name is used. A null expression gives an empty list,
        /// which the batch methods treat as "no keys".
        /// </summary>
        private static List<string> GetOnRelations<T>(Expression<Func<T, object>> onRelations)
        {
            var onKeys = new List<string>();
            if (onRelations != null)
            {
                var propertyInfos = GetPropertyInfos(onRelations);
                foreach (var info in propertyInfos)
                {
                    PropertyInfo p = typeof(T).GetProperty(info.Name);
                    ColumnAttribute attr = p.GetCustomAttribute<ColumnAttribute>();
                    if (attr != null)
                    {
                        onKeys.Add(attr.Name);
                    }
                    else
                    {
                        onKeys.Add(p.Name);
                    }
                }
            }
            return onKeys;
        }
    }
}
