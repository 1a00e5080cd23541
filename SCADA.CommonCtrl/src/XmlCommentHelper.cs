using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SCADA.CommonCtrl
{
    /// <summary>
    /// 读取程序集旁边的 XML 文档注释(与 dll/exe 同名的 .xml), 按方法取 summary 等注释和参数注释
    /// </summary>
    public class XmlCommentHelper
    {
        /// <summary>
        /// 成员 ID(如 "M:Ns.Type.Method(System.String)") 到 member 元素
        /// </summary>
        private readonly Dictionary<string, XElement> members = new Dictionary<string, XElement>();

        /// <summary>
        /// 载入程序目录下及已加载程序集旁边的全部 XML 文档
        /// </summary>
        public void LoadAll()
        {
            var files = new List<string>();
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            if (Directory.Exists(baseDir))
            {
                files.AddRange(Directory.GetFiles(baseDir, "*.dll").Concat(Directory.GetFiles(baseDir, "*.exe")));
            }
            files.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => { try { return a.Location; } catch (Exception) { return null; } })
                .Where(t => !string.IsNullOrEmpty(t)));
            foreach (var xml in files.Select(t => Path.ChangeExtension(t, ".xml")).Distinct(StringComparer.OrdinalIgnoreCase).Where(File.Exists))
            {
                try
                {
                    var doc = XDocument.Load(xml);
                    if (doc.Root?.Name != "doc") continue;
                    foreach (var member in doc.Root.Element("members")?.Elements("member") ?? Enumerable.Empty<XElement>())
                    {
                        string name = (string)member.Attribute("name");
                        if (name != null) members[name] = member;
                    }
                }
                catch (Exception)
                {
                    // 不是文档注释或读取失败的文件跳过
                }
            }
        }

        /// <summary>
        /// 方法注释中 tagName 元素(如 "summary"、"returns")的文本, 没有时为 ""
        /// </summary>
        public string GetMethodComment(MethodInfo method, string tagName)
        {
            return Clean(FindMember(method)?.Element(tagName));
        }

        /// <summary>
        /// 每个参数的名称和注释(没有注释为 ""), 按参数顺序
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetParameterComments(MethodInfo method)
        {
            if (method == null) return Enumerable.Empty<KeyValuePair<string, string>>();
            var member = FindMember(method);
            return method.GetParameters().Select(p => new KeyValuePair<string, string>(p.Name,
                Clean(member?.Elements("param").FirstOrDefault(t => (string)t.Attribute("name") == p.Name)))).ToList();
        }

        private XElement FindMember(MethodInfo method)
        {
            if (method == null) return null;
            string prefix = "M:" + TypeId(method.DeclaringType) + "." + method.Name + (method.IsGenericMethodDefinition ? "``" + method.GetGenericArguments().Length : "");
            var parameters = method.GetParameters();
            string id = parameters.Length == 0 ? prefix : prefix + "(" + string.Join(",", parameters.Select(p => TypeId(p.ParameterType))) + ")";
            if (members.TryGetValue(id, out var exact)) return exact;
            // 类型名写法不同时(泛型等)退而按方法名和参数个数匹配
            return members.Where(t => t.Key == prefix || t.Key.StartsWith(prefix + "("))
                .Select(t => t.Value)
                .FirstOrDefault(t => t.Elements("param").Count() == parameters.Length);
        }

        private static string TypeId(Type type)
        {
            if (type.IsByRef) return TypeId(type.GetElementType()) + "@";
            if (type.IsArray) return TypeId(type.GetElementType()) + "[" + string.Join(",", Enumerable.Repeat("0:", type.GetArrayRank()).Skip(type.GetArrayRank() == 1 ? 1 : 0)) + "]";
            if (type.IsGenericParameter) return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                string name = TypeId(type.GetGenericTypeDefinition());
                int tick = name.LastIndexOf('`');
                return (tick > 0 ? name.Substring(0, tick) : name) + "{" + string.Join(",", type.GetGenericArguments().Select(TypeId)) + "}";
            }
            return (type.FullName ?? type.Name).Replace('+', '.');
        }

        /// <summary>
        /// see/paramref 等引用显示为短名: "T:System.String" 为 String, "M:Ns.T.Run(System.Int32)" 为 Run
        /// </summary>
        private static string RefName(XElement element)
        {
            string cref = (string)element.Attribute("cref");
            if (cref == null)
            {
                return (string)element.Attribute("name") ?? element.Value;
            }
            cref = cref.Substring(cref.IndexOf(':') + 1);
            int paren = cref.IndexOf('(');
            return (paren >= 0 ? cref.Substring(0, paren) : cref).Split('.').Last();
        }

        /// <summary>
        /// 元素文本: see/paramref 取其引用名, 每行去掉缩进
        /// </summary>
        private static string Clean(XElement element)
        {
            if (element == null) return "";
            string text = string.Concat(element.Nodes().Select(n => n is XElement e ? RefName(e) : n.ToString()));
            text = System.Net.WebUtility.HtmlDecode(text);
            return string.Join("\r\n", text.Split('\n').Select(t => t.Trim()).Where(t => t.Length > 0));
        }
    }
}
