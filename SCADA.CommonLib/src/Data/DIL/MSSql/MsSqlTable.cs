/*
 * Runs SQL Server reads and writes on one table through the So helper of the owning BaseDB.
 * GetTopN pages with OFFSET/FETCH. It first makes sure the table's Key column is part of the ORDER
 * BY, and ReplaceParameterPrefix rewrites ':' parameter markers in the filter to '@'. Update
 * stamps the modification time and user along with the new value. GetTableVersion, GetTopOne and
 * Update catch failures and return 0, null or a failed result, while GetTopN has no catch of its
 * own.
 */
using SCADA.CommonLib.Helper;
using System;
using System.Data;
using System.Linq;
using log4net;
using SCADA.CommonLib.Data.DIL;
using System.Data.Common;
using Microsoft.Data.SqlClient;
namespace SCADA.CommonLib.Data.DIL.MSSql
{
    /// <summary>
    /// SQLServer数据表
    /// </summary>
    public class MsSqlTable : BaseTable
    {

        readonly ILog Log = LogManager.GetLogger("SQLTable");
        public MsSqlTable(string id, BaseDB baseDB) : base(id, baseDB) { }


        public MsSqlTable(string id, BaseDB baseDB, string tableName) : base(id, baseDB, tableName) { }


        //获取最新版本
        public override long GetTableVersion()
        {
            try
            {
                // The table name goes through GetFiledName here; an empty table or any failure
                // yields 0.
                return Convert.ToInt64(So.ExecuteScalar("select Max(RowID)+0 from " + So.GetFiledName(_tableName)).ReturnValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取前N条数据
        /// </summary>
        /// <param name="topN">前N条</param>
        /// <param name="filterString">筛选条件</param>
        /// <param name="orderByString">排序依据</param>
        /// <returns>执行结果</returns>
        public override DataTable GetTopN(int topN, int skip, string filterString = "", string orderByString = "CreateTime_Dt desc", params DbParameter[] parameters)
        {
            if (string.IsNullOrEmpty(filterString))
            {
                filterString = "1=1";
            }
            // The sort text is split on single spaces and each word compared with Key ignoring
            // case. With Key "ID", "CreateTime_Dt desc" has no match and becomes "order by
            // CreateTime_Dt desc,ID", so ties on CreateTime_Dt are broken by ID.
            if (!string.IsNullOrEmpty(orderByString)
                && orderByString.Split(' ')?.ToList().All(t => t.ToLower() != Key.ToLower()) == true)
            {
                orderByString = (@"order by " + (orderByString + "," + Key));
            }
            else if (!string.IsNullOrEmpty(orderByString)
                && orderByString.Split(' ')?.ToList().Any(t => t.ToLower() == Key.ToLower()) == true)
            {
                // Reached when some word equals Key, as in "id desc"; that sort is used as given.
                orderByString = (@"order by " + orderByString);
            }
            else
            {
                // An empty sort falls back to Key ascending.
                orderByString = (@"order by " + Key + " asc ");
            }

            filterString = ReplaceParameterPrefix(filterString);
            // OFFSET passes over skip rows and FETCH returns at most topN: skip 20 and topN 10
            // give rows 21 to 30 of the ordering.
            string scmd = string.Format(
                 @"SELECT
    *
FROM {0}
WHERE {1}
{2} -- 必须指定 ORDER BY
OFFSET {3} ROWS          -- 起始偏移量（第1页为0）
FETCH NEXT {4} ROWS ONLY; -- 每页10条",
                                So.GetFiledName(this._tableName), filterString, orderByString,
                skip, topN);
            return So.ReadDataTable(scmd, parameters);
        }

        /// <summary>
        /// Turns ":" into "@" outside quoted text, so a literal such as '08:30' stays as written.
        /// </summary>
        private static string ReplaceParameterPrefix(string sql)
        {
            var sb = new System.Text.StringBuilder(sql.Length);
            // '\0' means outside quoted text; otherwise quote holds the character that opened it,
            // and only that same character closes it. An apostrophe inside double-quoted text
            // therefore does not end it. Example: ":id = 'a:b'" becomes "@id = 'a:b'".
            char quote = '\0';
            foreach (char ch in sql)
            {
                char c = ch;
                if (quote != '\0')
                {
                    // A doubled quote such as 'it''s' closes and at once reopens, so the text is
                    // still treated as quoted.
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == ':')
                {
                    c = '@';
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取一行数据中某一列的值
        /// </summary>
        /// <param name="filterString">筛选条件</param>
        /// <param name="valueColumnName">列名</param>
        /// <param name="orderByString">排序依据</param>
        /// <returns></returns>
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
                // With orderByString empty, no ORDER BY is added and TOP 1 returns whichever row
                // the server yields first.
                scmd = "select top 1 " + valueColumnName + " from " + So.GetFiledName(_tableName) + " where " + filterString + " " + orderByString;

                return So.ExecuteScalar(scmd);
            }
            catch (Exception ex)
            {
                Log.Error("执行:" + scmd);
                Log.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 修改某一行某一列的值
        /// </summary>
        /// <param name="keyColumnName">关键列</param>
        /// <param name="keyValue">关键值</param>
        /// <param name="columnName">列名</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public override ExecuteResult Update(string keyColumnName, object keyValue, string columnName, object value)
        {
            // Besides the target column, ModifyTime_Dt is set to the server's GetDate() and
            // ModifyUser_Str to dbo.SFC_GetUserName(). The table needs both columns and the
            // database needs that function. The value and keyValue travel as parameters.
            string commandText = "update " + So.GetFiledName(this._tableName) + " set " + columnName + "=@value" + ",ModifyTime_Dt=GetDate(),ModifyUser_Str=dbo.SFC_GetUserName() where " + keyColumnName + "=@keyValue";
            try
            {
                return So.ExecuteNonQuery(commandText
                    , new SqlParameter("@value", value),
                    new SqlParameter("@keyValue", keyValue));
            }
            catch (Exception exception)
            {
                Log.Error("执行:" + commandText);
                Log.Error(exception.Message ?? "");
                // The failure result carries both the command text and the exception in
                // ErrorMessage.
                return new ExecuteResult
                {
                    IsSucceed = false,
                    ErrorMessage = new { CommandText = commandText, Exception = exception }
                };
            }
        }
    }

}
