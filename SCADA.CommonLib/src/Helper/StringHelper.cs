using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 字符串校验与处理
    /// </summary>
    public static class StringHelper
    {
        public static bool IsNotNullOrEmpty(string str)
        {
            return !string.IsNullOrEmpty(str);
        }

        public static bool IsNumeric(string str)
        {
            return decimal.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        public static bool IsInt(string str)
        {
            return long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        }

        public static bool IsTel(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^(\+?\d{1,4}[- ]?)?(\d{3,4}-?)?\d{7,11}$");
        }

        public static bool IsEmail(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[\w\.\-+]+@[\w\-]+(\.[\w\-]+)+$");
        }

        /// <summary>
        /// IPv4地址
        /// </summary>
        public static bool IsIP(string str)
        {
            return !string.IsNullOrEmpty(str)
                && Regex.IsMatch(str, @"^(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)(\.(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)){3}$");
        }

        public static bool IsPort(string str)
        {
            return int.TryParse(str, out var port) && port >= 0 && port <= 65535;
        }

        /// <summary>
        /// 全部是中文
        /// </summary>
        public static bool IsChineseChar(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[\u4e00-\u9fa5]+$");
        }

        /// <summary>
        /// 含有中文
        /// </summary>
        public static bool IsContainChineseChar(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"[\u4e00-\u9fa5]");
        }

        public static bool IsDate(string str)
        {
            return DateTime.TryParse(str, out _);
        }

        public static bool IsUrl(string str)
        {
            return Uri.TryCreate(str, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == "ws" || uri.Scheme == "wss" || uri.Scheme == Uri.UriSchemeFtp);
        }

        private static string FuzzyKey(string name)
        {
            return name?.Replace("_", "").ToUpperInvariant();
        }

        private static string BaseKey(string name)
        {
            return name == null ? null : FuzzyKey(Regex.Replace(name, "_(Str|Int|Dt|Bit|Dec|Dbl)$", "", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// 名称模糊匹配(忽略大小写和下划线,其次再忽略列名的类型后缀 _Str/_Int/_Dt/_Bit/_Dec/_Dbl),返回 targets 中名称 → sources 中匹配的名称,只含匹配上的项,
        /// 名称完全相同的优先
        /// </summary>
        public static Dictionary<string, string> FuzzyMatching(IEnumerable<string> targets, IEnumerable<string> sources)
        {
            var result = new Dictionary<string, string>();
            var srcList = sources.Where(t => t != null).Distinct().ToList();
            var srcSet = new HashSet<string>(srcList);
            var fuzzy = srcList.ToLookup(FuzzyKey);
            var baseFuzzy = srcList.ToLookup(BaseKey);
            foreach (var target in targets.Where(t => t != null).Distinct())
            {
                if (srcSet.Contains(target))
                {
                    result[target] = target;
                }
                else
                {
                    var match = fuzzy[FuzzyKey(target)].FirstOrDefault() ?? baseFuzzy[BaseKey(target)].FirstOrDefault();
                    if (match != null)
                    {
                        result[target] = match;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 名称递增: 末尾数字加 step(保留位数),没有数字时在末尾追加;结果与 exists 中的名称重复时继续递增
        /// </summary>
        public static string Increase(this string src, IEnumerable<string> exists = null, int step = 1)
        {
            src = src ?? "";
            var existSet = new HashSet<string>(exists ?? Enumerable.Empty<string>());
            var match = Regex.Match(src, @"(\d+)$");
            var prefix = match.Success ? src.Substring(0, match.Index) : src;
            var width = match.Success ? match.Value.Length : 0;
            long number = match.Success ? long.Parse(match.Value) : 0;
            string next;
            do
            {
                number += step;
                next = prefix + number.ToString().PadLeft(width, '0');
            }
            while (existSet.Contains(next));
            return next;
        }
    }
}
