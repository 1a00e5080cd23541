/*
 * Builds Oracle-specific SQL for a BaseTable. It pages with ROW_NUMBER, fetches one column of the
 * first matching row through a ROWNUM subquery, and names NVL as the null-substitution function.
 * The key column defaults to ID and is added to sort orders as a tiebreaker.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using static SCADA.CommonLib.Data.DIL.BaseTable;

namespace SCADA.CommonLib.Data.DIL.Oracle
{
    public class OracleTable : BaseTable
    {
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger("Oracle Table");

        public OracleTable(string tableName, BaseDB baseDB) : base("ID", baseDB, tableName)
        {

        }

        public OracleTable(string id, BaseDB baseDB, string tableName) : base(id, baseDB, tableName)
        {

        }

        /// <summary>
        /// Returns a fixed 0 for every Oracle table.
        /// </summary>
        public override long GetTableVersion()
        {
            return 0L;
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="topN"></param>
        /// <param name="skip"></param>
        /// <param name="filterString"></param>
        /// <param name="orderByString"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override DataTable GetTopN(int topN, int skip, string filterString = "", string orderByString = "CreateTime_Dt desc", params DbParameter[] parameters)
        {

            if (string.IsNullOrEmpty(filterString))
            {
                filterString = "1=1";
            }

            if (!string.IsNullOrEmpty(orderByString))
            {
                // If any word of the order clause differs from the key, the key is appended:
                // "CreateTime_Dt desc" with key ID becomes "order by CreateTime_Dt desc,ID". The
                // else branch runs only when every word equals the key, as with "ID".
                if (orderByString?.Split(' ')?.ToList()?.Any(t => t.ToLower() != this.Key.ToLower()) == true)
                {
                    orderByString = $"order by {orderByString},{this.Key}";
                }else if (orderByString?.Split(' ')?.ToList()?.Any(t => t.ToLower() == this.Key.ToLower())==true)
                {
                    orderByString = $"order by {orderByString}";
                }
            }
            else
            {
                orderByString = $"order by {this.Key} asc ";
            }


            //支持Oracle 11g

            filterString = filterString.Replace("@", ":");

            // Every '@' in the filter, including any inside string literals, has been replaced
            // with ':' for Oracle binding. The window keeps rows skip+1 through skip+topN, so skip
            // 20 and topN 10 returns rows 21 to 30.
            string sql = $@"
            SELECT * FROM (
                SELECT t.*, ROW_NUMBER() OVER ({orderByString}) AS rn
                FROM {So.GetFiledName(_tableName)} t
                WHERE {filterString}
            ) WHERE rn > {skip} AND rn <= {skip + topN}
            order by rn
        ";


            return So.ReadDataTable(sql, parameters);
        }

        public override ExecuteResult<object> GetTopOne(string filterString, string valueColumnName, string orderByString = "CreateTime_Dt desc")
        {
            string sql = "";


            try
            {


                if (string.IsNullOrEmpty(filterString))
                {
                    filterString = "1=1";
                }
                if (!String.IsNullOrEmpty(orderByString))
                {
                    orderByString = "order by " + orderByString;
                }
                // Sorting happens inside the subquery, so rownum<=1 picks the first row after
                // ordering.
                sql = "select " + So.GetFiledName(valueColumnName) + " from( select * from " + So.GetFiledName(_tableName) + " where " + filterString + " " + orderByString + ") where rownum<=1";


                return So.ExecuteScalar(sql);
            }
            catch (Exception ex)
            {
                // The built SQL and the message are logged, then the same exception is rethrown
                // with its stack intact.
                Log.Error("执行:" + sql);
                Log.Error(ex.Message);
                throw;
            }


        }









        protected override string GetIsNullFuntionName()
        {
            return "NVL";
        }













    }
}
