/*
 * Builds property accessors as compiled expression-tree delegates and caches them in static
 * concurrent dictionaries keyed by type and property name, so reflection and compilation run only
 * on the first request. PropertyGetSet<T> gives object-typed setters and getters that convert and
 * box values. ProGetter<TClass,TPro> gives a getter typed to the property, with no boxing. Each
 * accessor is found by prefixing set_ or get_ to the given name.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace SCADA.CommonLib.Helper
{
    internal static class PropertyGetSet<T>
    {
        static ConcurrentDictionary<string, Action<T, object>> set_cache = new ConcurrentDictionary<string, Action<T, object>>(); static ConcurrentDictionary<string, Func<T, object>> get_cache = new ConcurrentDictionary<string, Func<T, object>>();
        /// <summary>
        /// Builds t =&gt; t.set_X((PropType)propertyValue). The cast is checked when the delegate
        /// runs, so passing a value of another type throws InvalidCastException there.
        /// </summary>
        public static Action<T, object> GetSetter(string propertyPath)
        {
            var type = typeof(T);
            var cachaKey = $"{type.AssemblyQualifiedName}_set_{propertyPath}";
            // Two threads that miss the cache together may each compile a delegate; TryAdd keeps
            // the first, and the indexer below returns that stored delegate to both.
            if (!set_cache.ContainsKey(cachaKey))
            {
                ParameterExpression tExp = Expression.Parameter(type, "t");
                ParameterExpression propertyValueExp = Expression.Parameter(typeof(object), "propertyValue");
                var mothod = type.GetMethod("set_" + propertyPath);

                var methodCallExp = Expression.Call(tExp, mothod, Expression.Convert(propertyValueExp, ReflectionHelper.GetPropertyInfoByPath(type, propertyPath).PropertyType));
                Action<T, object> res = Expression.Lambda<Action<T, object>>(methodCallExp, tExp, propertyValueExp).Compile();
                set_cache.TryAdd(cachaKey, res);
            }

            return set_cache[cachaKey];
        }

        public static Func<T, object> GetGetter(string propertyPath)
        {
            var type = typeof(T);
            var cachaKey = $"{type.AssemblyQualifiedName}_get_{propertyPath}";
            if (!get_cache.ContainsKey(cachaKey))
            {
                ParameterExpression tExp = Expression.Parameter(type, "t");
                ParameterExpression propertyValueExp = Expression.Parameter(typeof(object), "propertyValue");
                var mothod = type.GetMethod("get_" + propertyPath);


                // Converting to object boxes value-type results, so an int property comes back as
                // a boxed int.
                var methodCallExp = Expression.Convert(Expression.Call(tExp, mothod), typeof(object));
                Func<T, object> res = Expression.Lambda<Func<T, object>>(methodCallExp, tExp).Compile();
                get_cache.TryAdd(cachaKey, res);
            }

            return get_cache[cachaKey];
        }
        
        /// <summary>
        /// Returns the GetGetter method of ProGetter closed over source and target, which can be
        /// invoked through reflection when the types exist only as Type values.
        /// </summary>
        static MethodInfo GetGetterMethodInfo(Type source, Type target)
        {
            return typeof(ProGetter<,>).MakeGenericType(source, target).GetMethod(nameof(ProGetter<T,T>.GetGetter));
        }
    }

    /// <summary>
    /// Typed counterpart of PropertyGetSet&lt;T&gt;.GetGetter; each TClass/TPro pair has its own
    /// cache.
    /// </summary>
    internal static class ProGetter<TClass,TPro>
    {
        static ConcurrentDictionary<string, Func<TClass, TPro>> get_cache = new ConcurrentDictionary<string, Func<TClass, TPro>>();

        public static Func<TClass, TPro> GetGetter(string propertyPath)
        {
            var type = typeof(TClass);
            var cachaKey = $"{type.AssemblyQualifiedName}_get_{propertyPath}";
            if (!get_cache.ContainsKey(cachaKey))
            {
                ParameterExpression tExp = Expression.Parameter(type, "t");
                ParameterExpression propertyValueExp = Expression.Parameter(typeof(object), "propertyValue");
                var mothod = type.GetMethod("get_" + propertyPath);


                var methodCallExp = Expression.Call(tExp, mothod);
                // The getter's return type must be TPro or a reference type assignable to it, or
                // building the lambda throws ArgumentException.
                Func<TClass, TPro> res = Expression.Lambda<Func<TClass, TPro>>(methodCallExp, tExp).Compile();
                get_cache.TryAdd(cachaKey, res);
            }

            return get_cache[cachaKey];
        }
        
        static MethodInfo GetGetterMethodInfo(Type source, Type target)
        {
            return typeof(ProGetter<,>).MakeGenericType(source, target).GetMethod(nameof(ProGetter<TClass,TPro>.GetGetter));
        }
    }
}
