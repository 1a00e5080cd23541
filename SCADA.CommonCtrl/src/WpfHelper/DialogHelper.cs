using Microsoft.Win32;
using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace SCADA.CommonCtrl.WpfHelper
{
    /// <summary>
    /// 文件对话框
    /// </summary>
    public static class DialogHelper
    {
        /// <summary>
        /// 选择保存路径, 取消时返回 null
        /// </summary>
        public static string GetSaveFilePath(string fileName, FileType fileType)
        {
            var dialog = new SaveFileDialog { FileName = fileName, Filter = GetFilter(fileType) };
            return dialog.ShowDialog(Application.Current?.MainWindow) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// 由文件类型标志组合出对话框过滤器: 每个类型的显示名如 "文本文件(*.txt)" 给出 "文本文件(*.txt)|*.txt"
        /// </summary>
        public static string GetFilter(FileType fileType)
        {
            var filters = new List<string>();
            foreach (FileType type in Enum.GetValues(typeof(FileType)))
            {
                // AllFile holds every bit, so it is listed only when asked for as a whole.
                if (type == FileType.AllFile ? fileType != FileType.AllFile : !fileType.HasFlag(type))
                {
                    continue;
                }
                var display = typeof(FileType).GetField(type.ToString()).GetCustomAttribute<EnumDisplayAttribute>()?.Display ?? type.ToString();
                int start = display.IndexOf('('), end = display.LastIndexOf(')');
                var pattern = start >= 0 && end > start ? display.Substring(start + 1, end - start - 1).Replace('|', ';') : "*.*";
                filters.Add($"{display}|{(pattern == "*" ? "*.*" : pattern)}");
            }
            return string.Join("|", filters.DefaultIfEmpty("所有文件(*.*)|*.*"));
        }
    }
}
