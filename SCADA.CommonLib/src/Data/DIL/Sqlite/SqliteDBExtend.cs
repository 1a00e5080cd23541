/*
 * Wraps one SQLite connection that is opened in the constructor and kept open until Dispose.
 * GetTables and GetViews query sqlite_master by type and pass the SQL to ReadDataTable. DtToList
 * then maps each row's Name column to a TableInfo, and empty names are dropped. Every query shares
 * that single connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

namespace SCADA.CommonLib.Data.DIL.Sqlite
{
    public class SqliteDBExtend : IDisposable
    {
        string connectionString;
        SQLiteConnection connection;
        /// <summary>
        /// 表名
        /// </summary>

        List<TableInfo> tables;
        /// <summary>
        /// 视图
        /// </summary>

        List<TableInfo> views;

        /// <summary>
        /// dataSource is handed to SQLiteConnection as its whole connection string, so a bad string
        /// or a failed open throws from the constructor.
        /// </summary>
        public SqliteDBExtend(string dataSource)
        {
            connection = new SQLiteConnection(dataSource);
            connection.Open();
        }

        /// <summary>
        /// 初始化获取表格数据列表
        /// </summary>
        /// <returns></returns>
        public List<TableInfo> GetTables()
        {
            var tableInfoDt = ReadDataTable(
            @"select sqlite_master.Name as Name
                from sqlite_master 
                where sqlite_master.Type = 'table'");
            // DtToList turns a NULL name into an empty string, which this filter removes. A failed
            // query yields an empty list rather than null.
            return DtToList(tableInfoDt).Where(t => !string.IsNullOrEmpty(t.Name)).ToList();

        }

        /// <summary>
        /// 初始化获取视图数据列表
        /// </summary>
        /// <returns></returns>
        public List<TableInfo> GetViews()
        {
            var viewInfoDt = ReadDataTable(
 @"select sqlite_master.Name as Name
                from sqlite_master 
                where sqlite_master.Type = 'view'");
            return DtToList(viewInfoDt).Where(t => !string.IsNullOrEmpty(t.Name)).ToList();

        }

        /// <summary>
        /// 读取数据库，返回DataTable
        /// </summary>
        /// <param name="sqlStr">Sql语句</param>
        /// <returns></returns>
        public DataTable ReadDataTable(string sqlStr)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                try
                {
                    //填充DataSet
                    SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(sqlStr, this.connection);
                    // Replaces the adapter's own select command with cmd, which gets the same SQL
                    // and connection below, so the using block disposes it.
                    dataAdapter.SelectCommand = cmd;
                    DataSet dataSet = new DataSet();
                    cmd.Connection = this.connection;
                    cmd.CommandText = sqlStr;
                    dataAdapter.Fill(dataSet);
                    // Only the first result set is returned. Any error, such as bad SQL, makes the
                    // method return null instead of throwing.
                    return dataSet.Tables[0];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public List<TableInfo> DtToList(DataTable dt)
        {
            var list = new List<TableInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    var item = new TableInfo();
                    // Requires a column named or aliased Name. DBNull converts to an empty string.
                    item.Name = row["Name"].ToString();

                    list.Add(item);
                }
            }

            // The list is empty when dt is null or has no rows, so callers never receive null.
            return list;
        }


        public void Dispose()
        {
            this.connection.Close();
            this.connection.Dispose();
        }
    }
}
