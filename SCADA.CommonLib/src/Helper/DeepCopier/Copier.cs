/*
 * Deep-copies objects by building and compiling expression trees for each source/target type pair.
 * The non-generic Copier only forwards to Copier<TSource, TTarget>. Because every closed generic
 * type has its own static fields, that class caches a compiled delegate and its property-name
 * mappings once per type pair. Clone creates a new target from the matched properties, and Copy
 * writes into an existing target. Nested reference-typed properties are cloned by calls, compiled
 * into the delegate, to Clone on the Copier of the nested type pair, so the recursion goes only as
 * deep as the object graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;

namespace SCADA.CommonLib.Helper.DeepCopier
{
    /// <summary>
    /// 深度拷贝
    /// </summary>
    internal static class Copier
    {
        /// <summary>
        /// 对象clone
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="source"></param>
        /// <param name="autoMap">是否属性大致相同（忽略大小写）后直接匹配,为真，属性名称相同是直接赋值，否则按照map参数配置 </param>
        /// <param name="map">映射,当模糊匹配的时候map无效</param>
        /// <returns></returns>
        internal static TTarget Clone<TSource, TTarget>(TSource source, bool autoMap = true, Dictionary<string, string> map = null) => Copier<TSource, TTarget>.Clone(source, autoMap, map);
        /// <summary>
        /// 对象clone
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static T Clone<T>(T source) => Copier<T, T>.Clone(source);
        /// <summary>
        /// Fills an existing target instead of creating one, so the target's unmatched properties
        /// keep their values.
        /// </summary>
        internal static void Copy<TSource, TTarget>(TSource source, TTarget target, bool autoMap = true, Dictionary<string, string> map = null) => Copier<TSource, TTarget>.Copy(source, target, autoMap, map);
    }

    internal static class Copier<TSource, TTarget>
    {
        /// <summary>
        /// Compiled once per type pair on the first Clone that gets past the null check and reused
        /// after that. As a result, the autoMap and map arguments only shape that first build.
        /// </summary>
        private static Func<TSource, TTarget> _copyFunc;
        private static Action<TSource, TTarget> _copyAction;
        /// <summary>
        /// Maps target property names to source property names and is built by
        /// StringHelper.FuzzyMatching. The cache is filled by the first GetMapping call that
        /// reaches the build step.
        /// </summary>
        private static Dictionary<string, string> _proFuzzyMapping;
        /// <summary>
        /// Maps each target property name to itself.
        /// </summary>
        private static Dictionary<string, string> _proMatchMapping;

        /// <summary>
        /// Looks up by target property name and returns the source property name to read. Returned
        /// dictionaries are the cached instances themselves, so entries merged from map stay in the
        /// cache for every later call on this type pair.
        /// </summary>
        private static Dictionary<string, string> GetMapping(bool autoMap = true, Dictionary<string, string> map = null)
        {
            // Both shortcuts apply only when no extra mappings need merging.
            if (autoMap && map == null && _proFuzzyMapping != null)
            {
                return _proFuzzyMapping;
            }
            if (!autoMap && (map == null || map.Count <= 0) && _proMatchMapping != null)
            {
                return _proMatchMapping;
            }
            var sourceType = typeof(TSource);
            var targetType = typeof(TTarget);
            if (_proFuzzyMapping == null)
            {
                var sourceNames = sourceType.GetProperties().Select(t => t.Name);
                _proFuzzyMapping = StringHelper.FuzzyMatching(targetType.GetProperties().Select(t => t.Name), sourceNames);
            }
            if (_proMatchMapping == null)
            {
                // ToLookup groups properties that share a name, such as a property hidden with
                // new, so ToDictionary does not throw on a duplicate key.
                _proMatchMapping = targetType.GetProperties().ToLookup(t => t.Name).ToDictionary(t => t.Key, t => t.Key);
            }
            var mapping = autoMap ? _proFuzzyMapping : _proMatchMapping;
            if (map != null)
            {
                foreach (var pair in map)
                {
                    // Existing entries win. A map pair whose key is already mapped is ignored
                    // instead of overriding it.
                    if (!mapping.ContainsKey(pair.Key))
                    {
                        mapping.Add(pair.Key, pair.Value);
                    }
                }
            }
            return mapping;
        }

        public static TTarget Clone(TSource source, bool autoMap = true, Dictionary<string, string> map = null)
        {
            if (source == null)
            {
                return default(TTarget);
            }
            // A delegate compiled earlier is reused without looking at autoMap or map again.
            if (_copyFunc != null)
            {
                return _copyFunc(source);
            }
            var sourceType = typeof(TSource);
            var targetType = typeof(TTarget);
            var sourceParam = Expression.Parameter(sourceType, "source");
            Expression body;
            // Collections of the same type are copied by the method EnumerableCopier returns, not
            // property by property.
            if (sourceType == targetType && Utils.IsIEnumerableExceptString(sourceType))
            {
                body = Expression.Call(null, EnumerableCopier.GetMethondInfo(sourceType), sourceParam);
            }
            else
            {
                var mapping = GetMapping(autoMap, map);
                var bindings = new List<MemberBinding>();
                foreach (var targetProp in targetType.GetProperties())
                {
                    // Target properties with no mapping entry are not bound and keep the value the
                    // constructor gives them.
                    if (!mapping.ContainsKey(targetProp.Name))
                    {
                        continue;
                    }
                    var sourceProp = sourceType.GetProperty(mapping[targetProp.Name]);
                    var sourcePropType = sourceProp?.PropertyType;
                    var targetPropType = targetProp.PropertyType;
                    // If the mapped source property does not exist, sourcePropType is null and
                    // differs from the target type, so the condition short-circuits before CanRead
                    // is read. Only properties of identical type are copied.
                    if (sourcePropType != targetPropType || !sourceProp.CanRead || !targetProp.CanWrite)
                    {
                        continue;
                    }
                    Expression value = Expression.Property(sourceParam, sourceProp);
                    if (Utils.IsRefTypeExceptString(sourcePropType) && Utils.IsRefTypeExceptString(targetPropType))
                    {
                        // Nested clones are resolved when the compiled delegate runs. They use
                        // fuzzy mapping and an empty map, not the caller's map.
                        value = Expression.Call(null, GetCloneMethodInfo(sourcePropType, targetPropType), value, Expression.Constant(true), Expression.Constant(new Dictionary<string, string>()));
                    }
                    bindings.Add(Expression.Bind(targetProp, value));
                }
                // Expression.New needs a public parameterless constructor on a reference-type
                // TTarget.
                body = Expression.MemberInit(Expression.New(targetType), bindings);
            }
            _copyFunc = Expression.Lambda<Func<TSource, TTarget>>(body, sourceParam).Compile();
            return _copyFunc(source);
        }

        /// <summary>
        /// The target itself is not null-checked. Unlike Clone, Copy skips properties marked
        /// JsonIgnore on either side.
        /// </summary>
        public static void Copy(TSource source, TTarget target, bool autoMap, Dictionary<string, string> map)
        {
            if (source == null)
            {
                return;
            }
            // A compiled action is reused regardless of autoMap or map. No action is cached when
            // an earlier call returned early, so those cases are evaluated again on each call.
            if (_copyAction != null)
            {
                _copyAction(source, target);
                return;
            }
            var sourceType = typeof(TSource);
            var targetType = typeof(TTarget);
            // Two collection types produce no copy at all. The target is left untouched.
            if (Utils.IsIEnumerableExceptString(sourceType) && Utils.IsIEnumerableExceptString(targetType))
            {
                return;
            }
            var mapping = GetMapping(autoMap, map);
            if (mapping == null || mapping.Count <= 0)
            {
                return;
            }
            var sourceParam = Expression.Parameter(sourceType, "source");
            var targetParam = Expression.Parameter(targetType, "target");
            var assignments = new List<Expression>();
            foreach (var targetProp in targetType.GetProperties())
            {
                if (!mapping.ContainsKey(targetProp.Name))
                {
                    continue;
                }
                var sourceProp = sourceType.GetProperty(mapping[targetProp.Name]);
                var sourcePropType = sourceProp?.PropertyType;
                var targetPropType = targetProp.PropertyType;
                // The null check on sourceProp comes from the type comparison, as in Clone.
                if (sourcePropType != targetPropType || !sourceProp.CanRead || !targetProp.CanWrite
                    || sourceProp.GetCustomAttribute<JsonIgnoreAttribute>() != null
                    || targetProp.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                {
                    continue;
                }
                Expression value = Expression.Property(sourceParam, sourceProp);
                Expression member = Expression.Property(targetParam, targetProp);
                if (Utils.IsRefTypeExceptString(targetPropType))
                {
                    // Reference members other than string receive a fresh clone instead of a shared
                    // reference. Clone builds only collections and concrete classes with a public
                    // parameterless constructor; other members are left out of the copy.
                    if (!Utils.IsIEnumerableExceptString(targetPropType)
                        && (targetPropType.IsAbstract || targetPropType == typeof(object) || targetPropType.GetConstructor(Type.EmptyTypes) == null))
                    {
                        continue;
                    }
                    try
                    {
                        // If building the clone call throws, the property is left out of the
                        // action instead of failing the whole copy.
                        value = Expression.Call(null, GetCloneMethodInfo(sourcePropType, targetPropType), value, Expression.Constant(true), Expression.Constant(null, typeof(Dictionary<string, string>)));
                        assignments.Add(Expression.Assign(member, value));
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Value types and strings are assigned directly.
                    assignments.Add(Expression.Assign(member, value));
                }
            }
            _copyAction = Expression.Lambda<Action<TSource, TTarget>>(Expression.Block(assignments), sourceParam, targetParam).Compile();
            _copyAction(source, target);
        }

        /// <summary>
        /// Finds the public static Clone of the Copier closed over the given pair, which the
        /// compiled trees call for nested members.
        /// </summary>
        private static MethodInfo GetCloneMethodInfo(Type source, Type target)
        {
            return typeof(Copier<,>).MakeGenericType(source, target).GetMethod("Clone");
        }

        private static MethodInfo GetCopyMethodInfo(Type source, Type target)
        {
            return typeof(Copier<,>).MakeGenericType(source, target).GetMethod("Copy");
        }
    }

}
