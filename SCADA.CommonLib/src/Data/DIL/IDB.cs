using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;

namespace SCADA.CommonLib.Data.DIL
{
    /// <summary>
    /// Database access contract covering schema reads, raw SQL and typed create, read, update and
    /// delete. Predicates are Expression trees rather than delegates, so an implementation can
    /// inspect them instead of only invoking them.
    /// </summary>
    public interface IDB
    {
        string DatabaseInfo { get; }
        /// <summary>
        /// Connection details arrive as four separate values rather than one connection string,
        /// unlike IDataHelper.ConnectString.
        /// </summary>
        void Init(string ServerName, string DataBaseName, string DataBaseUserName, string DataBasePassWord);

        /// <summary>
        /// 更新表注释
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        ExecuteResult UpdateTableComment(string tableName, string comment);

        /// <summary>
        /// 更新字段注释
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment);

        /// <summary>
        /// 得到产品字段值表
        /// </summary>
        /// <returns></returns>
        string GetProduceDefine();

        /// <summary>
        /// 获取表定义
        /// </summary>
        /// <returns></returns>
        string GetTablesDefine();

        /// <summary>
        /// 获取视图定义
        /// </summary>
        /// <returns></returns>
        string GetViewsDefine();

        /// <summary>
        /// 获取字段定义
        /// </summary>
        /// <returns></returns>
        string GetTableColumnsDefine();

        /// <summary>
        /// 获取字段定义
        /// </summary>
        /// <returns></returns>
        string GetViewColumnsDefine();

        /// <summary>
        /// 获取参数定义
        /// </summary>
        /// <returns></returns>
        string GetProduceParametersDefine();

        /// <summary>
        /// 获取前置申明
        /// </summary>
        /// <returns></returns>
        string GetDeclare();

        /// <summary>
        /// 获取数据库模型
        /// </summary>
        /// <returns></returns>
        string GetDBModel();

        /// <summary>
        /// 执行查询语句，返回一个表
        /// </summary>
        /// <param name="str">sql语句</param>
        /// <returns>表</returns>
        DataTable ReadDataTable(string str);

        /// <summary>
        /// 执行查询语句，返回一个日期类型,发生没有返回null
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        DateTime? GetDate();

        /// <summary>
        /// Returns an ExecuteResult, while ExecuteScalar returns a bare object and ReadDataTable
        /// returns a DataTable.
        /// </summary>
        ExecuteResult ExecuteNonQuery(string str);

        /// <summary>
        /// 执行查询语句，返回第一行第一列的值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        object ExecuteScalar(string str);

        /// <summary>
        /// user is optional and defaults to null.
        /// </summary>
        SQLReturn UserLogin(string userName, string passWord, SCADA.Interfaces.IUser user = null);

        /// <summary>
        /// Takes both the old and the new password, so a change needs the current one.
        /// </summary>
        SQLReturn PassWordRevise(string userName, string oldPassWord, string newPassWord);

        /// <summary>
        /// The caller names the time column, so each table can use its own timestamp column.
        /// </summary>
        ExecuteResult DeleteOldData(string tableName, DateTime lastTime, string timeColumnName);

        #region 架构
        /// <summary>
        /// Schema reads. Tables and views each have an all-columns overload and a per-name
        /// overload.
        /// </summary>
        List<TableInfo> GetTables();

        /// <summary>
        /// 获取表字段
        /// </summary>
        /// <returns></returns>
        List<ColumnInfo> GetTableColumns();

        /// <summary>
        /// 获取某一表的字段
        /// </summary>
        /// <returns></returns>
        List<ColumnInfo> GetTableColumns(string tableName);

        List<TableInfo> GetViews();

        /// <summary>
        /// 获取表字段
        /// </summary>
        /// <returns></returns>
        List<ColumnInfo> GetViewColumns();

        /// <summary>
        /// 获取某一表的字段
        /// </summary>
        /// <returns></returns>
        List<ColumnInfo> GetViewColumns(string viewName);

        #endregion

        /// <summary>
        /// The one-argument overload leaves the table name to the implementation. The typed methods
        /// that follow mostly default tableName to null and key to "ID".
        /// </summary>
        BaseTable CreateTable(string id);
        BaseTable CreateTable(string id, string tableName);

