/*
 * Contract for one database table, exposed with its TableName and owning BaseDB, covering delete,
 * update, query, insert and aggregate operations. Filters come in three forms: raw filter strings
 * (optionally with a dictionary of named parameter values), key/value or UpdateItem arrays, and
 * LINQ expressions over a mapped row type T. Reads return either a DataTable or a List<T>, and
 * several have Task-returning async twins. Writes and some reads wrap their outcome in
 * ExecuteResult. The batch Update overloads' own docs advise wrapping batch updates in a
 * transaction.
 */
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SCADA.CommonLib.Data.DIL
{
    public interface ITable
    {
        #region 属性
        /// <summary>
        /// ID is readable and writable, unlike TableName and DataBase, which are get-only.
        /// </summary>
        string ID { get; set; }



        /// <summary>
        /// 表名称
        /// </summary>
        string TableName { get; }

        /// <summary>
        /// BaseDB instance exposed alongside the table; get-only.
        /// </summary>
        BaseDB DataBase { get; }

        #endregion

        #region 删除方法
        /// <summary>
        /// The parameter is spelled fileterStr here, so callers using named arguments must use that
        /// spelling, not filterStr as in the next overload.
        /// </summary>
        ExecuteResult Delete(string fileterStr);
        /// <summary>
        /// Same filter string, plus a dictionary of named values for the filter's parameters.
        /// </summary>
        ExecuteResult Delete(string filterStr, Dictionary<string, object> @params);
        /// <summary>
        /// Single-column match: key names the column and value is the value to match.
        /// </summary>
        ExecuteResult Delete(string key, object value);

        /// <summary>
        /// Expression-based delete; T is the mapped row type the predicate is written against.
        /// </summary>
        ExecuteResult Delete<T>(Expression<Func<T, bool>> expression);
        /// <summary>
        /// Marked Obsolete with a message pointing to the Linq overload, so calls to it raise a
        /// build warning.
        /// </summary>
        [Obsolete("批量删除已经改为Linq")]
        ExecuteResult Delete(params UpdateItem[] selectFilterItem);

        /// <summary>
        /// Same obsolete status, for a list of filter groups.
        /// </summary>
        [Obsolete("批量删除已经改为Linq")]
        ExecuteResult Delete(List<UpdateItem[]> selectFilterItemsList);

        /// <summary>
        /// Sets one column on the row(s) whose keyColumnName equals keyValue.
        /// </summary>
        ExecuteResult Update(string keyColumnName, object keyValue, string ColumnName, object value);

        /// <summary>
        /// 仅仅修改需要修改的字段
        /// </summary>
        /// <param name="keyColumnName">关键列名</param>
        /// <param name="keyValue">关键值</param>
        /// <param name="updateItems">修改列名、值</param>
        /// <returns>执行结果</returns>
        ExecuteResult Update(string keyColumnName, object keyValue, params UpdateItem[] updateItems);


        /// <summary>
        /// 批量修改
        /// </summary>
        /// <param name="SelectFilterItems">过滤条件列表(建议大括号开启事务做批量修改)</param>
        /// <param name="updateItems">修改数组</param>
        /// <returns>执行结果</returns>
        ExecuteResult Update(List<UpdateItem> SelectFilterItems, params UpdateItem[] updateItems);

        /// <summary>
        /// 批量修改(建议大括号开启事务做批量修改)
        /// </summary>
        /// <param name="FilterString">过滤条件</param>
        /// <param name="UpdateItems">修改数组</param>
        /// <returns>执行结果</returns>
        ExecuteResult Update(string FilterString, params UpdateItem[] UpdateItems);

        /// <summary>
        /// 批量修改(建议大括号开启事务做批量修改)
        /// </summary>
        /// <param name="SelectFilterItemsList">过滤条件列表</param>
        /// <param name="updateItemsList">修改列表,按顺继过行列</param>
        /// <returns>执行结果</returns>
        ExecuteResult Update(List<UpdateItem[]> SelectFilterItemsList, List<UpdateItem[]> updateItemsList);
        #endregion

        #region 查询方法

        /// <summary>
        /// 异步获取数据
        /// </summary>
        Task<DataTable> AsyncGetData();


        /// <summary>
        /// Generic twin of AsyncGetData() that returns rows mapped to T instead of a DataTable.
        /// </summary>
        Task<List<T>> AsyncGetData<T>();
        /// <summary>
        /// 异步获取数据
        /// </summary>
        /// <param name="filterStr">过虑条件</param>
        /// <param name="paras">参数</param>
        Task<DataTable> AsyncGetData(string filterStr, Dictionary<string, object> paras = null);


        /// <summary>
        /// Async existence test by expression; the synchronous counterpart is Exist&lt;T&gt;.
        /// </summary>
        Task<bool> AsyncExist<T>(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// 异步获取数据
        /// </summary>
        /// <param name="filterStr">过虑条件</param>
        /// <param name="paras">参数</param>
        Task<List<T>> AsyncGetData<T>(string filterStr, Dictionary<string, object> paras = null);

        /// <summary>
        /// 获取全部数据
        /// </summary>
        /// <returns>数据集</returns>
        DataTable GetData();

        /// <summary>
        /// 获取强类型的数据集
        /// </summary>
        /// <typeparam name="T">强类型</typeparam>
        /// <returns>数据结果</returns>
        List<T> GetData<T>();

        /// <summary>
        /// 根据过虑条件获取数据
        /// </summary>
        /// <param name="filterStr">过虑条件</param>
        /// <param name="paras">参数</param>
        /// <returns>数据集</returns>
        DataTable GetData(string filterStr, Dictionary<string, object> paras = null);

        /// <summary>
        /// Time-range read on timeColumnName, which defaults to CreateTime_Dt; the DataTable comes
        /// back wrapped in ExecuteResult.
        /// </summary>
        ExecuteResult<DataTable> GetDataByTime(DateTime startTime, DateTime endTime, string timeColumnName = "CreateTime_Dt");
        /// <summary>
        /// Typed form of the same range query.
        /// </summary>
        ExecuteResult<List<T>> GetDataByTime<T>(DateTime startTime, DateTime endTime, string timeColumnName = "CreateTime_Dt");
        #endregion

        #region 插入方法

        /// <summary>
        /// Inserts one row built from column/value UpdateItem pairs.
        /// </summary>
        ExecuteResult Insert(params UpdateItem[] updateItems);
        /// <summary>
        /// propertys selects members of source; keyName defaults to "ID".
        /// </summary>
        ExecuteResult Insert<T>(T source, Expression<Func<T, object>> propertys, string keyName = "ID");

        /// <summary>
        /// One row per UpdateItem array in the list.
        /// </summary>
        ExecuteResult Insert(List<UpdateItem[]> updateItemsList);

        /// <summary>
        /// List form of the expression insert; it takes no keyName.
        /// </summary>
        ExecuteResult Insert<T>(List<T> source, Expression<Func<T, object>> propertys);
        #endregion


        #region 获取特定数据
        /// <summary>
        /// 获取指定列的值
        /// </summary>
        /// <param name="filterStr">过虑条件</param>
        /// <param name="valueColumnName">列名</param>
        /// <returns>值</returns>
        ExecuteResult<object> GetValue(string filterStr, string valueColumnName);

        /// <summary>
        /// 获取指定列的值
        /// </summary>
        /// <param name="keyColumnName">主键名称</param>
        /// <param name="keyValue">主键值</param>
        /// <param name="valueColumnName">列名</param>
        /// <returns>值</returns>
        ExecuteResult<object> GetValue(string keyColumnName, object keyValue, string valueColumnName);

        /// <summary>
        /// 获取指定列的值/仅限递增/有效字段的表且表名与索引名相同;
        /// </summary>
        /// <param name="valueColumnName">列名</param>
        /// <param name="selectFilterItems">过滤字段</param>
        /// <returns>值</returns>
        ExecuteResult<object> GetValue(string valueColumnName, params UpdateItem[] selectFilterItems);

        /// <summary>
        /// 获取指定列的值
        /// </summary>
        /// <param name="filterString">过滤条件</param>
        /// <param name="valueColumnName">值的列名</param>
        /// <param name="orderByString">排序的列名</param>
        /// <returns>值</returns>
        ExecuteResult<object> GetTopOne(string filterString, string valueColumnName, string orderByString);

        /// <summary>
        /// 获取前几条记录
        /// </summary>
        /// <param name="topN">前几中条</param>
        /// <param name="filterString">过滤条件</param>
        /// <param name="orderByString">排序字段</param>
        /// <returns>数据集</returns>
        DataTable GetTopN(int topN, string filterString, string orderByString);

        /// <summary>
        /// 根据条件获取去重后的数据
        /// </summary>
        /// <param name="filterString">过滤条件</param>
        /// <param name="distinctColumnNames">去重的字段</param>
        /// <returns>数据集</returns>
        DataTable GetDistinctData(string filterString, params string[] distinctColumnNames);
        /// <summary>
        /// 获取分组取值后的数据
        /// </summary>
        /// <param name="valueColumnName">取值的列名</param>
        /// <param name="groupByType">取值的类型</param>
        /// <param name="selectFilterItems">过滤条件</param>
        /// <param name="groupColumns">分组的列</param>
        /// <returns>数据集</returns>
        DataTable GetGroupValue(string valueColumnName, GroupByType groupByType, List<UpdateItem> selectFilterItems, params string[] groupColumns);

        /// <summary>
        /// This filter-string overload returns a single object rather than a DataTable.
        /// </summary>
        object GetGroupValue(string valueColumnName, GroupByType groupByType, string filterStr, params string[] groupColumns);


        /// <summary>
        /// Same single-object result, with a parameter dictionary in place of group columns.
        /// </summary>
        object GetGroupValue(string valueColumnName, GroupByType groupByType, string filterStr, Dictionary<string, object> paras);
        #endregion

        /// <summary>
        /// Returns a long version value for the table.
        /// </summary>
        long GetTableVersion();

        /// <summary>
        /// Variant of the expression insert with no keyName parameter that returns an extra value
        /// through out id.
        /// </summary>
        ExecuteResult Insert<T>(T source, Expression<Func<T, object>> propertys, out object id);

        /// <summary>
        /// Sum and Avg return double and take only a filter string, with no parameter dictionary.
        /// </summary>
        double Sum(string columnName, string filter);

        /// <summary>
        /// Count returns int and, unlike Sum and Avg, accepts a parameter dictionary.
        /// </summary>
        int Count(string filter, Dictionary<string, object> paras);

        double Avg(string columnName, string filter);

        /// <summary>
        /// String-filter existence test; Exist&lt;T&gt; is the expression form.
        /// </summary>
        bool Exist(string filterStr);

        /// <summary>
        /// orderby is an optional raw string, null by default.
        /// </summary>
        List<T> GetData<T>(Expression<Func<T, bool>> predicate, string orderby = null);

        /// <summary>
        /// Async twin of the expression-based GetData.
        /// </summary>
        Task<List<T>> AsyncGetData<T>(Expression<Func<T, bool>> predicate, string orderby = null);

        bool Exist<T>(Expression<Func<T, bool>> predicate);
    }
}
