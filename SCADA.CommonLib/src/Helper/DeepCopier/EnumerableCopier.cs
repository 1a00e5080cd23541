using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace SCADA.CommonLib.Helper.DeepCopier
{
    /// <summary>
    /// 集合的深度拷贝: 数组、IList、IDictionary 逐项复制,引用类型的元素经 Copier 克隆
    /// </summary>
    internal static class EnumerableCopier
    {
        private static readonly MethodInfo copyMethod = typeof(EnumerableCopier).GetMethod(nameof(Copy), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// 取得复制 type 类型集合的方法(参数和返回值均为 type)
        /// </summary>
        internal static MethodInfo GetMethondInfo(Type type)
        {
            return copyMethod.MakeGenericMethod(type);
        }

        internal static T Copy<T>(T source)
        {
            if (source == null)
            {
                return default(T);
            }
            var type = source.GetType();
            if (type.IsArray)
            {
                var array = (Array)(object)source;
                var elementType = type.GetElementType();
                var target = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    target.SetValue(CloneItem(array.GetValue(i), elementType), i);
                }
                return (T)(object)target;
            }
            if (source is IDictionary dictionary)
            {
                var valueType = type.GetGenericArguments().Skip(1).FirstOrDefault() ?? typeof(object);
                var target = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    target.Add(entry.Key, CloneItem(entry.Value, valueType));
                }
                return (T)target;
            }
            if (source is IList list)
            {
                var elementType = type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var target = (IList)Activator.CreateInstance(type);
                foreach (var item in list)
                {
                    target.Add(CloneItem(item, elementType));
                }
                return (T)target;
            }
            // Other enumerables (iterators, sets, queues) are returned as they are.
            return source;
        }

        private static object CloneItem(object item, Type declaredType)
        {
            if (item == null || !Utils.IsRefTypeExceptString(item.GetType()))
            {
                return item;
            }
            var itemType = item.GetType();
            var cloneMethod = typeof(Copier<,>).MakeGenericType(itemType, itemType).GetMethod("Clone");
            return cloneMethod.Invoke(null, new object[] { item, true, null });
        }
    }
}
