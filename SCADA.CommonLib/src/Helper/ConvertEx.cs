using System;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 类型转换,支持可空类型、枚举和DBNull
    /// </summary>
    public static class ConvertEx
    {
        public static T ChangeType<T>(object value)
        {
            var result = ChangeType(value, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object ChangeType(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }
            if (targetType.IsEnum)
            {
                if (value is string s)
                {
                    return Enum.Parse(targetType, s, true);
                }
                return Enum.ToObject(targetType, Convert.ChangeType(value, Enum.GetUnderlyingType(targetType)));
            }
            if (targetType == typeof(Guid))
            {
                return value is byte[] b ? new Guid(b) : Guid.Parse(value.ToString());
            }
            if (targetType == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value.ToString());
            }
            if (value is string str && string.IsNullOrEmpty(str) && targetType != typeof(string))
            {
                return type != targetType ? null : Activator.CreateInstance(targetType);
            }
            return Convert.ChangeType(value, targetType);
        }
    }
}
