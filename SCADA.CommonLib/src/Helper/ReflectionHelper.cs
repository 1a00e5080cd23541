/*
 * Reads and writes object members through dotted path strings, calls methods by path with loosely
 * matched arguments, fills objects with sample values, copies and clones objects, and scans
 * assemblies for concrete implementations of a type. Path access splits the path on '.', resolves
 * the first segment against the cached property table of the current value's runtime type, and
 * recurses on the rest. When reading, a final segment ending in brackets selects a list element by
 * number or a dictionary entry by converted key. Property and method tables are built on first use
 * per type and kept in static concurrent dictionaries shared by every caller. Copying and cloning
 * go through the generic Copier, and the WPF Binding helpers forward a binding's Source and Path
 * to the path getter and setter.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Diagnostics;
using SCADA.CommonLib.Helper.DeepCopier;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 反射助手
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// get委托
        /// </summary>
        private static ConcurrentDictionary<string, Func<object, object>> GetterBuffer = new ConcurrentDictionary<string, Func<object, object>>();
        /// <summary>
        /// set委托
        /// </summary>
        private static ConcurrentDictionary<string, Action<object, object>> SetterBuffer = new ConcurrentDictionary<string, Action<object, object>>();
        /// <summary>
        /// 类型属性缓存
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> propertyBuf
            = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// 类型方法缓存
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ILookup<string, MethodInfo>> methodBuffer
            = new ConcurrentDictionary<Type, ILookup<string, MethodInfo>>();
        /// <summary>
        /// 构建get委托
        /// </summary>
        /// <param name="type"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private static Func<object, object> GetGetter(Type type, String propertyName)
        {
            // Cache key is the type's full name plus the property name, e.g. "Ns.Pump.Speed".
            var key = type.FullName + "." + propertyName;
            Func<object, object> result;
            // ContainsKey followed by TryAdd is not atomic: two threads may each compile a
            // delegate, TryAdd keeps the first, and the other caller still returns its own
            // equivalent delegate.
            if (!GetterBuffer.ContainsKey(key))
            {
                var propertyInfo = type.GetProperty(propertyName);
                var paramExpression = Expression.Parameter(typeof(object), "obj");
                // The lambda takes the instance as object, casts it to the given type, reads the
                // property and converts the result back to object, so value-typed properties come
                // back boxed.
                var expression = Expression.Lambda<Func<object, object>>(
                    Expression.Convert(
                        Expression.Property(
                            Expression.Convert(paramExpression, type), propertyInfo
                        ), typeof(object)
                    ), paramExpression
                );
                result = expression.Compile();
                GetterBuffer.TryAdd(key, result);

            }
            else
            {
                // Later calls for the same key reuse the compiled delegate instead of compiling
                // again.
                result = GetterBuffer[key];
            }
            return result;

        }
        /// <summary>
        /// 构建set委托
        /// </summary>
        /// <param name="type"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private static Action<object, object> GetSetter(Type type, string propertyName)
        {
            // Same key format as the getter, kept in a separate cache.
            var key = type.FullName + "." + propertyName;

            Action<object, object> result = null;
            if (!SetterBuffer.ContainsKey(key))
            {
                var pi = type.GetProperty(propertyName);
                var targetExp = Expression.Parameter(type);
                var valueExp = Expression.Parameter(typeof(object));
                var instance = Expression.Convert(targetExp, type);
                // The incoming object is cast to the property type inside the expression, so a
                // value of the wrong runtime type fails when the delegate runs, not when it is
                // built.
                var convertedValue = Expression.Convert(valueExp, pi.PropertyType);
                // GetSetMethod(true) also returns a non-public setter. A read-only property has
                // none, so null is returned and nothing is cached for that key, and the lookup
                // repeats on each call.
                MethodInfo setMethodInfo = pi.GetSetMethod(true);
                if (setMethodInfo != null)
                {

                    var expression = Expression.Lambda<Action<object, object>>(
                        Expression.Call(targetExp, setMethodInfo, new Expression[] { convertedValue }),
                        targetExp, valueExp);

                    result = expression.Compile();
                    // Only a delegate built from an existing setter is stored.
                    SetterBuffer.TryAdd(key, result);
                }
            }
            else
            {
                result = SetterBuffer[key];
            }
            return result;

        }
        /// <summary>
        /// 通过属性路径取值，如Details.ID、Details.["Test"].ID，最后一节严格区分大小写
        /// "Test.Details[0].ID"
        /// "Test.Details[\"Test\"].ID"
        /// </summary>
        /// <param name="src">对象</param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static object GetValueByPath(this object src, string propertyPath)
        {
            // The two-argument form matches names case-sensitively at every segment, because the
            // flag is passed down the recursion.
            return src.GetValueByPath(propertyPath, false);
        }
        /// <summary>
        /// 通过属性路径取值，如Details.ID、Details.["Test"].ID
        /// "Test.Details[0].ID"
        /// "Test.Details[\"Test\"].ID"
        /// </summary>
        /// <param name="src">对象</param>
        /// <param name="propertyPath"></param>
        /// <param name="ignoreCase">是否忽略大小写</param>
        /// <returns></returns>
        public static object GetValueByPath(this object src, string propertyPath, bool ignoreCase)
        {
            // A null source or empty path yields null. Because this is an extension method, a
            // recursive call on a null intermediate value lands here too and ends the chain with
            // null.
            if (src == null || string.IsNullOrEmpty(propertyPath))
            {
                return null;
            }
            // The whole path is tried first as one property name. Non-public properties are in the
            // table, so a dotted path equal to an explicitly implemented interface property name,
            // such as System.Collections.ICollection.IsSynchronized on a List, resolves here
            // before any splitting.
            var property = GetPropertyInfo(src, propertyPath, ignoreCase);
            if (property != null)
            {
                return property.GetValue(src);
            }
            // Splitting happens before brackets are parsed, so a bracketed key that contains a dot
            // is cut into separate segments.
            string[] propertys = propertyPath.Split('.');
            // More than one segment: for "Pump.Motor.Speed", Pump is read from src and then
            // "Motor.Speed" is evaluated against that value, with the same case rule.
            if (0 < propertys.Length - 1)
            {
                var leftProperty = string.Join(".", propertys.Skip(1));
                return src?.GetValueByPath(propertys[0], ignoreCase).GetValueByPath(leftProperty, ignoreCase);
            }
            else
            {
                #region "Test[]$" 类型

                // Only a single-segment path ending in a non-empty bracket reaches this branch,
                // e.g. Details[0], Details["Test"] or a bare [2].
                if (Regex.IsMatch(propertyPath, @"\[\S{1,}\]$"))
                {
                    // Greedy prefix: for Details[0] this is "Details". For a bare [2] the pattern
                    // needs at least one character before the bracket, so the match fails, the
                    // prefix is empty and src itself is indexed.
                    var propertyPrefix = Regex.Match(propertyPath, @"\S{1,}(?=\[\S{0,}\])").Value;
                    // The text inside the brackets with double quotes removed, so ["Test"] and
                    // [Test] give the same key Test.
                    var index = Regex.Match(propertyPath, @"(?<=\[)\S{1,}(?=\])").Value.Replace("\"", "");

                    if (string.IsNullOrEmpty(propertyPrefix))
                    {
                        // Lists are indexed by position. An index at or past Count falls through
                        // to the final null.
                        if (src is IList)
                        {
                            int indexInt;
                            int.TryParse(index, out indexInt);
                            var indexList = (src as IList);
                            if (indexInt < indexList.Count)
                            {
                                return indexList[indexInt];
                            }
                        }
                        else
                        {
                            // For a dictionary, the text is first converted to its key type,
                            // because a Dictionary<int, T> would not find the string "5". A null
                            // key from a failed conversion skips the lookup.
                            var key = src is IDictionary ? ToDictionaryKey(src as IDictionary, index) : null;
                            if (key != null && (src as IDictionary).Contains(key))
                            {
                                // The key is converted to the dictionary's first generic argument
                                // before Contains and the lookup.
                                return (src as IDictionary)[key];
                            }
                        }
                    }
                    else
                    {

                        // The prefix is resolved recursively with the same case rule, and the
                        // result is then indexed as a list or dictionary, as in the bare case
                        // above.
                        var value = src.GetValueByPath(propertyPrefix, ignoreCase);
                        if (value is IList)
                        {
                            int indexInt;
                            int.TryParse(index, out indexInt);
                            var indexList = (value as IList);
                            if (indexInt < indexList.Count)
                            {
                                return indexList[indexInt];
                            }
                        }
                        else
                        {
                            var key = value is IDictionary ? ToDictionaryKey(value as IDictionary, index) : null;
                            if (key != null && (value as IDictionary).Contains(key))
                            {
                                return (value as IDictionary)[key];
                            }
                        }
                    }
                } 
                #endregion
            }
            // Anything unresolved, including a bracket on a value that is neither IList nor
            // IDictionary, ends as null rather than an exception.
            return null;
        }
        /// <summary>
        /// 通过属性路径取属性信息，如Details.IDs、Details.eges[]、Details.eges[0]
        /// </summary>
        /// <param name="type"></param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static PropertyInfo GetPropertyInfoByPath(this Type type, string propertyPath)
        {
            // Works on declared types without any instance, so intermediate segments are followed
            // through PropertyType rather than through the runtime type of a value.
            if (type == null || string.IsNullOrEmpty(propertyPath))
            {
                return null;
            }
            // The whole path is tried as one case-sensitive name first, as the value reader does.
            var property = GetPropertyInfo(type, propertyPath);
            if (property != null)
            {
                return property;
            }
            string[] propertys = propertyPath.Split('.');

            #region 非末节点

            if (0 < propertys.Length - 1)
            {
                var leftProperty = string.Join(".", propertys.Skip(1));
                // The first segment's PropertyInfo supplies the PropertyType on which the rest is
                // looked up. A null at any step short-circuits through ?. to null.
                return type?.GetPropertyInfoByPath(propertys[0])?.PropertyType.GetPropertyInfoByPath(leftProperty);
            }
            #endregion
            else
            {
                #region "Test[]$" 类型

                // Only digits or nothing are accepted between the brackets, e.g. Items[] or
                // Items[3]. A quoted key does not match, so the result is null.
                if (Regex.IsMatch(propertyPath, @"\[\d{0,}\]$"))
                {
                    var propertyPrefix = Regex.Match(propertyPath, @"\S{1,}(?=\[\d{0,}\])").Value;
                    // Returns the PropertyInfo of the collection property itself, not anything
                    // that describes its elements.
                    return GetPropertyInfo(type, propertyPrefix);
                } 
                #endregion
            }
            return null;
        }
        /// <summary>
        /// 通过属性路径取属性信息，如Details.IDs、Details.eges[]、Details.eges[0]
        /// </summary>
        /// <param name="src">对象</param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        public static PropertyInfo GetPropertyInfoByPath(this object src, string propertyPath)
        {
            // Unlike the Type overload, intermediate segments are walked through actual values.
            // The runtime type of each value decides where the next name is looked up, and a null
            // value ends the walk with null.
            if (src == null || string.IsNullOrEmpty(propertyPath))
            {
                return null;
            }
            var property = GetPropertyInfo(src, propertyPath);
            if (property != null)
            {
                return property;
            }
            string[] propertys = propertyPath.Split('.');

            #region 非末节点

            if (0 < propertys.Length - 1)
            {
                var leftProperty = string.Join(".", propertys.Skip(1));
                // GetValueByPath on the first segment accepts both list and dictionary brackets,
                // while the final segment below accepts only numeric ones.
                return src?.GetValueByPath(propertys[0]).GetPropertyInfoByPath(leftProperty);
            }
            #endregion
            else
            {
                #region "Test[]$" 类型

                if (Regex.IsMatch(propertyPath, @"\[\d{0,}\]$"))
                {
                    // As in the Type overload, the result is the prefix property's PropertyInfo on
                    // src, e.g. Items for Items[3].
                    var propertyPrefix = Regex.Match(propertyPath, @"\S{1,}(?=\[\d{0,}\])").Value;
                    var index = Regex.Match(propertyPath, @"(?<=\[)\d{1,}(?=\])").Value;
                    int indexInt;
                    int.TryParse(index, out indexInt);
                    return GetPropertyInfo(src, propertyPrefix);
                } 
                #endregion
            }
            return null;

        }
        /// <summary>
        /// 获取属性(不支持属性路径查找)
        /// </summary>
        /// <param name="src"></param>
        /// <param name="propertyName"></param>
        /// <param name="ignoreCase">是否忽略大小写</param>
        /// <returns></returns>
        private static PropertyInfo GetPropertyInfo(object src, string propertyName, bool ignoreCase = false)
        {
            // Looks up a single name in the cached table of src's runtime type. Paths and brackets
            // are not parsed here.
            if (src == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            var propertyInfos = src.GetType().GetPropertyInfos();
            if (propertyInfos != null)
            {
                // Case-insensitive matching scans the table and returns the first name that
                // compares equal, so among names that differ only in case, the one met first in
                // enumeration wins.
                if (ignoreCase)
                {
                    foreach (var item in propertyInfos)
                    {
                        if (string.Compare(item.Key, propertyName, ignoreCase) == 0)
                        {
                            return item.Value;
                        }
                    }
                }
                else
                {
                    // Case-sensitive matching is a single dictionary lookup.
                    if (propertyInfos.ContainsKey(propertyName))
                    {
                        return propertyInfos[propertyName];
                    }
                }

            }
            return null;
        }
        /// <summary>
        /// 获取属性(不支持属性路径查找)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="propertyName"></param>
        /// <param name="ignoreCase">是否忽略大小写</param>
        /// <returns></returns>
        private static PropertyInfo GetPropertyInfo(Type type, string propertyName, bool ignoreCase = false)
        {
            // Same lookup as the object overload, but against the given type rather than a runtime
            // type.
            if (type == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            var propertyInfos = type.GetPropertyInfos();
            if (propertyInfos != null)
            {
                if (ignoreCase)
                {
                    foreach (var item in propertyInfos)
                    {
                        if (string.Compare(item.Key, propertyName, ignoreCase) == 0)
                        {
                            return item.Value;
                        }
                    }
                }
                else
                {
                    if (propertyInfos.ContainsKey(propertyName))
                    {
                        return propertyInfos[propertyName];
                    }
                }

            }
            return null;
        }
        /// <summary>
        /// 取属性信息
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static Dictionary<string, PropertyInfo> GetPropertyInfos(this Type type)
        {
            // Per-type table of instance properties, public and non-public, built on first request
            // and reused by the path, fill and copy helpers. Static properties are left out
            // because only BindingFlags.Instance is used.
            Dictionary<string, PropertyInfo> propertyBufType;
            propertyBuf.TryGetValue(type, out propertyBufType);
            if (propertyBufType == null)
            {
                // Grouping by name before filling the dictionary keeps Add from throwing when
                // reflection reports more than one property with the same name. Only the first
                // reported one is kept.
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToLookup(t => t.Name, t => t);
                var newType = new Dictionary<string, PropertyInfo>();
                foreach (var item in properties)
                {
                    newType.Add(item.Key, item.FirstOrDefault());
                }
                // If another thread stored a table in the meantime, TryAdd fails and the re-read
                // returns that stored table, so all callers share one instance per type.
                propertyBuf.TryAdd(type, newType);
                propertyBuf.TryGetValue(type, out propertyBufType);
            }
            return propertyBufType;
        }
        /// <summary>
        /// 取属性信息
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static Dictionary<string, PropertyInfo> GetPropertyInfos(this object src)
        {
            // A null source gives null instead of a table.
            if (src == null)
            {
                return null;
            }
            return src.GetType().GetPropertyInfos();
        }
        /// <summary>
        /// Converts the index text to the dictionary's key type; returns null when it cannot be converted.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static object ToDictionaryKey(IDictionary dictionary, string index)
        {
            // Generic arguments come from the dictionary's runtime type. A non-generic dictionary
            // such as Hashtable has none and gets the raw string as its key.
            var arguments = dictionary.GetType().GetGenericArguments();
            if (arguments.Length == 0)
            {
                return index;
            }
            try
            {
                // The first generic argument is taken as the key type, e.g. "5" becomes the int 5
                // for Dictionary<int, Pump>. Text that cannot convert, such as "abc" for int,
                // gives null through the catch.
                return Convert.ChangeType(index, arguments[0]);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取符合条件的方法
        /// </summary>
        /// <param name="src"></param>
        /// <param name="methodName"></param>
        /// <param name="paraCount"></param>
        /// <returns></returns>
        private static List<MethodInfo> GetMethods(this object src, string methodName, int paraCount)
        {
            // Returns an empty list for a null source or empty name.
            if (src == null || string.IsNullOrEmpty(methodName))
            {
                return new List<MethodInfo>();
            }
            var type = src.GetType();
            ILookup<string, MethodInfo> methodLookups;
            // Instance methods of the runtime type, public and non-public, grouped by name and
            // cached per type, with the same TryAdd and re-read pattern as the property cache.
            methodBuffer.TryGetValue(type, out methodLookups);
            if (methodLookups == null)
            {
                methodBuffer.TryAdd(type, type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToLookup(t => t.Name, t => t));
                methodBuffer.TryGetValue(type, out methodLookups);
            }
            if (methodLookups != null && methodLookups.Contains(methodName))
            {
                // Overloads are filtered only by parameter count here, so Add(int) and Add(string)
                // both remain for one argument. Argument types are checked by the callers.
                return methodLookups[methodName].Where(t => t.GetParameters().Length == paraCount).ToList();
            }
            return null;
        }
        /// <summary>
        /// 通过属性路径调用方法，
        /// 如Details.IDs(1,"123")、Details.eges[0](1,"123")
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src">当前对象</param>
        /// <param name="methodPath">类似：Details.ID()，Details.eges[0]()</param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static T InvokeByPath<T>(this object src, string methodPath, params object[] args)
        {
            // A null source or empty path returns default(T). This also covers a null intermediate
            // value reached through recursion.
            if (src == null || string.IsNullOrEmpty(methodPath))
            {
                return default(T);
            }
            string[] paths = methodPath.Split('.');
            #region 非末节点
            // Every segment but the last is read as a property value, case-sensitively and with
            // brackets allowed. For "Pumps[0].Start", Pumps[0] is read and Start is called on it.
            if (0 < paths.Length - 1)
            {
                var leftProperty = string.Join(".", paths.Skip(1));
                return InvokeByPath<T>(src?.GetValueByPath(paths[0]), leftProperty, args);
            }
            #endregion

            // The last segment is used as the method name as it stands. Candidates are methods
            // with exactly as many parameters as there are arguments, and a null args array counts
            // as zero.
            var methods = src.GetMethods(paths[0], args == null ? 0 : args.Length);
            foreach (var method in methods)
            {
                var paras = method.GetParameters();
                if (args != null && 0 < args.Length)
                {
                    bool isMatch = true;
                    // Each non-null argument's runtime type must equal the parameter type exactly,
                    // so an int argument does not match a long or object parameter. Null arguments
                    // match any parameter.
                    for (int i = 0; i < paras.Length; i++)
                    {
                        if (args[i] != null)
                        {
                            if (paras[i].ParameterType != args[i].GetType())
                            {
                                isMatch = false;
                            }
                        }
                    }
                    // The first overload that matches wins. A mismatch moves on to the next
                    // candidate.
                    if (isMatch)
                    {
                        try
                        {
                            // The return value goes through Convert.ChangeType. An exception from
                            // the call or the conversion, such as a null result for a value-type
                            // T, is traced and default(T) is returned.
                            return (T)Convert.ChangeType(method.Invoke(src, args), typeof(T));
                        }
                        catch (Exception err)
                        {
                            Trace.TraceError(err.ToString());
                            return default(T);
                        }
                    }
                }
                else
                {
                    // With no arguments, the first zero-parameter candidate is called without
                    // further checks.
                    try
                    {
                        return (T)Convert.ChangeType(method.Invoke(src, args), typeof(T));
                    }
                    catch (Exception err)
                    {
                        Trace.TraceError(err.ToString());
                        return default(T);
                    }
                }
            }
            // Reached when the filtered candidate list is empty or no candidate passed the type
            // check.
            throw new MissingMethodException();
        }
        /// <summary>
        /// 通过属性路径调用方法，
        /// 如Details.IDs(1,"123")、Details.eges[0](1,"123")
        /// </summary>
        /// <param name="src"></param>
        /// <param name="methodPath"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static void InvokeByPath(this object src, string methodPath, params object[] args)
        {
            // Same resolution and matching as the generic overload, but the result is discarded
            // and exceptions from the invoked method are not caught, so they reach the caller
            // wrapped in TargetInvocationException.
            if (src == null || string.IsNullOrEmpty(methodPath))
            {
                return;
            }
            string[] paths = methodPath.Split('.');
            #region 非末节点
            if (0 < paths.Length - 1)
            {
                var leftProperty = string.Join(".", paths.Skip(1));
                InvokeByPath(src?.GetValueByPath(paths[0]), leftProperty, args);
                return;
            }
            #endregion

            var methods = src.GetMethods(paths[0], args == null ? 0 : args.Length);
            foreach (var method in methods)
            {
                var paras = method.GetParameters();
                if (args != null && 0 < args.Length)
                {
                    bool isMatch = true;
                    for (int i = 0; i < paras.Length; i++)
                    {
                        if (args[i] != null)
                        {
                            if (paras[i].ParameterType != args[i].GetType())
                            {
                                isMatch = false;
                            }
                        }
                    }
                    // A type mismatch skips to the next candidate. The first match is invoked and
                    // the method returns.
                    if (!isMatch)
                    {
                        continue;
                    }
                    method.Invoke(src, args);
                    return;
                }
                // No arguments: the first zero-parameter candidate is called.
                method.Invoke(src, args);
                return;
            }
            throw new MissingMethodException();
        }
        /// <summary>
        /// 获取属性
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static PropertyInfo[] GetProperties(this object src)
        {
            // Unlike GetPropertyInfos, this is not cached and returns the raw array, including
            // every same-named entry that reflection reports.
            if (src == null)
            {
                return null;
            }
            return src.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
        /// <summary>
        /// 通过属性路径赋值，如Details.ID、Details.["Test"].ID
        /// "Test.Details[0].ID"
        /// "Test.Details[\"Test\"].ID"
        /// </summary>
        /// <param name="src">对象</param>
        /// <param name="propertyPath">属性名称，支持"Detail.ID"、List["125"]</param>
        /// <param name="value"></param>
        public static void SetValueByPath(this object src, string propertyPath, object value)
        {
            // A null source is ignored. The path is split directly, so it must not be null.
            if (src == null)
            {
                return;
            }
            string[] propertys = propertyPath.Split('.');
            // Every segment but the last is read with GetValueByPath. For "Motor.Speed", Motor is
            // read and Speed is then set on it. A null intermediate value makes the recursive call
            // return at the null check.
            if (0 < propertys.Length - 1)
            {
                var leftProperty = string.Join(".", propertys.Skip(1));
                src?.GetValueByPath(propertys[0]).SetValueByPath(leftProperty, value);
                return;
            }
            else
            {
                // Only numeric brackets are handled when writing, e.g. Items[2]. A key such as
                // Items["a"] falls to the plain-property branch, where no property has that name,
                // so nothing is written.
                if (Regex.IsMatch(propertyPath, @"\[\d{0,}\]$"))
                {
                    var propertyPrefix = Regex.Match(propertyPath, @"\S{1,}(?=\[\d{0,}\])").Value;
                    var index = Regex.Match(propertyPath, @"(?<=\[)\d{1,}(?=\])").Value;
                    int indexInt;
                    int.TryParse(index, out indexInt);

                    // An empty prefix, as in a bare [2], writes into src when src is a list.
                    // Otherwise the prefix property must hold an IList.
                    if (string.IsNullOrEmpty(propertyPrefix))
                    {
                        // An element is replaced only when the index is below Count. The list
                        // never grows, and out-of-range writes do nothing.
                        if (src is IList && indexInt < (src as IList).Count)
                        {
                            (src as IList)[indexInt] = value;
                            return;
                        }
                    }
                    else
                    {
                        // The list is fetched from src by a case-sensitive name lookup without
                        // path recursion, so the prefix must be a plain property name.
                        var list = GetPropertyInfo(src, propertyPrefix)?.GetValue(src) as IList;
                        if (list != null && indexInt < list.Count)
                        {
                            list[indexInt] = value;
                            return;
                        }
                    }
                }
                else
                {
                    // Plain property: looked up case-sensitively on the runtime type. An unknown
                    // name is ignored.
                    var info = GetPropertyInfo(src, propertys[0]);
                    if (info != null)
                    {
                        // The value is converted with ConvertEx.ChangeType to the property's type
                        // before SetValue.
                        GetPropertyInfo(src, propertys[0])?.SetValue(src, ConvertEx.ChangeType(value, info.PropertyType));
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// 自动赋值
        /// </summary>
        /// <param name="src"></param>
        /// <param name="random"></param>
        public static void Fill(this object src, bool random = true)
        {
            // A null source is ignored. Writable instance properties, public and non-public, are
            // assigned. Properties without a setter are skipped.
            if (src == null)
            {
                return;
            }

            var propertys = src.GetPropertyInfos();
            foreach (var property in propertys.Values)
            {
                if (!property.CanWrite)
                {
                    continue;
                }
                // Value types, including Nullable<T> because it is a struct, are changed only when
                // random is true. With random false they keep their current values.
                if (property.PropertyType.IsValueType)
                {
                    if (random)
                    {
                        // For Nullable<T> the underlying type decides the branch, so int? is
                        // handled as int.
                        var valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        if (valueType.IsEnum)
                        {
                            // Enums get a number from RandomHelper.Next(0, 10) passed through
                            // Enum.ToObject, and that number need not be a defined member of the
                            // enum.
                            property.SetValue(src, Enum.ToObject(valueType, RandomHelper.Next(0, 10)));
                        }
                        else if (valueType != typeof(DateTime) && typeof(IConvertible).IsAssignableFrom(valueType))
                        {
                            // Other convertible types get the same kind of number converted, e.g.
                            // 7 becomes 7.0 for a double or true for a bool. DateTime is left out,
                            // and structs that are not IConvertible, such as Guid or TimeSpan,
                            // stay unchanged.
                            property.SetValue(src, Convert.ChangeType(RandomHelper.Next(0, 10), valueType));
                        }
                    }
                    continue;
                }
                if (property.PropertyType == typeof(string))
                {
                    if (random)
                    {
                        // A random string whose length comes from RandomHelper.Next(3, 8). With
                        // random false the property becomes the empty string, not null.
                        property.SetValue(src, RandomHelper.NextStr(RandomHelper.Next(3, 8)));
                    }
                    else
                    {
                        property.SetValue(src, "");
                    }
                    continue;
                }
                if (property.PropertyType.IsClass)
                {
                    // Only class types other than the owner's own type that expose a public
                    // parameterless constructor are created and then filled recursively.
                    if (property.PropertyType.GetConstructor(Type.EmptyTypes) != null && property.PropertyType != src.GetType())
                    {
                        // A new instance replaces any existing value and is filled with the same
                        // random flag before it is assigned.
                        var obj = Activator.CreateInstance(property.PropertyType);
                        Fill(obj, random);
                        property.SetValue(src, obj);
                        continue;
                    }
                }
            }
        }
        /// <summary>
        /// 设置绑定值
        /// </summary>
        /// <param name="binding"></param>
        /// <param name="value"></param>
        public static void SetBindingValue(this Binding binding, object value)
        {
            // Only Binding.Source is used. A binding that relies on DataContext, ElementName or
            // RelativeSource has a null Source, so nothing is written.
            if (binding.Source != null && binding.Path != null)
            {
                // Path.Path is parsed with this class's path syntax rather than WPF's, so only
                // dotted names and numeric brackets can be written.
                binding.Source.SetValueByPath(binding.Path.Path, value);
            }
        }
        /// <summary>
        /// 获取绑定值
        /// </summary>
        /// <param name="binding"></param>
        public static object GetBindingValue(this Binding binding)
        {
            if (binding.Source != null && binding.Path != null)
            {
                // The read uses the case-sensitive GetValueByPath, which also accepts dictionary
                // keys in brackets.
                return binding.Source.GetValueByPath(binding.Path.Path);
            }
            return null;
        }
        /// <summary>
        /// 调用匹配参数的方法
        /// </summary>
        /// <param name="method"></param>
        /// <param name="src"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static object InvokeMatchPara(this MethodInfo method, object src, object args)
        {
            // Null args calls the method with no arguments, which reflection rejects if the method
            // has parameters.
            if (args != null)
            {
                List<object> pars = new List<object>();
                var paras = method.GetParameters();
                // Named arguments: each parameter is looked up by its name in upper case. The
                // dictionary needs keys such as DEVICEID for a parameter deviceId, unless it was
                // created with a case-insensitive comparer.
                if (args is Dictionary<string, object> para)
                {
                    foreach (var item in paras)
                    {
                        string key = item.Name.ToUpper();
                        if (para.ContainsKey(key))
                        {
                            // A null or exactly typed value is passed as it is. Anything else is
                            // serialized with JsonHelper and deserialized as the parameter type,
                            // e.g. a long 5 for an int parameter.
                            if (para[key] == null || para[key].GetType() == item.ParameterType)
                            {
                                pars.Add(para[key]);
                            }
                            else
                            {
                                pars.Add(JsonHelper.JsonDeserialize(JsonHelper.JsonSerialize(para[key]), item.ParameterType));
                            }
                        }
                        else
                        {
                            // A parameter without a key stops the call. Optional parameters and
                            // their defaults are not considered.
                            throw new TargetParameterCountException($"参数:{item.Name} 没有找到匹配的值");
                        }
                    }
                }
                else if (args is IList list)
                {
                    // Positional arguments: the list is read by parameter index, so it needs at
                    // least as many items as there are parameters. Extra items are ignored.
                    for (int i = 0; i < paras.Length; i++)
                    {
                        if (list[i] == null || list[i].GetType() == paras[i].ParameterType)
                        {
                            pars.Add(list[i]);
                        }
                        else
                        {
                            pars.Add(JsonHelper.JsonDeserialize(JsonHelper.JsonSerialize(list[i]), paras[i].ParameterType));
                        }
                    }
                }

                // When args is neither Dictionary<string, object> nor IList, pars stays empty and
                // the method is invoked with no arguments.
                return method.Invoke(src, pars.ToArray());
            }
            else
            {
                return method.Invoke(src, new object[] { });
            }
        }
        /// <summary>
        /// 对象克隆
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="dstType">目标类型，为空时使用源对象类型</param>
        /// <param name="deepClone">是否是深克隆</param>
        /// <returns></returns>
        public static T Clone<T>(this T src, Type dstType = null, bool deepClone = false)
        {
            // A null source returns default(T) before any instance is created.
            if (src == null)
            {
                return default(T);
            }

            if (dstType == null)
            {
                // Without a target type, src's runtime type is used, so a derived object is cloned
                // as its derived type even when T is a base type.
                dstType = src.GetType();
            }

            // dstType needs a public parameterless constructor and must be assignable to T.
            // Otherwise Activator or the cast throws.
            var retT = (T)Activator.CreateInstance(dstType);
            // Members are copied by Copier<T, T>, which is closed over the static type T. When
            // this is called from the non-generic overloads, T is object.
            src.ExpCopyTo(retT);
            return retT;
        }
        /// <summary>
        /// 更新对象:把源对象的共同属性复制到目标对象
        /// </summary>
        /// <typeparam name="Tsrc">源对象类型</typeparam>
        /// <typeparam name="TTarget">目标对象类型</typeparam>
        /// <param name="targe"></param>
        /// <param name="src"></param>
        public static void Update<Tsrc, TTarget>(this TTarget targe, Tsrc src)
        {
            // A null source leaves the target unchanged. Copying goes through ExpCopyTo with
            // autoMap left at true.
            if (src == null)
            {
                return;
            }
            src.ExpCopyTo(targe);
        }
        /// <summary>
        /// 复制集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="deepClone"></param>
        /// <returns></returns>
        public static IEnumerable<T> Clone<T>(this IEnumerable src, bool deepClone = false)
        {
            // Deferred: items are cloned one at a time as the result is enumerated. A null source
            // yields an empty sequence.
            if (src != null)
            {
                var dstTYpe = typeof(T);
                foreach (var item in src)
                {
                    // Each item becomes a new instance of T through the object-typed Clone. A null
                    // item yields default(T) in its place, so the output has as many items as the
                    // input.
                    var objNew = item.Clone<object>(dstTYpe, deepClone);
                    if (objNew != null)
                    {
                        yield return (T)objNew;
                    }
                    else
                    {
                        yield return default(T);
                    }
                }
            }
        }
        /// <summary>
        /// 对象克隆
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="deepClone">是否是深克隆</param>
        /// <returns></returns>
        public static T Clone<T>(this object src, bool deepClone = false)
        {

            // Calls Clone with object as the generic type and typeof(T) as the target, so a new T
            // is created and filled from src. A null src returns default(T).
            var objNew = src.Clone<object>(typeof(T), deepClone);
            if (objNew != null)
            {
                return (T)objNew;
            }
            return default(T);
        }
        /// <summary>
        /// 复制对象，直接赋值
        /// </summary>
        /// <typeparam name="Tout"></typeparam>
        /// <param name="tin"></param>
        /// <param name="autoMap">相同字段名自动匹配</param>
        /// <param name="map">特殊映射字段</param>
        /// <returns></returns>
        public static Tout Clone<Tin, Tout>(this Tin tin, bool autoMap = true, Dictionary<string, string> map = null)
        {
            // Forwards to Copier<Tin, Tout>, where the autoMap and map rules are applied.
            return Copier<Tin, Tout>.Clone(tin, autoMap, map);
        }
        /// <summary>
        /// 复制对象，直接赋值
        /// </summary>
        /// <typeparam name="Tin"></typeparam>
        /// <typeparam name="Tout"></typeparam>
        /// <param name="tin"></param>
        /// <param name="target"></param>
        /// <param name="autoMap">相同字段名自动匹配</param>
        /// <param name="map">特殊映射字段</param>

        public static void ExpCopyTo<Tin, Tout>(this Tin tin, Tout target, bool autoMap = true, Dictionary<string, string> map = null)
        {
            // Copies into an existing target. The compile-time types at the call site pick the
            // Copier<Tin, Tout> that is used.
            Copier<Tin, Tout>.Copy(tin, target, autoMap, map);
        }
        /// <summary>
        /// 拷贝值
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="deepCopy">深拷贝</param>
        [Obsolete]
        public static void CopyTo(this object src, object dst, bool deepCopy = false)
        {
            // Copies matching properties between any two objects by reflection. A null on either
            // side does nothing.
            if (src == null || dst == null)
            {
                return;
            }
            var srcPropertys = src.GetPropertyInfos();
            var dstPropertys = dst.GetPropertyInfos();
            // A property is copied only when the target has one with exactly the same name and
            // property type that is writable. An int Id is not copied into a long Id.
            foreach (var sp in srcPropertys)
            {
                if (dstPropertys.ContainsKey(sp.Key))
                {
                    var dp = dstPropertys[sp.Key];
                    if (dp.CanWrite && dp.PropertyType == sp.Value.PropertyType)
                    {
                        // A failure on one property, from the getter, the clone or the setter, is
                        // swallowed so the remaining properties are still copied.
                        try
                        {
                            var value = sp.Value.GetValue(src);
                            // With deepCopy, class-typed values other than strings are replaced by
                            // a new instance of the property type built by Clone. A null value
                            // stays null because Clone returns default for it.
                            if (deepCopy && dp.PropertyType.IsClass && dp.PropertyType != typeof(string))
                            {
                                dp.SetValue(dst, value.Clone(dp.PropertyType, deepCopy));
                            }
                            else
                            {
                                dp.SetValue(dst, value);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取满足条件的所有类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblys"></param>
        /// <returns></returns>
        public static List<Type> GetTypes<T>(List<Assembly> assemblys)
        {
            // Results are collected in a concurrent bag. A failure on one assembly is traced and
            // does not stop the scan of the others.
            var typeList = new ConcurrentBag<Type>();
            // Duplicate assembly entries are removed first so that none is scanned twice.
            assemblys = assemblys.Distinct().ToList();
            // Assemblies are scanned one after another: under Mono, loading the types of two
            // assemblies at once, where some types cannot load (a WPF plug-in), can deadlock.
            // The results go into a ConcurrentBag, so the order of the final list is not defined
            // even though each assembly's types are sorted.
            assemblys.ForEach((item) =>
            {
                try
                {
                    // Only public types are scanned. Abstract types, and therefore interfaces, are
                    // excluded, and T itself is included when it is concrete. A plug-in with public
                    // types that cannot load here (a WPF screen under Mono) keeps its loadable ones.
                    Type[] types;
                    // If GetExportedTypes throws, GetTypes is tried. If that throws
                    // ReflectionTypeLoadException, its partial Types array is used, where entries
                    // that failed to load are null. Other exceptions from GetTypes reach the outer
                    // catch.
                    try { types = item.GetExportedTypes(); }
                    catch (Exception) { try { types = item.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; } }
                    // The null check drops failed entries, IsVisible restores the public-only rule
                    // after the GetTypes fallback, and a TypeLoadException raised while testing
                    // one type excludes only that type.
                    types.Where(t => { try { return t != null && t.IsVisible && typeof(T).IsAssignableFrom(t) && !t.IsAbstract; } catch (TypeLoadException) { return false; } })
                    .OrderBy(t => t.FullName).ToList().ForEach(t =>
                    {
                        typeList.Add(t);
                    });
                }
                catch (Exception err)
                {
                    Trace.TraceError($"插件:{item.FullName} 加载失败 {err}");
                }
            });
            // Distinct guards against a type that was added more than once.
            return typeList.Distinct().ToList();
        }
        /// <summary>
        /// 获取满足条件的所有类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dllFiles"></param>
        /// <returns></returns>
        public static List<Type> GetTypes<T>(IEnumerable<string> dllFiles)
        {
            // The entry assembly, when there is one, goes first in the list. GetEntryAssembly
            // returns null in some hosts, e.g. when called from unmanaged code.
            List<Assembly> assemblyList = new List<Assembly>();
            if (Assembly.GetEntryAssembly() != null)
            {
                assemblyList.Add(Assembly.GetEntryAssembly());
            }
            // Paths are normalised to forward slashes before Distinct, so a\b.dll and a/b.dll
            // count once. Differences in case or relative forms are not merged.
            foreach (var item in dllFiles.Select(t => t.Replace("\\", "/")).Distinct().ToList())
            {
                try
                {
                    // Each file is loaded with Assembly.LoadFrom. A load failure is traced and
                    // that file is skipped.
                    var assmbemblyObject = Assembly.LoadFrom(item);
                    assemblyList.Add(assmbemblyObject);
                }
                catch (Exception err)
                {
                    Trace.TraceError($"插件:{item} 文件加载失败 {err}");
                }
            }
            // Distinct on Assembly objects removes entries where LoadFrom returned an assembly
            // already in the list.
            assemblyList = assemblyList.Distinct().ToList();
            // The assembly overload then applies the type filter and returns the combined list.
            return GetTypes<T>(assemblyList);
        }
    }
}
