using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// Json序列化助手
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 序列化
        /// </summary>
        public static string JsonSerialize<T>(this T obj, bool format = false)
        {
            return JsonConvert.SerializeObject(obj, format ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// 格式化序列化
        /// </summary>
        public static string FormatJsonSerialize(this object obj)
        {
            return JsonSerialize(obj, true);
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        public static T JsonDeserialize<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 反序列化为指定类型
        /// </summary>
        public static object JsonDeserialize(this string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject(json, type);
        }

        /// <summary>
        /// 通过序列化深度复制对象
        /// </summary>
        public static T JsonClone<T>(this T obj)
        {
            if (obj == null)
            {
                return default(T);
            }
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), obj.GetType());
        }

        /// <summary>
        /// 通过序列化深度复制为指定类型(如基类引用下的实际类型)
        /// </summary>
        public static object JsonClone(this object obj, Type type)
        {
            if (obj == null)
            {
                return null;
            }
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), type);
        }

        /// <summary>
        /// 是否为Json对象或数组字符串
        /// </summary>
        public static bool IsJsonString(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return false;
            }
            str = str.Trim();
            if (!((str.StartsWith("{") && str.EndsWith("}")) || (str.StartsWith("[") && str.EndsWith("]"))))
            {
                return false;
            }
            try
            {
                JToken.Parse(str);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }
    }
}
