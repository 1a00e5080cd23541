/*
 * Runs Access-specific reads on one table through the So helper of the owning BaseDB, using the
 * table name held by BaseTable. GetTableVersion reports the largest RowID, GetTopN pages by
 * over-fetching and trimming, GetTopOne reads a single value, and GetIsNullFuntionName names
 * Access's Nz function.
 */
using System;
using SCADA.CommonLib.Data.DIL.Access;
using System.Data.OleDb;
using System.Data.Common;
using log4net;
using SCADA.CommonLib.Helper;
using System.Linq;
using System.Data;
using Microsoft.Data.SqlClient;

namespace SCADA.CommonLib.Data.DIL.Access
{
    public class AccessTable : BaseTable
    {

        ILog Log = LogManager.GetLogger("Access Table");
        public AccessTable(string id, BaseDB baseDB) : base(id, baseDB) { }


        public AccessTable(string id, BaseDB baseDB, string tableName) : base(id, baseDB, tableName) { }



        public override long GetTableVersion()
        {
            try
            {
                // An empty table gives a Null maximum. Whether that returns as null (Convert
                // yields 0) or as a value Convert rejects (caught), the result is 0, as it is for
                // any failed query.
                return Convert.ToInt64(So.ExecuteScalar("select Max(RowID)+0 from " + _tableName).ReturnValue);
            }
            catch (Exception)
            {
                return 0;
            }

        }


        public override DataTable GetTopN(int topN, int skip, string filterString = "", string orderByString = "CreateTime_Dt desc", params DbParameter[] parameters)
        {
            if (string.IsNullOrEmpty(filterString))
            {
                filterString = "1=1";
            }
            if (!string.IsNullOrEmpty(orderByString))
            {
                orderByString = ("order by " + orderByString);
            }
            else
            {
                orderByString = (@"order by " + Key + " asc ");
            }
            // The query takes topN + skip rows, and the loop below removes the first skip of them.
            // Example: topN 10 and skip 20 select the top 30 and keep rows 21 to 30. If only 25
            // come back, 5 remain; 20 or fewer leave an empty table.
            string scmd = string.Format(@"select top {0} * from {1} where {2} {3} ", topN + skip, So.GetFiledName(_tableName), filterString, orderByString);

            DataTable dt = So.ReadDataTable(scmd, parameters);
            for (int i = 0; dt != null && i < skip && dt.Rows.Count > 0; i++)
            {
                dt.Rows.RemoveAt(0);
            }
            return dt;
        }

        public override ExecuteResult<object> GetTopOne(string filterString, string valueColumnName, string orderByString = "CreateTime_Dt desc")
        {
            string scmd = "";
            try
            {
                if (string.IsNullOrEmpty(filterString))
                {
                    filterString = "1=1";
                }
                if (!string.IsNullOrEmpty(orderByString))
                {
                    orderByString = ("order by " + orderByString);
                }
                // With orderByString empty, no ORDER BY is added, so which row TOP 1 picks is not
                // fixed by the query.
                scmd = "select top 1 " + valueColumnName + " from " + So.GetFiledName(_tableName) + " where " + filterString + " " + orderByString;
                return So.ExecuteScalar(scmd);
            }
            catch (Exception ex)
            {
                Log.Error("执行:" + scmd);
                Log.Error(ex.Message);
                // Failures are logged with the full command and return null rather than a failed
                // ExecuteResult.
                return null;
            }
        }


        protected override string GetIsNullFuntionName()
        {
            return "nz";
        }
    }

}
