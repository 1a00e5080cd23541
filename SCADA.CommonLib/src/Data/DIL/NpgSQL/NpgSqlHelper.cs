/*
 * Writes single values into an Npgsql binary COPY import, choosing the PostgreSQL type from each
 * value's CLR type. SafeWrite turns null and DBNull into NULL and trims strings. It logs any
 * control characters through Trace but still writes them, and rewrites strings that IsValidDate
 * accepts as yyyy-MM-dd text. The other helpers match date and time strings against fixed formats
 * and list control characters in escaped form.
 */
using log4net;
using Npgsql;
using System;
using System.Diagnostics;
using System.Globalization;


namespace SCADA.CommonLib.Data.DIL.NpgSQL
{
    public static class NpgSqlHelper
    {


        /// <summary>
        /// 安全写入方法
        /// </summary>
        public static void SafeWrite(this NpgsqlBinaryImporter importer, object value, NpgsqlTypes.NpgsqlDbType? dbType = null)
        {
            if (value == null || value == DBNull.Value)
            {
                importer.WriteNull();
                return;
            }

            switch (value)
            {
                case string strValue:
                    {
                        strValue = strValue.Trim();
                        if (ContainsControlCharacters(strValue))
                        {

                            Trace.TraceError($"字符串\"{strValue}\",包含控制字符: {GetControlCharacters(strValue)}");
                        }


                        DateTime dt;
                        // Any string that matches an IsValidDate format, including a plain
                        // eight-digit yyyyMMdd value, becomes yyyy-MM-dd but is still written as
                        // Text.
                        if (IsValidDate(strValue, out dt))
                        {
                            importer.Write(dt.ToString("yyyy-MM-dd"), NpgsqlTypes.NpgsqlDbType.Text);
                            break;
                        }

                        importer.Write(strValue, NpgsqlTypes.NpgsqlDbType.Text);

                        break;
                    }

                case int intValue:
                    importer.Write(intValue, NpgsqlTypes.NpgsqlDbType.Integer);
                    break;

                case decimal decValue:
                    importer.Write(decValue, NpgsqlTypes.NpgsqlDbType.Numeric);
                    break;

                case DateTime dtValue:
                    // DateTime has no default type here, so callers must pass dbType. Without it,
                    // reading Value on the empty nullable throws InvalidOperationException.
                    importer.Write(dtValue, dbType.Value);
                    break;

                case float floatValue:
                    // Both float and double are sent as Numeric, like decimal.
                    importer.Write(floatValue, NpgsqlTypes.NpgsqlDbType.Numeric);
                    break;

                case double doubleValue:
                    importer.Write(doubleValue, NpgsqlTypes.NpgsqlDbType.Numeric);
                    break;

                // Types without a case, such as long, bool or Guid, leave the choice of PostgreSQL
                // type to Npgsql.
                default:
                    // 回退到通用写入方法
                    importer.Write(value);
                    break;
            }
        }

        /// <summary>
        /// 验证日期字符串格式是否有效，如果有效，则返回DateTime对象 ，并返回true
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static bool IsValidDate(string input, out DateTime dateTime)
        {
            // Matching is exact in the invariant culture, and surrounding whitespace is not
            // allowed. Dashed dates need a two-digit month and day, while the slash form also
            // accepts single digits.
            string[] formats = { "yyyy-MM-dd", "yyyy/MM/dd", "yyyy/M/d", "yyyy年MM月dd日", "yyyyMMdd" };
            return DateTime.TryParseExact(input, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        /// <summary>
        /// 验证时间字符串格式是否有效，如果有效，则返回TimeSpan对象 ，并返回true
        /// </summary>
        /// <param name="input"></param>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static bool IsValidTime(string input, out TimeSpan timeSpan)
        {
            return TimeSpan.TryParseExact(input, @"hh\:mm\:ss", CultureInfo.InvariantCulture, out timeSpan);
        }


        private static DateTime ParseDate(string dateStr)
        {
            // Unlike IsValidDate, these formats allow a one- or two-digit month and day with
            // either separator, but not the compact or year-month-day character forms. A mismatch
            // throws FormatException instead of returning false.
            string[] formats = { "yyyy/MM/dd", "yyyy/M/dd", "yyyy/MM/d", "yyyy/M/d",
                         "yyyy-MM-dd", "yyyy-M-dd", "yyyy-MM-d", "yyyy-M-d" };

            if (DateTime.TryParseExact(dateStr, formats, CultureInfo.InvariantCulture,
                                     DateTimeStyles.None, out DateTime result))
            {
                return result;
            }

            throw new FormatException("无效的日期格式: " + dateStr);
        }



        /// <summary>
        /// 判断字符串是否包含控制字符
        /// </summary>
        public static bool ContainsControlCharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            // Returns true at the first character that char.IsControl flags; null or empty input
            // gives false.
            foreach (char c in input)
            {
                if (char.IsControl(c))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 获取字符串中所有控制字符
        /// </summary>
        public static string GetControlCharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            var charCodes = string.Empty;
            foreach (char c in input)
            {
                if (char.IsControl(c))
                {
                    switch (c)
                    {
                        case '\0': charCodes += "\\0"; break;        // Null character
                        case '\a': charCodes += "\\a"; break;        // Bell
                        case '\b': charCodes += "\\b"; break;        // Backspace
                        case '\t': charCodes += "\\t"; break;        // Horizontal tab
                        case '\n': charCodes += "\\n"; break;        // Line feed
                        case '\v': charCodes += "\\v"; break;        // Vertical tab
                        case '\f': charCodes += "\\f"; break;        // Form feed
                        case '\r': charCodes += "\\r"; break;        // Carriage return
                        default: charCodes += $"\\u{(int)c:X4}"; break;    // 其他控制字符
                    }
                }
            }

            return charCodes;
        }



    }
}
