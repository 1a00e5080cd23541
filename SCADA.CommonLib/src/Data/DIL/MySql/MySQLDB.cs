/*
 * Connects to a MySQL database and answers schema questions by querying information_schema: which
 * tables and views exist, what their columns are, and edits to table and column comments. The
 * constructor sets the database type and then calls Init. Init stores the server, database and
 * credentials and builds two MySQLHeleper instances, SO and so1, from the connection string that
 * GetCnn assembles; every query in this class goes through so1. Whole-schema lists of tables,
 * views and columns are read on first use and kept in private properties, and later calls copy
 * from that cache. CreateTable hands out MySqlTable objects bound to this database, and the batch
 * operations pass straight to BaseDB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using SCADA.CommonLib.Helper;
#pragma warning disable CS0618 // 类型或成员已过时
namespace SCADA.CommonLib.Data.DIL.MySql
{
    /// <summary>
    /// MySql数据库基类
    /// </summary>
    public class MySQLDB : BaseDB
    {       
      

        /// <summary>
        /// MySQL数据库
        /// </summary>
        /// <param name="server">服务器</param>
        /// <param name="database">数据库</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public MySQLDB(string server, string database, string username, string password)
        {
            DatabaseType = DatabaseType.MySql;
            Init(server, database, username,password);
            DatabaseInfo = server + "\\" + database;


        }



        /// <summary>
        /// 获取服务器当前时间
        /// </summary>
        /// <returns></returns>
        public override DateTime ? GetDate()
        {
            try
            {
                // Reads the clock of the database server with SYSDATE(), not the local machine
                // time. Any exception from the query or the conversion is swallowed and comes back
                // as null, so callers must handle a missing value.
                return (DateTime?)so1.ExecuteScalar("select SYSDATE()");
            }
            catch (Exception e)
            {

                return null;
            }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="dataBaseName"></param>
        /// <param name="dataBaseUserName"></param>
        /// <param name="dataBasePassWord"></param>
        public override void Init(string serverName, string dataBaseName, string dataBaseUserName, string dataBasePassWord)
        {
          
            // These fields must be assigned before the helpers are built, because GetCnn reads
            // them to form the connection string. Calling Init again replaces both helpers but
            // leaves the cached table and column lists untouched.
            ServerName = serverName;
            _dataBaseName = dataBaseName;
            _DataBaseUserName = dataBaseUserName;
            _DataBasePassWord = dataBasePassWord;
            // SO and so1 are separate helper instances built from the same connection string.
            SO = new MySQLHeleper(GetCnn());
            so1 = new MySQLHeleper(GetCnn());

        }

        /// <summary>
        /// 获取数据库连接字符串
        /// </summary>
        protected override string GetCnn()
        {
            // Without a server name the method returns an empty connection string rather than
            // throwing.
            if (string.IsNullOrEmpty(ServerName))
            {
                return string.Empty;
            }

            // ServerName may carry a port after a colon. "db01:3307" gives server "db01" and port
            // "3307", while plain "db01" falls back to MySQL's default port 3306.
            string[] array = ServerName.Split(new char[]{ ':' });
            string server = array[0];
            string port = "3306";
            if (array.Length >= 2)
            {
                port = array[1];
            }
                
            // pooling=false means each connection opened from this string is a new physical
            // connection. A server that cannot be reached fails after about 5 seconds.
            return "DataSource=" + server + ";Port=" + port + ";Database=" + _dataBaseName + ";User Id=" + _DataBaseUserName + ";Password=" + _DataBasePassWord + ";Connect Timeout=5;pooling=false;CharSet=utf8;";
        }


        /// <summary>
        /// Stored procedures are not read for MySQL here: this method and GetProduces return a new
        /// empty list on each call.
        /// </summary>
        internal override List<ProduceParameterInfo> GetProduceParameters()
        {
            return  new List<ProduceParameterInfo>();
        }

        internal override List<ProduceInfo> GetProduces()
        {
            return  new List<ProduceInfo>();
        }

        /// <summary>
        /// Cache for GetTableColumns(). Within this class it is only ever assigned, never cleared,
        /// so it keeps the first result for the life of the object.
        /// </summary>
        private List<ColumnInfo> TableColumns { get; set; }

        /// <summary>
        /// 获取当前数据库所有表中的字段
        /// </summary>
        public override List<ColumnInfo> GetTableColumns()
        {
            // The query runs only while the cache is null. The join with TABLES keeps only BASE
            // TABLE rows, because information_schema.COLUMNS also lists the columns of views.
            // IS_NULLABLE is turned into 1/0 and the comment is aliased before the rows go to
            // DtToList.
            if (TableColumns == null)
            {
                string strSql = @"select a.TABLE_NAME,
                                        a.COLUMN_NAME,
                                        a.COLUMN_COMMENT  as 'column_description',
                                        a.DATA_TYPE ,if(a.IS_NULLABLE='YES',1,0) AS 'is_nullable' 
                                        from information_schema.COLUMNS as a 
                                        INNER JOIN INFORMATION_SCHEMA.TABLES b ON a.table_name = b.table_name AND a.table_schema = b.table_schema  
                                        where b.TABLE_TYPE='BASE TABLE'  and  a.table_schema=@schema";
                var datatable = so1.ReadDataTable(strSql, new MySqlParameter("@schema", _dataBaseName));
                TableColumns = datatable == null ? null : DataTableHelper.DtToList<ColumnInfo>(datatable);

            }

            // Each call builds a new list, so callers can change it without touching the cache.
            // Entries with an empty ColumnName are dropped.
            return (from t in TableColumns where !string.IsNullOrEmpty(t.ColumnName) select t).ToList();
        }

        /// <summary>
        /// 获取指定表中的字段信息
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override List<ColumnInfo> GetTableColumns(string tableName)
        {
            // This overload is not cached. DATABASE() is the connection's current schema, which is
            // the Database named in the connection string, so only the table name needs binding.
            string strSql = @"select a.TABLE_NAME,
                                        a.COLUMN_NAME,
                                        a.COLUMN_COMMENT  as 'column_description',
                                        a.DATA_TYPE ,if(a.IS_NULLABLE='YES',1,0) AS 'is_nullable' 
                                        from information_schema.COLUMNS as a 
                                        INNER JOIN INFORMATION_SCHEMA.TABLES b ON a.table_name = b.table_name AND a.table_schema = b.table_schema  
                                        where b.TABLE_TYPE='BASE TABLE'  and  a.table_schema=DATABASE() and  a.table_name=@tableName";
            var datatable = so1.ReadDataTable(strSql, new MySqlParameter("@tableName", tableName));
            if (datatable == null)
            {
                // Returns null, not an empty list, when the read yields no table. Unlike the
                // whole-schema overload, rows are not filtered by column name.
                return null;
            }

            return  DataTableHelper.DtToList<ColumnInfo>(datatable);

        }

        /// <summary>
        /// Cache for GetTables(), filled on the first call and never cleared in this class.
        /// </summary>
        private List<TableInfo> Tables { get; set; }

        /// <summary>
        /// 获取数据库中所有表
        /// </summary>
        public override List<TableInfo> GetTables()
        {
            if (Tables == null)
            {

                // Aliases the name and comment columns to 'name' and 'description' before DtToList
                // turns the rows into TableInfo.
                string strSql = @"select a.TABLE_NAME AS 'name',a.TABLE_COMMENT  AS 'description' from information_schema.tables as a  where TABLE_TYPE='BASE TABLE' and  table_schema = @schema";
                var datatable = so1.ReadDataTable(strSql, new MySqlParameter("@schema", _dataBaseName));
                Tables = datatable == null ? null : DataTableHelper.DtToList<TableInfo>(datatable);
            }

            // Returns a new copy of the cached list on each call, without filtering.
            return (from t in Tables select t).ToList();
        }



        /// <summary>
        /// Cache for GetViewColumns(), filled on first use and never cleared in this class.
        /// </summary>
        private List<ColumnInfo> ViewColumns { get; set; }

        /// <summary>
        /// 获取数据库中所有视图中的字段
        /// </summary>
        public override List<ColumnInfo> GetViewColumns()
        {
            if (ViewColumns == null)
            {
                // This is the same column query as GetTableColumns(), but restricted to TABLE_TYPE
                // 'VIEW'.
                string strSql = @"select a.TABLE_NAME,
                                        a.COLUMN_NAME,
                                        a.COLUMN_COMMENT  as 'column_description',
                                        a.DATA_TYPE ,if(a.IS_NULLABLE='YES',1,0) AS 'is_nullable' 
                                        from information_schema.COLUMNS as a 
                                        INNER JOIN INFORMATION_SCHEMA.TABLES b ON a.table_name = b.table_name AND a.table_schema = b.table_schema  
                                        where b.TABLE_TYPE='VIEW'  and  a.table_schema=@schema";
                var datatable = so1.ReadDataTable(strSql, new MySqlParameter("@schema", _dataBaseName));
                ViewColumns = DataTableHelper.DtToList<ColumnInfo>(datatable);

            }

            // Returns a new list on each call, with entries lacking a column name removed.
            return (from t in ViewColumns where !string.IsNullOrEmpty(t.ColumnName) select t).ToList();
        }

        /// <summary>
        /// 获取指定视图的所有字段
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public override List<ColumnInfo> GetViewColumns(string viewName)
        {
            // This view-specific lookup is not cached and resolves the schema through DATABASE(),
            // as the table overload does.
            string orastrSql =@"select a.TABLE_NAME,
                                        a.COLUMN_NAME,
                                        a.COLUMN_COMMENT  as 'column_description',
                                        a.DATA_TYPE ,if(a.IS_NULLABLE='YES',1,0) AS 'is_nullable' 
                                        from information_schema.COLUMNS as a 
                                        INNER JOIN INFORMATION_SCHEMA.TABLES b ON a.table_name = b.table_name AND a.table_schema = b.table_schema  
                                        where b.TABLE_TYPE='VIEW'  and  a.table_schema=DATABASE() and  a.table_name=@viewName";
            var datatable = so1.ReadDataTable(orastrSql, new MySqlParameter("@viewName", viewName));
            var viewColumns = DataTableHelper.DtToList<ColumnInfo>(datatable);

            return (from t in viewColumns where !string.IsNullOrEmpty(t.ColumnName) select t).ToList();
        }

        /// <summary>
        /// Cache for GetViews(), filled on the first call and never cleared in this class.
        /// </summary>
        private List<TableInfo> Views { get; set; }
        /// <summary>
        /// 获取数据库中所有视图
        /// </summary>
        public override List<TableInfo> GetViews()
        {
            if (Views == null)
            {

                string strSql = @"select a.TABLE_NAME AS 'name',a.TABLE_COMMENT  AS 'description' from information_schema.tables as a  where TABLE_TYPE='VIEW' and  table_schema = @schema";
                var datatable = so1.ReadDataTable(strSql, new MySqlParameter("@schema", _dataBaseName));
                Views =  DataTableHelper.DtToList<TableInfo>(datatable);
            }

            // Unlike GetTables, the copy leaves out entries whose Name is empty.
            return (from t in Views where !string.IsNullOrEmpty(t.Name) select t).ToList();
        }

        public override ExecuteResult UpdateTableComment(string tableName, string comment)
        {
            // The table name is concatenated after passing through GetFiledName, because
            // identifiers cannot be bound as parameters. The comment itself is bound, and a null
            // comment is sent as an empty string.
            return so1.ExecuteNonQuery("ALTER TABLE " + so1.GetFiledName(tableName) + " COMMENT = @comment", new MySqlParameter("@comment", comment ?? string.Empty));
        }

        public override ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment)
        {
            //MySQL修改字段注释需要带上字段原有的类型定义
            string strSql = @"select a.COLUMN_TYPE,a.IS_NULLABLE,a.EXTRA from information_schema.COLUMNS as a
                                        where a.table_schema=@schema and a.table_name=@tableName and a.column_name=@columnName";
            // Reads the column's current type, nullability and extra attributes, matching the
            // schema, table and column exactly.
            var datatable = so1.ReadDataTable(strSql, new MySqlParameter("@schema", _dataBaseName), new MySqlParameter("@tableName", tableName), new MySqlParameter("@columnName", columnName));
            // When no row matches, the method returns a failed result with a message and no ALTER
            // statement is sent.
            if (datatable == null || datatable.Rows.Count == 0)
            {
                return new ExecuteResult()
                {
                    IsSucceed = false,
                    ErrorMessage = $"表{tableName}中不存在字段{columnName}"
                };
            }
            var row = datatable.Rows[0];
            // Rebuilds the definition for MODIFY COLUMN. COLUMN_TYPE "int(11)", IS_NULLABLE "NO"
            // and EXTRA "auto_increment" give "int(11) NOT NULL AUTO_INCREMENT".
            string define = row["COLUMN_TYPE"].ToString();
            if (row["IS_NULLABLE"].ToString() == "NO")
            {
                define += " NOT NULL";
            }
            // EXTRA is lower-cased before the check, so the match does not depend on how the
            // server capitalises it.
            if (row["EXTRA"].ToString().ToLower().Contains("auto_increment"))
            {
                define += " AUTO_INCREMENT";
            }
            // A null comment is sent as an empty string.
            return so1.ExecuteNonQuery("ALTER TABLE " + so1.GetFiledName(tableName) + " MODIFY COLUMN " + so1.GetFiledName(columnName) + " " + define + " COMMENT @comment", new MySqlParameter("@comment", comment ?? string.Empty));
        }


        /// <summary>
        /// 创建表对象
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>

        public override BaseTable CreateTable(string tableName)
        {
            // Uses "ID" as the key column when the caller names none.
            return new MySqlTable("ID", this, tableName);


        }

        /// <summary>
        /// 创建表对象
        /// </summary>
        /// <param name="id">主键</param>
        /// <param name="tableName"></param>
        /// <returns></returns>

        public override BaseTable CreateTable(string id,string tableName)
        {
            return new MySqlTable(id, this, tableName);


        }

      
        /// <summary>
        /// Adds no MySQL-specific behaviour and defers entirely to BaseDB, as the two BatchDelete
        /// overrides below do.
        /// </summary>
        public override bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, System.Linq.Expressions.Expression<Func<T, object>> onRelations, string destinationTableName = null, System.Linq.Expressions.Expression<Func<T, object>> updateProperts = null)
        {
            return base.BatchUpdateOrInsert(modelList, onRelations, destinationTableName, updateProperts);
        }

      
        public override int BatchDelete<T>(IEnumerable<T> modelList, System.Linq.Expressions.Expression<Func<T, object>> onRelations, string destinationTableName = null)
        {
            return base.BatchDelete(modelList, onRelations, destinationTableName);
        }


        public override int BatchDelete(IEnumerable<object> ids, string destinationTableName, string idColumn = "ID")
        {
            return base.BatchDelete(ids, destinationTableName, idColumn);
        }
    }
}
