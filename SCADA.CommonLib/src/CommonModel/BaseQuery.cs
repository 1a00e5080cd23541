/*
 * Builds and runs a filtered, optionally paged SELECT against the table held in SourceTable. It
 * takes the WHERE clause from the query object's own properties. Subclasses declare public
 * properties marked with QueryAttribute, and GetQueryParameter reads them by reflection, turning
 * each usable value into a condition plus DbParameter entries in the shared Parameters list. Both
 * GetCount and Query call it before sending SQL through table.So. Query then appends OrderBy and a
 * paging clause chosen by the runtime type of table.So, stores the text in SqlStr and reads a
 * DataTable on a worker task. GetQueryResult runs the count and then the data query, and each of
 * those rebuilds Parameters, so calls on one instance must not overlap.
 */
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace SCADA.CommonLib.CommonModel
{
    /// <summary>
    /// 查询基类
    /// </summary>
    public class BaseQuery : ObservableObject
    {
        /// <summary>
        /// Not serialized by Newtonsoft.Json. Every query method reads the table through the field
        /// below, so it must be set before Query or GetCount runs.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public BaseTable SourceTable
        {
            get { return table; }
            set { this.table = value; }
        }
        private BaseTable table;
        [Newtonsoft.Json.JsonIgnore]
        public string SqlStr { get; private set; }


        /// <summary>
        /// Reads straight from table, so it throws NullReferenceException while no table is set.
        /// </summary>
        public string TableName { get { return table.TableName; } }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="table">数据表对象</param>
        protected BaseQuery(BaseTable table)
        {
            this.table = table;
        }
        protected BaseQuery()
        {

        }
        /// <summary>
        /// Creates the table through the given database, passing "ID" together with the table name.
        /// </summary>
        protected BaseQuery(IDB database, string tableName)
        {
            this.table = database.CreateTable("ID", tableName);
        }

        public string OrderBy { get; set; }
        private int? _top = null;
        /// <summary>
        /// Paging takes precedence here. When both PageSize and CurrentPage are positive the row
        /// count is PageSize; otherwise it is the explicitly set value, which is null by default
        /// and means no limit.
        /// </summary>
        public int? TopN { get { if (PageSize > 0 && CurrentPage > 0) return PageSize; else return _top; } set { _top = value; } }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
        private int _skip = 0;
        /// <summary>
        /// Row offset of the page: with PageSize 20 and CurrentPage 3 this is 20 × 2 = 40. On page
        /// 1, or without paging, the product is 0 or negative, so the explicitly set value (0 by
        /// default) is used instead.
        /// </summary>
        public int Skip { get { if (PageSize * (CurrentPage - 1) > 0) return PageSize * (CurrentPage - 1); else return _skip; } set { _skip = value; } }

        /// <summary>
        /// 参数列表
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<DbParameter> Parameters { get; } = new List<DbParameter>();

        /// <summary>
        /// 获取查询结果集
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public virtual async Task<List<T>> Query<T>() where T : class, new()
        {
            // Maps the rows of the result table to T with the helper's automatic mapping switched
            // on.
            return DataTableHelper.DtToList<T>(await Query().ConfigureAwait(false), true);
        }
        public virtual async Task<int> GetCount()
        {
            // Unlike Query, this checks for a missing table and fails with a message before any
            // SQL is built.
            if (table == null)
                throw new NullReferenceException($"{GetType()} 实体查询前,SourceTable 不能为空");
            // Runs the blocking scalar call on a task so the caller's thread is not held. Errors
            // are written to Trace as warnings and rethrown unchanged.
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Uses the same WHERE text and parameters as Query but ignores OrderBy and
                    // paging, so the count is the full number of matching rows, not the size of
                    // one page.
                    StringBuilder s = new StringBuilder("select count(1) from " + table.So.GetFiledName(TableName) + " ");
                    var where = GetQueryParameter();
                    s.Append(where);
                    var res = table.So.ExecuteScalar(s.ToString(), Parameters.ToArray());
                    // A null scalar gives 0. Otherwise the value is converted to int through
                    // ConvertEx rather than cast directly.
                    if (res.ReturnValue == null) { return 0; }
                    return (int)ConvertEx.ChangeType(res.ReturnValue, typeof(int));
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(e.ToString());
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取查询结果集
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public virtual async Task<List<T>> Query<T>(bool autoMapper, Dictionary<string, string> mapping = null) where T : class, new()
        {
            return DataTableHelper.DtToList<T>(await Query().ConfigureAwait(false), autoMapper, mapping);
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public async Task<ExecuteResult<DataTable>> Query()
        {
            // 检查是否有错误
            var err = this.Error;
            // A non-empty Error stops the query early: the result carries the message and a null
            // table, and no SQL is built or run.
            if (!string.IsNullOrEmpty(this.Error))
            {
                return new ExecuteResult<DataTable>()
                {
                    ReturnValue = null,
                    ErrorMessage = err,
                };
            }
            StringBuilder sb = new StringBuilder("select * from " + table.So.GetFiledName(TableName) + " ");
            var where = GetQueryParameter();
            sb.Append(where);
            // OrderBy is inserted verbatim, so it must hold a whole clause including the ORDER BY
            // keyword. The Oracle branch below relies on the same form when it places OrderBy
            // inside OVER ( ).
            sb.Append(" " + OrderBy + " ");
            // Paging is added only when TopN is positive. A provider type not matched below leaves
            // the statement unpaged.
            if (TopN != null && TopN > 0)
            {
                if (table.So is SQLHelper)
                {
                    // SQL Server's OFFSET/FETCH needs an ORDER BY, so a constant GetDate()
                    // ordering is supplied when the caller gave none. Example: PageSize 20 and
                    // CurrentPage 3 give offset 40 rows fetch next 20 rows only.
                    string order = " ORDER BY GetDate()";
                    if (string.IsNullOrEmpty(OrderBy))
                    {
                        sb.Append($" {order} ");
                    }
                    sb.Append($" offset {Skip} rows fetch next {TopN} rows only");
                }
                else if (table.So is MySQLHeleper || table.So is SQLiteHelper)
                {
                    // MySQL and SQLite take the offset first and then the count, so page 3 of 20
                    // becomes limit 40, 20.
                    sb.Append($" limit {Skip}, {TopN}");
                }
                else if (table.So is OracleHelper)
                {
                    // Oracle is paged by numbering rows with ROW_NUMBER over the ordering (sysdate
                    // when none is given). It keeps rn between Skip+1 and Skip+TopN, which is 41
                    // and 60 for page 3 of 20.
                    string order = " ORDER BY sysdate";
                    if (!string.IsNullOrEmpty(OrderBy))
                    {
                        order = OrderBy;
                    }
                    var newsql = new[]
                    {
                        "select * from(",
                        $"SELECT t.*, ROW_NUMBER() OVER ( {order} ) AS rn ",
                        $" FROM {table.So.GetFiledName(TableName)} t {where})",
                        $" where rn between {Skip + 1} and {Skip + TopN}"
                    };
                    // The Oracle statement replaces everything built so far and reuses the same
                    // WHERE text. The trailing OrderBy appended earlier is dropped, because the
                    // ordering now sits inside OVER.
                    sb = new StringBuilder(string.Concat(newsql));
                }
                else if (table.So is NpgSQLHelper)
                {
                    // PostgreSQL puts the count before the offset: limit 20 OFFSET 40 for page 3
                    // of 20.
                    sb.Append($"limit {TopN} OFFSET {Skip}");
                }
            }
            // Holds the last statement generated, readable after the call.
            SqlStr = sb.ToString();

            return await Query(SqlStr, Parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears and refills Parameters, then returns the WHERE clause text, which is empty when
        /// no attributed property has a usable value. The first condition gets the prefix " where "
        /// and each later one " AND ", so all conditions must hold together.
        /// </summary>
        private string GetQueryParameter()
        {
            StringBuilder where = new StringBuilder();
            Parameters.Clear();
            // Reads the properties of the runtime type, so properties declared in subclasses such
            // as CommonQuery are included.
            foreach (var pi in GetType().GetProperties())
            {
                var arr = pi.GetCustomAttribute<QueryAttribute>();
                if (arr != null)
                {
                    string column;
                    // Without an explicit QueryColumn, the property name itself is used as the
                    // column name.
                    if (string.IsNullOrEmpty(arr.QueryColumn))
                    {
                        column = table.So.GetFiledName(pi.Name);
                    }
                    else
                    {
                        column = table.So.GetFiledName(arr.QueryColumn);
                    }

                    var value = pi.GetValue(this, null);
                    // Enum and nullable enum values are bound as their int value.
                    if (pi.PropertyType.IsEnum || Nullable.GetUnderlyingType(pi.PropertyType)?.IsEnum == true)
                    {
                        if (value != null)
                        {
                            value = (int)value;
                        }
                    }
                    else if (pi.PropertyType == typeof(bool) || (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericArguments()?[0] == typeof(bool)))
                    {
                        // bool and bool? values are bound as 1 or 0.
                        if (value != null)
                        {
                            if ((bool)value)
                            {
                                value = 1;
                            }
                            else
                            {
                                value = 0;
                            }
                        }
                    }

                    // A null value adds no condition, so a filter property left unset means no
                    // filtering on it.
                    if (value != null)
                    {
                        // Empty strings are skipped the same way as null.
                        if (pi.PropertyType == typeof(string))
                        {
                            if (value as string is string str3 && str3.Length <= 0)
                            {
                                continue;
                            }
                        }
                        if (typeof(DateRange).IsAssignableFrom(pi.PropertyType))
                        {
                            var date = value as DateRange;
                            // A range whose TimeInterval is All adds no condition. Otherwise the
                            // column must lie between StartDate and EndDate, bound as two
                            // parameters named after the property with _StartDate and _EndDate
                            // suffixes. Because DateRange stops one second before the end of its
                            // period, BETWEEN's inclusive bounds cover exactly the period.
                            if (date.TimeInterval != DateRangeInterval.All)
                            {
                                var startDate = table.So.GetParameterName(pi.Name + "_StartDate");
                                var endDate = table.So.GetParameterName(pi.Name + "_EndDate");
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + " between " +
                            startDate + " and " + endDate);
                                var start = table.So.GetDBParameter(startDate, value.GetValueByPath("StartDate"));
                                Parameters.Add(start);
                                var end = table.So.GetDBParameter(endDate, value.GetValueByPath("EndDate"));
                                Parameters.Add(end);
                            }
                        }
                        else if (value is IList list)
                        {
                            if (list.Count > 0)
                            {
                                // Each list element gets its own parameter numbered from 1, so a
                                // property Status holding three values yields Status_1, Status_2
                                // and Status_3 inside IN ( ). An empty list adds no condition.
                                int index = 1;
                                List<string> s = new List<string>();
                                foreach (var val in list)
                                {
                                    var key = table.So.GetParameterName($"{pi.Name}_{index}");
                                    s.Add(key);
                                    Parameters.Add(table.So.GetDBParameter($"{pi.Name}_{index}", val));
                                    index++;
                                }

                                where.Append((where.Length > 0 ? " AND " : " where ") + column + " in (" +
                            string.Join(",", s) + ")");
                            }


                        }
                        else
                        {
                            // The QueryOperator picks the comparison written between the column
                            // and this parameter key, and Default behaves like Equal.
                            string key = table.So.GetParameterName(pi.Name);
                            if (arr.QueryOperator == QueryOperator.Equal || arr.QueryOperator == QueryOperator.Default)
                            {
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + "=" + key);
                            }
                            else if (arr.QueryOperator == QueryOperator.Bigger)
                            {
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + ">" + key);
                            }
                            else if (arr.QueryOperator == QueryOperator.Smaller)
                            {
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + "<" + key);
                            }
                            else if (arr.QueryOperator == QueryOperator.Like)
                            {
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + " like " + key);
                            }
                            else if (arr.QueryOperator == QueryOperator.NotEqual)
                            {
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + " <> " + key + " ");
                            }
                            else if (arr.QueryOperator == QueryOperator.IsNull)
                            {
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + " is null ");
                            }
                            else if (arr.QueryOperator == QueryOperator.NotNull)
                            {
                                where.Append((where.Length > 0 ? " AND " : " where ") + column + " is not null ");
                            }
                            // For Like, the value is wrapped as %value% so it matches anywhere in
                            // the column. Every other operator binds the value unchanged.
                            if (arr.QueryOperator == QueryOperator.Like)
                            {
                                var param = table.So.GetDBParameter(pi.Name, $"%{value}%");
                                Parameters.Add(param);
                            }
                            else
                            {
                                var param = table.So.GetDBParameter(pi.Name, value);
                                Parameters.Add(param);
                            }
                        }
                    }

                }
            }

            return where.ToString();
        }

        /// <summary>
        /// Reads the table on a worker task and names the returned DataTable after the source
        /// table. Failures are traced as warnings and rethrown.
        /// </summary>
        private async Task<DataTable> Query(string sqlStr, List<DbParameter> parameters)
        {
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    var sw = new Stopwatch();
                    sw.Start();
                    var res = table.So.ReadDataTable(sqlStr, Parameters.ToArray());
                    if (res != null)
                    {
                        res.TableName = TableName;
                    }
                    sw.Stop();
                    return res;
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(e.ToString());
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取查询结果<see cref="QueryResult"/>
        /// </summary>
        /// <returns></returns>
        public async Task<QueryResult<T>> GetQueryResult<T>() where T : class, new()
        {
            // Total comes from GetCount before the rows are read, and both calls rebuild the same
            // Parameters list in turn.
            QueryResult<T> res = new QueryResult<T>();
            res.Total = await GetCount();
            res.Datas = await Query<T>();
            res.PageSize = PageSize;
            res.CurrentPage = CurrentPage;

            return res;
        }
        public async Task<QueryResult> GetQueryResult()
        {
            QueryResult res = new QueryResult();
            res.Total = await GetCount();
            res.Datas = await Query();
            res.PageSize = PageSize;
            res.CurrentPage = CurrentPage;

            return res;
        }
        /// <summary>
        /// 获取查询结果<see cref="QueryResult{T}"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <returns></returns>
        public static async Task<QueryResult<T>> GetQueryResult<T>(BaseQuery query) where T : class, new()
        {
            QueryResult<T> res = new QueryResult<T>();
            // A null query yields a result with only Message set, leaving Total at 0 and Datas
            // null, instead of throwing.
            if (query == null)
            {
                res.Message = "查询条件不能为空";
            }
            else
            {
                res.Total = await query.GetCount();
                res.PageSize = query.PageSize;
                res.CurrentPage = query.CurrentPage;
                res.Datas = await query.Query<T>();
            }

            return res;
        }
    }

    /// <summary>
    /// 通用查询
    /// </summary>
    public class CommonQuery : BaseQuery
    {
        /// <summary>
        /// Filters only on CreateTime, matched against the column CreateTime_Dt. With the
        /// parameterless constructor, SourceTable must be assigned before querying.
        /// </summary>
        public CommonQuery(BaseTable table) : base(table)
        {
        }
        public CommonQuery()
        {
        }

        /// <summary>
        /// 创建日期
        /// </summary>
        [Query("CreateTime_Dt", QueryOperator.Default)]
        public DateRange CreateTime { get; set; }

    }
}
