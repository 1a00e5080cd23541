using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 类型描述,用于类型选择列表(显示Name,取值ClassFullName或ClassType)
    /// </summary>
    public class ClassDescription
    {
        /// <summary>
        /// 显示名称: DisplayName特性,没有时为类型名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类型全名
        /// </summary>
        public string ClassFullName { get; set; }

        /// <summary>
        /// 描述: Description特性
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public Type ClassType { get; set; }

        /// <summary>
        /// 由类型生成描述列表
        /// </summary>
        public static List<ClassDescription> GetClassDescriptions(IEnumerable<Type> types)
        {
            return types.Where(t => t != null).Select(t => new ClassDescription
            {
                Name = t.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? t.Name,
                ClassFullName = t.FullName,
                ClassType = t
            }).ToList();
        }
    }

    public static class ClassDescriptionExtension
    {
        /// <summary>
        /// 由类型生成描述列表
        /// </summary>
        public static List<ClassDescription> GetClassDescriptions(this IEnumerable<Type> types)
        {
            return ClassDescription.GetClassDescriptions(types);
        }
    }
}
