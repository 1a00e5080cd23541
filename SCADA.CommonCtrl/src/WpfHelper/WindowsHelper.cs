using Microsoft.Win32;
using SCADA.CommonLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace SCADA.CommonCtrl.WpfHelper
{
    /// <summary>
    /// 开机自启(当前用户 Run 注册表项)与桌面快捷方式(WScript.Shell 创建 .lnk), 以产品名命名
    /// </summary>
    public static class WindowsHelper
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private static string ExePath => Process.GetCurrentProcess().MainModule.FileName;

        private static string AppName
        {
            get
            {
                var name = (Application.Current as IApp)?.RuntimeInfo?.ProductName;
                return string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(ExePath) : name;
            }
        }

        private static string QuickLinkPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), AppName + ".lnk");

        /// <summary>
        /// 是否已设为开机自启; path 为注册的程序路径
        /// </summary>
        public static bool IsExistsAutomitacStart(out string path)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey, false))
            {
                path = key?.GetValue(AppName) as string;
            }
            return !string.IsNullOrEmpty(path) && string.Equals(path.Trim('"'), ExePath, StringComparison.OrdinalIgnoreCase);
        }

        public static void SetMeAutoStart(bool autoStart)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (autoStart)
                {
                    key.SetValue(AppName, $"\"{ExePath}\"");
                }
                else if (key.GetValue(AppName) != null)
                {
                    key.DeleteValue(AppName, false);
                }
            }
        }

        /// <summary>
        /// 桌面是否已有本程序的快捷方式; path 为快捷方式路径
        /// </summary>
        public static bool IsExistsDesktopQuickLink(out string path)
        {
            path = QuickLinkPath;
            return File.Exists(path);
        }

        public static void CreateDesktopQuick()
        {
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            var shell = Activator.CreateInstance(shellType);
            var link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { QuickLinkPath });
            var linkType = link.GetType();
            linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { ExePath });
            linkType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { Path.GetDirectoryName(ExePath) });
            linkType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, link, new object[] { ExePath + ",0" });
            linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
        }

        public static void DeleteDesktopQuick()
        {
            if (File.Exists(QuickLinkPath))
            {
                File.Delete(QuickLinkPath);
            }
        }
    }
}
