/*
 * Database access contract: read queries into a DataTable, run non-queries singly, as string lists
 * or as command lists, read scalars, and bulk-insert rows. ExecuteError carries a SqlErrorInfo,
 * and ProcessCompleted and ProcessReport each carry a DataBaseUpProcess.
 */
using SCADA.CommonLib.Data.DIL;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SCADA.CommonLib.Data
{
    public interface IDataHelper
    {
        event ExecuteErrorEventHandler ExecuteError;
        event ProcessCompletedEventHandler ProcessCompleted;
        event ProcessReportEventHandler ProcessReport;

        string ConnectString { get; set; }
        DataTable ReadDataTable(string sqlStr);

        DataTable ReadDataTable(string SqlStr, params DbParameter[] @params);

        DataTable ReadDataTable(string sqlStr, CommandType commandType, params DbParameter[] @params);

        ExecuteResult ExecuteNonQuery(string sqlStr);

        ExecuteResult ExecuteNonQuery(string sqlStr, params DbParameter[] @params);

        ExecuteResult ExecuteNonQuery(string sqlStr, List<List<DbParameter>> Params);

        ExecuteResult ExecuteNonQuery(List<DbCommand> cmdList);

        ExecuteResult ExecuteNonQuery(List<string> sqlStr);

        /// <summary>
        /// Scalar results come wrapped in ExecuteResult&lt;object&gt;, unlike IDB.ExecuteScalar,
        /// which returns a bare object.
        /// </summary>
        ExecuteResult<object> ExecuteScalar(string sqlStr);

        ExecuteResult<object> ExecuteScalar(string sqlStr, params DbParameter[] @params);

        /// <summary>
        /// 由DataTable将数据批量写入数据库
        /// </summary>
        /// <param name="dstTableName">目的表名</param>
        /// <param name="srcdt">来源的数据表</param>
        void BulkInsert(string dstTableName, DataTable srcdt);

        /// <summary>
        /// Takes rows as UpdateItem arrays rather than a DataTable.
        /// </summary>
        void BulkInsert(string dstTableName, List<UpdateItem[]> src);
    }
}
