/*
 * Implements the PostgreSQL form of BaseDB. It builds an Npgsql connection string, reads table,
 * view and column metadata from the system catalogs with per-instance caches, writes table and
 * column comments, and performs bulk upserts. Init must run before anything else, because it
 * stores the connection fields and creates the two NpgSQLHelper instances held in SO and so1.
 * Metadata reads and comment updates go through so1. Bulk upserts load rows into a DataTable and
 * stream them with binary COPY, either straight into the destination or into a temporary table.
 * BatchOperate then merges that temporary table into the destination.
 */
using SCADA.CommonLib.Data.DIL.NpgSQL;
using SCADA.CommonLib.Data.DIL.NpgSql;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SCADA.CommonLib.Data.DIL.NpgSql
{
   public class NpgSQLDB : BaseDB
    {

        /// <summary>
        /// Init must come first so the helpers exist. DatabaseInfo is the raw server string and
        /// database joined by a backslash, e.g. "dbhost:5433\scada".
        /// </summary>
        public NpgSQLDB(string server,string database, string username, string password)
        {
            Init(server,database, username, password);
            this.DatabaseInfo = server + "\\" + database;
        }
        /// <summary>
        /// Asks the server for CURRENT_TIMESTAMP through so1. Any exception, including a result
        /// that cannot be cast to DateTime?, is swallowed and returned as null, so callers must
        /// treat null as failure.
        /// </summary>
        public override DateTime? GetDate()
        {
            try
            {
                return (DateTime?)so1.ExecuteScalar("select CURRENT_TIMESTAMP");
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// The fields are set before the helpers are built because GetCnn reads ServerName and the
        /// three underscore fields. Each helper receives its own copy of the resulting connection
        /// string.
        /// </summary>
        public override void Init(string serverName, string dataBaseName, string dataBaseUserName, string dataBasePassWord)
        {
            this.ServerName = serverName;
            this._dataBaseName = dataBaseName;
            this._DataBaseUserName = dataBaseUserName;
            this._DataBasePassWord = dataBasePassWord;

            SO = new NpgSQLHelper(GetCnn());
            so1 = new NpgSQLHelper(GetCnn());
            DatabaseType = DatabaseType.NpgSql;
        }
        /// <summary>
        /// Splits ServerName at colons: the first part is the host and the second, if present, is
        /// the port, otherwise 5432. "dbhost:5433" gives HOST=dbhost;PORT=5433, "dbhost" gives
        /// PORT=5432, and any part after the second is ignored.
        /// </summary>
        protected override string GetCnn()
        {
            var serverInfos = ServerName.Split(':');
            var serverIP = serverInfos[0];
            string serverPort = "5432";
            if (serverInfos.Length >= 2)
            {
                serverPort = serverInfos[1];
            }
            return $"HOST={serverIP};PORT={serverPort};DATABASE={ _dataBaseName};USER ID={_DataBaseUserName};PASSWORD={_DataBasePassWord};";
        }
        /// <summary>
        /// Stored procedure parameters are not read for this database; a new empty list is returned
        /// on every call.
        /// </summary>
        internal override List<ProduceParameterInfo> GetProduceParameters()
        {
            return new List<ProduceParameterInfo>();
        }

        /// <summary>
        /// Stored procedures are likewise not read; a new empty list is returned on every call.
        /// </summary>
        internal override List<ProduceInfo> GetProduces()
        {
            return new List<ProduceInfo>();
        }
        /// <summary>
        /// Cache of column metadata for all public-schema tables, filled by the first
        /// GetTableColumns call and kept for the life of this instance, so later schema changes
        /// stay invisible to it. BatchOperate also reads it.
        /// </summary>
        private List<ColumnInfo> TableColumns { get; set; } = null;
        public override List<ColumnInfo> GetTableColumns()
        {
            if (TableColumns == null)
            {
                // attnum > 0 drops system columns and the outer join keeps columns that have no
                // comment. is_nullable comes back as 1 or 0, and lengthvar is atttypmod, e.g. 24
                // for varchar(20), since PostgreSQL stores the declared length plus 4.
                string sql = @"SELECT           
                               a.attname AS COLUMN_NAME,  
                               t.typname AS DATA_TYPE, 
                               a.attlen AS length,  
                               a.atttypmod AS lengthvar,  
                               case when a.attnotnull = true then 0  else 1 end AS is_nullable,  
                         			 c.relname as TABLE_NAME,  
                               b.description AS column_description  
                          FROM pg_class c,  
                               pg_attribute a  
                               LEFT OUTER JOIN pg_description b ON a.attrelid = b.objoid AND a.attnum = b.objsubid,  
                               pg_type t  
                         WHERE c.relname in (select tablename from pg_tables where schemaname = 'public')  
                               and a.attnum > 0  
                               and a.attrelid = c.oid  
                               and a.atttypid = t.oid 
                         ORDER BY a.attnum ";
                var dt = so1.ReadDataTable(sql);
                TableColumns = dt?.DtToList<ColumnInfo>();
            }

            // Copies into a new list so a caller that adds or removes items leaves the cache
            // intact; the ColumnInfo objects themselves are shared.
            return (from t in TableColumns
                    select t).ToList();
        }
        /// <summary>
        /// Unlike the parameterless overload, this one skips the cache and queries every time. The
        /// name is bound to :tableName, and a null name is sent as an empty string rather than as a
        /// null parameter.
        /// </summary>
        public override List<ColumnInfo> GetTableColumns(string tableName)
        {
                string sql = @"SELECT           
                               a.attname AS COLUMN_NAME,  
                               t.typname AS DATA_TYPE, 
                               a.attlen AS length,  
                               a.atttypmod AS lengthvar,  
                               case when a.attnotnull = true then 0  else 1 end AS is_nullable,  
                         			 c.relname as TABLE_NAME,  
                               b.description AS column_description  
                          FROM pg_class c,  
                               pg_attribute a  
                               LEFT OUTER JOIN pg_description b ON a.attrelid = b.objoid AND a.attnum = b.objsubid,  
                               pg_type t  
                         WHERE c.relname in (select tablename from pg_tables where schemaname = 'public')  
                               and a.attnum > 0  
                               and a.attrelid = c.oid  
                               and a.atttypid = t.oid 
                               and c.relname=:tableName     
                         ORDER BY a.attnum ";
                var dt = so1.ReadDataTable(sql, new Npgsql.NpgsqlParameter("tableName", tableName ?? string.Empty));
                return dt?.DtToList<ColumnInfo>();
        }

        /// <summary>
        /// Cache of public tables with their descriptions, filled on the first GetTables call.
        /// </summary>
        private List<TableInfo> Tables { get; set; } = null;

        public override List<TableInfo> GetTables()
        {
            if (Tables == null)
            {
                // objsubid = 0 picks the comment on the table itself rather than on one of its
                // columns. Both joins are outer, so a table without a comment still appears with a
                // null description.
                string sql = @"select a.tablename as name,b.description as description  from ( select tablename,pg_class.oid from pg_tables left  join pg_class on pg_tables.tablename = pg_class.relname where pg_tables.schemaname = 'public' )  as a left join (select * from  pg_description where objsubid = 0) as b  on  a.oid = b.objoid " ;
                var dt = so1.ReadDataTable(sql);
                Tables = dt?.DtToList<TableInfo>();
            }

            // Rows with an empty name are dropped on every call; the cache still holds them.
            return (from t in Tables
                    where !string.IsNullOrEmpty(t.Name)
                    select t).ToList();
        }

        /// <summary>
        /// Cache of column metadata for all public-schema views, filled on the first GetViewColumns
        /// call.
        /// </summary>
        private List<ColumnInfo> ViewColumns { get; set; } = null;
        public override List<ColumnInfo> GetViewColumns()
        {
            if (ViewColumns == null)
            {
                // Same catalog join as the table-column query, but the relations come from
                // pg_views instead of pg_tables.
                string sql = @"SELECT            
                               a.attname AS COLUMN_NAME,
                               t.typname AS DATA_TYPE, 
                               a.attlen AS length, 
                               a.atttypmod AS lengthvar,  
                               case when a.attnotnull = true then 0  else 1 end AS is_nullable, 
                        			 c.relname as TABLE_NAME,  
                               b.description AS column_description 
                          FROM pg_class c,  
                               pg_attribute a  
                               LEFT OUTER JOIN pg_description b ON a.attrelid = b.objoid AND a.attnum = b.objsubid,  
                               pg_type t  
                         WHERE c.relname in (select viewname from pg_views where schemaname='public') 
                               and a.attnum > 0  
                               and a.attrelid = c.oid  
                               and a.atttypid = t.oid 
                         ORDER BY a.attnum ";
                var dt = so1.ReadDataTable(sql);
                ViewColumns = dt.DtToList<ColumnInfo>();
            }

            // Filters on ColumnName and returns a new list, leaving the cache unchanged.
            return (from t in ViewColumns
                    where !string.IsNullOrEmpty(t.ColumnName)
                    select t).ToList();
        }
        /// <summary>
        /// Not cached; the view name is bound to :viewName, with null sent as an empty string.
        /// </summary>
        public override List<ColumnInfo> GetViewColumns(string viewName)
        {
            string sql = @"SELECT            
                               a.attname AS COLUMN_NAME,
                               t.typname AS DATA_TYPE, 
                               a.attlen AS length, 
                               a.atttypmod AS lengthvar,  
                               case when a.attnotnull = true then 0  else 1 end AS is_nullable, 
                        			 c.relname as TABLE_NAME,  
                               b.description AS column_description 
                          FROM pg_class c,  
                               pg_attribute a  
                               LEFT OUTER JOIN pg_description b ON a.attrelid = b.objoid AND a.attnum = b.objsubid,  
                               pg_type t  
                         WHERE c.relname in (select viewname from pg_views where schemaname='public') 
                               and a.attnum > 0  
                               and a.attrelid = c.oid  
                               and a.atttypid = t.oid 
                               and c.relname=:viewName  
                         ORDER BY a.attnum ";
            var dt = so1.ReadDataTable(sql, new Npgsql.NpgsqlParameter("viewName", viewName ?? string.Empty));
            return dt.DtToList<ColumnInfo>();
        }
        /// <summary>
        /// Cache of public views with their descriptions, filled on the first GetViews call.
        /// </summary>
        private List<TableInfo> Views { get; set; } = null;

        public override List<TableInfo> GetViews()
        {
            if (Views == null)
            {
                // Same shape as the table query: outer joins keep views without a comment, and
                // objsubid = 0 selects the view-level comment.
                string sql = @"select a.viewname as name,b.description as description  from ( select viewname, pg_class.oid from pg_views left  join pg_class on pg_views.viewname = pg_class.relname where pg_views.schemaname = 'public' ) as a left join (select * from  pg_description where objsubid = 0) as b  on  a.oid = b.objoid ";
                var dt = so1.ReadDataTable(sql);
                Views = dt.DtToList<TableInfo>();
            }

            return (from t in Views
                    where !string.IsNullOrEmpty(t.Name)
                    select t).ToList();
        }
        /// <summary>
        /// The table name is double-quoted by QuoteIdentifier, so it is matched case-sensitively.
        /// The comment has each single quote doubled, so it's becomes 'it''s', and a null comment
        /// becomes the literal ''. Failures come back in ExecuteResult with the full exception text
        /// instead of being thrown.
        /// </summary>
        public override ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            try
            {
                so1.ExecuteNonQuery("COMMENT ON TABLE  " + QuoteIdentifier(tableName) + " IS '" + comment?.Replace("'", "''") + "'");
                return new ExecuteResult()
                {
                    IsSucceed = true
                };
            }
            catch (Exception ex)
            {
                return new ExecuteResult()
                {
                    IsSucceed = false,
                    ErrorMessage =ex.ToString()
                };
            }
        }
        /// <summary>
        /// For table Pump and column Flow this runs COMMENT ON COLUMN "Pump"."Flow" IS '...', with
        /// the same quoting rules and the same error handling as UpdateTableComment.
        /// </summary>
        public override ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            try
            {
                so1.ExecuteNonQuery("COMMENT ON COLUMN  " + QuoteIdentifier(tableName) + "."+ QuoteIdentifier(columnName)+ " IS '" + comment?.Replace("'", "''") + "'");
                return new ExecuteResult()
                {
                    IsSucceed = true
                };
            }
            catch (Exception ex)
            {
                return new ExecuteResult()
                {
                    IsSucceed = false,
                    ErrorMessage = ex.ToString()
                };
            }
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any embedded double quote, so a"b becomes
        /// "a""b" and null becomes "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Uses "ID" as the key column name when none is given.
        /// </summary>
        public override BaseTable CreateTable(string tableName)
        {
            return new NpgSQLTable("ID", this, tableName);
        }

        public override BaseTable CreateTable(string id, string tableName)
        {
            return new NpgSQLTable(id, this, tableName);
        }



        /// <summary>
        /// Upserts rows given as column-to-value dictionaries. The column set comes from the first
        /// dictionary only. A later dictionary with a key not in that set makes the DataRow
        /// assignment throw, and that happens before BatchOperate, so the exception reaches the
        /// caller.
        /// </summary>
        public override bool BatchUpdateOrInsert(string destinationTableName, List<Dictionary<string, object>> values,
         IEnumerable<string> onRelations, IEnumerable<string> updateFileds = null)
        {
            // An empty table name or an empty list is logged and returns false without touching
            // the database.
            if (string.IsNullOrEmpty(destinationTableName))
            {
                System.Diagnostics.Trace.TraceError($"BatchUpdateOrInsert,目标表不能为空");
                return false;
            }
            if (values == null || values.Count <= 0)
            {
                System.Diagnostics.Trace.TraceError($"BatchUpdateOrInsert,键值对集合不能为空");
                return false;
            }

            // Every column is typed object; each value is converted to the destination column's
            // type later, in BatchOperate.
            DataTable dt = new DataTable();
            foreach (var item in values.First())
            {
                dt.Columns.Add(item.Key, typeof(object));
            }
            foreach (var item in values)
            {
                DataRow dr = dt.NewRow();
                foreach (var item1 in item.Keys)
                {
                    dr[item1] = item[item1];
                }
                dt.Rows.Add(dr);
            }
            dt.AcceptChanges();
            List<string> updateColumns = new List<string>();
            // When updateFileds is null, every column, the relation columns included, goes into
            // the SET list.
            if (updateFileds != null)
            {
                updateColumns = updateFileds.ToList();
            }
            else
            {
                updateColumns = DataTableHelper.GetAllColumnName(dt);
            }
            List<string> onRelationFileds = onRelations != null ? onRelations.ToList() : new List<string>();
            // This full column list is used three times: for the temporary table's columns, the
            // COPY column list and the final INSERT column list.
            var conditionFileds = DataTableHelper.GetAllColumnName(dt);

            // For update columns Value and Time this yields Value=Tmp.Value,Time=Tmp.Time, with
            // each name passed through SO.GetFiledName.
            var setExpression = string.Join(",", updateColumns.Select(t => SO.GetFiledName(t) + "=Tmp." + SO.GetFiledName(t)));
            // For relations TagId and Time on table Data this yields Data.TagId = Tmp.TagId AND
            // Data.Time = Tmp.Time, with the names passed through SO.GetFiledName.
            var filterStr = string.Join(" AND ", onRelationFileds.Select(t => string.Format("{1}.{0} = Tmp.{0}", SO.GetFiledName(t), SO.GetFiledName(destinationTableName))));

            string tempTableName = $"Temp_{destinationTableName}";

            // where 1=2 copies the chosen columns and their types from the destination without
            // copying any row.
            string createtempsql = string.Format(@"CREATE TEMPORARY TABLE {0} as (select {2} from {1} where 1=2)", SO.GetFiledName(tempTableName), SO.GetFiledName(destinationTableName), string.Join(",", conditionFileds.Select(t => SO.GetFiledName(t))));

            // Matching destination rows are updated first. The matched rows are then deleted from
            // the temporary table, so only unmatched rows remain to be inserted as new rows.
            // Finally the temporary table is dropped. Moving the DELETE after the INSERT would
            // insert the updated rows a second time.
            string updatesql = string.Format(@"UPDATE {1} SET {0} FROM {2} Tmp where {3}; DELETE FROM {2} Tmp USING {1} WHERE {3}; INSERT INTO {1} ({4}) SELECT {4} FROM {2} Tmp; DROP TABLE {2}; ", setExpression, SO.GetFiledName(destinationTableName), SO.GetFiledName(tempTableName), filterStr.ToString(), string.Join(",", conditionFileds.Select(t => SO.GetFiledName(t))));
            // With relations, rows are copied into the temporary table for merging. Without them
            // they go straight into the destination, and createtempsql and updatesql are never
            // run.
            var copySql = $"COPY {SO.GetFiledName(onRelations != null ? tempTableName : destinationTableName)} ( " + string.Join(",", conditionFileds.Select(t => SO.GetFiledName(t))) + " ) FROM STDIN (FORMAT BINARY)";
            // BatchOperate returns 0 on failure, so true means the write reported at least one
            // row.
            return BatchOperate(destinationTableName, tempTableName, createtempsql, copySql, updatesql, dt, onRelations != null) > 0;
        }
        /// <summary>
        /// The table name comes from the argument, else from T's TableAttribute, else from T's type
        /// name with every "EN" removed (PumpEN becomes Pump). Both selectors are turned into
        /// column names by GetOnRelations.
        /// </summary>
        public override bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations = null, string destinationTableName = null, Expression<Func<T, object>> updateProperts = null)
        {
            string tempTableName;
            if (string.IsNullOrEmpty(destinationTableName))
            {
                TableAttribute tableAttribute = typeof(T).GetCustomAttribute<TableAttribute>();
                if (tableAttribute != null)
                {
                    destinationTableName = tableAttribute.Name;
                }
                else
                {
                    destinationTableName = typeof(T).Name.Replace("EN", "");
                }
            }

            List<string> onRelationFileds = GetOnRelations(onRelations);

            DataTable dt;
            List<string> updateColumns = new List<string>();
            // With updateProperts, the DataTable holds only the relation and update columns.
            // Without it, ListToTable supplies every column and all of them become update
            // candidates.
            if (updateProperts != null)
            {
                updateColumns = GetOnRelations(updateProperts);
                dt = DataTableHelper.ListToTable(modelList, onRelationFileds.Concat(updateColumns).ToArray());
            }
            else
            {
                dt = DataTableHelper.ListToTable(modelList);
                updateColumns = DataTableHelper.GetAllColumnName(dt);
            }
            // Key columns are removed from the SET list, so update columns Value and TagId with
            // key TagId leave only Value.
            updateColumns = updateColumns.Except(onRelationFileds).ToList();
            // Update columns first, then any key not already listed, e.g. Value followed by TagId.
            List<string> conditionFileds = updateColumns.Concat(onRelationFileds.Where(t => !updateColumns.Any(p => p == t))).ToList();

            // A listed column missing from the DataTable is added as an empty string column, so
            // the temporary table and the COPY still see every name.
            foreach (var item in conditionFileds)
            {
                if (dt.Columns[item] == null)
                {
                    dt.Columns.Add(item);
                }
            }
            // Re-read from the DataTable so the COPY column list matches the order in which
            // BatchOperate writes each row's values.
            conditionFileds = DataTableHelper.GetAllColumnName(dt);
            var setExpression = string.Join(",", updateColumns.Select(t => SO.GetFiledName(t) + "=Tmp." + SO.GetFiledName(t)));
            var filterStr = string.Join(" AND ", onRelationFileds.Select(t => string.Format("{1}.{0} = Tmp.{0}", SO.GetFiledName(t), SO.GetFiledName(destinationTableName))));

            // The temporary table is named Temp_ plus the destination name.
            tempTableName = $"Temp_{destinationTableName}";

            string createtempsql = string.Format(@"CREATE TEMPORARY TABLE {0} as (select {2} from {1} where 1=2)", SO.GetFiledName(tempTableName), SO.GetFiledName(destinationTableName), string.Join(",", conditionFileds.Select(t => SO.GetFiledName(t))));

            string updatesql = string.Format(@"UPDATE {1} SET {0} FROM {2} Tmp where {3}; DELETE FROM {2} Tmp USING {1} WHERE {3}; INSERT INTO {1} ({4}) SELECT {4} FROM {2} Tmp; DROP TABLE {2}; ", setExpression, SO.GetFiledName(destinationTableName), SO.GetFiledName(tempTableName), filterStr.ToString(), string.Join(",", conditionFileds.Select(t => SO.GetFiledName(t))));
            var copySql = $"COPY {SO.GetFiledName(onRelations != null ? tempTableName : destinationTableName)} ( " + string.Join(",", conditionFileds.Select(t => SO.GetFiledName(t))) + " ) FROM STDIN (FORMAT BINARY)";
            
            // Same merge path and return rule as the dictionary overload.
            return BatchOperate(destinationTableName, tempTableName, createtempsql, copySql, updatesql, dt, onRelations != null) > 0;
        }
        /// <summary>
        /// Opens its own Npgsql connection instead of using so1, because a temporary table exists
        /// only in the session that created it. The COPY and the merge must therefore run on this
        /// same connection. It returns the rows copied, or the merge's affected-row count, or 0
        /// after logging any exception.
        /// </summary>
        private int BatchOperate(string destinationTableName, string tempTableName, string createtempsql, string insertSql, string updatesql, DataTable dt, bool onRelations)
        {
            // Uses the cached column list, matched case-insensitively to the destination, so each
            // value can be converted to the server column type that binary COPY requires.
            List<ColumnInfo> columnInfos = GetTableColumns().Where(t => t.TableName.Equals(destinationTableName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            using (var connection = new Npgsql.NpgsqlConnection(GetCnn()))
            {
                using (var cmd = new Npgsql.NpgsqlCommand("", connection))
                {
                    try
                    {
                        connection.Open();
                        // The temporary table is created before the transaction starts.
                        if (onRelations)
                        {
                            cmd.CommandText = createtempsql;
                            cmd.ExecuteNonQuery();
                        }
                        var transaction = connection.BeginTransaction();



                        // Values are written in DataTable column order, which is the order of the
                        // COPY column list built by the callers.
                        using (var writer = connection.BeginBinaryImport(insertSql))
                        {
                            foreach (DataRow r in dt.Rows)
                            {
                                var fieldCount = 0;
                                writer.StartRow();
                                foreach (DataColumn col in dt.Columns)
                                {
                                    fieldCount++;
                                    // When no metadata matches the column name, Find returns null
                                    // and ConvertValue receives null as the column info.
                                    object v = DataConverter.ConvertValue(r[col], columnInfos.Find(t => t.ColumnName.Equals(col.ColumnName, StringComparison.OrdinalIgnoreCase)));
                                    writer.Write(v);
                                }
                                if (fieldCount != dt.Columns.Count)
                                {
                                    throw new Exception("列数不匹配");
                                }
                            }
                            // Complete ends the COPY; disposing the writer without calling it
                            // cancels the import.
                            writer.Complete();
                        }
                        // Without relations the rows are copied straight into the table and all count.
                        var result = onRelations ? 0 : dt.Rows.Count;
                        if (onRelations)
                        {
                            // The merge may touch many rows, so its timeout is raised to 300
                            // seconds.
                            cmd.CommandTimeout = 300;
                            cmd.CommandText = updatesql;
                            result = cmd.ExecuteNonQuery();
                        }
                        // The commit covers both the COPY and the merge script.
                        transaction.Commit();
                        return result;
                    }
                    catch (Exception ex)
                    {
                        // The log records the table, the message with its stack trace, and the
                        // merge SQL, which is logged even when the failure came from the COPY.
                        System.Diagnostics.Trace.TraceError("BatchUpdate:{0}表失败,原因:{1},\r\n SQL:{2}", destinationTableName, ex.Message + ex.StackTrace, updatesql);
                        return 0;
                    }
                    finally
                    {
                        // Runs on success and on failure alike; the using blocks then dispose the
                        // command and the connection.
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Maps each property found by GetPropertyInfos in the selector to a column name. The
        /// ColumnAttribute name is used when present, otherwise the property name. A null selector
        /// gives an empty list.
        /// </summary>
        private static List<string> GetOnRelations<T>(Expression<Func<T, object>> onRelations)
        {
            List<string> onRelationFileds = new List<string>();
            if (onRelations != null)
            {
                var propertyInfos = GetPropertyInfos(onRelations);
                foreach (var item in propertyInfos)
                {
                    var currentProp = typeof(T).GetProperty(item.Name);
                    ColumnAttribute columnAttribute = currentProp.GetCustomAttribute<ColumnAttribute>();
                    if (columnAttribute != null)
                    {
                        onRelationFileds.Add(columnAttribute.Name);
                    }
                    else
                    {
                        onRelationFileds.Add(currentProp.Name);
                    }
                }
            }
            return onRelationFileds;
        }


    }
}
