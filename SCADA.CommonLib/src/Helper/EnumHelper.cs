/*
 * Extension methods that turn enum values and enum types into display text and lookup
 * dictionaries. Display reads EnumDisplayAttribute from each enum field and falls back to the
 * member name. ToValueDictionary and GetValueDisplayDictionary keep their results in static
 * per-type caches that are filled on first use and never cleared. ToDictionary and
 * GetDisplayDictionary build a new dictionary on every call. GetDisplayDictionary and
 * GetValueDisplayDictionary get their text from Display, so they share its cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 枚举帮助类
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Maps enum type to member name to display text; Display fills all of a type's entries at
        /// once.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, string>> EnumDisplayDic = new Dictionary<Type, Dictionary<string, string>>();

        /// <summary>
        /// Maps enum type to integer value to display text; filled by GetValueDisplayDictionary.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<int, string>> EnumValueDisplayDic = new Dictionary<Type, Dictionary<int, string>>();

        /// <summary>
        /// Maps enum type to integer value to the boxed enum value; filled by ToValueDictionary.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<int, object>> EnumValueDic = new Dictionary<Type, Dictionary<int, object>>();

        /// <summary>
        /// 获取枚举的显示值
        /// </summary>
        /// <param name="t">枚举</param>
        /// <returns></returns>
        public static string Display(this Enum t)
        {
            var type = t.GetType();
            var name = Enum.GetName(type, t);
            // GetName finds no name for a value that matches no declared member, such as a cast
            // integer like (SomeEnum)99, and the method then returns null.
            if (name == null)
            {
                return null;
            }
            // The first call for a type caches every member, so later calls for that type only do
            // a lookup.
            if (!EnumDisplayDic.TryGetValue(type, out var displayValues))
            {
                EnumDisplayDic[type] = new Dictionary<string, string>();
                foreach (var value in Enum.GetValues(type))
                {
                    var valueName = Enum.GetName(type, value);
                    var attributes = type.GetField(valueName).GetCustomAttributes(false);
                    // The attribute must be exactly EnumDisplayAttribute; a subclass is not
                    // matched, and the member name is used instead.
                    EnumDisplayDic[type][valueName] = (attributes.FirstOrDefault(p => p.GetType().Equals(typeof(EnumDisplayAttribute))) is EnumDisplayAttribute attribute) ? attribute.Display : valueName;
                }
                displayValues = EnumDisplayDic[type];
            }
            return EnumDisplayDic[type].TryGetValue(name, out var description) ? description : "";
        }

        /// <summary>
        /// 获取枚举值集合
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static Dictionary<object, object> ToDictionary(this Type enumType)
        {
            if (enumType.IsEnum)
            {
                Dictionary<object, object> list = new Dictionary<object, object>();
                foreach (var v in Enum.GetValues(enumType))
                {
                    // Two members that share a numeric value box to equal keys, so Add throws
                    // ArgumentException.
                    list.Add(v, v);
                }
                return list;
            }
            // Any non-enum type ends here with a plain Exception that names the type.
            throw new Exception(string.Format("{0} 不是枚举类型", enumType));
        }

        /// <summary>
        /// 获取枚举值集合
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static Dictionary<int, object> ToValueDictionary(this Type enumType)
        {
            if (enumType.IsEnum)
            {
                if (!EnumValueDic.ContainsKey(enumType))
                {
                    Dictionary<int, object> list = new Dictionary<int, object>();
                    foreach (var v in Enum.GetValues(enumType))
                    {
                        // Unboxing to int works only for enums whose underlying type is int; byte
                        // or long enums throw InvalidCastException, and shared values make Add
                        // throw.
                        list.Add((int)v, v);
                    }
                    EnumValueDic[enumType] = list;
                }
                return EnumValueDic[enumType];
            }
            throw new Exception(string.Format("{0} 不是枚举类型", enumType));
        }

        /// <summary>
        /// 获取枚举显示值集合
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static Dictionary<object, string> GetDisplayDictionary(this Type enumType)
        {
            if (enumType.IsEnum)
            {
                Dictionary<object, string> list = new Dictionary<object, string>();
                foreach (var v in Enum.GetValues(enumType))
                {
                    // Display uses its own cache, but this dictionary is rebuilt on every call.
                    list.Add(v, ((Enum)v).Display());
                }
                return list;
            }
            throw new Exception(string.Format("{0} 不是枚举类型", enumType));
        }

        /// <summary>
        /// 获取枚举显示值集合
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static Dictionary<int, string> GetValueDisplayDictionary(this Type enumType)
        {
            if (enumType.IsEnum)
            {
                if (!EnumValueDisplayDic.ContainsKey(enumType))
                {
                    var list = new Dictionary<int, string>();
                    foreach (var value in Enum.GetValues(enumType))
                    {
                        // The same int-unboxing rule and duplicate-value rule as ToValueDictionary
                        // apply here.
                        list.Add((int)value, ((Enum)value).Display());
                    }
                    EnumValueDisplayDic[enumType] = list;
                }
                return EnumValueDisplayDic[enumType];
            }
            throw new Exception(string.Format("{0} 不是枚举类型", enumType));
        }
    }
}
