/*
 * Reads and edits SQL Server schema metadata and user data through the BaseDB contract. The full
 * lists of tables, views, columns, procedures and procedure parameters come from the system
 * catalog views and are cached in private properties on first use. Lookups for a single table or
 * view run a fresh query each time. Init builds two SQLHelper instances, SO and so1, over the same
 * connection string, and the metadata queries use one or the other. The batch upsert and delete
 * methods fill a DataTable, bulk-copy it into a session temp table shaped like the target, and
 * then run set-based SQL. BatchOperate does this on one dedicated connection, because a # temp
 * table exists only in the session that created it.
 */
using Microsoft.Data.SqlClient;
using SCADA.CommonLib.Helper;
using SCADA.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SCADA.CommonLib.Data.DIL.MSSql
{
    /// <summary>
    /// SO, so1, DatabaseType, ServerName, ClientID, User and DatabaseInfo are not declared in this
    /// class, so they come from BaseDB; Init must run before any query, because it is what creates
    /// the helpers.
    /// </summary>
    public class SQLDB : BaseDB
    {
        /// <summary>
        /// 所有存储过程参数
        /// </summary>
        List<ProduceParameterInfo> ProduceParameters { get; set; }


        /// <summary>
        /// Lists each stored procedure's parameters, with their type names, in declaration order,
        /// and caches the result. The query takes syscolumns rows whose id is a procedure ('P' in
        /// sysobjects). It drops rows whose type is 'sysname' and finds each description through a
        /// class-1, minor_id 0 extended property whose name equals the parameter name.
        /// </summary>
        internal override List<ProduceParameterInfo> GetProduceParameters()
        {
            // The catalog is read only once per instance, so procedures or parameters added later
            // are not seen until a new SQLDB is made.
            if (ProduceParameters == null)
            {

                string sql = @"SELECT  b.name AS ProduceName ,    
                            a.name AS ParameterName,  
                            a.dataType AS data_type,
		                    c.value AS [description]
                            FROM    ( SELECT    syscolumns.id,  syscolumns.name AS name,syscolumns.colid, systypes.name AS dataType            
                            FROM      syscolumns    LEFT JOIN systypes ON systypes.xtype = syscolumns.xtype    
                            WHERE     systypes.name<>'sysname' and id IN ( SELECT  id  
                            FROM    sysobjects 
                            WHERE   xtype = 'P' ) 
                            ) AS a                     
                            LEFT JOIN sys.procedures AS b ON b.object_id = a.id
		                    LEFT JOIN  (SELECT * FROM  sys.extended_properties WHERE minor_id=0 AND class=1 ) AS c 
                            ON c.major_id=a.id AND c.name=a.name ORDER BY b.name,a.colid asc";
                // Ordering by procedure name and then colid keeps each procedure's parameters
                // together and in the order they were declared.
                DataTable dt = so1.ReadDataTable(sql);
                // When the read returns null the cache stays null, so the next call runs the query
                // again instead of keeping the failure.
                ProduceParameters = dt == null ? null : dt.DtToList<ProduceParameterInfo>();
            }
            // Hands out the cached list itself, not a copy, so a caller that adds or removes items
            // changes what later callers get.
            return ProduceParameters;
        }

        /// <summary>
        /// 所有表的列
        /// </summary>
        List<ColumnInfo> TableColumns { get; set; }

        /// <summary>
        /// 获取所有列
        /// </summary>
        /// <returns></returns>
        public override List<ColumnInfo> GetTableColumns()
        {
            // Cached on the first call; later schema changes need a new instance to show up.
            if (TableColumns == null)
            {
                // Every column of every user table, with its type name from sys.types and
                // nullability. The LEFT JOIN on extended properties (table object id plus
                // column_id as minor_id) keeps columns that have no description, with a null
                // description.
                string sql = @"SELECT  A.name AS table_name ,  
		                            B.name AS column_name ,  
		                            C.value AS column_description,
		                            D.name AS data_type,
		                            B.user_type_id,
                                    b.is_nullable 
		                            FROM    sys.tables A        
		                            INNER JOIN sys.columns B ON B.object_id = A.object_id  
		                            LEFT JOIN sys.extended_properties C ON C.major_id = B.object_id AND C.minor_id = B.column_id 
		                            LEFT JOIN sys.types  D ON D.user_type_id=B.user_type_id
		                            ORDER BY a.name";
                DataTable tableColumns = so1.ReadDataTable(sql);
                TableColumns = tableColumns == null ? null : tableColumns.DtToList<ColumnInfo>();
            }
            // Builds a new list over the same ColumnInfo objects, so callers may add or remove
            // entries without touching the cache, but edits to an item are shared.
            return TableColumns.Select(t => t).ToList();
        }

        /// <summary>
        /// 获取指定表列
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override List<ColumnInfo> GetTableColumns(string tableName)
        {
            // Same column query as the cached overload, filtered to one table and run fresh on
            // every call, so it sees current schema.
            string sql = @"SELECT  A.name AS table_name ,  
		                            B.name AS column_name ,  
		                            C.value AS column_description,
		                            D.name AS data_type,
		                            B.user_type_id,
                                    b.is_nullable 
		                            FROM    sys.tables A        
		                            INNER JOIN sys.columns B ON B.object_id = A.object_id  
		                            LEFT JOIN sys.extended_properties C ON C.major_id = B.object_id AND C.minor_id = B.column_id 
		                            LEFT JOIN sys.types  D ON D.user_type_id=B.user_type_id
                                    where A.name=@tableName
		                            ORDER BY A.name";
            // The name goes in as a parameter; a null name becomes an empty string, which no table
            // name equals.
            DataTable tableColumns = so1.ReadDataTable(sql,
                new DbParameter[] {
                    new SqlParameter("@tableName", tableName ?? string.Empty)
                });
            return tableColumns == null ? null : tableColumns.DtToList<ColumnInfo>();
        }




        /// <summary>
        /// 所有视图的列
        /// </summary>
        List<ColumnInfo> ViewColumns { get; set; }

        /// <summary>
        /// 获取视图中的所有列
        /// </summary>
        /// <returns></returns>
        public override List<ColumnInfo> GetViewColumns()
        {
            // Cached on first use, separately from the table columns.
            if (ViewColumns == null)
            {
                // Columns of user views. Here the description join keeps only extended properties
                // named MS_Description (or with a null name), unlike the table-column query, which
                // takes any property on the column.
                string sql = @"SELECT  A.name AS table_name ,   
		                            B.name AS column_name ,   
		                            C.value AS column_description,
		                            D.name AS data_type,
		                            B.user_type_id,
                                    b.is_nullable 
		                            FROM    sys.views A
		                            INNER JOIN sys.columns B ON B.object_id = A.object_id
		                            LEFT JOIN
		                            (SELECT* FROM  sys.extended_properties WHERE name= 'MS_Description' OR name IS NULL) AS C ON C.major_id = B.object_id
		                            AND C.minor_id = B.column_id
		                            LEFT JOIN sys.types D ON D.user_type_id=B.user_type_id
		                            ORDER BY A.name";
                DataTable viewColumns = so1.ReadDataTable(sql);
                ViewColumns = viewColumns == null ? null : viewColumns.DtToList<ColumnInfo>();
            }
            // The null-conditional returns null when the read failed. Otherwise it returns a new
            // list without rows whose column name is null or empty.
            return ViewColumns?.Where(t => !string.IsNullOrEmpty(t.ColumnName)).Select(t => t).ToList();
        }


        /// <summary>
        /// 获取视图中的指定列
        /// </summary>
        /// <returns></returns>
        public override List<ColumnInfo> GetViewColumns(string viewName)
        {
            // Per-view form of the query above, not cached and filtered by a parameter; null
            // becomes an empty string.
            string sql = @"SELECT  A.name AS table_name ,   
		                            B.name AS column_name ,   
		                            C.value AS column_description,
		                            D.name AS data_type,
		                            B.user_type_id,
                                    b.is_nullable 
		                            FROM    sys.views A
		                            INNER JOIN sys.columns B ON B.object_id = A.object_id
		                            LEFT JOIN
		                            (SELECT* FROM  sys.extended_properties WHERE name= 'MS_Description' OR name IS NULL) AS C ON C.major_id = B.object_id
		                            AND C.minor_id = B.column_id
		                            LEFT JOIN sys.types D ON D.user_type_id=B.user_type_id
                                    where A.name=@viewName
		                            ORDER BY a.name";
            DataTable viewColumns = so1.ReadDataTable(sql,
                new DbParameter[] {
                    new SqlParameter("@viewName", viewName ?? string.Empty)
                });
            return viewColumns == null ? null : viewColumns.DtToList<ColumnInfo>();
        }


        /// <summary>
        /// Cache for GetTables, filled on the first call.
        /// </summary>
        List<TableInfo> Tables { get; set; }

        /// <summary>
        /// 获取表格信息
        /// </summary>
        /// <returns></returns>
        public override List<TableInfo> GetTables()
        {
            if (Tables == null)
            {
                // Object type 'U' means user tables. The CASE yields 1 for objects shipped by
                // Microsoft and for rows whose joined extended property is
                // microsoft_database_tools_support, and only rows where it yields 0 are kept. Any
                // class-1, minor_id 0 property of the table supplies the description.
                DataTable dataTable = SO.ReadDataTable(@"SELECT a.name AS [name],
                                    b.value AS [description]  FROM sys.all_objects AS a LEFT JOIN 
                                    (SELECT * FROM  sys.extended_properties WHERE minor_id=0 AND class=1) AS b ON a.object_id=b.major_id
                                        WHERE
                                        (a.type = N'U'  )and(CAST(
                                         case
                                            WHEN a.is_ms_shipped = 1 THEN 1
                                            WHEN b.name = N'microsoft_database_tools_support' THEN 1
                                            ELSE 0
                                        END AS bit)=N'0')
                                        ORDER BY a.[Name] ASC");
                var dt = dataTable == null ? null : dataTable.DtToList<TableInfo>();
                // Rows with an empty name are dropped once, before caching, so the cached list is
                // already filtered.
                Tables = dt == null ? null : dt.Where(t => !string.IsNullOrEmpty(t.Name)).ToList();
            }
            return Tables;
        }

       


        /// <summary>
        /// Cache for GetViews, filled on the first call.
        /// </summary>
        List<TableInfo> Views { get; set; }


        /// <summary>
        /// 获取视图列表
        /// </summary>
        /// <returns></returns>
        public override List<TableInfo> GetViews()
        {
            if (Views == null)
            {
                // Object type 'V' selects views. Only objects not shipped by Microsoft are kept,
                // and the description comes only from an MS_Description property.
                DataTable views = SO.ReadDataTable(@"SELECT  A.name AS name ,  
                                        b.value AS [description] FROM sys.all_objects AS a LEFT JOIN 
                                        (SELECT * FROM  sys.extended_properties WHERE minor_id=0 AND class=1 AND name='MS_Description' ) AS b ON a.object_id=b.major_id 
                                        WHERE
                                        (a.type = N'V' )and(CAST(
                                         case
                                            WHEN a.is_ms_shipped = 1 THEN 1
                                            ELSE 0
                                        END AS bit)=N'0')
                                        ORDER BY a.[Name] ASC
                                        ");

                Views = views == null ? null : views.DtToList<TableInfo>();
            }
            // Empty names are filtered on each call rather than before caching, and a new list is
            // returned each time.
            return Views.Where(t => !string.IsNullOrEmpty(t.Name)).Select(t => t).ToList();
        }





        /// <summary>
        /// 数据库中所有存储过程
        /// </summary>
        List<ProduceInfo> Produces { get; set; }



        /// <summary>
        /// Lists stored procedures with their MS_Description text and caches them.
        /// </summary>
        internal override List<ProduceInfo> GetProduces()
        {
            if (Produces == null)
            {

                // Types P, RF and PC are SQL, replication-filter and CLR procedures. The CASE
                // drops objects shipped by Microsoft and any procedure that has a
                // microsoft_database_tools_support extended property; this is checked through a
                // scalar subquery rather than the description join.
                DataTable produces = SO.ReadDataTable(@"SELECT  A.name AS name ,  
                                        b.value AS [description]  FROM sys.all_objects AS a LEFT JOIN 
                                        (SELECT * FROM  sys.extended_properties WHERE minor_id=0 AND class=1 AND name='MS_Description') AS b ON a.object_id=b.major_id 
                                        WHERE
                                        (a.type = N'P' OR a.type = N'RF' OR a.type=N'PC')and(CAST(
                                         case
                                            WHEN a.is_ms_shipped = 1 THEN 1
                                            WHEN (
                                                SELECT
                                                    major_id 
                                                FROM
                                                    sys.extended_properties
                                                WHERE
                                                    major_id = a.object_id and
                                                    minor_id = 0 and
                                                    class = 1 and
                                                    name = N'microsoft_database_tools_support') 
                                                IS NOT NULL THEN 1
                                            ELSE 0
                                        END AS bit)=N'0')
                                        ORDER BY a.[Name] ASC");
                // As with the other caches, a null read leaves the cache empty so the next call
                // retries.
                Produces = produces == null ? null : produces.DtToList<ProduceInfo>();
            }
            return Produces;
        }

        /// <summary>
        /// DatabaseType is set before Init so that anything done during initialisation already sees
        /// SqlServer.
        /// </summary>
        public SQLDB(string serverName, string dataBaseName, string dataBaseUserName, string dataBasePassWord)
        {
            DatabaseType = DatabaseType.SqlServer;
            Init(serverName, dataBaseName, dataBaseUserName, dataBasePassWord);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public override void Init(string server, string database, string username, string password)
        {
            // ServerName may carry a port as "host:port"; GetCnn splits it, so the fields must be
            // set before the helpers are built.
            ServerName = server;
            _dataBaseName = database;
            _DataBaseUserName = username;
            _DataBasePassWord = password;
            // Two helpers over the same connection string. SO serves table, view and procedure
            // lists and the user procedures; so1 serves column and parameter queries, the clock
            // and comment updates.
            SO = new SQLHelper(GetCnn());
            so1 = new SQLHelper(GetCnn());
            // Keeps the text as given, port included: server "dbhost:1500" with database "Plant"
            // gives "dbhost:1500\Plant".
            DatabaseInfo = $"{server}\\{database}";
        }
        /// <summary>
        /// Turns ServerName into a SqlClient connection string. Pooling is off, so each opened
        /// connection is a new session, and a login waits at most 5 seconds.
        /// </summary>
        protected override string GetCnn()
        {
            // With no server name the result is an empty connection string instead of an
            // exception.
            if (string.IsNullOrEmpty(ServerName))
            {
                return string.Empty;
            }
            // Only the first two ':'-separated parts are read. "dbhost" keeps port 1433,
            // "dbhost:1500" gives port "1500", and any further parts are ignored.
            var tmp = ServerName.Split(':');
            var server = tmp[0];
            string port = "1433";

            if (tmp.Length >= 2)
            {
                port = tmp[1];
            }
            // The default port is left out. Any other port is written as "server,port", the
            // SqlClient syntax for a TCP port: "dbhost:1500" becomes "server=dbhost,1500".
            if (port == "1433")
            {
                return $"server={server};" +
                           $"initial catalog={_dataBaseName};Pooling=false;user id={_DataBaseUserName}" +
                           $";password={_DataBasePassWord};connection lifetime=60;Connection Timeout=5;TrustServerCertificate=true;" +
                           $"Workstation ID={ClientID};";
            }
            else
            {
                return $"server={server},{port};" +
                                $"initial catalog={_dataBaseName};Pooling=false;user id={_DataBaseUserName}" +
                                $";password={_DataBasePassWord};connection lifetime=60;Connection Timeout=5;TrustServerCertificate=true;" +
                                $"Workstation ID={ClientID};";
            }
        }

        /// <summary>
        /// Reads the database server's clock instead of the local one.
        /// </summary>
        public override DateTime? GetDate()
        {
            DateTime? dateTime;
            try
            {
                // Any failure, including a failed cast of the scalar to DateTime?, is caught and
                // reported as null.
                dateTime = (DateTime?)so1.ExecuteScalar($@"select getdate()");
            }
            catch (Exception)
            {
                dateTime = null;
            }
            return dateTime;
        }
        /// <summary>
        /// Checks credentials with the ENQ_User_CheckPassWord procedure. It returns an anonymous {
        /// OrgID_Int, UserID_Str } object on success, or null with an error text.
        /// </summary>
        public override SQLReturn UserLogin(string UserName, string PassWord, IUser user=null)
        {
            object result = null;
            string err = null;
            try
            {
                var dt = SO.ReadDataTable("Exec ENQ_User_CheckPassWord @UserName,@PassWord",
                    new System.Data.Common.DbParameter[] {
                        new Microsoft.Data.SqlClient.SqlParameter("@UserName", UserName),
                        new Microsoft.Data.SqlClient.SqlParameter("@PassWord",PassWord)
                    });
                // Only the first row is read. An empty or null result counts as a failed login and
                // gives the fixed Chinese "wrong user name or password" message.
                if (dt != null && dt.Rows.Count > 0)
                {
                    int OrgID_Int = 0;
                    // A DBNull organisation id becomes 0. A non-int value makes the cast throw,
                    // and the catch below turns that into the error text.
                    if (dt.Rows[0]["OrgID_Int"] != DBNull.Value)
                    {
                        OrgID_Int = (int)dt.Rows[0]["OrgID_Int"];
                    }
                    var UserID_Str = dt.Rows[0]["UserID_Str"];
                    result = new { OrgID_Int, UserID_Str };
                    // The passed user object is filled and stored as the current User only on
                    // success; when no user is passed, only the result object is returned.
                    if(user != null)
                    {
                        user.OrgID_Int = OrgID_Int;
                        user.UserID = $"{UserID_Str}";
                        User = user;
                    }                    
                }
                else
                {
                    err = "用户名或密码错误";
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return new SQLReturn(result, err);
        }

        /// <summary>
        /// Runs ENQ_User_RevisePassWord. The result value is true or false from the helper's
        /// IsSucceed, or null when an exception is thrown, with the error text in each failing
        /// case.
        /// </summary>
        public override SQLReturn PassWordRevise(string UserName, string OldPassWord, string NewPassWord)
        {
            object orgId = null;
            string err = null;
            try
            {
                var re = SO.ExecuteNonQuery("Exec ENQ_User_RevisePassWord @UserName,@OldPassWord,@NewPassWord",
                    new System.Data.Common.DbParameter[] {
                        new Microsoft.Data.SqlClient.SqlParameter("@UserName", UserName),
                        new Microsoft.Data.SqlClient.SqlParameter("@OldPassWord",OldPassWord),
                        new Microsoft.Data.SqlClient.SqlParameter("@NewPassWord",NewPassWord)
                    });
                if (re.IsSucceed)
                {
                    orgId = true;
                }
                else
                {
                    orgId = false;
                    err = re.ErrorMessage?.ToString();
                }                
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return new SQLReturn(orgId, err);
        }


       
        public override ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            //表说明保存在扩展属性MS_Description中,已有则修改,没有则新增
            string strSql = @"IF EXISTS (SELECT 1 FROM sys.extended_properties WHERE major_id=OBJECT_ID(@tableName) AND minor_id=0 AND name='MS_Description')
                                    EXEC sp_updateextendedproperty @name=N'MS_Description', @value=@comment, @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'TABLE', @level1name=@tableName
                                ELSE
                                    EXEC sp_addextendedproperty @name=N'MS_Description', @value=@comment, @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'TABLE', @level1name=@tableName";
            // Null arguments become empty strings. The existence check resolves the name through
            // OBJECT_ID, while both procedures always target schema dbo.
            return so1.ExecuteNonQuery(strSql, new SqlParameter("@tableName", tableName ?? string.Empty), new SqlParameter("@comment", comment ?? string.Empty));
        }

        /// <summary>
        /// Same add-or-update pattern as the table comment, but for one column. The existence check
        /// finds the column's minor_id with COLUMNPROPERTY(..., 'ColumnId').
        /// </summary>
        public override ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            // sp_addextendedproperty raises an error if the property already exists, so the IF
            // EXISTS check chooses sp_updateextendedproperty in that case.
            string strSql = @"IF EXISTS (SELECT 1 FROM sys.extended_properties WHERE major_id=OBJECT_ID(@tableName) AND minor_id=COLUMNPROPERTY(OBJECT_ID(@tableName), @columnName, 'ColumnId') AND name='MS_Description')
                                    EXEC sp_updateextendedproperty @name=N'MS_Description', @value=@comment, @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'TABLE', @level1name=@tableName, @level2type=N'COLUMN', @level2name=@columnName
                                ELSE
                                    EXEC sp_addextendedproperty @name=N'MS_Description', @value=@comment, @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'TABLE', @level1name=@tableName, @level2type=N'COLUMN', @level2name=@columnName";
            return so1.ExecuteNonQuery(strSql, new SqlParameter("@tableName", tableName ?? string.Empty), new SqlParameter("@columnName", columnName ?? string.Empty), new SqlParameter("@comment", comment ?? string.Empty));
        }

        public override BaseTable CreateTable(string tableName)
        {
            // Uses "ID" as the key column name; the overload below lets the caller choose it.
            return new MsSqlTable("ID", this, tableName);
        }

        public override BaseTable CreateTable(string id,string tableName)
        {
            return new MsSqlTable(id, this, tableName);
        }

        #region 批量更新或插入

        /// <summary>
        /// 批量更新或插入
        /// </summary>
        /// <param name="destinationTableName">需要更新的表</param>
        /// <param name="values">要更新的数据</param>
        /// <param name="onRelations">更新时的条件</param>
        /// <param name="updateFileds">要更新的列</param>
        /// <returns></returns>
        public override bool BatchUpdateOrInsert(string destinationTableName, List<Dictionary<string, object>> values, IEnumerable<string> onRelations, IEnumerable<string> updateFileds = null)
        {
            // An empty target name or an empty row list is logged and returns false before any SQL
            // runs.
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
            //1.1构造数据表格
            DataTable dt = new DataTable();
            //创建列
            foreach (var keyValuePair in values.First())
            {
                // Columns come only from the first dictionary and are typed object. A later
                // dictionary with a key the first lacks makes dr[key] throw, and keys it omits
                // stay DBNull.
                dt.Columns.Add(keyValuePair.Key, typeof(object));
            }
            foreach (var dictionary in values)
            {
                //创建数据行
                DataRow dr = dt.NewRow();
                foreach (var key in dictionary.Keys)
                {
                    dr[key] = dictionary[key];
                }
                dt.Rows.Add(dr);
            }
            dt.AcceptChanges();
            //构造SQL
            List<string> insertColumns = new List<string>();
            // With update fields given, the column set is the union of relation and update columns
            // without duplicates. The DataTable is trimmed to that set only when relations are
            // also given.
            if (updateFileds != null)
            {
                insertColumns = (onRelations ?? Enumerable.Empty<string>()).Union(updateFileds).ToList();
                if (onRelations != null)
                {
                    for (int i = dt.Columns.Count - 1; i > -1; i--)
                    {
                        if (!insertColumns.Contains(dt.Columns[i].ColumnName))
                        {
                            dt.Columns.Remove(dt.Columns[i]);
                        }
                    }
                }
            }
            else
            {
                // Without update fields, every column from the first dictionary is both inserted
                // and updated.
                insertColumns = DataTableHelper.GetAllColumnName(dt);
            }

            // Bracketed names taken before relation columns are removed, because the temp table
            // and the INSERT need the key columns too.
            var insertColumns_Str = insertColumns.Select(t => "[" + t + "]");
            var relations = onRelations == null ? new List<string>() : onRelations.ToList();
            //排除掉关联条件中的字段
            insertColumns = insertColumns.Except(relations).ToList();
            // For relations [Code] and columns Code, Name and Value, this gives
            // "T.[Name]=Tmp.[Name],T.[Value]=Tmp.[Value]", and the join below gives "T.[Code] =
            // Tmp.[Code]".
            var updateColumns = string.Join(",", insertColumns.Select(t => $"T.[{t}]=Tmp.[{t}]"));
            //用于关联的列
            var relationColumns = string.Join(" AND ", relations.Select(t => $"T.[{t}] = Tmp.[{t}]"));
            var tempTableName = $"#Temp_{destinationTableName}";
            // SELECT ... INTO with WHERE 1=2 copies the chosen columns' types from the target into
            // a new temp table with zero rows.
            var createtempsql = $"select {string.Join(",", insertColumns_Str)} into {tempTableName} from {destinationTableName} where 1=2";
            // Rows matching on the relation columns are updated and then deleted from the temp
            // table, so the INSERT adds only new rows. The count is the sum over the batch: for 3
            // rows with 2 matches, 2 updated + 2 deleted + 1 inserted = 5.
            var updatesql = $"UPDATE T SET {updateColumns} FROM {destinationTableName} T INNER JOIN {tempTableName} Tmp ON {relationColumns}; " +
                $"DELETE {tempTableName} FROM {tempTableName} Tmp,{destinationTableName} T WHERE {relationColumns}; " +
                $"INSERT INTO {destinationTableName} ({string.Join(",", insertColumns_Str)}) " +
                $"SELECT {string.Join(",", insertColumns_Str)} FROM {tempTableName} Tmp; " +
                $"DROP TABLE {tempTableName}; ";

            // A null onRelations skips the temp table and inserts the rows directly, so nothing is
            // updated. The result is true only when rows are affected or inserted.
            var re = BatchOperate(destinationTableName, tempTableName, createtempsql, updatesql, dt,onRelations!=null);
            return re > 0;
        }


        /// <summary>
        /// 批量更新或插入，使用表达式
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="modelList"></param>
        /// <param name="onRelations"></param>
        /// <param name="destinationTableName"></param>
        /// <param name="updateProperts"></param>
        /// <returns></returns>
        public override bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations = null, string destinationTableName = null, Expression<Func<T, object>> updateProperts = null)
        {
            //1.1构造数据表格
            if (string.IsNullOrEmpty(destinationTableName))
            {
                // A [Table] attribute name wins. Otherwise every "EN" in the type name is removed,
                // so "DeviceEN" becomes "Device".
                var table = typeof(T).GetCustomAttribute<TableAttribute>();
                if (table != null)
                {
                    destinationTableName = table.Name;
                }
                else
                {
                    destinationTableName = typeof(T).Name.Replace("EN", "");
                }
            }

            // Relation property names are turned into column names; a null expression gives an
            // empty list.
            var relations = GetOnRelations(onRelations);
            DataTable dt;
            //构造SQL
            List<string> insertColumns = new List<string>();
            if (updateProperts != null)
            {
                // Relation columns come first and duplicates are dropped, so a property named in
                // both expressions appears once.
                insertColumns = relations.Union(GetOnRelations(updateProperts)).ToList();
                // ListToTable adds every [Column] property, so the columns outside the relation
                // and update columns are removed to match the temp table.
                dt = modelList.ListToTable(insertColumns.ToArray());
                // ListToTable adds every [Column] property, so columns outside the relation and
                // update columns are removed to match the temp table.
                for (int i = dt.Columns.Count - 1; i > -1; i--)
                {
                    if (!insertColumns.Contains(dt.Columns[i].ColumnName))
                    {
                        dt.Columns.Remove(dt.Columns[i]);
                    }
                }
            }
            else
            {
                // With no update expression, every column ListToTable produces is inserted and
                // updated.
                dt = modelList.ListToTable();
                insertColumns = DataTableHelper.GetAllColumnName(dt);
            }

            // Built before relations are removed, so the temp table and the INSERT still include
            // the key columns.
            var insertColumns_Str = insertColumns.Select(t => "[" + t + "]");           
            //排除掉关联条件中的字段
            insertColumns = insertColumns.Except(relations).ToList();
            // Relation columns only join rows; they are never assigned in the SET list.
            var updateColumns = string.Join(",", insertColumns.Select(t => $"T.[{t}]=Tmp.[{t}]"));
            //用于关联的列
            var relationColumns = string.Join(" AND ", relations.Select(t => $"T.[{t}] = Tmp.[{t}]"));
            var tempTableName = $"#Temp_{destinationTableName}";
            var createtempsql = $"select {string.Join(",", insertColumns_Str)} into {tempTableName} from {destinationTableName} where 1=2";
            // Same update, trim, insert and drop sequence as the dictionary overload; the returned
            // count is summed the same way.
            var updatesql = $"UPDATE T SET {updateColumns} FROM {destinationTableName} T INNER JOIN {tempTableName} Tmp ON {relationColumns}; " +
                $"DELETE {tempTableName} FROM {tempTableName} Tmp,{destinationTableName} T WHERE {relationColumns}; " +
                $"INSERT INTO {destinationTableName} ({string.Join(",", insertColumns_Str)}) " +
                $"SELECT {string.Join(",", insertColumns_Str)} FROM {tempTableName} Tmp; " +
                $"DROP TABLE {tempTableName}; ";

            // A null relation expression skips the temp table, so rows are bulk-inserted straight
            // into the target and nothing is updated.
            var re = BatchOperate(destinationTableName, tempTableName, createtempsql, updatesql, dt, onRelations != null);
            return re > 0;
        }


        /// <summary>
        /// Deletes the target rows that match each model on the relation columns. The table name is
        /// resolved the same way as for the upsert.
        /// </summary>
        public override int BatchDelete<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null)
        {
            //1.1构造数据表格
            if (string.IsNullOrEmpty(destinationTableName))
            {
                var table = typeof(T).GetCustomAttribute<TableAttribute>();
                if (table != null)
                {
                    destinationTableName = table.Name;
                }
                else
                {
                    destinationTableName = typeof(T).Name.Replace("EN", "");
                }
            }

            var relations = GetOnRelations(onRelations);
            // Only relation columns go into the DataTable, so the bulk copy maps just those
            // columns to the temp table.
            DataTable dt = modelList.ListToTable(relations.ToArray());
            //构造SQL

            //用于关联的列
             var relationColumns = string.Join(" AND ", relations.Select(t => $"T.{t} = Tmp.{t}"));
            var tempTableName = $"#Temp_{destinationTableName}";
            // Column names are written unbracketed here and in the join, unlike the upsert.
            var createtempsql = $"select {string.Join(",",relations)} into {tempTableName} from {destinationTableName} where 1=2";
            // Returns the rows deleted from the target; DROP TABLE adds nothing to the count.
            var updatesql = 
                $"DELETE {destinationTableName}  FROM {tempTableName} Tmp,{destinationTableName} T WHERE {relationColumns}; " +
                $"DROP TABLE {tempTableName}; ";

            return BatchOperate(destinationTableName, tempTableName, createtempsql, updatesql, dt, onRelations != null);
        }

        /// <summary>
        /// 批量根据id删除
        /// </summary>
        /// <param name="ids">id集合</param>
        /// <param name="destinationTableName">表名</param>
        /// <param name="idColumn">id列名</param> 
        /// <returns></returns>
        public override int BatchDelete(IEnumerable<object> ids, string destinationTableName,string idColumn="ID")
        {
            //构造DataTable
                       
            DataTable dt = CreateTable(destinationTableName).GetData("1=2");
            // The DataTable comes from a query whose where clause is 1=2, so it has the target's
            // column layout but no rows. Each id is put into idColumn, which must exist in that
            // table.
            foreach (var id in ids)
            {
                DataRow dr = dt.NewRow();
                dr[idColumn] = id;
                dt.Rows.Add(dr);
            }
            // Every column except the id is removed, so the bulk copy maps only the id into the
            // one-column temp table.
            for (int i = dt.Columns.Count - 1; i > -1; i--)
            {
                if (dt.Columns[i].ColumnName != idColumn)
                {
                    dt.Columns.Remove(dt.Columns[i]);
                }
            }
            dt.AcceptChanges();

            //构造SQL
           
            var tempTableName = $"#Temp_{destinationTableName}";
            // The temp table copies only the id column's type from the target.
            var createtempsql = $"select {idColumn} into {tempTableName} from {destinationTableName} where 1=2";
            var updatesql =
                $"DELETE {destinationTableName}  FROM {tempTableName} Tmp,{destinationTableName} T WHERE T.{idColumn}=Tmp.{idColumn}; " +
                $"DROP TABLE {tempTableName}; ";
            // Always goes through the temp table; the result is the number of target rows deleted.
            return BatchOperate(destinationTableName, tempTableName, createtempsql, updatesql, dt, true);
        }



        /// <summary>
        /// 批量操作
        /// </summary>
        /// <param name="destinationTableName"></param>
        /// <param name="tempTableName"></param>
        /// <param name="createtempsql"></param>
        /// <param name="updatesql"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        int BatchOperate(string destinationTableName, string tempTableName, string createtempsql, string updatesql, DataTable dt,bool onRelations)
        {
            // Everything runs on this one connection. The # temp table belongs to its session, and
            // with pooling off, closing the connection drops it.
            using (SqlConnection con = new SqlConnection(GetCnn()))
            {
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    try
                    {
                        con.Open();
                        //1.2根据关联条件创建临时表
                        if (onRelations)
                        {
                            cmd.CommandText = createtempsql;
                            cmd.ExecuteNonQuery();
                        }
                        // The transaction covers only the bulk copy; the update SQL below runs
                        // after the commit, outside any explicit transaction.
                        SqlTransaction trans = con.BeginTransaction();
                        //3.3使用SqlBulkCopy写入到临时表
                        using (SqlBulkCopy sqlBC = new SqlBulkCopy(con, SqlBulkCopyOptions.FireTriggers, trans))
                        {
                            //添加批量导入的字段对应
                            //建立列的映射关系
                            foreach (DataColumn dataColumn in dt.Columns)
                            {
                                // Columns map by name, so every DataTable column name must exist
                                // in the destination.
                                sqlBC.ColumnMappings.Add(dataColumn.ColumnName, dataColumn.ColumnName);
                            }
                            // Allows 300 seconds per bulk copy.
                            sqlBC.BulkCopyTimeout = 300;
                            //将临时表名赋值给属性
                            sqlBC.DestinationTableName = onRelations ? tempTableName : destinationTableName;
                            //一批写入
                            sqlBC.WriteToServer(dt);
                            sqlBC.Close();
                        }
                        trans.Commit();

                        if (onRelations)
                        {
                            cmd.CommandTimeout = 300;
                            cmd.CommandText = updatesql;
                            // Returns the batch's summed affected-row count.
                            return cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures at any step are logged with the update SQL and reported as 0,
                        // which the bool callers turn into false.
                        Trace.TraceError("BatchUpdate:{0}表失败,原因:{1},\r\n SQL:{2}", destinationTableName, ex.Message + ex.StackTrace, updatesql);
                        return 0;
                    }
                    finally
                    {
                        // Closing here also ends the session, which removes any temp table left
                        // after an error.
                        con.Close();
                    }
                }
            }
            // Reached only on the direct-insert path, where the result is the number of rows sent.
            return dt.Rows.Count;
        }


        /// <summary>
        /// Maps the properties selected by the expression to column names, using a [Column]
        /// attribute name where present and the property name otherwise; a property with
        /// [Column("DeviceCode")] gives "DeviceCode". Each extracted name must be a public property
        /// of T.
        /// </summary>
        static List<string> GetOnRelations<T>(Expression<Func<T, object>> onRelations)
        {
            List<string> relations = new List<string>();
          

            //用于关联的列
            if (onRelations != null)
            {
                var ons = GetPropertyInfos(onRelations);
                foreach (var onRelation in ons)
                {

                    PropertyInfo propertyInfo = typeof(T).GetProperty(onRelation.Name);
                    var tableColumn = propertyInfo.GetCustomAttribute<ColumnAttribute>();
                    if (tableColumn != null)
                    {
                        relations.Add(tableColumn.Name);
                    }
                    else
                    {
                        relations.Add(propertyInfo.Name);
                    }
                }
            }
            return relations;
        }
        #endregion
    }
}
