/*
 * Maps rows of a DataTable onto objects of a type T, writes objects back into tables, and turns
 * the first HTML table in a page into a DataTable. Property-to-column maps come from GetMapper,
 * which takes manual entries, then Column, AutoViewProperty or DisplayName attributes, then a
 * case-insensitive name match; GetAutoMapper adds StringHelper.FuzzyMatching pairs on top of it.
 * Single-row conversion assigns values by reflection through SetPropertyValue. DtToList compiles
 * one delegate per type, column set and mapping, stores it in the shared static dtFunCache, and
 * runs it over the rows in parallel. HtmlToDataTable expands colspan and rowspan into a string
 * grid before building columns and rows.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using ILanguage = SCADA.Interfaces.ILanguage;
namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// DataTable操作帮助类
    /// </summary>
    public static class DataTableHelper
    {
        /// <summary>
        /// Sentinel put into the grid for an empty cell, so the slot counts as occupied; it is
        /// turned back into "" for data and into ColumnN for a header.
        /// </summary>
        private const string COMPENSATION_STRING = "-yellow3gold-";

        /// <summary>
        /// Builds the map from GetMapper's defaults, then adds fuzzy pairs only for properties
        /// still unmapped and columns not yet claimed, so each property and column stays in at most
        /// one pair.
        /// </summary>
        private static Dictionary<string, string> GetAutoMapper(DataTable dt, Type type)
        {
            Dictionary<string, string> dtColumns = new();
            // ToLookup groups writable properties by name, so a name that GetProperties returns
            // twice becomes one key.
            Dictionary<string, string> propertyMapper = type.GetProperties().Where(t => t.CanWrite).ToLookup(t => t.Name, t => t.Name).ToDictionary(t => t.Key, t => t.Key);

            foreach (DataColumn dc in dt.Columns)
            {
                dtColumns.Add(dc.ColumnName, "");
            }

            // The attribute and name matches win over fuzzy pairs, because the fuzzy loop below
            // only fills gaps.
            Dictionary<string, string> mapper = GetMapper(dt, type);
            foreach (var item in StringHelper.FuzzyMatching(propertyMapper.Keys, dtColumns.Keys))
            {
                // Both checks are needed: a fuzzy pair whose column is already taken by another
                // property is dropped, as is one whose property already has a column.
                if (!mapper.ContainsKey(item.Key) && !mapper.ContainsValue(item.Value))
                {
                    mapper.Add(item.Key, item.Value);
                }
            }
            return mapper;
        }


        /// <summary>
        /// Returns property name to column name. Manual mapping entries are copied first and never
        /// checked against the table's columns; any property they name is skipped by the attribute
        /// and name search.
        /// </summary>
        private static Dictionary<string, string> GetMapper(DataTable dt, Type type, bool ignoreCase = true, Dictionary<string, string> mapping = null, ILanguage language = null)
        {
            Dictionary<string, string> maper = new();
            if (mapping != null)
            {
                foreach (var item in mapping)
                {
                    maper[item.Key] = item.Value;
                }
            }

            List<string> colNames = new();
            foreach (DataColumn dc in dt.Columns)
            {
                colNames.Add(dc.ColumnName);
            }
            // Only writable properties are considered, since the map is used to assign values.
            foreach (PropertyInfo pi in type.GetProperties().Where(t => t.CanWrite).ToArray())
            {
                string tempName = pi.Name;
                //检查是否在手动映射中
                if (!maper.ContainsKey(tempName))
                {
                    string keyName = null;
                    //获取属性中配置的映射名
                    foreach (Attribute attr in pi.GetCustomAttributes())
                    {
                        try
                        {
                            //获取属性上属性配置的名称进行比较.
                            if (attr is ColumnAttribute columnAttribute)
                            {
                                keyName = columnAttribute.Name;
                            }
                            //自动呈现属性
                            else if (attr is AutoViewPropertyAttribute viewPropertyAttribute)
                            {
                                if (!string.IsNullOrEmpty(viewPropertyAttribute.LanguageSourceKey) && language != null)
                                {
                                    keyName = language.GetStringByKey(viewPropertyAttribute.LanguageSourceKey);
                                }
                                else
                                {
                                    keyName = viewPropertyAttribute.DisplayName;
                                }
                            }
                            //可显示的属性
                            else if (attr is DisplayNameAttribute displayNameAttribute)
                            {
                                keyName = displayNameAttribute.DisplayName;
                            }
                            else
                            {
                                keyName = tempName;
                            }

                            // A name that matches no column leaves the map unchanged, so the
                            // property stays unmapped unless the name match below finds a column.
                            if (keyName != null && dt.Columns.Contains(keyName))
                            {
                                maper[tempName] = keyName;
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    //通过名称尝试是否匹配
                    if (ignoreCase && colNames.Exists(t => t.ToUpper() == tempName.ToUpper()))
                    {
                        string name = colNames.First(t => t.ToUpper() == tempName.ToUpper());
                        if (!string.IsNullOrEmpty(name))
                        {
                            maper[tempName] = name;
                        }
                    }
                }
            }
            return maper;
        }

        //DataTable赋值到对象功能扩展
        private static T GetT<T>(DataRow dr, PropertyInfo[] propertys, Dictionary<string, string> mapping) where T : class, new()
        {
            // T needs a parameterless constructor; every mapped property is then filled from the
            // row.
            T t = new T();
            CopyToT(dr, t, propertys, mapping);
            return t;
        }

        /// <summary>
        /// Precondition: every mapping value must name a column of the row's table, because the row
        /// indexer throws on an unknown column and nothing here catches it.
        /// </summary>
        private static void CopyToT<T>(DataRow dr, T src, PropertyInfo[] propertys, Dictionary<string, string> mapping) where T : class, new()
        {
            foreach (PropertyInfo pi in propertys)
            {
                if (pi.CanWrite)
                {
                    string tempName = pi.Name;

                    if (mapping.ContainsKey(tempName))
                    {
                        var colName = mapping[tempName];
                        // The column's declared DataType, not the runtime type of the value,
                        // drives how SetPropertyValue converts.
                        object value = dr[colName];
                        SetPropertyValue(src, pi, value, dr.Table.Columns[colName].DataType);
                    }
                }
            }
        }
        /// <summary>
        /// DataRow 转 T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <param name="mapping">自定义映射</param>
        /// <param name="ignoreCase">是否忽略大小写 </param>
        /// <returns></returns>
        public static T RowToT<T>(this DataRow row, bool autoMapper, bool ignoreCase = true, Dictionary<string, string> mapping = null) where T : class, new()
        {
            // Builds a fresh map on each call; the autoMapper flag is not read here, and fuzzy
            // matching only comes in through a mapping passed by the caller.
            if (row == null) return null;
            PropertyInfo[] propertys = typeof(T).GetProperties();
            return GetT<T>(row, propertys, GetMapper(row.Table, typeof(T), ignoreCase, mapping));
        }

        /// <summary>
        /// DataRow 转 T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <param name="autoMapper">自动映射</param>
        /// <returns></returns>
        public static T RowToT<T>(this DataRow row, bool autoMapper = true) where T : class, new()
        {
            if (row == null) return null;
            DataTable dt = row.Table;
            Dictionary<string, string> maper = null;
            // When autoMapper is false the map is null, so only attributes and case-insensitive
            // names are used.
            if (autoMapper)
            {
                maper = GetAutoMapper(dt, typeof(T));
            }
            return RowToT<T>(row, autoMapper, true, maper);
        }

        /// <summary>
        /// DataRow 复制到 T对象(自动赋值能赋值的字段  已有一些值的情况下使用.)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <param name="src"></param>
        /// <param name="ignoreCase"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        public static void RowCopyToT<T>(this DataRow row, T src, bool ignoreCase = true, Dictionary<string, string> mapping = null) where T : class, new()
        {
            // Writes only the properties that have a mapped, non-null value, so other values
            // already on src are kept.
            if (row == null || src == null) return;
            PropertyInfo[] propertys = typeof(T).GetProperties();
            CopyToT(row, src, propertys, GetMapper(row.Table, typeof(T), ignoreCase, mapping));
        }

        /// <summary>
        /// DataRow 复制到 T对象(自动赋值能赋值的字段  已有一些值的情况下使用.)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <param name="autoMapper"></param>
        /// <returns></returns>
        public static void RowCopyToT<T>(this DataRow row, T src, bool autoMapper) where T : class, new()
        {
            // A null row or target does nothing, matching the other copy overload.
            if (row == null || src == null) return;
            DataTable dt = row.Table;
            Dictionary<string, string> maper = null;
            if (autoMapper)
            {
                maper = GetAutoMapper(dt, typeof(T));
            }
            // This resolves to the ignoreCase overload, where names are matched ignoring case.
            RowCopyToT(row, src, true, maper);
        }

        /// <summary>
        /// 根据反射给属性赋值
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pi"></param>
        /// <param name="value"></param>
        /// <param name="type">原字段的类型，根据原字段类型进行匹配赋值</param>
        private static void SetPropertyValue(object source, PropertyInfo pi, object value, Type type)
        {
            // A null or DBNull value leaves the property at its current value, and any exception
            // during conversion or assignment is caught and discarded, so one bad column never
            // stops the rest of the row.
            try
            {
                //如果值为null，不做任何赋值，使用对象初始化的默认值
                if (value != DBNull.Value && value != null)
                {
                    //如果字段类型和属性类型一致的话，直接赋值
                    if (pi.PropertyType == type)
                    {
                        pi.SetValue(source, value, null);
                    }
                    else if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))) // 如果是nullable类型
                    {
                        // For a Nullable property the underlying type is compared. Example: an int
                        // column value 5 into an int? property is assigned as is, and a decimal
                        // 5.0 is converted with Convert.ChangeType to 5.
                        Type realType = Nullable.GetUnderlyingType(pi.PropertyType);
                        if (value == null)
                        {
                            pi.SetValue(source, value, null);
                        }
                        else if (realType == type)
                        {
                            pi.SetValue(source, value, null);
                        }
                        else
                        {
                            pi.SetValue(source, Convert.ChangeType(value, realType), null);
                        }

                    }
                    else if (pi.PropertyType.IsEnum)
                    {
                        // The value is turned into a string and parsed ignoring case, so both a
                        // name such as "running" and a numeric string such as "2" are accepted.
                        pi.SetValue(source, Enum.Parse(pi.PropertyType, Convert.ToString(value), true), null);
                        return;
                    }
                    else if (pi.PropertyType.IsClass && type == typeof(string))
                    {
                        // A class property fed from a string column is set only when the text is
                        // JSON; other text leaves the property unchanged.
                        if (value is string s && JsonHelper.IsJsonString(s))
                        {
                            pi.SetValue(source, JsonHelper.JsonDeserialize(s, pi.PropertyType), null);
                        }
                    }
                    //其它类型通过Convert.ChangeType转换后赋值
                    else
                    {
                        // Example: a double column value 3.7 into an int property becomes 4,
                        // because Convert.ChangeType rounds to the nearest integer.
                        pi.SetValue(source, Convert.ChangeType(value, pi.PropertyType), null);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// DataRowView 转 T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <returns></returns>
        public static T RowToT<T>(this DataRowView rowView, bool autoMapper, bool ignoreCase = true, Dictionary<string, string> mapping = null) where T : class, new()
        {
            // Delegates to the DataRow overload with three arguments, so the manual mapping and
            // ignoreCase are honoured there.
            return rowView.Row.RowToT<T>(autoMapper, ignoreCase, mapping);
        }

        /// <summary>
        /// datarow 转对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        public static T RowToT<T>(this DataRowView rowView, bool autoMapper = true) where T : class, new()
        {
            // Same flow as the DataRow overload: a fuzzy map is built first when asked, then
            // passed on as the manual mapping.
            if (rowView == null) return null;
            DataTable dt = rowView.Row.Table;
            Dictionary<string, string> maper = null;
            if (autoMapper)
            {
                maper = GetAutoMapper(dt, typeof(T));
            }
            return rowView.RowToT<T>(autoMapper, true, maper);
        }
        /// <summary>
        /// DataTable 转集合对象
        /// </summary>
        /// <typeparam name="T">集合对象</typeparam>
        /// <param name="dt">DataTable</param>
        /// <param name="autoMapper">是否自动映射</param>
        /// <param name="mapping">自定义映射(为空时默认属性名称对应DataTable列名正向一一映射 手动指定映射则优先指定的映射)</param>
        /// <param name="language">语言对象，用于自动映射本地化翻译</param>
        /// <returns></returns>
        [Description("DataTable 转换为对象")]
        public static List<T> DtToList<T>(this DataTable dt, bool autoMapper, Dictionary<string, string> mapping, ILanguage language)
        {
            // A null table gives null, while an empty table gives an empty list after the delegate
            // has been built or found.
            if (dt == null) return null;

            // The cache key combines T's assembly-qualified name, the autoMapper flag and the
            // mapping object's string form.
            string key = $"{typeof(T).AssemblyQualifiedName}_{autoMapper}_{mapping}_";
            Dictionary<string, string> columns = new();
            foreach (DataColumn dc in dt.Columns)
            {
                columns.Add(dc.ColumnName, null);
            }
            // Column names are sorted, so two tables with the same columns in a different order
            // share one delegate; this works because the delegate reads columns by name. Example:
            // columns B and A add "A_B_".
            key += string.Join("_", columns.Keys.OrderBy(t => t)) + "_";
            if (mapping?.Count > 0)
            {
                // Each manual pair is appended as "key,value" in quotes, so tables that differ
                // only in mapping content get separate delegates.
                key += string.Join(",", mapping.Select(t => "\"" + t.Key + "," + t.Value + "\""));
            }
            Func<DataRow, int, string, T> fun;
            if (dtFunCache.ContainsKey(key))
            {
                fun = (Func<DataRow, int, string, T>)dtFunCache[key];
            }
            else
            {
                // Uses the language so AutoViewProperty keys can be looked up as localized column
                // names.
                Dictionary<string, string> maper = GetMapper(dt, typeof(T), mapping: mapping,language : language);
                //生成动态方法
                if (autoMapper) //默认容许映射
                {
                    // Fuzzy pairs are added only for unmapped properties and unclaimed columns,
                    // the same rule GetAutoMapper applies.
                    foreach (var item in GetAutoMapper(dt, typeof(T)))
                    {
                        if (!maper.ContainsKey(item.Key) && !maper.ContainsValue(item.Value))
                        {
                            maper.Add(item.Key, item.Value);
                        }
                    }
                }
                // Builds a lambda that creates a T, assigns each mapped property from the row and
                // returns the object.
                ParameterExpression p0 = Expression.Parameter(typeof(DataRow), "dr");
                ParameterExpression _ = Expression.Parameter(typeof(int), "i");

                List<Expression> body = new();

                //新建对象
                NewExpression newExp = Expression.New(typeof(T));
                var objVar = Expression.Variable(typeof(T));

                //将对象赋值给objVar
                var objline = Expression.Assign(objVar, newExp);
                body.Add(objline);

                //生成表达式封装方法
                MethodInfo mi_dataExtensionField = typeof(DataRowExtensions).GetMethod(name: "Field", types: new Type[] { typeof(DataRow), typeof(string) });
                // The lookup is by name alone, so it relies on DataTableHelper declaring only one
                // method called ChangeType; a second overload would make GetMethod throw
                // AmbiguousMatchException.
                MethodInfo mi_helper_changeType = typeof(DataTableHelper).GetMethod(name: "ChangeType", bindingAttr: BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (var item in maper)
                {
                    // Manual entries whose column is absent are skipped here, unlike the
                    // reflection path, where they throw.
                    if (dt.Columns.Contains(item.Value))
                    {
                        // Precondition: every map key must be a public property of T, because a
                        // null PropertyInfo makes MakeMemberAccess throw while the delegate is
                        // built.
                        PropertyInfo pi_Property = typeof(T).GetProperty(item.Key);

                        //fun表达式
                        MemberExpression makerProperty = Expression.MakeMemberAccess(objVar, pi_Property);

                        //p0.Field(name)
                        MethodCallExpression paramsProperty = Expression.Call(mi_dataExtensionField.MakeGenericMethod(typeof(object)), p0, Expression.Constant(item.Value));

                        //ChangeType<type>(object)
                        MethodCallExpression changetypeProperty = Expression.Call(mi_helper_changeType.MakeGenericMethod(pi_Property.PropertyType), paramsProperty, Expression.Constant(0), Expression.Constant(item.Key));

                        //作 p0.Field(name)  赋值 ChangeType<type>(object)
                        BinaryExpression equalsAssignProperty = Expression.Assign(makerProperty, changetypeProperty);
                        body.Add(equalsAssignProperty);
                    }
                }

                // The last expression of the block is its result, so the lambda returns the filled
                // object.
                body.Add(objVar);

                //定义方法调用
                Expression<Func<DataRow, int, string, T>> lamda = Expression.Lambda<Func<DataRow, int, string, T>>(Expression.Block(new[] { objVar }, body), p0, Expression.Parameter(typeof(int)), Expression.Parameter(typeof(string)));
                // Compiling is the costly step, which is why the delegate is cached under the key.
                fun = lamda.Compile();

                // If two threads build the same key at once, TryAdd keeps the first delegate; the
                // other thread still uses its own, which behaves the same.
                dtFunCache.TryAdd(key, fun);
            }
            // The list is pre-filled with one default slot per row so Parallel.For can write by
            // index; each index writes only its own slot, and the output keeps row order.
            List<T> results = new(new T[dt.Rows.Count]);
            Parallel.For(0, dt.Rows.Count, index =>
            {
                results[index] = fun(dt.Rows[index], index, "");
            });
            return results;
        }


        /// <summary>
        /// DataTable 转集合对象
        /// </summary>
        /// <typeparam name="T">集合对象</typeparam>
        /// <param name="dt">DataTable</param>
        /// <param name="autoMapper">是否自动映射</param>
        /// <param name="mapping">自定义映射(为空时默认属性名称对应DataTable列名正向一一映射 手动指定映射则优先指定的映射)</param>
        /// <returns></returns>
        [Description("DataTable 转换为对象")]
        public static List<T> DtToList<T>(this DataTable dt, bool autoMapper = true, Dictionary<string, string> mapping = null)
        {
            return DtToList<T>(dt, autoMapper, mapping, null);
        }

        /// <summary>
        /// 数据类型转换
        /// </summary>
        /// <typeparam name="T">值类型</typeparam>
        /// <param name="value">值</param>
        /// /// <param name="index">行索引</param>
        /// /// <param name="colName">列名</param>
        /// <returns>返回T</returns>
        private static T ChangeType<T>(object value, int index, string colName)
        {
            // Called from the compiled delegate with the value from Field<object>, which is null
            // for DBNull.
            Type type = typeof(T);
            // Class types other than string get the value only when it already has that type on
            // this compiled path. Unlike SetPropertyValue, no JSON is read here.
            if (type.IsClass && type != typeof(string))
            {
                return value is T t ? t : default;
            }

            try
            {
                // Value types and strings are converted by ConvertEx.ChangeType.
                return ConvertEx.ChangeType<T>(value);
            }
            catch (Exception ex)
            {
                // A failed conversion gives default(T), for example 0 for an int property, instead
                // of stopping the whole list.
                return default(T);
            }
        }

        /// <summary>
        /// Shared across threads and calls; entries are stored as object and cast back to the
        /// delegate type, which matches because T's name is part of the key. Nothing here removes
        /// entries.
        /// </summary>
        private static ConcurrentDictionary<string, object> dtFunCache = new();

        /// <summary>
        /// 获取DataTable所有列名
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<string> GetAllColumnName(this DataTable dt)
        {
            // Column names in table order.
            List<string> list = new();
            foreach (DataColumn col in dt.Columns)
            {
                list.Add(col.ColumnName);
            }
            return list;
        }

        /// <summary>
        /// List 转 DataTable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="includeHeader">包含没有数据的列</param>
        /// <returns></returns>
        public static DataTable ListToTable<T>(this IEnumerable<T> list, params string[] includeHeader)
        {
            // Columns are typed object, and each item becomes one row holding the values of its
            // selected properties.
            if (list == null) return null;
            //创建属性的集合    
            Type t = typeof(T);
            DataTable dt = new DataTable();

            // A property is selected when it is readable and either has a Column attribute that is
            // not computed or is named in includeHeader.
            PropertyInfo[] pArray = Array.FindAll(t.GetProperties(), p => p.CanRead && ((p.GetCustomAttribute<ColumnAttribute>() is { } name && !name.IsComputed) || (includeHeader != null && includeHeader.Any(t => t == p.Name))));

            Array.ForEach(pArray, prop =>
            {
                ColumnAttribute column = prop.GetCustomAttribute<ColumnAttribute>();

                // Only Column attributes with a non-empty Name create columns, and a name already
                // present is not added twice.
                if (column != null && !string.IsNullOrEmpty(column.Name) && dt.Columns[column.Name] == null)
                    dt.Columns.Add(column.Name, typeof(object));
            });
            // Mapping runs against the new table, so attribute names and case-insensitive property
            // names line up with the columns just created.
            Dictionary<string, string> maper = GetMapper(dt, typeof(T));
            // Each includeHeader name maps to itself, and a column of that name is added only when
            // a selected property has that exact name. Example: property Note without a Column
            // attribute, passed in includeHeader, gets a column "Note".
            foreach (var item in includeHeader)
            {
                if (!maper.ContainsKey(item))
                {
                    maper[item] = item;
                }
                if (dt.Columns[item] == null && pArray.FirstOrDefault(t => t.Name == item) != null)
                    dt.Columns.Add(item, typeof(object));
            }


            //将数据添加到DataTable中              
            foreach (var item in list)
            {
                DataRow row = dt.NewRow();

                Array.ForEach(pArray, prop =>
                {
                    try
                    {
                        // A selected property with no mapped column is left out of the row.
                        if (maper.ContainsKey(prop.Name))
                        {
                            row[maper[prop.Name]] = prop.GetValue(item, null);
                        }
                    }
                    catch (Exception ex)
                    {

                        throw;
                    }
                });

                dt.Rows.Add(row);
            }

            return dt;
        }
        /// <summary>
        /// Appends rows to an existing table using the properties that are readable and carry a
        /// non-computed Column attribute.
        /// </summary>
        public static void FillDataTable<T>(this IEnumerable<T> list, DataTable dt)
        {
            if (list == null) return;
            //创建属性的集合    
            Type t = typeof(T);
            PropertyInfo[] pArray = Array.FindAll(t.GetProperties(), p => p.CanRead && p.GetCustomAttribute<ColumnAttribute>() is { } name && !name.IsComputed);
            //获取和顺序
            Dictionary<string, string> maper = GetMapper(dt, typeof(T));

            //将数据添加到DataTable中              
            foreach (var item in list)
            {
                DataRow row = dt.NewRow();

                Array.ForEach(pArray, prop =>
                {
                    // An unmapped selected property makes the indexer throw KeyNotFoundException;
                    // rows added for earlier items stay in dt.
                    row[maper[prop.Name]] = prop.GetValue(item, null);
                });

                dt.Rows.Add(row);
            }
        }

        //根据网页表格获取到dataTable
        /// <summary>
        /// 根据网页表格获取到dataTable
        /// </summary>
        /// <param name="html">html源码</param>
        /// <param name="incluedHeader">是否包含表头</param>
        public static DataTable HtmlToDataTable(string html, bool incluedHeader)
        {
            // Without any table, or without tr rows, the result is an empty table with no columns.
            DataTable dt = new DataTable();
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            HtmlNodeCollection tables = doc.DocumentNode.SelectNodes("//table");
            if (tables != null)
            {
                // Only the first table is read, and .//tr also takes rows of any table nested
                // inside it.
                HtmlNodeCollection rows = tables[0].SelectNodes(".//tr");
                if (rows != null)
                {

                    //计算一共有几行几列
                    //遍历每个tr中td标签个数（太麻烦了 暂时用儿如下方法 例如父级表10列 第二行有个colspan为2 则第二行td为9列 行数都能迭代）
                    int tds = 0;
                    // The column count comes only from the colspans of the first row's td and th
                    // elements. Example: tds of colspan 2, 1 and 1
                    // give 4 columns. A later row wider than this, or a rowspan that reaches past
                    // the last row, throws IndexOutOfRangeException. A non-numeric colspan or
                    // rowspan makes int.Parse throw.
                    foreach (var td in rows[0].ChildNodes.Where(m => m.OriginalName.ToLower() == "td" || m.OriginalName.ToLower() == "th"))
                    {
                        var colspanAttr = td.Attributes["colspan"];
                        int colspan = colspanAttr != null ? int.Parse(colspanAttr.Value) : 1; // 如果tr标签没有colspan属性，默认为1
                        tds += colspan;
                    }
                    int totalRows = rows.Count;
                    // One string slot per row and column; a null slot has not been filled yet.
                    string[][] totalRow = new string[totalRows][];

                    //循环初始化二维数组
                    for (int i = 0; i < totalRows; i++)
                    {
                        totalRow[i] = new string[tds];
                    }

                    for (int i = 0; i < totalRows; i++)
                    {
                        // Both td and th count as cells, in document order.
                        var tdList = rows[i].ChildNodes.Where(m => m.OriginalName.ToLower() == "td" || m.OriginalName.ToLower() == "th").ToList();
                        for (int j = 0; j < tdList.Count; j++)
                        {
                            var colspanAttr = tdList[j].Attributes["colspan"];
                            int colspan = colspanAttr != null ? int.Parse(colspanAttr.Value) : 1; // 如果tr标签没有colspan属性，默认为1
                            var rowspanAttr = tdList[j].Attributes["rowspan"];
                            int rowspan = rowspanAttr != null ? int.Parse(rowspanAttr.Value) : 1; // 如果tr标签没有rowspan属性，默认为1
                                                                                                  //单元格的值(考虑空元素补偿) 将需要补偿的设置为预设特殊值
                            string cellText = string.IsNullOrEmpty(tdList[j].InnerText) ? COMPENSATION_STRING : tdList[j].InnerText;
                            //设置一个默认补偿参考值
                            int defaultOffset = 0;

                            // The text fills rowspan by colspan slots, starting at the cell's
                            // position in its row.
                            for (int k = 0; k < rowspan; k++)
                            {
                                for (int m = 0; m < colspan; m++)
                                {
                                    //如果有往右合并 将索引设置为 该数字
                                    int index = defaultOffset == 0 ? j : defaultOffset;
                                    // When a slot is already taken, for example by a rowspan from
                                    // above, the text moves right to the first empty slot in row
                                    // i. Example: row 0 is A with rowspan 2 and B, row 1 is C; A
                                    // fills [0][0] and [1][0], B fills [0][1], and C finds [1][0]
                                    // taken, so it goes to [1][1].
                                    if (string.IsNullOrEmpty(totalRow[i + k][index + m]))
                                    {
                                        totalRow[i + k][index + m] = cellText;
                                    }
                                    else
                                    {
                                        int begin = j + m + 1;
                                        // Later slots of the same cell start from this shifted
                                        // index.
                                        defaultOffset = begin;
                                        while (true)
                                        {
                                            if (string.IsNullOrEmpty(totalRow[i][begin]))
                                            {
                                                totalRow[i][begin] = cellText;
                                                break;
                                            }
                                            begin++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    for (int i = 0; i < totalRow.Length; i++)
                    {
                        //设置表头
                        if (i == 0)
                        {
                            if (incluedHeader)
                            {
                                for (int j = 0; j < totalRow[i].Length; j++)
                                {
                                    // With a header, row 0's texts become column names and an
                                    // empty header cell becomes Column plus its index; duplicate
                                    // header texts make Columns.Add throw DuplicateNameException.
                                    string colName = totalRow[i][j] == COMPENSATION_STRING ? $"Column{j}" : totalRow[i][j];
                                    dt.Columns.Add(colName);
                                }
                            }
                            else
                            {
                                for (int j = 0; j < totalRow[i].Length; j++)
                                {
                                    string colName = $"Column{j}";
                                    dt.Columns.Add(colName);
                                }
                            }

                        }
                        //判断输出表头
                        if ((incluedHeader && i >= 1) || !incluedHeader)
                        {
                            // The header row is skipped as data only when incluedHeader is true;
                            // otherwise row 0 is data as well.
                            var dr = dt.NewRow();
                            for (int j = 0; j < totalRow[i].Length; j++)
                            {
                                // Both the sentinel and never-filled slots become empty strings.
                                string val = totalRow[i][j] == COMPENSATION_STRING ? "" : totalRow[i][j] ?? "";

                                //字符转换
                                if (val.StartsWith("&") && val.EndsWith(";") && htmlCharacter.TryGetValue(val, out var c))
                                {
                                    // Only a cell whose whole text is one listed entity is
                                    // replaced; for example "&lt;" becomes "<" while "a &lt; b"
                                    // stays as it is.
                                    val = c;
                                }
                                // Values are set by position, which matches the columns created
                                // from the same grid width.
                                dr[j] = val;
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            return dt;
        }
        /// <summary>
        /// Whole-cell entity texts and their replacements: the three space entities map to space
        /// characters, the rest to their symbols.
        /// </summary>
        static Dictionary<string, string> htmlCharacter = new Dictionary<string, string>
        {
            {"&ensp;", " "},
            {"&emsp;", " "},
            {"&nbsp;", " "},
            {"&lt;",  "<"},
            {"&gt;",  ">"},
            {"&amp;",  "&"},
            {"&quot;" , "\""},
            {"&copy;", "©"},
            {"&reg;",  "®"},
            {"&times;", "×"},
            {"&divide;" ,"÷"}
        };
    }
}
