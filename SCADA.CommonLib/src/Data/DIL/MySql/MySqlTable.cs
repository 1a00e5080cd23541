/*
 * Wraps one MySQL table for reads that the shared BaseTable logic leaves to each database. It
 * supplies a data version number taken from the largest RowID, paged reads with LIMIT, and a
 * single-value lookup from the first row of an ordered query. Queries run through the So helper,
 * with table and column names passed through So.GetFiledName. Filter text is spliced into the SQL
 * as written, except that GetTopN first turns ':' parameter prefixes outside quoted text into '@'.
 */
using System;
using System.Linq;
using SCADA.CommonLib.Helper;
#pragma warning disable CS0618 // 类型或成员已过时
namespace SCADA.CommonLib.Data.DIL.MySql
{
    /// <summary>
    /// MySql数据库的表
    /// </summary>
    public class MySqlTable : BaseTable
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger("MySQL Table");
        /// <summary>
        /// MySql数据库的表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="baseDB">数据库对象</param>
        public MySqlTable(string tableName, BaseDB baseDB)
            : base("ID", baseDB, tableName)
        {

        }
        /// <summary>
        /// MySql数据库的表
        /// </summary>
        /// <param name="id">主键</param>
        /// <param name="tableName">表名</param>
        /// <param name="baseDB">数据库对象</param>
        public MySqlTable(string id, BaseDB baseDB, string tableName)
            : base(id, baseDB, tableName)
        {

        }

        /// <summary>
        /// 获取当前表的数据版本号
        /// </summary>
        /// <returns></returns>
        public override long GetTableVersion()
        {
            try
            {
                // The "+0" makes MySQL return MAX(RowID) as a number. Any exception, including a
                // failed conversion of the result, is reported as version 0.
                return Convert.ToInt64(So.ExecuteScalar("select Max(RowID)+0 from " + So.GetFiledName(_tableName)).ReturnValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取表中前top条数据--分页查询数据
        /// </summary>
        /// <param name="topN">返回数据的条数</param>
        /// <param name="skip">跳过的行</param>
        /// <param name="filterString">查询条件</param>
        /// <param name="orderByString">排序</param>
        /// <param name="parameters">参数</param>
        public override System.Data.DataTable GetTopN(int topN, int skip, string filterString = "", string orderByString = "CreateTime_Dt desc", params System.Data.Common.DbParameter[] parameters)
        {


            // An empty filter becomes "1=1", so the WHERE clause built below stays valid.
            if (string.IsNullOrEmpty(filterString))
            {
                filterString = "1=1";
            }

            // Lets filters written with ':name' placeholders match parameters named with '@'.
            filterString = ReplaceParameterPrefix(filterString);

            // The Key column is appended as a final sort term unless every word of the order text
            // is the key. For Key "ID", "CreateTime_Dt desc" becomes "order by CreateTime_Dt
            // desc,ID", while "ID" alone becomes "order by ID".
            if (!string.IsNullOrEmpty(orderByString))
            {
                string[] array = orderByString.Split(new char[]{ ' ' });
                if (array == null)
                {
                    orderByString = "order by " + orderByString + "," + Key;
                }
                else if (array.ToList().Any((string t) => t.ToLower() != Key.ToLower()))
                {
                    orderByString = "order by " + orderByString + "," + Key;
                }
                else if (array.ToList().Any((string t) => t.ToLower() == Key.ToLower()))
                {
                    orderByString = "order by " + orderByString;
                }
                else
                {
                    orderByString = "order by " + Key + " asc ";
                }
            }
            else
            {
                // With no order text at all, rows are ordered by the key ascending.
                orderByString = "order by " + Key + " asc ";
            }

            // MySQL's "limit offset, count" form puts skip first. For example, skip 20 and topN 10
            // return rows 21 to 30 of the ordered result.
            string strSql = string.Format("select * from {0} where {1} {2} limit {3}, {4}", new object[]{ So.GetFiledName(_tableName), filterString, orderByString, skip, topN });
            return So.ReadDataTable(strSql, parameters);
        }


        /// <summary>
        /// 获取最新的记录
        /// </summary>
        /// <param name="filterString"></param>
        /// <param name="orderByString">排序字符串</param>
        /// <param name="valueColumnName"></param>
        /// <returns></returns>
        public override ExecuteResult<object> GetTopOne(string filterString,string valueColumnName, string orderByString = "CreateTime_Dt desc")
        {
            // Holds the built SQL outside the try block so the catch can log the exact statement
            // that failed.
            string orderByStrings = "";
            try
            {
                if (string.IsNullOrEmpty(filterString))
                {
                    // The filter here is used as given, with no ':' to '@' conversion, and no
                    // parameters are passed.
                    filterString = "1=1";
                }
                if (!string.IsNullOrEmpty(orderByString))
                {
                    orderByString = "order by " + orderByString;
                }

                // Only the first row's value of valueColumnName is fetched, so the order text
                // decides which record counts as the latest.
                string orderBySql = @"select " + So.GetFiledName(valueColumnName) + @" from " + So.GetFiledName(_tableName) + @" where " + filterString + @" " + orderByString + "  Limit 1";
                orderByStrings = orderBySql;
                return So.ExecuteScalar(orderBySql);
            }
            catch (Exception e)
            {
                Log.Error("执行:" + orderByStrings);
                Log.Error(e);
                // After logging, the exception is rethrown with "throw;", which keeps the original
                // stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// 将引号外的参数前缀":"替换为"@"
        /// </summary>
        /// <param name="sql">查询条件</param>
        /// <returns></returns>
        private static string ReplaceParameterPrefix(string sql)
        {
            var sb = new System.Text.StringBuilder(sql.Length);
            // quote holds the quote character that opened the current literal, or '\0' outside any
            // literal.
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    // Inside a literal, a backslash is copied together with the character after
                    // it. This keeps an escaped quote such as \' from ending the literal.
                    if (c == '\\' && i + 1 < sql.Length)
                    {
                        sb.Append(c);
                        c = sql[++i];
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\'' || c == '"' || c == '`')
                {
                    quote = c;
                }
                else if (c == ':')
                {
                    // For example, "Name=:n and Note='a:b'" becomes "Name=@n and Note='a:b'".
                    c = '@';
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 返回ifnull等名称--不同类型的数据库命名不一致
        /// </summary>
        /// <returns></returns>
        protected override string GetIsNullFuntionName()
        {
            // Returns IFNULL, MySQL's function for replacing NULL with a fallback value.
            return "ifnull";
        }
    }//end class
}
