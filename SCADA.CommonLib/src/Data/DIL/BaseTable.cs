/*
 * Provides table-bound data access. Each instance is tied to one database table and a key name,
 * and builds delete, select, aggregate, insert and update SQL text for that table. It runs that
 * text through the BaseDataHelper reached by DataBase.SO. Table and column names mostly go through
 * So.GetFiledName, and values travel as DbParameters built by So.GetDBParameter or by the
 * UpdateItem helpers GetFilterString, GetUpdateString and GetInsertString; filter, order-by and
 * some column strings are placed into the text as given. Expression overloads first turn a
 * predicate into SQL text plus a name/value dictionary with WhereBuilder and then fall into the
 * string-and-dictionary overloads, while typed overloads map the resulting DataTable with
 * DataTableHelper.DtToList. Async variants wrap the synchronous calls in Task.Run, and paging,
 * table version and top-one lookups are left abstract for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using log4net;
using SCADA.CommonLib.Helper;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;

namespace SCADA.CommonLib.Data.DIL
{
    /// <summary>
    /// 表的基类
    /// </summary>
    public abstract class BaseTable : ITable
    {
        #region 属性

        /// <summary>
        /// 所属数据库操作定义类
        /// </summary>
        public BaseDataHelper So { get { return this.DataBase.SO; } }
        /// <summary>
        /// 所属数据库操作类
        /// </summary>
        public BaseDB DataBase { get; private set; }


        /// <summary>
        /// 此表的ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            // The setter changes the table every later statement targets, because each method
            // reads _tableName at the moment it builds its SQL.
            set { _tableName = value; }
        }

        /// <summary>
        /// 键值名称
        /// </summary>
        public string Key { get { return this._key; } }
        #endregion
        #region 事件


        /// <summary>
        /// 执行成功之后
        /// </summary>
        public event ProcessReportEventHandler ProcessReport;

        /// <summary>
        /// 执行失败之后
        /// </summary>
        public event ExecuteErrorEventHandler ExecuteError;


        #endregion
        #region 字段

        /// <summary>
        /// 表名
        /// </summary>
        protected string _tableName;

        /// <summary>
        /// 键值名称
        /// </summary>
        protected string _key;

        /// <summary>
        /// 日志对象
        /// </summary>
        private ILog Log;

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="baseDB"></param>
        protected BaseTable(BaseDB baseDB)
        {
            // DataBase must be assigned before anything else, because the So property reads
            // DataBase.SO on every access.
            DataBase = baseDB;
            // One logger named Access Table is fetched per instance; the catch blocks below write
            // the failing SQL text and the error to it.
            Log = LogManager.GetLogger("Access Table");
            // Subscription runs inside a thread-pool task, so it may not yet be in place when the
            // constructor returns, and events raised by SO in that window are not handled by this
            // instance.
            Task.Factory.StartNew(() =>
            {
                // Removing each handler before adding it keeps this instance subscribed at most
                // once; the delegates target this instance, so handlers of other tables sharing
                // the same SO are left attached.
                baseDB.SO.ProcessReport -= So_ProcessReport;
                baseDB.SO.ProcessReport += So_ProcessReport;
                baseDB.SO.ExecuteError -= So_ExecuteError;
                baseDB.SO.ExecuteError += So_ExecuteError;
            });

        }

        /// <summary>
        /// 构造函数 使用ID作为键值名称
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="baseDB">数据库操作类</param>
        protected BaseTable(string id, BaseDB baseDB)
            : this(baseDB)
        {
            // The same id serves as both ID and key column name, so Key returns exactly the id
            // passed in.
            this.ID = id;
            this._key = id;
            // Without an explicit name, the table is the runtime subclass name: an instance of a
            // subclass called AlarmLog targets table AlarmLog.
            this._tableName = this.GetType().Name;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="baseDB">数据库操作类</param>
        /// <param name="tableName">此表在数据库中的名称</param>
        protected BaseTable(string id, BaseDB baseDB, string tableName)
            : this(baseDB)
        {
            // Same as the two-argument constructor, except that the table name comes from the
            // caller instead of the class name.
            this.ID = id;
            this._key = id;
            this._tableName = tableName;
        }

        #endregion

        #region 事件响应函数
        void So_ExecuteError(SqlErrorInfo ErrorInfo)
        {

        }

        void So_ProcessReport(DataBaseUpProcess DBBaseUpProcess)
        {

        }

        #endregion

        #region 删除


        /// <summary>
        /// 根据条件批量删除数据
        /// </summary>
        /// <param name="selectFilterItemsList"></param>
        /// <returns></returns>
        public ExecuteResult Delete(List<UpdateItem[]> selectFilterItemsList)
        {
            // One command per filter set is built first, and all of them are handed to
            // So.ExecuteNonQuery in a single call; an empty input list hands over an empty command
            // list.
            List<DbCommand> dbCommandList = new List<DbCommand>();
            string sql = "";
            for (int i = 0; i < selectFilterItemsList.Count(); i++)
            {
                DbCommand dbcommand = So.GetCommand();
                string filterStr;
                List<DbParameter> paramList;
                // Each command holds only its own parameters, so numbering starts at 1 again for
                // every filter set.
                So.GetFilterString(selectFilterItemsList[i], out filterStr, out paramList, 1);
                dbcommand.Parameters.AddRange(paramList.ToArray());
                // sql is overwritten on each pass, so after the loop it holds only the last
                // statement, which is what gets logged if execution fails.
                sql = "delete from " + So.GetFiledName(_tableName) + " where " + filterStr;
                dbcommand.CommandText = sql;
                dbCommandList.Add(dbcommand);
            }
            // Only execution is guarded here; an exception raised while building the commands, for
            // example inside GetFilterString, propagates to the caller.
            try
            {
                return So.ExecuteNonQuery(dbCommandList);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message);
                // The failure result carries only the exception message as a string, while the
                // other delete overloads store an anonymous object holding both the SQL and the
                // exception.
                return new ExecuteResult { ErrorMessage = exc.Message, IsSucceed = false };
            }
        }


        ///<summary>
        /// 删除若干条记录
        /// </summary>
        /// <param name="selectFilterItem">表除键值以外的特定列</param>
        /// <returns></returns>
        [ObsoleteAttribute("批量删除已经改为Linq")]
        public ExecuteResult Delete(params UpdateItem[] selectFilterItem)
        {
            string sql = "";
            try
            {
                string filterStr;
                List<DbParameter> paramList;
                // Filter parameters are numbered from 1 and are the only parameters in this
                // statement.
                So.GetFilterString(selectFilterItem, out filterStr, out paramList, 1);
                sql = "delete from " + So.GetFiledName(_tableName) + " where " + filterStr;
                // The delete text is sent through ReadDataTable and the returned table is
                // discarded; success is reported by ExecuteResult's conversion from bool, not by a
                // result produced by So.
                So.ReadDataTable(sql, paramList.ToArray());
                return true;
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                // ErrorMessage receives an anonymous object with the SQL text and the exception,
                // so callers get both rather than a plain string.
                return new ExecuteResult() { IsSucceed = false, ErrorMessage = new { sql, exc } };
            }
        }

        /// <summary>
        /// 按照表达式进行删除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="expression"></param>
        /// <returns></returns>
        public ExecuteResult Delete<T>(Expression<Func<T, bool>> expression)
        {
            // WhereBuilder returns SQL text plus a name-to-value dictionary; the string overload
            // below turns each entry into a DbParameter, so the names in the text and the keys
            // must agree.
            var part = new WhereBuilder(this.So).ToSql(expression);
            return Delete(part.Sql, part.Parameters);
        }
        /// <summary>
        /// 按条件进行删除
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="paras">参数</param>
        /// <returns></returns>
        public ExecuteResult Delete(string filter, Dictionary<string, object> paras)
        {
            var sql = "delete from " + So.GetFiledName(_tableName) + " where " + filter;
            // paras?.Count > 0 is false both for null, where the null-conditional gives null and
            // null > 0 is false, and for an empty dictionary, so either case runs the statement
            // without parameters.
            if (paras?.Count > 0)
            {
                // Each dictionary entry becomes one DbParameter named by its key, so keys must
                // match the placeholders written in filter.
                var backpars = paras.Select(t =>
                {
                    return So.GetDBParameter(t.Key, t.Value);
                }).ToArray();
                // There is no try/catch in this overload, so an exception from So reaches the
                // caller directly.
                return So.ExecuteNonQuery(sql, backpars);
            }
            else
            {
                return So.ExecuteNonQuery(sql);
            }
        }
        /// <summary>
        /// 按条件删除
        /// </summary>
        /// <param name="fileterStr"></param>
        /// <returns></returns>
        public ExecuteResult Delete(string fileterStr)
        {
            // The null literal binds to Delete(string, Dictionary) and not to Delete(string key,
            // object value), because Dictionary is the more specific parameter type; the filter
            // therefore runs with no parameters.
            return Delete(fileterStr, null);
        }


        /// <summary>
        /// 根据键值删除数据
        /// </summary>
        /// <param name="key">列名</param>
        /// <param name="value">键值</param>
        /// <returns>是否成功</returns>
        public ExecuteResult Delete(string key, object value)
        {
            string sql = "";
            try
            {
                // The key value travels as a parameter named from KeyValue, while the column name
                // goes through GetFiledName. Every row whose key column equals value is deleted,
                // not just one.
                string parameterName = So.GetParameterName("KeyValue");
                sql = "delete from " + So.GetFiledName(_tableName) + " where " + So.GetFiledName(key) + "=" + parameterName + " ";
                DbParameter par = So.GetDBParameter(parameterName, value);
                return So.ExecuteNonQuery(sql, par);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return new ExecuteResult() { IsSucceed = false, ErrorMessage = new { sql, exc } };
            }
        }
        /// <summary>
        /// 删除早于某时间的记录
        /// </summary>
        /// <param name="lastTime"></param>
        /// <param name="timeColumnName">时间列</param>
        /// <returns></returns>
        public ExecuteResult DeleteOldData(DateTime lastTime, string timeColumnName = "CreateTime_Dt")
        {
            var paraName = So.GetParameterName("dateTime");
            // The comparison is strict: with lastTime at 08:00, a row stamped exactly 08:00 is
            // kept and a row at 07:59 is deleted. No try/catch surrounds this call.
            var sql = "delete from " + So.GetFiledName(_tableName) + " where " + So.GetFiledName(timeColumnName) + "<" + paraName;
            var par = So.GetDBParameter(paraName, lastTime);
            return So.ExecuteNonQuery(sql, par);
        }

        #endregion

        #region 数据查询

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetData()
        {
            string sql = "";
            try
            {
                // Without a where clause, every row of the table is read.
                sql = "select * from " + So.GetFiledName(_tableName);
                DataTable result = So.ReadDataTable(sql);
                // Renaming happens only for a non-null result; on any exception the method logs
                // and returns null, so callers of GetData must handle null.
                if (result != null)
                {
                    result.TableName = _tableName;
                }
                return result;
            }
            catch (Exception exc)
            {
                Log.Error($"执行:{sql}");
                Log.Error($"{exc}");
                return null;
            }
        }


        /// <summary>
        /// 获取数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetData<T>()
        {
            // A null table from GetData is passed on to DtToList unchanged.
            var dt = GetData();
            return DataTableHelper.DtToList<T>(dt, true);
        }


        /// <summary>
        /// 异步获取数据
        /// </summary>
        /// <param name="filterStr"></param>
        /// <returns></returns>
        /// <param name="paras">参数</param>
        public async Task<DataTable> AsyncGetData(string filterStr, Dictionary<string, object> paras = null)
        {
            // Task.Run moves the blocking synchronous query onto a thread-pool thread; the
            // database call itself stays synchronous. The other async wrappers below follow the
            // same pattern.
            return await Task.Run(() =>
            {
                return GetData(filterStr, paras);
            });
        }


        /// <summary>
        /// 异步获取数据
        /// </summary>
        /// <returns></returns>
        public async Task<DataTable> AsyncGetData()
        {
            return await Task.Run(() =>
            {
                return GetData();
            });
        }


        /// <summary>
        /// 异步获取数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<List<T>> AsyncGetData<T>()
        {
            return await Task.Run(() =>
            {
                return GetData<T>();
            });
        }


        /// <summary>
        /// 异步获取数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filterStr"></param>
        /// <param name="paras">参数</param>
        /// <returns></returns>
        public async Task<List<T>> AsyncGetData<T>(string filterStr, Dictionary<string, object> paras = null)
        {
            return await Task.Run(() =>
            {
                return GetData<T>(filterStr, paras);
            });
        }


        /// <summary>
        /// 根据条件查询数据
        /// </summary>
        /// <param name="filterStr">条件</param>
        /// <param name="paras">参数</param>
        /// <returns></returns>
        public DataTable GetData(string filterStr, Dictionary<string, object> paras = null)
        {
            string sql = "";
            try
            {
                // The filter text is placed after where as given, so it must be a complete
                // condition, and any placeholders in it must match the dictionary keys.
                sql = "select * from " + So.GetFiledName(_tableName) + "  where " + filterStr;
                DataTable result = null;

                // Unlike Delete(string, Dictionary), an empty but non-null dictionary still takes
                // the parameter path and passes an empty parameter array.
                if (paras != null)
                {
                    var backpars = paras.Select(t =>
                   {
                       return So.GetDBParameter(t.Key, t.Value);
                   }).ToArray();
                    result = So.ReadDataTable(sql, backpars);
                }
                else
                {
                    result = So.ReadDataTable(sql);
                }
                if (result != null)
                {
                    result.TableName = _tableName;
                }
                return result;
            }
            catch (Exception exc)
            {
                Log.Error($"执行:" + sql);
                Log.Error($"{exc}");
                return null;
            }
        }

        /// <summary>
        /// 根据查询条件获得数据
        /// </summary>
        /// <param name="filterStr">过滤条件</param>
        /// <param name="paras">参数</param>
        /// <returns></returns>
        public List<T> GetData<T>(string filterStr, Dictionary<string, object> paras = null)
        {
            var dt = GetData(filterStr, paras);
            return DataTableHelper.DtToList<T>(dt, true);
        }


        /// <summary>
        /// 异步获取数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public async Task<List<T>> AsyncGetData<T>(Expression<Func<T, bool>> predicate, string orderby = null)
        {
            return await Task.Run(() =>
            {
                return GetData<T>(predicate,orderby);
            });
        }



        /// <summary>
        /// 根据条件获得数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public List<T> GetData<T>(Expression<Func<T, bool>> predicate, string orderby = null)
        {
            // A null Sql from WhereBuilder is replaced by an empty string.
            var where = new WhereBuilder(this.So).ToSql(predicate);
            if (string.IsNullOrEmpty(orderby))
            {
                return GetData<T>(where.Sql ?? "", where.Parameters);
            }
            else
            {
                // An order-by clause is appended to the filter text itself, so GetData receives
                // <condition> order by CreateTime_Dt desc and places all of it after where.
                return GetData<T>(where.Sql + " order by " + orderby, where.Parameters);
            }
        }



        /// <summary>
        /// 根据条件判断是否存在
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate">如果pridicate为null则查询总数</param>
        /// <returns></returns>
        public async Task<bool> AsyncExist<T>(Expression<Func<T, bool>> predicate)
        {
            return await Task.Run(() =>
            {
                return Exist<T>(predicate);
            });
        }

        /// <summary>
        /// 根据条件判断表达式是否存在
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public bool Exist<T>(Expression<Func<T, bool>> predicate)
        {
            // Existence is decided by running the count aggregate on the translated filter and
            // testing it against zero.
            var where = new WhereBuilder(this.So).ToSql(predicate);
            return Exist(where.Sql ?? "", where.Parameters);
        }


        /// <summary>
        /// 表中是否存在匹配条件的数据
        /// </summary>
        /// <returns></returns>
        public bool Exist(string filterStr)
        {
            // A call with only a filter binds to this overload rather than the one with the
            // optional dictionary. Count falls back to 0 when the aggregate query fails, so a
            // failed query reads as no matching data.
            return Convert.ToInt64(Count(filterStr, null)) > 0;
        }

        /// <summary>
        /// 表中是否存在匹配条件的数据
        /// </summary>
        /// <returns></returns>
        /// <param name="paras">参数</param>
        public bool Exist(string filterStr, Dictionary<string, object> paras = null)
        {
            return Convert.ToInt64(Count(filterStr, paras)) > 0;
        }
        #endregion
        #region 数据聚合函数
        /// <summary>
        /// 聚合是否为空
        /// </summary>
        /// <returns></returns>
        protected virtual string GetIsNullFuntionName()
        {
            // Wrapping the aggregate in this function with 0 makes an aggregate over zero matching
            // rows return 0 instead of SQL NULL; subclasses can override the name returned here.
            return "isNull";
        }


        /// <summary>
        /// 获得某列去重后的数据
        /// </summary>
        /// <param name="filterString"></param>
        /// <param name="distinctColumnNames">去重的列的列名</param>
        /// <returns></returns>
        public DataTable GetDistinctData(string filterString, params string[] distinctColumnNames)
        {
            // A null or empty filter becomes 1=1, so the where keyword always has a condition
            // after it.
            if (filterString == null || String.IsNullOrEmpty(filterString))
            {
                filterString = "1=1";
            }
            // Each column name goes through GetFiledName, and the names are joined with commas.
            // For Line and Shift with no filter, the statement is select Distinct <Line>,<Shift>
            // from <table> where 1=1, with <x> standing for GetFiledName's output.
            var columns = string.Join(",", distinctColumnNames.Select(t => { return So.GetFiledName(t); }));
            string sql = "select Distinct " + columns + " from " + So.GetFiledName(_tableName) + " where " + filterString + " ";
            try
            {
                // No parameters are passed, so filterString cannot contain placeholders here.
                return So.ReadDataTable(sql);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return null;
            }
        }


        /// <summary>
        /// 获得某列去重后的数据
        /// </summary>
        /// <param name="filterString"></param>
        /// <param name="distinctColumnNames">去重的列的列名</param>
        /// <returns></returns>
        public List<T> GetDistinctData<T>(string filterString, params string[] distinctColumnNames)
        {
            var dt = GetDistinctData(filterString, distinctColumnNames);
            return DataTableHelper.DtToList<T>(dt, true);
        }

        /// <summary>
        /// 获得最早或者最晚入库的几条数据
        /// </summary>
        /// <param name="topN">条数</param>
        /// <returns></returns>
        public DataTable GetTopN(int topN)
        {
            // Every GetTopN overload ends at the abstract GetTopN(int, int, string, string, params
            // DbParameter[]) that the subclass implements; this one asks for topN rows with no
            // skip, filter or order.
            return GetTopN(topN, 0, null, null);
        }
        /// <summary>
        /// 获得列表 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <returns></returns>
        public List<T> GetTopN<T>(int topN)
        {
            var dt = GetTopN(topN);
            return DataTableHelper.DtToList<T>(dt, true);
        }
        /// <summary>
        /// 获得最早或者最晚入库的几条数据
        /// </summary>
        /// <param name="topN"></param>
        /// <returns></returns>
        public DataTable GetTopN(int topN, int skip)
        {
            return GetTopN(topN, skip, null, null);
        }

        /// <summary>
        /// 获得列表 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="skip"></param>
        /// <returns></returns>
        public List<T> GetTopN<T>(int topN, int skip)
        {
            var dt = GetTopN(topN, skip);
            return DataTableHelper.DtToList<T>(dt, true);
        }

        /// <summary>
        /// 获得最早或者最晚入库的几条数据
        /// </summary>
        /// <param name="topN">条数</param>
        /// <param name="filterString">过滤条件</param>
        /// <param name="orderByString">Order By 后面的语句</param>
        /// <returns></returns>
        public DataTable GetTopN(int topN, string filterString = null, string orderByString = null)
        {
            return GetTopN(topN, 0, filterString, orderByString);
        }

        /// <summary>
        /// 获得列表 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="filterString"></param>
        /// <param name="orderByString"></param>
        /// <returns></returns>
        public List<T> GetTopN<T>(int topN, string filterString = null, string orderByString = null)
        {
            var dt = GetTopN(topN, filterString, orderByString);
            return DataTableHelper.DtToList<T>(dt, true);
        }

        /// <summary>
        /// 获得最早或者最晚入库的几条数据
        /// </summary>
        /// <param name="topN">条数</param>
        /// <param name="skip">跳过条数</param>
        /// <param name="filterString">过滤条件</param>
        /// <param name="orderByString">Order By 后面的语句</param>
        /// <returns></returns>
        public DataTable GetTopN(int topN, int skip, string filterString = null, string orderByString = null)
        {
            // The explicit null is passed to the params array in normal form, so the abstract
            // overload receives a null parameters array, not an empty one, and implementations
            // must accept null.
            return GetTopN(topN, skip, filterString, orderByString, null);
        }

        /// <summary>
        /// 获得列表 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="skip"></param>
        /// <param name="filterString"></param>
        /// <param name="orderByString"></param>
        /// <returns></returns>
        public List<T> GetTopN<T>(int topN, int skip, string filterString = null, string orderByString = null)
        {
            var dt = GetTopN(topN, skip, filterString, orderByString);
            return DataTableHelper.DtToList<T>(dt, true);
        }
        /// <summary>
        /// 获得列表 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="skip"></param>
        /// <param name="filterString"></param>
        /// <param name="orderByString"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<T> GetTopN<T>(int topN, int skip, string filterString, string orderByString, params DbParameter[] parameters)
        {
            var dt = GetTopN(topN, skip, filterString, orderByString, parameters);
            return DataTableHelper.DtToList<T>(dt, true);
        }
        /// <summary>
        /// 查询当前表中一定数目的数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="skip">跳过</param>
        /// <param name="filterExpression">过滤条件</param>
        /// <param name="orderByString"></param>
        /// <returns></returns>
        public List<T> GetTopN<T>(Expression<Func<T, bool>> filterExpression, int topN,int skip=0, string orderByString = null)
        {
            // With no expression the query runs unfiltered. Otherwise WhereBuilder's dictionary is
            // converted to DbParameters, because the abstract GetTopN takes DbParameter[] rather
            // than a dictionary.
            if (filterExpression == null)
            {
                return GetTopN<T>(topN, skip, null, orderByString);
            }
            var where = new WhereBuilder(this.So).ToSql(filterExpression);

            return GetTopN<T>(topN, skip, where.Sql, orderByString, where.Parameters.Select(t => { return So.GetDBParameter(t.Key, t.Value); }).ToArray());
        }
        /// <summary>
        /// 获得某条件下某列的聚合值
        /// </summary>
        /// <param name="valueColumnName">列名</param>
        /// <param name="groupByType">聚合类型</param>
        /// <param name="filterStr">条件</param>
        /// <param name="paras">参数</param>
        /// <returns>聚合值</returns>
        public object GetGroupValue(string valueColumnName, GroupByType groupByType, string filterStr, Dictionary<string, object> paras = null)
        {
            // An empty filter becomes 1=1 so the generated where clause stays complete.
            if (string.IsNullOrEmpty(filterStr))
            {
                filterStr = " 1=1 ";
            }
            // The statement has the shape isNull(<type>(<column>),0), with the enum name written
            // into the text by ToString(). For column Amount, GroupByType.SUM and no filter, it
            // becomes select isNull(SUM(<Amount>),0) from <table> where  1=1.
            string sql = string.Format("select {0}({1}({2}),0) from {3} where {4} ", GetIsNullFuntionName(), groupByType.ToString(), So.GetFiledName(valueColumnName), So.GetFiledName(_tableName), filterStr);
            try
            {
                // Without a dictionary, daras is null and is passed on as a null parameter array.
                var daras = paras?.Select(t =>
                {
                    return So.GetDBParameter(t.Key, t.Value);
                }).ToArray();
                ExecuteResult<object> result = So.ExecuteScalar(sql, daras);
                // The ExecuteResult is tested directly as a condition, so its bool conversion
                // decides success. A failed result and a thrown exception both give null, which
                // Count, Sum and Avg turn into 0.
                if (result)
                {
                    return result.ReturnValue;
                }
                return null;
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return null;
            }
        }


        /// <summary>
        /// 获得某条件下某列按分组列聚合后的数值
        /// </summary>
        /// <param name="valueColumnName">列名</param>
        /// <param name="groupByType">聚合类型</param>
        /// <param name="filterStr">条件</param>
        /// <param name="groupColumns">分组列,为空时返回整体聚合值</param>
        /// <returns>聚合后的DataTable</returns>
        public object GetGroupValue(string valueColumnName, GroupByType groupByType, string filterStr, params string[] groupColumns)
        {
            // Without group columns, this overload delegates to the scalar one. The cast makes the
            // null argument pick the dictionary overload instead of being ambiguous with this
            // params overload.
            if (groupColumns == null || groupColumns.Length == 0)
            {
                return GetGroupValue(valueColumnName, groupByType, filterStr, (Dictionary<string, object>)null);
            }
            if (string.IsNullOrEmpty(filterStr))
            {
                filterStr = " 1=1 ";
            }
            var columns = string.Join(",", groupColumns.Select(t => So.GetFiledName(t)));
            // Group columns appear in the select list before the aggregate and again after Group
            // By. For Line and Shift with SUM of Amount, it gives select
            // <Line>,<Shift>,isNull(SUM(<Amount>),0) from <table> where 1=1 Group By
            // <Line>,<Shift>.
            string sql = string.Format("select {5},{0}({1}({2}),0) from {3} where {4} Group By {5}", GetIsNullFuntionName(), groupByType, So.GetFiledName(valueColumnName), So.GetFiledName(_tableName), filterStr, columns);
            try
            {
                // The result is a DataTable with one row per group, returned as object; no
                // parameters are passed, so filterStr cannot hold placeholders.
                return So.ReadDataTable(sql);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return null;
            }
        }


        /// <summary>
        /// 获得某条件下某列聚合后的数值
        /// </summary>
        /// <param name="valueColumnName">列名</param>
        /// <param name="groupByType">聚合类型</param>
        /// <param name="selectFilterItems">条件</param>
        /// <returns>聚合后的DataTable</returns>
        public DataTable GetGroupValue(string valueColumnName, GroupByType groupByType, List<UpdateItem> selectFilterItems, params string[] GroupColumns)
        {
            // For columns A and B, the loop builds  Group By A,B, and the last character is then
            // cut, leaving  Group By A,B. The names here are used as given, not passed through
            // GetFiledName.
            string group = " Group By ";
            foreach (string column in GroupColumns)
            {
                group += column + ",";
            }
            if (group.Length > 1)
            {
                group = group.Remove(group.Length - 1);
            }
            string filterStr;
            List<DbParameter> paramList;
            // Filter parameters start at index 1 and are the only parameters in this statement.
            So.GetFilterString(selectFilterItems, out filterStr, out paramList, 1);
            // The value column is inserted raw, and only the aggregate is selected, so the
            // returned rows do not include the group column values.
            string sql = string.Format("select {0}({1}({2}),0) from {3} where {4} {5}", GetIsNullFuntionName(), groupByType, valueColumnName, So.GetFiledName(_tableName), filterStr, group);
            try
            {

                return So.ReadDataTable(sql, paramList.ToArray());
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return null;
            }
        }




        #endregion

        #region 获取单一数据

        /// <summary>
        /// 获得所在所有组选择项大于某值
        /// </summary>
        /// <param name="valueColumnName"></param>
        /// <param name="selectFilterItems"></param>
        /// <returns></returns>
        public ExecuteResult<object> GetValue(string valueColumnName, params UpdateItem[] selectFilterItems)
        {
            string filterStr;
            List<DbParameter> paramList;
            So.GetFilterString(selectFilterItems, out filterStr, out paramList, 1);
            // valueColumnName is inserted raw, so it can be any select expression. The filter
            // comes from UpdateItems with parameters numbered from 1.
            string sql = "select " + valueColumnName + " from " + So.GetFiledName(_tableName) + " where " + filterStr;
            try
            {
                return So.ExecuteScalar(sql, paramList.ToArray());
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                // On exception the method returns null rather than a failed ExecuteResult, so
                // callers must check for null as well as for success.
                return null;
            }
        }


        /// <summary>
        /// 根据过滤字符串获得数据
        /// </summary>
        /// <param name="filterStr"></param>
        /// <param name="valueColumnName"></param>
        /// <returns></returns>
        public ExecuteResult<object> GetValue(string filterStr, string valueColumnName)
        {
            string sql = "";
            try
            {
                // The argument order is filter first, then column, the reverse of the column-first
                // UpdateItem overload; the filter runs with no parameters.
                sql = "select " + valueColumnName + " from " + So.GetFiledName(_tableName) + " where " + filterStr;
                return So.ExecuteScalar(sql);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return null;
            }
        }

        /// <summary>
        /// 根据键值获得数据
        /// </summary>
        /// <param name="KeyColumnName">键值所在列</param>
        /// <param name="keyValue">键值</param>
        /// <param name="valueColumnName">需要查询列</param>
        /// <returns></returns>
        public ExecuteResult<object> GetValue(string KeyColumnName, object keyValue, string valueColumnName)
        {
            string sql = "";
            try
            {
                // Only the key column goes through GetFiledName; the requested column is inserted
                // raw, and the key value travels as a parameter named from keyValue.
                string parameterName = So.GetParameterName("keyValue");
                sql = "select " + valueColumnName + " from " + So.GetFiledName(_tableName) + " where " + So.GetFiledName(KeyColumnName) + "=" + parameterName + "";
                DbParameter par = So.GetDBParameter(parameterName, keyValue);
                return So.ExecuteScalar(sql, par);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return null;
            }
        }

        #endregion

        #region 插入数据

        /// <summary>
        /// 批量插入数据
        /// </summary>
        /// <param name="updateItemsList"></param>
        /// <returns>是否成功</returns>
        public ExecuteResult Insert(List<UpdateItem[]> updateItemsList)
        {
            // Inserts are delegated to DataBase with this table's name; the table adds nothing but
            // the name.
            return this.DataBase.Insert(this._tableName, updateItemsList);
        }

        /// <summary>
        /// 批量插入数据
        /// </summary>
        /// <param name="updateItemsList"></param>
        public void Insert(List<UpdateItem[]> updateItemsList, Action<object, Exception> errorCallBack)
        {
            DataBase.Insert(_tableName, updateItemsList, errorCallBack);
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="updateItems">需要插入的项目</param>
        /// <param name="id">this.ID</param>
        /// <returns>是否成功</returns>
        public virtual ExecuteResult Insert(out object id, params UpdateItem[] updateItems)
        {
            // id receives whatever DataBase.Insert reports through its out parameter.
            return DataBase.Insert(out id, _tableName, updateItems);
        }
        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="updateItems">需要插入的项目</param>
        /// <returns>是否成功</returns>
        public virtual ExecuteResult Insert(params UpdateItem[] updateItems)
        {
            string sql = "";
            try
            {
                string columnNames,
                          paramNames;
                List<DbParameter> parList;
                // GetInsertString returns a column list and a placeholder list of matching length,
                // plus one parameter per item. For two items the statement reads insert into
                // <table> (<c1>,<c2>) values (<p1>,<p2>).
                this.So.GetInsertString(updateItems, out columnNames, out paramNames, out parList);
                sql = "insert into " + So.GetFiledName(_tableName) + " (" + columnNames + ") values (" + paramNames + ") ";
                return So.ExecuteNonQuery(sql, parList.ToArray());
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return new ExecuteResult { IsSucceed = false, ErrorMessage = new { sql, exc } };
            }

        }


        /// <summary>
        /// 插入数据
        /// </summary>
        /// <typeparam name="T">数据源类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="propertys">对应关系 属性=列名</param>
        /// <param name="key">键值名称</param>
        /// <returns>影响的行数</returns>
        public ExecuteResult Insert<T>(T source, Expression<Func<T, object>> propertys, string key = "ID")
        {
            // key defaults to ID and is passed on to DataBase.Insert together with the table name.
            return this.DataBase.Insert<T>(source, _tableName, propertys, key);
        }
        /// <summary>
        /// 插入数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="propertys"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ExecuteResult Insert<T>(T source, Expression<Func<T, object>> propertys, out object id)
        {
            return DataBase.Insert<T>(out id, source, _tableName, propertys, "ID");
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">数据源</param>
        /// <param name="propertys">对应关系 属性=列名</param>
        /// <returns>是否成功</returns>
        public ExecuteResult Insert<T>(List<T> source, Expression<Func<T, object>> propertys)
        {
            return this.DataBase.Insert<T>(source, _tableName, propertys);
        }


        /// <summary>
        /// 插入数据
        /// </summary>
        /// <typeparam name="T">数据源类型</typeparam>
        /// <param name="source">数据源</param>
        /// <returns>影响的行数</returns>
        public ExecuteResult Insert<T>(List<T> source)
        {
            // Passing null for the property mapping leaves it to DataBase.Insert to decide which
            // members are written.
            return this.DataBase.Insert<T>(source, _tableName, null);
        }

        #endregion

        #region 更新数据

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="selectFilterItemsList">更新条件</param>
        /// <param name="updateItemsList">更新数据</param>
        /// <returns>执行结果</returns>
        public ExecuteResult Update(List<UpdateItem[]> selectFilterItemsList, List<UpdateItem[]> updateItemsList)
        {
            string sql = "";
            List<DbCommand> sqlList = new List<DbCommand>();
            // The two lists are paired by index, so a length mismatch throws before any command is
            // built or run; this exception is not caught here.
            if (selectFilterItemsList.Count != updateItemsList.Count)
            {
                throw new Exception("数据更新 更新条件和更新数目不匹配");
            }
            for (int index = 0; index <= selectFilterItemsList.Count - 1; index++)
            {
                DbCommand dbCommand = So.GetCommand();
                string filterStr;
                List<DbParameter> paramList;
                // Filter parameters are numbered from 1 and update parameters from the filter
                // count plus one. A filter with 2 items uses 1 and 2, and the update items start
                // at 3, so both sets fit in one command.
                this.So.GetFilterString(selectFilterItemsList[index], out filterStr, out paramList, 1);
                dbCommand.Parameters.AddRange(paramList.ToArray());
                string updateString;
                List<DbParameter> updateParameters;
                updateString = this.So.GetUpdateString(updateItemsList[index], out updateParameters, paramList.Count + 1);

                dbCommand.Parameters.AddRange(updateParameters.ToArray());
                dbCommand.CommandText = "update " + this.So.GetFiledName(_tableName) + " set " + updateString + " where " + filterStr;
                // sql keeps only the most recent command text, for the error log.
                sql = dbCommand.CommandText;
                sqlList.Add(dbCommand);
            }
            try
            {
                return this.So.ExecuteNonQuery(sqlList);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                // false converts to a failed ExecuteResult; the exception details go only to the
                // log.
                return false;
            }
        }


        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="filterString"></param>
        /// <param name="updateItems">需要更新的数据</param>
        /// <returns>受影响的行数</returns>
        public virtual ExecuteResult Update(string filterString, params UpdateItem[] updateItems)
        {
            // Delegates to DataBase.Update, passing the filter through as raw text.
            return this.DataBase.Update(_tableName, filterString, updateItems);
        }


        /// <summary>
        /// 更新数据
        /// </summary>
        /// <typeparam name="T">数据源类型</typeparam>
        /// <param name="filterString"></param>
        /// <param name="source">更新数据源</param>
        /// <param name="propertys">更新数据的对应关系</param>
        /// <returns>受影响的行数</returns>
        public virtual ExecuteResult Update<T>(string filterString, T source, Expression<Func<T, object>> propertys)
        {
            // GetUpdateItems turns the selected properties into UpdateItems. The call then goes
            // through the virtual Update(string, UpdateItem[]), so a subclass override of that
            // overload also applies here.
            var updateitems = DataBase.GetUpdateItems(source, propertys);
            return Update(filterString, updateitems.ToArray());
        }


        /// <summary>
        /// 更新数据
        /// </summary>
        /// <typeparam name="T">数据源类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="matchPropertys">匹配条件的属性</param>
        /// <param name="updatePropertys">对应关系 属性=列名</param>
        /// <returns>受影响的行数</returns>
        public virtual ExecuteResult Update<T>(T source, Expression<Func<T, object>> matchPropertys, Expression<Func<T, object>> updatePropertys)
        {
            // Match properties become the where clause and update properties the set clause; there
            // is no exception handling in this path.
            GetUpdateStringAndParameter(source, matchPropertys, updatePropertys, out var updateString, out var parameters);
            return this.So.ExecuteNonQuery(updateString, parameters.ToArray());

        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <typeparam name="T">数据源类型</typeparam>
        /// <param name="sources">数据源</param>
        /// <param name="matchPropertys">匹配条件的属性</param>
        /// <param name="updatePropertys">对应关系 属性=列名</param>
        /// <returns>受影响的行数</returns>
        public virtual ExecuteResult Update<T>(IEnumerable<T> sources, Expression<Func<T, object>> matchPropertys, Expression<Func<T, object>> updatePropertys)
        {
            // Null or empty input returns a failed result with a message instead of running
            // anything.
            if (sources == null || sources.Count() == 0)
            {
                return new ExecuteResult { IsSucceed = false, ErrorMessage = "数据源不能为空" };
            }
            List<string> updateCommandList = new List<string>();
            List<List<DbParameter>> parameters = new List<List<DbParameter>>();
            foreach (var item in sources)
            {
                GetUpdateStringAndParameter(item, matchPropertys, updatePropertys, out var updateString, out var pars);
                updateCommandList.Add(updateString);
                parameters.Add(pars);
            }


            // Only the first item's statement text is sent, along with one parameter list per
            // item. Each item's values are therefore applied through that single statement.
            return this.So.ExecuteNonQuery(updateCommandList.FirstOrDefault(), parameters);

        }

        /// <summary>
        /// 获得更新语句
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="propertys"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        private void GetUpdateStringAndParameter<T>(T source, Expression<Func<T, object>> matchpropertys, Expression<Func<T, object>> propertys, out string sql, out List<DbParameter> parameters)
        {
            // Match items are rebuilt from only their field name and value before being turned
            // into the filter.
            var matchitems = DataBase.GetUpdateItems(source, matchpropertys).Select(t => { return new UpdateItem(t.FiledName, t.FiledValue); }).ToArray();
            var items = DataBase.GetUpdateItems(source, propertys).ToArray();
            string updateString = "";
            List<DbParameter> updateParameters;
            string filterStr = "";
            List<DbParameter> matchparametes;
            // Numbering starts at 0 here, and the update parameters continue at the match count:
            // with 2 match items the filter uses 0 and 1, and the update starts at 2.
            this.So.GetFilterString(matchitems, out filterStr, out matchparametes, 0);
            updateString = this.So.GetUpdateString(items, out updateParameters, matchparametes.Count);
            // The table name is taken from TableName as given, not through GetFiledName as in the
            // other statements.
            sql = "update " + this.TableName + " set " + updateString + " where " + filterStr; ;
            // The list returned by GetFilterString is extended in place, so the output holds the
            // match parameters first and then the update parameters.
            parameters = matchparametes;
            parameters.AddRange(updateParameters);
        }



        /// <summary>
        /// 根据条件更新
        /// </summary>
        /// <param name="selectFilterItems"></param>
        /// <param name="updateItems"></param>
        /// <returns>执行结果</returns>
        public virtual ExecuteResult Update(List<UpdateItem> selectFilterItems, params UpdateItem[] updateItems)
        {
            string sql = "";
            try
            {
                string updateString;
                List<DbParameter> paramList;
                // Here the set clause is numbered first, from 1, and the filter continues after
                // it, the reverse of the batch Update. Two update items take 1 and 2, and the
                // filter starts at 3, so the list order matches the text order.
                updateString = this.So.GetUpdateString(updateItems, out paramList, 1);
                string filterStr;
                List<DbParameter> filterParamList;
                So.GetFilterString(selectFilterItems, out filterStr, out filterParamList, paramList.Count + 1);
                paramList.AddRange(filterParamList);
                sql = "update " + this.So.GetFiledName(_tableName) + " set " + updateString + " where " + filterStr;
                return So.ExecuteNonQuery(sql, paramList.ToArray());
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return false;
            }
        }


        /// <summary>
        /// 更新某条记录的某一项属性
        /// </summary>
        /// <param name="keyColumnName">键值列的列名</param>
        /// <param name="keyValue">键值</param>
        /// <param name="columnName">要更新的列名</param>
        /// <param name="value">要更新的值</param>
        /// <returns>更新是否成功成功</returns>
        public virtual ExecuteResult Update(string keyColumnName, object keyValue, string columnName, object value)
        {
            string sql = "";
            try
            {
                // Two fixed names, value and keyValue, pass through GetParameterName; only one
                // column is set.
                string valueParameterName = So.GetParameterName("value");
                string keyValueParameterName = So.GetParameterName("keyValue");
                sql = "update " + So.GetFiledName(_tableName) + " set " + So.GetFiledName(columnName) + "=" + valueParameterName + " where " + So.GetFiledName(keyColumnName) + "=" + keyValueParameterName;
                DbParameter par1 = So.GetDBParameter(valueParameterName, value);
                DbParameter par2 = So.GetDBParameter(keyValueParameterName, keyValue);
                return So.ExecuteNonQuery(sql, par1, par2);
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return false;
            }
        }


        /// <summary>
        /// 根据键值更新表中的单条数据
        /// </summary>
        /// <param name="keyColumnName"></param>
        /// <param name="keyValue"></param>
        /// <param name="updateItems"></param>
        /// <returns></returns>
        public ExecuteResult Update(string keyColumnName, object keyValue, params UpdateItem[] updateItems)
        {
            string sql = "";
            try
            {
                string keyValueParameterName = So.GetParameterName("keyValue");
                string updateString;
                List<DbParameter> paramList;
                // Update parameters are numbered from 1, and the key parameter is appended last,
                // matching its place at the end of the statement.
                updateString = this.So.GetUpdateString(updateItems, out paramList, 1);
                sql = "update " + So.GetFiledName(_tableName) + " set " + updateString + " where " + So.GetFiledName(keyColumnName) + "=" + keyValueParameterName;
                paramList.Add(So.GetDBParameter(keyValueParameterName, keyValue));
                return So.ExecuteNonQuery(sql, paramList.ToArray());
            }
            catch (Exception exc)
            {
                Log.Error("执行:" + sql);
                Log.Error(exc.Message ?? "");
                return false;
            }
        }

        #endregion




        #region 按时间删除 获取数据

        /// <summary>
        /// 获得某时间段内的数据
        /// </summary>
        /// <param name="startTime">起始时间</param>
        /// <param name="endTime">终止时间</param>
        /// <param name="timeColumnName">时间列，默认为"CreateTime_Dt"</param>
        /// <returns>针对某时间列和时间段的查询结果</returns>
        public ExecuteResult<DataTable> GetDataByTime(DateTime startTime, DateTime endTime, string timeColumnName = "CreateTime_Dt")
        {
            try
            {
                String startTimeParaName = So.GetParameterName("startTimeParaName");
                String endTimeParaName = So.GetParameterName("endTimeParaName");

                // between includes both ends, so rows stamped exactly startTime or endTime are
                // returned. Rows are sorted by the time column, which in the order by clause is
                // used raw rather than through GetFiledName.
                DataTable tmpDataTable = So.ReadDataTable("select * from " + So.GetFiledName(_tableName) + " where " + So.GetFiledName(timeColumnName) + " between " + startTimeParaName + " and " + endTimeParaName + " order by " + timeColumnName + " ", So.GetDBParameter(startTimeParaName, startTime), So.GetDBParameter(endTimeParaName, endTime));

                // If ReadDataTable returns null, this assignment throws, and the catch block
                // returns null as well.
                tmpDataTable.TableName = _tableName;

                // The DataTable converts implicitly to ExecuteResult<DataTable>. A null return
                // signals any failure, and the exception itself is only logged.
                return tmpDataTable;
            }
            catch (Exception exc)
            {
                Log.Error(exc);
                return null;
            }
        }

        /// <summary>
        /// Maps the time-range query onto a list of T and turns each failure shape into a failed
        /// ExecuteResult. A null from GetDataByTime gives a result without a message, an
        /// unsuccessful result copies its ErrorMessage, and a mapping exception stores
        /// exc.ToString().
        /// </summary>
        public ExecuteResult<List<T>> GetDataByTime<T>(DateTime startTime, DateTime endTime, string timeColumnName = "CreateTime_Dt")
        {
            var rString = GetDataByTime(startTime, endTime, timeColumnName);

            if (rString == null)
            {
                return new ExecuteResult<List<T>>()
                {
                    IsSucceed = false,
                    ReturnValue = null,
                };
            }
            if (!rString.IsSucceed)
            {
                return new ExecuteResult<List<T>>()
                {
                    IsSucceed = false,
                    ErrorMessage = rString.ErrorMessage,
                    ReturnValue = null,
                };
            }
            try
            {
                var tlist = DataTableHelper.DtToList<T>(rString.ReturnValue, true);
                return new ExecuteResult<List<T>>()
                {
                    IsSucceed = true,
                    ReturnValue = tlist
                };
            }
            catch (Exception exc)
            {
                return new ExecuteResult<List<T>>()
                {
                    IsSucceed = false,
                    ErrorMessage = exc.ToString(),
                };
            }




        }
        #endregion

        /// <summary>
        /// 求和
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public double Sum(string columnName, string filter)
        {
            // GetGroupValue yields null on failure, which becomes 0 here; isNull in the SQL
            // already turns an empty match into 0 before parsing.
            object v = GetGroupValue(columnName, GroupByType.SUM, filter);
            if (v != null)
            {
                return double.Parse(v.ToString());
            }
            return 0;
        }

        /// <summary>
        /// 求和
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="columnName"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public double Sum<T>(string columnName, Expression<Func<T, bool>> predicate)
        {
            // A null Sql from WhereBuilder reaches GetGroupValue, where IsNullOrEmpty turns it
            // into 1=1, so the sum then covers the whole table.
            var where = new WhereBuilder(this.So).ToSql(predicate);
            object v = GetGroupValue(columnName, GroupByType.SUM, where.Sql, where.Parameters);
            if (v != null)
            {
                return double.Parse(v.ToString());
            }
            return 0;

        }


        /// <summary>
        /// 按照过滤条件进行数量统计
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public int Count(string filter, Dictionary<string, object> paras = null)
        {
            // The literal column 1 goes through GetFiledName with the Count aggregate, so the SQL
            // counts matching rows. A null aggregate becomes 0 before ChangeType converts the
            // value to int.
            return (int)Convert.ChangeType((GetGroupValue("1", GroupByType.Count, filter, paras) ?? 0), typeof(int));
        }

        /// <summary>
        /// 按照类型进行统计
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public int Count<T>(Expression<Func<T, bool>> predicate)
        {
            var where = new WhereBuilder(this.So).ToSql(predicate);
            // No ?? "" is applied here, but GetGroupValue treats null and empty filters alike as
            // 1=1.
            return Count(where.Sql, where.Parameters);
        }

        /// <summary>
        /// 求平均值
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public double Avg(string columnName, string filter)
        {
            return Convert.ToDouble(GetGroupValue(columnName, GroupByType.AVG, filter));
        }

        /// <summary>
        /// 求平均值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="columnName"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public double Avg<T>(string columnName, Expression<Func<T, bool>> predicate)
        {
            var where = new WhereBuilder(this.So).ToSql(predicate);
            return Convert.ToDouble(GetGroupValue(columnName, GroupByType.AVG, where.Sql, where.Parameters));
        }
        /// <summary>
        /// 取得数据的版本(通常使用Hashtable直接生成，速度较快)
        /// </summary>
        /// <returns></returns>
        public abstract long GetTableVersion();

        /// <summary>
        /// 查询当前表中一定数目的数据
        /// </summary>
        /// <param name="topN">数目</param>
        /// <param name="skip">跳过</param>
        /// <param name="filterString">过滤条件，格式如：a = @a，参数通过parameters传入</param>
        /// <param name="orderByString">排序语句</param>
        /// <param name="parameters">参数列表</param>
        /// <returns></returns>
        public abstract DataTable GetTopN(int topN, int skip, string filterString, string orderByString, params DbParameter[] parameters);

        /// <summary>
        /// 查询表中最大或者最小的记录
        /// </summary>
        /// <param name="filterString">过滤条件，格式如：a = @a，参数通过parameters传入</param>
        /// <param name="valueColumnName">要返回的字段</param>
        /// <param name="orderByString">排序语句</param>
        /// <returns></returns>
        public abstract ExecuteResult<object> GetTopOne(string filterString,
        string valueColumnName, string orderByString);
    }
}
