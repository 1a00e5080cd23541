/*
 * Converts a value bound for a PostgreSQL column into the CLR form expected for the column's
 * declared type, taken from ColumnInfo.DataType. ConvertValue checks nullability and looks the
 * type name up in PgTypeMap. It then sends json, timestamp, date, time, bytea and uuid to their
 * own handlers and every other mapped type to ConvertBasicType. Names missing from the map go to
 * HandleUnknownType. Failures in the routed conversions are rethrown as InvalidOperationException
 * naming the value, its CLR type and both target types.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SCADA.CommonLib.Data.DIL.NpgSQL
{
    public static class DataConverter
    {



        /// <summary>
        /// Matches PostgreSQL type names to CLR types, ignoring case. A key must match the whole
        /// name, so "character varying" or "varchar(50)" misses and takes the unknown-type path.
        /// </summary>
        private static readonly Dictionary<string, Type> PgTypeMap = new(StringComparer.OrdinalIgnoreCase)
        {
            ["integer"] = typeof(int),
            ["int4"] = typeof(int),
            ["serial"] = typeof(int),
            ["bigint"] = typeof(long),
            ["int8"] = typeof(long),
            ["smallint"] = typeof(short),
            ["int2"] = typeof(short),
            ["real"] = typeof(float),
            ["float4"] = typeof(float),
            ["double precision"] = typeof(double),
            ["float8"] = typeof(double),
            ["numeric"] = typeof(decimal),
            ["decimal"] = typeof(decimal),
            ["boolean"] = typeof(bool),
            ["bool"] = typeof(bool),
            ["timestamp"] = typeof(DateTime),
            ["timestamp without time zone"] = typeof(DateTime),
            ["timestamptz"] = typeof(DateTime),
            ["timestamp with time zone"] = typeof(DateTime),
            ["date"] = typeof(DateTime),
            ["time"] = typeof(TimeSpan),
            ["timetz"] = typeof(TimeSpan),
            ["text"] = typeof(string),
            ["varchar"] = typeof(string),
            ["char"] = typeof(string),
            ["json"] = typeof(string),
            ["jsonb"] = typeof(string),
            ["xml"] = typeof(string),
            ["bytea"] = typeof(byte[]),
            ["uuid"] = typeof(Guid),
            ["point"] = typeof(string),
            ["line"] = typeof(string),
            ["box"] = typeof(string),
            ["inet"] = typeof(string),
            ["cidr"] = typeof(string),
            ["macaddr"] = typeof(string)
        };






        public static object ConvertValue(object value, ColumnInfo info)
        {
            // Null and DBNull both count as SQL NULL. A non-nullable column rejects them;
            // otherwise the single marker DBNull.Value is returned.
            if (value == null || value is DBNull)
            {
                if (!info.IsNullable)
                    throw new ArgumentNullException($"Column does not allow null values");
                return DBNull.Value;
            }


            // Unknown types are handled before the try block, so any exception they raise reaches
            // the caller unwrapped.
            if (!PgTypeMap.TryGetValue(info.DataType, out Type targetType))
            {
                return HandleUnknownType(value);
            }


            try
            {
                // The map lookup ignores case but the comparisons below do not, so the name is
                // lowered first; "TIMESTAMPTZ" still reaches the timestamp branch.
                string pgType = info.DataType.ToLower();

                if (pgType == "json" || pgType == "jsonb")
                {
                    return HandleJsonConversion(value);
                }

                if (pgType.StartsWith("timestamp"))
                {
                    return HandleTimestampConversion(value, info);
                }

                switch (pgType)
                {
                    case "date": return HandleDateConversion(value);
                    case "time":
                    case "timetz": return HandleTimeConversion(value);
                    case "bytea": return HandleByteaConversion(value);
                    case "uuid": return HandleUuidConversion(value);
                    // Example: the string "42" for an int4 column is not assignable to int, so
                    // ConvertBasicType parses it with the invariant culture and returns 42.
                    default: return ConvertBasicType(value, targetType);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to convert value '{value}' ({value.GetType().Name}) " +
                                                    $"to PostgreSQL {info.DataType} ({targetType.Name})", ex);
            }
        }

        private static object HandleJsonConversion(object value)
        {

            // Strings are returned as they are, with no parsing. A JObject is formatted by
            // Newtonsoft, and any other object is serialized by System.Text.Json.
            var jsonString = value switch
            {
                string valueStr => valueStr,
                JObject jObject => jObject.ToString(),

                _ => JsonSerializer.Serialize(value)
            };


            return jsonString;
        }

        private static object HandleTimestampConversion(object value, ColumnInfo info)
        {
            // An Unspecified DateTime is relabelled as UTC without shifting its clock value. A
            // long counts Unix seconds, so 60 is one minute past the epoch. A string goes through
            // DateTime.TryParse with the current culture and throws FormatException if that fails.
            DateTime result = value switch
            {
                DateTime dt => dt.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : dt,
                string str => DateTime.TryParse(str, out var parsed) ? parsed : throw new FormatException($"Invalid timestamp format: {str}"),
                long ticks => DateTimeOffset.FromUnixTimeSeconds(ticks).DateTime,
                _ => (DateTime)ConvertBasicType(value, typeof(DateTime))
            };

            return result;
        }

        private static object HandleDateConversion(object value)
        {

            // Every branch drops the time of day. Strings use DateTime.Parse with the current
            // culture and throw on a bad format.
            object result = value switch
            {
                DateTime dt => dt.Date,
                string str => DateTime.Parse(str).Date,
                _ => ((DateTime)ConvertBasicType(value, typeof(DateTime))).Date
            };


            return result;
        }

        private static object HandleTimeConversion(object value)
        {

            // Unlike the timestamp handler, a long here counts 100-nanosecond ticks, so 10000000
            // gives one second. A DateTime keeps only its time of day.
            return value switch
            {
                TimeSpan ts => ts,
                DateTime dt => dt.TimeOfDay,
                string str => TimeSpan.Parse(str),
                long ticks => TimeSpan.FromTicks(ticks),
                _ => ConvertBasicType(value, typeof(TimeSpan))
            };
        }

        /// <summary>
        /// The checks run in order, so Base64 wins when a string is valid as both: "0A1B" decodes
        /// as Base64 to three bytes. A string with the \x prefix skips Base64 and is read as hex.
        /// </summary>
        private static object HandleByteaConversion(object value)
        {
            // 如果已经是字节数组，直接返回
            if (value is byte[] byteArray)
                return byteArray;


            // 尝试解析Base64字符串
            if (value is string strValue && !strValue.StartsWith("\\x"))
                try { return Convert.FromBase64String(strValue); }
                catch (FormatException) { }


            // 处理PostgreSQL bytea的十六进制格式
            if (value is string && value as string is string str && str.StartsWith("\\x"))
                return HexToBytes(str.Substring(2));


            // 处理纯十六进制字符串
            if (value is string && value as string is string hexStr && IsHexString(hexStr))
                return HexToBytes(hexStr);

            throw new FormatException($"Invalid bytea format. Value type: {value?.GetType()?.Name}, value: {value}");
        }

        private static byte[] HexToBytes(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return Array.Empty<byte>();

            // Each pair of digits forms one byte, so "0aff" yields 0x0A, 0xFF. An odd trailing
            // digit is dropped, and a non-hex pair makes Convert.ToByte throw FormatException.
            int byteLength = hex.Length / 2;
            byte[] bytes = new byte[byteLength];

            for (int i = 0; i < byteLength; i++)
            {
                int startIndex = i * 2;
                bytes[i] = Convert.ToByte(hex.Substring(startIndex, 2), 16);
            }

            return bytes;
        }

        private static bool IsHexString(string input)
        {
            if (input.Length % 2 != 0) return false;
            foreach (char c in input)
                if (!Uri.IsHexDigit(c)) return false;
            return true;
        }

        private static object HandleUuidConversion(object value)
        {
            // 处理各种UUID格式
            return value switch
            {
                Guid guid => guid,
                string str => Guid.Parse(str),
                byte[] bytes when bytes.Length == 16 => new Guid(bytes),
                _ => throw new FormatException("Invalid UUID format")
            };
        }

        /// <summary>
        /// Returns the value unchanged when it already fits the target type, parses enums by name
        /// ignoring case, and otherwise uses Convert.ChangeType with the invariant culture. That
        /// makes "1.5" become 1.5 under any thread locale, and it throws when no conversion exists.
        /// </summary>
        private static object ConvertBasicType(object value, Type targetType)
        {
            // 如果类型已经兼容
            if (value != null && targetType.IsAssignableFrom(value.GetType()))
                return value;


            // 处理枚举类型
            if (targetType.IsEnum)
                return Enum.Parse(targetType, value.ToString(), true);

            return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Strings and other IConvertible values come back in their own runtime type; anything else
        /// is turned into its ToString text.
        /// </summary>
        private static object HandleUnknownType(object value)
        {
            // 未定义类型处理：
            // 尝试转换为字符串
            if (value is string)
                return value;

            // 尝试转换为基本类型
            if (value is IConvertible)
                return Convert.ChangeType(value, value.GetType());


            // 最终回退策略
            return value.ToString();
        }

    }

}
