using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 图标助手: 由图标名称("包名.图标名",如 Material.DogSide;不带包名时在所有包中查找)取得SVG路径数据。
    /// 数据来自已加载的图标包程序集(MahApps.Metro.IconPacks 的 PackIcon{包名}DataFactory.DataIndex),
    /// 没有加载图标包或名称不存在时返回null。
    /// </summary>
    public static class IconHelper
    {
        private const string IconPackNamespace = "MahApps.Metro.IconPacks";
        private static readonly ConcurrentDictionary<string, string> iconBuffer = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string GetIcon(string iconName)
        {
            if (string.IsNullOrEmpty(iconName))
            {
                return null;
            }
            if (iconBuffer.TryGetValue(iconName, out var data))
            {
                return data;
            }
            var index = iconName.IndexOf('.');
            var pack = index > 0 ? iconName.Substring(0, index) : null;
            var kind = index > 0 ? iconName.Substring(index + 1) : iconName;
            foreach (var factory in GetFactories(pack))
            {
                data = FindData(factory, kind);
                if (data != null)
                {
                    iconBuffer.TryAdd(iconName, data);
                    return data;
                }
            }
            return null;
        }

        private static Type[] GetFactories(string pack)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(t => t.GetName().Name.StartsWith(IconPackNamespace))
                .SelectMany(t =>
                {
                    try { return t.GetExportedTypes(); }
                    catch (Exception) { return new Type[0]; }
                })
                .Where(t => t.Namespace == IconPackNamespace && t.Name.StartsWith("PackIcon") && t.Name.EndsWith("DataFactory")
                    && (pack == null || string.Equals(t.Name, $"PackIcon{pack}DataFactory", StringComparison.OrdinalIgnoreCase)))
                .ToArray();
        }

        private static string FindData(Type factory, string kind)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            var index = factory.GetProperty("DataIndex", flags)?.GetValue(null) ?? factory.GetField("DataIndex", flags)?.GetValue(null);
            // DataIndex is a Lazy<IDictionary<TKind,string>>
            var dictionary = (index?.GetType().GetProperty("Value")?.GetValue(index) ?? index) as IDictionary;
            if (dictionary == null)
            {
                return null;
            }
            foreach (DictionaryEntry entry in dictionary)
            {
                if (string.Equals(entry.Key?.ToString(), kind, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Value as string;
                }
            }
            return null;
        }
    }
}
