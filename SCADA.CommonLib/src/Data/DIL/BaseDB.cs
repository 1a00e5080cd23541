using SCADA.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace SCADA.CommonLib.Data.DIL
{
    /// <summary>
    /// 数据库基类:各数据库引擎提供连接、架构读取和表对象，此类按实体的[Table]/[Column]（无[Column]时按属性名）完成增删改查
    /// </summary>
    public abstract class BaseDB : IDB
    {
        protected BaseDB()
        {
        }

        #region 属性

        /// <summary>
        /// 数据库操作类
        /// </summary>
        public BaseDataHelper SO { get; protected set; }

        /// <summary>
        /// 数据库操作类(查询架构和时间)
        /// </summary>
        protected internal BaseDataHelper so1 { get; set; }

        public DatabaseType DatabaseType { get; protected set; }

        public string DatabaseInfo { get; protected set; }

        public string ServerName { get; protected set; }

        protected string _dataBaseName;

        protected string _DataBaseUserName;

        protected string _DataBasePassWord;

        /// <summary>
        /// 客户端标识，SQL Server连接时作为Workstation ID
        /// </summary>
        public Guid ClientID { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 当前登录用户
        /// </summary>
        public IUser User { get; set; }

        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString { get { return GetCnn(); } }

        #endregion

        #region 引擎实现

        protected abstract string GetCnn();

        public abstract List<TableInfo> GetTables();

        public abstract List<TableInfo> GetViews();

        public abstract List<ColumnInfo> GetTableColumns();

        public abstract List<ColumnInfo> GetTableColumns(string tableName);

        public abstract List<ColumnInfo> GetViewColumns();

        public abstract List<ColumnInfo> GetViewColumns(string viewName);

        public abstract ExecuteResult UpdateTableComment(string tableName, string comment);

        public abstract ExecuteResult UpdateColumnComment(string tableName, string columnName, string comment);

        public abstract DateTime? GetDate();

        public abstract BaseTable CreateTable(string id);

        public abstract BaseTable CreateTable(string id, string tableName);

        internal virtual List<ProduceParameterInfo> GetProduceParameters()
        {
            return new List<ProduceParameterInfo>();
        }

        internal virtual List<ProduceInfo> GetProduces()
        {
            return new List<ProduceInfo>();
        }

        public virtual void Init(string ServerName, string DataBaseName, string DataBaseUserName, string DataBasePassWord)
        {
            this.ServerName = ServerName;
            _dataBaseName = DataBaseName;
            _DataBaseUserName = DataBaseUserName;
            _DataBasePassWord = DataBasePassWord;
        }

        /// <summary>
        /// 用户登录:按用户名和密码查 Sys_User_UserInfo,成功时把组织和用户ID写入 user(SQL Server 由存储过程校验)
        /// </summary>
        public virtual SQLReturn UserLogin(string userName, string passWord, IUser user = null)
        {
            try
            {
                SO.GetFilterString(new[] { new UpdateItem("UserName_Str", userName), new UpdateItem("PassWord_Str", passWord) }, out string filterStr, out List<DbParameter> pars);
                var dt = SO.ReadDataTable("select OrgID_Int, UserID_Str from Sys_User_UserInfo where " + filterStr, pars.ToArray());
                if (dt == null || dt.Rows.Count == 0)
                {
                    return new SQLReturn(null, "用户名或密码错误");
                }
                int OrgID_Int = dt.Rows[0]["OrgID_Int"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[0]["OrgID_Int"]);
                var UserID_Str = dt.Rows[0]["UserID_Str"];
                if (user != null)
                {
                    user.OrgID_Int = OrgID_Int;
                    user.UserID = $"{UserID_Str}";
                    User = user;
                }
                return new SQLReturn(new { OrgID_Int, UserID_Str }, null);
            }
            catch (Exception ex)
            {
                return new SQLReturn(null, ex.Message);
            }
        }

        /// <summary>
        /// 修改密码:用户名和原密码相符时写入新密码(SQL Server 由存储过程修改)
        /// </summary>
        public virtual SQLReturn PassWordRevise(string userName, string oldPassWord, string newPassWord)
        {
            var login = UserLogin(userName, oldPassWord);
            if (login.ErrorMessage != null)
            {
                return new SQLReturn(false, login.ErrorMessage);
            }
            var result = Update("Sys_User_UserInfo", new List<UpdateItem[]> { new[] { new UpdateItem("UserName_Str", userName), new UpdateItem("PassWord_Str", oldPassWord) } },
                new List<UpdateItem[]> { new[] { new UpdateItem("PassWord_Str", newPassWord), new UpdateItem("ModifyTime_Dt", DateTime.Now) } });
            return result.IsSucceed ? new SQLReturn(true, null) : new SQLReturn(false, $"{result.ErrorMessage}");
        }

        #endregion

        #region 批量操作

        /// <summary>
        /// 按关联字段批量更新或插入:关联字段匹配的行更新，其余插入
        /// </summary>
        public virtual bool BatchUpdateOrInsert(string destinationTableName, List<Dictionary<string, object>> values, IEnumerable<string> onRelations, IEnumerable<string> updateFileds = null)
        {
            if (string.IsNullOrEmpty(destinationTableName) || values == null || values.Count <= 0)
            {
                return false;
            }
            var relations = onRelations?.ToList() ?? new List<string>();
            var table = CreateTable(destinationTableName);
            var inserts = new List<UpdateItem[]>();
            var filters = new List<UpdateItem[]>();
            var updates = new List<UpdateItem[]>();
            foreach (var row in values)
            {
                var filter = relations.Select(t => new UpdateItem(t, row[t])).ToArray();
                SO.GetFilterString(filter, out string filterStr, out List<DbParameter> pars);
                if (relations.Count > 0 && table.Count(filterStr, pars.ToDictionary(t => t.ParameterName, t => t.Value)) > 0)
                {
                    filters.Add(filter);
                    updates.Add(row.Where(t => !relations.Contains(t.Key) && (updateFileds == null || updateFileds.Contains(t.Key)))
                        .Select(t => new UpdateItem(t.Key, t.Value)).ToArray());
                }
                else
                {
                    inserts.Add(row.Select(t => new UpdateItem(t.Key, t.Value)).ToArray());
                }
            }
            ExecuteResult result = true;
            if (filters.Count > 0)
            {
                result = Update(destinationTableName, filters, updates);
            }
            if (inserts.Count > 0 && result)
            {
                result = Insert(destinationTableName, inserts);
            }
            return result;
        }

        public virtual bool BatchUpdateOrInsert<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null, Expression<Func<T, object>> updateProperts = null)
        {
            var relations = GetPropertyInfos(onRelations).Select(t => GetColumnName(t)).ToList();
            var updateFileds = updateProperts == null ? null : GetPropertyInfos(updateProperts).Select(t => GetColumnName(t)).ToList();
            var values = modelList.Select(t => GetUpdateItems(t, null).ToDictionary(p => p.FiledName, p => p.FiledValue)).ToList();
            return BatchUpdateOrInsert(destinationTableName ?? GetTableName<T>(), values, relations, updateFileds);
        }

        /// <summary>
        /// 按关联字段批量删除，返回删除的条数
        /// </summary>
        public virtual int BatchDelete<T>(IEnumerable<T> modelList, Expression<Func<T, object>> onRelations, string destinationTableName = null)
        {
            var relations = GetPropertyInfos(onRelations);
            var filters = modelList.Select(item => relations.Select(p => new UpdateItem(GetColumnName(p), p.GetValue(item))).ToArray()).ToList();
            return CreateTable(destinationTableName ?? GetTableName<T>()).Delete(filters).AffectedRows;
        }

        /// <summary>
        /// 按ID批量删除，返回删除的条数
        /// </summary>
        public virtual int BatchDelete(IEnumerable<object> ids, string destinationTableName, string idColumn = "ID")
        {
            var filters = ids.Select(t => new[] { new UpdateItem(idColumn, t) }).ToList();
            return CreateTable(idColumn, destinationTableName).Delete(filters).AffectedRows;
        }

        #endregion

        #region 执行SQL

        public DataTable ReadDataTable(string sqlStr)
        {
            return SO.ReadDataTable(sqlStr);
        }

        public ExecuteResult ExecuteNonQuery(string sqlStr)
        {
            return SO.ExecuteNonQuery(sqlStr);
        }

        public object ExecuteScalar(string sqlStr)
        {
            return SO.ExecuteScalar(sqlStr).ReturnValue;
        }

        public ExecuteResult DeleteOldData(string tableName, DateTime lastTime, string timeColumnName)
        {
            return CreateTable(tableName).DeleteOldData(lastTime, timeColumnName);
        }

        #endregion

        #region 插入

        public ExecuteResult Insert(string tableName, params UpdateItem[] updateItems)
        {
            SO.GetInsertString(updateItems, out string filedString, out string valuesString, out List<DbParameter> parameters);
            var sql = "insert into " + SO.GetFiledName(tableName) + " (" + filedString + ") values (" + valuesString + ")";
            return SO.ExecuteNonQuery(sql, parameters.ToArray());
        }

        public ExecuteResult Insert(out object id, string tableName, params UpdateItem[] updateItems)
        {
            SO.GetInsertString(updateItems, out string filedString, out string valuesString, out List<DbParameter> parameters);
            var sql = "insert into " + SO.GetFiledName(tableName) + " (" + filedString + ") values (" + valuesString + ")" + SO.GetLastRowIdStr();
            var result = SO.ExecuteScalar(sql, parameters.ToArray());
            id = result.ReturnValue;
            return result;
        }

        /// <summary>
        /// 批量插入，字段相同的行作为一批执行
        /// </summary>
        public ExecuteResult Insert(string tableName, List<UpdateItem[]> updateItemsList)
        {
            ExecuteResult result = true;
            foreach (var batch in GetInsertBatches(tableName, updateItemsList))
            {
                var r = SO.ExecuteNonQuery(batch.Key, batch.Value);
                if (!r)
                {
                    result = r;
                }
            }
            return result;
        }

        /// <summary>
        /// 批量插入，失败的行交给回调
        /// </summary>
        public ExecuteResult Insert(string tableName, List<UpdateItem[]> updateItemsList, Action<object, Exception> errorCallback)
        {
            ExecuteResult result = true;
            foreach (var batch in GetInsertBatches(tableName, updateItemsList))
            {
                var r = SO.ExecuteNonQuery(batch.Key, batch.Value, errorCallback);
                if (!r)
                {
                    result = r;
                }
            }
            return result;
        }

        private List<KeyValuePair<string, List<List<DbParameter>>>> GetInsertBatches(string tableName, List<UpdateItem[]> updateItemsList)
        {
            var batches = new List<KeyValuePair<string, List<List<DbParameter>>>>();
            foreach (var items in updateItemsList)
            {
                SO.GetInsertString(items, out string filedString, out string valuesString, out List<DbParameter> parameters);
                var sql = "insert into " + SO.GetFiledName(tableName) + " (" + filedString + ") values (" + valuesString + ")";
                var batch = batches.FirstOrDefault(t => t.Key == sql);
                if (batch.Key == null)
                {
                    batch = new KeyValuePair<string, List<List<DbParameter>>>(sql, new List<List<DbParameter>>());
                    batches.Add(batch);
                }
                batch.Value.Add(parameters);
            }
            return batches;
        }

        public ExecuteResult Insert<T>(out object id, T source, string tableName = null, Expression<Func<T, object>> propertys = null, string key = "ID")
        {
            return Insert(out id, tableName ?? GetTableName<T>(), GetInsertItems(source, propertys, key).ToArray());
        }

        public ExecuteResult Insert<T>(T source, string tableName = null, Expression<Func<T, object>> propertys = null, string key = "ID")
        {
            return Insert(tableName ?? GetTableName<T>(), GetInsertItems(source, propertys, key).ToArray());
        }

        public ExecuteResult Insert<T>(IEnumerable<T> source, string tableName = null, Expression<Func<T, object>> propertys = null, string primaryKeys = "ID")
        {
            return Insert(tableName ?? GetTableName<T>(), source.Select(t => GetInsertItems(t, propertys, primaryKeys).ToArray()).ToList());
        }

        /// <summary>
        /// 插入的字段:键值为默认值(自增)时不插入键
        /// </summary>
        private List<UpdateItem> GetInsertItems<T>(T source, Expression<Func<T, object>> propertys, string key)
        {
            var items = GetUpdateItems(source, propertys);
            items.RemoveAll(t => string.Equals(t.FiledName, key, StringComparison.OrdinalIgnoreCase) && IsDefaultValue(t.FiledValue));
            return items;
        }

        private static bool IsDefaultValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return true;
            }
            var type = value.GetType();
            return type.IsValueType && value.Equals(Activator.CreateInstance(type));
        }

        #endregion

        #region 查询

        public List<T> GetTopN<T>(int topN, Expression<Func<T, bool>> expression = null, string orderby = null)
        {
            return GetTopN<T>(GetTableName<T>(), topN, 0, expression, orderby);
        }

        public List<T> GetTopN<T>(string tableName, int topN, int skip, Expression<Func<T, bool>> expression = null, string orderby = null)
        {
            return CreateTable(tableName ?? GetTableName<T>()).GetTopN<T>(expression, topN, skip, orderby);
        }

        public List<T> GetTopN<T>(int topN, int skip, Expression<Func<T, bool>> expression = null, string orderby = null)
        {
            return GetTopN<T>(GetTableName<T>(), topN, skip, expression, orderby);
        }

        public List<T> GetData<T>(Expression<Func<T, bool>> expression = null)
        {
            return GetData<T>(GetTableName<T>(), expression);
        }

        public List<T> GetData<T>(string tableName, Expression<Func<T, bool>> expression = null)
        {
            return CreateTable(tableName ?? GetTableName<T>()).GetData<T>(expression);
        }

        public int Count<T>(Expression<Func<T, bool>> expression = null)
        {
            return CreateTable(GetTableName<T>()).Count<T>(expression);
        }

        public double Sum<T>(string columnName, Expression<Func<T, bool>> expression = null)
        {
            return CreateTable(GetTableName<T>()).Sum<T>(columnName, expression);
        }

        public double Avg<T>(string columnName, Expression<Func<T, bool>> expression = null)
        {
            return CreateTable(GetTableName<T>()).Avg<T>(columnName, expression);
        }

        #endregion

        #region 删除

        public void Delete<T>(string tableName, Expression<Func<T, bool>> expression)
        {
            CreateTable(tableName ?? GetTableName<T>()).Delete<T>(expression);
        }

        public void Delete<T>(Expression<Func<T, bool>> expression)
        {
            Delete<T>(GetTableName<T>(), expression);
        }

        #endregion

        #region 更新

        public ExecuteResult Update<T>(IEnumerable<T> source, Expression<Func<T, object>> propertys = null, string tableName = null, string key = "ID")
        {
            var keyProperty = GetColumnProperties(typeof(T)).FirstOrDefault(t => string.Equals(GetColumnName(t), key, StringComparison.OrdinalIgnoreCase))
                ?? typeof(T).GetProperty(key);
            if (keyProperty == null)
            {
                return new ExecuteResult { IsSucceed = false, ErrorMessage = $"{typeof(T).Name}没有键值{key}" };
            }
            var filters = new List<UpdateItem[]>();
            var updates = new List<UpdateItem[]>();
            foreach (var item in source)
            {
                filters.Add(new[] { new UpdateItem(key, keyProperty.GetValue(item)) });
                updates.Add(GetUpdateItems(item, propertys).Where(t => !string.Equals(t.FiledName, key, StringComparison.OrdinalIgnoreCase)).ToArray());
            }
            return Update(tableName ?? GetTableName<T>(), filters, updates);
        }

        public ExecuteResult Update<T>(T source, string tableName = null, string key = "ID")
        {
            return Update<T>(new[] { source }, null, tableName, key);
        }

        public ExecuteResult Update<T>(IEnumerable<T> source, string tableName = null, string key = "ID")
        {
            return Update<T>(source, null, tableName, key);
        }

        public ExecuteResult Update(string tableName, string filterString, params UpdateItem[] updateItems)
        {
            var updateString = SO.GetUpdateString(updateItems, out List<DbParameter> parameters);
            var sql = "update " + SO.GetFiledName(tableName) + " set " + updateString + " where " + filterString;
            return SO.ExecuteNonQuery(sql, parameters.ToArray());
        }

        /// <summary>
        /// 按条件逐行更新,所有行在一个事务中
        /// </summary>
        public ExecuteResult Update(string tableName, List<UpdateItem[]> selectFilterItemsList, List<UpdateItem[]> updateItemsList)
        {
            if (selectFilterItemsList.Count != updateItemsList.Count)
            {
                return new ExecuteResult { IsSucceed = false, ErrorMessage = "数据更新 更新条件和更新数目不匹配" };
            }
            var commands = new List<DbCommand>();
            for (int i = 0; i < selectFilterItemsList.Count; i++)
            {
                var command = SO.GetCommand();
                SO.GetFilterString(selectFilterItemsList[i], out string filterStr, out List<DbParameter> filterParameters, 1);
                var updateString = SO.GetUpdateString(updateItemsList[i], out List<DbParameter> updateParameters, filterParameters.Count + 1);
                command.Parameters.AddRange(filterParameters.ToArray());
                command.Parameters.AddRange(updateParameters.ToArray());
                command.CommandText = "update " + SO.GetFiledName(tableName) + " set " + updateString + " where " + filterStr;
                commands.Add(command);
            }
            return SO.ExecuteNonQuery(commands);
        }

        #endregion

        #region 实体映射

        /// <summary>
        /// 获取实体的字段和值，propertys为空时取全部字段
        /// </summary>
        public List<UpdateItem> GetUpdateItems<T>(T source, Expression<Func<T, object>> propertys)
        {
            var props = propertys == null ? GetColumnProperties(source?.GetType() ?? typeof(T)) : GetPropertyInfos(propertys);
            return props.Select(t => new UpdateItem(GetColumnName(t), t.GetValue(source))).ToList();
        }

        /// <summary>
        /// 取表达式中的属性，支持 t=>t.A 和 t=>new{t.A,t.B}
        /// </summary>
        public static List<PropertyInfo> GetPropertyInfos<T>(Expression<Func<T, object>> expression)
        {
            var result = new List<PropertyInfo>();
            if (expression == null)
            {
                return result;
            }
            Expression body = expression.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            IEnumerable<Expression> members;
            if (body is NewExpression newExpression)
            {
                members = newExpression.Arguments;
            }
            else if (body is MemberInitExpression init)
            {
                members = init.Bindings.OfType<MemberAssignment>().Select(t => t.Expression);
            }
            else
            {
                members = new[] { body };
            }
            foreach (var member in members)
            {
                var m = member is UnaryExpression u ? u.Operand : member;
                if (m is MemberExpression me && me.Member is PropertyInfo pi)
                {
                    result.Add(typeof(T).GetProperty(pi.Name) ?? pi);
                }
            }
            return result;
        }

        /// <summary>
        /// 表名:[Table]特性，否则为类型名
        /// </summary>
        internal static string GetTableName<T>()
        {
            return typeof(T).GetCustomAttribute<TableAttribute>()?.Name ?? typeof(T).Name;
        }

        /// <summary>
        /// 列名:[Column]特性的名称，否则为属性名
        /// </summary>
        internal static string GetColumnName(PropertyInfo property)
        {
            var column = property.GetCustomAttribute<ColumnAttribute>();
            return string.IsNullOrEmpty(column?.Name) ? property.Name : column.Name;
        }

        /// <summary>
        /// 映射到列的属性:有[Column]特性的类型只取这些属性(不含计算列)，否则取类型自身的简单类型属性，ObservableObject自带的属性除外
        /// </summary>
        internal static List<PropertyInfo> GetColumnProperties(Type type)
        {
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(t => t.CanRead && t.GetIndexParameters().Length == 0 && t.DeclaringType != typeof(ObservableObject)).ToList();
            if (props.Any(t => t.GetCustomAttribute<ColumnAttribute>() != null))
            {
                return props.Where(t => t.GetCustomAttribute<ColumnAttribute>() is ColumnAttribute c && !c.IsComputed).ToList();
            }
            return props.Where(t => t.CanWrite && IsSimpleType(t.PropertyType)).ToList();
        }

        private static bool IsSimpleType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }

        #endregion

        #region 代码生成

        public string GetProduceDefine()
        {
            return string.Join(Environment.NewLine, GetProduces().Select(t => $"    /// <summary>{t.description}</summary>{Environment.NewLine}    public const string {t.name} = \"{t.name}\";"));
        }

        public string GetTablesDefine()
        {
            return GetNameDefine(GetTables());
        }

        public string GetViewsDefine()
        {
            return GetNameDefine(GetViews());
        }

        public string GetTableColumnsDefine()
        {
            return GetColumnDefine(GetTableColumns());
        }

        public string GetViewColumnsDefine()
        {
            return GetColumnDefine(GetViewColumns());
        }

        public string GetProduceParametersDefine()
        {
            return string.Join(Environment.NewLine, GetProduceParameters().Select(t => $"    /// <summary>{t.description}</summary>{Environment.NewLine}    public const string {t.ProduceName}_{t.ParameterName.TrimStart('@', ':')} = \"{t.ParameterName}\";"));
        }

        public string GetDeclare()
        {
            return string.Join(Environment.NewLine, new[]
            {
                "using SCADA.CommonLib;",
                "using SCADA.CommonLib.Data.DIL;",
                "using System;",
                "",
            });
        }

        /// <summary>
        /// 生成表和视图的实体类代码
        /// </summary>
        public string GetDBModel()
        {
            var sb = new StringBuilder(GetDeclare());
            var columns = GetTableColumns().Concat(GetViewColumns()).ToList();
            foreach (var table in GetTables().Concat(GetViews()))
            {
                sb.AppendLine($"/// <summary>{table.Description}</summary>");
                sb.AppendLine($"public partial class {table.Name} : ObservableObject");
                sb.AppendLine("{");
                foreach (var column in columns.Where(t => t.TableName == table.Name))
                {
                    sb.AppendLine($"    /// <summary>{column.ColumnDescription}</summary>");
                    sb.AppendLine($"    public {GetClrTypeName(column)} {column.ColumnName} {{ get; set; }}");
                }
                sb.AppendLine("}");
            }
            return sb.ToString();
        }

        private static string GetNameDefine(IEnumerable<TableInfo> tables)
        {
            return string.Join(Environment.NewLine, tables.Select(t => $"    /// <summary>{t.Description}</summary>{Environment.NewLine}    public const string {t.Name} = \"{t.Name}\";"));
        }

        private static string GetColumnDefine(IEnumerable<ColumnInfo> columns)
        {
            return string.Join(Environment.NewLine, columns.Select(t => $"    /// <summary>{t.ColumnDescription}</summary>{Environment.NewLine}    public const string {t.TableName}_{t.ColumnName} = \"{t.ColumnName}\";"));
        }

        private static string GetClrTypeName(ColumnInfo column)
        {
            var dataType = (column.DataType ?? "").ToLower();
            string type;
            if (dataType.Contains("bigint") || dataType.Contains("int64") || dataType == "int8")
                type = "long";
            else if (dataType.Contains("int"))
                type = "int";
            else if (dataType.Contains("bit") || dataType.Contains("bool"))
                type = "bool";
            else if (dataType.Contains("decimal") || dataType.Contains("numeric") || dataType.Contains("money"))
                type = "decimal";
            else if (dataType.Contains("float") || dataType.Contains("double") || dataType.Contains("real"))
                type = "double";
            else if (dataType.Contains("date") || dataType.Contains("time"))
                type = "DateTime";
            else
                return "string";
            return column.IsNullable ? type + "?" : type;
        }

        #endregion
    }
}