        /// <summary>
        /// 根据ID批量插入或更新
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="modelList"></param>
        /// <param name="onRelations">用于插入数据不存在的字段，根据此配置自动赋值，支持赋值为ID和时间</param>
        /// <param name="destinationTableName"></param>
        /// <returns></returns>
        bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null, Expression<Func<T, object>> updateProperts = null);
        /// <summary>
        /// 根据ID批量删除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="modelList"></param>
        /// <param name="onRelations"></param>
        /// <param name="destinationTableName"></param>
        /// <returns></returns>
        int BatchDelete<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null);

        /// <summary>
        /// 根据表名插入到指定表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="updateItems"></param>
        /// <returns></returns>
        ExecuteResult Insert(string tableName, params UpdateItem[] updateItems);

        /// <summary>
        /// 插入数据到指定表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="updateItems"></param>
        /// <returns></returns>
        ExecuteResult Insert(out object id, string tableName, params UpdateItem[] updateItems);

        /// <summary>
        /// 批量插入数据到指定表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="updateItems"></param>
        /// <returns></returns>
        ExecuteResult Insert(string tableName, List<UpdateItem[]> updateItemsList);
        /// <summary>
        /// 插入表以指定属性组成的类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="model"></param>
        /// <param name="propertys"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        ExecuteResult Insert<T>(out object id, T source, string tableName = null, Expression<Func<T, object>> propertys = null, string key = "ID");
        /// <summary>
        /// 插入表以指定属性组成的类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="model"></param>
        /// <param name="propertys"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        ExecuteResult Insert<T>(T source, string tableName = null, Expression<Func<T, object>> propertys = null, string key = "ID");

        /// <summary>
        /// 批量插入表以指定属性组成的类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="model"></param>
        /// <param name="propertys"></param>
        /// <returns></returns>
        ExecuteResult Insert<T>(IEnumerable<T> source, string tableName = null, Expression<Func<T, object>> propertys = null, string primaryKeys = "ID");

        /// <summary>
        /// 获取前N项
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="expression"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        List<T> GetTopN<T>(int topN, Expression<Func<T, bool>> expression = null, string orderby = null);

        /// <summary>
        /// 获取前N项
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        List<T> GetTopN<T>(string tableName, int topN, int skip, Expression<Func<T, bool>> expression = null, string orderby = null);

        /// <summary>
        /// 获取前N项
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="topN"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        List<T> GetTopN<T>(int topN, int skip, Expression<Func<T, bool>> expression = null, string orderby = null);

        /// <summary>
        /// 查询符合条件的项
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="expression"></param>
        /// <returns></returns>
        List<T> GetData<T>(Expression<Func<T, bool>> expression = null);

        /// <summary>
        /// 查询符合条件的项
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="expression"></param>
        /// <returns></returns>
        List<T> GetData<T>(string tableName, Expression<Func<T, bool>> expression = null);

        /// <summary>
        /// 统计总条数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="expression"></param>
        /// <returns></returns>
        int Count<T>(Expression<Func<T, bool>> expression = null);

        /// <summary>
        ///获取对应列的和
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="columnName"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        double Sum<T>(string columnName, Expression<Func<T, bool>> expression = null);

        /// <summary>
        ///获取对应列的和
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="columnName"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        double Avg<T>(string columnName, Expression<Func<T, bool>> expression = null);

        /// <summary>
        /// 指定表删除删除满足条件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="expression"></param>
        void Delete<T>(string tableName, Expression<Func<T, bool>> expression);

        /// <summary>
        /// 按类型匹配的表删除满足条件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="expression"></param>
        void Delete<T>(Expression<Func<T, bool>> expression);

        /// <summary>
        /// 更新批量数据并同步
        /// </summary>
        /// <param name="source"></param>
        /// <param name="propertys"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        ExecuteResult Update<T>(IEnumerable<T> source, Expression<Func<T, object>> propertys = null, string tableName = null, string key = "ID");

        /// <summary>
        /// 更新数据并同步
        /// </summary>
        /// <param name="source">实体必须有ID</param>
        /// <returns></returns>
        ExecuteResult Update<T>(T source, string tableName = null, string key = "ID");

        /// <summary>
        /// 更新数据并同步
        /// </summary>
        /// <param name="source">实体必须有ID</param>
        /// <returns></returns>
        ExecuteResult Update<T>(IEnumerable<T> source, string tableName = null, string key = "ID");

        /// <summary>
        /// The filter is a raw string, unlike the Expression-based overloads. With no updateItems
        /// given, params passes an empty array.
        /// </summary>
        ExecuteResult Update(string tableName, string filterString, params UpdateItem[] updateItems);
    }
}
