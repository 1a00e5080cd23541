using System;
using System.Collections;

namespace SCADA.CommonLib.Helper.DeepCopier
{
    internal static class Utils
    {
        /// <summary>
        /// 是否为集合类型(字符串除外)
        /// </summary>
        internal static bool IsIEnumerableExceptString(Type type)
        {
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
        }

        /// <summary>
        /// 是否为引用类型(字符串除外)
        /// </summary>
        internal static bool IsRefTypeExceptString(Type type)
        {
            return !type.IsValueType && type != typeof(string);
        }
    }
}
