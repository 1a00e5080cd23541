using MahApps.Metro.IconPacks;
using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SCADA.CommonCtrl.WpfHelper
{
    /// <summary>
    /// 按名称创建图标: "Material.Table"、"Table"(图标包前缀可省) 或中文别名("菜单"、"组织"…);
    /// 未知的名称显示为文字
    /// </summary>
    public class NormalIcon
    {
        private static readonly Dictionary<string, PackIconMaterialKind> Aliases = new Dictionary<string, PackIconMaterialKind>
        {
            { "菜单", PackIconMaterialKind.Menu },
            { "组织", PackIconMaterialKind.Sitemap },
            { "看板", PackIconMaterialKind.ViewDashboard },
            { "表格", PackIconMaterialKind.Table },
            { "时钟", PackIconMaterialKind.ClockOutline },
            { "设置", PackIconMaterialKind.Cog },
            { "用户", PackIconMaterialKind.Account },
        };

        private static readonly Dictionary<ButtonKind, (string Title, string Icon)> Kinds = new Dictionary<ButtonKind, (string, string)>
        {
            { ButtonKind.Add, ("新增", "Plus") },
            { ButtonKind.Delete, ("删除", "Delete") },
            { ButtonKind.删除, ("删除", "Delete") },
            { ButtonKind.Edit, ("编辑", "Pencil") },
            { ButtonKind.Search, ("查询", "Magnify") },
            { ButtonKind.查询, ("查询", "Magnify") },
            { ButtonKind.Refresh, ("刷新", "Refresh") },
            { ButtonKind.刷新, ("刷新", "Refresh") },
            { ButtonKind.Save, ("保存", "ContentSave") },
            { ButtonKind.SaveData, ("保存", "ContentSave") },
            { ButtonKind.保存, ("保存", "ContentSave") },
            { ButtonKind.Import, ("导入", "FileImport") },
            { ButtonKind.FileImport, ("导入", "FileImport") },
            { ButtonKind.Copy, ("复制", "ContentCopy") },
            { ButtonKind.复制, ("复制", "ContentCopy") },
            { ButtonKind.Clear, ("清空", "Broom") },
            { ButtonKind.Update, ("更新", "Update") },
            { ButtonKind.Setup, ("设置", "Cog") },
            { ButtonKind.Setting, ("设置", "Cog") },
            { ButtonKind.Parameter, ("参数", "Cog") },
            { ButtonKind.属性, ("属性", "Cog") },
            { ButtonKind.启动, ("启动", "Play") },
            { ButtonKind.重启, ("重启", "Restart") },
            { ButtonKind.上传, ("上传", "Upload") },
            { ButtonKind.下载, ("下载", "Download") },
            { ButtonKind.上移, ("上移", "ArrowUp") },
            { ButtonKind.下移, ("下移", "ArrowDown") },
            { ButtonKind.网页, ("网页", "Web") },
        };

        public NormalIcon(string iconName, ControlStyle? controlStyle = null)
        {
            IconName = iconName;
            ControlStyle = controlStyle;
        }

        public string IconName { get; }

        public ControlStyle? ControlStyle { get; }

        /// <summary>
        /// 新建的图标元素
        /// </summary>
        public FrameworkElement Icon => CreateIcon(IconName, ControlStyle);

        public static explicit operator NormalIcon(string iconName)
        {
            return new NormalIcon(iconName);
        }

        /// <summary>
        /// 创建图标元素; 名称为空时返回 null
        /// </summary>
        public static FrameworkElement CreateIcon(string iconName, ControlStyle? controlStyle = null)
        {
            if (string.IsNullOrWhiteSpace(iconName))
            {
                return null;
            }
            var name = iconName.Trim();
            // "Pack.Kind": the pack prefix (Material, RemixIcon…) is dropped; kinds are looked up by name.
            var dot = name.IndexOf('.');
            if (dot >= 0)
            {
                name = name.Substring(dot + 1);
            }
            Control icon;
            if (Aliases.TryGetValue(name, out var alias) || Enum.TryParse(name, true, out alias))
            {
                icon = new PackIconMaterial { Kind = alias };
            }
            else
            {
                icon = new ContentControl { Content = name };
            }
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            var brush = StyleBrush(controlStyle);
            if (brush != null)
            {
                icon.Foreground = brush;
            }
            return icon;
        }

        internal static (string Title, string Icon) GetButtonKindInfo(ButtonKind kind)
        {
            return Kinds.TryGetValue(kind, out var info) ? info : (null, null);
        }

        internal static Brush StyleBrush(ControlStyle? controlStyle)
        {
            switch (controlStyle)
            {
                case CommonLib.ControlStyle.Primary: return Brushes.DodgerBlue;
                case CommonLib.ControlStyle.Success: return Brushes.SeaGreen;
                case CommonLib.ControlStyle.Info: return Brushes.DarkCyan;
                case CommonLib.ControlStyle.Warning: return Brushes.DarkOrange;
                case CommonLib.ControlStyle.Danger: return Brushes.Crimson;
                default: return null;
            }
        }
    }
}
