using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// Xml序列化助手
    /// </summary>
    public static class XmlHelper
    {
        private static XmlSerializerNamespaces EmptyNamespaces()
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            return ns;
        }

        private static XmlSerializer CreateSerializer(Type type, string rootName)
        {
            return string.IsNullOrEmpty(rootName) ? new XmlSerializer(type) : new XmlSerializer(type, new XmlRootAttribute(rootName));
        }

        /// <summary>
        /// 对象转换为XElement,namespaces为null时不输出命名空间
        /// </summary>
        public static XElement ToXElement(this object obj, XmlSerializerNamespaces namespaces = null)
        {
            var doc = new XDocument();
            using (var writer = doc.CreateWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj, namespaces ?? EmptyNamespaces());
            }
            return doc.Root;
        }

        /// <summary>
        /// 节点转换为对象
        /// </summary>
        public static T NodeToObj<T>(XNode node)
        {
            return NodeToObj<T>(node.ToString(), null);
        }

        /// <summary>
        /// Xml文本转换为对象,rootName为空时使用类型的默认根节点名称
        /// </summary>
        public static T NodeToObj<T>(string xml, string rootName)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)CreateSerializer(typeof(T), rootName).Deserialize(reader);
            }
        }

        /// <summary>
        /// XElement转换为对象
        /// </summary>
        public static T Deserialize<T>(XElement element)
        {
            return (T)Deserialize(element, typeof(T), element.Name.LocalName);
        }

        /// <summary>
        /// XElement转换为指定类型的对象,rootName为元素名称
        /// </summary>
        public static object Deserialize(XElement element, Type type, string rootName)
        {
            using (var reader = element.CreateReader())
            {
                return CreateSerializer(type, rootName).Deserialize(reader);
            }
        }

        /// <summary>
        /// 对象序列化为Xml文本
        /// </summary>
        public static string Serializer(this object obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj, EmptyNamespaces());
                return writer.ToString();
            }
        }

        /// <summary>
        /// Xml文本反序列化为对象
        /// </summary>
        public static T Deserialize<T>(this string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
