/*
 * Implements the SQLite variant of the database layer: it builds a file-based connection string,
 * reads table and view names from sqlite_master and their columns from empty queries, and writes
 * comments into two bookkeeping tables. Table, view and column lists are cached in private
 * properties after their first read, so later schema changes are not seen by the same instance.
 * Batch upserts accept dictionaries or model objects; when key columns are given they first update
 * matching rows through Update, then load all rows into a temporary table inside one transaction,
 * remove the ones already in the target and insert the rest. Batch deletes turn models or ids into
 * per-row filters handed to a SqliteTable.
 */
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using Npgsql;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SCADA.CommonLib.Data.DIL.Sqlite
{
    public class SQLiteDB : BaseDB
    {
        /// <summary>
        /// Returns the local clock of this process rather than a time read from the database.
        /// </summary>
        public override DateTime? GetDate()
        {
            return DateTime.Now;    
        }
        /// <summary>
        /// SQLLite
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="fileName"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public SQLiteDB(string folderPath, string fileName, string username = null, string password = null) : base()
        {
            // Init sets ServerName and the file name before creating the helper, because GetCnn
            // reads both; SO is therefore bound to this file.
            this.Init(folderPath, fileName, username, password);
            DatabaseInfo = fileName;
            DatabaseType = DatabaseType.Sqlite;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="floderPath"></param>
        /// <param name="fileName"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public override void Init(string floderPath, string fileName, string username, string password)
        {
            // ServerName holds the folder path here, not a server name; GetCnn joins it with the
            // file name.
            this.ServerName = floderPath;
            this._dataBaseName = fileName;            
            SO = new SQLiteHelper(this.GetCnn());
            DatabaseInfo = fileName;
        }

        /// <summary>
        /// 自动生成连接字符串
        /// </summary>
        /// <returns>连接字符串</returns>
        protected override string GetCnn()
        {
            // The path separator follows the host: on Unix a folder /data and file scada.db give
            // Data Source=/data/scada.db, while elsewhere C:\db and scada.db give Data
            // Source=C:\db\scada.db.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return "Data Source=" + ServerName + "/" + this._dataBaseName;
            }
            else
            {
                return "Data Source=" + ServerName + "\\" + this._dataBaseName;
            }
        }

        /// <summary>
        /// SQLite has no stored procedures, so both procedure queries return empty lists.
        /// </summary>
        internal override List<ProduceParameterInfo> GetProduceParameters()
        {
            return new List<ProduceParameterInfo>();
        }

        internal override List<ProduceInfo> GetProduces()
        {
            return new List<ProduceInfo>();
        }

        /// <summary>
        /// Builds a DataTable with five metadata columns and, for each table, runs a query that
        /// returns only the schema; each result column becomes one row. A column counts as nullable
        /// only when its CLR type is Nullable&lt;T&gt;, and its description is left empty. The rows
        /// are then turned into ColumnInfo objects.
        /// </summary>
        internal List<ColumnInfo> GetViewOrTableColumns(IEnumerable<TableInfo> tables)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("table_name", typeof(string));
            dt.Columns.Add("column_name", typeof(string));
            dt.Columns.Add("column_description", typeof(string));
            dt.Columns.Add("data_type", typeof(string));
            dt.Columns.Add("is_nullable", typeof(bool));
            foreach (var table in tables)
            {
                if (dt == null)
                {
                    using (SqliteDBExtend info = new((SO as SQLiteHelper).ConnectString))
                    {
                        dt = info.ReadDataTable("PRAGMA table_info([" + table.Name + "])");
                    }
                }
                else
                {
                    using (SqliteDBExtend info = new((SO as SQLiteHelper).ConnectString))
                    {
                        // The condition 1<>1 returns zero rows but still fills the column list,
                        // including each column's type.
                        var dsTable = info.ReadDataTable("select * from " + table.Name + " where 1<>1");
                        if (dsTable != null)
                        {
                            foreach (DataColumn dsColumn in dsTable?.Columns)
                            {
                                // Values must follow the order of the five columns added above:
                                // table, column, empty description, type name, nullable flag.
                                dt.Rows.Add(Convert.ToString(table.Name), Convert.ToString(dsColumn.ColumnName), "", Convert.ToString(dsColumn.DataType), dsColumn.DataType.IsGenericType && dsColumn.DataType.GetGenericTypeDefinition().Equals((typeof(Nullable<>))));
                            }
                        }
                    }
                }
            }
            return dt?.DtToList<ColumnInfo>();
        }
        /// <summary>
        /// Cache for GetTableColumns; once filled it is returned as is, even if the tables change
        /// later.
        /// </summary>
        private List<ColumnInfo> TableColumns { get; set; }
        public override List<ColumnInfo> GetTableColumns()
        {
            if (TableColumns == null)
            {
                TableColumns = GetViewOrTableColumns(GetTables());
            }

            return TableColumns;
        }

        private List<TableInfo> Tables { get; set; }
        public override List<TableInfo> GetTables()
        {
            if (Tables == null)
            {
                using (SqliteDBExtend info = new((SO as SQLiteHelper).ConnectString))
                {

                    // sqlite_master holds one row per schema object; Type='table' keeps only
                    // tables, and the Name alias lines up with TableInfo.Name.
                    var dt = info.ReadDataTable("select sqlite_master.Name as Name\r\n                from sqlite_master\r\n                where sqlite_master.Type = 'table'");
                    Tables = dt == null ? null : dt.DtToList<TableInfo>();
                }
            }
            // Entries with an empty name are dropped on every call, not only when the cache is
            // built.
            return Tables.Where(t => !string.IsNullOrEmpty(t.Name)).ToList();
        }


        private List<ColumnInfo> ViewColumns { get; set; }
        public override List<ColumnInfo> GetViewColumns()
        {
            if (ViewColumns == null)
            {
                ViewColumns = GetViewOrTableColumns(GetViews());
            }                


            // The cached list is filtered again on every call, so each caller gets a new list.
            return ViewColumns.Where(t => !string.IsNullOrEmpty(t.ColumnName)).ToList();
        }
        /// <summary>
        /// The per-name overloads bypass the column caches and read the schema again on each call;
        /// a name that matches nothing gives an empty list.
        /// </summary>
        public override List<ColumnInfo> GetViewColumns(string viewName)
        {
            return GetViewOrTableColumns(GetViews().Where(t => t.Name == viewName));
        }
        public override List<ColumnInfo> GetTableColumns(string tableName)
        {
            return GetViewOrTableColumns(GetTables().Where(t => t.Name == tableName));
        }


        private List<TableInfo> Views { get; set; }


        public override List<TableInfo> GetViews()
        {
            if (Views == null)
            {
                using (SqliteDBExtend info = new((SO as SQLiteHelper).ConnectString))
                {
                    var dt = info.ReadDataTable("select sqlite_master.Name as Name\r\n                from sqlite_master \r\n                where sqlite_master.Type = 'view'");
                    // Empty names are removed both when the cache is filled and again on return.
                    Views = dt == null ? null : dt.DtToList<TableInfo>().Where(t => !string.IsNullOrEmpty(t.Name)).ToList();
                }
            }
            return Views.Where(t => !string.IsNullOrEmpty(t.Name)).ToList();
        }

        public override ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            // The table name goes into the WHERE text with each single quote doubled, so a'b
            // becomes a''b; the comment itself goes in as a value through UpdateItem.
            return Update("Sys_Table_Comment", $"TableName_Str='{tableName?.Replace("'", "''")}'", new UpdateItem("Comment_Str", comment));
        }

        public override ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            // Rows in Sys_TableManage are keyed by table and column joined with a dot, so table T1
            // and column C1 select ColumnFullName_Str='T1.C1'.
            return Update("Sys_TableManage", $"ColumnFullName_Str='{tableName?.Replace("'", "''")}.{columnName?.Replace("'", "''")}'", new UpdateItem("ColumnComment_Str", comment));
        }

        /// <summary>
        /// last_insert_rowid() returns the rowid of the latest insert on the same connection; the
        /// value is aliased newid.
        /// </summary>
        protected virtual string GetLastRowIdStr()
        {
            return "select last_insert_rowid() newid";
        }

        public override BaseTable CreateTable(string tableName)
        {
            // Tables created this way use ID as their key column.
            return new SqliteTable("ID", this, tableName);
        }

        public override BaseTable CreateTable(string id, string tableName)
        {
            return new SqliteTable(id, this, tableName);
        }

        /// <summary>
        /// Every dictionary must use the keys of the first one, because only those become DataTable
        /// columns; a row with an extra key fails when it is copied in. Returns false without
        /// touching the database when the table name or the value list is empty.
        /// </summary>
        public override bool BatchUpdateOrInsert(string destinationTableName, List<Dictionary<string, object>> values
            ,IEnumerable<string> onRelations, IEnumerable<string> updateFileds = null)
        {
            if (string.IsNullOrEmpty(destinationTableName))
            {
                Trace.TraceError("BatchUpdateOrInsert,目标表不能为空");
                return false;
            }
            if (values == null || values.Count <= 0)
            {
                Trace.TraceError("BatchUpdateOrInsert,键值对集合不能为空");
                return false;
            }
            DataTable dt = new DataTable();
            foreach (var key in values.First())
            {
                dt.Columns.Add(key.Key, typeof(object));
            }

            foreach (var item in values)
            {
                var newRow = dt.NewRow();
                foreach (var k in item.Keys)
                {
                    newRow[k] = item[k];
                }
                dt.Rows.Add(newRow);
            }
            // AcceptChanges marks every copied row as unchanged.
            dt.AcceptChanges();

            var updateColumns = new List<string>();

            if (updateFileds != null)
            {
                updateColumns = updateFileds.ToList();
            }
            else
            {
                updateColumns = dt.GetAllColumnName();
            }

            var relations = onRelations == null ? new List<string>() : onRelations.ToList();
            var totalColumns = dt.GetAllColumnName();
            // Key columns are only matched, never overwritten: columns A, B and C with onRelations
            // [A] leave B and C to update.
            updateColumns = updateColumns.Except(relations).ToList();//排除同步建

            var sourceColumns = string.Join(",", updateColumns.Select(t => $"TMP.[{t}]"));
            var destinationColumns = string.Join(",", updateColumns.Select(t => $"[{t}]"));
            var sourceConditionColumns = string.Join(" AND ", relations.Select(t => $"T.[{t}] = TMP.[{t}]"));
            // Without key columns the rows go straight into the target; with them a temporary
            // table named Temp_ plus the target name is used.
            var tmpTableName = onRelations == null ? destinationTableName: $"Temp_{destinationTableName}";

            // WHERE 1=2 copies the column layout of the target with no rows.
            string createtempsql = $"CREATE TEMPORARY TABLE {tmpTableName} as SELECT {string.Join(",", totalColumns.Select(t => $"[{t}]"))} FROM [{destinationTableName}]  WHERE 1=2";
           
            var deletesql = "";
            if (onRelations != null && onRelations.Count() >0)
            {
                // The doubled braces survive interpolation as {2}, {3} and {4}, which
                // string.Format below fills with the target, the temporary table and the key join
                // condition; this delete leaves in the temporary table only rows with no match in
                // the target.
                deletesql = $"DELETE FROM {{3}} AS TMP  WHERE EXISTS (  SELECT 1 FROM [{{2}}] AS T WHERE {{4}});";
            }
            // Format arguments: 0 and 1 are the update columns, 2 the target, 3 the temporary
            // table, 4 the key condition, 5 all columns. The statement copies the remaining new
            // rows into the target and drops the temporary table.
            var updatesql = string.Format(deletesql + "INSERT INTO [{2}] AS T ({5}) SELECT {5} FROM [{3}] AS [TMP]; DROP TABLE {3}", destinationColumns, sourceColumns,
                destinationTableName, tmpTableName, sourceConditionColumns, string.Join(",", totalColumns.Select(t => $"[{t}]")));
           
            // SO supplies one parameter name per column, in the same order as the column list, so
            // each row can be bound by column name.
            string insertSql = $"insert into {(onRelations != null && onRelations.Count() > 0 ? tmpTableName : destinationTableName)} ({string.Join(",", totalColumns)}) VALUES ({string.Join(",", totalColumns.Select(t => SO.GetParameterName(t)))})";

            // Existing rows are updated first, outside the transaction DataBaseOprate opens; the
            // later delete then keeps those rows from being inserted a second time.
            if (onRelations != null && onRelations.Count() > 0)
            {
                GetFilterItemAndUpdateItem(dt, updateColumns, relations, out List<UpdateItem[]> fitlerItems, out List<UpdateItem[]> updateItems);
                Update(destinationTableName,fitlerItems,updateItems);
            }
            return DataBaseOprate(destinationTableName,onRelations, dt, createtempsql, updatesql, insertSql);
        }

        /// <summary>
        /// Model form of the same upsert: the table name comes from the Table attribute or, failing
        /// that, from the type name with every EN removed, so DeviceEN becomes Device. Key and
        /// update columns use the Column attribute name where one is present.
        /// </summary>
        public override bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations = null, string destinationTableName = null, Expression<Func<T, object>> updateProperts = null)
        {
            //查找对应的属性名称,属性值，生成Data/ataTable,对数据表中存在的数据库进行更新，不存在的数据则插入
            Dictionary<string, PropertyInfo> relationPropertys = new Dictionary<string, PropertyInfo>();
            if (string.IsNullOrEmpty(destinationTableName))
            {
                TableAttribute tableAttr = typeof(T).GetCustomAttribute<TableAttribute>();
                if (tableAttr != null)
                {
                    destinationTableName = tableAttr.Name;
                }
                else
                {
                    destinationTableName = typeof(T).Name.Replace("EN", "");
                }
            }
            DataTable dt;

            relationPropertys = GetOnRelations(onRelations);
            Dictionary<string, PropertyInfo> updatePropertys = new Dictionary<string, PropertyInfo>();
            if (updateProperts != null)
            {
                updatePropertys = GetOnRelations(updateProperts);
                dt = modelList.ListToTable(relationPropertys.Keys.Concat(updatePropertys.Keys).ToArray());
            }
            else
            {
                // With no update list given, each property whose Column attribute names a column
                // of the built table becomes an update column.
                dt = modelList.ListToTable(relationPropertys.Keys.Concat(updatePropertys.Keys).ToArray());
                var dic = dt.GetAllColumnName().ToDictionary(t => t, t => t);
                foreach (var prop in typeof(T).GetProperties())
                {
                    var column = prop.GetCustomAttribute<ColumnAttribute>();
                    if (column != null)
                    {
                        if (dic.ContainsKey(column.Name))
                        {
                            updatePropertys.Add(column.Name, prop);
                        }
                    }
                }
            }
            var totalColumns = dt.GetAllColumnName();
            // Except compares name and property together, so a key property is removed only when
            // it appears under the same name in both lists.
            updatePropertys = updatePropertys.Except(relationPropertys).ToDictionary(t => t.Key, t => t.Value);//排除同步键
            #region 生成Update语句模板
            var strFilters = string.Join(",", updatePropertys.Select(t => $"TMP.[{t.Key}]"));
            var destFilters = string.Join(",", updatePropertys.Select(t => $"{t.Key}"));

            var sourceConditionColumns = string.Join(" AND ", relationPropertys.Keys.Select(t => $"T.[{t}] = TMP.[{t}]"));
            #endregion

            #region 生成Insert语句模板
            // Unlike the dictionary version, any non-null onRelations routes inserts through the
            // temporary table.
            string insertSql = $"insert into {(onRelations != null ? $"Temp_{destinationTableName}" : destinationTableName)} ({string.Join(",", totalColumns)}) VALUES ({string.Join(",", totalColumns.Select(t => SO.GetParameterName(t)))})";
            #endregion 

            var tmpTableName = onRelations == null ? destinationTableName : $"Temp_{destinationTableName}";
            string createtempsql = $"CREATE TEMPORARY TABLE {tmpTableName} as SELECT {string.Join(",", totalColumns.Select(t => $"[{t}]"))} FROM {destinationTableName}  WHERE 1=2";

            var deletesql = "";
            if (onRelations != null)
            {
                deletesql = $"DELETE FROM {{3}} AS TMP  WHERE EXISTS (  SELECT 1 FROM [{{2}}] AS T WHERE {{4}});";
            }
            var updatesql = string.Format(deletesql+ "INSERT INTO {2} AS T ({5}) SELECT {5} FROM [{3}] AS TMP; DROP TABLE [{3}]"
                , destFilters, strFilters, destinationTableName, tmpTableName, sourceConditionColumns, string.Join(",", totalColumns.Select(t => $"[{t}]")));

            if (onRelations != null)
            {
                GetFilterItemAndUpdateItem(dt, updatePropertys.Keys,relationPropertys.Keys, out List<UpdateItem[]> fitlerItems, out  List<UpdateItem[]> updateItems);
                Update(destinationTableName, fitlerItems, updateItems);
            }
           
            return DataBaseOprate(destinationTableName, relationPropertys.Keys, dt, createtempsql, updatesql, insertSql);
        }

        /// <summary>
        /// Produces two lists in row order: entry i of updateItems holds the new values of row i
        /// and entry i of fitlerItems holds its key values, so Update can pair them by index.
        /// </summary>
        private static void GetFilterItemAndUpdateItem(DataTable dt, IEnumerable<string> updateColumns, IEnumerable<string> inRelationPropertys, out List<UpdateItem[]> fitlerItems, out List<UpdateItem[]> updateItems)
        {
            fitlerItems = new List<UpdateItem[]>();
            updateItems = new List<UpdateItem[]>();

            foreach (DataRow row in dt.Rows)
            {
                var updateItem = new List<UpdateItem>();
                foreach (var item in updateColumns)
                {
                    updateItem.Add(new UpdateItem(item, row[item]));
                }
                updateItems.Add(updateItem.ToArray());

                var filterUpdate = new List<UpdateItem>();
                foreach (var item in inRelationPropertys)
                {
                    filterUpdate.Add(new UpdateItem(item, row[item]));
                }
                fitlerItems.Add(filterUpdate.ToArray());
            }
        }

        /// <summary>
        /// Runs all steps on one new connection and in one transaction: it creates the temporary
        /// table when keys exist, inserts every row with its own parameters, then runs the merge.
        /// Any exception is logged and returns false, and the transaction is then left uncommitted.
        /// </summary>
        bool DataBaseOprate(string destinationTableName,IEnumerable<string> onRelations, DataTable dt, string createtempsql, string updatesql, string insertSql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetCnn()))
            {
                using (SQLiteCommand cmd = new SQLiteCommand("", conn))
                {
                    SQLiteTransaction trans = null;
                    Stopwatch time = new Stopwatch();
                    time.Start();
                    try
                    {
                        conn.Open();
                        trans = conn.BeginTransaction();
                        cmd.Transaction = trans;

                        // 1、 将所有数据导入临时表(插入)
                        if (onRelations != null && onRelations.Count() > 0)
                        {
                            cmd.CommandText = createtempsql;
                            cmd.ExecuteNonQuery();
                        }

                        cmd.CommandText = insertSql;
                        foreach (DataRow row in dt.Rows)
                        {
                            foreach (DataColumn columns in dt.Columns)
                            {
                                // Parameters are added per row and cleared after execution, so
                                // each insert binds only that row's values.
                                cmd.Parameters.Add(SO.GetDBParameter(columns.ColumnName, row[columns.ColumnName]));
                            }
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                           

                        if (onRelations != null && onRelations.Count()>0)
                        {
                            // The merge step can run long on large batches, so it gets a
                            // 300-second timeout.
                            cmd.CommandTimeout = 300;
                            cmd.CommandText = updatesql;
                            cmd.ExecuteNonQuery();
                        }

                        trans?.Commit();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("BatchUpdate:{0}表失败,原因:{1}", destinationTableName, ex.Message + ex.StackTrace);

                        return false;
                    }
                    finally
                    {
                        time.Stop();
                        
                        conn.Close();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each model becomes one filter array holding its key values, read by reflection and keyed
        /// by column name; all filters go to a single Delete and its affected row count is
        /// returned.
        /// </summary>
        public override int BatchDelete<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null)
        {
            if (string.IsNullOrEmpty(destinationTableName))
            {
                TableAttribute tableAttr = typeof(T).GetCustomAttribute<TableAttribute>();
                if (tableAttr != null)
                {
                    destinationTableName = tableAttr.Name;
                }
                else
                {
                    destinationTableName = typeof(T).Name.Replace("EN", "");
                }
            }

            var table = CreateTable(destinationTableName);
            var filters = new List<UpdateItem[]>();

            var relationPropertys = GetOnRelations(onRelations);

            foreach (var item in modelList)
            {
                var filter = new UpdateItem[relationPropertys.Count];
                int index = 0;
                foreach (var prop in relationPropertys)
                {
                    filter[index++] = new UpdateItem(prop.Key, prop.Value.GetValue(item));
                }
                filters.Add(filter);
            }
            return table.Delete(filters).AffectedRows;
        }

        /// <summary>
        /// Each id becomes a single-item filter on idColumn, which defaults to ID.
        /// </summary>
        public override int BatchDelete(IEnumerable<object> ids, string destinationTableName, string idColumn = "ID")
        {
            var table = CreateTable(destinationTableName);
            var filters = new List<UpdateItem[]>();

            foreach (var item in ids)
            {
                filters.Add(new UpdateItem[] { new UpdateItem(idColumn, item) });
            }
            return table.Delete(filters).AffectedRows;
        }

        /// <summary>
        /// 获取关系的属性名
        /// </summary>
        /// <typeparam name="T">数据表实体name</typeparam>
        /// <param name="onRelations">左关系</param>
        /// <returns>返回表内的属性名，而非数据表字段名</returns>
        private static Dictionary<string, PropertyInfo> GetOnRelations<T>(Expression<Func<T, object>> onRelations)
        {
            Dictionary<string, PropertyInfo> relationPropertys = new Dictionary<string, PropertyInfo>();
            // A null expression yields an empty dictionary, which callers treat as having no key
            // columns.
            if (onRelations != null)
            {
                foreach (var mb in GetPropertyInfos(onRelations))
                {
                    // The key is the Column attribute name when present, else the property name;
                    // listing the same property twice makes Dictionary.Add throw.
                    var prop = typeof(T).GetProperty(mb.Name);
                    var column = prop.GetCustomAttribute<ColumnAttribute>();
                    if (column != null)
                    {
                        relationPropertys.Add(column.Name, prop);
                    }
                    else
                    {
                        relationPropertys.Add(prop.Name, prop);
                    }
                }
            }
            return relationPropertys;
        }
    }
}
