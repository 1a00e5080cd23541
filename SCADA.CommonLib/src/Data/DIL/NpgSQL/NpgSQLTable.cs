/*
 * Builds PostgreSQL query text for one table and passes it to So to run. GetTopN pages rows with
 * OFFSET and FETCH, adding the Key column to the sort so that pages stay stable. GetTopOne reads
 * one column from the first ordered row. GetTableVersion reports the largest RowID as a version
 * number.
 */
using log4net;
using SCADA.CommonLib.Helper;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace SCADA.CommonLib.Data.DIL.NpgSql
{
    public class NpgSQLTable : BaseTable
    {
        private readonly ILog Log = log4net.LogManager.GetLogger("PostgreSql Table");
        public NpgSQLTable(string id, BaseDB baseDB) : base(id, baseDB)
        {   
        }
        public NpgSQLTable(string id, BaseDB baseDB, string tableName) : base(id, baseDB, tableName)
        {
        }

        /// <summary>
        /// An empty filter becomes 1=1 so that the WHERE clause stays valid. The default order
        /// "CreateTime_Dt desc" with Key "RowID" becomes "order by CreateTime_Dt desc,RowID", and
        /// an empty order becomes "order by RowID asc".
        /// </summary>
        public override DataTable GetTopN(int topN, int skip, string filterString = "", string orderByString = "CreateTime_Dt desc", params DbParameter[] parameters)
        {
            if (string.IsNullOrEmpty(filterString))
            {
                filterString = "1=1";
            }
            if (!string.IsNullOrEmpty(orderByString))
            {
                var orderByItems = orderByString.Split(' ');
                // Key is appended unless every space-separated word equals Key, ignoring case.
                if (orderByItems == null || orderByItems.ToList().Any(t => t.ToLower() != this.Key.ToLower()))
                {
                    orderByString = $"order by {orderByString},{Key}";
                }
                else if (orderByItems.ToList().Any(t => t.ToLower() == this.Key.ToLower()))
                {
                    orderByString = $"order by {orderByString}";
                }
            }
            else
            {
                orderByString = "order by "+Key + " asc ";
            }
            // Converts @-prefixed parameter names in the filter to colon-prefixed ones. GetTopOne
            // passes its filter unchanged.
            filterString = filterString.Replace("@",":");
            string sql = $@"SELECT
    *
FROM {So.GetFiledName(_tableName)}
WHERE {filterString}
{orderByString} -- 必须指定 ORDER BY
OFFSET {skip} ROWS          -- 起始偏移量（第1页为0）
FETCH NEXT {topN} ROWS ONLY; -- 每页10条";
            return So.ReadDataTable(sql, parameters);
        }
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
                // The filter and order text are inserted as given, and only the first row's value
                // is returned.
                sql = "select " + So.GetFiledName(valueColumnName) + @" from " + So.GetFiledName(_tableName) + @" where " + filterString + @" " + orderByString + @"  Limit 1";

                return So.ExecuteScalar(sql);
            }
            catch (Exception e)
            {
                // The generated SQL is logged before the exception is rethrown.
                Log.Error("执行:"+sql);
                Log.Error(e);
                throw;
            }

        }

        public override long GetTableVersion()
        {
            try
            {
                // Any failure returns 0, including an empty table whose MAX is null.
                return Convert.ToInt64(So.ExecuteScalar("select Max(RowID)+0 from " + So.GetFiledName(_tableName)).ReturnValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        protected override string GetIsNullFuntionName()
        {
            // Gives the null-replacement function name for PostgreSQL.
            return "COALESCE";
        }
    }
}
