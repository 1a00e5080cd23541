/*
 * Builds SQLite SQL for paged reads, single-value reads and a table version number for a table
 * bound to a BaseDB, and runs it through the inherited So helper. An empty filter becomes 1=1, and
 * table and column names are passed through So.GetFiledName before use.
 */
using log4net;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SCADA.CommonLib.Data.DIL.Sqlite
{
    public class SqliteTable : BaseTable
    {
        private readonly ILog Log = LogManager.GetLogger("SQLite Table");

        public SqliteTable(string tableName, BaseDB baseDB) : base("ID", baseDB, tableName) { }
        public SqliteTable(string id, BaseDB baseDB, string tableName) : base(id,baseDB, tableName) { }


        /// <summary>
        /// SQLite's limit clause takes the offset first, then the count: skip 20 and topN 10 return
        /// rows 21 to 30 of the ordered result. An empty order falls back to the key column in
        /// ascending order.
        /// </summary>
        public override DataTable GetTopN(int topN, int skip, string filterString = "", string orderByString = "CreateTime_Dt desc", params DbParameter[] parameters)
        {
            if (string.IsNullOrEmpty(filterString))
            {
                filterString = "1=1";
            }
            if (!string.IsNullOrEmpty(orderByString))
            {
                orderByString = "order by " + orderByString;
            }
            else
            {
                orderByString = $"order by {Key} asc ";
            }
            var sql=$"select * from {So.GetFiledName(_tableName)} where {filterString} {orderByString} limit {skip}, {topN}";
            return So.ReadDataTable(sql, parameters);
        }

        /// <summary>
        /// Returns the first value of valueColumnName after ordering; on any error it logs the SQL
        /// and the message and returns null.
        /// </summary>
        public override ExecuteResult<object> GetTopOne(string filterString, string valueColumnName, string orderByString = "CreateTime_Dt desc")
        {
            var sql = "";
            try
            {
                if (string.IsNullOrEmpty(filterString))
                {
                    filterString = "1=1";
                }
                if (!string.IsNullOrEmpty(orderByString))
                {
                    orderByString = "order by " + orderByString;
                }
                sql = $"select {So.GetFiledName(valueColumnName)} from {So.GetFiledName(_tableName)} where {filterString} {orderByString}  Limit 1";

                return So.ExecuteScalar(sql);
            }
            catch (Exception ex)
            {
                Log.Error("执行:" + sql);
                Log.Error(ex.Message);
                return null;
            }
        }

        public override long GetTableVersion()
        {
            try
            {
                // The largest rowid serves as the table version; if the query or the conversion
                // throws, 0 is returned.
                return Convert.ToInt64(So.ExecuteScalar("select Max(RowID)+0 from " + So.GetFiledName(_tableName)).ReturnValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        protected override string GetIsNullFuntionName()
        {
            // ifnull is SQLite's name for the function that replaces NULL with a given value.
            return "ifnull";
        }
    }
}
